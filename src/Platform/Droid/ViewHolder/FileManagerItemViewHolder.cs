/*
 * Holds the views and identifying data of one file manager row, and can hide or restore the row's
 * top divider.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace AudioNote.Platform.Droid.ViewHolder
{
    using View = Android.Views.View;

    internal class FileManagerItemViewHolder : Java.Lang.Object
    {
        private View m_dividerTop;
        private Drawable m_dividerBg;

        public TextView Title { get; set; }
        public TextView Detail { get; set; }
        public ImageButton InfoButton { get; set; }
        public View DividerTop
        {
            get { return m_dividerTop; }
            // The view's background is captured here so ShowTopDivider can restore it later, so
            // assign the divider while its background is still the visible one. A null value keeps
            // the background captured earlier.
            set
            {
                m_dividerTop = value;

                if (m_dividerTop != null)
                {
                    m_dividerBg = m_dividerTop.Background;
                }
            }
        }
        public int GroupId { get; set; }
        public int Index { get; set; }

        public string FilePath { get; set; }

        public FileManagerItemViewHolder()
        {
        }
        
        public FileManagerItemViewHolder(TextView title, TextView detail, View dividerTop, ImageButton infoBtn)
        {
            Title = title;
            Detail = detail;
            DividerTop = dividerTop;
            InfoButton = infoBtn;
        }
        
        /// <summary>
        /// Hiding sets the background to null rather than changing visibility, so the view keeps
        /// its space in the layout; with no divider view, nothing happens.
        /// </summary>
        public void ShowTopDivider(bool showDivider)
        {
            if (DividerTop == null)
            {
                return;
            }

            if (showDivider)
            {
                DividerTop.Background = m_dividerBg;
            }
            else
            {
                DividerTop.Background = null;
            }
        }
    }
}
