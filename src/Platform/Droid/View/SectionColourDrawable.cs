using Android.Graphics;

namespace AudioNote.Platform.Droid.View
{
	/// <summary>
	/// The icon of a section colour: a rounded square filled with the colour; when selected and
	/// <see cref="ShowSelectionBorder"/> is set, a border is drawn around it.
	/// </summary>
	internal class SectionColourDrawable : ColourDrawableBase
	{
		/// <summary>The corner radius of the square, in dp.</summary>
		private const float CornerRadiusDp = 3f;

		/// <summary>
		/// Gets or sets whether the selected icon is shown with a border.
		/// </summary>
		public bool ShowSelectionBorder { get; set; }

		/// <summary>
		/// The fill sits two stroke widths inside the area and the border one stroke width inside,
		/// leaving a gap between them. With a 2 dp stroke at density 2 the inset is 4 px, so in a
		/// 48 px area the fill is 32 px wide and the border rectangle 40 px.
		/// </summary>
		public override void Draw(Canvas canvas)
		{
			RectF area = DrawingArea;
			float inset = AndroidUtils.ConvertDpToPx(SelectionStrokeDp);
			float radius = AndroidUtils.ConvertDpToPx(CornerRadiusDp);
			// Copied so that Inset shrinks the local rectangle and not DrawingArea itself.
			RectF square = new RectF(area);
			square.Inset(inset * 2, inset * 2);
			canvas.DrawRoundRect(square, radius, radius, FillPaint);
			// The fill keeps its smaller size even when no border is drawn, so selecting an icon
			// never shifts or resizes it.
			if (ShowAsSelected && ShowSelectionBorder)
			{
				RectF border = new RectF(area);
				border.Inset(inset, inset);
				canvas.DrawRoundRect(border, radius, radius, SelectionPaint);
			}
		}
	}
}
