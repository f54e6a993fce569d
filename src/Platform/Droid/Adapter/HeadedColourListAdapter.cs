/*
 * Shows colour lists under headings, reading the group count, headings, labels and drawables from
 * a ColourListController assigned through ViewController. The grouped base adapter turns list
 * positions into group and index pairs and calls the heading and item methods here. With no
 * controller there are no groups, so the list stays empty until one is set. Dividers between items
 * can be switched off in the constructor.
 */
using System;
using Android.Views;
using Android.Widget;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Platform.Droid.ViewHolder;

namespace AudioNote.Platform.Droid.Adapter
{
	using View = Android.Views.View;

	/// <summary>
	/// This class acts like a list view adapter that controls headings with colour list
	/// items below each heading, with the data supplied by a colour list controller.
	/// </summary>
	class HeadedColourListAdapter : GroupedBaseAdapter
	{
        #region Properties
        public ColourListController ViewController { get; set; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// headingsEnabled goes straight to the base class, which then counts one heading position
        /// for each group.
        /// </summary>
        public HeadedColourListAdapter(LayoutInflater inflater, bool headingsEnabled=true, bool dividersEnabled=true)
            : base(headingsEnabled)
		{
			if (null == inflater)
				throw new ArgumentNullException("inflater");
			m_inflater = inflater;
            m_dividersEnabled = dividersEnabled;
		}
        #endregion // Constructors
        #region Members

        protected LayoutInflater m_inflater;
        protected bool m_dividersEnabled;

        #endregion // Members

        #region Methods


        /// <summary>
        /// You must be protected virtual here to allow sub-classes to override.
        /// </summary>
        protected virtual void InflateListItem(ViewGroup parent, out View view, out ColourListItemViewHolder viewHolder)
        {
            // Subclasses may use another layout, but the holder must be a
            // ColourListItemViewHolder, because GetItemView casts Tag to that type.
            view = m_inflater.Inflate(Resource.Layout.colour_list_layout, parent, false);
            viewHolder = new ColourListItemViewHolder(view);
        }

        protected override View GetItemView(int groupIdx, int index, View convertView, ViewGroup parent)
		{
            ColourListItemViewHolder viewHolder;

            if (null == convertView)
			{
                InflateListItem(parent, out convertView, out viewHolder);
                convertView.Tag = viewHolder;
			}
			else
				viewHolder = (ColourListItemViewHolder)convertView.Tag;

            // Without a controller, the row is returned as it was, with no new data set.
            if (ViewController != null)
            {
                String label;
                Android.Graphics.Drawables.Drawable foreground;
                Android.Graphics.Drawables.Drawable background;
                ViewController.GetListItemData(groupIdx, index, out label, out foreground, out background);

                viewHolder.TextView.Text = label;
                // The controller's foreground drawable becomes the image view's background, and
                // its background drawable fills the whole row.
                viewHolder.ImageView.Background = foreground;
                convertView.Background = background;
                viewHolder.DividerView.Visibility = m_dividersEnabled ? ViewStates.Visible : ViewStates.Gone;
            }

			return convertView;
		}


		protected override View GetHeadingView(int groupIdx, View convertView, ViewGroup parent)
		{
            SimpleHeadingViewHolder viewHolder;
            if (null == convertView)
			{
				convertView = m_inflater.Inflate(Resource.Layout.heading_layout, parent, false);
                viewHolder = new SimpleHeadingViewHolder(convertView.FindViewById<TextView>(Resource.Id.title));
                convertView.Tag = viewHolder;
			}
            else
                viewHolder = (SimpleHeadingViewHolder)convertView.Tag;

            // No null check is needed in normal use: Count is zero while ViewController is null,
            // so there is no heading position to request.
            viewHolder.Title.Text = ViewController.GetHeadingForGroup(groupIdx);
			return convertView;
		}


		protected override int GetGroupSize(int groupIdx)
		{
            if (ViewController != null)
            {
                return ViewController.GetColourCountForGroup(groupIdx);
            }
            return 0;
		}


		protected override int GetGroupCount()
		{
            if (ViewController != null)
            {
                return ViewController.ColourGroupCount;
            }
            return 0;
		}


		protected override Java.Lang.Object GetItem(int groupIdx, int index)
		{
            // No item object is exposed for any row.
            return null;
        }
        #endregion // Methods
    }
}
