// Stand-in for Android's android.graphics package (Xamarin.Android binding): geometry and Matrix do real arithmetic; Paint, Canvas and Bitmap keep their settings and sizes but draw no pixels.
using System;
using System.Collections.Generic;

namespace Android.Graphics
{
	public class PointF : Java.Lang.Object
	{
		public PointF()
		{
		}

		public PointF(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float X { get; set; }

		public float Y { get; set; }
	}

	public class Rect : Java.Lang.Object
	{
		public Rect()
		{
		}

		public Rect(int left, int top, int right, int bottom)
		{
			Set(left, top, right, bottom);
		}

		public int Left { get; set; }

		public int Top { get; set; }

		public int Right { get; set; }

		public int Bottom { get; set; }

		public int Width() => Right - Left;

		public int Height() => Bottom - Top;

		/// <summary>
		/// This divides, which rounds toward zero, while Android shifts right. For Left -4 and
		/// Right 1 this gives -1, but Android gives -2.
		/// </summary>
		public int CenterX() => (Left + Right) / 2;

		public int CenterY() => (Top + Bottom) / 2;

		public bool IsEmpty => Left >= Right || Top >= Bottom;

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public bool Contains(int x, int y) => x >= Left && x < Right && y >= Top && y < Bottom;

		public void Offset(int dx, int dy)
		{
			Left += dx;
			Right += dx;
			Top += dy;
			Bottom += dy;
		}

		public override string ToString() => "Rect(" + Left + ", " + Top + " - " + Right + ", " + Bottom + ")";
	}

	public class RectF : Java.Lang.Object
	{
		public RectF()
		{
		}

		public RectF(float left, float top, float right, float bottom)
		{
			Set(left, top, right, bottom);
		}

		public RectF(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom)
		{
		}

		public RectF(RectF r) : this(r.Left, r.Top, r.Right, r.Bottom)
		{
		}

		public float Left { get; set; }

		public float Top { get; set; }

		public float Right { get; set; }

		public float Bottom { get; set; }

		public float Width() => Right - Left;

		public float Height() => Bottom - Top;

		public float CenterX() => (Left + Right) / 2;

		public float CenterY() => (Top + Bottom) / 2;

		public bool IsEmpty => Left >= Right || Top >= Bottom;

		public void Set(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public bool Contains(float x, float y) => x >= Left && x < Right && y >= Top && y < Bottom;

		public void Offset(float dx, float dy)
		{
			Left += dx;
			Right += dx;
			Top += dy;
			Bottom += dy;
		}

		public void Inset(float dx, float dy)
		{
			Left += dx;
			Right -= dx;
			Top += dy;
			Bottom -= dy;
		}

		public void Union(float x, float y)
		{
			Left = Math.Min(Left, x);
			Top = Math.Min(Top, y);
			Right = Math.Max(Right, x);
			Bottom = Math.Max(Bottom, y);
		}

		public override string ToString() => "RectF(" + Left + ", " + Top + ", " + Right + ", " + Bottom + ")";
	}

	/// <summary>A 3x3 affine transform (the last row stays 0 0 1).</summary>
	public class Matrix : Java.Lang.Object
	{
		// a c tx / b d ty : x' = a x + c y + tx, y' = b x + d y + ty
		private float m_a = 1, m_b, m_c, m_d = 1, m_tx, m_ty;

		public Matrix()
		{
		}

		public Matrix(Matrix src)
		{
			Set(src);
		}

		public bool IsIdentity => m_a == 1 && m_b == 0 && m_c == 0 && m_d == 1 && m_tx == 0 && m_ty == 0;

		public void Set(Matrix src)
		{
			if (src == null)
			{
				Reset();
				return;
			}
			m_a = src.m_a;
			m_b = src.m_b;
			m_c = src.m_c;
			m_d = src.m_d;
			m_tx = src.m_tx;
			m_ty = src.m_ty;
		}

		public void Reset()
		{
			m_a = m_d = 1;
			m_b = m_c = m_tx = m_ty = 0;
		}

		private void PostMultiply(float a, float b, float c, float d, float tx, float ty)
		{
			// this = other * this
			float na = a * m_a + c * m_b, nb = b * m_a + d * m_b;
			float nc = a * m_c + c * m_d, nd = b * m_c + d * m_d;
			float ntx = a * m_tx + c * m_ty + tx, nty = b * m_tx + d * m_ty + ty;
			m_a = na;
			m_b = nb;
			m_c = nc;
			m_d = nd;
			m_tx = ntx;
			m_ty = nty;
		}

		private void PreMultiply(float a, float b, float c, float d, float tx, float ty)
		{
			// this = this * other
			float na = m_a * a + m_c * b, nb = m_b * a + m_d * b;
			float nc = m_a * c + m_c * d, nd = m_b * c + m_d * d;
			float ntx = m_a * tx + m_c * ty + m_tx, nty = m_b * tx + m_d * ty + m_ty;
			m_a = na;
			m_b = nb;
			m_c = nc;
			m_d = nd;
			m_tx = ntx;
			m_ty = nty;
		}

		public bool PostTranslate(float dx, float dy)
		{
			PostMultiply(1, 0, 0, 1, dx, dy);
			return true;
		}

		public bool PostScale(float sx, float sy)
		{
			PostMultiply(sx, 0, 0, sy, 0, 0);
			return true;
		}

		public bool PostScale(float sx, float sy, float px, float py)
		{
			PostTranslate(-px, -py);
			PostScale(sx, sy);
			return PostTranslate(px, py);
		}

		public bool PostRotate(float degrees)
		{
			double r = degrees * Math.PI / 180;
			float cos = (float)Math.Cos(r), sin = (float)Math.Sin(r);
			PostMultiply(cos, sin, -sin, cos, 0, 0);
			return true;
		}

		public bool PostConcat(Matrix other)
		{
			PostMultiply(other.m_a, other.m_b, other.m_c, other.m_d, other.m_tx, other.m_ty);
			return true;
		}

		public bool PreConcat(Matrix other)
		{
			PreMultiply(other.m_a, other.m_b, other.m_c, other.m_d, other.m_tx, other.m_ty);
			return true;
		}

		public bool PreTranslate(float dx, float dy)
		{
			PreMultiply(1, 0, 0, 1, dx, dy);
			return true;
		}

		public bool PreScale(float sx, float sy)
		{
			PreMultiply(sx, 0, 0, sy, 0, 0);
			return true;
		}

		public void SetTranslate(float dx, float dy)
		{
			Reset();
			PostTranslate(dx, dy);
		}

		public void SetScale(float sx, float sy)
		{
			Reset();
			PostScale(sx, sy);
		}

		public bool Invert(Matrix inverse)
		{
			float det = m_a * m_d - m_b * m_c;
			if (det == 0)
				return false;
			float a = m_d / det, b = -m_b / det, c = -m_c / det, d = m_a / det;
			inverse.m_a = a;
			inverse.m_b = b;
			inverse.m_c = c;
			inverse.m_d = d;
			inverse.m_tx = -(a * m_tx + c * m_ty);
			inverse.m_ty = -(b * m_tx + d * m_ty);
			return true;
		}

		public void MapPoints(float[] pts)
		{
			for (int i = 0; i + 1 < pts.Length; i += 2)
			{
				float x = pts[i], y = pts[i + 1];
				pts[i] = m_a * x + m_c * y + m_tx;
				pts[i + 1] = m_b * x + m_d * y + m_ty;
			}
		}

		/// <summary>Maps the rectangle's corners and sets it to their bounds; true if the result is still a rectangle.</summary>
		public bool MapRect(RectF rect)
		{
			float[] p = { rect.Left, rect.Top, rect.Right, rect.Top, rect.Left, rect.Bottom, rect.Right, rect.Bottom };
			MapPoints(p);
			rect.Set(Math.Min(Math.Min(p[0], p[2]), Math.Min(p[4], p[6])), Math.Min(Math.Min(p[1], p[3]), Math.Min(p[5], p[7])),
				Math.Max(Math.Max(p[0], p[2]), Math.Max(p[4], p[6])), Math.Max(Math.Max(p[1], p[3]), Math.Max(p[5], p[7])));
			return m_b == 0 && m_c == 0 || m_a == 0 && m_d == 0;
		}

		public float MapRadius(float radius) => radius * (float)Math.Sqrt(Math.Abs(m_a * m_d - m_b * m_c));

		/// <summary>MSCALE_X, MSKEW_X, MTRANS_X, MSKEW_Y, MSCALE_Y, MTRANS_Y, 0, 0, 1.</summary>
		public void GetValues(float[] values)
		{
			values[0] = m_a;
			values[1] = m_c;
			values[2] = m_tx;
			values[3] = m_b;
			values[4] = m_d;
			values[5] = m_ty;
			// The last row is always written as 0 0 1, since this stub keeps no perspective.
			values[6] = 0;
			values[7] = 0;
			values[8] = 1;
		}

		/// <summary>
		/// Entries 6 to 8 are ignored, so a perspective matrix loses its perspective; Android's
		/// Matrix keeps all nine values.
		/// </summary>
		public void SetValues(float[] values)
		{
			m_a = values[0];
			m_c = values[1];
			m_tx = values[2];
			m_b = values[3];
			m_d = values[4];
			m_ty = values[5];
		}
	}

	[Flags]
	public enum PaintFlags
	{
		AntiAlias = 1,
		FilterBitmap = 2,
		Dither = 4,
		UnderlineText = 8,
		StrikeThruText = 16,
		FakeBoldText = 32
	}

	/// <summary>Drawing settings; text is measured at 0.55 em per character.</summary>
	public class Paint : Java.Lang.Object
	{
		public Paint()
		{
		}

		public Paint(PaintFlags flags)
		{
			Flags = flags;
		}

		/// <summary>
		/// This copies flags, colour, stroke width, text size, style, cap and join but not
		/// ColorFilter; Android's copy constructor copies every setting.
		/// </summary>
		public Paint(Paint paint)
		{
			Flags = paint.Flags;
			Color = paint.Color;
			StrokeWidth = paint.StrokeWidth;
			TextSize = paint.TextSize;
			m_style = paint.m_style;
			StrokeCap = paint.StrokeCap;
			StrokeJoin = paint.StrokeJoin;
		}

		private Style m_style = Style.Fill;

		public PaintFlags Flags { get; set; }

		public Color Color { get; set; } = Color.Black;

		public int Alpha
		{
			get => Color.A;
			set => Color = new Color(Color.R, Color.G, Color.B, value);
		}

		public float StrokeWidth { get; set; }

		public float TextSize { get; set; } = 12;

		public bool AntiAlias
		{
			get => (Flags & PaintFlags.AntiAlias) != 0;
			set => Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias;
		}

		public Cap StrokeCap { get; set; } = Cap.Butt;

		public Join StrokeJoin { get; set; } = Join.Miter;

		public ColorFilter ColorFilter { get; set; }

		public Style GetStyle() => m_style;

		public void SetStyle(Style style)
		{
			m_style = style;
		}

		public ColorFilter SetColorFilter(ColorFilter filter)
		{
			ColorFilter = filter;
			return filter;
		}

		public void SetARGB(int a, int r, int g, int b)
		{
			Color = new Color(r, g, b, a);
		}

		public float MeasureText(string text) => (text?.Length ?? 0) * TextSize * 0.55f;

		public float MeasureText(string text, int start, int end) => (end - start) * TextSize * 0.55f;

		public void GetTextBounds(string text, int start, int end, Rect bounds)
		{
			// The bounds come from the text size and the character count, not from glyph outlines.
			// For 4 characters at size 20 the result is (0, -20, 44, 0).
			bounds.Set(0, (int)-TextSize, (int)MeasureText(text, start, end), 0);
		}

		public sealed class Style : Java.Lang.Object
		{
			private readonly string m_name;

			private Style(string name)
			{
				m_name = name;
			}

			public static readonly Style Fill = new Style("FILL");
			public static readonly Style Stroke = new Style("STROKE");
			public static readonly Style FillAndStroke = new Style("FILL_AND_STROKE");

			public override string ToString() => m_name;
		}

		public sealed class Cap : Java.Lang.Object
		{
			private Cap()
			{
			}

			public static readonly Cap Butt = new Cap();
			public static readonly Cap Round = new Cap();
			public static readonly Cap Square = new Cap();
		}

		public sealed class Join : Java.Lang.Object
		{
			private Join()
			{
			}

			public static readonly Join Miter = new Join();
			public static readonly Join Round = new Join();
			public static readonly Join Bevel = new Join();
		}
	}

	/// <summary>A path: its points are kept (for bounds), nothing is drawn.</summary>
	public class Path : Java.Lang.Object
	{
		private readonly List<PointF> m_points = new List<PointF>();

		public Path()
		{
		}

		public Path(Path src)
		{
			m_points.AddRange(src.m_points);
		}

		public bool IsEmpty => m_points.Count == 0;

		public void Reset() => m_points.Clear();

		public void Rewind() => m_points.Clear();

		public void MoveTo(float x, float y) => m_points.Add(new PointF(x, y));

		public void LineTo(float x, float y) => m_points.Add(new PointF(x, y));

		public void QuadTo(float x1, float y1, float x2, float y2)
		{
			m_points.Add(new PointF(x1, y1));
			m_points.Add(new PointF(x2, y2));
		}

		public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3)
		{
			m_points.Add(new PointF(x1, y1));
			m_points.Add(new PointF(x2, y2));
			m_points.Add(new PointF(x3, y3));
		}

		public void Close()
		{
		}

		/// <summary>
		/// Only two opposite corners are kept, which is enough for ComputeBounds; Android adds a
		/// closed four-edge contour.
		/// </summary>
		public void AddRect(RectF rect, Direction dir)
		{
			MoveTo(rect.Left, rect.Top);
			LineTo(rect.Right, rect.Bottom);
		}

		public void AddCircle(float x, float y, float radius, Direction dir)
		{
			MoveTo(x - radius, y - radius);
			LineTo(x + radius, y + radius);
		}

		public void Transform(Matrix matrix)
		{
			foreach (PointF p in m_points)
			{
				float[] pt = { p.X, p.Y };
				matrix.MapPoints(pt);
				p.X = pt[0];
				p.Y = pt[1];
			}
		}

		public void ComputeBounds(RectF bounds, bool exact)
		{
			if (m_points.Count == 0)
			{
				bounds.Set(0, 0, 0, 0);
				return;
			}
			bounds.Set(m_points[0].X, m_points[0].Y, m_points[0].X, m_points[0].Y);
			foreach (PointF p in m_points)
				bounds.Union(p.X, p.Y);
		}

		public enum Direction
		{
			Cw = 0,
			Ccw = 1
		}
	}

	public class ColorFilter : Java.Lang.Object
	{
	}

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode
		{
			Clear = 0,
			Src = 1,
			Dst = 2,
			SrcOver = 3,
			DstOver = 4,
			SrcIn = 5,
			DstIn = 6,
			SrcOut = 7,
			DstOut = 8,
			SrcAtop = 9,
			DstAtop = 10,
			Xor = 11,
			Darken = 16,
			Lighten = 17,
			Multiply = 13,
			Screen = 14,
			Add = 12,
			Overlay = 15
		}
	}

	public class PorterDuffColorFilter : ColorFilter
	{
		public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
		{
			Color = color;
			Mode = mode;
		}

		public Color Color { get; }

		public PorterDuff.Mode Mode { get; }
	}

	public class ColorMatrix : Java.Lang.Object
	{
		private readonly float[] m_array = { 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0 };

		public ColorMatrix()
		{
		}

		public float[] GetArray() => m_array;

		/// <summary>Saturation as Android computes it (0 grey, 1 unchanged).</summary>
		public void SetSaturation(float sat)
		{
			float invSat = 1 - sat;
			float r = 0.213f * invSat, g = 0.715f * invSat, b = 0.072f * invSat;
			float[] m = { r + sat, g, b, 0, 0, r, g + sat, b, 0, 0, r, g, b + sat, 0, 0, 0, 0, 0, 1, 0 };
			Array.Copy(m, m_array, m.Length);
		}
	}

	public class ColorMatrixColorFilter : ColorFilter
	{
		public ColorMatrixColorFilter(ColorMatrix matrix)
		{
			Matrix = matrix;
		}

		public ColorMatrix Matrix { get; }
	}

	/// <summary>A bitmap with a real size; its pixels are not kept.</summary>
	public sealed class Bitmap : Java.Lang.Object
	{
		private Bitmap(int width, int height, Config config)
		{
			Width = width;
			Height = height;
			GetConfig = config;
		}

		public int Width { get; private set; }

		public int Height { get; private set; }

		public Config GetConfig { get; }

		public bool IsRecycled { get; private set; }

		/// <summary>
		/// Every Config counts four bytes per pixel; Android uses two for Rgb565 and one for
		/// Alpha8.
		/// </summary>
		public int ByteCount => Width * Height * 4;

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			// This throws ArgumentException where Android throws IllegalArgumentException.
			if (width <= 0 || height <= 0)
				throw new ArgumentException("width and height must be > 0");
			return new Bitmap(width, height, config);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			return CreateBitmap(dstWidth, dstHeight, src.GetConfig);
		}

		/// <summary>
		/// Nothing checks that the region lies inside the source; Android throws
		/// IllegalArgumentException when x + width or y + height exceeds the source size.
		/// </summary>
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
		{
			return CreateBitmap(width, height, source.GetConfig);
		}

		/// <summary>
		/// Only the flag is set, so the bitmap stays usable; Android throws when a recycled bitmap
		/// is drawn.
		/// </summary>
		public void Recycle()
		{
			IsRecycled = true;
		}

		public void EraseColor(int color)
		{
		}

		public sealed class Config : Java.Lang.Object
		{
			private Config()
			{
			}

			public static readonly Config Argb8888 = new Config();
			public static readonly Config Rgb565 = new Config();
			public static readonly Config Alpha8 = new Config();
		}
	}

	/// <summary>A canvas over a bitmap: keeps its transform stack; draws nothing.</summary>
	public class Canvas : Java.Lang.Object
	{
		private readonly Stack<Matrix> m_saved = new Stack<Matrix>();
		private Matrix m_matrix = new Matrix();

		public Canvas()
		{
		}

		public Canvas(Bitmap bitmap)
		{
			Width = bitmap.Width;
			Height = bitmap.Height;
		}

		public int Width { get; }

		public int Height { get; }

		public Matrix Matrix => new Matrix(m_matrix);

		/// <summary>
		/// Only the matrix is saved; Android's save also saves the clip.
		/// </summary>
		public int Save()
		{
			m_saved.Push(new Matrix(m_matrix));
			return m_saved.Count;
		}

		public void Restore()
		{
			// Android throws IllegalStateException here, but this stub throws
			// InvalidOperationException.
			if (m_saved.Count == 0)
				throw new InvalidOperationException("Underflow in restore");
			m_matrix = m_saved.Pop();
		}

		public void Concat(Matrix matrix)
		{
			m_matrix.PreConcat(matrix);
		}

		public void Translate(float dx, float dy) => m_matrix.PreTranslate(dx, dy);

		public void Scale(float sx, float sy) => m_matrix.PreScale(sx, sy);

		public void SetMatrix(Matrix matrix) => m_matrix.Set(matrix);

		public void DrawColor(Color color)
		{
		}

		public void DrawColor(Color color, PorterDuff.Mode mode)
		{
		}

		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
		{
		}

		public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint)
		{
		}

		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
		{
		}

		public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint)
		{
		}

		public void DrawPath(Path path, Paint paint)
		{
		}

		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
		{
		}

		public void DrawRect(RectF rect, Paint paint)
		{
		}

		public void DrawRect(Rect rect, Paint paint)
		{
		}

		public void DrawRect(float left, float top, float right, float bottom, Paint paint)
		{
		}

		public void DrawCircle(float cx, float cy, float radius, Paint paint)
		{
		}

		public void DrawOval(RectF oval, Paint paint)
		{
		}

		public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
		{
		}

		public void DrawText(string text, float x, float y, Paint paint)
		{
		}

		public void DrawPoint(float x, float y, Paint paint)
		{
		}

		/// <summary>
		/// This always returns true; Android returns false when the resulting clip is empty.
		/// </summary>
		public bool ClipRect(RectF rect) => true;

		public bool ClipRect(Rect rect) => true;
	}
}
