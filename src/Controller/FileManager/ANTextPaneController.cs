/*
 * Keeps a section's notes text and a text pane view in step, and relays the pane's colour, editing
 * and thumbnail events to this controller's own subscribers. The text view controller is created
 * once and kept; assigning TextPaneView links or unlinks the pane's text view and event hooks, and
 * assigning ActiveSection loads that section's plain text and watches its notes and properties.
 * Edits flow both ways: user edits are written into the section's rich text store, and store
 * changes are reloaded into the view. Two flags, set around each direction's write, stop a change
 * from echoing back to where it came from.
 */
using System;
using AudioNote.Forms;
using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.Controller.FileManager
{
    class ANTextPaneController
    {
        /// <summary>
        /// Supplies the Document whose colour key fills the colours table and whose
        /// ColourKeyReplaced event is watched while a view is attached.
        /// </summary>
        private ANRecordScreenController m_owner;
        private ITextPaneViewController? m_textPaneView;
        private Model.Section? m_activeSection;
        private ANTextViewController m_textViewController;
        /// <summary>
        /// Time display values are cached here so a view attached later can be shown the current
        /// time at once.
        /// </summary>
        private int m_timeDisplaySeconds;
        private bool m_timeDisplayShowsRecordingPos;
        private bool m_coloursTableEnabled;
        /// <summary>
        /// True while this controller is writing text into the view;
        /// TextViewController_TextDidChange then ignores the change so it is not copied back into
        /// the store.
        /// </summary>
        private bool m_programmaticTextChange;
        /// <summary>
        /// True while a user edit is being written into the store; NotesText_RichTextChanged then
        /// skips reloading the view, which already shows that text.
        /// </summary>
        private bool m_userTextChange;
        /// <summary>
        /// Remembered so UpdateTextPaneViewThumbnail can reapply it to every view that gets
        /// attached.
        /// </summary>
        private bool m_thumbnailSlidePlaceholderEnabled = false;

        public event EventHandler<ColourEventArgs>? ChunkColourChosen;
        public event EventHandler<ColourEventArgs>? SectionColourChosen;
        public event EventHandler? TextEditingStarted;
        public event EventHandler? TextEditingFinished;
        public event EventHandler? ThumbnailClicked;
        public event EventHandler? ThumbnailSlidePlaceholderClicked;

        public ITextPaneViewController? TextPaneView
        {
            get
            {
                return m_textPaneView;
            }
            // The old view is fully unhooked before the new one is hooked, so a replaced pane
            // stops raising events into this controller; assigning the same view again does
            // nothing.
            set
            {
                if (m_textPaneView == value)
                    return;

                if (m_textPaneView != null)
                {
                    m_textViewController.LinkedTextView = null;
                    m_textPaneView.TextEditingStarted -= TextPaneView_TextEditingStarted;
                    m_textPaneView.TextEditingFinished -= TextPaneView_TextEditingFinished;
                    m_textPaneView.ThumbnailClicked -= TextPaneView_ThumbnailClicked;
                    m_textPaneView.ThumbnailSlidePlaceholderClicked -= TextPaneView_ThumbnailSlidePlaceholderClicked;
                    ANColourListBase colourListMgr = m_textPaneView.ColoursTableViewManager;
                    colourListMgr.ChunkColourTapped -= colourListMgr_ChunkColourTapped;
                    colourListMgr.SectionColourTapped -= colourListMgr_SectionColourTapped;
                    m_owner.Document.ColourKeyReplaced -= Document_ColourKeyReplaced;
                }

                m_textPaneView = value;
                
                if (m_textPaneView != null)
                {
                    m_textViewController.LinkedTextView = m_textPaneView.TextView;
                    m_textPaneView.TextEditingStarted += TextPaneView_TextEditingStarted;
                    m_textPaneView.TextEditingFinished += TextPaneView_TextEditingFinished;
                    m_textPaneView.ThumbnailClicked += TextPaneView_ThumbnailClicked;
                    m_textPaneView.ThumbnailSlidePlaceholderClicked += TextPaneView_ThumbnailSlidePlaceholderClicked;
                    ANColourListBase colourListMgr = m_textPaneView.ColoursTableViewManager;

                    if (colourListMgr != null)
                    {
                        // The colours table starts from the document's current key and is kept
                        // current afterwards by Document_ColourKeyReplaced.
                        colourListMgr.ColourKey = m_owner.Document.ColourKey;
                        colourListMgr.ChunkColourTapped += colourListMgr_ChunkColourTapped;
                        colourListMgr.SectionColourTapped += colourListMgr_SectionColourTapped;
                        m_owner.Document.ColourKeyReplaced += Document_ColourKeyReplaced;
                        colourListMgr.ShowDefaultChunkColour = false;
                        colourListMgr.ShowDefaultSectionColour = false;
                        // Applies the stored flag, so ColoursTableEnabled can be set before any
                        // view exists and still take effect here.
                        colourListMgr.Enabled = this.ColoursTableEnabled;

                        // Shows the last cached time on the newly attached view.
                        this.TextPaneView.UpdateTimeDisplay(m_timeDisplaySeconds, m_timeDisplayShowsRecordingPos);
                    }

                    // Runs for every attached view so the thumbnail and placeholders reflect the
                    // active section straight away.
                    this.UpdateTextPaneViewThumbnail();
                }
            }
        }

        public Model.Section? ActiveSection
        {
            get
            {
                return m_activeSection;
            }
            // Handlers move from the old section to the new one, so only the active section's
            // notes and properties drive the view; assigning null unhooks the old section and
            // leaves the view's text as it was.
            set
            {
                if (m_activeSection == value)
                    return;

                if (m_activeSection != null)
                {
                    m_activeSection.PropertyChanged -= ActiveSection_PropertyChanged;
                    m_activeSection.NotesText.RichTextChanged -= NotesText_RichTextChanged;
                }

                m_activeSection = value;

                if (m_activeSection != null)
                {
                    // Set so the TextDidChange raised by loading the text is not written back into
                    // the store as a user edit; the finally block clears it even if loading
                    // throws.
                    m_programmaticTextChange = true;
                    try
                    {
                        m_textViewController.Text = m_activeSection.NotesText.PlainText;
                        m_activeSection.NotesText.RichTextChanged += NotesText_RichTextChanged;
                        m_activeSection.PropertyChanged += ActiveSection_PropertyChanged;
                        UpdateTextPaneViewThumbnail();
                    }
                    finally
                    {
                        m_programmaticTextChange = false;
                    }
                }
            }
        }

        public int TimeDisplaySeconds
        {
            get
            {
                return m_timeDisplaySeconds;
            }
            set
            {
                if (m_timeDisplaySeconds != value)
                {
                    m_timeDisplaySeconds = value;
                    // The view is updated only when the value really changes and a view is
                    // attached; otherwise the value waits in the field for the next view.
                    if (this.TextPaneView != null)
                        this.TextPaneView.UpdateTimeDisplay(m_timeDisplaySeconds, m_timeDisplayShowsRecordingPos);
                }
            }
        }

        public bool TimeDisplayShowsRecordingPos
        {
            get
            {
                return m_timeDisplayShowsRecordingPos;
            }
            set
            {
                if (m_timeDisplayShowsRecordingPos != value)
                {
                    m_timeDisplayShowsRecordingPos = value;
                    if (this.TextPaneView != null)
                        this.TextPaneView.UpdateTimeDisplay(m_timeDisplaySeconds, value);
                }
            }
        }

        public ANTextViewController TextView
        {
            get
            {
                return m_textViewController;
            }
        }

        public bool ColoursTableEnabled
        {
            get
            {
                return m_coloursTableEnabled;
            }
            set
            {
                // Stored even with no view attached, so the TextPaneView setter can apply it
                // later.
                m_coloursTableEnabled = value;
                if (m_textPaneView != null)
                    m_textPaneView.ColoursTableViewManager.Enabled = value;
            }
        }

        public bool TextEditing
        {
            get
            {
                // False whenever no view is attached.
                return (this.TextPaneView != null && this.TextPaneView.TextEditing);
            }
        }

        public bool ThumbnailSlidePlaceholderEnabled
        {
            get
            {
                return m_thumbnailSlidePlaceholderEnabled;
            }
            set
            {
                // Stored so a later view receives it through UpdateTextPaneViewThumbnail.
                m_thumbnailSlidePlaceholderEnabled = value;
                if (this.TextPaneView != null)
                    this.TextPaneView.ThumbnailSlidePlaceholderVisible = value;
            }
        }

        // ----------------------------------------------------------
        #region Constructors
        
        public ANTextPaneController(ANRecordScreenController owner)
        {
            // The owner is required because its Document is read whenever a view is attached.
            if (owner == null)
                throw new ArgumentNullException("owner");

            m_owner = owner;
            m_programmaticTextChange = false;

            m_textViewController = new ANTextViewController();
            // Subscribed for the controller's whole life, independent of which pane, if any, is
            // attached.
            m_textViewController.TextDidChange += TextViewController_TextDidChange;
        }

        #endregion


        // ----------------------------------------------------------
        #region Public methods

        public void RefreshThumbnail()
        {
            // Re-reads the image and scribble of the active section and pushes them to the
            // attached view.
            UpdateTextPaneViewThumbnail();
        }

        #endregion

            
        // ----------------------------------------------------------
        #region Private methods
        
        private void colourListMgr_ChunkColourTapped(Object? sender, ColourEventArgs e)
        {
            // Forwards the colours manager's own sender, not this controller.
            if (this.ChunkColourChosen != null)
                this.ChunkColourChosen(sender, e);
        }
        
        private void colourListMgr_SectionColourTapped(Object? sender, ColourEventArgs e)
        {
            if (this.SectionColourChosen != null)
                this.SectionColourChosen(sender, e);
        }

        private void Document_ColourKeyReplaced(object? sender, PropertyChangedEventArgs e)
        {
            // Copies the replacement colour key into the attached view's colours table.
            m_textPaneView!.ColoursTableViewManager.ColourKey = m_owner.Document.ColourKey;
        }

        private void TextPaneView_TextEditingStarted(object? sender, EventArgs e)
        {
            if (this.TextEditingStarted != null)
                this.TextEditingStarted(sender, e);
        }

        private void TextPaneView_TextEditingFinished(object? sender, EventArgs e)
        {
            if (this.TextEditingFinished != null)
                this.TextEditingFinished(sender, e);
        }

        private void TextViewController_TextDidChange(object? sender, RichTextChangedEventArgs e)
        {
            // Changes made by this controller's own loading are skipped via
            // m_programmaticTextChange, so only genuine view edits reach the store.
            if (ActiveSection != null && ActiveSection.NotesText != null && !m_programmaticTextChange)
            {
                m_userTextChange = true;
                try
                {
                    // NotesText must be a SimpleRichTextStore here; any other type makes the cast
                    // throw.
                    SimpleRichTextStore richTextStore = (SimpleRichTextStore)ActiveSection.NotesText;
                    string newText = m_textViewController.Text;
                    // The substring of the view's current text at AffectedRange replaces OldRange
                    // in the store; for example, with view text "heLLLo", AffectedRange start 2
                    // length 3 gives "LLL", which replaces store range OldRange start 2 length 2.
                    newText = newText.Substring(e.AffectedRange.Start, e.AffectedRange.Length);
                    richTextStore.ReplaceText(e.OldRange, newText);
                }
                finally
                {
                    m_userTextChange = false;
                }
            }
        }

        private void NotesText_RichTextChanged(object? sender, RichTextChangedEventArgs e)
        {
            // Changes caused by writing a user edit into the store are skipped, since the view
            // already holds that text.
            if (ActiveSection != null && ActiveSection.NotesText != null && !m_userTextChange)
            {
                m_programmaticTextChange = true;
                try
                {
                    // Reloads the whole plain text, with the programmatic flag set so the
                    // resulting TextDidChange is not written back.
                    m_textViewController.Text = ActiveSection.NotesText.PlainText;
                }
                finally
                {
                    m_programmaticTextChange = false;
                }
            }
        }

        private void UpdateTextPaneViewThumbnail()
        {
            // Image and scribble are taken only when the section's HasImage or HasScribble flag
            // says so; otherwise they stay null.
            ImageSetBase? image = null;
            Scribble? scribble = null;
            if (m_activeSection != null)
            {
                if (m_activeSection.HasImage)
                    image = m_activeSection.ImageSet;
                if (m_activeSection.HasScribble)
                    scribble = m_activeSection.Scribble;
            }
            if (m_textPaneView != null)
            {
                m_textPaneView.UpdateThumbnail(image, scribble);
                m_textPaneView.ThumbnailSlidePlaceholderVisible = this.ThumbnailSlidePlaceholderEnabled;
                // The generic placeholder is shown only when the section has neither an image nor
                // a scribble.
                m_textPaneView.ThumbnailPlaceholderVisible = (scribble == null && image == null);
            }
        }

        private void ActiveSection_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // A Tag that is not a Section.Tags value leaves tag null, and the event is ignored.
            Section.Tags? tag = e.Tag as Section.Tags?;
            if (tag == null)
                return;

            switch (tag.Value)
            {
                case Section.Tags.ImageSet:    // fallthrough
                case Section.Tags.Scribble:
                    // Only image and scribble changes affect the thumbnail, so other property
                    // changes fall to the default case and do nothing.
                    UpdateTextPaneViewThumbnail();
                    break;
                default:
                    break;
            }
        }

        private void TextPaneView_ThumbnailClicked(Object? sender, EventArgs e)
        {
            // Unlike the colour and editing events, the thumbnail events are re-raised with this
            // controller as sender.
            ThumbnailClicked?.Invoke(this, new EventArgs());
        }

        private void TextPaneView_ThumbnailSlidePlaceholderClicked(Object? sender, EventArgs e)
        {
            ThumbnailSlidePlaceholderClicked?.Invoke(this, new EventArgs());
        }

        #endregion
    }
}
