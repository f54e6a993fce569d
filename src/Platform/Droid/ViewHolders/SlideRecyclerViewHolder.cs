/*
 * Shows one slide thumbnail in a RecyclerView item, with its 1-based number and an optional
 * greyed, overlaid highlight. SetSlide sizes the image to the given width while keeping the
 * slide's aspect ratio. It then sizes the item to hold both the image and the number label, and
 * loads a bitmap at that size. The holder owns the last bitmap it loaded and recycles it when a
 * new one replaces it.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AudioNote.Platform.Droid.Util;
using System;

namespace AudioNote.Platform.Droid.ViewHolders
{
    using View = global::Android.Views.View;

    internal class SlideRecyclerViewHolder : RecyclerView.ViewHolder
    {
        private bool m_showAsHighlighted;
        private View m_highlightOverlay;
        private ImageView m_slideImageView;
        private TextView m_slideNumberTextView;

        private ImageSet m_slideImageSet;
        /// <summary>
        /// Bitmap last loaded by this holder, kept so that it can be recycled on the next load.
        /// </summary>
        private Bitmap m_slideBitmap;

        #region Events

        public event EventHandler Click;

        #endregion

        #region Properties

		public ImageSet SlideImageSet { get { return m_slideImageSet; } }

        public bool ShowAsHighlighted
        {
            get { return m_showAsHighlighted; }
            set
            {
                // Unchanged values return early, so the overlay and filter are touched only on a
                // real change.
                if (value == m_showAsHighlighted)
                    return;
                m_showAsHighlighted = value;
                UpdateHighlightedStatus();
            }
        }

        #endregion

        #region Constructor

        public SlideRecyclerViewHolder(View view) : base(view)
        {
            m_highlightOverlay = view.FindViewById<View>(Resource.Id.highlight_overlay);
            m_slideImageView = view.FindViewById<ImageView>(Resource.Id.slide_name);
            m_slideNumberTextView = view.FindViewById<TextView>(Resource.Id.slide_number);

            view.Click += View_Click;
        }

        #endregion

        /// <summary>
        /// Stores the slide first, because both the size calculation and the image load read it.
        /// </summary>
        public void SetSlide(ImageSet slide, int widthPx)
        {
            m_slideImageSet = slide;

            var desiredImageViewSize = CalculateImageViewSize(widthPx);
            // The label height is taken from its layout parameters as given, not from a
            // measurement.
            var textViewHeight = m_slideNumberTextView.LayoutParameters.Height;

            UpdateLayout(desiredImageViewSize, textViewHeight);
            UpdateSlideImageView(desiredImageViewSize);
            UpdateSlideNumberTextView();
		}

        private void View_Click(object sender, EventArgs e)
        {
            Click?.Invoke(this, new EventArgs());
        }

        private void UpdateSlideNumberTextView()
        {
            // The adapter position is zero-based, so the first slide shows 1.
            int displayedIndex = BindingAdapterPosition + 1;
            m_slideNumberTextView.Text = displayedIndex.ToString();
        }

        private void UpdateSlideImageView(Android.Util.Size size)
        {
            // A zero dimension skips loading and keeps the previous image.
            if (size.Width == 0 || size.Height == 0)
                return;

            var slideBitmap = m_slideImageSet.GetNativeImage(AndroidUtils.Convert(size));
            // The new bitmap is shown before the old one is recycled, so the view is never left
            // drawing a recycled bitmap.
            m_slideImageView.SetImageBitmap(slideBitmap);

            if (m_slideBitmap != null)
            {
                m_slideBitmap.Recycle();
                m_slideBitmap.Dispose();
            }

            m_slideBitmap = slideBitmap;
        }

        /// <summary>
        /// For example, a 1024×768 slide at width 300 gives a ratio of 0.75 and a height of 225.
        /// </summary>
        private Android.Util.Size CalculateImageViewSize(int widthPx)
        {
			var slideImageSize = m_slideImageSet.Size; // dp
            var slideRatio = (float)slideImageSize.Height / (float)slideImageSize.Width;

            int desiredImageViewWidth = widthPx;
            int desiredImageViewHeight = (int)Math.Round(widthPx * slideRatio);

            return new Android.Util.Size(desiredImageViewWidth, desiredImageViewHeight);
        }

        private void UpdateLayout(Android.Util.Size imageViewSize, int textViewHeight)
        {     
            var layoutParams = ItemView.LayoutParameters;
            layoutParams.Width = imageViewSize.Width;
            // The item height stacks the number label under the image.
            layoutParams.Height = imageViewSize.Height + textViewHeight;
            ItemView.LayoutParameters = layoutParams;
            ItemView.RequestLayout();
        }

        private void UpdateHighlightedStatus()
        {
            m_highlightOverlay.Visibility = m_showAsHighlighted ? ViewStates.Visible : ViewStates.Gone;

            // Zero saturation renders the slide in greyscale; clearing the filter restores colour.
            if (m_showAsHighlighted)
            {
                var cm = new ColorMatrix();
                cm.SetSaturation(0.0f);
                var style = new ColorMatrixColorFilter(cm);
                m_slideImageView.SetColorFilter(style);
            }
            else
            {
				m_slideImageView.SetColorFilter(null);
            }
        }
    }
}
