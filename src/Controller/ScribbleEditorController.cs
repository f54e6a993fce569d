using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using AudioNote.Forms;
using AudioNote.Controls;
using AudioNote.Model;
using AudioNote.Util;
using AudioNote.Util.Prefs;
using AudioNote.Util.Undo;
using AudioNote.Controller.FileManager;
using AudioNote.Properties;

namespace AudioNote.Controller
{
	/// <summary>
	/// The UI controller for displaying the drawn notes on paper feature. An instance of <see cref="ScribbleEditorController"/>
	/// is used to manage interactions with a <see cref="IScribbleEditor"/>. Functionality including loading and saving of
	/// drawn notes, selecting and configuring the drawing tools, and drawing pins are implemented by its members which 
	/// coordinate between the views.
	/// </summary>
	class ScribbleEditorController
	{
		/// <summary>
		/// The pane used to edit the drawn notes.
		/// </summary>
		IScribbleEditor m_scribbleEditor;

		/// <summary>
		/// The currently selected S Pen toolbar button.
		/// </summary>
		AbstractAction m_selectedToolbarBtn;

		/// <summary>
		/// True if the colour palette is currentlt being changed.
		/// </summary>
		bool m_changingColourPalette;

		/// <summary>
		/// The undo history to use while this view is open. This will be initialised when the scribble editor controller 
		/// is linked to a view.
		/// </summary>
		UndoHistory m_undoHistory;

		/// <summary>
		/// The <see cref="AttributedPath"/> pin that is currently going to be edited using the pin text editor.
		/// </summary>
		AttributedPath m_currentPin;

        /// <summary>
        /// The <see cref="Section"/> the drawn notes being edited belongs to.
        /// </summary>
        Section m_section;

		/// <summary>
		/// Initialises a new instance of <see cref="ScribbleEditorController"/>.
		/// </summary>
		/// <param name="scribbleEditor">The scribble editor used to display the drawn notes.</param>
		public ScribbleEditorController(IScribbleEditor scribbleEditor)
		{
			var penPalette = new ScribblePenColourPalette();
			PenPalette = penPalette.Colours;
			var highlighterPalette = new ScribbleHighlighterColourPalette();
			HighlighterPalette = highlighterPalette.Colours;

			PenInstrument = new PenScribbleInstrument();
			PinInstrument = new PinScribbleInstrument();
			HighlighterInstrument = new HighlighterScribbleInstrument();
			EraserInstrument = new EraserScribbleInstrument();

			PenButton = new AbstractAction();
			HighlighterButton = new AbstractAction();
			PinButton = new AbstractAction();
			EraserButton = new AbstractAction();
			GridButton = new AbstractAction();
			UndoButton = new AbstractAction();
			RedoButton = new AbstractAction();

			PenButton.ActionPerformed += PenButton_ActionPerformed;
			HighlighterButton.ActionPerformed += HighlighterButton_ActionPerformed;
			PinButton.ActionPerformed += PinButton_ActionPerformed;
			EraserButton.ActionPerformed += EraserButton_ActionPerformed;
			GridButton.ActionPerformed += GridButton_ActionPerformed;
			UndoButton.ActionPerformed += UndoButton_ActionPerformed;
			RedoButton.ActionPerformed += RedoButton_ActionPerformed;

			// Assigned last because linking selects the pen instrument and refreshes the undo
			// buttons, so the instruments and actions above must already exist.
			ScribbleEditor = scribbleEditor;
		}

		/// <summary>
		/// The view used to display the drawn notes being editied.
		/// </summary>
		IScribbleView ScribbleView => ScribbleEditor?.ScribbleView;

		#region Commands

		/// <summary>
		/// Gets or sets whether the pin text dialog should be dismissed without saving the pin text when
		/// <see cref="ScribbleEditorController"/> is cleaned up.
		/// </summary>
		/// <value><c>true</c> if discarding the pin text.</value>
		public bool DiscardPinTextOnCleanup { get; set; }

		void GridButton_ActionPerformed(object sender, UserActionEventArgs e)
		{
			if (ScribbleView == null)
				return;

			ScribbleView.Controller.GridLinesVisible = !ScribbleView.Controller.GridLinesVisible;
		}

		void EraserButton_ActionPerformed(object sender, UserActionEventArgs e)
		{
			HandleInstrumentSelected(EraserInstrument);
		}

		void PinButton_ActionPerformed(object sender, UserActionEventArgs e)
		{
			HandleInstrumentSelected(PinInstrument);
		}

		void HighlighterButton_ActionPerformed(object sender, UserActionEventArgs e)
		{
			HandleInstrumentSelected(HighlighterInstrument);
		}

		void PenButton_ActionPerformed(object sender, UserActionEventArgs e)
		{
			HandleInstrumentSelected(PenInstrument);
		}

        void HandleInstrumentSelected(ScribbleInstrument instrument)
		{
			if (ScribbleView == null)
				return;

			// If the pin text editor is visible save the current note and dismiss it.
			HidePinTextEdior(true);

			// If the currently selected drawing instrument is already the instrument associated with the button that was
			// pressed hide the instrument toolbar.
			//
			// If it isn't, select the new instrument, update the toolbar and display it if it isn't visible.
			var previousInstrument = ScribbleView.Controller.DrawingInstrument;
			ScribbleView.Controller.DrawingInstrument = instrument;

			var penToolbar = ScribbleEditor.InstrumentToolbar;
			// Set from the new instrument's own size. Example: MinSize 2, MaxSize 10 and Size 4
			// give 0.25.
			penToolbar.NormalisedSize = NormaliseInstrumentSize(instrument);

			// An instrument whose MinSize equals MaxSize has no size to choose, so it gets no
			// slider.
			bool valueRange = instrument.MinSize != instrument.MaxSize;
			bool colourPicker = true;

			// The palette is switched before SelectedColour is set, so the instrument's colour is
			// chosen from the palette matching its type.
			UpdateColourPickerPalette(instrument, penToolbar);

			var drawableInstrument = instrument as DrawableScribbleInstrument;
			if (drawableInstrument != null)
			{
				penToolbar.SelectedColour = drawableInstrument.Colour;
				colourPicker = true;
			}
			else
				colourPicker = false;

			// With neither a colour nor a size to pick there is nothing to show, so the toolbar is
			// hidden.
			if (!colourPicker && !valueRange)
			{
				ScribbleEditor.InstrumentToolbarVisible = false;
				return;
			}

			penToolbar.SizeSliderVisible = valueRange;
			penToolbar.ColourPickerVisible = colourPicker;
			// A hidden toolbar is shown. A visible one is hidden only when the same instrument's
			// button is pressed again, and it stays up when switching instruments.
			if (!ScribbleEditor.InstrumentToolbarVisible || previousInstrument == instrument)
				ScribbleEditor.InstrumentToolbarVisible = !ScribbleEditor.InstrumentToolbarVisible;
		}

		/// <summary>
		/// Updates the palette the colour selector of `penToolbar` is configured with based on the type of 
		/// <see cref="ScribbleInstrument"/> given.
		/// </summary>
		/// <param name="instrument">The active <see cref="ScribbleInstrument"/>.</param>
		/// <param name="penToolbar">The S Pen toolbar.</param>
		void UpdateColourPickerPalette(ScribbleInstrument instrument, IScribblePenToolbar penToolbar)
		{
			// Setting Palette can raise SelectedColourChanged. The flag makes
			// PenToolbar_SelectedColourChanged ignore that, so the instrument keeps its colour.
			m_changingColourPalette = true;

			if (instrument is HighlighterScribbleInstrument)
				penToolbar.Palette = HighlighterPalette;
			else
				penToolbar.Palette = PenPalette;

			m_changingColourPalette = false;
		}

		/// <summary>
		/// Normalises the size of `instrument` to a value between 0 and 1.
		/// </summary>
		/// <returns>A normalised value representing the size of the instrument.</returns>
		/// <param name="instrument">The instrument whose size to normalise.</param>
		static float NormaliseInstrumentSize(ScribbleInstrument instrument)
		{
			// Maps Size from the MinSize to MaxSize range onto 0 to 1, the inverse of
			// MapNormalisedSizeToInstrument.
			return 1 / (instrument.MaxSize - instrument.MinSize) * (instrument.Size - instrument.MinSize);
		}

		/// <summary>
		/// Maps the normalised value `size` to the size of `instrument`.
		/// </summary>
		/// <param name="instrument">The instrument to apply the size to.</param>
		/// <param name="size">A value between 0 and 1.</param>
		static void MapNormalisedSizeToInstrument(ScribbleInstrument instrument, float size)
		{
			// Example: MinSize 2, MaxSize 10 and size 0.25 give 2 + 8 * 0.25 = 4.
			instrument.Size = instrument.MinSize + (instrument.MaxSize - instrument.MinSize) / 1 * size;
		}

		void PenToolbar_SelectedColourChanged(object sender, EventArgs e)
		{
            if (m_changingColourPalette)
                return;

			// Only drawable instruments carry a colour; other instruments ignore the picker.
			var drawable = ScribbleView?.Controller.DrawingInstrument as DrawableScribbleInstrument;
			if (drawable != null)
				drawable.Colour = ScribbleEditor.InstrumentToolbar.SelectedColour;
		}

		void PenToolbar_SizeChanged(object sender, EventArgs e)
		{
			var instrument = ScribbleView?.Controller.DrawingInstrument;
			if (instrument != null)
				MapNormalisedSizeToInstrument(instrument, ScribbleEditor.InstrumentToolbar.NormalisedSize);
		}

		void ScribbleView_DrawingInstrumentChanged(object sender, EventArgs e)
		{
			var instrument = ScribbleView?.Controller.DrawingInstrument;

			if (m_selectedToolbarBtn != null)
				m_selectedToolbarBtn.Checked = false;

			if (instrument is HighlighterScribbleInstrument)
			{
				HighlighterButton.Checked = true;
				m_selectedToolbarBtn = HighlighterButton;
			}
			else if (instrument is PenScribbleInstrument)
			{
				PenButton.Checked = true;
				m_selectedToolbarBtn = PenButton;
			}
			else if (instrument is PinScribbleInstrument)
			{
				PinButton.Checked = true;
				m_selectedToolbarBtn = PinButton;
			}
			else if (instrument is EraserScribbleInstrument)
			{
				EraserButton.Checked = true;
				m_selectedToolbarBtn = EraserButton;
			}
		}

		void ScribbleView_GridLinesVisibleChanged(object sender, EventArgs e)
		{
			if (ScribbleView != null)
				GridButton.Checked = ScribbleView.Controller.GridLinesVisible;
		}

		void Pins_ListChanged(object sender, ListChangedEventArgs<AttributedPath> e)
		{
			// Only the completion notice opens the editor, once per insertion, for the inserted
			// pin.
			if (e.ChangeType == ListChangeType.InsertedItemsComplete)
				ShowPinTextEditor(e.NewItem);
		}

		void PinTextEditor_FinishedEditing(object sender, EventArgs e)
		{
			HidePinTextEdior(true);
		}

		void ShowPinTextEditor(AttributedPath pin)
		{
			if (m_scribbleEditor == null)
				return;
			
			var ted = m_scribbleEditor.PinTextEditor;
			// A pin still being labelled has its text saved before the editor moves on to the new
			// pin.
			if (ted.Visible)
				SavePinEditorText();
			
			m_currentPin = pin;
			// Drawing is blocked and the toolbar hidden while the label is typed. HidePinTextEdior
			// turns both back on.
			ScribbleView.Controller.UserInteractionEnabled = false;
			ScribbleView.Controller.UserEditingEnabled = false;
			ScribbleEditor.InstrumentToolbarVisible = false;

			ted.Text = "";
			ted.Visible = true;
		}

		void HidePinTextEdior(bool saveText)
		{
			var ted = m_scribbleEditor.PinTextEditor;
			// Does nothing when the editor is hidden, so callers may invoke it whenever an edit
			// might be pending.
			if (!ted.Visible)
				return;
			
			if (saveText)
				SavePinEditorText();

			ted.Visible = false;
			m_currentPin = null;
			ScribbleView.Controller.UserInteractionEnabled = true;
			ScribbleView.Controller.UserEditingEnabled = true;
		}

		void SavePinEditorText()
		{
			var ted = m_scribbleEditor.PinTextEditor;
            var section = m_section;
            // Without an active section there are no notes to write to, so the text is dropped.
            if (section == null)
                return;

            var notes = section.NotesText;
            // With no pin recorded, the label goes to the most recently added pin.
            var pin = m_currentPin ?? ScribbleView.Controller.Scribble.Pins.Last();
			// The link is set as the typing attribute so the appended line carries a link to this
			// pin.
			notes.OverrideTypingAttributes[typeof(ContentLink)] = pin.Link;

			var pinNum = "";
			var pinInstrument = pin.DrawingInstrument as PinScribbleInstrument;
			if (pinInstrument != null)
				pinNum = pinInstrument.Text;

			var newline = "";
			// A newline is added only when the notes don't already sit at the start of a
			// paragraph. Example: pin "3" with text "See chart" appends a newline, then "3. See
			// chart".
			if (!notes.IsAtStartOfParagraph(notes.TextLength))
				newline = "\n";

			notes.AppendPlainText(String.Format("{0}{1}. {2}", newline, pinNum, ted.Text));
			
			var recordScreen = AppControllerBase.SharedInstance.CurrentRecording;
			// The help toast appears once per recording screen, the first time a pin label is
			// saved.
			if (recordScreen != null && !recordScreen.PinTextHelpToastShown)
			{
				recordScreen.PinTextHelpToastShown = true;
				AppControllerBase.SharedInstance.NotifyUser("", LocStrings.ToastPinTextHelp, false, AppControllerBase.NotificationPriorities.Default);
			}
		}

		#endregion // Commands

		#region ScribbleEditors

		void LinkScribbleEditor()
		{
			var recordScreen = AppControllerBase.SharedInstance.CurrentRecording;
			// Nothing is wired up unless there is both an editor and an open recording.
			if (m_scribbleEditor != null && recordScreen != null)
			{
				m_scribbleEditor.PinTextEditor.FinishedEditing += PinTextEditor_FinishedEditing;
				m_scribbleEditor.PinTextEditor.Visible = false;
				
				var penToolbar = m_scribbleEditor.InstrumentToolbar;
				penToolbar.SelectedColourChanged += PenToolbar_SelectedColourChanged;
				penToolbar.SizeChanged += PenToolbar_SizeChanged;
				
				ScribbleView.Controller.DrawingInstrumentChanged += ScribbleView_DrawingInstrumentChanged;
                ScribbleView.Controller.GridLinesVisibleChanged += ScribbleView_GridLinesVisibleChanged;
                ScribbleView.Controller.UserInteractionEnabled = true;
				ScribbleView.Controller.UserEditingEnabled = true;

				// With no active image section the view keeps its current scribble and there is no
				// undo history.
				m_section = recordScreen.ImagePaneController.ActiveImageSection;
				if (m_section != null)
				{
					ScribbleView.Controller.SetScribbleAndSlide(m_section.Scribble, m_section.ImageSet);
                    m_section.Scribble.Pins.ListChanged += Pins_ListChanged;

                    m_undoHistory = new UndoHistory(m_section.Scribble);
					m_undoHistory.StateChanged += UndoHistory_StateChanged;
					// The loaded drawing becomes the unmodified baseline before the undo buttons
					// are refreshed.
					m_undoHistory.MarkUnmodified();
					UpdateUndoUiState();
				}

				// Linking always starts with the pen, which also sets up the instrument toolbar.
				HandleInstrumentSelected(PenInstrument);
			}
		}

		void UnlinkScribbleEditor()
		{
			if (m_scribbleEditor != null)
			{
				// Saving must happen while m_section is still set, since SavePinEditorText returns
				// early without it.
				if (!DiscardPinTextOnCleanup)
					HidePinTextEdior(true);

			    if (m_section != null)
			    {
			        m_section.Scribble.Pins.ListChanged -= Pins_ListChanged;
                    // Detaches the view from this section's scribble so it stops following that
                    // scribble's lists.
                    ScribbleView.Controller.SetScribbleAndSlide(null, null);
                }

			    m_section = null;

                m_scribbleEditor.PinTextEditor.FinishedEditing -= PinTextEditor_FinishedEditing;

                if (m_undoHistory != null)
                    m_undoHistory.StateChanged -= UndoHistory_StateChanged;
                m_undoHistory = null;
                // With no history, both the undo and redo buttons end up disabled.
                UpdateUndoUiState();

				var penToolbar = m_scribbleEditor.InstrumentToolbar;
				penToolbar.SelectedColourChanged -= PenToolbar_SelectedColourChanged;
				penToolbar.SizeChanged -= PenToolbar_SizeChanged;
				
				var scribbleView = m_scribbleEditor.ScribbleView;
				scribbleView.Controller.DrawingInstrumentChanged -= ScribbleView_DrawingInstrumentChanged;
				scribbleView.Controller.GridLinesVisibleChanged -= ScribbleView_GridLinesVisibleChanged;
			}
		}

		#endregion

		#region Properties

		#region ScribbleEditors

		/// <summary>
		/// Gets or sets the <see cref="IScribbleEditor"/> the scribble editor controller uses to view the scribble (drawn notes) being edited.
		/// </summary>
		/// <value>The scribble editor.</value>
		public IScribbleEditor ScribbleEditor
		{
			get { return m_scribbleEditor; }
			set
			{
				if (m_scribbleEditor == value)
					return;

				// The old editor is unlinked while m_scribbleEditor still refers to it, because
				// unlinking works through that field.
				UnlinkScribbleEditor();
				m_scribbleEditor = value;
				LinkScribbleEditor();
			}
		}

		#endregion // ScribbleEditors

		#region Scribble instruments

		/// <summary>
		/// The colour palette configured for the pen colour picker.
		/// </summary>
		public IList<Color> PenPalette { get; }

		/// <summary>
		/// The colour palette configured for the highlighter colour picker.
		/// </summary>
		public IList<Color> HighlighterPalette { get; }

		/// <summary>
		/// Gets the <see cref="PenScribbleInstrument"/> managed by the scribble editor controller.
		/// </summary>
		/// <value>The pen scribble instrument.</value>
		public PenScribbleInstrument PenInstrument { get; set; }

		/// <summary>
		/// Gets the <see cref="HighlighterScribbleInstrument"/> managed by the scribble editor controller.
		/// </summary>
		/// <value>The highlighter scribble instrument.</value>
		public HighlighterScribbleInstrument HighlighterInstrument { get; set; }

		/// <summary>
		/// Gets the <see cref="EraserScribbleInstrument"/> managed by the scribble editor controller.
		/// </summary>
		/// <value>The eraser scribble instrument.</value>
		public EraserScribbleInstrument EraserInstrument { get; set; }

		/// <summary>
		/// Gets the <see cref="PinScribbleInstrument"/> managed by the scribble editor controller.
		/// </summary>
		/// <value>The pin scribble instrument.</value>
		public PinScribbleInstrument PinInstrument { get; set; }

		#endregion // Scribble instruments

		#region Toolbar actions

		/// <summary>
		/// Gets the <see cref="AbstractAction"/> encapsulating the pen toolbar button.
		/// </summary>
		/// <value>The pen button.</value>
		public AbstractAction PenButton { get; }

		/// <summary>
		/// Gets the <see cref="AbstractAction"/> encapsulating the highlighter toolbar button.
		/// </summary>
		/// <value>The highlighter button.</value>
		public AbstractAction HighlighterButton { get; }

		/// <summary>
		/// Gets the <see cref="AbstractAction"/> encapsulating the eraser toolbar button.
		/// </summary>
		/// <value>The eraser button.</value>
		public AbstractAction EraserButton { get; }

		/// <summary>
		/// Gets the <see cref="AbstractAction"/> encapsulating the pin toolbar button.
		/// </summary>
		/// <value>The pin button.</value>
		public AbstractAction PinButton { get; }

		/// <summary>
		/// Gets the <see cref="AbstractAction"/> encapsulating the grid toolbar button.
		/// </summary>
		/// <value>The grid button.</value>
		public AbstractAction GridButton { get; }

		/// <summary>
		/// Gets the <see cref="AbstractAction"/> encapsulating the undo toolbar button.
		/// </summary>
		/// <value>The undo button.</value>
		public AbstractAction UndoButton { get; }

		/// <summary>
		/// Gets the <see cref="AbstractAction"/> encapsulating the redo toolbar button.
		/// </summary>
		/// <value>The redo button.</value>
		public AbstractAction RedoButton { get; }

		#endregion // Toolbar actions

		#endregion // Properties

		#region Undo framework

		/// <summary>
		/// Updates enabled state of undo and redo action UI state to match what's available in <see cref="m_undoHistory"/>.
		/// </summary>
		void UpdateUndoUiState()
		{
			// A missing history counts as nothing to undo or redo.
			UndoButton.Enabled = m_undoHistory?.CanUndo ?? false;
			RedoButton.Enabled = m_undoHistory?.CanRedo ?? false;
		}

		void UndoHistory_StateChanged(object sender, EventArgs e)
		{
			UpdateUndoUiState();
		}

		void UndoButton_ActionPerformed(object sender, UserActionEventArgs e)
		{
			m_undoHistory?.Undo();
		}

		void RedoButton_ActionPerformed(object sender, UserActionEventArgs e)
		{
			m_undoHistory?.Redo();
		}

		#endregion // Undo framework
	}
}
