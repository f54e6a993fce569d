/*
 * Something that paints itself onto a given Android graphics canvas.
 */
using Android.Graphics;

using AudioNote.Model;

namespace AudioNote.Platform.Droid.Controls
{
	internal interface IScribbleViewDrawable
	{
		void Draw(Canvas canvas);
	}
}
