/*
 * Holds the title TextView of a heading row and derives from Java.Lang.Object, so it can be passed
 * to Android APIs that take Java objects.
 */
using Android.Widget;

namespace AudioNote.Platform.Droid.ViewHolder
{
    internal class SimpleHeadingViewHolder : Java.Lang.Object
	{
		public TextView Title { get; set; }

		public SimpleHeadingViewHolder()
		{
		}

		public SimpleHeadingViewHolder(TextView title)
		{
			Title = title;
		}
	}
}
