/*
 * Copies between two caller-supplied streams, with flags choosing whether each stream is closed
 * once the copy ends.
 */
using System.IO;

namespace AudioNote.Util
{
	class CopyStreamOperation : CopyOperation
	{
		/// <summary>
		/// This shorter form closes both streams when the copy ends.
		/// </summary>
		public CopyStreamOperation(Stream inputStream, Stream outputStream) :
		this(inputStream, outputStream, true, true)
		{
		}

		public CopyStreamOperation(Stream inputStream, Stream outputStream, 
			bool closeInputStream, bool closeOutputStream) :
		this(inputStream, outputStream, closeInputStream, closeOutputStream, null)
		{
		}

		public CopyStreamOperation(Stream inputStream, Stream outputStream, 
			bool closeInputStream, bool closeOutputStream, object result) : base(result)
		{
			this.inputStream = inputStream;
			this.outputStream = outputStream;
			this.closeInputStream = closeInputStream;
			this.closeOutputStream = closeOutputStream;
		}
			
		protected override Stream OpenInputStream()
		{
			// The stream is used as it is, so copying starts at its current position and the Bytes
			// limit is measured against its absolute position.
			return this.inputStream;
		}
		
		protected override Stream OpenOutputStream()
		{
			return this.outputStream;
		}
		
		protected override void CloseInputStream(Stream stream)
		{
			// Passing false leaves the stream open for the caller, for example to read back an
			// output MemoryStream after the copy.
			if (this.closeInputStream)
				base.CloseInputStream(stream);
		}
			
		protected override void CloseOutputStream(Stream stream)
		{
			if (this.closeOutputStream)
				base.CloseOutputStream(stream);
		}

		private Stream inputStream;
		private Stream outputStream;
		private bool closeInputStream;
		private bool closeOutputStream;	}
}
