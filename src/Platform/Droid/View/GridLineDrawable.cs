using Android.Graphics;
using Android.Graphics.Drawables;

namespace AudioNote.Platform.Droid.View
{
	/// <summary>
	/// Square grid lines over a scribble's area (the drawable's bounds), drawn behind the strokes.
	/// </summary>
	internal class GridLineDrawable : Drawable
	{
		/// <summary>Opacity value of a drawable with see-through parts (PixelFormat.TRANSLUCENT).</summary>
		private const int TranslucentOpacity = -3;

		/// <summary>The distance between grid lines, in dp.</summary>
		private const float LineSpacingDp = 20f;

		private readonly Paint m_paint;

		public GridLineDrawable()
		{
			m_paint = new Paint(PaintFlags.AntiAlias);
			m_paint.SetStyle(Paint.Style.Stroke);
			m_paint.StrokeWidth = AndroidUtils.ConvertDpToPx(1f);
		}

		/// <summary>
		/// Gets or sets the colour of the lines.
		/// </summary>
		public Color Colour
		{
			get { return m_paint.Color; }
			set
			{
				m_paint.Color = value;
				InvalidateSelf();
			}
		}

		public override int Opacity
		{
			get { return TranslucentOpacity; }
		}

		public override void Draw(Canvas canvas)
		{
			Rect bounds = Bounds;
			float spacing = AndroidUtils.ConvertDpToPx(LineSpacingDp);
			// The lines start one spacing in from the edge, and none are drawn on the edges. At
			// scale 1, bounds 0..100 give lines at 20, 40, 60 and 80.
			for (float x = bounds.Left + spacing; x < bounds.Right; x += spacing)
			{
				canvas.DrawLine(x, bounds.Top, x, bounds.Bottom, m_paint);
			}
			for (float y = bounds.Top + spacing; y < bounds.Bottom; y += spacing)
			{
				canvas.DrawLine(bounds.Left, y, bounds.Right, y, m_paint);
			}
		}

		public override void SetAlpha(int alpha)
		{
			// A later Colour set replaces this alpha, because setting a paint's colour also sets
			// its alpha.
			m_paint.Alpha = alpha;
			InvalidateSelf();
		}

		public override void SetColorFilter(ColorFilter colorFilter)
		{
			m_paint.ColorFilter = colorFilter;
			InvalidateSelf();
		}
	}
}
