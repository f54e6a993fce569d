using System.IO;
using Android.Graphics;
using AudioNote.Util;

using Uri = Android.Net.Uri;

namespace AudioNote.Platform.Droid.Util
{
	/// <summary>
	/// The Android image set: an image picked from the library or taken with the camera, or a PDF page, shown as a
	/// <see cref="Bitmap"/>.
	/// </summary>
	internal class ImageSet : ImageSetBase
	{
		/// <summary>
		/// Creates an empty image set (the factories of <see cref="ImageSetBase"/> fill it in).
		/// </summary>
		public ImageSet()
		{
		}

		/// <summary>
		/// Creates an image set holding the JPEG or PNG image at a content or file URI.
		/// </summary>
		public ImageSet(Uri uri)
		{
			byte[] data;
			using (Stream input = AndroidUtils.AppContext.ContentResolver.OpenInputStream(uri))
			using (MemoryStream buffer = new MemoryStream())
			{
				input.CopyTo(buffer);
				data = buffer.ToArray();
			}

			Format format = Format.None;
			// The format comes from the leading bytes, not from the URI or MIME type: the PNG
			// signature begins 0x89 'P' 'N' 'G', and JPEG starts with the FF D8 start-of-image
			// marker.
			if (data.Length >= 4 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				format = Format.PNG;
			}
			else if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xD8)
			{
				format = Format.JPEG;
			}

			if (format == Format.None)
			{
				// neither PNG nor JPEG: the caller tells the user the image could not be added
				throw new InvalidDataException("The data is not a PNG or JPEG image.");
			}

			ImageFormat = format;
			ImageData = data;
		}

		/// <summary>
		/// Gets the image as a bitmap fitted, with its aspect ratio, into <paramref name="size"/> (in pixels); null
		/// if the set holds no image.
		/// </summary>
		public Bitmap GetNativeImage(System.Drawing.Size size)
		{
			// A zero or negative size returns null before anything is decoded.
			if (size.Width <= 0 || size.Height <= 0)
			{
				return null;
			}

			PDFDocument pdf = PDFSourceDocument as PDFDocument;
			// A PDF page takes precedence over ImageData whenever a page index is set.
			if (pdf != null && PDFPageIndex >= 0)
			{
				return pdf.GetPageAsBitmap(PDFPageIndex, new Android.Util.Size(size.Width, size.Height));
			}

			if (ImageData == null)
			{
				return null;
			}

			Bitmap full = BitmapFactory.DecodeByteArray(ImageData, 0, ImageData.Length);
			Bitmap scaled = null;
			try
			{
				if (full == null)
				{
					// The bytes could not be decoded.
					return null;
				}

				System.Drawing.Size fitted = GraphicsUtils.FitSize(new System.Drawing.Size(full.Width, full.Height), size, preserveAspectRatio: true);
				scaled = Bitmap.CreateScaledBitmap(full, fitted.Width, fitted.Height, true);
				return scaled;
			}
			finally
			{
				// CreateScaledBitmap can return its source unchanged, so the full bitmap is
				// disposed only when it is not the returned one.
				if (full != null && full != scaled)
				{
					full.Dispose();
				}
			}
		}
	}
}
