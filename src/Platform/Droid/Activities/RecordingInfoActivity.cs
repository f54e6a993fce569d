/*
 * Shows and edits the metadata of one recording, loaded either from a file path through a
 * MetadataEditController or from a MetadataParcelable passed in the intent. Every call to Finish
 * first sets an OK result carrying the current Metadata. That includes the calls from the
 * dismissal callbacks and from the delete command. The delete and share menu is inflated only when
 * a controller was built from a file path, so a screen opened from a parcel shows an empty menu.
 */
using System;
using AudioNote.Controller;
using AudioNote.Forms;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Platform.Droid.Model;
using AudioNote.Platform.Droid.Util;
using AudioNote.Util;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace AudioNote.Platform.Droid.Activities
{
    [Activity(Label = "@string/recInfoTitle", ParentActivity=typeof(MainActivity))]
    class RecordingInfoActivity : MetadataEditBaseActivity
    {
        /// <summary>
        /// Keys for the data associated with the bundle of intent extras to this activity.
        /// </summary>
        public static class BundleKeys
        {
            /// <summary>
            /// A String containing the full file path of the recording to query and edit metadata tags for.
            /// Required unless metadataParcel is given.
            /// </summary>
            public const string FilePath_String = "filepath";

            /// <summary>
            /// A Parcelable that contains a MetadataObject.
            /// This parcelable can be created with:
            /// new MetadataParcelable(metadataObject).
            /// Used only if filepath is not given.
            /// </summary>
            public const string Metadata_MetadataParcelable = "metadataParcel";
        }

        /// <summary>
        /// Set only on the file path branch of OnCreate. It stays null when metadata arrives as a
        /// parcel, and OnCreateOptionsMenu relies on that null to leave the menu empty.
        /// </summary>
        MetadataEditController m_mdeController;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.recinfo);

            // Parse recording filepath from bundle
            if (Intent.Extras.ContainsKey(BundleKeys.FilePath_String))
            {
                string filepath = Intent.Extras.GetString(BundleKeys.FilePath_String);
                // If construction throws, OnCreate returns from the catch block. ConnectControls
                // and the file size display below are then skipped.
                try
                {
                    m_mdeController = new MetadataEditController(filepath, viewController: this);
                }
                catch (Exception)
                {
                    // the controller tells the user why and closes the screen
                    return;
                }
            }
            else if (Intent.Extras.ContainsKey(BundleKeys.Metadata_MetadataParcelable))
            {
                MetadataParcelable metadataParcel = Intent.Extras.GetParcelable<MetadataParcelable>(BundleKeys.Metadata_MetadataParcelable);
                // Copies the parcel's metadata into the inherited Metadata object. No controller
                // is made on this branch, so the screen gets no file-backed menu actions.
                Metadata.CopyFrom(metadataParcel.MetadataObject);
            }
            else
            {
                // Reached when the extras carry neither key. When both keys are present, the file
                // path branch runs and the parcel is ignored.
                throw new ArgumentException("No valid metadata source found!");
            }
            
            

            ConnectControls();
            // FileSize is nullable. When it has no value, both the size text and its label are set
            // to Gone instead of showing an empty field.
            if (FileSize != null)
            {
                m_fileSizeTextView.Text = MiscUtils.FormatDataSize((long)FileSize);
            }
            else
            {
                m_fileSizeTextView.Visibility = ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.recInfoFileSizeLabel).Visibility = ViewStates.Gone;
            }
        }

        // https://developer.android.com/guide/topics/ui/menus
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (m_mdeController != null)
            {
                MenuInflater.Inflate(Resource.Menu.recinfomenu, menu);
            }
            // else empty menu

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Overrides the platform finish, so the OK result with the metadata is set before the
        /// activity closes, whatever path led here.
        /// </summary>
        public override void Finish()
        {
            SetOkResult();
            base.Finish();
        }

        /// <summary>
        /// Closed and cancelled take the same route through HandleDismiss, so the caller gets an OK
        /// result in either case.
        /// </summary>
        public override void FinishedClosed()
        {
            HandleDismiss();
        }

        public override void FinishedCancelled()
        {
            HandleDismiss();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Delete and Close
                case Resource.Id.recInfoMenuDeleteClose:
                    DeleteClose();
                    break;
                case Resource.Id.shareMenuShare:
                    ShareFile();
                    break;
            }
            // The base call still runs after either menu id is handled, so the base behaviour for
            // the item is kept.
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnPause()
        {
            // Make sure the keyboard is hidden if it was showing when the app is suspended
            var inputMethodManager = this.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // Uses the root view's window token, so the keyboard is hidden whichever field had
            // focus.
            inputMethodManager.HideSoftInputFromWindow(this.Window.DecorView.RootView.WindowToken, HideSoftInputFlags.None);
            base.OnPause();
        }

        protected override void NavigateBack()
        {
            // OnShouldSaveMetadata receives an OK event, and base navigation runs only when it
            // returns false. When it returns true, this method does not navigate back itself.
            if (!OnShouldSaveMetadata(new ModalFormEventArgs(ModalResult.OK, true)))
            {
                base.NavigateBack();
            }
        }

        void HandleDismiss()
        {
            // Raises OnDismissed with an OK result before Finish, which in turn sets the activity
            // result.
            OnDismissed(new ModalFormEventArgs(ModalResult.OK, true));
            Finish();
        }

        /// <summary>
        /// async void: the alert is awaited without blocking the UI thread, and control returns to
        /// the menu handler at the first await. Only the positive (Delete) button deletes the file
        /// and closes the screen. Any other result leaves the screen as it is.
        /// </summary>
        private async void DeleteClose()
        {
            MobilePlatformUtilsBase.AlertButtonIndexes buttonPressed;

            buttonPressed = await MobilePlatformUtilsBase.SharedInstance.ShowAlert(this,
                Resources.GetString(DialogStrings.ConfirmDeleteRecordingTitle),
                Resources.GetString(DialogStrings.ConfirmDeleteRecordingMessage),
                Resources.GetString(SharedStrings.Cancel),
                Resources.GetString(SharedStrings.Delete));

            if (buttonPressed == MobilePlatformUtilsBase.AlertButtonIndexes.Positive)
            {
               AppControllerBase.SharedInstance.DocFileMgr.DeleteFile(FilePath);
                
                // Finish still places the current Metadata in the OK result, even though the file
                // was just deleted.
                Finish();
                
            }
        }

        private void SetOkResult()
        {
            Intent i = new Intent();
            // Uses the same key that the activity accepts as input, so a caller can read the
            // metadata back with BundleKeys.Metadata_MetadataParcelable.
            i.PutExtra(BundleKeys.Metadata_MetadataParcelable, new MetadataParcelable(Metadata));
            SetResult(Result.Ok, i);
        }

        private void ShareFile()
        {
            Intent i = AndroidFileUtils.CreateShareIntent(FilePath, this);
            // Lets the user choose the target app through a system chooser whose title comes from
            // resources.
            StartActivity(Intent.CreateChooser(i, GetString(RecorderStrings.ShareFileChooserTitle)));
        }
    }
}
