/*
 * Shows slides in a RecyclerView. Each slide is bound with a fixed column width and is drawn
 * highlighted when its position falls inside a range of highlighted positions. Changing that range
 * rebinds only the rows of the old and new ranges. Clicks are reported through ItemClicked with
 * the row's current position and the slide its holder shows.
 */
using System;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using Android.Graphics;
using Android.Views;
using AudioNote.Util;
using AudioNote.Platform.Droid.Util;
using AudioNote.Platform.Droid.View;
using AudioNote.Platform.Droid.ViewHolders;
using Range = AudioNote.Util.Range;

namespace AudioNote.Platform.Droid.Adapter
{
    class SlidePickerRecyclerAdapter : RecyclerView.Adapter
    {
        #region Members
        private IList<ImageSetBase> m_slideList;
        private Range m_highlightedSlidePositions;
        private int m_columnWidth;
        #endregion // Members

        #region Events
        public event EventHandler<SlidePickerEventArgs> ItemClicked;
        #endregion // Events

        #region Properties
        public override int ItemCount => m_slideList.Count;

        public Range HighlightedSlidePositions
        {
            get { return m_highlightedSlidePositions; }
            set
            {
                // Assigning an equal range does nothing, which avoids needless rebinds.
                if (m_highlightedSlidePositions == value)
                    return;
                var previous = m_highlightedSlidePositions;
                m_highlightedSlidePositions = value;
                // The old range is refreshed too, so its rows lose their highlight. For example,
                // moving from start 2 length 3 to start 4 length 1 rebinds rows 2 to 4, then row
                // 4.
                this.NotifyItemRangeChanged(previous.Start,
                    previous.Length);
                this.NotifyItemRangeChanged(value.Start,
                    value.Length);
            }
        }
        #endregion // Properties

        #region Constructors
        public SlidePickerRecyclerAdapter(IList<ImageSetBase> slideList, int columnWidth)
        {
            m_slideList = slideList;
            m_columnWidth = columnWidth;
        }
        #endregion // Constructors

        #region Methods
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (SlideRecyclerViewHolder)holder;
            // Highlighting is decided per position at bind time, so a recycled holder takes on the
            // state of its new row.
            viewHolder.ShowAsHighlighted = m_highlightedSlidePositions
                .Contains(position);
            viewHolder.SetSlide((ImageSet)m_slideList[position],
                m_columnWidth);
        }

        /// <summary>
        /// Every row uses the same template_item layout, and viewType is not consulted.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(
                Resource.Layout.template_item, parent, false);
            var viewHolder = new SlideRecyclerViewHolder((ViewGroup)view);
            viewHolder.Click += ViewHolder_Click;
            return viewHolder;
        }

        private void ViewHolder_Click(object sender, EventArgs e)
        {
            var viewHolder = (SlideRecyclerViewHolder)sender;
            // BindingAdapterPosition is read at click time because holders are reused for other
            // positions.
            ItemClicked?.Invoke(this, new SlidePickerEventArgs(
                viewHolder.BindingAdapterPosition, viewHolder.SlideImageSet));
        }

        /// <summary>
        /// Carries both the clicked position and the slide, so listeners need not look the slide up
        /// in the list.
        /// </summary>
        public class SlidePickerEventArgs : EventArgs
        {
            public int Position { get; }

            public ImageSetBase Slide { get; }

            public SlidePickerEventArgs(int position, ImageSetBase slide)
            {
                this.Position = position;
                this.Slide = slide;
            }
        }
        #endregion // Methods
    }
}
