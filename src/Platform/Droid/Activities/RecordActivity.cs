/*
 * Runs the Android recording screen: a two-page pager for images and notes, an audio view window,
 * and a toolbar whose menu items forward taps to buttons on a record controller owned by a bound
 * RecorderService. OnCreate builds the views, the menu-item wrappers and the request-code
 * dispatcher, then binds the service. Once the service is connected and layout is available,
 * LinkControlsToService attaches the controller to this activity's views and actions; OnPause
 * detaches them and posts a background notification, and OnResume links them again. Auto-start
 * recording waits for both OnStart and the service connection, whichever comes last, and runs only
 * while the saved flag is unset. Global layout callbacks compare the root and content heights to
 * maximise the notes text and to hide the photo thumbnail on short layouts.
 */
using System;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Core.Content;

using Java.IO;

using AudioNote.IO;
using AudioNote.Forms;
using AudioNote.View.Mobile;
using AudioNote.Util;
using AudioNote.Platform.Droid.Util;
using Log = AudioNote.Util.Log;
using AudioNote.Platform.Droid.Forms;
using AndroidX.ViewPager2.Widget;
using AndroidX.ViewPager2.Adapter;
using AndroidX.Fragment.App;
using Google.Android.Material.Tabs;
using AudioNote.Platform.Droid.Services;
using AudioNote.Platform.Droid.Controls;
using Android.Net;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Graphics.Drawable;
using System.Threading.Tasks;
using AudioNote.Controller;
using System.Reflection;
using AudioNote.Platform.Droid.View.Mobile.Window;
using AudioNote.Platform.Droid.Controller;
using AudioNote.Platform.Droid.View.Mobile;

namespace AudioNote.Platform.Droid.Activities
{
    /// <summary>
    /// Orientation, screen size and keyboard changes are declared as handled, so the activity is
    /// not recreated on rotation; OnConfigurationChanged rebuilds the toolbar instead. SingleTask
    /// keeps one instance of this screen in its task.
    /// </summary>
    [Activity(Label = "@string/recordingTitleUntitled", ParentActivity = typeof(MainActivity), LaunchMode = LaunchMode.SingleTask, UiOptions = UiOptions.SplitActionBarWhenNarrow, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    class RecordActivity : AbstractActivity, IRecordScreen, IWindow
    {
        // constants
        public static class BundleKeys
        {
            /// <summary>
            /// Intent extra read in OnCreate. When true, TryAutoStartRecording creates a new
            /// recording once, after both OnStart has run and the service is connected.
            /// </summary>
            public const string StartRecordingOnLoad_Bool = "autoStartRecordingOnLoad";
        }

        /// <summary>
        /// Pager page indices. SelectedPane and RecordPagerAdapter.CreateFragment both map panes to
        /// these positions. SwipeViewCount must equal the number of positions CreateFragment
        /// handles, or the pager asks for a position that throws ArgumentException.
        /// </summary>
        const int NotesViewPosition = 1;
        const int ImageViewPosition = 0;
        const int SwipeViewCount = 2;

        /// <summary>
        /// Compared with the dp difference between the root view height and the content view height
        /// in ContentViewTree_GlobalLayout. Above this value the notes are maximised; below it they
        /// are restored.
        /// </summary>
        const int MaximiseNotesHeightThreshold = 180; // DP

        /// <summary>
        /// Request codes returned by the activity dispatcher in ConfigureActivityRequestDispatcher.
        /// They are passed to StartActivityForResult and matched again when OnActivityResult
        /// forwards a result.
        /// </summary>
        private int CameraCaptureResultID;
        private int ImagePickerResultID;
        private int PDFPickerResultID;
        private int SlidePickerResultID;

        private int DebugImagePickerResultID;
        private int DebugPdfPickerResultID;

        /// <summary>
        /// Resolves awaited permission requests when OnRequestPermissionsResult forwards the
        /// platform's results to it.
        /// </summary>
        private PermissionRequestResponseDispatcher m_permissionResponseDispatcher = new PermissionRequestResponseDispatcher();
        /// <summary>
        /// Created in ConfigureActivityRequestDispatcher during OnCreate. Its
        /// RecordScreenController is set while controls are linked and cleared in
        /// UnlinkControlsFromService.
        /// </summary>
        private RecordControllerActivityDispatcher m_activityDispatcher;

        /// <summary>
        /// The service connection can complete before OnStart. TryAutoStartRecording refuses to run
        /// until this is set.
        /// </summary>
        private bool m_onStartCalled;

        /// <summary>
        /// m_autoStartRecording comes from the launch intent. m_recordingAutoStarted records that
        /// the one-time start has happened and survives recreation through the instance state
        /// bundle.
        /// </summary>
        private bool m_autoStartRecording;
        private bool m_recordingAutoStarted;

        /// <summary>
        /// Native toolbar items, found again each time InitToolbar runs. SetPlayIconState and
        /// SetRecordIconState change their icon, tint and title directly, so both must be assigned
        /// before those methods are called.
        /// </summary>
        private IMenuItem m_recordActionItem;
        private IMenuItem m_playActionItem;

        /// <summary>
        /// Wrappers created once in OnCreate and kept across toolbar rebuilds. InitToolbar points
        /// each at its current native item, and LinkControlsToServiceMain points each at a
        /// controller button, so taps reach the controller.
        /// </summary>
        private MenuItemAction m_insertSectionBreakAction;
        private MenuItemAction m_skipBackwardsAction;
        private MenuItemAction m_skipForwardsAction;
        private MenuItemAction m_PlayPauseAction;
        private MenuItemAction m_RecordStopAction;
        private MenuItemAction m_photoAction;
        private MenuItemAction m_tagsAction;
        private MenuItemAction m_annotationAction;
        private MenuItemAction m_glanceModeAction;
        private MenuItemAction m_replaceSlideDeckAction;

        private Android.Widget.RelativeLayout m_rootLayout;

        private AudioViewWindow m_audioViewWindow;

        private RecordPagerAdapter m_recordPagerAdapter;
        private ViewPager2 m_recordPager;
        private ViewPager2TabController m_recordPagerTabController;
        private TabLayout m_titleStrip;

        /// <summary>
        /// Tracks whether the keyboard-triggered maximise is in effect. GlobalLayout then acts only
        /// when the height difference crosses the threshold, not on every layout pass.
        /// </summary>
        private bool m_notesTextMaximised = false;
        private bool m_animationEnabled;

        /// <summary>
        /// Temporary file the camera app writes into. It is saved and restored with the instance
        /// state, and the camera result handler reads it because that handler ignores the returned
        /// intent.
        /// </summary>
        private Android.Net.Uri m_chosenImageUri;

        /// <summary>
        /// Drained at the end of every LinkControlsToServiceMain call, so queued actions run only
        /// once the controller is linked.
        /// </summary>
        private ActionQueue m_serviceLinkedActionQueue;

        /// <summary>
        /// Supplies the connect and disconnect callbacks. ServiceInstance reads the binder through
        /// this connection and stays null until it connects.
        /// </summary>
        private GenericServiceConnection<RecorderService.RecorderServiceBinder> m_serviceConnection;

        /// <summary>
        /// The thumbnail is shown only when both of these are true. This flag reflects the
        /// controller's request via TextPaneImageThumbnailVisible; m_layoutSupportsThumbnail
        /// reflects the measured content height.
        /// </summary>
        private bool m_textPaneImageThumbnailVisible;

        private bool m_layoutSupportsThumbnail;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Both start true. The first GlobalLayout pass recomputes m_layoutSupportsThumbnail
            // from the real content height.
            m_layoutSupportsThumbnail = true;
            m_textPaneImageThumbnailVisible = true;

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.Activity_RecordingSession);

            m_rootLayout = FindViewById<Android.Widget.RelativeLayout>(Resource.Id.RecordingSessionContent);
            
            // Record pane
            m_recordPagerAdapter = new RecordPagerAdapter(this);

            m_recordPager = FindViewById<ViewPager2>(Resource.Id.RecordingSessionPager);
            m_recordPager.Adapter = m_recordPagerAdapter;
            m_titleStrip = FindViewById<TabLayout>(Resource.Id.RecordingSessionTitlesBar);

            m_recordPagerTabController = new ViewPager2TabController(m_recordPager, m_titleStrip);
            m_recordPagerTabController.PageChanged += m_recordPagerTabController_PageChanged;

            // Opens on the notes page without a smooth-scroll animation.
            m_recordPager.SetCurrentItem(NotesViewPosition, false);

            // AudioViewWindow
            m_audioViewWindow = FindViewById<AudioViewWindow>(Resource.Id.RecordingSessionAudioViewWindow);

            // The wrappers must exist before InitToolbar assigns their native items and before any
            // service link assigns their linked actions.
            m_insertSectionBreakAction = new MenuItemAction();
            m_skipBackwardsAction = new MenuItemAction();
            m_skipForwardsAction = new MenuItemAction();
            m_PlayPauseAction = new MenuItemAction();
            m_RecordStopAction = new MenuItemAction();
            m_photoAction = new MenuItemAction();
            m_tagsAction = new MenuItemAction();
            m_annotationAction = new MenuItemAction();
            m_glanceModeAction = new MenuItemAction();
            m_replaceSlideDeckAction = new MenuItemAction();

            // Extras is null when the activity is launched without extras. The auto-start flag
            // then stays false.
            if (Intent.Extras != null)
            {
                m_autoStartRecording = Intent.Extras.GetBoolean(BundleKeys.StartRecordingOnLoad_Bool);
            }

            // The queue and the dispatcher are created before BindService, so both exist if the
            // connected callback fires.
            m_serviceLinkedActionQueue = new ActionQueue();
            ConfigureActivityRequestDispatcher();

            m_serviceConnection = new GenericServiceConnection<RecorderService.RecorderServiceBinder>(RecorderService_Connected, RecorderService_Disconnected);

            // AutoCreate starts the service if it is not running. The binding lasts until
            // OnDestroy unbinds it.
            BindService(new Intent(this, typeof(RecorderService)), m_serviceConnection, Bind.AutoCreate);

            // The UpdateToolbarContents call inside InitToolbar returns early here, because
            // ServiceInstance is still null. The toolbar shows its defaults until the service
            // links.
            InitToolbar();
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // The activity is not recreated for these changes, so the toolbar is rebuilt from the
            // menu resource to match the new configuration.
            InitToolbar();
        }

        /// <summary>
        /// Creates a fresh ActionToolbarManager from the menu resource, so native items from any
        /// earlier call are replaced. Existing wrappers are re-pointed at the new items, and
        /// UpdateToolbarContents reapplies the current record and playback state.
        /// </summary>
        private void InitToolbar()
        {
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            var actionToolbarManager = new ActionToolbarManager(toolbar, Resource.Menu.Activity_RecordActivity, this.MenuInflater);
            var menu = actionToolbarManager.Menu;

            m_playActionItem = menu.FindItem(Resource.Id.Action_PlayPause);
            m_recordActionItem = menu.FindItem(Resource.Id.Action_RecordStop);

            // defaults
            SetPlayIconState(false);
            SetRecordIconState(false);

            var insertSectionBreak = menu.FindItem(Resource.Id.Action_InsertSectionBreak);
            DrawableCompat.SetTint(insertSectionBreak.Icon, ContextCompat.GetColor(this, Resource.Color.PrimaryRecord));

            m_insertSectionBreakAction.NativeMenuItem = insertSectionBreak;
            m_skipBackwardsAction.NativeMenuItem = menu.FindItem(Resource.Id.Action_SkipBackwards);
            m_skipForwardsAction.NativeMenuItem = menu.FindItem(Resource.Id.Action_SkipForwards);
            m_PlayPauseAction.NativeMenuItem = m_playActionItem;
            m_RecordStopAction.NativeMenuItem = m_recordActionItem;
            m_photoAction.NativeMenuItem = menu.FindItem(Resource.Id.Action_Photo);
            m_tagsAction.NativeMenuItem = menu.FindItem(Resource.Id.Action_Tags);
            m_annotationAction.NativeMenuItem = menu.FindItem(Resource.Id.Action_Annotations);
            m_glanceModeAction.NativeMenuItem = menu.FindItem(Resource.Id.Action_GlanceMode);

            // The replace-deck wrapper gets a native item only when PDFs are supported. On first
            // run it otherwise has no native item at all.
            if (AndroidOsVersionFeatureSupport.SupportsPDF)
            {
                m_replaceSlideDeckAction.NativeMenuItem = menu.FindItem(Resource.Id.Action_ReplaceDeck);
            }

            UpdateToolbarContents();
        }

        #region IRecordScreen

        /// <summary>
        /// The getter throws InvalidOperationException for any pager position other than the two
        /// known pages. The setter leaves the page unchanged for any other enum value, because i
        /// stays -1.
        /// </summary>
        public RecordingScreenPane SelectedPane
        {
            get
            {
                var i = m_recordPager.CurrentItem;

                if (i == ImageViewPosition)
                {
                    return RecordingScreenPane.ImagesPane;
                }
                else if (i == NotesViewPosition)
                {
                    return RecordingScreenPane.NotesPane;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
            set
            {
                var i = -1;

                switch (value)
                {
                    case RecordingScreenPane.NotesPane:
                        i = NotesViewPosition;
                        break;
                    case RecordingScreenPane.ImagesPane:
                        i = ImageViewPosition;
                        break;
                }
                if (i >= 0)
                {
                    m_recordPager.CurrentItem = i;
                }
            }
        }

        /// <summary>
        /// Null whenever the service is unbound or has no record controller yet.
        /// </summary>
        public AudioView AudioView => ServiceInstance?.RecordController?.AudioView;
        public AudioNote.View.Mobile.Window.IAudioViewWindow AudioViewWindow => m_audioViewWindow.AudioViewContainer;

        /// <summary>
        /// Assigning a LayoutTransition to the root layout animates child layout changes, such as
        /// the audio window being hidden when notes are maximised. An unchanged value returns
        /// early, so no new transition object is created.
        /// </summary>
        public bool AnimationEnabled
        {
            set
            {
                if (m_animationEnabled == value)
                {
                    return;
                }

                m_animationEnabled = value;

                if (m_animationEnabled)
                {
                    m_rootLayout.LayoutTransition = new Android.Animation.LayoutTransition();
                }
                else
                {
                    m_rootLayout.LayoutTransition = null;
                }
            }
            get
            {
                return m_animationEnabled;
            }
        }

        public bool TextPaneImageThumbnailVisible
        {
            get
            {
                return m_textPaneImageThumbnailVisible;
            }
            set
            {
                if (m_textPaneImageThumbnailVisible != value)
                {
                    m_textPaneImageThumbnailVisible = value;

                    // Reapplies visibility only when the value actually changes. The result still
                    // depends on whether the layout height allows a thumbnail.
                    UpdateThumbnailVisibility();
                }
            }
        }

        /// <summary>
        /// Assumes the service is bound, since it dereferences ServiceInstance. The content is
        /// hidden and the image pane view is detached from the controller before the adapter is
        /// dropped and the activity finishes.
        /// </summary>
        public void CleanUp()
        {
            ContentView.Visibility = ViewStates.Invisible;
            ServiceInstance.RecordController.ImagePaneController.ImagePaneView = null;
            m_recordPager.Adapter = null;
            m_recordPagerAdapter = null;
            Finish();
        }

        /// <summary>
        /// Returns early until both the service is connected and InitToolbar has found the items.
        /// In playback mode the record and glance items are hidden and the record link is left as
        /// it was. For example, while recording and not playing, the record item shows the stop
        /// icon and triggers StopBtn, and the play item shows play and triggers PlayBtn.
        /// </summary>
        public void UpdateToolbarContents()
        {
            if (ServiceInstance == null)
            {
                return;
            }

            if (m_recordActionItem == null || m_playActionItem == null)
            {
                return;
            }

            var inPlaybackMode = ServiceInstance.RecordController.IsInPlaybackMode;

            m_RecordStopAction.Visible = inPlaybackMode ? false : true;
            m_glanceModeAction.Visible = inPlaybackMode ? false : true;

            if (!inPlaybackMode)
            {
                var recording = ServiceInstance.RecordController.RecordingState == RecordingState.RECORDING;

                if (recording)
                {
                    m_RecordStopAction.LinkedAction = ServiceInstance.RecordController.StopBtn;
                }
                else
                {
                    m_RecordStopAction.LinkedAction = ServiceInstance.RecordController.RecordBtn;
                }
                SetRecordIconState(recording);
            }

            var playing = ServiceInstance.RecordController.DocPlayer.State == PlaybackState.PLAYING;
            
            SetPlayIconState(playing);

            if (playing)
            {
                m_PlayPauseAction.LinkedAction = ServiceInstance.RecordController.PauseBtn;
            }
            else
            {
                m_PlayPauseAction.LinkedAction = ServiceInstance.RecordController.PlayBtn;
            }
        }

        public void UpdateNavigationTitle(string title)
        {
            this.Title = title;
        }

        /// <summary>
        /// Notification permission is requested only after audio permission is granted. Its outcome
        /// does not change the returned value.
        /// </summary>
        public async Task<bool> RequestRecordingPermission()
        {
            var recordPermissionGranted = await m_permissionResponseDispatcher.RequestPermission(Android.Manifest.Permission.RecordAudio, this);

            if (recordPermissionGranted)
            {
                await RequestNotificationPermissions();
            }

            return recordPermissionGranted;
        }

        /// <summary>
        /// The handler is stored on the service so the separately started FinishRecordingActivity
        /// can reach it. A null handler or an unbound service starts nothing.
        /// </summary>
        public void CreateShowFinishRecordingViewController(Action<IMetadataEditViewController> completionHandler)
        {  
            if (completionHandler == null || ServiceInstance == null)
            {
                return;
            }

            ServiceInstance.FinishRecordingActivityStartedHandler = completionHandler;

            StartActivity(typeof(FinishRecordingActivity));
        } // func

        public void AddImageFromLibrary()
        {
            PickImageFromStorage();
        }

        public void AddImageFromCamera()
        {
            CaptureImageFromCamera();
        }

        /// <summary>
        /// A Positive result goes to the camera path and Neutral to the library picker. Negative,
        /// or any other value, does nothing.
        /// </summary>
        public async void AddImageDecide()
        {
            var result = await MobilePlatformUtilsBase.SharedInstance.ShowAlert(this, Resources.GetString(Resource.String.photosAndVideosAlbumSelectionTitle), Resources.GetString(Resource.String.photosAndVideosAlbumSelectionMessage), Resources.GetString(Resource.String.CancelDialogButton), Resources.GetString(Resource.String.CameraButton), Resources.GetString(Resource.String.LibraryButton));

            switch (result)
            {
                case MobilePlatformUtilsBase.AlertButtonIndexes.Positive:
                    CaptureImageFromCamera();
                    break;

                case MobilePlatformUtilsBase.AlertButtonIndexes.Neutral:
                    PickImageFromStorage();
                    break;

                case MobilePlatformUtilsBase.AlertButtonIndexes.Negative:
                    // Do nothing.
                    break;
            }
        }

        public void StartScribbleEditor()
        {
            StartActivity(typeof(ScribbleActivity));
        } // func StartScribbleEditor

        public void ShowMetadataEditor()
        {
            m_activityDispatcher?.ShowMetadataEditor();
        }

        public void ShowAnnotationSettings()
        {
            m_activityDispatcher?.ShowAnnotationSettings();
        }

        public void ShowGlanceMode()
        {
            StartActivity(typeof(GlanceModeActivity));
        }

        public void ShowSlidePicker()
        {
            ShowSlidePickerActivity();
        }

        public void ShowSlideDeckPicker()
        {
            ShowPDFPickerActivity();
        }

        /// <summary>
        /// Reports the drag state held by the audio view window found in OnCreate.
        /// </summary>
        public bool AudioViewDragging()
        {
            return m_audioViewWindow.AudioViewDragging;
        }

        /// <summary>
        /// Nothing is batched on this platform; both transaction calls are empty.
        /// </summary>
        public void BeginAnimationTransaction()
        {
            // no-op
        }

        public void EndAnimationTransaction()
        {
            // no-op
        }

        public void PlatformConfigureAudioSession()
        {
            
        }

        #endregion

        #region Activity Lifecycle

        protected override void OnStart()
        {
            // Set before the auto-start check, so recording can start here when the service
            // connected first.
            m_onStartCalled = true;

            TryAutoStartRecording();

            base.OnStart();
        } // func OnStart

        protected override void OnDestroy()
        {
            // The adapter is disposed here, and CleanUp may already have cleared it, hence the
            // null check. The tab controller is unsubscribed before disposal so no page events
            // reach this activity afterwards.
            if (m_recordPagerAdapter != null)
            {
                m_recordPagerAdapter.Dispose();
                m_recordPagerAdapter = null;
            }

            if (m_recordPagerTabController != null)
            {
                m_recordPagerTabController.PageChanged -= m_recordPagerTabController_PageChanged;

                m_recordPagerTabController.Dispose();
                m_recordPagerTabController = null;
            }

            // Unbinds only if the connection is still bound.
            if (m_serviceConnection != null && m_serviceConnection.IsBound)
            {
                UnbindService(m_serviceConnection);
            }

            base.OnDestroy();
        } // func OnDestroy

        protected override void OnPause()
        {
            // Pause and resume form a pair. Controls are unlinked and a background notification is
            // posted on pause; on resume they are linked again after the base call.
            UnlinkControlsFromService();
            base.OnPause();
        } // func OnPause

        protected override void OnResume()
        {
            base.OnResume();
            LinkControlsToService();
        } // func OnResume

        [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Cancelled or failed results are dropped here, so every registered handler only sees
            // Result.Ok.
            if (resultCode != Result.Ok)
            {
                return;
            }

            // The dispatcher maps requestCode to the handler registered in
            // ConfigureActivityRequestDispatcher.
            m_activityDispatcher.OnActivityResult(requestCode, data);
        }

        [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Completes whatever request m_permissionResponseDispatcher has pending for this
            // requestCode.
            m_permissionResponseDispatcher.OnRequestPermissionResult(requestCode, permissions, grantResults);
        }

        protected override void ContentViewTree_GlobalLayout(object sender, System.EventArgs e)
        {
            base.ContentViewTree_GlobalLayout(sender, e);

            // Space not given to the content view, in dp. For example, a root of 800dp and content
            // of 500dp gives 300, which is above the threshold and maximises the notes. When the
            // difference drops to 80 they are restored. A value of exactly 180 changes nothing.
            var unavailableSpaceHeight = AndroidUtils.ConvertPxToDpInt(ContentView.RootView.Height - ContentView.Height);

            if (unavailableSpaceHeight > MaximiseNotesHeightThreshold && !m_notesTextMaximised)
            {
                MaximiseNotesText();
            }
            else if (unavailableSpaceHeight < MaximiseNotesHeightThreshold && m_notesTextMaximised)
            {
                MinimiseNotesText();
            }

            // Runs on every layout pass. A content height of 350dp hides the thumbnail whatever
            // the controller requests.
            AdjustThumbnailForViewHeight(AndroidUtils.ConvertPxToDpInt(ContentView.Height));
        }

        #endregion

        # region Save Record State

        /// <summary>
        /// Saves the camera temp URI, if one is set, and the auto-start flag. Any exception is
        /// logged as a warning instead of propagating; the base call sits inside the try, so it is
        /// skipped when a put throws.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            try
            {
                if (m_chosenImageUri != null)
                {
                    outState.PutParcelable(nameof(m_chosenImageUri), m_chosenImageUri);
                }

                outState.PutBoolean(nameof(m_recordingAutoStarted), m_recordingAutoStarted);

                base.OnSaveInstanceState(outState);
            }
            catch (Exception exception)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, exception);
            }
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            try
            {
                //Ensure failsafes when restoring instance state. Do not restore record document or imageset (handle that at the time of creating a new record session).
                if (savedInstanceState.ContainsKey(nameof(m_chosenImageUri)))
                {
                    m_chosenImageUri = savedInstanceState.GetParcelable<Android.Net.Uri>(nameof(m_chosenImageUri));
                }

                // Defaults to true when the key is missing, so a restored bundle without it never
                // auto-starts again.
                m_recordingAutoStarted = savedInstanceState.GetBoolean(nameof(m_recordingAutoStarted), true);

                base.OnRestoreInstanceState(savedInstanceState);
            }
            catch (Exception exception)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, exception);
            }
        }

        #endregion

        #region AbstractActivity Overrides

        protected override void NavigateBack()
        {
            // Back navigation goes through the controller's CloseBtn. Nothing happens while the
            // service is unbound.
            HandleExitAttempt();
        }

        #endregion

        #region Service Connection

        /// <summary>
        /// Null until the service connects, and also whenever the binder carries no service
        /// instance.
        /// </summary>
        RecorderService ServiceInstance => m_serviceConnection.ServiceBinder?.ServiceInstance;

        /// <summary>
        /// If layout is already available, controls are linked and auto-start is tried immediately.
        /// </summary>
        private void RecorderService_Connected(RecorderService.RecorderServiceBinder binder)
        {
            if (LayoutAvailable)
            {
                LinkControlsToService();
                TryAutoStartRecording();
            }
            else
            {
                // Otherwise a one-shot GlobalLayout handler is used. It must be declared before it
                // is assigned so the lambda can unsubscribe itself on the first pass where
                // LayoutAvailable is true; earlier passes leave it subscribed.
                EventHandler onLayoutFinished = null;
                onLayoutFinished = (sender, e) =>
                {
                    if (LayoutAvailable)
                    {
                        ((Android.Views.ViewTreeObserver)sender).GlobalLayout -= onLayoutFinished;
                        LinkControlsToService();
                        TryAutoStartRecording();
                    }
                };
                ContentView.ViewTreeObserver.GlobalLayout += onLayoutFinished;
            }
        }

        private void RecorderService_Disconnected()
        {

        }

        #endregion

        #region Exit Handling

        private void HandleExitAttempt()
        {
            if (ServiceInstance != null)
            {
                ServiceInstance.RecordController.CloseBtn.PerformAction();
            }
        }

        #endregion Exit Handling


        /// <summary>
        /// Called from OnStart and from the connected path. All three conditions must hold and the
        /// service must be bound. For example, when the service connects before OnStart, the
        /// connected call returns here and the OnStart call performs the start.
        /// </summary>
        private void TryAutoStartRecording()
        {
            if (!m_autoStartRecording || m_recordingAutoStarted || !m_onStartCalled)
            {
                return;
            }

            if (ServiceInstance == null)
            {
                return;
            }

            // happens once
            m_recordingAutoStarted = true;

            // An ongoing recording is left alone instead of being replaced by a new one.
            if (ServiceInstance.RecordController.RecordingState != RecordingState.RECORDING)
            {
                ServiceInstance.RecordController.CreateNew();
            }
        }

        /// <summary>
        /// Loads the path returned by TryGetRecoveryFilePath through the app controller. On failure
        /// it returns to MainActivity with ClearTop; on success it passes the result to
        /// completionHandler.
        /// </summary>
        private void TryLoadRecoveryFileOrExit(Action<OperationCompletedEventArgs> completionHandler)
        {
            var path = AppControllerBase.SharedInstance.TryGetRecoveryFilePath();

            ((AppController)AppControllerBase.SharedInstance).LoadRecording(path, false, true, result =>
            {
                if (!result.Succeeded)
                {
                    var intent = new Intent(this, typeof(MainActivity));
                    intent.AddFlags(ActivityFlags.ClearTop);
                    StartActivity(intent);
                }
                else
                {
                    completionHandler?.Invoke(result);
                }
            });
        }

        /// <summary>
        /// Covers three cases. No service means nothing happens. A service without a controller
        /// triggers a recovery load, then links only if that succeeds. A controller without a
        /// document links nothing.
        /// </summary>
        private void LinkControlsToService()
        {
            if (ServiceInstance == null)
                return;

            if (ServiceInstance.RecordController == null)
            {
                TryLoadRecoveryFileOrExit(result =>
                {
                    if (result.Succeeded)
                    {
                        LinkControlsToServiceMain();
                    }
                });

                return;
            }

            if (ServiceInstance.RecordController.Document == null)
                return;

            LinkControlsToServiceMain();
        }

        /// <summary>
        /// Requires a bound service with a controller. It attaches this activity as window and
        /// screen, hands the pager fragments to the pane controllers, links every toolbar wrapper,
        /// refreshes the toolbar, and then drains the queued actions.
        /// </summary>
        private void LinkControlsToServiceMain()
        {
            var controller = ServiceInstance.RecordController;

            controller.Window = this;
            controller.RecordingScreen = this;

            controller.TextPaneController.TextPaneView = m_recordPagerAdapter.NotesView;
            controller.ImagePaneController.ImagePaneView = m_recordPagerAdapter.ImageView;
            m_insertSectionBreakAction.LinkedAction = controller.InsertSectionBreakBtn;
            m_skipBackwardsAction.LinkedAction = controller.SkipBackwardsBtn;
            m_skipForwardsAction.LinkedAction = controller.SkipForwardsBtn;
            m_PlayPauseAction.LinkedAction = controller.PlayBtn;
            m_RecordStopAction.LinkedAction = controller.RecordBtn;
            m_photoAction.LinkedAction = controller.AddImageBtn;
            m_tagsAction.LinkedAction = controller.TagsBtn;
            m_annotationAction.LinkedAction = controller.AnnotationSettingsBtn;
            m_glanceModeAction.LinkedAction = controller.GlanceModeBtn;
            m_replaceSlideDeckAction.LinkedAction = controller.ReplaceSlideDeckButton;

            UpdateToolbarContents();

            m_serviceLinkedActionQueue.ExecuteActions();

            // The activity-result dispatcher needs the controller so that results arriving after
            // linking can reach it.
            m_activityDispatcher.RecordScreenController = controller;

            // Two nested posts on the main looper. The notification is cancelled first, and the
            // cursor scroll is queued from inside that callback, so it runs after any work already
            // queued behind the first post. AudioView reads the controller's view, which is linked
            // by now.
            var handler = new Handler(Looper.MainLooper);
            handler.Post(() =>
            {
                CancelBackgroundNotification();

                handler.Post(() =>
                {
                    if (AudioView.CursorFollowsRecording)
                    {
                        AudioView.ScrollCursorIntoView(animate: true);
                    }
                });
            });
        }

        /// <summary>
        /// Runs once in OnCreate, and the returned IDs become the request codes. The camera handler
        /// ignores the returned intent and uses m_chosenImageUri, because the image was written to
        /// that URI.
        /// </summary>
        private void ConfigureActivityRequestDispatcher()
        {
            m_activityDispatcher = new RecordControllerActivityDispatcher(this);

            CameraCaptureResultID = m_activityDispatcher.AddRequestHandler((data) =>
            {
                HandleCapturedCameraImage(m_chosenImageUri);
            });

            ImagePickerResultID = m_activityDispatcher.AddRequestHandler(HandlePickedImage);

            PDFPickerResultID = m_activityDispatcher.AddRequestHandler(HandlePickedPdf);

            SlidePickerResultID = m_activityDispatcher.AddRequestHandler(HandlePickedSlide);
        }

        /// <summary>
        /// Posts the background notification first, then clears the dispatcher's controller.
        /// Controller references are cleared only while controller.Window still points at this
        /// activity, so a different IWindow assigned since then keeps its links.
        /// </summary>
        private void UnlinkControlsFromService()
        {
            if (ServiceInstance == null)
            {
                return;
            }

            var controller = ServiceInstance.RecordController;

            if (controller == null)
            {
                return;
            }

            PostBackgroundNotification();

            m_activityDispatcher.RecordScreenController = null;

            if (controller.Window == this)
            {
                controller.Window = null;
                controller.RecordingScreen = null;

                controller.TextPaneController.TextPaneView = null;
                controller.ImagePaneController.ImagePaneView = null;

                m_insertSectionBreakAction.LinkedAction = null;
                m_skipBackwardsAction.LinkedAction = null;
                m_skipForwardsAction.LinkedAction = null;
                m_PlayPauseAction.LinkedAction = null;
                m_RecordStopAction.LinkedAction = null;
                m_photoAction.LinkedAction = null;
                m_tagsAction.LinkedAction = null;
                m_annotationAction.LinkedAction = null;
                m_glanceModeAction.LinkedAction = null;
                m_replaceSlideDeckAction.LinkedAction = null;
            }
        }
        /// <summary>
        /// The storage rationale dialog appears only when adding photos to the library is enabled
        /// and the platform asks for a rationale. Positive proceeds. Neutral turns the preference
        /// off and then proceeds. Any other result cancels the capture.
        /// </summary>
        private async void CaptureImageFromCamera()
        {
            if (Preferences.SharedInstance.ZenrezaRec.AddPhotosToLibrary && AndroidX.Core.App.ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.WriteExternalStorage))
            {
                var result = await MobilePlatformUtilsBase.SharedInstance.ShowAlert(this, Resources.GetString(Resource.String.storagePermissionTitle), Resources.GetString(Resource.String.storagePermissionMessage), Resources.GetString(Resource.String.CancelDialogButton), Resources.GetString(Resource.String.GrantButton), Resources.GetString(Resource.String.DisableButton));

                switch (result)
                {
                    case MobilePlatformUtilsBase.AlertButtonIndexes.Positive:
                        CaptureFromCameraWithPermission();
                        break;
                    case MobilePlatformUtilsBase.AlertButtonIndexes.Neutral:
                        Preferences.SharedInstance.ZenrezaRec.AddPhotosToLibrary = false;
                        CaptureFromCameraWithPermission();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                CaptureFromCameraWithPermission();
            }
        }

        private void CaptureFromCameraWithPermission()
        {
            // Below API level R the write-storage permission is requested along with the camera
            // permission; from R on only the camera permission is requested.
            string[] permissions = (int)Android.OS.Build.VERSION.SdkInt < (int)Android.OS.BuildVersionCodes.R
                ? new string[] { Android.Manifest.Permission.Camera, Android.Manifest.Permission.WriteExternalStorage }
                : new string[] { Android.Manifest.Permission.Camera };
            m_permissionResponseDispatcher.PerformActionWithPermissions(permissions, this, (granted) =>
            {
                if (granted)
                {
                    var intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
                    //Android 10 fix - Need first define a valid URI, then move the captured photo to that URI. See: https://github.com/xamarin/Essentials/issues/34#issuecomment-462917970
                    m_chosenImageUri = AndroidFileUtils.GenerateTempImageUri(this);
                    intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, m_chosenImageUri);
                    StartActivityForResult(intent, CameraCaptureResultID);
                }
            });
        }

        /// <summary>
        /// Adds the image to the controller first. Copying it to the public gallery is a separate
        /// step whose failure shows its own prompt but keeps the added image. The temp file is
        /// deleted in every case, after any gallery copy has finished, and a failed deletion is
        /// only logged.
        /// </summary>
        private async void HandleCapturedCameraImage(Android.Net.Uri fileUri)
        {
            try
            {
                var imageSet = new ImageSet(fileUri);

                ServiceInstance.RecordController.HandleImageSelected(imageSet);

                try
                {
                    if (Preferences.SharedInstance.ZenrezaRec.AddPhotosToLibrary)
                    {
                        await AndroidFileUtils.AddImageToPublicImageGallery(fileUri, this);
                    }
                }
                catch (Exception e)
                {
                    Log.SharedInstance.LogException(Log.Severity.WARNING, e);
                    AppControllerBase.SharedInstance.PromptUser(Resources.GetString(Resource.String.addImageToLibraryFailureTitle), Resources.GetString(Resource.String.addImageToLibraryFailureMessage));
                }
            }
            catch (Exception e)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, e);
                AppControllerBase.SharedInstance.PromptUser(Resources.GetString(Resource.String.imageLoadFailureTitle), Resources.GetString(Resource.String.addImageFailureMessage));
            }

            try
            {
                this.ContentResolver.Delete(fileUri, null, null);
            }
            catch (Exception e)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, e);
            }
        }

        /// <summary>
        /// Opens a chooser for any image content. The result arrives in HandlePickedImage through
        /// ImagePickerResultID.
        /// </summary>
        private void PickImageFromStorage()
        {
            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(Intent.CreateChooser(intent, Resources.GetString(Resource.String.ImageChooserTitle)), ImagePickerResultID);
        }

        /// <summary>
        /// Any exception, such as one from a missing URI or an unbound service, is logged and shown
        /// to the user as an image load failure.
        /// </summary>
        private void HandlePickedImage(Intent data)
        {
            try
            {
                var selectedUri = data.Data;

                var imageSet = new ImageSet(selectedUri);

                ServiceInstance.RecordController.HandleImageSelected(imageSet);
            }
            catch (Exception e)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, e);
                AppControllerBase.SharedInstance.PromptUser(Resources.GetString(Resource.String.imageLoadFailureTitle), Resources.GetString(Resource.String.addImageFailureMessage));
            }
        }

        /// <summary>
        /// Opens the chosen URI through the application ContentResolver and passes the stream to
        /// the controller. This handler catches no exceptions.
        /// </summary>
        private void HandlePickedPdf(Intent data)
        {
            var selectedUri = data.Data;
            var pdfStream = AndroidUtils.AppContext.ContentResolver.OpenInputStream(selectedUri);

            ServiceInstance.RecordController.SetPdfForSession(pdfStream);
        }

        /// <summary>
        /// The slide picker returns either a replace-deck request, which runs the action linked to
        /// the controller's ReplaceSlideDeckButton, or a slide index.
        /// </summary>
        private void HandlePickedSlide(Intent data)
        {
            //If the user chose to open the PDF picker instead
            var replaceDeck = data.GetBooleanExtra("ReplaceSlideDeck_bool", false);
            if (replaceDeck)
            {
                m_replaceSlideDeckAction.PerformAction();
                return;
            }

            // A missing index reads as -1, so only indexes of 0 or more reach the controller.
            var slideIndex = data.GetIntExtra("SelectedSlidePosition_int", -1);
            if (slideIndex < 0)
            {
                return;
            }

            try
            {
                var controller = ServiceInstance.RecordController;
                controller.HandleSlideSelected(slideIndex);
            }
            catch (Exception e)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, e);
                AppControllerBase.SharedInstance.PromptUser(Resources.GetString(Resource.String.selectSlideFailureTitle), Resources.GetString(Resource.String.selectSlideFailureMessage));
            }
        }

        private void ShowSlidePickerActivity()
        {
            StartActivityForResult(typeof(SlidePickerActivity), SlidePickerResultID);
        }

        /// <summary>
        /// Uses the image chooser title string for the PDF chooser. The result arrives in
        /// HandlePickedPdf through PDFPickerResultID.
        /// </summary>
        public void ShowPDFPickerActivity()
        {
            Intent intent = new Intent();
            intent.SetType("application/pdf");
            intent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(Intent.CreateChooser(intent, Resources.GetString(Resource.String.ImageChooserTitle)), PDFPickerResultID);
        }

        /// <summary>
        /// Called on pause. It registers this activity's type with the service and posts the
        /// playing notification only while playback is running. CancelBackgroundNotification
        /// removes it again after linking.
        /// </summary>
        private void PostBackgroundNotification()
        {
            if (ServiceInstance == null)
            {
                return;
            }

            ServiceInstance.UpdateBackgroundNotificationActivity(this.GetType());

            if (ServiceInstance.RecordController.DocPlayer.State == PlaybackState.PLAYING)
            {
                ServiceInstance.PostBackgroundPlayingNotification();
            }
        }

        private void CancelBackgroundNotification()
        {
            if (ServiceInstance == null)
            {
                return;
            }

            ServiceInstance.CancelBackgroundPlayingNotification();
        }

        #region Update Photo Thumbnail Visibility

        private void MaximiseNotesText()
        {
            // The flag is set first, so further layout passes above the threshold do not call this
            // again.
            m_notesTextMaximised = true;

            // Hide the photo thumbnail
            m_recordPagerAdapter.NotesView.MaximiseNotesTextView(); // needs to be called when visibile

            // Hide the audio view window
            m_audioViewWindow.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Reverses MaximiseNotesText, showing the window before restoring the text view, and
        /// clears the flag last.
        /// </summary>
        private void MinimiseNotesText()
        {
            // Show the audio view window
            m_audioViewWindow.Visibility = ViewStates.Visible;

            // Show the photo thumbnail
            m_recordPagerAdapter.NotesView.RestoreNotesTextView();

            m_notesTextMaximised = false;
        }

        private void m_recordPagerTabController_PageChanged(object sender, System.EventArgs e)
        {
            // Tells the image fragment it is shown, if it has been created. This runs on every
            // page change, including moves to the notes page.
            m_recordPagerAdapter.ImageView?.FragmentShown();
        }

        private void AdjustThumbnailForViewHeight(int viewHeight)
        {
            // Example: 350dp content sets false and hides the thumbnail. At 600dp the result
            // follows TextPaneImageThumbnailVisible.
            m_layoutSupportsThumbnail = viewHeight >= 400; // dp.
            UpdateThumbnailVisibility();
        }

        private void UpdateThumbnailVisibility()
        {
            var updatedVisibility = m_textPaneImageThumbnailVisible && m_layoutSupportsThumbnail;

            // The adapter is null after CleanUp or OnDestroy, so visibility changes are ignored
            // then.
            if (m_recordPagerAdapter != null)
            {
                m_recordPagerAdapter.NotesView.ThumbnailViewVisible = updatedVisibility;
            }
        }

        #endregion

        #region Update Toolbar Icon State

        /// <summary>
        /// Switches icon, tint and title together between the pause and play forms.
        /// </summary>
        private void SetPlayIconState(bool playing)
        {
            if (playing)
            {
                m_playActionItem.SetIcon(Resource.Drawable.baseline_pause_24);
                m_playActionItem.SetIconTintList(ContextCompat.GetColorStateList(this, Resource.Color.PrimaryPlaybackButtonColor));
                m_playActionItem.SetTitle(Resource.String.Action_Pause);
            }
            else
            {
                m_playActionItem.SetIcon(Resource.Drawable.baseline_play_arrow_24);
                m_playActionItem.SetIconTintList(ContextCompat.GetColorStateList(this, Resource.Color.PlaybackButtonColor));
                m_playActionItem.SetTitle(Resource.String.Action_Play);
            }
        }

        /// <summary>
        /// Switches icon, tint and title together between the stop and record forms.
        /// </summary>
        private void SetRecordIconState(bool recording)
        {
            if (recording)
            {
                m_recordActionItem.SetIcon(Resource.Drawable.baseline_stop_circle_24);
                m_recordActionItem.SetIconTintList(ContextCompat.GetColorStateList(this, Resource.Color.PrimaryPlaybackButtonColor));
                m_recordActionItem.SetTitle(Resource.String.Action_Stop);
            }
            else
            {
                m_recordActionItem.SetIcon(Resource.Drawable.baseline_fiber_manual_record_24);
                m_recordActionItem.SetIconTintList(ContextCompat.GetColorStateList(this, Resource.Color.SecondaryRecordButtonColor));
                m_recordActionItem.SetTitle(Resource.String.Action_Record);
            }
        }

        #endregion

        /// <summary>
        /// Does nothing below API level Tiramisu or when the permission is already granted. The
        /// rationale dialog is awaited before the system request, and the request's outcome is not
        /// used.
        /// </summary>
        private async Task RequestNotificationPermissions()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt < (int)Android.OS.BuildVersionCodes.Tiramisu)
            {
                return;
            }

            string permission = Android.Manifest.Permission.PostNotifications;
            if (ContextCompat.CheckSelfPermission(this, permission) != (int)Android.Content.PM.Permission.Granted)
            {
                if (AndroidX.Core.App.ActivityCompat.ShouldShowRequestPermissionRationale(this, permission))
                {
                    await ShowNotificationPermissionRationale();
                }

                await m_permissionResponseDispatcher.RequestPermission(permission, this);
            }
        }

        private async Task ShowNotificationPermissionRationale()
        {
            // Shows a single OK button; the other two button labels are passed as null.
            await MobilePlatformUtilsBase.SharedInstance.ShowAlert(this, Resources.GetString(Resource.String.postNotificationsPermissionTitle), Resources.GetString(Resource.String.postNotificationsPermissionMessage), Resources.GetString(Resource.String.OkButton), null, null);
        }

        // inner class
        private class RecordPagerAdapter : FragmentStateAdapter
        {
            /// <summary>
            /// Holds the activity only weakly. The ViewCreated handlers return quietly once it has
            /// been collected.
            /// </summary>
            private WeakReference<RecordActivity> weakOwner;

            private ImageViewFragment m_imageViewFrag;
            private NotesViewFragment m_notesViewFrag;

            public NotesViewFragment NotesView => m_notesViewFrag;
            public ImageViewFragment ImageView => m_imageViewFrag;

            /// <summary>
            /// Passing the activity ties the adapter's fragments to that activity's fragment
            /// manager and lifecycle.
            /// </summary>
            public RecordPagerAdapter(RecordActivity owner) : base(owner)
            {
                weakOwner = new WeakReference<RecordActivity>(owner);
            }

            /// <summary>
            /// Constructor used by the Java binding layer when it wraps an existing Java object. It
            /// leaves every field unset.
            /// </summary>
            protected RecordPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public override int ItemCount => SwipeViewCount;

            /// <summary>
            /// Each call creates a new fragment and replaces the stored one, first unsubscribing
            /// the previous fragment so only the current one reports ViewCreated. Any position
            /// other than the two known pages throws ArgumentException.
            /// </summary>
            public override AndroidX.Fragment.App.Fragment CreateFragment(int position)
            {
                if (position == ImageViewPosition)
                {
                    if (m_imageViewFrag != null)
                    {
                        m_imageViewFrag.ViewCreated -= m_imageViewFrag_ViewCreated;
                    }

                    m_imageViewFrag = new ImageViewFragment();
                    m_imageViewFrag.ViewCreated += m_imageViewFrag_ViewCreated;
                    return m_imageViewFrag;
                }
                else if (position == NotesViewPosition)
                {
                    if (m_notesViewFrag != null)
                    {
                        m_notesViewFrag.ViewCreated -= m_notesViewFrag_ViewCreated;
                    }

                    m_notesViewFrag = new NotesViewFragment();
                    m_notesViewFrag.ViewCreated += m_notesViewFrag_ViewCreated;
                    return m_notesViewFrag;
                }

                throw new ArgumentException();
            }

            /// <summary>
            /// When the image fragment's view exists, it is handed to the controller if one is
            /// available. This covers fragments created or recreated after linking.
            /// </summary>
            private void m_imageViewFrag_ViewCreated(object sender, System.EventArgs e)
            {
                if (!weakOwner.TryGetTarget(out var owner))
                {
                    return;
                }

                var recordController = owner.ServiceInstance?.RecordController;

                if (recordController != null)
                {
                    recordController.ImagePaneController.ImagePaneView = m_imageViewFrag;
                }
            }

            /// <summary>
            /// When the notes fragment's view exists, it is handed to the text pane controller if
            /// one is available.
            /// </summary>
            private void m_notesViewFrag_ViewCreated(object sender, EventArgs e)
            {
                if (!weakOwner.TryGetTarget(out var activity))
                {
                    return;
                }

                var recordController = activity.ServiceInstance?.RecordController;

                if (recordController != null)
                {
                    recordController.TextPaneController.TextPaneView = m_notesViewFrag;
                }
            }
        }
    }
}
