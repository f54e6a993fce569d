/*
 * Holds references to the image, text, drop placeholder and divider views of a colour list row.
 */
using Android.Views;
using Android.Widget;

namespace AudioNote.Platform.Droid.ViewHolder
{
    using View = Android.Views.View;

    internal class ColourListItemViewHolder : Java.Lang.Object
    {
        public View ImageView { get; set; }
        public TextView TextView { get; set; }
        public ImageView DropPlaceholderView { get; set; }
        public View DividerView { get; set; }

        public ColourListItemViewHolder()
		{
		}

		/// <summary>
		/// Looks up each child by its resource id in the given row layout; a child missing from
		/// that layout leaves its property null.
		/// </summary>
		public ColourListItemViewHolder(View parent)
		{
			ImageView = parent.FindViewById<View>(Resource.Id.cl_image);
			TextView = parent.FindViewById<TextView>(Resource.Id.cl_text);
			DropPlaceholderView = parent.FindViewById<ImageView>(Resource.Id.cl_dr_placeholder);
			DividerView = parent.FindViewById<View>(Resource.Id.cl_divider);
		}
	}
}
