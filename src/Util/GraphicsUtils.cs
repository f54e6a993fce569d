using System;
using System.Drawing;

namespace AudioNote.Util
{
	/// <summary>
	/// Geometry helpers for drawing: fitting an image into an area and snapping coordinates to whole pixels.
	/// </summary>
	internal static class GraphicsUtils
	{
		/// <summary>
		/// Gets the size that <paramref name="size"/> takes when fitted into <paramref name="maxSize"/>.
		/// </summary>
		/// <param name="size">The size to fit.</param>
		/// <param name="maxSize">The area to fit it into.</param>
		/// <param name="preserveAspectRatio">If true the size is scaled evenly so that it just fits; otherwise it takes
		/// the whole area.</param>
		public static Size FitSize(Size size, Size maxSize, bool preserveAspectRatio)
		{
			if (!preserveAspectRatio || size.Width <= 0 || size.Height <= 0)
			{
				return maxSize;
			}

			double scale = Math.Min((double)maxSize.Width / size.Width, (double)maxSize.Height / size.Height);
			return new Size((int)Math.Round(size.Width * scale), (int)Math.Round(size.Height * scale));
		}

		/// <summary>
		/// Gets the rectangle that <paramref name="size"/> takes when fitted, with its aspect ratio, into an area of
		/// <paramref name="maxSize"/>, centred in it.
		/// </summary>
		/// <param name="size">The size to fit.</param>
		/// <param name="maxSize">The area to fit it into.</param>
		/// <param name="scaleUp">If false a size that already fits keeps its size.</param>
		public static Rectangle FitRectangle(Size size, Size maxSize, bool scaleUp = true)
		{
			Size fitted = size;
			if (scaleUp || size.Width > maxSize.Width || size.Height > maxSize.Height)
			{
				fitted = FitSize(size, maxSize, preserveAspectRatio: true);
			}

			return new Rectangle((maxSize.Width - fitted.Width) / 2, (maxSize.Height - fitted.Height) / 2, fitted.Width, fitted.Height);
		}

		/// <summary>
		/// Rounds a coordinate in points to the nearest whole pixel of a screen with <paramref name="scale"/> pixels per point.
		/// </summary>
		public static float SnapToPixel(float value, float scale)
		{
			if (scale <= 0)
			{
				return value;
			}

			return (float)Math.Round(value * scale) / scale;
		}
	}
}
