/*
 * Presents the shared document file index as a grouped list, with a heading row for each group and
 * one row for each file. All counts, labels and file details are read from the index on every
 * call. When the index reports a change, the whole list is refreshed on the UI thread. Unreadable
 * files have their info button hidden and are marked disabled, which the base adapter uses to stop
 * them being selected. Taps on a row's info button are passed on through InfoClicked.
 */
using System;
using AudioNote.Controller;
using AudioNote.Controller.FileManager;
using AudioNote.Platform.Droid.ViewHolder;
using Android.App;
using Android.Views;
using Android.Widget;

namespace AudioNote.Platform.Droid.Adapter
{
    using View = Android.Views.View;

    class FileManagerAdapter : GroupedBaseAdapter
    {
        private Activity m_activity;

        public event EventHandler InfoClicked;


        public FileManagerAdapter(Activity activity) 
            : base(true)
        {
            m_activity = activity;
            var mgr = AppControllerBase.SharedInstance.DocFileMgr;
            mgr.FileIndex.IndexChanged += FileIndex_IndexChanged;
            // Subscribing before the refresh lets any index change reported by the refresh reach
            // this adapter.
            mgr.RefreshFileIndex();
        }
            
        protected override Java.Lang.Object GetItem(int groupIdx, int index)
        {
            var mgr = AppControllerBase.SharedInstance.DocFileMgr;
            var docInfo = mgr.FileIndex.GetFileInfo(groupIdx, index);
            // The item is the file path wrapped as a Java string, because the adapter API returns
            // Java objects.
            return new Java.Lang.String(docInfo.FilePath);
        }

        protected override View GetItemView(int groupIdx, int indexInGrp, View convertView, ViewGroup parent)
        {
            FileManagerItemViewHolder viewHolder;
            if (null == convertView)
            {
                convertView = m_activity.LayoutInflater.Inflate(Resource.Layout.file_item, parent, false);
                viewHolder = new FileManagerItemViewHolder(
                    convertView.FindViewById<TextView>(Resource.Id.title),
                    convertView.FindViewById<TextView>(Resource.Id.subtitle),
                    convertView.FindViewById<View>(Resource.Id.top_divider),
                    convertView.FindViewById<ImageButton>(Resource.Id.info_button));
                convertView.Tag = viewHolder;

                // Attached only when the row is inflated, so a reused row never collects extra
                // handlers. The button, not the adapter, is passed on as sender.
                viewHolder.InfoButton.Click += (sender, e) =>
                {
                    if (InfoClicked != null)
                    {
                        InfoClicked(sender, e);
                    }
                };
            }
            else
            {
                viewHolder = (FileManagerItemViewHolder)convertView.Tag;
            }

            // The first file of each group hides its top divider, so dividers appear only between
            // files.
            if (indexInGrp == 0)
                viewHolder.ShowTopDivider(false);
            else
                viewHolder.ShowTopDivider(true);

            var mgr = AppControllerBase.SharedInstance.DocFileMgr;
            var docInfo = mgr.FileIndex.GetFileInfo(groupIdx, indexInGrp);
            viewHolder.Title.Text = docInfo.DisplayName;
            viewHolder.Detail.Text = docInfo.DisplayDate;
            // Group, index and path are rewritten on every bind because a reused row may have
            // shown another file before.
            viewHolder.GroupId = groupIdx;
            viewHolder.Index = indexInGrp;
            viewHolder.FilePath = docInfo.FilePath;
            if (docInfo.FileIsReadable)
            {
                viewHolder.InfoButton.Visibility = ViewStates.Visible;
                DisableItem(false, groupIdx, indexInGrp);
            }
            else
            {
                // Invisible keeps the button's space, so unreadable rows keep the same layout as
                // readable ones. DisableItem records the state by group and index for the base
                // class's IsEnabled.
                viewHolder.InfoButton.Visibility = ViewStates.Invisible;
                DisableItem(true, groupIdx, indexInGrp);
            }
            return convertView;
        }

        protected override View GetHeadingView(int groupIdx, View convertView, ViewGroup parent)
        {
            SimpleHeadingViewHolder viewHolder;
            if (null == convertView)
            {
                convertView = m_activity.LayoutInflater.Inflate(Resource.Layout.file_heading_layout, parent, false);
                viewHolder = new SimpleHeadingViewHolder(convertView.FindViewById<TextView>(Resource.Id.title));
                convertView.Tag = viewHolder;
            }
            else
                viewHolder = (SimpleHeadingViewHolder)convertView.Tag;

            var mgr = AppControllerBase.SharedInstance.DocFileMgr;
            viewHolder.Title.Text = mgr.FileIndex.GetGroupLabel(groupIdx);
            return convertView;
        }

        protected override int GetGroupSize(int groupIdx)
        {
            var mgr = AppControllerBase.SharedInstance.DocFileMgr;
            return mgr.FileIndex.GetFileCountInGroup(groupIdx);
        }

        protected override int GetGroupCount()
        {
            var mgr = AppControllerBase.SharedInstance.DocFileMgr;
            return mgr.FileIndex.GetGroupCount();
        }

        /// <summary>
        /// Event hook for file index change.
        /// </summary>
        private void FileIndex_IndexChanged(object sender, FileIndexChangeEventArgs e)
        {
            // After the activity is destroyed, the adapter unsubscribes from the shared index on
            // the next change instead of refreshing views that no longer exist.
            if (m_activity.IsDestroyed)
            {
                AppControllerBase.SharedInstance.DocFileMgr.FileIndex.IndexChanged -= FileIndex_IndexChanged;
                return;
            }
            // RunOnUiThread puts the refresh on the UI thread, whichever thread raised the event.
            m_activity.RunOnUiThread(() =>
            {
                this.NotifyDataSetChanged();
            });
        }
    }
}
