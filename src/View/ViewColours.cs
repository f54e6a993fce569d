using System;
using System.Drawing;
using AudioNote.Util;
using AudioNote.View;
using Color = System.Drawing.Color;

namespace AudioNote.View
{
	/// <summary>
	/// Methods offering helpful functions for handling colours when displaying views.
	/// </summary>
	internal static class ViewColours
	{
		public const int LIGHTEN_ALPHA = 128;
		public const int DARKEN_ALPHA = 80;
		public const float GRADIENT_CONTRAST = 0.15f;
		public const float VIRTUAL_CHUNK_ALPHA = 0.5f;

		public static Color GetChunkOutlineColour(Color fillColour)
		{
			// Each channel is scaled to 85% and alpha is kept, so 200 becomes 170. Because the
			// factor is below 1, results always stay within 0..255.
			return Color.FromArgb(fillColour.A, (int)Math.Round(fillColour.R * 0.85), (int)Math.Round(fillColour.G * 0.85), (int)Math.Round(fillColour.B * 0.85));
		}

		/// <summary>
		/// Get dark and light colours that can be used as part of a gradient, based on a colour. 
		/// 
		/// The gradient will run diagonally from the top-left (dark) to bottom-right (light) corners of the view, causing
		/// a light shadow to appear in the bottom-right.
		/// </summary>
		public static void GetGradientColours(Color baseColour, out Color dark, out Color light)
		{
			HSLColour hBaseColour = new HSLColour(baseColour);
			// The light colour is the dark one plus GRADIENT_CONTRAST. For example, L 0.6 gives
			// dark 0.51 and light 0.66.
			float h1L = hBaseColour.L * 0.85f;
			float h2L = hBaseColour.L * 0.85f + GRADIENT_CONTRAST;
			dark = new HSLColour(hBaseColour.H, hBaseColour.S, h1L, baseColour.A);
			light = new HSLColour(hBaseColour.H, hBaseColour.S, h2L, baseColour.A);
		}

		/// <summary>
		/// Returns whether a highlight colour should be based on white or black.
		/// </summary>
		public static Boolean HighlightLighten(Color bgColour)
		{
			// A luminance below 0.3 counts as a dark background, so the highlight lightens it.
			return ColourUtils.Luminance(bgColour) < 0.3;
		}

		/// <summary>
		/// Gets a suitable highlight colour to overlay a bgColour.
		/// </summary>
		public static Color GetHighlightColour(Color bgColour)
		{
			if (HighlightLighten(bgColour))
				return Color.FromArgb(LIGHTEN_ALPHA, System.Drawing.Color.White);
			else
				return Color.FromArgb(DARKEN_ALPHA, System.Drawing.Color.Black);
		}

		/// <summary>
		/// Gets a colour which is suitable to show a highlighted version of bgColour without the benefit of alpha blending.
		/// </summary>
		public static Color GetHighlightedColour(Color bgColour)
		{
			int red = bgColour.R;
			int green = bgColour.G;
			int blue = bgColour.B;
			if (HighlightLighten(bgColour))
			{
				// This matches overlaying white at LIGHTEN_ALPHA. For example, a channel of 0
				// becomes about 128 and 255 stays 255.
				float lighten = 0.5019608f; // 128 / 255
				red = (int)((255 * lighten) + (red * (1.0f - lighten)));
				green = (int)((255 * lighten) + (green * (1.0f - lighten)));
				blue = (int)((255 * lighten) + (blue * (1.0f - lighten)));
			}
			else
			{
				// This matches overlaying black at DARKEN_ALPHA. For example, a channel of 200
				// becomes 137.
				float darken = 0.3137255f; // 80 / 255
				red = (int)(red * (1.0f - darken));
				green = (int)(green * (1.0f - darken));
				blue = (int)(blue * (1.0f - darken));
			}

			// Color.FromArgb throws outside 0..255, so channels are clamped first.
			red = Math.Max(0, Math.Min(red, 255));
			green = Math.Max(0, Math.Min(green, 255));
			blue = Math.Max(0, Math.Min(blue, 255));

			// The result is always opaque, because bgColour's alpha is dropped.
			return Color.FromArgb(red, green, blue);
		}

		//
		// Section colour operations
		//
		public static Color GetAlternateSectionBg(int sectionShadeDifference, Color normalSectionBg)
		{
			// The difference is in percent of lightness, so 10 lowers L by 0.1 and a negative
			// value lightens.
			if (sectionShadeDifference == 0)
				return normalSectionBg;
			HSLColour comparisonColour = new HSLColour(normalSectionBg);
			comparisonColour.L -= sectionShadeDifference / 100.0f;
			return comparisonColour.ToRGBAColour();
		}

		/// <summary>
		/// Gets a section colour that contrasts with another section colour strongly in hue or lightness, for use with a lightweight
		/// alternative to the highlight colour algorithm used on chunks to indicate a virtual chunk highlight. Use sparingly as it's garish.
		/// This on-the-fly colour is dependent on the baseColour that is supplied as input, so is not translatable as a straightforward
		/// global colour substitution for the gradient colour.
		/// </summary>
		public static Color GetContrastingSectionColour(Color baseColour)
		{
			HSLColour hBaseColour = new HSLColour(baseColour);
			// Below 0.05 saturation the hue is not visible, so lightness is shifted instead. For
			// example, L 0.9 becomes 0.4.
			if (hBaseColour.S < 0.05f)
			{
				// pure white or black, so this will contrast up (for white) or down (for black)
				float newLightness = (hBaseColour.L + 0.5f) % 1.0f;
				hBaseColour.L = newLightness;
			}
			else
			{
				// hue difference of 120deg = equal spacing for RGB so gives the greatest contrast in hue
				float newHue = (hBaseColour.H + 120) % 360;
				// For example, H 300 becomes 60.
				hBaseColour.H = newHue;
			}
			return hBaseColour.ToRGBAColour();
		}

		//
		// Link/Virtual Link colour operations
		//
		public static Color GetLinkHighlightColour(Color bgColour)
		{
			if (HighlightLighten(bgColour))
				return Color.FromArgb(LIGHTEN_ALPHA, System.Drawing.Color.White);
			// Alpha 51 is 20% black.
			return Color.FromArgb((int)(255 * 0.2f), System.Drawing.Color.Black);
		}

		public static Color GetLinkHoverHighlightColour(Color bgColour)
		{
			if (HighlightLighten(bgColour))
				return Color.FromArgb((int)(255 * 0.4f), System.Drawing.Color.White);
			// Alpha 26 is about 10% black, and the white case above is alpha 102.
			return Color.FromArgb(26, System.Drawing.Color.Black);
		}

	}
}
