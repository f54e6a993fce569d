using System;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace AudioNote.Platform.Droid.View
{
	/// <summary>
	/// Base of the icons that show a chunk or section colour in the colour lists and pickers: a shape
	/// filled with <see cref="Colour"/>, drawn with a ring around it when <see cref="ShowAsSelected"/>.
	/// </summary>
	internal abstract class ColourDrawableBase : Drawable
	{
		/// <summary>Opacity value of a drawable with see-through parts (PixelFormat.TRANSLUCENT).</summary>
		private const int TranslucentOpacity = -3;

		/// <summary>The icon's size when it is given no bounds, in dp.</summary>
		private const float IntrinsicSizeDp = 24f;

		/// <summary>The width of the selection ring, in dp.</summary>
		protected const float SelectionStrokeDp = 2f;

		private Color m_colour;
		private bool m_showAsSelected;
		/// <summary>
		/// Set by SetAlpha. The fill uses the lower of this and the colour's own alpha, so colour
		/// alpha 200 with SetAlpha 100 gives 100.
		/// </summary>
		private int m_alpha = 255;
		private readonly Paint m_fillPaint;
		private readonly Paint m_selectionPaint;

		protected ColourDrawableBase()
		{
			m_colour = Color.Transparent;
			m_fillPaint = new Paint(PaintFlags.AntiAlias);
			m_fillPaint.SetStyle(Paint.Style.Fill);
			m_selectionPaint = new Paint(PaintFlags.AntiAlias);
			m_selectionPaint.SetStyle(Paint.Style.Stroke);
			m_selectionPaint.StrokeWidth = AndroidUtils.ConvertDpToPx(SelectionStrokeDp);
			// The ring always uses this colour. SetAlpha and SetColorFilter change only the fill.
			m_selectionPaint.Color = Color.DarkGray;
		}

		/// <summary>
		/// Gets or sets the colour the icon shows.
		/// </summary>
		public Color Colour
		{
			get { return m_colour; }
			set
			{
				m_colour = value;
				InvalidateSelf();
			}
		}

		/// <summary>
		/// Gets or sets whether the icon is drawn as the selected one.
		/// </summary>
		public bool ShowAsSelected
		{
			get { return m_showAsSelected; }
			set
			{
				m_showAsSelected = value;
				InvalidateSelf();
			}
		}

		public override int IntrinsicWidth
		{
			// Converted on every call, so 24 dp at scale 2 is about 48 px.
			get { return AndroidUtils.ConvertDpToPxInt(IntrinsicSizeDp); }
		}

		public override int IntrinsicHeight
		{
			get { return AndroidUtils.ConvertDpToPxInt(IntrinsicSizeDp); }
		}

		public override int Opacity
		{
			// Always reported as translucent, since the colour may be see-through and the area
			// outside the shape is left empty.
			get { return TranslucentOpacity; }
		}

		/// <summary>
		/// Gets the paint that fills the shape with <see cref="Colour"/>.
		/// </summary>
		protected Paint FillPaint
		{
			get
			{
				m_fillPaint.Color = m_colour;
				m_fillPaint.Alpha = Math.Min(m_colour.A, m_alpha);
				return m_fillPaint;
			}
		}

		/// <summary>
		/// Gets the paint that draws the selection ring.
		/// </summary>
		protected Paint SelectionPaint
		{
			get { return m_selectionPaint; }
		}

		/// <summary>
		/// Gets the area to draw in: the bounds, or the intrinsic size when no bounds were set.
		/// </summary>
		protected RectF DrawingArea
		{
			get
			{
				Rect bounds = Bounds;
				// Before bounds are set, drawing uses the intrinsic size at the origin.
				if (bounds == null || bounds.IsEmpty)
				{
					return new RectF(0, 0, IntrinsicWidth, IntrinsicHeight);
				}
				return new RectF(bounds);
			}
		}

		public override void SetAlpha(int alpha)
		{
			m_alpha = alpha;
			InvalidateSelf();
		}

		public override void SetColorFilter(ColorFilter colorFilter)
		{
			m_fillPaint.ColorFilter = colorFilter;
			InvalidateSelf();
		}
	}
}
