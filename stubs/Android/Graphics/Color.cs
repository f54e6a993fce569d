// Stand-in for Android's android.graphics.Color (Xamarin.Android binding: a struct of A, R, G, B).
using System;

namespace Android.Graphics
{
	public struct Color : IEquatable<Color>
	{
		private readonly int m_argb;

		public Color(int argb)
		{
			m_argb = argb;
		}

		public Color(int r, int g, int b) : this(r, g, b, 255)
		{
		}

		public Color(int r, int g, int b, int a)
		{
			m_argb = ((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff);
		}

		public Color(byte r, byte g, byte b, byte a) : this((int)r, g, b, a)
		{
		}

		public byte A => (byte)(m_argb >> 24);

		public byte R => (byte)(m_argb >> 16);

		public byte G => (byte)(m_argb >> 8);

		public byte B => (byte)m_argb;

		public int ToArgb() => m_argb;

		public static implicit operator int(Color c) => c.m_argb;

		public static int Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha).m_argb;

		public static int Rgb(int red, int green, int blue) => new Color(red, green, blue).m_argb;

		public static int GetAlphaComponent(int color) => (color >> 24) & 0xff;

		public static int GetRedComponent(int color) => (color >> 16) & 0xff;

		public static int GetGreenComponent(int color) => (color >> 8) & 0xff;

		public static int GetBlueComponent(int color) => color & 0xff;

		public static Color ParseColor(string colorString) => new Color(Android.Content.Res.ResourceTable.ParseColor(colorString));

		public static readonly Color Transparent = new Color(0);
		public static readonly Color Black = new Color(unchecked((int)0xff000000));
		public static readonly Color White = new Color(unchecked((int)0xffffffff));
		public static readonly Color Red = new Color(unchecked((int)0xffff0000));
		public static readonly Color Green = new Color(unchecked((int)0xff00ff00));
		public static readonly Color Blue = new Color(unchecked((int)0xff0000ff));
		public static readonly Color Gray = new Color(unchecked((int)0xff888888));
		public static readonly Color DarkGray = new Color(unchecked((int)0xff444444));
		public static readonly Color LightGray = new Color(unchecked((int)0xffd3d3d3));
		public static readonly Color LightBlue = new Color(unchecked((int)0xffadd8e6));
		public static readonly Color Yellow = new Color(unchecked((int)0xffffff00));

		public bool Equals(Color other) => m_argb == other.m_argb;

		public override bool Equals(object obj) => obj is Color c && Equals(c);

		public override int GetHashCode() => m_argb;

		public static bool operator ==(Color a, Color b) => a.m_argb == b.m_argb;

		public static bool operator !=(Color a, Color b) => a.m_argb != b.m_argb;

		public override string ToString() => "#" + ((uint)m_argb).ToString("x8");
	}
}
