using System.IO;

namespace AudioNote.IO
{
	/// <summary>
	/// A stream whose writes are held in memory and reach the base stream only when committed.
	/// Reads see the pending writes.
	/// </summary>
	internal class TransactionStream : Stream
	{
		private MemoryStream pending;

		public TransactionStream(Stream baseStream)
		{
			BaseStream = baseStream;
			pending = new MemoryStream();
			baseStream.Position = 0;
			baseStream.CopyTo(pending);
			pending.Position = 0;
		}

		/// <summary>The stream the committed data is written to</summary>
		public Stream BaseStream { get; private set; }

		/// <summary>
		/// Writes the data to the base stream.
		/// </summary>
		public void Commit()
		{
			BaseStream.Position = 0;
			BaseStream.SetLength(0);
			pending.WriteTo(BaseStream);
			BaseStream.Flush();
		}

		public override bool CanRead => true;
		public override bool CanSeek => true;
		public override bool CanWrite => BaseStream.CanWrite;
		public override long Length => pending.Length;

		public override long Position
		{
			get { return pending.Position; }
			set { pending.Position = value; }
		}

		public override void Flush()
		{
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return pending.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			pending.Write(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return pending.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			pending.SetLength(value);
		}
	}
}
