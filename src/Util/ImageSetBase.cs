using System;
using System.Drawing;
using AudioNote.Platform.Droid.Util;

namespace AudioNote.Util
{
	/// <summary>
	/// The image or slide of a section (the platform-neutral part): the image data in a portable format, data in
	/// a platform's own format that is kept to be saved again, or a page of a PDF document; and the slide's text.
	/// The factories make the platform's <see cref="ImageSet"/>, which shows the image.
	/// </summary>
	internal class ImageSetBase : ICloneable
	{
		/// <summary>
		/// Portable image formats.
		/// </summary>
		public enum Format : byte
		{
			None = 0,
			JPEG = 1,
			PNG = 2
		}

		/// <summary>
		/// Formats of a platform's own high-resolution image data.
		/// </summary>
		public enum PlatformFormat : byte
		{
			None = 0,
			PDFDoc = 1
		}

		/// <summary>
		/// Null until Size is first read, except after CreateBitmap sets it.
		/// </summary>
		Size? m_size;
		byte[] m_pixels;

		protected ImageSetBase()
		{
			ImageFormat = Format.None;
			UnsupportedFormat = PlatformFormat.None;
			PDFPageIndex = -1;
			Text = string.Empty;
		}

		#region Factories

		/// <summary>
		/// Creates an empty image set.
		/// </summary>
		public static ImageSetBase Create()
		{
			return new ImageSet();
		}

		/// <summary>
		/// Creates an image set showing a page of a PDF document.
		/// </summary>
		public static ImageSetBase Create(PDFDocumentBase pdfDocument, int pageIndex)
		{
			// A page with no portable image.
			return Create(Format.None, null, pdfDocument, pageIndex);
		}

		/// <summary>
		/// Creates an image set showing a page of a PDF document, with a portable image of the page.
		/// </summary>
		public static ImageSetBase Create(Format format, byte[] imageData, PDFDocumentBase pdfDocument, int pageIndex)
		{
			ImageSetBase result = Create(format, imageData, PlatformFormat.PDFDoc, null);
			result.PDFSourceDocument = pdfDocument;
			result.PDFPageIndex = pageIndex;
			return result;
		}

		/// <summary>
		/// Creates an image set from a portable image and a platform's own data.
		/// </summary>
		public static ImageSetBase Create(Format format, byte[] imageData, PlatformFormat platformFormat, byte[] platformData)
		{
			ImageSetBase result = new ImageSet();
			// ImageFormat is None whenever there is no image data, whatever format was passed.
			result.ImageFormat = imageData == null ? Format.None : format;
			result.ImageData = imageData;
			result.UnsupportedFormat = platformFormat;
			result.UnsupportedData = platformData;
			return result;
		}

		/// <summary>
		/// Creates an image set holding a rendered bitmap: 32-bit RGBA pixels, rows from the top.
		/// </summary>
		public static ImageSetBase CreateBitmap(Size size, byte[] pixels)
		{
			ImageSetBase result = new ImageSet();
			result.m_size = size;
			result.m_pixels = pixels;
			return result;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the format of <see cref="ImageData"/>.
		/// </summary>
		public Format ImageFormat { get; protected set; }

		/// <summary>
		/// Gets the portable image data, or null.
		/// </summary>
		public byte[] ImageData { get; protected set; }

		/// <summary>
		/// Gets the format of the platform data this set holds without showing it (a PDF page is
		/// <see cref="PlatformFormat.PDFDoc"/>).
		/// </summary>
		public PlatformFormat UnsupportedFormat { get; private set; }

		/// <summary>
		/// Gets the platform data, or null.
		/// </summary>
		public byte[] UnsupportedData { get; private set; }

		/// <summary>
		/// Gets the PDF document of the page shown, or null.
		/// </summary>
		public PDFDocumentBase PDFSourceDocument { get; private set; }

		/// <summary>
		/// Gets the index of the PDF page shown.
		/// </summary>
		public int PDFPageIndex { get; private set; }

		/// <summary>
		/// Gets or sets the text of the slide.
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Gets whether the set holds an image or slide.
		/// </summary>
		public bool HasImage
		{
			// A PDF page counts, because it sets UnsupportedFormat to PDFDoc.
			get { return ImageFormat != Format.None || UnsupportedFormat != PlatformFormat.None || m_pixels != null; }
		}

		/// <summary>
		/// Gets the size of the image in pixels (of a PDF page, in points); empty if unknown.
		/// </summary>
		public Size Size
		{
			get
			{
				if (m_size == null)
				{
					if (PDFSourceDocument != null)
					{
						// A PDF page's size takes precedence over any portable image data.
						m_size = PDFSourceDocument.GetPageSizeInPoints(PDFPageIndex);
					}
					else
					{
						m_size = ReadImageSize(ImageFormat, ImageData);
					}
				}

				// An empty size is cached as well, so unreadable data is not parsed again.
				return m_size.Value;
			}
		}

		#endregion

		/// <summary>
		/// Gets a copy of the rendered bitmap's RGBA pixels (with every alpha set to opaque if
		/// <paramref name="opaque"/>), or null if the set holds no rendered bitmap.
		/// </summary>
		public virtual byte[] GetBitmapData(bool opaque)
		{
			if (m_pixels == null)
			{
				return null;
			}

			// Copied so callers can change the result. Alpha is every fourth byte starting at
			// index 3.
			byte[] data = (byte[])m_pixels.Clone();
			if (opaque)
			{
				for (int i = 3; i < data.Length; i += 4)
				{
					data[i] = 255;
				}
			}
			return data;
		}

		/// <summary>
		/// Releases the rendered bitmap.
		/// </summary>
		public virtual void Dispose()
		{
			// Only the pixels go; a cached Size remains.
			m_pixels = null;
		}

		public virtual object Clone()
		{
			// MemberwiseClone shares m_pixels and the PDF document with the original; the two data
			// arrays are copied below.
			ImageSetBase clone = (ImageSetBase)MemberwiseClone();
			clone.ImageData = ImageData == null ? null : (byte[])ImageData.Clone();
			clone.UnsupportedData = UnsupportedData == null ? null : (byte[])UnsupportedData.Clone();
			return clone;
		}

		/// <summary>
		/// Reads the dimensions from the header of PNG data or the frame header of JPEG data.
		/// </summary>
		static Size ReadImageSize(Format format, byte[] data)
		{
			if (data == null)
			{
				return Size.Empty;
			}

			if (format == Format.PNG && data.Length >= 24)
			{
				// After the 8-byte PNG signature and the IHDR length and type, width and height
				// are big-endian at offsets 16 and 20.
				return new Size(ReadBigEndian(data, 16, 4), ReadBigEndian(data, 20, 4));
			}

			if (format == Format.JPEG)
			{
				// Skips the 2-byte start-of-image marker. Each segment is 0xFF, a marker byte and
				// a big-endian length that counts itself but not the marker.
				int pos = 2;
				// Needs 9 bytes so a frame header's height and width fit. Data that ends early or
				// is not on a marker gives Size.Empty.
				while (pos + 9 <= data.Length && data[pos] == 0xFF)
				{
					byte marker = data[pos + 1];
					int segmentLength = ReadBigEndian(data, pos + 2, 2);
					// Start-of-frame markers are 0xC0 to 0xCF, except 0xC4, 0xC8 and 0xCC, which
					// are not frame headers.
					bool isFrameHeader = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
					if (isFrameHeader)
					{
						// In a frame header, precision comes first, then height at offset 5 and
						// width at offset 7.
						return new Size(ReadBigEndian(data, pos + 7, 2), ReadBigEndian(data, pos + 5, 2));
					}

					pos += 2 + segmentLength;
				}
			}

			return Size.Empty;
		}

		static int ReadBigEndian(byte[] data, int offset, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
			{
				value = (value << 8) | data[offset + i];
			}

			return value;
		}
	}
}
