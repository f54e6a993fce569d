using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Text.Style;

namespace AudioNote.Platform.Droid
{
	/// <summary>
	/// Helpers for the Android side of the app: the application context, conversions between
	/// device-independent units (dp, which the shared code works in) and screen pixels, and text links.
	/// </summary>
	internal static class AndroidUtils
	{
		/// <summary>
		/// Gets the application's context.
		/// </summary>
		public static Context AppContext
		{
			// The application context has no activity theme; it is used here for resources only.
			get { return Android.App.Application.Context; }
		}

		/// <summary>
		/// Gets the number of pixels in one dp on this screen.
		/// </summary>
		public static float DpPxScale
		{
			// Density is 1.0 at 160 dpi, so a 320 dpi screen gives 2.0.
			get { return AppContext.Resources.DisplayMetrics.Density; }
		}

		/// <summary>
		/// Gets the name the device is shown by to other computers (manufacturer and model).
		/// </summary>
		public static string DeviceFriendlyName
		{
			get
			{
				string manufacturer = Build.Manufacturer ?? "";
				string model = Build.Model ?? "";
				// Avoids repeating the maker when the model already names it, so maker "Maker" and
				// model "MAKER M1" gives "MAKER M1". An empty manufacturer matches any model,
				// which is then returned alone.
				if (model.StartsWith(manufacturer, StringComparison.OrdinalIgnoreCase))
				{
					return model;
				}
				// Trim removes the stray space when either part is empty.
				return (manufacturer + " " + model).Trim();
			}
		}

		/// <summary>
		/// Converts a length in dp to pixels.
		/// </summary>
		public static float ConvertDpToPx(float dp)
		{
			return dp * DpPxScale;
		}

		/// <summary>
		/// Converts a rectangle in dp to pixels.
		/// </summary>
		public static Rectangle ConvertDpToPx(Rectangle dp)
		{
			// Each edge is rounded on its own, so size can differ from scaled size. At density
			// 1.5, Left 1 and Right 4 become 2 and 6, a width of 4 px where 3 × 1.5 = 4.5.
			return Rectangle.FromLTRB(ConvertDpToPxInt(dp.Left), ConvertDpToPxInt(dp.Top),
				ConvertDpToPxInt(dp.Right), ConvertDpToPxInt(dp.Bottom));
		}

		/// <summary>
		/// Converts a length in dp to a whole number of pixels.
		/// </summary>
		public static int ConvertDpToPxInt(float dp)
		{
			// Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
			return (int)Math.Round(ConvertDpToPx(dp));
		}

		/// <summary>
		/// Converts a length in pixels to dp.
		/// </summary>
		public static float ConvertPxToDp(float px)
		{
			return px / DpPxScale;
		}

		/// <summary>
		/// Converts a length in pixels to a whole number of dp.
		/// </summary>
		public static int ConvertPxToDpInt(float px)
		{
			return (int)Math.Round(ConvertPxToDp(px));
		}

		/// <summary>
		/// Converts an Android size to a <see cref="System.Drawing.Size"/>.
		/// </summary>
		public static Size Convert(Android.Util.Size size)
		{
			return new Size(size.Width, size.Height);
		}

		/// <summary>
		/// Gets the size of the window's display area, in pixels.
		/// </summary>
		public static Android.Graphics.Point GetWindowSize()
		{
			var metrics = AppContext.Resources.DisplayMetrics;
			return new Android.Graphics.Point(metrics.WidthPixels, metrics.HeightPixels);
		}

		/// <summary>
		/// Makes the first occurrence of each given text in <paramref name="text"/> a link that calls its click handler.
		/// </summary>
		/// <param name="text">The text holding the links.</param>
		/// <param name="handlers">The click handler for each link text.</param>
		/// <returns>The text with the links set.</returns>
		public static Java.Lang.ICharSequence SetLinkClickHandler(ISpanned text, Dictionary<string, ClickableSpan> handlers)
		{
			// Works on a copy; the input text is not changed.
			SpannableString result = new SpannableString(text);
			string plain = result.ToString();
			foreach (var handler in handlers)
			{
				// Empty keys are skipped, since IndexOf would match an empty string at 0.
				if (string.IsNullOrEmpty(handler.Key))
				{
					continue;
				}
				// Only the first, case-sensitive ordinal match gets the link.
				int start = plain.IndexOf(handler.Key, StringComparison.Ordinal);
				if (start < 0)
				{
					continue;
				}
				int end = start + handler.Key.Length;
				// URL spans overlapping the link text are removed so a click runs only the
				// handler, not the URL.
				foreach (var span in result.GetSpans(start, end, null))
				{
					if (span is URLSpan)
					{
						result.RemoveSpan(span);
					}
				}
				// Text typed at either edge of the link is not added to it.
				result.SetSpan(handler.Value, start, end, SpanTypes.ExclusiveExclusive);
			}
			return result;
		}
	}
}
