/*
 * Colour value in hue, saturation, lightness and alpha that can be built from, or converted back
 * to, a System.Drawing Color. Hue is kept in degrees from 0 up to 360, and the other three
 * components are fractions from 0 to 1. Every constructor and setter clamps them except the RGB
 * constructor, which computes them directly. The implicit conversion lets an HSLColour be passed
 * wherever a Color is expected.
 */
using System;
using System.Drawing;

namespace AudioNote.Util
{
	internal struct HSLColour
	{
		public static implicit operator Color(HSLColour hslColour)
		{
			return hslColour.ToRGBAColour();
		}

		public float H
		{
			get { return this.hue; }
			// C# % keeps the sign, so -30 stays -30 and is clamped to 0 rather than wrapping to
			// 330, while 400 becomes 40.
			set { this.hue = Clamp(value % 360f, 360f, 0f); }
		}

		public float S
		{
			get { return this.saturation; }
			set { this.saturation = Clamp(value); }
		}

		public float L
		{
			get { return this.lightness; }
			set { this.lightness = Clamp(value); }
		}

		public float A
		{
			get { return this.alpha; }
			set { this.alpha = Clamp(value); }
		}
		
		public HSLColour(float hue, float saturation, float lightness) :
		this(hue, saturation, lightness, 1f)
		{
		}

		public HSLColour(float hue, float saturation, float lightness, float alpha)
		{
			this.hue = Clamp(hue % 360f, 360f, 0f);
			this.saturation = Clamp(saturation);
			this.lightness = Clamp(lightness);
			this.alpha = Clamp(alpha);
		}

		public HSLColour(Color rgbColour)
		{
			float red = rgbColour.R / 255f;
			float green = rgbColour.G / 255f;
			float blue = rgbColour.B / 255f;

			float max, min;

			max = Math.Max(red, Math.Max(green, blue));
			min = Math.Min(red, Math.Min(green, blue));

			// Example, orange (255,128,0): max 1, min 0, lightness 0.5, saturation 1 / 1 = 1. The
			// red branch then gives hue 60 × 0.502 ≈ 30.1.
			this.lightness = (max + min) / 2f;
			if (max == min)
			{
				this.saturation = 0f;
			}
			else if (this.lightness > 0.5f)
			{
				this.saturation = (max - min) / (2f - (max + min));
			}
			else
			{
				this.saturation = (max - min) / (max + min);
			}

			if (max == min)
			{
				this.hue = 0f;
			}
			else if (max == red)
			{
				// Adding 360 when green is below blue keeps the hue positive: (255,0,128) gives 60
				// × -0.502 + 360 ≈ 329.9.
				this.hue = 60f * ((green - blue) / (max - min)) + (green < blue ? 360f : 0f);
			}
			else if (max == green)
			{
				this.hue = 60f * ((blue - red) / (max - min)) + 120f;
			}
			else
			{
				// max == blue
				this.hue = 60f * ((red - green) / (max - min)) + 240f;
			}

			// Forces the computed hue into the 0 to 360 range before it is stored.
			if (this.hue < 0f)
			{
				this.hue = 0f;
			}
			else if (this.hue >= 360)
			{
				this.hue %= 360f;
			}

			this.alpha = rgbColour.A / 255f;
		}

		/// <summary>
		/// q and p are the highest and lowest channel values. Each channel samples a piecewise
		/// curve at the hue shifted by +1/3, 0 or -1/3 of a turn and wrapped into 0..1. The curve
		/// rises from p to q over the first sixth, stays at q until one half, falls back to p by
		/// two thirds, and stays at p after that.
		/// </summary>
		public Color ToRGBAColour()
		{
			float red, green, blue, p, q;

			if (this.L < 0.5)
			{
				q = this.L * (1 + this.S);
			}
			else
			{
				q = this.L + this.S - this.L * this.S;
			}

			// With zero saturation, q and p both equal L, so every channel is L: L 0.25 gives 0.25
			// × 255 = 63.75, which rounds to 64.
			p = 2 * this.L - q;

			float tR, tG, tB;

			float hk = this.H / 360f;

			tR = hk + 0.333333337f;
			if (tR < 0)
			{
				tR += 1;
			}
			if (tR > 1)
			{
				tR -= 1;
			}

			tG = hk;
			if (tG < 0)
			{
				tG += 1;
			}
			if (tG > 1)
			{
				tG -= 1;
			}

			tB = hk - 0.333333337f;
			if (tB < 0)
			{
				tB += 1;
			}
			if (tB > 1)
			{
				tB -= 1;
			}

			if (tR < 0.166666672f)
			{
				red = p + ((q - p) * 6 * tR);
			}
			else if (tR < 0.5f)
			{
				red = q;
			}
			else if (tR < 0.6666667f)
			{
				red = p + ((q - p) * 6 * (0.666666687f - tR));
			}
			else
			{
				red = p;
			}

			if (tG < 0.166666672f)
			{
				green = p + ((q - p) * 6 * tG);
			}
			else if (tG < 0.5f)
			{
				green = q;
			}
			else if (tG < 0.6666667f)
			{
				green = p + ((q - p) * 6 * (0.666666687f - tG));
			}
			else
			{
				green = p;
			}

			if (tB < 0.166666672f)
			{
				blue = p + ((q - p) * 6 * tB);
			}
			else if (tB < 0.5f)
			{
				blue = q;
			}
			else if (tB < 0.6666667f)
			{
				blue = p + ((q - p) * 6 * (0.666666687f - tB));
			}
			else
			{
				blue = p;
			}

			// Clamped before scaling so the rounded values stay within 0..255, the range
			// Color.FromArgb accepts.
			red = Clamp(red);
			green = Clamp(green);
			blue = Clamp(blue);

			int ri = (int)Math.Round(red * 255d);
			int gi = (int)Math.Round(green * 255d);
			int bi = (int)Math.Round(blue * 255d);
			int ai = (int)Math.Round(this.A * 255d);

			return Color.FromArgb(ai, ri, gi, bi);
		}

		private static float Clamp(float value)
		{
			return Clamp(value, 1, 0);
		}

		/// <summary>
		/// The argument order is value, then max, then min.
		/// </summary>
		private static float Clamp(float value, float max, float min)
		{
			if (value < min)
				return min;

			if (value > max)
				return max;

			return value;
		}


		private float hue;
		private float saturation;
		private float lightness;
		private float alpha;
	}
}
