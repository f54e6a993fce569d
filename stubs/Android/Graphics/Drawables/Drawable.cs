// Stand-in for Android's android.graphics.drawable package (Xamarin.Android binding): Drawable, ColorDrawable, BitmapDrawable, GradientDrawable, LayerDrawable; settings kept, nothing drawn.
using System;
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		private Rect m_bounds = new Rect();

		public Rect Bounds
		{
			get => m_bounds;
			// Setting Bounds here stores the given Rect as is and never calls OnBoundsChange,
			// whereas Android's Bounds setter goes through setBounds, which copies the values.
			set => m_bounds = value;
		}

		public virtual int IntrinsicWidth => -1;

		public virtual int IntrinsicHeight => -1;

		public virtual int Alpha { get; set; } = 255;

		public ColorFilter ColorFilter { get; private set; }

		/// <summary>The tint colour, when one was set.</summary>
		public int? Tint { get; private set; }

		public abstract int Opacity { get; }

		public abstract void Draw(Canvas canvas);

		public abstract void SetAlpha(int alpha);

		public abstract void SetColorFilter(ColorFilter colorFilter);

		public void SetColorFilter(Color color, PorterDuff.Mode mode)
		{
			SetColorFilter(new PorterDuffColorFilter(color, mode));
		}

		public void SetColorFilter(int color, PorterDuff.Mode mode)
		{
			SetColorFilter(new Color(color), mode);
		}

		internal void KeepColorFilter(ColorFilter colorFilter)
		{
			ColorFilter = colorFilter;
		}

		public void ClearColorFilter()
		{
			SetColorFilter(null);
		}

		public virtual void SetTint(int tintColor)
		{
			Tint = tintColor;
		}

		public virtual void SetTintList(ColorStateList tint)
		{
			Tint = tint?.DefaultColor;
		}

		public void SetBounds(int left, int top, int right, int bottom)
		{
			m_bounds = new Rect(left, top, right, bottom);
			// This runs on every call, even when the bounds are unchanged; Android calls
			// onBoundsChange only when a side actually changes.
			OnBoundsChange(m_bounds);
		}

		protected virtual void OnBoundsChange(Rect bounds)
		{
		}

		public virtual Drawable Mutate() => this;

		/// <summary>
		/// This does nothing here; Android asks the drawable's callback to redraw it.
		/// </summary>
		public void InvalidateSelf()
		{
		}
	}

	/// <summary>Base of the stand-in's own drawables: keeps alpha and colour filter.</summary>
	public abstract class PlainDrawable : Drawable
	{
		public override int Opacity => -3;

		public override void Draw(Canvas canvas)
		{
		}

		public override void SetAlpha(int alpha)
		{
			Alpha = alpha;
		}

		public override void SetColorFilter(ColorFilter colorFilter)
		{
			KeepColorFilter(colorFilter);
		}
	}

	/// <summary>A drawable made of other drawables, one shown at a time.</summary>
	public class DrawableContainer : PlainDrawable
	{
	}

	/// <summary>A drawable resource (res/drawable/...): a placeholder that knows its resource.</summary>
	public class ResourceDrawable : PlainDrawable
	{
		public ResourceDrawable(int resourceId, string name)
		{
			ResourceId = resourceId;
			Name = name;
		}

		public int ResourceId { get; }

		public string Name { get; }

		public override int IntrinsicWidth => 24;

		public override int IntrinsicHeight => 24;

		public override string ToString() => "@drawable/" + Name;
	}

	public class ColorDrawable : PlainDrawable
	{
		public ColorDrawable()
		{
		}

		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }

		public override string ToString() => Color.ToString();
	}

	public class BitmapDrawable : PlainDrawable
	{
		/// <summary>
		/// The Resources argument is dropped, so the intrinsic size is the bitmap's pixel size;
		/// Android scales that size by the bitmap and target densities.
		/// </summary>
		public BitmapDrawable(Resources res, Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; }

		public override int IntrinsicWidth => Bitmap.Width;

		public override int IntrinsicHeight => Bitmap.Height;
	}

	public class GradientDrawable : PlainDrawable
	{
		public GradientDrawable()
		{
		}

		public GradientDrawable(Orientation orientation, int[] colors)
		{
			GradientOrientation = orientation;
			Colors = colors;
		}

		public Orientation GradientOrientation { get; set; }

		public int[] Colors { get; private set; }

		public int StrokeWidth { get; private set; }

		public Color StrokeColor { get; private set; }

		public float CornerRadius { get; set; }

		public void SetColor(int argb)
		{
			Colors = new[] { argb };
		}

		public void SetColor(Color color) => SetColor(color.ToArgb());

		public void SetStroke(int width, Color color)
		{
			StrokeWidth = width;
			StrokeColor = color;
		}

		public void SetCornerRadius(float radius)
		{
			CornerRadius = radius;
		}

		public enum Orientation
		{
			TopBottom = 0,
			TrBl = 1,
			RightLeft = 2,
			BrTl = 3,
			BottomTop = 4,
			BlTr = 5,
			LeftRight = 6,
			TlBr = 7
		}
	}

	public class LayerDrawable : PlainDrawable
	{
		private readonly Drawable[] m_layers;
		private readonly Rect[] m_insets;

		public LayerDrawable(Drawable[] layers)
		{
			m_layers = (Drawable[])layers.Clone();
			m_insets = new Rect[layers.Length];
		}

		public int NumberOfLayers => m_layers.Length;

		public Drawable GetDrawable(int index) => m_layers[index];

		public void SetLayerInset(int index, int l, int t, int r, int b)
		{
			m_insets[index] = new Rect(l, t, r, b);
		}

		public Rect GetLayerInset(int index) => m_insets[index];
	}
}

namespace Android.Graphics.Pdf
{
	public enum PdfRenderMode
	{
		ForDisplay = 1,
		ForPrint = 2
	}

	/// <summary>Opens a PDF and reads its page count and page sizes (from the /Type /Page objects' MediaBox); renders no pixels.</summary>
	public sealed class PdfRenderer : Java.Lang.Object
	{
		private readonly System.Collections.Generic.List<Android.Util.Size> m_pages = new System.Collections.Generic.List<Android.Util.Size>();
		private Page m_open;

		public PdfRenderer(Android.OS.ParcelFileDescriptor input)
		{
			string text = System.Text.Encoding.Latin1.GetString(System.IO.File.ReadAllBytes(input.Path));
			System.Text.RegularExpressions.Regex page = new System.Text.RegularExpressions.Regex(@"/Type\s*/Page(?![a-zA-Z])");
			System.Text.RegularExpressions.Regex box = new System.Text.RegularExpressions.Regex(@"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]");
			System.Text.RegularExpressions.Match defaultBox = box.Match(text);
			foreach (System.Text.RegularExpressions.Match m in page.Matches(text))
			{
				int end = text.IndexOf("endobj", m.Index, StringComparison.Ordinal);
				int start = text.LastIndexOf(" obj", m.Index, StringComparison.Ordinal);
				string obj = text.Substring(Math.Max(0, start), (end < 0 ? text.Length : end) - Math.Max(0, start));
				System.Text.RegularExpressions.Match b = box.Match(obj);
				if (!b.Success)
					b = defaultBox;
				Func<int, double> v = i => b.Success ? double.Parse(b.Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture) : 0;
				m_pages.Add(b.Success ? new Android.Util.Size((int)(v(3) - v(1)), (int)(v(4) - v(2))) : new Android.Util.Size(612, 792));
			}
			// Android throws IOException for any file that is not a PDF, but here the error comes
			// only when no page object is found.
			if (m_pages.Count == 0)
				throw new System.IO.IOException("file not in PDF format or corrupted");
		}

		public int PageCount => m_pages.Count;

		public Page OpenPage(int index)
		{
			if (m_open != null)
				throw new InvalidOperationException("Current page not closed");
			if (index < 0 || index >= m_pages.Count)
				throw new ArgumentOutOfRangeException(nameof(index));
			m_open = new Page(this, index, m_pages[index]);
			return m_open;
		}

		/// <summary>
		/// Close only forgets the open page, and the renderer stays usable; Android throws on any
		/// use after close.
		/// </summary>
		public void Close()
		{
			m_open = null;
		}

		public sealed class Page : Java.Lang.Object
		{
			private readonly PdfRenderer m_renderer;

			internal Page(PdfRenderer renderer, int index, Android.Util.Size size)
			{
				m_renderer = renderer;
				Index = index;
				Width = size.Width;
				Height = size.Height;
			}

			public int Index { get; }

			public int Width { get; }

			public int Height { get; }

			/// <summary>
			/// Render draws nothing into the destination bitmap.
			/// </summary>
			public void Render(Bitmap destination, Rect destClip, Matrix transform, PdfRenderMode renderMode)
			{
			}

			public void Close()
			{
				if (m_renderer.m_open == this)
					m_renderer.m_open = null;
			}

			public override void Dispose()
			{
				Close();
			}
		}
	}
}
