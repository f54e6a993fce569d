using System;
using System.Collections.Generic;
using System.IO;

using AudioNote.Controller.FileManager;
using AudioNote.Forms;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Platform.Droid.Controller;
using AudioNote.Properties;
using AudioNote.Util;
using AudioNote.Util.Undo;
using AudioNote.View.Mobile;

namespace AudioNote.Controller
{
	/// <summary>
	/// The record screen's controller: one recording session. It owns the document and its undo
	/// history, the recorder and the player, the audio view, the notes and image panes and the remote
	/// controls, and performs the screen's actions: record, stop (and finish: save the recording),
	/// play, skip, section breaks, chunk colours, images and slides, and close.
	/// </summary>
	/// <remarks>
	/// A new recording is kept in a recovery file (the file manager's new-recording file) until it is
	/// finished, so an interrupted recording can be opened again (<see cref="AppControllerBase.TryGetRecoveryFilePath"/>).
	/// </remarks>
	internal class ANRecordScreenController
	{
		#region Constants

		/// <summary>
		/// The format the microphone's audio is recorded in.
		/// </summary>
		const AudioFormat RecordAudioFormat = AudioFormat.OPUS;

		#endregion

		#region Data members

		Document m_document;
		UndoHistory m_undoHistory;
		AudioRecorder m_audioRecorder;
		RecordController m_recordController;
		DocumentPlayer m_docPlayer;
		AudioView m_audioView;
		ANTextPaneController m_textPaneController;
		ANImagePaneController m_imagePaneController;
		ContentLinkController m_contentLinkController;
		RemoteEventsManager m_remoteEventsMan;
		FinishRecordingController m_finishController;
		PDFDocumentCache m_pdfCache;

		IWindow m_window;
		IRecordScreen m_recordingScreen;
		/// <summary>
		/// The record screen that showed the finish view. OnClosed closes it if the record screen
		/// has been detached by then.
		/// </summary>
		IRecordScreen m_finishingScreen;
		ColourKeyEntry m_glanceModeChunkColour;
		/// <summary>
		/// Set by undo steps, text, metadata and colour key changes; cleared when a recording is
		/// created, opened or saved. Closing a saved recording passes it on to
		/// FinishRecordingController.
		/// </summary>
		bool m_modified;

		#endregion

		#region Events

		/// <summary>
		/// Raised when <see cref="GlanceModeChunkColour"/> changes.
		/// </summary>
		public event EventHandler GlanceModeChunkColourChanged;

		/// <summary>
		/// Raised when the session has been closed (finished, saved or discarded).
		/// </summary>
		public event EventHandler Closed;

		#endregion

		#region Properties

		public Document Document => m_document;
		public UndoHistory UndoHistory => m_undoHistory;
		public AudioRecorder AudioRecorder => m_audioRecorder;
		public RecordController RecordController => m_recordController;
		public DocumentPlayer DocPlayer => m_docPlayer;
		public AudioView AudioView => m_audioView;
		public ANTextPaneController TextPaneController => m_textPaneController;
		public ANImagePaneController ImagePaneController => m_imagePaneController;
		public ContentLinkController ContentLinkController => m_contentLinkController;
		public RemoteEventsManagerBase RemoteEventsMan => m_remoteEventsMan;

		/// <summary>
		/// Gets whether audio is being recorded.
		/// </summary>
		public RecordingState RecordingState => ((AudioRecordController)m_recordController).State;

		/// <summary>
		/// Gets whether the session plays a saved recording (no recording).
		/// </summary>
		public bool IsInPlaybackMode { get; private set; }

		/// <summary>
		/// Gets or sets the file the document is kept in (for a new recording, its recovery file).
		/// </summary>
		public string DocFilePath { get; set; }

		/// <summary>
		/// Gets or sets the open document file.
		/// </summary>
		public DocumentFileBase DocFile { get; set; }

		/// <summary>
		/// Gets whether the recording has not been saved under its own name yet.
		/// </summary>
		public bool IsNew { get; private set; }

		/// <summary>
		/// Gets the title of a saved recording when it was opened (null for a new recording).
		/// </summary>
		public string OriginalTitle { get; private set; }

		/// <summary>
		/// Gets the title to show for the recording.
		/// </summary>
		public string DocumentTitle => m_document.Metadata.HasTitle ? m_document.Metadata.Title : LocStrings.NavTitleUntitledRecording;

		/// <summary>
		/// Gets or sets whether the pin-text help toast has been shown in this session.
		/// </summary>
		public bool PinTextHelpToastShown { get; set; }

		/// <summary>
		/// Gets the pages of the PDF chosen for this session, or null.
		/// </summary>
		public IList<ImageSetBase> SelectedSlideDeck { get; private set; }

		/// <summary>
		/// Gets the index of the slide last picked from <see cref="SelectedSlideDeck"/>, or -1.
		/// </summary>
		public int LastSelectedSlideIndex { get; private set; }

		/// <summary>
		/// Gets or sets the colour glance mode highlights chunks with.
		/// </summary>
		public ColourKeyEntry GlanceModeChunkColour
		{
			get
			{
				return m_glanceModeChunkColour;
			}
			set
			{
				// Assigning the same entry raises nothing.
				if (m_glanceModeChunkColour != value)
				{
					m_glanceModeChunkColour = value;
					GlanceModeChunkColourChanged?.Invoke(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Gets or sets the screen showing the session.
		/// </summary>
		public IWindow Window
		{
			get
			{
				return m_window;
			}
			set
			{
				m_window = value;
			}
		}

		/// <summary>
		/// Gets or sets the record screen showing the session; it gets the audio view, and the notes' image thumbnail as the setting says.
		/// </summary>
		public IRecordScreen RecordingScreen
		{
			get
			{
				return m_recordingScreen;
			}
			set
			{
				// Re-assigning the same screen does nothing, so it isn't re-bound.
				if (m_recordingScreen == value)
				{
					return;
				}

				// The audio view is unhooked from the old screen's window before it is given to
				// the new one, so it is never in two windows.
				if (m_recordingScreen != null && m_recordingScreen.AudioViewWindow != null)
				{
					m_audioView.Window = null;
					m_recordingScreen.AudioViewWindow.AudioView = null;
				}

				m_recordingScreen = value;

				if (m_recordingScreen != null)
				{
					if (m_recordingScreen.AudioViewWindow != null)
					{
						// The link goes both ways: the window holds the view and the view knows
						// its window.
						m_recordingScreen.AudioViewWindow.AudioView = m_audioView;
						m_audioView.Window = m_recordingScreen.AudioViewWindow;
					}
					m_recordingScreen.UpdateNavigationTitle(DocumentTitle);
					m_recordingScreen.UpdateToolbarContents();
					m_recordingScreen.TextPaneImageThumbnailVisible = Preferences.SharedInstance.ZenrezaRec.ShowTextPaneImageThumbnail;
				}
			}
		}

		#endregion

		#region Actions

		public AbstractAction RecordBtn { get; private set; }
		public AbstractAction StopBtn { get; private set; }
		public AbstractAction PlayBtn { get; private set; }
		public AbstractAction PauseBtn { get; private set; }
		public AbstractAction InsertSectionBreakBtn { get; private set; }
		public AbstractAction SkipBackwardsBtn { get; private set; }
		public AbstractAction SkipForwardsBtn { get; private set; }
		public AbstractAction AddImageBtn { get; private set; }
		public AbstractAction TagsBtn { get; private set; }
		public AbstractAction AnnotationSettingsBtn { get; private set; }
		public AbstractAction GlanceModeBtn { get; private set; }
		public AbstractAction ReplaceSlideDeckButton { get; private set; }
		public AbstractAction CloseBtn { get; private set; }

		/// <summary>
		/// Colours the chunk being recorded with the glance mode chunk colour.
		/// </summary>
		public AbstractAction HighlightChunkAction { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initialises a session with an empty document; <see cref="CreateNew"/> starts a recording in it
		/// and <see cref="OpenExisting"/> reads a saved recording into it.
		/// </summary>
		public ANRecordScreenController()
		{
			// The document comes first: the undo history, record controller, player and audio view
			// are all built on it.
			m_document = new Document();
			m_undoHistory = new UndoHistory(m_document);
			m_audioRecorder = new AudioRecorder();
			m_recordController = new RecordController(m_audioRecorder, m_document, m_undoHistory);
			m_docPlayer = new DocumentPlayer(m_document);
			m_audioView = new AudioView();
			m_audioView.Document = m_document;
			m_textPaneController = new ANTextPaneController(this);
			m_imagePaneController = new ANImagePaneController();
			m_contentLinkController = new ContentLinkController(m_recordController, m_document);
			m_remoteEventsMan = new RemoteEventsManager(this);
			m_pdfCache = new PDFDocumentCache();
			m_glanceModeChunkColour = Preferences.SharedInstance.ZenrezaRec.GlanceModeChunkColour;
			LastSelectedSlideIndex = -1;

			RecordBtn = CreateAction(RecordBtn_ActionPerformed);
			StopBtn = CreateAction(StopBtn_ActionPerformed);
			PlayBtn = CreateAction(PlayBtn_ActionPerformed);
			PauseBtn = CreateAction(PauseBtn_ActionPerformed);
			InsertSectionBreakBtn = CreateAction(InsertSectionBreakBtn_ActionPerformed);
			SkipBackwardsBtn = CreateAction(SkipBackwardsBtn_ActionPerformed);
			SkipForwardsBtn = CreateAction(SkipForwardsBtn_ActionPerformed);
			AddImageBtn = CreateAction((s, e) => m_recordingScreen?.AddImageDecide());
			TagsBtn = CreateAction((s, e) => m_recordingScreen?.ShowMetadataEditor());
			AnnotationSettingsBtn = CreateAction((s, e) => m_recordingScreen?.ShowAnnotationSettings());
			GlanceModeBtn = CreateAction((s, e) => m_recordingScreen?.ShowGlanceMode());
			ReplaceSlideDeckButton = CreateAction((s, e) => m_recordingScreen?.ShowSlideDeckPicker());
			CloseBtn = CreateAction(CloseBtn_ActionPerformed);
			HighlightChunkAction = CreateAction(HighlightChunkAction_ActionPerformed);

			m_undoHistory.StateChanged += (s, e) => m_modified = true;
			m_document.TextChanged += (s, e) => m_modified = true;
			m_document.MetadataUpdated += Document_MetadataUpdated;
			// Replacing a colour key with an equal one doesn't mark the session modified.
			m_document.ColourKeyReplaced += (s, e) => m_modified |= !Equals(e.OldValue, e.NewValue);
			m_recordController.StateChanged += RecordController_StateChanged;
			m_recordController.VirtualChunkUpdated += RecordController_VirtualChunkUpdated;
			m_recordController.CurrentSectionChanged += RecordController_CurrentSectionChanged;
			// Each finished chunk refreshes the actions and rewrites the recovery file, so the
			// recovery file holds every chunk that has been finished.
			m_recordController.ChunkAdded += (s, e) => UpdateActions();
			m_recordController.ChunkAdded += (s, e) => SaveRecoveryFile();
			m_docPlayer.StateChanged += DocPlayer_StateChanged;
			m_docPlayer.PositionUpdated += DocPlayer_PositionUpdated;
			// The recorder, player and restart handlers are registered with the shared audio
			// session manager; CleanUp undoes each of these.
			AudioSessionManagerBase.SharedInstance.RegisterRecorder(m_audioRecorder);
			AudioSessionManagerBase.SharedInstance.RegisterPlayer(m_docPlayer.AudioPlayer);
			AudioSessionManagerBase.SharedInstance.ShouldRestartRecording += AudioSession_ShouldRestartRecording;
			AudioSessionManagerBase.SharedInstance.ShouldRestartPlayback += AudioSession_ShouldRestartPlayback;
			m_audioView.CursorMoved += AudioView_CursorMoved;
			m_audioView.CursorSectionChanged += AudioView_CursorSectionChanged;
			m_textPaneController.ChunkColourChosen += TextPaneController_ChunkColourChosen;
			m_textPaneController.SectionColourChosen += TextPaneController_SectionColourChosen;
			m_textPaneController.ThumbnailClicked += (s, e) => SelectPane(RecordingScreenPane.ImagesPane);
			m_textPaneController.ThumbnailSlidePlaceholderClicked += (s, e) => ShowSlides();
			m_imagePaneController.PlaceholderCameraTapped += (s, e) => m_recordingScreen?.AddImageFromCamera();
			m_imagePaneController.PlaceholderGalleryTapped += (s, e) => m_recordingScreen?.AddImageFromLibrary();
			m_imagePaneController.PlaceholderSlideTapped += (s, e) => ShowSlides();
			m_imagePaneController.PlaceholderScribbleTapped += (s, e) => m_recordingScreen?.StartScribbleEditor();
			m_imagePaneController.MenuButtonScribbleTapped += (s, e) => m_recordingScreen?.StartScribbleEditor();
			m_imagePaneController.ScribbleViewTapped += (s, e) => m_recordingScreen?.StartScribbleEditor();
			m_imagePaneController.MenuButtonDeleteContentTapped += ImagePaneController_MenuButtonDeleteContentTapped;
			m_imagePaneController.ImagePlaceholderEnabled = true;

			// the audio view shows at least one section: a new recording starts in an empty one
			m_document.Sections.Add(new Section());
			// The record controller records into this first section.
			m_recordController.CurrentSection = m_document.Sections[0];

			// The actions get their Enabled state before any screen shows them.
			UpdateActions();
		}

		#endregion

		#region Session

		/// <summary>
		/// Starts a new recording, kept in the recovery file until it is finished.
		/// </summary>
		public void CreateNew()
		{
			IsNew = true;
			IsInPlaybackMode = false;
			OriginalTitle = null;
			// Only the path is chosen here. The recovery file itself is created by the first
			// SaveRecoveryFile.
			DocFilePath = AppControllerBase.SharedInstance.DocFileMgr.GetNewFilePath(AppControllerBase.RecordDocumentFormat.Extension);
			m_document.Metadata.DateTime = DateTime.Now;
			// The flags are cleared after the date is set, so the session starts unmodified
			// whatever that assignment raises.
			m_undoHistory.MarkUnmodified();
			m_modified = false;

			// StartRecording returns at its first await (the permission request), so recording may
			// start after CreateNew has returned.
			StartRecording();
		}

		/// <summary>
		/// Reads a recording from its file: a saved recording to play (<paramref name="playbackMode"/>),
		/// or a new recording's recovery file to go on with (<paramref name="recoveryMode"/>).
		/// </summary>
		public void OpenExisting(string filePath, bool playbackMode, bool recoveryMode, Action<OperationCompletedEventArgs> completionHandler)
		{
			OperationCompletedEventArgs result;

			try
			{
				// Any failure here, including a file that isn't a RANDocumentFile, is logged and
				// passed to the completion handler.
				DocFile = DocumentIO.OpenDocumentFile(filePath);
				((RANDocumentFile)DocFile).RecoveryMode = recoveryMode;
				IProgressiveOperation readOp = DocFile.BeginReadDocument();
				// A null operation means there is nothing to run before EndReadDocument.
				if (readOp != null)
				{
					readOp.StartSync();
				}
				DocFile.EndReadDocument(m_document);

				DocFilePath = filePath;
				// A recovered recording is still new: it keeps being written to its recovery file
				// and is finished when closed.
				IsNew = recoveryMode;
				IsInPlaybackMode = playbackMode;
				OriginalTitle = recoveryMode ? null : m_document.Metadata.Title;
				m_undoHistory.MarkUnmodified();
				m_modified = false;

				if (m_document.HasSections)
				{
					// The panes show the first section.
					SetActiveSection(m_document.Sections[0]);
				}
				// a recovered recording goes on in its last section, a saved one opens at its first
				m_recordController.CurrentSection = m_document.HasSections ? m_document.Sections[recoveryMode ? m_document.Sections.Count - 1 : 0] : null;
				m_recordingScreen?.UpdateNavigationTitle(DocumentTitle);
				UpdateActions();

				result = OperationCompletedEventArgs.CreateWithSuccessState(null);
			}
			catch (Exception ex)
			{
				Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Opening document");
				result = OperationCompletedEventArgs.CreateWithErrorState(ex);
			}

			// The handler is always called exactly once, synchronously, on success or on failure.
			completionHandler?.Invoke(result);
		}

		/// <summary>
		/// Writes the document: into its own file (<paramref name="filePath"/> null) or into a new file
		/// of the given format, which then becomes its file.
		/// </summary>
		public void SaveAs(string filePath, IFileFormat format, bool allowClone, Action<OperationCompletedEventArgs> completionHandler)
		{
			OperationCompletedEventArgs result;

			try
			{
				// With no path the document is written into its own file, which is opened from
				// DocFilePath if it isn't open yet.
				if (filePath == null)
				{
					if (DocFile == null)
					{
						DocFile = DocumentIO.OpenDocumentFile(DocFilePath);
					}
					WriteDocument(DocFile, allowClone);
				}
				else
				{
					format = format ?? AppControllerBase.RecordDocumentFormat;
					// FileMode.Create empties any existing file at the path; FileShare.Read lets
					// other readers open it meanwhile.
					var stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
					DocumentFileBase newFile;
					try
					{
						newFile = format.OpenDocumentFile(filePath, stream);
					}
					catch
					{
						// Until the document file exists the stream is disposed here; after that
						// only the document file is disposed, so it is taken to hold the stream.
						stream.Dispose();
						throw;
					}
					try
					{
						WriteDocument(newFile, allowClone);
					}
					catch
					{
						// a failed save leaves no file
						newFile.Dispose();
						File.Delete(filePath);
						throw;
					}

					// The old file is closed only after the new one has been written, so a failed
					// save leaves the session on its old file.
					CloseDocFile();
					DocFile = newFile;
					DocFilePath = filePath;
				}

				m_undoHistory.MarkUnmodified();
				m_modified = false;
				result = OperationCompletedEventArgs.CreateWithSuccessState(null);
			}
			catch (Exception ex)
			{
				// Unlike opening, a failed save isn't logged here; the handler gets the exception.
				result = OperationCompletedEventArgs.CreateWithErrorState(ex);
			}

			completionHandler?.Invoke(result);
		}

		/// <summary>
		/// Called when the session has been finished: releases it and closes the record screen.
		/// </summary>
		public void OnClosed(EventArgs e)
		{
			m_finishController = null;
			// the finish screen covers the record screen, which lets go of the session meanwhile: close it too
			var screen = m_recordingScreen ?? m_finishingScreen;
			m_finishingScreen = null;

			// The screen is captured first because CleanUp sets RecordingScreen to null.
			CleanUp();
			screen?.CleanUp();

			Closed?.Invoke(this, e);
		}

		/// <summary>
		/// Stops recording and playback and releases the session's files, recorder, player and views.
		/// </summary>
		public void CleanUp()
		{
			// Recording and playback stop before anything is unregistered or disposed.
			m_recordController.Stop();
			m_docPlayer.Stop();
			m_remoteEventsMan.RemoteControlEnabled = false;
			m_remoteEventsMan.Dispose();
			AudioSessionManagerBase.SharedInstance.ShouldRestartRecording -= AudioSession_ShouldRestartRecording;
			AudioSessionManagerBase.SharedInstance.ShouldRestartPlayback -= AudioSession_ShouldRestartPlayback;
			AudioSessionManagerBase.SharedInstance.UnregisterRecorder(m_audioRecorder);
			AudioSessionManagerBase.SharedInstance.UnregisterPlayer(m_docPlayer.AudioPlayer);

			m_textPaneController.TextPaneView = null;
			m_imagePaneController.ImagePaneView = null;
			// Setting RecordingScreen to null also takes the audio view out of its window.
			RecordingScreen = null;
			Window = null;

			m_recordController.Dispose();
			m_docPlayer.Dispose();
			m_audioRecorder.Dispose();

			// The document file is closed before the audio stores are disposed.
			CloseDocFile();

			// the audio's working copies: a saved recording holds its own, a discarded one needs none
			foreach (AudioStore store in m_document.GetAudioStores())
			{
				(store as EmbeddedAudioStore)?.Dispose();
			}
		}

		/// <summary>
		/// Starts playback from the cursor, or resumes it.
		/// </summary>
		public void StartPlaying()
		{
			// Nothing plays while recording or when there is no audio.
			if (RecordingState == RecordingState.RECORDING || !m_document.HasChunks)
			{
				return;
			}

			// Remote controls are switched on by playback and switched off only in CleanUp.
			m_remoteEventsMan.RemoteControlEnabled = true;

			// Calling this while already playing does nothing.
			if (m_docPlayer.State == PlaybackState.PAUSED)
			{
				m_docPlayer.Resume();
			}
			else if (m_docPlayer.State == PlaybackState.STOPPED)
			{
				// A cursor at or past the end restarts from zero: with 60 s of audio, a cursor at
				// 60 s plays from 0 s.
				if (m_audioView.CursorAbsoluteTime < m_document.Length)
				{
					m_docPlayer.Seek(m_audioView.CursorAbsoluteTime);
				}
				else
				{
					m_docPlayer.Seek(TimeUnit.Zero);
				}
				m_docPlayer.Play();
			}
		}

		/// <summary>
		/// Stops playback.
		/// </summary>
		public void Stop()
		{
			m_docPlayer.Stop();
		}

		#endregion

		#region Images and slides

		/// <summary>
		/// Puts an image into the section shown in the image pane (or the current section).
		/// </summary>
		public void HandleImageSelected(ImageSetBase imageSet)
		{
			// The image pane's section takes precedence. With no section at all, the image is
			// dropped.
			var section = m_imagePaneController.ActiveImageSection ?? CurrentSection;
			if (section == null)
			{
				return;
			}

			section.ImageSet = imageSet;
			SelectPane(RecordingScreenPane.ImagesPane);
		}

		/// <summary>
		/// Reads a PDF's pages as this session's slides, then lets the user pick one.
		/// </summary>
		public void SetPdfForSession(Stream pdfStream)
		{
			try
			{
				var importer = new PDFImporter(pdfStream, m_pdfCache);
				object result;
				// A false result leaves the previous deck in place and shows no picker.
				if (!importer.StartSync(out result))
				{
					return;
				}

				var importResult = (PDFImporter.PDFImportResult)result;
				SelectedSlideDeck = importResult.Slides;
				// A new deck has no slide picked yet.
				LastSelectedSlideIndex = -1;
				m_textPaneController.ThumbnailSlidePlaceholderEnabled = true;
			}
			catch (Exception ex)
			{
				Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Importing PDF");
				AppControllerBase.SharedInstance.PromptUser(LocStrings.AlertTitleCannotOpenPage, Properties.Resources.ErrPDFGenericError);
				return;
			}

			// The picker is shown only after a successful import; a failure returns after the
			// alert.
			m_recordingScreen?.ShowSlidePicker();
		}

		/// <summary>
		/// Puts a slide of <see cref="SelectedSlideDeck"/> into the section shown in the image pane.
		/// </summary>
		public void HandleSlideSelected(int slideIndex)
		{
			// Throws when there is no deck or the index is outside it.
			if (SelectedSlideDeck == null || slideIndex < 0 || slideIndex >= SelectedSlideDeck.Count)
			{
				throw new ArgumentOutOfRangeException(nameof(slideIndex));
			}

			LastSelectedSlideIndex = slideIndex;
			HandleImageSelected(SelectedSlideDeck[slideIndex]);
		}

		#endregion

		#region Action handlers

		AbstractAction CreateAction(EventHandler<UserActionEventArgs> handler)
		{
			var action = new AbstractAction();
			action.ActionPerformed += handler;
			return action;
		}

		void RecordBtn_ActionPerformed(object sender, UserActionEventArgs e)
		{
			StartRecording();
		}

		void StopBtn_ActionPerformed(object sender, UserActionEventArgs e)
		{
			StopRecording();
		}

		void PlayBtn_ActionPerformed(object sender, UserActionEventArgs e)
		{
			StartPlaying();
		}

		void PauseBtn_ActionPerformed(object sender, UserActionEventArgs e)
		{
			m_docPlayer.Pause();
		}

		void InsertSectionBreakBtn_ActionPerformed(object sender, UserActionEventArgs e)
		{
			if (RecordingState == RecordingState.RECORDING)
			{
				// The chunk in progress is finished first, so it stays in the old section;
				// recording then goes on into the new one.
				m_audioRecorder.FinishChunk(true);

				var section = new Section();
				// Adding the section is one undo step.
				m_document.BeginUndoStep();
				m_document.Sections.Add(section);
				m_document.EndUndoStep(Properties.Resources.UndoDescInsertSectionBreak);
				m_recordController.CurrentSection = section;

				SaveRecoveryFile();
			}
			else if (m_document.HasChunks)
			{
				// When not recording, the section is split at the chunk under the cursor.
				var index = m_document.GetChunkAtTime(m_audioView.CursorAbsoluteTime);
				m_document.SplitSectionAtChunk(index);
			}
		}

		void SkipBackwardsBtn_ActionPerformed(object sender, UserActionEventArgs e)
		{
			if (m_document.HasChunks)
			{
				m_remoteEventsMan.SkipToPreviousChunk();
			}
		}

		void SkipForwardsBtn_ActionPerformed(object sender, UserActionEventArgs e)
		{
			if (m_document.HasChunks)
			{
				m_remoteEventsMan.SkipToNextChunk();
			}
		}

		void HighlightChunkAction_ActionPerformed(object sender, UserActionEventArgs e)
		{
			// With no glance mode colour, the action does nothing.
			if (RecordingState == RecordingState.RECORDING && m_glanceModeChunkColour != null)
			{
				m_recordController.SetCurrentColour(new OptionalColour(m_glanceModeChunkColour.Colour));
			}
		}

		async void CloseBtn_ActionPerformed(object sender, UserActionEventArgs e)
		{
			// While recording, the session stays open whatever the answer; a positive answer stops
			// and finishes the recording.
			if (RecordingState == RecordingState.RECORDING)
			{
				var answer = await MobilePlatformUtilsBase.SharedInstance.ShowAlert(m_window, LocStrings.AlertTitleCancelRecording,
					LocStrings.AlertMessageCancelRecording, LocStrings.AlertBtnCancel, LocStrings.AlertBtnStopRecording);
				if (answer == MobilePlatformUtilsBase.AlertButtonIndexes.Positive)
				{
					StopRecording();
				}
				return;
			}

			// A new recording with audio goes to the finish screen instead of closing.
			if (IsNew && m_document.HasChunks)
			{
				FinishRecording();
				return;
			}

			// A new recording without audio is discarded along with its recovery file.
			if (IsNew)
			{
				// nothing was recorded: drop the recovery file
				CloseDocFile();
				if (DocFilePath != null && File.Exists(DocFilePath))
				{
					File.Delete(DocFilePath);
				}
				OnClosed(new EventArgs());
				return;
			}

			// For a saved recording, FinishRecordingController is given m_modified and decides how
			// to close.
			m_docPlayer.Stop();
			m_finishController = new FinishRecordingController(this, null, m_modified, null);
			m_finishController.Close();
		}

		#endregion

		#region Recording

		async void StartRecording()
		{
			if (IsInPlaybackMode || RecordingState == RecordingState.RECORDING)
			{
				return;
			}

			// Without a record screen, no permission is asked for.
			if (m_recordingScreen != null && !await m_recordingScreen.RequestRecordingPermission())
			{
				return;
			}

			try
			{
				// Playback is stopped before recording starts.
				m_docPlayer.Stop();

				var prefs = Preferences.SharedInstance;
				var settings = prefs.RecordSettings;
				var name = "Recording" + AudioStore.ExtensionFromFormat(RecordAudioFormat);
				// The audio goes into a fresh temporary store in RecordAudioFormat.
				var audioStore = EmbeddedAudioStore.CreateEmptyTempFile(name, RecordAudioFormat);

				m_recordController.ContinuousColouringMode = prefs.EnableContinuousColouring ? ContinuousColouringModes.MobileApp : ContinuousColouringModes.None;
				m_recordController.EnableAGC = prefs.EnableAGC;
				m_recordController.Start(audioStore, settings.SampleRate, settings.Channels, settings.Bitrate);
			}
			catch (Exception ex)
			{
				// On failure the error is logged and shown, and the state stays not recording.
				Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Starting recording");
				await AppControllerBase.SharedInstance.PromptUser(LocStrings.AlertTitleCannotStartRecording, LocStrings.AlertMessageErrStartingRecording);
			}
		}

		void StopRecording()
		{
			if (RecordingState != RecordingState.RECORDING)
			{
				return;
			}

			m_recordController.Stop();
			FinishRecording();
		}

		/// <summary>
		/// Asks for the recording's details and saves it (<see cref="FinishRecordingController"/>); without a
		/// record screen it is saved with the details it has.
		/// </summary>
		void FinishRecording()
		{
			// The recovery file is written before the finish view opens, so it holds everything up
			// to the stop.
			SaveRecoveryFile();
			// Stopping stays set until FinishRecording_Completed runs.
			m_recordController.Stopping = true;

			if (m_recordingScreen != null)
			{
				m_finishingScreen = m_recordingScreen;
				m_recordingScreen.CreateShowFinishRecordingViewController(viewController =>
				{
					m_finishController = new FinishRecordingController(this, viewController, true, FinishRecording_Completed);
				});
			}
			else
			{
				// Without a screen, there are no details to ask for: it closes straight away,
				// counted as modified.
				m_finishController = new FinishRecordingController(this, null, true, FinishRecording_Completed);
				m_finishController.Close();
			}
		}

		void FinishRecording_Completed(OperationCompletedEventArgs result)
		{
			m_recordController.Stopping = false;

			// After a failure IsNew stays set, so recovery saving continues and closing finishes
			// the recording again.
			if (result.Succeeded)
			{
				IsNew = false;
			}
		}

		/// <summary>
		/// Writes a new recording as it stands into its recovery file.
		/// </summary>
		void SaveRecoveryFile()
		{
			// Only new recordings have a recovery file.
			if (!IsNew || DocFilePath == null)
			{
				return;
			}

			// Errors are logged, not thrown, because this runs from recording events.
			try
			{
				if (DocFile == null)
				{
					// The folder is created on the first write.
					Directory.CreateDirectory(Path.GetDirectoryName(DocFilePath));
					DocFile = DocumentIO.OpenDocumentFile(DocFilePath);
					// the recording's audio stays in its temp files: the recovery file only refers to them
					((RANDocumentFile)DocFile).RecoveryMode = true;
				}
				WriteDocument(DocFile, true);
			}
			catch (Exception ex)
			{
				Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Saving recovery file");
			}
		}

		#endregion

		#region Event handlers

		void RecordController_StateChanged(object sender, EventArgs e)
		{
			// When recording starts, the cursor follows the recording, the panes show the section
			// being recorded and the recovery file is written.
			if (RecordingState == RecordingState.RECORDING)
			{
				m_audioView.CursorFollowsRecording = true;
				SetActiveSection(m_recordController.CurrentSection);
				SaveRecoveryFile();
			}

			m_textPaneController.TimeDisplayShowsRecordingPos = RecordingState == RecordingState.RECORDING;
			UpdateActions();
			m_recordingScreen?.UpdateToolbarContents();
		}

		void RecordController_VirtualChunkUpdated(object sender, EventArgs e)
		{
			if (RecordingState != RecordingState.RECORDING)
			{
				// When not recording, an all-zero virtual chunk clears it from the view.
				m_audioView.SetVirtualChunk(m_recordController.CurrentSectionIndex, TimeUnit.Zero, TimeUnit.Zero, TimeUnit.Zero);
				return;
			}

			m_audioView.SetVirtualChunk(m_recordController.CurrentSectionIndex, m_audioRecorder.CurChunkLeadingSilence,
				m_audioRecorder.CurChunkLength, m_audioRecorder.CurChunkTrailingSilence);
			m_audioView.SetVirtualChunkColour(m_recordController.VirtualChunkColour, true);

			if (m_audioView.CursorFollowsRecording)
			{
				m_audioView.MoveCursorToRecordingPosition();
			}

			// The total includes the chunk in progress with its silences; for example, 90 s plus 1
			// + 4 + 0.5 s gives 95.5 s.
			var length = m_document.Length + m_audioRecorder.CurChunkLeadingSilence + m_audioRecorder.CurChunkLength + m_audioRecorder.CurChunkTrailingSilence;
			m_textPaneController.TimeDisplaySeconds = (int)length.Seconds;
		}

		void RecordController_CurrentSectionChanged(object sender, EventArgs e)
		{
			SetActiveSection(m_recordController.CurrentSection);
		}

		void DocPlayer_StateChanged(object sender, EventArgs e)
		{
			UpdateActions();
			m_recordingScreen?.UpdateToolbarContents();
		}

		void DocPlayer_PositionUpdated(object sender, EventArgs e)
		{
			// This and AudioView_CursorMoved both act only when player and cursor differ, so the
			// two can't keep setting each other.
			if (m_audioView.CursorAbsoluteTime != m_docPlayer.Position)
			{
				m_audioView.MoveCursor(m_docPlayer.Position);
			}
			m_textPaneController.TimeDisplaySeconds = (int)m_docPlayer.Position.Seconds;
		}

		/// <summary>
		/// Audio focus is back after an interruption that stopped this session's recording: records on.
		/// </summary>
		void AudioSession_ShouldRestartRecording(object sender, EventArgs e)
		{
			// The session manager is shared, so only an interruption of this session's own
			// recorder restarts it.
			if (AudioSessionManagerBase.SharedInstance.InterruptedRecorder == m_audioRecorder)
			{
				StartRecording();
			}
		}

		/// <summary>
		/// Audio focus is back after an interruption that stopped this session's playback: plays on from where it stopped.
		/// </summary>
		void AudioSession_ShouldRestartPlayback(object sender, EventArgs e)
		{
			if (AudioSessionManagerBase.SharedInstance.InterruptedPlayer == m_docPlayer.AudioPlayer)
			{
				StartPlaying();
			}
		}

		void AudioView_CursorMoved(object sender, EventArgs e)
		{
			// While recording the cursor follows the recording and the player isn't moved.
			if (RecordingState != RecordingState.RECORDING && m_docPlayer.Position != m_audioView.CursorAbsoluteTime)
			{
				m_docPlayer.Seek(m_audioView.CursorAbsoluteTime);
			}
		}

		void AudioView_CursorSectionChanged(object sender, EventArgs e)
		{
			// While recording, the active section follows the record controller instead of the
			// cursor.
			if (RecordingState != RecordingState.RECORDING)
			{
				var index = m_audioView.CursorSection;
				// Out-of-range indexes are ignored.
				if (index >= 0 && index < m_document.Sections.Count)
				{
					SetActiveSection(m_document.Sections[index]);
				}
			}
		}

		void Document_MetadataUpdated(object sender, PropertyChangedEventArgs e)
		{
			m_modified = true;
			m_recordingScreen?.UpdateNavigationTitle(DocumentTitle);
		}

		void TextPaneController_ChunkColourChosen(object sender, ColourEventArgs e)
		{
			// While recording, the colour goes to the chunk being recorded; otherwise it goes to
			// the chunk under the cursor, if there is one.
			if (RecordingState == RecordingState.RECORDING)
			{
				m_recordController.SetCurrentColour(e.Colour);
			}
			else if (m_document.HasChunks)
			{
				var index = m_document.GetAbsChunkIndexAtTime(m_audioView.CursorAbsoluteTime);
				if (index >= 0)
				{
					m_document.AllChunks[index].OptColour = e.Colour;
				}
			}
		}

		void TextPaneController_SectionColourChosen(object sender, ColourEventArgs e)
		{
			var section = CurrentSection;
			if (section != null)
			{
				section.OptBgColour = e.Colour;
			}
		}

		async void ImagePaneController_MenuButtonDeleteContentTapped(object sender, EventArgs e)
		{
			// Removing content clears both the image and the scribble, only after the user
			// confirms.
			var section = m_imagePaneController.ActiveImageSection;
			if (section == null)
			{
				return;
			}

			var answer = await MobilePlatformUtilsBase.SharedInstance.ShowAlert(m_window, LocStrings.AlertTitleRemoveImages,
				LocStrings.AlertMessageRemoveImages, LocStrings.AlertBtnCancel, LocStrings.AlertBtnRemove);
			if (answer == MobilePlatformUtilsBase.AlertButtonIndexes.Positive)
			{
				section.ImageSet = null;
				section.Scribble = null;
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Gets the section being recorded into, or the one at the cursor.
		/// </summary>
		Section CurrentSection
		{
			get
			{
				// While recording this is the section being recorded into; otherwise it is the
				// text pane's active section.
				if (RecordingState == RecordingState.RECORDING)
				{
					return m_recordController.CurrentSection;
				}
				return m_textPaneController.ActiveSection;
			}
		}

		void SetActiveSection(Section section)
		{
			m_textPaneController.ActiveSection = section;
			m_imagePaneController.ActiveImageSection = section;
		}

		void SelectPane(RecordingScreenPane pane)
		{
			if (m_recordingScreen != null)
			{
				m_recordingScreen.SelectedPane = pane;
			}
		}

		void ShowSlides()
		{
			if (SelectedSlideDeck != null)
			{
				m_recordingScreen?.ShowSlidePicker();
			}
			else
			{
				m_recordingScreen?.ShowSlideDeckPicker();
			}
		}

		void WriteDocument(DocumentFileBase file, bool allowClone)
		{
			// A null operation means there is nothing to run before EndWriteDocument.
			IProgressiveOperation writeOp = file.BeginWriteDocument(m_document, allowClone);
			if (writeOp != null)
			{
				writeOp.StartSync();
			}
			file.EndWriteDocument();
		}

		void CloseDocFile()
		{
			if (DocFile != null)
			{
				DocFile.Close();
				DocFile.Dispose();
				// With DocFile null, later calls do nothing, and SaveAs and SaveRecoveryFile open
				// the file again.
				DocFile = null;
			}
		}

		/// <summary>
		/// Enables the actions that make sense in the session's state.
		/// </summary>
		void UpdateActions()
		{
			var recording = RecordingState == RecordingState.RECORDING;
			var canPlay = !recording && m_document.HasChunks;

			// A playback session never records and has no glance mode.
			RecordBtn.Enabled = !IsInPlaybackMode && !recording;
			StopBtn.Enabled = recording;
			PlayBtn.Enabled = canPlay;
			// Pause is enabled whenever play is.
			PauseBtn.Enabled = canPlay;
			SkipBackwardsBtn.Enabled = canPlay;
			SkipForwardsBtn.Enabled = canPlay;
			InsertSectionBreakBtn.Enabled = recording || m_document.HasChunks;
			HighlightChunkAction.Enabled = recording;
			GlanceModeBtn.Enabled = !IsInPlaybackMode;
		}

		#endregion
	}
}
