/*
 * Static colour helpers for drawing: a weighted luminance measure, linear blending of two colours,
 * and capping of near-white lightness through HSLColour. A further helper picks a readable
 * foreground, inverting it when its luminance is too close to the background's.
 */
using System;
using System.Drawing;

namespace AudioNote.Util
{
	class ColourUtils
	{
		public ColourUtils()
		{
		}
		
		public static float Luminance(Color colour)
		{
			float result;

			float r = colour.R / 255.0f, g = colour.G / 255.0f, b = colour.B / 255.0f;
			// The weights favour green: white gives 1.0, pure green 0.7152 and pure blue 0.0722.
			result = r*0.2126f + g*0.7152f + b*0.0722f;
			return result;
		}
		
		public static Color MixColours(Color colA, Color colB, float mix)
		{
			if (mix <= 0)
			{
				return colA;
			}
			if (mix >= 1)
			{
				return colB;
			}

			// Blends each channel, alpha included; a mix of 0.25 between black and white gives 255
			// × 0.25 = 63.75, which rounds to 64.
			float r = colA.R * (1 - mix) + colB.R * mix;
			float g = colA.G * (1 - mix) + colB.G * mix;
			float b = colA.B * (1 - mix) + colB.B * mix;
			float a = colA.A * (1 - mix) + colB.A * mix;

			int ri = (int)Math.Round(r);
			int gi = (int)Math.Round(g);
			int bi = (int)Math.Round(b);
			int ai = (int)Math.Round(a);

			ri = Math.Max(0, Math.Min(ri, 255));
			gi = Math.Max(0, Math.Min(gi, 255));
			bi = Math.Max(0, Math.Min(bi, 255));
			ai = Math.Max(0, Math.Min(ai, 255));	

			return Color.FromArgb(ai, ri, gi, bi);
		}
		
		public static Color DarkenLightColours(Color baseColour)
		{
			HSLColour hslColour = new HSLColour(baseColour);

			// ToArgb compares alpha too, so only opaque white takes this branch, and the
			// replacement is opaque.
			if (baseColour.ToArgb() == Color.White.ToArgb())
			{
				baseColour = Color.FromArgb(240, 240, 240);
			}
			else if (hslColour.L > 240 / 255f)
			{
				// Other colours whose HSL lightness exceeds 240/255 keep their hue, saturation and
				// alpha, and only their lightness is lowered.
				hslColour.L = 240 / 255f;
				baseColour = hslColour.ToRGBAColour();
			}

			return baseColour;
		}

		public static Color AdjustColourForBackground(Color fgColour, Color bgColour)
		{
			float diff = Math.Abs(ColourUtils.Luminance(fgColour) - ColourUtils.Luminance(bgColour));

			// Example: white text on (230,230,230) has a luminance difference of about 0.098,
			// which is under 0.25, so it is inverted to black.
			if (diff < 0.25f)
			{
				return ColourUtils.Invert(fgColour);
			}

			return fgColour;
		}
		
		public static Color Invert(Color colour)
		{
			return Color.FromArgb(colour.A, 255 - colour.R, 255 - colour.G, 255 - colour.B);
		}
	}
}
