/*
 * Runs the multi-select action mode for the file manager list, where checked files can be deleted
 * or shared. While the mode is active, it keeps a map from each checked file's path to a content
 * URI. The map is filled for already-checked rows when the mode starts, and is then updated by
 * HandleActionModeListItemTap as rows are checked or unchecked. Delete and share both work from
 * that map. Ending the mode clears the map and unchecks every row. The activity, list and adapter
 * are held through weak references, so each entry point quietly does nothing once any of them is
 * gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Security;
using AudioNote.IO;
using AudioNote.Model;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.View;
using Path = System.IO.Path;
using File = System.IO.File;
using ActionMode = AndroidX.AppCompat.View.ActionMode;
using AudioNote.Util;
using Android.Text.Style;
using AudioNote.Platform.Droid.Util;
using AudioNote.Controller;
using AudioNote.Platform.Droid.View;
using AudioNote.Platform.Droid.Adapter;
using AudioNote.Platform.Droid.Activities;
using AudioNote.Properties;
using AudioNote.Util.Extensions;

namespace AudioNote.Platform.Droid.Controller
{
	internal class FileManagerActionModeController :
		Java.Lang.Object,
		ActionMode.ICallback
    {
		#region Member Variables

		/// <summary>
		/// Stored only after OnCreateActionMode succeeds. It is used to end the mode when the last
		/// row is unchecked.
		/// </summary>
		ActionMode m_actionMode = null;
		WeakReference m_weakActivity;
        WeakReference m_weakListView;
        WeakReference m_weakAdapter;
        /// <summary>
        /// Keyed by file path so that unchecking a row can remove its entry. The values are the
        /// content URIs handed to the share intent.
        /// </summary>
        Dictionary<string,Android.Net.Uri> m_selectedUris = new Dictionary<string, Android.Net.Uri>();

		#endregion

		#region Constructors

		public FileManagerActionModeController(AbstractActivity activity,
            ListView listView, FileManagerAdapter adapter)
		{
			m_weakActivity = new WeakReference(activity);
			m_weakListView = new WeakReference(listView);
            m_weakAdapter = new WeakReference(adapter);
		}

		#endregion

		#region Methods

		#region ActionMode.ICallback Members

		public bool ActionModeActive
		{
			get;
			private set;
		}

		public bool OnCreateActionMode(ActionMode mode, IMenu menu)
		{
			// The menu is inflated before the URIs are built, but a failure below returns false,
			// so the mode never starts and ActionModeActive stays false.
			mode.MenuInflater.Inflate(Resource.Menu.al_fmanager_context_menu, menu);

            try
            {
                GenerateSharingUrisForCheckedItems();
            }
            catch (Exception ex)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
                return false;
            }

            m_actionMode = mode;
            ActionModeActive = true;
			return true;
		}

		public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
		{
			// Both actions read the selection from m_selectedUris, not from the list's checked
			// state. Any other item id is ignored but still reported as handled.
			switch(item.ItemId)
			{
				case Resource.Id.al_fmanager_menu_delete:
					ConfirmDeleteSelectedFiles(mode);
					break;

                case Resource.Id.al_fmanager_menu_share:
                    ShareSelectedFiles();
                    break;
			}

			return true;
		}

        

        public void OnDestroyActionMode(ActionMode mode)
		{
            // Clearing the map before unchecking the rows leaves nothing stale for the next action
            // mode, whether it ended by Finish or by the user.
            ActionModeActive = false;
            m_selectedUris.Clear();
            ClearCheckedItems();
        }

		public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
		{
			// Returning false reports that the menu needs no update after creation.
			return false;
		}
        
		/// <summary>
		/// To be called from the parent ListView. If the given position within the list is in action mode,
		/// pressing the position will highlight or clear the highlight of the item view at the position.
		/// </summary>
		public void HandleActionModeListItemTap(int position)
		{
			ListView listView = m_weakListView.Target as ListView;
            FileManagerAdapter adapter = m_weakAdapter.Target as FileManagerAdapter;
            AbstractActivity parentActivity = m_weakActivity.Target as AbstractActivity;
			// If any of the three weak targets has been collected, the tap is ignored.
			if (listView == null || adapter == null || parentActivity == null)
				return;

			// The row's current checked state decides the branch: checked adds a URI, unchecked
			// removes one.
			bool itemChecked = listView.IsItemChecked(position);

			//use of a ListView adapter also requires that this offset be taken into consideration
			int adaptedPosition = position - 1;
            // List positions are one ahead of adapter items; for example, tapping list position 3
            // reads adapter item 2.
            string filePath = (string)adapter.GetItem(adaptedPosition);
            try
            {
                if (itemChecked)
                {
                    // The Java file object is only needed to obtain the content URI and is
                    // disposed right after.
                    using (Java.IO.File file = new Java.IO.File(filePath))
                    {
                        Android.Net.Uri itemUri = AndroidFileUtils.GetContentUri(file, parentActivity);
                        m_selectedUris.Add(filePath, itemUri);
                    }
                }
                else
                {
                    m_selectedUris.Remove(filePath);
                    // Unchecking the last checked row ends the mode, and OnDestroyActionMode then
                    // clears the remaining state.
                    if (listView.CheckedItemCount == 0)
                        m_actionMode?.Finish();
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and the user sees a high-priority notice naming the file.
                // The mode stays active.
                Log.SharedInstance.LogException(Log.Severity.WARNING, ex);
                string fileName = System.IO.Path.GetFileName(filePath);
                string message = string.Format(parentActivity.Resources.GetString(Resource.String.failedSharingFile), fileName);
                AppControllerBase.SharedInstance.NotifyUser(parentActivity.Resources.GetString(Resource.String.sharingFailedTitle),
                    message, false, AppControllerBase.NotificationPriorities.High);
            }
        }

        /// <summary>
        /// async void, so the caller continues while the confirmation alert is open. Nothing
        /// happens if the activity is gone.
        /// </summary>
        private async void ConfirmDeleteSelectedFiles(ActionMode mode)
		{
            AbstractActivity activity = m_weakActivity.Target as AbstractActivity;
            if (activity == null)
                return;

            MobilePlatformUtilsBase.AlertButtonIndexes result =
            await MobilePlatformUtilsBase.SharedInstance.ShowAlert(activity, activity.Resources.GetString(Resource.String.al_delMultipleTitle),
	            activity.Resources.GetString(Resource.String.al_delMultipleMessage),
	            activity.Resources.GetString(Resource.String.al_no),
	            activity.Resources.GetString(Resource.String.al_yes), null);

			// Only the positive ("yes") button deletes; the negative button or a dismissal leaves
			// files and selection as they were.
			if(result == MobilePlatformUtilsBase.AlertButtonIndexes.Positive)
			{
                // Unchecking the rows does not touch m_selectedUris, so the loop below still sees
                // every selected path.
                ClearCheckedItems();
                foreach (string filePath in m_selectedUris.Keys)
                {
                    AppControllerBase.SharedInstance.DocFileMgr.DeleteFile(filePath);
                }

				m_selectedUris.Clear();
				// Finishing the mode runs OnDestroyActionMode, which clears the map again and
				// resets ActionModeActive.
				mode.Finish();
			}
		}

        /// <summary>
        /// Requires that item URIs have already been generated and placed in our uri collection
        /// </summary>
        private Intent CreateShareIntent()
        {
            // Init sharing intent and add details
            Intent shareIntent = new Intent(Intent.ActionSendMultiple); // multiple file share
            shareIntent.SetType("application/octet-stream");
            // The read grant lets the receiving app open the content URIs attached below.
            shareIntent.SetFlags(ActivityFlags.GrantReadUriPermission);

            ClipData clippy = null;
            // The first URI creates the ClipData and every later one is appended. With no selected
            // URIs, ClipData stays null.
            foreach (var uri in m_selectedUris.Values)
            {
                if (clippy == null)
                    clippy = new ClipData("Selletor Link recordings",
                        new string[] { "application/octet-stream" }, new ClipData.Item(uri));
                else clippy.AddItem(new ClipData.Item(uri));
            }
            shareIntent.ClipData = clippy;

            // The same URIs also go into EXTRA_STREAM, the standard place where multiple-send
            // receivers look for files.
            IList<Android.OS.IParcelable> selectedUris = new List<Android.OS.IParcelable>(m_selectedUris.Values);

            shareIntent.PutParcelableArrayListExtra(Intent.ExtraStream, selectedUris);
            return shareIntent;
        }

        private void GenerateSharingUrisForCheckedItems()
        {
            ListView listView = m_weakListView.Target as ListView;
            if (listView == null)
                return;

            // These are list positions, so HandleActionModeListItemTap applies its one-position
            // offset to each of them.
            for (int i = 0; i < listView.Count; ++i)   
            {
                if (listView.IsItemChecked(i))
                {
                    // Reuses the tap logic to add a URI for each row that was already checked
                    // before the mode started.
                    HandleActionModeListItemTap(i);
                }
            }
        }

        private void ClearCheckedItems()
        {
            ListView listView = m_weakListView.Target as ListView;
            if (listView == null)
                return;

            // Every position is unchecked one at a time; this does not fire tap handling, so the
            // URI map is left alone.
            for (int i = 0; i < listView.Count; ++i)
            {
                listView.SetItemChecked(i,false);
            }
        }

        /// <summary>
        /// Initiates the sharing workflow
        /// </summary>
        private void ShareSelectedFiles()
        {
            var activity = m_weakActivity.Target as AbstractActivity;
            if (activity == null)
                return;

            // The share intent is wrapped in a chooser so the user picks the target app each time.
            Intent shareIntent = CreateShareIntent();
            activity.StartActivity(
                 Intent.CreateChooser(shareIntent, activity.GetString(Resource.String.al_share_title)));
        }

		#endregion

		#endregion
	}
}
