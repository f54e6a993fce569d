using Android.Content;
using Android.Media;

namespace AudioNote.Platform.Droid.Controller
{
	using System;
	using System.Threading.Tasks;
	using AudioNote.Controller;
	using AudioNote.Forms;
	using AudioNote.Platform.Droid.Activities;
	using AudioNote.Platform.Droid.Services;
	using AudioNote.Util;
	using AndroidApplication = global::Android.App.Application;
	using Activities = AudioNote.Platform.Droid.Activities;
	using FileManager = AudioNote.Controller.FileManager;

	/// <summary>
	/// Android-specific implementation of the application controller.
	/// This singleton allows information about the currently running
	/// Android Activity to be stored and accessible throughout the
	/// app.
	/// </summary>
	/// <seealso cref="AudioNote.Controller.AppControllerBase" />
	internal class AppController : AppControllerBase
	{
		/// <summary>
		/// Assign only through CurrentActivity, never the field, so that IsInForeground stays in
		/// step with whether an activity is shown.
		/// </summary>
		Activities.AbstractActivity m_currentActivity = null;
        ActionRunnerServiceConnection<RecorderService.RecorderServiceBinder> m_serviceConnection = null;
        ActivityLifecycleCallbackAdaptor m_lifecycleCallbacks = null;

		/// <summary>
		/// Gets the current Android Activity
		/// </summary>
		public Activities.AbstractActivity CurrentActivity
		{
			get
			{
				return m_currentActivity;
			}
			private set
			{
				// Leaving early on an unchanged value means IsInForeground is not set again for
				// the same activity.
				if (m_currentActivity == value)
				{
					return;
				}

				m_currentActivity = value;

				// A null activity is treated as running in the background. This covers startup
				// before any activity has started, and the time after the current one stops.
				if (m_currentActivity == null)
				{
					// We assume that if there's no current activity then we're in the back-ground
					// and therefore can't interact with the UI.
					IsInForeground = false;
				}
				else
				{
					IsInForeground = true;
				}
			}
		}

		/// <summary>
		/// Gets an Android context to either the Android Application Context,
		/// or the current Activity, whichever is available.
		/// </summary>
		public Context Context
		{
			// The application context is returned while no activity is shown. Activities started
			// from it need the NewTask flag, which StartActivity(Intent) adds.
			get
			{
				if (CurrentActivity == null)
				{
					return AndroidApplication.Context;
				}
				else
				{
					return CurrentActivity;
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AppController"/> class.
		/// </summary>
		public AppController()
		{
			// A lifecycle callback is a way for us to know what activity is running/visible
			// so we know the context for displaying alert views and starting new activities

			m_lifecycleCallbacks = new ActivityLifecycleCallbackAdaptor();
			// Both handlers are attached before the callbacks are registered, so the first
			// ActivityStarted is not missed.
			m_lifecycleCallbacks.ActivityStarted += lifecycleCallbacks_ActivityStarted;
			m_lifecycleCallbacks.ActivityStopped += lifecycleCallbacks_ActivityStopped;

			// This cast relies on Application.Context being the Application object, which is the
			// only type that can register lifecycle callbacks.
			Android.App.Application context = (Android.App.Application)Android.App.Application.Context;
			context.RegisterActivityLifecycleCallbacks(m_lifecycleCallbacks);

			m_serviceConnection = new ActionRunnerServiceConnection<RecorderService.RecorderServiceBinder>();
			// AutoCreate creates the RecorderService if it is not already running. ServiceInstance
			// is null until the connection completes, so service work must go through
			// RunWhenServiceConnected.
			Android.App.Application.Context.BindService(new Intent(Android.App.Application.Context, typeof(RecorderService)), m_serviceConnection, Bind.AutoCreate);

			DocFileMgr.FileIndex.IndexChanged += (sender, e) =>
			{
				// New files, and the files of new groups, are passed to the media scanner so other
				// apps can see them. Other index changes are not scanned.
				if (e.ChangeType == FileManager.FileIndexChangeEventArgs.ChangeTypes.FileAdded ||
				    e.ChangeType == FileManager.FileIndexChangeEventArgs.ChangeTypes.GroupAdded)
				{
					var info = DocFileMgr.FileIndex.GetFileInfo(e.GroupIndex, e.IndexInGroup);

					var paths = new[] { info.FilePath };
					MediaScannerConnection.ScanFile(AndroidUtils.AppContext, paths, null, null);
				}
				return;
			};
		}

// ----------------------------------------------------------------------------
// AppControllerBase implementation

		/// <summary>
		/// Starts a new recording.
		/// This also starts a new activity to display that recording screen.
		/// </summary>
		/// <param name="completionHandler">The completion handler.</param>
		public override void StartNewRecording(Action<bool> completionHandler = null)
		{
			RunWhenServiceConnected(() =>
			{
				// The record controller is held by the service instance, not by any activity.
				// CurrentRecording points at that same controller.
				ServiceInstance.RecordController = new ANRecordScreenController();
				CurrentRecording = ServiceInstance.RecordController;

				var intent = new Intent(Context, typeof(RecordActivity));
				// Intent extras are matched by plain string name, so the activity reading this
				// flag must use exactly this key.
				intent.PutExtra("autoStartRecordingOnLoad", true);

				StartActivity(intent);

				if (completionHandler != null)
				{
					// The handler reports true once the launch has been requested, not once the
					// record screen is actually on screen.
					completionHandler(true);
				}
			});
		}

		/// <summary>
		/// Opens a recording from disk and starts a new activity
		/// to display that recording screen.
		/// </summary>
		/// <param name="filePath">The file path of the recording.</param>
		/// <param name="playbackMode">if set to <c>true</c> playback mode.</param>
		/// <param name="recoveryMode">if set to <c>true</c> recovery mode.</param>
		/// <param name="animate">if set to <c>true</c> animate.</param>
		/// <param name="completionHandler">The completion handler.</param>
		public override void OpenRecording(string filePath, bool playbackMode, bool recoveryMode,
										   bool animate, Action<OperationCompletedEventArgs> completionHandler)
		{
			LoadRecording(filePath, playbackMode, recoveryMode, (result) =>
			{
				// The caller hears the result before the screen opens. On failure, no activity is
				// started.
				if (completionHandler != null)
				{
					completionHandler(result);
				}

				if (result.Succeeded)
				{
					ShowCurrentRecording();
				}
			});
		}

		/// <summary>
		/// Loads the recording.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="playbackMode">if set to <c>true</c> playback mode.</param>
		/// <param name="recoveryMode">if set to <c>true</c> recovery mode.</param>
		/// <param name="completionHandler">The completion handler.</param>
		public void LoadRecording(string filePath, bool playbackMode, bool recoveryMode, Action<OperationCompletedEventArgs> completionHandler)
		{
			RunWhenServiceConnected(() =>
			{
				// CurrentRecording is cleared first, so that while loading, or after a failed
				// load, resuming the app does not reopen a stale recording.
				CurrentRecording = null;

				ServiceInstance.RecordController = new ANRecordScreenController();
				ServiceInstance.RecordController.OpenExisting(filePath, playbackMode, recoveryMode, result =>
				{
					if (result.Succeeded)
					{
						CurrentRecording = ServiceInstance.RecordController;
					}
					else
					{
						// On failure the new controller is cleaned up and CurrentRecording stays
						// null.
						ServiceInstance.RecordController.CleanUp();
					}

					if (completionHandler != null)
					{
						completionHandler(result);
					}
				});
			});
		}

		/// <summary>
		/// Shows an alert dialog prompting the user.
		/// </summary>
		/// <param name="title">The title for the alert.</param>
		/// <param name="message">The message for the alert.</param>
		/// <returns></returns>
		public override Task<MobilePlatformUtilsBase.AlertButtonIndexes> PromptUser(string title, string message)
		{
			// Without an activity there is nothing to attach a dialog to. Callers get Negative, as
			// if the user declined, and a warning is logged.
			if (CurrentActivity == null)
			{
				AudioNote.Util.Log.SharedInstance.LogException(Log.Severity.WARNING, new ArgumentNullException("CurrentActivity"));
				return Task.FromResult(MobilePlatformUtilsBase.AlertButtonIndexes.Negative);		// Prompt was not displayed
			}

			// Only an OK button is offered. The task completes with whatever ShowAlert reports.
			var result = MobilePlatformUtilsBase.SharedInstance.ShowAlert(CurrentActivity, title, message, CurrentActivity.Resources.GetString(AudioNote.Platform.Droid.Resource.String.ok), null, null);
			return result;
		}

		/// <summary>
		/// Shows a notification/toast briefly informing the user about
		/// something of importance.
		/// </summary>
		/// <param name="title">The title of the notification.</param>
		/// <param name="message">The message of the notification.</param>
		/// <param name="allowBackground">
		/// If you're running in the background (i.e. no Activity is displayed)
		/// you can set this parameter to true to show a system notification which
		/// the user can tap to bring Selletor Recorder to the foreground again.
		/// Be aware that guidelines on when you can show notifications from the
		/// background differ between OSes, device manufacturers, etc.
		/// </param>
		/// <param name="priority">The priority of the notification.</param>
		public override void NotifyUser(string title, string message, bool allowBackground, NotificationPriorities priority = NotificationPriorities.Default)
		{
			// In the foreground a long toast is shown, and allowBackground and priority have no
			// effect.
			if (CurrentActivity != null)
			{
				Android.Widget.Toast.MakeText(CurrentActivity, message, Android.Widget.ToastLength.Long).Show();
				return;
			}

			// If we have no current activity then we're running in the background.
			// Android version 11 (Android R) and above force us to show a system
			// notification when in the background, so we'll do so here. Even if
			// preceding versions of Android don't require a notification we'll
			// still show one since this is the only way to show UI while the
			// app is running in the background.

			// If toasts are desired then the implementation will need to
			// manage how they interact with backgrounded toasts from another
			// AppBase class, perhaps in PlatformShowToast

			if (allowBackground)
			{
				// In the background with allowBackground false, the message is dropped. The
				// notification ID is also the PendingIntent request code, so UpdateCurrent does
				// not make notifications share one intent.
				int notificationID = AudioNote.Droid.NotificationsHelper.GetNextNotificationID();

				var launchMainIntent = new Intent (Android.App.Application.Context, typeof (MainActivity));
				// NewTask is required because the intent is started from the application context,
				// not an activity.
				launchMainIntent.AddFlags (ActivityFlags.NewTask);
				// Immutable is required for PendingIntents on newer Android versions.
				var launchMainPendingIntent = Android.App.PendingIntent.GetActivity (Android.App.Application.Context, notificationID, launchMainIntent, Android.App.PendingIntentFlags.UpdateCurrent | Android.App.PendingIntentFlags.Immutable);

				// Haptics are enabled only for High and Max priority.
				bool enableHaptics = (priority == NotificationPriorities.High || priority == NotificationPriorities.Max);
				AudioNote.Droid.NotificationsHelper.Show(notificationID, launchMainPendingIntent, title, message, enableHaptics);
			}
		}

		/// <summary>
		/// Platforms the notify application launched.
		/// Our platform does nothing.
		/// </summary>
		protected override void PlatformNotifyAppLaunched()
		{ }

		/// <summary>
		/// Platforms the notify application resumed.
		/// Our platform opens a recording screen when
		/// resuming the app.
		/// </summary>
		protected override void PlatformNotifyAppResumed()
		{
			// On resume the record screen is reopened, but only when a recording is loaded.
			if (CurrentRecording != null)
			{
				ShowCurrentRecording();
			}
		}

		/// <summary>
		/// Platforms the start slide show.
		/// This loads and shows the Android SlideShow activity.
		/// </summary>
		/// <param name="animate">If <c>true</c> starts the slide show animated.</param>
		protected override void PlatformStartSlideShow(bool animate)
		{
			// The slide show is never launched from the background.
			if (CurrentActivity == null)
			{
				return;
			}

			StartActivity(typeof(AudioNote.Platform.Droid.Activities.IntroSlideShowActivity));
		}

		/// <summary>
		/// Starts the recording info activity to edit a file's metadata.
		/// </summary>
		protected override void PlatformEditFileMetadata(IWindow parentViewController, string filePath)
		{
			// parentViewController must be an Android Activity; the cast throws otherwise.
			var activity = (Android.App.Activity)parentViewController;
			var newIntent = new Android.Content.Intent(activity, typeof(RecordingInfoActivity));
			newIntent.PutExtra("filepath", filePath);

			activity.StartActivity(newIntent);
		}

		/// <summary>
		/// Gets the the currently running RecorderService instance.
		/// </summary>
		private RecorderService ServiceInstance
		{
			get
			{
				// This is null until the service is bound, so callers must run inside
				// RunWhenServiceConnected.
				if (m_serviceConnection.ServiceBinder != null)
				{
					return m_serviceConnection.ServiceBinder.ServiceInstance;
				}

				return null;
			}
		}

		/// <summary>
		/// Starts the RecordActivity Activity to display what
		/// is expected to be the Activity showing the current recording.
		/// </summary>
		private void ShowCurrentRecording()
		{
			if (CurrentRecording == null)
			{
				return;
			}

			StartActivity(typeof(RecordActivity));
		}

		/// <summary>
		/// Runs an action either now, or after the Android RecorderService connection
		/// has been made.
		/// Actions that need to interact with the recorder service should wait until
		/// the service is connected. If the service is already connected (or there's no
		/// need to wait), the action will be executed immediately.
		/// </summary>
		/// <param name="action">The action to execute.</param>
		private void RunWhenServiceConnected (Action action)
		{
			m_serviceConnection.RunActionWhenConnected (action);
		}

		/// <summary>
		/// Starts an Android activity.
		/// Ensure that the type specified is a subclass of Android Activity.
		/// </summary>
		/// <param name="type">The type of Activity (e.g. typeof(RecordActivity)).</param>
		private void StartActivity(System.Type type)
		{
			// Without an activity, this goes through StartActivity(Intent), which adds NewTask.
			if (CurrentActivity != null)
			{
				// The simple case is we've got an Activity to start a view stack off of,
				// so let's include it in the navigation chain

				CurrentActivity.StartActivity(type);
			}
			else
			{
				// occurs when the app is starting up, so there is no Activity to
				// launch a new Activity, so we have to create our own Intent,
				// set flags, then start the Activity using the application context.

				var intent = new Intent(Context, type);

				// We need to add the flag here to create a new Android activity stack
				// since we are not launching this activity from another activity.

				// For more details:
				// http://developer.android.com/reference/android/content/Intent.html#FLAG_ACTIVITY_NEW_TASK

				StartActivity(intent);
			}
		}

		/// <summary>
		/// Starts an Android activity.
		/// </summary>
		/// <param name="intent">The intent to start the activity with.</param>
		private void StartActivity(Intent intent)
		{
			// Launching from the current activity keeps the new screen in that activity's back
			// stack.
			if (CurrentActivity != null)
			{
				// The a simple case is we've got an Activity to start a view stack off of,
				// so let's include it in the navigation chain

				CurrentActivity.StartActivity(intent);
				return;
			}

			// secondary occurs when the app is starting up, so there is no
			// Activity to launch a new Activity, so we have to create our
			// own Intent, and use the application context to start the
			// Activity.

			// We need to add the flag here to create a new Android activity stack
			// since we are not launching this activity from another activity.

			// For more details:
			// http://developer.android.com/reference/android/content/Intent.html#FLAG_ACTIVITY_NEW_TASK

			intent.AddFlags(ActivityFlags.NewTask);
			// Context is the application context here, because CurrentActivity is null.
			Context.StartActivity(intent);
		}

		/// <summary>
		/// Handles the ActivityStarted event of the lifecycleCallbacks control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="AudioNote.Controller.ActivityLifecycleEventArgs"/> instance containing the event data.</param>
		private void lifecycleCallbacks_ActivityStarted(object sender, AudioNote.Controller.ActivityLifecycleEventArgs e)
		{
			// Activities that do not derive from AbstractActivity give null, which marks the app
			// as in the background.
			CurrentActivity = e.Activity as Activities.AbstractActivity;
		}

		/// <summary>
		/// Handles the ActivityStopped event of the lifecycleCallbacks control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="AudioNote.Controller.ActivityLifecycleEventArgs"/> instance containing the event data.</param>
		private void lifecycleCallbacks_ActivityStopped(object sender, AudioNote.Controller.ActivityLifecycleEventArgs e)
		{
			// When switching from activity A to activity B, Android starts B before stopping A. So
			// A's stop must not clear B, hence the identity check.
			if (CurrentActivity == e.Activity)
			{
				CurrentActivity = null;
			}
		}
	}
}
