/*
 * Shows slides in a grid whose column count and width follow the RecyclerView's measured width,
 * highlights slides by NextSlidePosition and reports the slide the user taps. Setting Slides
 * rebuilds the adapter, waiting for a later UI pass if the view has no width yet. The GridDivider
 * decoration supplies the gaps that the column width calculation subtracts. Slides must be set
 * only after OnCreateView has created the RecyclerView, and that layout must use a
 * GridLayoutManager.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AndroidX.Fragment.App;

using AudioNote.Platform.Droid.Adapter;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Forms
{
    using View = Android.Views.View;

    [global::System.Reflection.Obfuscation (Feature="renaming", Exclude=true, ApplyToMembers=false)]
    class SlidePickerFragment : Fragment
    {
        /// <summary>
        /// Target column width in pixels; the column count is the number of whole columns of this
        /// width that fit.
        /// </summary>
        const int IdealColumnWidth = 540;

        RecyclerView m_recyclerView;
        GridDivider m_gridDivider;

        SlidePickerRecyclerAdapter m_adapter;

        IList<ImageSetBase> m_slides;
        public IList<ImageSetBase> Slides
        {
            get { return m_slides; }
            set
            {
                // Assigning the same list again does not rebuild the adapter.
                if (m_slides == value)
                    return;
                m_slides = value;
                UpdateRecyclerView();
            }
        }

        int m_nextSlidePosition;
        public int NextSlidePosition
        {
            get { return m_nextSlidePosition; }
            set
            {
                if (m_nextSlidePosition == value)
                    return;
                m_nextSlidePosition = value;
                // Only the highlight range changes; the current adapter is kept.
                UpdateHighlightedSlides();
            }
        }

        /// <summary>
        /// Stays -1 until a slide is tapped, so read it inside a SlidePicked handler.
        /// </summary>
        public int SelectedSlidePosition { get; private set; }
        public event EventHandler SlidePicked;

        public SlidePickerFragment()
            : base()
        {
            Initialise();
        }

        public SlidePickerFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Initialise();
        }

        [global::System.Reflection.Obfuscation (Feature="renaming", Exclude=true, ApplyToMembers=false)]
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Reset so that an earlier pick does not carry over when the fragment is created
            // again.
            SelectedSlidePosition = -1;
        }

        [global::System.Reflection.Obfuscation (Feature="renaming", Exclude=true, ApplyToMembers=false)]
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.SlidePicker, container, false);

            m_recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            m_gridDivider = new GridDivider(Activity);
            m_recyclerView.AddItemDecoration(m_gridDivider);

            return view;
        }

        void Initialise()
        {
            // Stays -1 until a position is assigned.
            m_nextSlidePosition = -1;
        }

        void UpdateRecyclerView()
        {
            if (m_recyclerView.Width == 0)
            {
                // The view has a width of zero when it hasn't been laid out yet. This can
                // happen when a new slide is added in the An Audio Note project.
                // When we are back in the StudyEditorForm and we try and add a drawing, the
                // view in this fragment hasn't been laid out yet.
                m_recyclerView.Post(() => UpdateRecyclerViewInternal());
            }
            else
            {
                // Just in case. It didn't seem to happen but I didn't try repro the behaviour.
                // (Adjust the window size smaller when it is in the middle of laying out the recycler view.)
                UpdateRecyclerViewInternal();
            }
        }

        void UpdateRecyclerViewInternal()
        {
            // The old adapter's handler is removed so a replaced adapter can no longer raise
            // SlidePicked.
            if (m_adapter != null)
            {
                m_adapter.ItemClicked -= this.Adapter_ItemClicked;
            }

            int columnWidth = CalculateColumnWidth();
            m_adapter = new SlidePickerRecyclerAdapter(m_slides, columnWidth);
            // Highlights are set before the adapter is attached, so the first bind already shows
            // them.
            UpdateHighlightedSlides();
            m_adapter.ItemClicked += this.Adapter_ItemClicked;
            m_recyclerView.SetAdapter(m_adapter);
            // Scrolls the grid so the next slide position is in view.
            m_recyclerView.ScrollToPosition(m_nextSlidePosition);
        }

        void Adapter_ItemClicked(object sender, SlidePickerRecyclerAdapter.SlidePickerEventArgs e)
        {
            SelectedSlidePosition = e.Position;
            if (SlidePicked != null)
            {
                SlidePicked(this, new EventArgs());
            }
        }

        int CalculateColumnWidth()
        {
            GridLayoutManager layoutManager = (GridLayoutManager)m_recyclerView.GetLayoutManager();
            // With a width of 1200 this gives 1200/540 = 2 columns. Below 540 the Max keeps one
            // column, and a width of 0 would give one column of negative width after the divider
            // is subtracted, hence the deferral in UpdateRecyclerView.
            int numColumns = System.Math.Max(1, m_recyclerView.Width / IdealColumnWidth);
            // GridDivider reads this span count when it places its offsets.
            layoutManager.SpanCount = numColumns;
            int columnWidth = m_recyclerView.Width / numColumns;
            // Subtracts each column's share of the n+1 divider gaps using integer arithmetic. With
            // width 1200, 2 columns and a divider of 4: 600 - 4*3/2 = 594 per column.
            columnWidth -= m_gridDivider.DividerWidth * (numColumns + 1) / numColumns;
            return columnWidth;
        }

        void UpdateHighlightedSlides()
        {
            // There is no adapter before the first rebuild; the range is applied when one is
            // created.
            if (m_adapter == null)
                return;

            m_adapter.HighlightedSlidePositions = new AudioNote.Util.Range(0, m_nextSlidePosition);
        }

        /// <summary>
        /// Item decoration that puts a full divider-wide gap on the outer edges and splits the gap
        /// between neighbouring columns, so each inner gap is also one divider wide.
        /// </summary>
        class GridDivider : RecyclerView.ItemDecoration
        {
            public int DividerWidth { get; set; }

            public GridDivider(Context context)
            {
                // The dimension is in pixels and is rounded to whole pixels.
                DividerWidth = (int)System.Math.Round(context.Resources.GetDimension(Resource.Dimension.recDividerWidth));
            }

            public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
            {
                GridLayoutManager layoutManager = (GridLayoutManager)parent.GetLayoutManager();
                int numColumns = layoutManager.SpanCount;
                int itemPosition = parent.GetChildAdapterPosition(view);
                bool isTopRow = itemPosition < numColumns;
                bool isRightColumn = ((itemPosition % numColumns) == (numColumns - 1));
                bool isLeftColumn = ((itemPosition % numColumns) == 0);
                // Ceiling and floor of half split odd widths. A width of 5 gives 3 on one item's
                // left and 2 on its neighbour's right, 5 in total.
                outRect.Left = isLeftColumn ? DividerWidth : (int)System.Math.Ceiling((DividerWidth / 2f));
                // Only the first row gets a top gap, while every item gets a bottom gap, so rows
                // end up one divider apart.
                outRect.Top = isTopRow ? DividerWidth : 0;
                outRect.Right = isRightColumn ? DividerWidth : (int)System.Math.Floor((DividerWidth / 2f));
                outRect.Bottom = DividerWidth;
            }
        }
    }
}
