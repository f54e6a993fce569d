using System.IO;

namespace AudioNote.IO
{
	/// <summary>
	/// A stream that passes everything through to its base stream and counts the bytes read and written.
	/// </summary>
	internal class CounterStream : Stream
	{
		public CounterStream(Stream baseStream)
		{
			BaseStream = baseStream;
		}

		/// <summary>The stream this one passes through to</summary>
		public Stream BaseStream { get; private set; }

		/// <summary>The number of bytes read and written through this stream</summary>
		public long Count { get; private set; }

		public override bool CanRead => BaseStream.CanRead;
		public override bool CanSeek => BaseStream.CanSeek;
		public override bool CanWrite => BaseStream.CanWrite;
		public override long Length => BaseStream.Length;

		public override long Position
		{
			get { return BaseStream.Position; }
			set { BaseStream.Position = value; }
		}

		public override void Flush()
		{
			BaseStream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = BaseStream.Read(buffer, offset, count);
			Count += read;
			return read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			BaseStream.Write(buffer, offset, count);
			Count += count;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return BaseStream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			BaseStream.SetLength(value);
		}
	}
}
