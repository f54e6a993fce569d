/*
 * Shows a list of colours as image views whose drawables come from a shared controller, and tracks
 * which one is selected. A tap goes from the view to its holder and then to this adapter, which
 * writes the position into the controller. The controller's change events then come back here,
 * where every row is rebound and the adapter's own SelectedPositionChanged is raised. The colour
 * list and the selection live only in the controller, so the properties here simply pass through
 * to it.
 */
using Android.Views;
using Android.Widget;
using DrawingColor = System.Drawing.Color;
using System.Collections.Generic;
using AudioNote.Platform.Droid.View;
using System;
using AudioNote.Model;
using Android.Content;
using AudioNote.Platform.Droid.Util;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.Widget;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Adapter
{
    using View = Android.Views.View;

    /// <summary>
    /// Adapder for the colour picker. Displays a colour chooser suitable for choosing either
    /// stylus or highlighter colours. The selected brush colour will be visibly selected.  
    /// </summary>
	class ColourPickerRecyclerAdapter : RecyclerView.Adapter
	{
        public event EventHandler SelectedPositionChanged;

        private ColourPickerAdapterController m_controller;

        /// <summary>
        /// A null colour list yields zero rows rather than an exception.
        /// </summary>
        public override int ItemCount { get { return m_controller.Colours==null ? 0 : m_controller.Colours.Count; } }

        public IList<DrawingColor> Colours
        {
            get { return m_controller.Colours; }
            set { m_controller.Colours = value; }
        }

        public int SelectedPosition
        {
            get { return m_controller.SelectedPosition; }
            set { m_controller.SelectedPosition = value; }
        }

        public ColourPickerRecyclerAdapter(IList<DrawingColor> colours, ColourKey.ColourType type, Context context)
		{
			m_controller = new ColourPickerAdapterController(colours, type, context);
            // Both controller events lead to a full rebind, because a new selection or a new list
            // can change the drawable of any row.
            m_controller.SelectedPositionChanged += Controller_SelectedPositionChanged;
            m_controller.ColoursListChanged += Controller_ColoursListChanged;
        }

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
            var imageView = (ImageView)holder.ItemView;
            imageView.SetImageDrawable(m_controller.CreateColourDrawable(position));
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
            var vh = new ViewHolder(m_controller.CreateView());
            vh.Click += ViewHolder_Click;
            return vh;
		}

        private void ViewHolder_Click(object sender, EventArgs e)
        {
            var vh = (ViewHolder)sender;
            // The position is read at click time through BindingAdapterPosition, because holders
            // are recycled and the row a holder shows changes after it is created.
            this.SelectedPosition = vh.BindingAdapterPosition;
        }

        private class ViewHolder : RecyclerView.ViewHolder
        {
            public event EventHandler Click;

            public ViewHolder(View view) : base(view)
            {
                view.Click += View_Click;
            }

            private void View_Click(object sender, EventArgs e)
            {
                // Re-raised with the holder as sender so the adapter can read that holder's
                // current position.
                Click?.Invoke(this, e);
            }
        }

        private void Controller_SelectedPositionChanged(object sender, EventArgs e)
        {
            NotifyDataSetChanged();
            SelectedPositionChanged?.Invoke(this, e);
        }

        private void Controller_ColoursListChanged(object sender, EventArgs e)
        {
            NotifyDataSetChanged();
            // Replacing the colour list also raises SelectedPositionChanged to this adapter's
            // listeners.
            SelectedPositionChanged?.Invoke(this, e);
        }
    }
}
