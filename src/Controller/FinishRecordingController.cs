using System;
using AudioNote.IO;
using AudioNote.Controller.FileManager;
using AudioNote.Properties;
using AudioNote.Forms;
using AudioNote.Util;

namespace AudioNote.Controller
{
	using OperationCompletedCallback = Action<OperationCompletedEventArgs>;

	/// <summary>
	/// Provides the view controller logic for recording termination views
	/// (<see cref="AudioNote.Forms.FinishRecordingScreen"/> or
	/// <see cref="AudioNote.Forms.IFinishRecordingView"/>).
	/// </summary>
	class FinishRecordingController
	{
		#region Variables

		ANRecordScreenController m_owner;
		IMetadataEditViewController m_viewController;
		bool m_saveDocument;
		OperationCompletedCallback m_completionHandler;

		// The title of the document before it was renamed to the user typed title.
		string m_originalFilePath;

		// The title of the document after renaming to the user typed title.
		string m_newFilePath;

		#endregion

		#region Methods

		/// <summary>
		/// Initialises a new instance of <see cref="FinishRecordingController"/>.
		/// </summary>
		/// <param name="owner">
		/// The <see cref="AudioNote.Controller.ANRecordScreenController"/> of which the record screen to be finished is a
		/// dependant.
		/// </param>
		/// <param name="finishRecScreen">
		/// The view to provide view controller functionality for. This can be anything that implements
		/// <see cref="IMetadataEditViewController"/>.
		/// </param>
		/// <param name="saveDocument">
		/// Whether the document needs to be saved before completing. Pass <c>false</c> if no modifications have been made.
		/// </param>
		/// <param name="completionHandler">
		/// Callback for when the operation either completes or fails due to an error. This may not happen immediately during the call
		/// if implementation specific action is required (e.g. Android activity that prompts for user input during the save operation) and it may
		/// complete on a background thread.
		/// </param>
		public FinishRecordingController(ANRecordScreenController owner,
										 IMetadataEditViewController finishRecScreen,
										 bool saveDocument,
										 OperationCompletedCallback completionHandler)
		{
			m_owner = owner;
			m_viewController = finishRecScreen;
			// The view is optional. Without one, no view events are subscribed and Close starts
			// the save directly.
			if (m_viewController != null)
			{
				m_viewController.Dismissed += viewController_Dismissed;
				m_viewController.ShouldSaveMetadata += viewController_ShouldSaveMetadata;
			}
			m_saveDocument = saveDocument;
			m_completionHandler = completionHandler;
			m_originalFilePath = null;
			m_newFilePath = null;

			// Pass the document's metadata through to the view
			if (finishRecScreen != null)
			{
				// The view edits a copy of the document's metadata. TitleEntered copies it back
				// only when saving, so a cancelled edit leaves the document untouched.
				finishRecScreen.Metadata.CopyFrom(owner.Document.Metadata);
			}
		}
		/// <summary>
		/// Permaturely dismisses the view with the optionally attached controller and completes the saving process.
		/// </summary>
		public void Close()
		{
			// With a view attached this does nothing; the save then starts from the view's
			// ShouldSaveMetadata event instead.
			if (m_viewController == null)
			{
				// For the Android we won't be showing a completion view, so bypass it.
				TitleEntered();
			}
		}

		/// <summary>
		/// Handles the exit button on the file title entry screen being clicked.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">Additional data associated with the event.</param>
		void viewController_ShouldSaveMetadata(object sender, ModalFormEventArgs e)
		{
			TitleEntered();
		}

		/// <summary>
		/// Handles <see cref="AudioNote.Forms.IModalForm.Dismissed"/> from
		/// <see cref="IFinishRecordingController.ViewController"/>.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">Event parameters.</param>
		void viewController_Dismissed(object sender, ModalFormEventArgs e)
		{
			// Unsubscribe on every dismissal so a view that is reused or dismissed again can't
			// call back into this finished controller.
			m_viewController.Dismissed -= viewController_Dismissed;
			m_viewController.ShouldSaveMetadata -= viewController_ShouldSaveMetadata;

			// A cancelled dismissal only reports cancellation to the completion handler; the
			// owner's OnClosed is not raised.
			if (e.Result == ModalResult.Cancel)
			{
				Cancelled();
				return;
			}

			m_owner.OnClosed(new EventArgs());
		}

		/// <summary>
		/// Handles the title for the recording being submitted. Configures the completion screen,
		/// renames the document if renaming is needed and handles error conditions that may 
		/// occur during the file saving process.
		/// </summary>
		void TitleEntered()
		{
			// Nothing was modified: skip saving and close straight away. m_newFilePath is still
			// null here, so no rename or index update happens.
			if (!m_saveDocument)
			{
				FileClosed();
				return;
			}

			// Exceptions while preparing or starting the save take the same failure path as an
			// error reported by the save itself.
			try
			{
				// Get the title of the recording
				var document = m_owner?.Document;
				if (m_viewController != null && document != null)
				{
					document.Metadata.CopyFrom(m_viewController.Metadata);
				}

				// Save the original title of the document for later - it's unlikely to be unique.
				m_originalFilePath = m_owner.DocFilePath;

				// Attempt to save
				IFileFormat saveFormat = null;
				string fileName = null;
				// New or never-opened documents get a generated file name and the record format.
				// Otherwise null name and format go to SaveAs, and the current path is kept as the
				// new path.
				if (m_owner.IsNew || m_owner.DocFile == null)
				{
					var fileMgr = AppControllerBase.SharedInstance.DocFileMgr;
					saveFormat = AppControllerBase.RecordDocumentFormat;
					var ext = saveFormat.Extension;
					fileName = fileMgr.GenerateFileName(document.Metadata, ext );
					m_newFilePath = fileName;
				}
				else
				{
					m_newFilePath = m_originalFilePath;
				}

				m_owner.SaveAs(fileName, saveFormat, true, Saved);
			}
			catch (Exception e)
			{
				Saved(OperationCompletedEventArgs.CreateWithErrorState(e));
			}
		}

		/// <summary>
		/// Notification of the save operation finishing.
		/// </summary>
		/// <param name="result">The result of the save operation.</param>
		void Saved(OperationCompletedEventArgs result)
		{
			if (result.FinalState == OperationFinalStates.Failed)
			{
				var error = result.Error;
				if (error != null)
				{
					Log.SharedInstance.LogException(Log.Severity.WARNING, error, "Saving document");
				}

				// Continuing after a failure is treated as success: the completion screen is
				// suppressed and the document is closed as if it had saved.
				ShowError(error, (bool shouldContinue) =>
				{
					if (!shouldContinue)
					{
						ErrorHandled(OperationCompletedEventArgs.CreateWithCancelledState());
					}
					else
					{
						// Revert to the old error behaviour if the user wants to continue
						if (m_viewController != null)
							m_viewController.ShowCompletionScreen = false;
						ErrorHandled(OperationCompletedEventArgs.CreateWithSuccessState(null));
					}
				});
			}
			else
				ErrorHandled(result);
		}

		void ErrorHandled(OperationCompletedEventArgs result)
		{
			// On failure or cancellation the document stays open. A view is told it was cancelled;
			// without a view the completion handler gets the result directly.
			if (!result.Succeeded)
			{
				if (m_viewController != null)
					m_viewController.FinishedCancelled();
				else
					CallCompletionHandler(result);
				return;
			}

			// The document file is released before the original file is deleted or renamed below.
			m_owner.DocFile?.Dispose();
			m_owner.DocFile = null;
			m_owner.DocFilePath = null;

			// Delete the default title file if it exists
			if (m_owner.IsNew && m_originalFilePath != null)
			{
				try
				{
					AppControllerBase.SharedInstance.DocFileMgr.DeleteFile(m_originalFilePath);
				}
				catch (Exception e)
				{
					Log.SharedInstance.LogException(Log.Severity.WARNING, e);
				}
			}

			FileClosed();

			if (m_viewController != null)
				m_viewController.FinishedClosed();
		}

		/// <summary>
		/// Handles the file being closed when finish recording completes successfully.
		/// </summary>
		void FileClosed()
		{
			// Rename the file if necessary
			if (m_newFilePath != null)
			{
				// Rename only when the title differs from the original one, using a name generated
				// from the current metadata with the same extension. Otherwise the file is just
				// added to or updated in the index.
				if (m_owner.OriginalTitle != null && m_owner.OriginalTitle != m_owner.Document.Metadata.Title)
				{
					// Rename to the user-provided title
					var fileMgr = AppControllerBase.SharedInstance.DocFileMgr;
					var ext = System.IO.Path.GetExtension(m_newFilePath);
					var newName = fileMgr.GenerateFileName(m_owner.Document.Metadata, ext);
					fileMgr.RenameFile(m_newFilePath, newName);
				}
				else
				{
					AppControllerBase.SharedInstance.DocFileMgr.AddOrUpdateFile(m_newFilePath);
				}
			}

			// Do not call completionHandler until the file finish recording operation has been finished.
			CallCompletionHandler(OperationCompletedEventArgs.CreateWithSuccessState(null));

			// With a view, the owner's OnClosed is raised later from viewController_Dismissed;
			// without one it must be raised here.
			if (m_viewController == null)
				m_owner.OnClosed(new EventArgs());
		}

		void Cancelled()
		{
			// Do not call completionHandler until the finish recording process has been finished.
			CallCompletionHandler(OperationCompletedEventArgs.CreateWithCancelledState());
		}

		void CallCompletionHandler(OperationCompletedEventArgs result)
		{
			if (m_completionHandler != null)
			{
				m_completionHandler(result);
			}
		}

		/// <summary>
		/// async void: callers can't await this, so the outcome arrives only through
		/// completionHandler. With no window to show the alert on, the save counts as declined.
		/// </summary>
		async void ShowError(Exception error, Action<bool> completionHandler)
		{
			var screen = m_owner.Window;
			if (screen != null)
			{
				var result = await MobilePlatformUtilsBase.SharedInstance.ShowAlert(screen,
					LocStrings.AlertTitleCannotSaveChanges,
					LocStrings.AlertMessageErrSavingChanges,
					LocStrings.AlertBtnCancel, LocStrings.AlertBtnDiscardChanges, null);
				// Only the positive button continues; any other result declines.
				if (result == MobilePlatformUtilsBase.AlertButtonIndexes.Positive)
				{
					completionHandler(true);
				}
				else
				{
					completionHandler(false);
				}
			}
			else
			{
				completionHandler(false);
			}
		}

		#endregion
	}
}
