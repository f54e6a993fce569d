// Stand-in for Android's android.graphics.BitmapFactory (Xamarin.Android binding): decodes the size of PNG and JPEG
// data into a Bitmap of that size (pixels are not kept); other data gives null, as the platform's does.
using System;

namespace Android.Graphics
{
	public class BitmapFactory : Java.Lang.Object
	{
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			if (data == null)
				return null;
			int end = Math.Min(data.Length, offset + length);
			// PNG: the IHDR chunk follows the 8-byte signature.
			if (end - offset >= 24 && data[offset] == 0x89 && data[offset + 1] == (byte)'P' && data[offset + 2] == (byte)'N' && data[offset + 3] == (byte)'G')
				return Create(ReadBigEndian(data, offset + 16, 4), ReadBigEndian(data, offset + 20, 4));
			// JPEG: the first start-of-frame segment holds the size.
			if (end - offset >= 4 && data[offset] == 0xFF && data[offset + 1] == 0xD8)
			{
				int pos = offset + 2;
				while (pos + 9 <= end && data[pos] == 0xFF)
				{
					byte marker = data[pos + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
						return Create(ReadBigEndian(data, pos + 7, 2), ReadBigEndian(data, pos + 5, 2));
					pos += 2 + ReadBigEndian(data, pos + 2, 2);
				}
			}
			return null;
		}

		private static Bitmap Create(int width, int height)
		{
			return width > 0 && height > 0 ? Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888) : null;
		}

		private static int ReadBigEndian(byte[] data, int offset, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
				value = (value << 8) | data[offset + i];
			return value;
		}
	}
}
