/*
 * Lists colour templates, each row showing the template's name, a horizontal strip of its colours
 * and an icon marking the list's default template. Each row owns a nested RecyclerView with its
 * own colour list adapter and controller, built once when the row is inflated. When a row is
 * reused, only the controller's ColourKey, the heading and the icon are updated. The activity is
 * held through a weak reference, so the adapter does not keep it alive.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Content;

using AudioNote.Model;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Platform.Droid.ViewHolder;
using AudioNote.Platform.Droid.Adapter;
using AudioNote.Platform.Droid.Util;
using AudioNote.Platform.Droid;
using AudioNote.Util.Prefs;
using Java.Lang;
using AudioNote.Controller;
using AudioNote.Util;
using AndroidX.RecyclerView.Widget;

namespace AudioNote.Platform.Droid.Adapter
{
    using View = Android.Views.View;

    /// <summary>
    /// Adapter for the colour template list. Presents a series of grid view
    /// colour displays as run-off-screen list items in a list view.  Clicking
    /// on them will select the specific template.  There are three distinct
    /// colours in the template, with various different uses.
    /// </summary>
	class ColourTemplateListAdapter : BaseAdapter<ColourKey>
	{
        #region Members
        /// <summary>
        /// Used only to reach the layout inflater when a new row has to be created.
        /// </summary>
        private WeakReference<Activity> m_weakActivityContext;
		private ColourTemplateList m_colourTemplateList;
        #endregion // Members

        #region Constructors
		public ColourTemplateListAdapter(Activity context, ColourTemplateList templateList)
		{
            if (context == null)
                throw new ArgumentNullException("context");
			if (templateList == null)
				throw new ArgumentNullException("templateList");
            m_weakActivityContext = new WeakReference<Activity>(context);
			m_colourTemplateList = templateList;
            // The default indicator is shown unless a caller turns it off.
            this.ShowDefaultIndicator = true;
		}
        #endregion // Constructors

        #region Properties
        public override ColourKey this[int position]
		{
			get { return m_colourTemplateList[position]; }
		}

		public override int Count
		{
			get { return m_colourTemplateList.Count; }
		}

        public bool ShowDefaultIndicator { get; set; }
        #endregion // Properties

        #region Methods
        public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
            ColourTemplateViewHolder holder = null;
            if (null == convertView)
			{
                Activity context = null;
                if (m_weakActivityContext.TryGetTarget(out context))
                {
                    // Inflation happens only while the activity can still be reached through the
                    // weak reference.
                    convertView = context.LayoutInflater.Inflate(Resource.Layout.colour_pick_layout, null);
                    var adapter = new ColourListRecyclerAdapter();
                    // Each row gets its own adapter and controller pair. The controller is created
                    // with the parent's context and then linked back to the adapter, which reads
                    // its data through ViewController.
                    var controller = new AudioNote.Platform.Droid.Forms.ColourListController(parent.Context, adapter);
                    controller.ShowDefaultChunkColour = false;
                    controller.ShowDefaultSectionColour = false;
                    adapter.ViewController = controller;
                    holder = new ColourTemplateViewHolder(convertView, adapter);
                    holder.List.SetAdapter(adapter);
                    // Lays the template's colours out side by side within the row rather than
                    // stacked.
                    holder.List.SetLayoutManager(new LinearLayoutManager(context, 
                        LinearLayoutManager.Horizontal, false));
                    // The holder is stored in Tag so a reused row can find its views and nested
                    // adapter without searching the layout again.
                    convertView.Tag = holder;
                }
			}
            else
                holder = (ColourTemplateViewHolder)convertView.Tag;

            holder.Heading.Text = m_colourTemplateList[position].DisplayName;
            // Setting the key on the existing controller is how a reused row switches to the
            // template at this position.
            holder.Adapter.ViewController.ColourKey = m_colourTemplateList[position];
            // A row counts as the default when its template equals the list's DefaultTemplate by
            // Equals. Gone rather than Invisible removes the icon's space when it is hidden.
            bool isDefault = m_colourTemplateList[position].Equals(m_colourTemplateList.DefaultTemplate);
            if (isDefault && ShowDefaultIndicator)
            {
                holder.DefaultTemplateIcon.Visibility = ViewStates.Visible;
            }
            else
                holder.DefaultTemplateIcon.Visibility = ViewStates.Gone;

            return convertView;
		}
        #endregion // Methods

        #region Classes

        /// <summary>
        /// Derives from Java.Lang.Object because View.Tag only holds Java objects.
        /// </summary>
        private class ColourTemplateViewHolder : Java.Lang.Object
        {
            #region Properties
            public TextView Heading { get; private set; }
            public AndroidX.RecyclerView.Widget.RecyclerView List { get; private set; }
            public ImageView DefaultTemplateIcon { get; private set; }
            public ColourListRecyclerAdapter Adapter { get; private set; }
            #endregion // Properties

            #region Constructors
            public ColourTemplateViewHolder(View view, ColourListRecyclerAdapter adapter)
            {
                this.Heading = view.FindViewById<TextView>(Resource.Id.templateHeading);
                this.List = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.templateList);
                this.DefaultTemplateIcon = view.FindViewById<ImageView>(Resource.Id.defaultIndicator);
                // A layout missing any of these views fails here, when the row is first created,
                // rather than later when it is bound.
                if (Heading == null)
                    throw new ArgumentNullException("Heading");
                if (List == null)
                    throw new ArgumentNullException("List");
                if (DefaultTemplateIcon == null)
                    throw new ArgumentNullException("DefaultTemplateIcon");
                if (adapter == null)
                    throw new ArgumentNullException("adapter");
                this.Adapter = adapter;
            }
            #endregion // Constructors
        }
        #endregion // Classes
    }
}
