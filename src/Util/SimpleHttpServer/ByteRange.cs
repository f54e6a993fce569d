/*
 * Holds a byte span as start and length with an inclusive End, so start 10 and length 5 give End
 * 14.
 */
namespace AudioNote.Util.SimpleHttpServer
{
	internal struct ByteRange
	{
		public long Start;
		public long Length;
		
		public long End
		{
			get
			{
				return this.Start + this.Length - 1;
			}
		}
		
		public ByteRange(long start, long length)
		{
			this.Start = start;
			this.Length = length;
		}

		public static ByteRange FromStartEnd(long start, long end)
		{
			return new ByteRange(start, end - start + 1);
		}
	}
}
