using System;
using System.Drawing;

using AudioNote.Model;

namespace AudioNote.Util
{
	/// <summary>
	/// Makes renderers that draw a slide image with its scribble into a bitmap (for the frames of an exported video).
	/// </summary>
	internal static class RendererUtils
	{
		/// <summary>
		/// Creates a renderer for an image (or null) with a scribble over it (or null).
		/// </summary>
		public static ImageRendererBase CreateRenderer(ImageSetBase image, Scribble scribble)
		{
			return new BitmapRenderer(image, scribble);
		}

		/// <summary>
		/// Renders into a bitmap of 32-bit RGBA pixels: the background colour, with the image's own bitmap (where
		/// it holds one) scaled into the destination rectangle. Compressed images (JPEG, PNG) and scribble strokes
		/// are not decoded or drawn here.
		/// </summary>
		class BitmapRenderer : ImageRendererBase
		{
			ImageSetBase m_image;
			Scribble m_scribble;

			public BitmapRenderer(ImageSetBase image, Scribble scribble)
			{
				m_image = image;
				m_scribble = scribble;
			}

			public override Size Size
			{
				get
				{
					if (m_image != null && !m_image.Size.IsEmpty)
					{
						return m_image.Size;
					}
					return m_scribble != null ? m_scribble.Size : Size.Empty;
				}
			}

			public override ImageSetBase Render(Size imageSize, Rectangle destRect, Color bgCol)
			{
				byte[] pixels = new byte[imageSize.Width * imageSize.Height * 4];
				for (int i = 0; i < pixels.Length; i += 4)
				{
					pixels[i] = bgCol.R;
					pixels[i + 1] = bgCol.G;
					pixels[i + 2] = bgCol.B;
					pixels[i + 3] = bgCol.A;
				}

				byte[] source = m_image != null ? m_image.GetBitmapData(false) : null;
				if (source != null && destRect.Width > 0 && destRect.Height > 0)
				{
					Size sourceSize = m_image.Size;
					for (int y = Math.Max(0, destRect.Top); y < Math.Min(imageSize.Height, destRect.Bottom); y++)
					{
						int sy = (y - destRect.Top) * sourceSize.Height / destRect.Height;
						for (int x = Math.Max(0, destRect.Left); x < Math.Min(imageSize.Width, destRect.Right); x++)
						{
							int sx = (x - destRect.Left) * sourceSize.Width / destRect.Width;
							Array.Copy(source, (sy * sourceSize.Width + sx) * 4, pixels, (y * imageSize.Width + x) * 4, 4);
						}
					}
				}

				return ImageSetBase.CreateBitmap(imageSize, pixels);
			}

			public override void Dispose()
			{
				m_image = null;
				m_scribble = null;
			}
		}
	}
}
