using Android.Graphics;

namespace AudioNote.Platform.Droid.View
{
	/// <summary>
	/// The icon of a chunk colour: a disc filled with the colour, ringed when selected.
	/// </summary>
	internal class ChunkColourDrawable : ColourDrawableBase
	{
		public override void Draw(Canvas canvas)
		{
			RectF area = DrawingArea;
			float ringWidth = AndroidUtils.ConvertDpToPx(SelectionStrokeDp);
			// The ring is drawn at radius, one ring width inside the edge. The fill is one more
			// width in, leaving a gap: a 24 px area with a 2 px ring gives radius 10 and a fill of
			// radius 8.
			float radius = System.Math.Min(area.Width(), area.Height()) / 2f - ringWidth;
			canvas.DrawCircle(area.CenterX(), area.CenterY(), radius - ringWidth, FillPaint);
			if (ShowAsSelected)
			{
				canvas.DrawCircle(area.CenterX(), area.CenterY(), radius, SelectionPaint);
			}
		}
	}
}
