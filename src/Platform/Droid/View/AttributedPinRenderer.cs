/*
 * Draws a pin as a filled disc at the path's first point, its diameter the instrument's size in
 * pixels, with the pin's text centred on it in white. Hit testing uses the same disc.
 */
using Android.Graphics;
using AudioNote.Model;
using PointF = System.Drawing.PointF;

namespace AudioNote.Platform.Droid.View
{
	/// <summary>
	/// Draws a scribble pin: a disc of the pin's colour and size at its point, with the pin's text (its number) on it.
	/// </summary>
	internal class AttributedPinRenderer : AttributedPathRenderer
	{
		private readonly Paint m_textPaint;

		public AttributedPinRenderer(AttributedPath path) : base(path)
		{
			m_textPaint = new Paint(PaintFlags.AntiAlias);
			m_textPaint.Color = Color.White;
		}

		public override void Draw(Canvas canvas)
		{
			if (Path == null || Path.DrawingInstrument == null || Points.Count == 0)
			{
				return;
			}
			Paint paint = InstrumentPaint;
			// The inherited paint is set up for strokes, and a disc needs fill.
			paint.SetStyle(Paint.Style.Fill);
			float x = AndroidUtils.ConvertDpToPx(Points[0].X);
			float y = AndroidUtils.ConvertDpToPx(Points[0].Y);
			// StrokeWidth holds the instrument size in pixels, so a 20 dp pin at density 2 is 40
			// px wide with a 20 px radius.
			float radius = paint.StrokeWidth / 2f;
			canvas.DrawCircle(x, y, radius, paint);

			string text = (Path.DrawingInstrument as PinScribbleInstrument)?.Text;
			if (!string.IsNullOrEmpty(text))
			{
				m_textPaint.TextSize = radius;
				// Subtracting half the text's width centres it, and adding a third of the radius
				// lowers the baseline so the text sits near the middle.
				canvas.DrawText(text, x - m_textPaint.MeasureText(text) / 2f, y + radius / 3f, m_textPaint);
			}
		}

		public override bool IntersectsCircle(PointF centre, float radius)
		{
			if (Path == null || Points.Count == 0)
			{
				return false;
			}
			float pinRadius = Path.DrawingInstrument == null ? 0 : Path.DrawingInstrument.Size / 2f;
			// Passing the same point twice makes Distance a plain point distance, in dp like the
			// points.
			return Distance(centre, Points[0], Points[0]) <= radius + pinRadius;
		}
	}
}
