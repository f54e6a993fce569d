using System;
using System.IO;
using System.Threading.Tasks;

using AudioNote.Controller.FileManager;
using AudioNote.Forms;
using AudioNote.IO;
using AudioNote.Properties;
using AudioNote.Util;

namespace AudioNote.Controller
{
	/// <summary>
	/// The application controller: one per app, created by the platform at start-up (the platform
	/// subclass's constructor makes it the <see cref="SharedInstance"/>). It holds the recordings'
	/// file manager and the recording currently open, and starts and opens recordings.
	/// </summary>
	internal abstract class AppControllerBase
	{
		/// <summary>
		/// The priority of a notification shown with <see cref="NotifyUser"/>.
		/// </summary>
		public enum NotificationPriorities
		{
			Default,
			High,
			Max
		}

		ANRecordScreenController m_currentRecording;

		#region Properties

		/// <summary>
		/// Gets the app's controller.
		/// </summary>
		public static AppControllerBase SharedInstance { get; private set; }

		/// <summary>
		/// Gets the file format recordings are saved in.
		/// </summary>
		public static IFileFormat RecordDocumentFormat
		{
			get
			{
				return mRANFileFormat.Format;
			}
		}

		/// <summary>
		/// Gets the manager of the saved recordings.
		/// </summary>
		public DocumentFileManager DocFileMgr { get; private set; }

		/// <summary>
		/// Gets the recording open in the record screen, or null (once it is closed).
		/// </summary>
		public ANRecordScreenController CurrentRecording
		{
			get
			{
				return m_currentRecording;
			}
			protected set
			{
				// The Closed handler moves from the old recording to the new one, so only the
				// current recording can clear this property.
				if (m_currentRecording != null)
				{
					m_currentRecording.Closed -= CurrentRecording_Closed;
				}

				m_currentRecording = value;

				if (m_currentRecording != null)
				{
					m_currentRecording.Closed += CurrentRecording_Closed;
				}
			}
		}

		/// <summary>
		/// Gets whether the app has a screen in the foreground.
		/// </summary>
		public bool IsInForeground { get; protected set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Makes this the app's controller.
		/// </summary>
		protected AppControllerBase()
		{
			DocFileMgr = new DocumentFileManager();
			// Set in the base constructor, so SharedInstance is already this object while the
			// subclass constructor body runs. A second controller would replace the first.
			SharedInstance = this;
		}

		#endregion

		#region Platform members

		/// <summary>
		/// Starts a new recording and shows it.
		/// </summary>
		public abstract void StartNewRecording(Action<bool> completionHandler = null);

		/// <summary>
		/// Opens a recording from disk and shows it.
		/// </summary>
		public abstract void OpenRecording(string filePath, bool playbackMode, bool recoveryMode,
			bool animate, Action<OperationCompletedEventArgs> completionHandler);

		/// <summary>
		/// Shows an alert with an OK button.
		/// </summary>
		public abstract Task<MobilePlatformUtilsBase.AlertButtonIndexes> PromptUser(string title, string message);

		/// <summary>
		/// Tells the user something briefly (a toast), or with a notification when the app is in the
		/// background and <paramref name="allowBackground"/> is set.
		/// </summary>
		public abstract void NotifyUser(string title, string message, bool allowBackground,
			NotificationPriorities priority = NotificationPriorities.Default);

		protected abstract void PlatformNotifyAppLaunched();

		protected abstract void PlatformNotifyAppResumed();

		protected abstract void PlatformStartSlideShow(bool animate);

		protected abstract void PlatformEditFileMetadata(IWindow parentViewController, string filePath);

		#endregion

		#region Methods

		/// <summary>
		/// Called by the first screen when the app has started: reads the saved recordings and offers
		/// back a recording that was interrupted (its recovery file is still there).
		/// </summary>
		public void NotifyAppLaunched()
		{
			PlatformNotifyAppLaunched();

			// The first launch (no preferences saved yet) shows the intro slide show once.
			if (!File.Exists(Preferences.PrefsFileName))
			{
				// Saving creates the preferences file, so the slide show is shown only on the
				// launch that finds no file.
				Preferences.SharedInstance.Save();
				PlatformStartSlideShow(true);
			}

			var recoveryFilePath = TryGetRecoveryFilePath();
			// An interrupted recording is reopened only when no recording is open. It opens in
			// recovery mode, not playback mode.
			if (recoveryFilePath != null && CurrentRecording == null)
			{
				OpenRecording(recoveryFilePath, false, true, true, result =>
				{
					if (!result.Succeeded)
					{
						// The alert is not awaited, so the callback returns before the user
						// dismisses it.
						PromptUser(LocStrings.AlertTitleCannotOpenRecording, LocStrings.AlertMessageErrOpeningFile);
					}
				});
			}
		}

		/// <summary>
		/// Called when the app comes back to the foreground.
		/// </summary>
		public void NotifyAppResumed()
		{
			PlatformNotifyAppResumed();
		}

		/// <summary>
		/// Shows the screen that edits a saved recording's details.
		/// </summary>
		public void EditFileMetadata(IWindow parentViewController, string filePath)
		{
			PlatformEditFileMetadata(parentViewController, filePath);
		}

		/// <summary>
		/// Opens a recording unless a recording is in progress or the file is missing, telling the user
		/// why it can't be opened.
		/// </summary>
		public async void TryOpenRecording(string filePath, bool playbackMode, bool recoveryMode,
			bool animate, Action<OperationCompletedEventArgs> completionHandler)
		{
			// A recording in progress blocks opening. The handler gets a cancelled result before
			// the alert, so the caller isn't left waiting on the user.
			if (CurrentRecording != null && CurrentRecording.RecordingState == RecordingState.RECORDING)
			{
				completionHandler?.Invoke(OperationCompletedEventArgs.CreateWithCancelledState());
				await PromptUser(LocStrings.AlertTitleCancelRecording, LocStrings.AlertMessageCancelRecording);
				return;
			}

			if (!CheckFileExists(filePath, null))
			{
				// The handler is again told before the alert is shown.
				completionHandler?.Invoke(OperationCompletedEventArgs.CreateWithErrorState(new FileNotFoundException(null, filePath)));
				await PromptUser(LocStrings.AlertTitleCannotOpenRecording, LocStrings.AlertMessageRecNotFound);
				return;
			}

			OpenRecording(filePath, playbackMode, recoveryMode, animate, result =>
			{
				completionHandler?.Invoke(result);

				// Only a failed open prompts the user; other outcomes are passed on silently.
				if (result.FinalState == OperationFinalStates.Failed)
				{
					PromptUser(LocStrings.AlertTitleCannotOpenRecording, LocStrings.AlertMessageErrOpeningFile);
				}
			});
		}

		/// <summary>
		/// Gets the file a recording in progress is kept in, if it is still there (the recording was
		/// interrupted); otherwise null.
		/// </summary>
		public string TryGetRecoveryFilePath()
		{
			// The recovery file is the path a new recording is written to. Finding it at launch is
			// taken as an interrupted recording.
			var path = DocFileMgr.GetNewFilePath(RecordDocumentFormat.Extension);
			return File.Exists(path) ? path : null;
		}

		/// <summary>
		/// Checks that a recording's file exists; if not, takes it off the file list and, if a window
		/// is given, tells the user.
		/// </summary>
		public bool CheckFileExists(string filePath, IWindow window)
		{
			if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
			{
				return true;
			}

			// A missing file is passed to the file manager so it can update its list entry; a null
			// or empty path is skipped.
			if (!string.IsNullOrEmpty(filePath))
			{
				DocFileMgr.AddOrUpdateFile(filePath);
			}

			if (window != null)
			{
				MobilePlatformUtilsBase.SharedInstance.ShowAlert(window, LocStrings.AlertTitleCannotOpenRecording,
					LocStrings.AlertMessageRecNotFound, LocStrings.AlertBtnOK);
			}

			return false;
		}

		void CurrentRecording_Closed(object sender, EventArgs e)
		{
			// Ignores Closed from a recording that has already been replaced.
			if (sender == m_currentRecording)
			{
				CurrentRecording = null;
			}
		}

		#endregion
	}
}
