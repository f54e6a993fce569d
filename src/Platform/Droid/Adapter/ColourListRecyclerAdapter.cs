/*
 * Feeds a RecyclerView with colour buttons arranged in groups, using ColourListController as the
 * only data source. GroupedRecyclerAdapter asks for the group count and group sizes, creates one
 * square plain View per item, then binds each holder to its group and index. Binding sets the
 * view's background from the controller's drawable for that group and index. With no controller
 * set, the list has zero groups and binding leaves backgrounds untouched. Assigning a different
 * controller refreshes the whole list.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AudioNote.Model;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Platform.Droid.Util;
using AudioNote.Platform.Droid.View;
using AudioNote.Platform.Droid.ViewHolders;
using Java.Lang;
using Math = System.Math;

namespace AudioNote.Platform.Droid.Adapter
{
	internal class ColourListRecyclerAdapter : GroupedRecyclerAdapter
	{
		#region Member Variables

		ColourListController m_viewController;

		#endregion

		#region Properties

		public ColourListController ViewController
		{
			get { return m_viewController; }
			set
			{
				// Reassigning the same controller is a no-op; only a different reference triggers
				// a full refresh.
				if (m_viewController != value)
				{
					m_viewController = value;
					NotifyDataSetChanged();
				}
			}
		}

		#endregion

		#region Constructors

		public ColourListRecyclerAdapter()
		{
		}

		#endregion

		#region Methods

		#region Override RecyclerView.Adapter Members

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            //old controller used line size for both width and height, not sure why
            int buttonSize = (int)Math.Floor(parent.Context.Resources.GetDimension(Resource.Dimension.al_colourListButtonSize));
            // Each item is a bare View whose look comes entirely from the background set in
            // OnBindViewHolder. It is square, with width and height both set to the floored
            // dimension.
            Android.Views.View contentView = new Android.Views.View(parent.Context);
            contentView.LayoutParameters = new ViewGroup.LayoutParams(buttonSize, buttonSize);
            // The holder also gets the view three levels up (parent.Parent.Parent); the cast
            // throws if that ancestor is not an Android View.
            var colViewHolder = new ColourListRecyclerViewHolder(contentView, (Android.Views.View)parent.Parent.Parent);
            return colViewHolder;
        }

        //previous java GetView used the convert view to then set the new images/properties
        //viewholder approach for recycler views replaces the convert view, setting the colour to
        //be positioned is handled before getting to this point.
        protected override void OnBindViewHolder(RecyclerView.ViewHolder holder, int group, int index)
        {
			// The cast relies on every holder coming from OnCreateViewHolder above.
			var colourHolder = (ColourListRecyclerViewHolder)holder;
            // The group and index are stored on the holder so it can report its position later
            // without asking the adapter.
            colourHolder.Group = group;
            colourHolder.Index = index;
            if(m_viewController != null)
            {
                colourHolder.ItemView.Background = m_viewController.GetListItemDrawable(group, index, false);
            }
        }

		protected override int GetGroupSize(int group)
		{
			// Returning 0 when there is no controller keeps the grouped layout empty rather than
			// failing.
			if(m_viewController != null)
			{
				return m_viewController.GetColourCountForGroup(group);
			}

			return 0;
		}

		protected override int GetGroupCount()
		{
			if(m_viewController != null)
				return m_viewController.ColourGroupCount;

			return 0;
		}

		#endregion

		#endregion
	}
}
