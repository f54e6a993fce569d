/*
 * Mirrors an active recording onto the glance mode screen: elapsed time, section count, current
 * chunk colour and section number visibility follow events from the attached record screen
 * controller. Attaching a record screen controller first checks that it is recording, and closes
 * glance mode if not. Otherwise it subscribes to recorder, record screen and document events, and
 * links the chunk colouring and section break actions to the record screen's own actions. The
 * screen is optional: screen updates are skipped while none is attached, and assigning one
 * refreshes it and can show help text. A one-shot timer fades the help text out after it has been
 * shown.
 */
using System;
using System.Linq;

using AudioNote.IO;

using AudioNote.Model;

using AudioNote.Util;

using AudioNote.Properties;



namespace AudioNote.Controller
{
    internal class GlanceModeController
    {
        /// <summary>
        /// Converted to milliseconds for the timer interval: 30 * 1000 = 30000.
        /// </summary>
        const int HelpTextSecondsBeforeFadeOut = 30;

        /// <summary>
        /// Read whenever a screen is assigned; the constructor sets it true, so each newly attached
        /// screen shows its help text unless this is cleared first.
        /// </summary>
        public bool ShowHelpOnCreation { get; set; }

        ANRecordScreenController m_recScreenController;
        AudioNote.Forms.IGlanceModeScreen m_glanceModeScreen;

        AbstractAction m_settingsAction, m_helpAction, m_chunkColouringAction, m_sectionBreakAction;

        ANReadOnlyTextViewController m_helpTextVC2, m_helpTextVC1, m_timeDisplayVC, m_sectionNumberVC;

        TimerBase m_helpFadeTimer;
        /// <summary>
        /// Set true once the help has faded on its own or the help action has been used.
        /// </summary>
        public bool HelpShown { get; set; }

        public AudioNote.Forms.IGlanceModeScreen GlanceModeScreen
        {
            get
            {
                return m_glanceModeScreen;
            }
            set
            {
                if (m_glanceModeScreen == value) return; // no change
                m_glanceModeScreen = value;

                if (m_glanceModeScreen != null) // new glance mode screen assigned
                {

                    // The first refresh on a newly assigned screen is not animated.
                    UpdateScreen(false);

                    if (ShowHelpOnCreation)
                    {
                        ShowHelpText();
                    }
                }

            }
        }

        public ANRecordScreenController RecordScreenController
        {
            get
            {
                return m_recScreenController;
            }
            set
            {
                // Goes through ConnectRecordScreenController so subscriptions move from the old
                // controller to the new one.
                ConnectRecordScreenController(value);
            }
        }

        public bool ScreenAttached
        {
            get
            {
                return GlanceModeScreen != null;
            }
        }

        public AbstractAction SettingsAction
        {
            get
            {
                return m_settingsAction;
            }
        }

        public AbstractAction HelpAction
        {
            get
            {
                return m_helpAction;
            }
        }

        public AbstractAction ChunkColouringAction
        {
            get
            {
                return m_chunkColouringAction;
            }
        }

        public AbstractAction SectionBreakAction
        {
            get
            {
                return m_sectionBreakAction;
            }
        }

        public ANReadOnlyTextViewController HelpTextViewController1
        {
            get
            {
                return m_helpTextVC1;
            }
        }

        public ANReadOnlyTextViewController HelpTextViewController2
        {
            get
            {
                return m_helpTextVC2;
            }
        }

        public ANReadOnlyTextViewController TimeDisplayController
        {
            get
            {
                return m_timeDisplayVC;
            }
        }

        public ANReadOnlyTextViewController SectionNumberController
        {
            get
            {
                return m_sectionNumberVC;
            }
        }

        ////////////////////////////////////////////////////
        /////////////////// Methods ////////////////////////
        ////////////////////////////////////////////////////

        #region methods

        public GlanceModeController( ANRecordScreenController recScreenController = null)
        {
            ShowHelpOnCreation = true;

            m_settingsAction = new AbstractAction();
            m_helpAction = new AbstractAction();
            m_chunkColouringAction = new AbstractAction();
            m_sectionBreakAction = new AbstractAction();

            m_helpTextVC1 = new ANReadOnlyTextViewController();
            m_helpTextVC1.Text = LocStrings.GlanceModeHelpText1;
            m_helpTextVC2 = new ANReadOnlyTextViewController();
            m_helpTextVC2.Text = LocStrings.GlanceModeHelpText2;

            m_timeDisplayVC = new ANReadOnlyTextViewController();

            m_sectionNumberVC = new ANReadOnlyTextViewController();

            m_settingsAction.ActionPerformed += SettingsAction_ActionPerformed;
            m_helpAction.ActionPerformed += HelpAction_ActionPerformed;

            m_helpFadeTimer = TimerBase.CreateTimer();
            // The tick disables the timer, so the fade happens once per showing; while no screen
            // is attached, the timer stays enabled and the next tick tries again.
            m_helpFadeTimer.Tick += (sender, e) =>
            {

                if (ScreenAttached)
                {
                    TimerBase senderTimer = (TimerBase)sender;
                    senderTimer.Enabled = false;
                    GlanceModeScreen.FadeOutHelpText(null);
                    HelpShown = true;
                }
            };
            m_helpFadeTimer.Interval = HelpTextSecondsBeforeFadeOut * 1000;
            // Connected last because attaching refreshes the time and section text controllers
            // created above.
            ConnectRecordScreenController(recScreenController);
        }

        public void NotifyAppResumed()
        {
            // On resume, glance mode closes unless the attached recorder is recording.
            CloseIfNotRecording();
        }

        public void CleanUp()
        {
            m_settingsAction.ActionPerformed -= SettingsAction_ActionPerformed;
            m_helpAction.ActionPerformed -= HelpAction_ActionPerformed;
            // Detaching with null removes every subscription on the current record screen
            // controller and unlinks both actions.
            ConnectRecordScreenController(null);
        }

        public void ShowHelpText()
        {
            if (ScreenAttached)
            {
                // The fade countdown starts only when the screen invokes the callback it is given.
                GlanceModeScreen.ShowHelpText(() =>
                {
                   m_helpFadeTimer.Enabled = true;
                 
            });
            }
        }

        #endregion

        #region Event Handlers

        private void SettingsAction_ActionPerformed(object sender, EventArgs e)
        {
            if (ScreenAttached)
            {
                GlanceModeScreen.ShowSettings();
            }
        }

        /// <summary>
        /// Toggles the help: it stops any pending fade, marks help as seen, then fades out visible
        /// help or shows hidden help.
        /// </summary>
        private void HelpAction_ActionPerformed(object sender, EventArgs e)
        {
            if (!ScreenAttached) return;

            m_helpFadeTimer.Enabled = false;
            HelpShown = true;
            if (GlanceModeScreen.HelpTextVisible)
            {
                GlanceModeScreen.FadeOutHelpText(null);
            }
            else
            {
                ShowHelpText();
            }
        }

        #endregion

        #region View handling/ subscribed event handlers

        private void RecordController_CurrentColourChanged(object sender, EventArgs e)
        {
            if (!ScreenAttached) return;

            UpdateChunkColourIndicator();
        }

        private void RecordController_VirtualChunkUpdated(object sender, EventArgs e)
        {
            if (!ScreenAttached) return;

            UpdateTimeDisplay();
        }

        private void UpdateChunkColourIndicator(bool animate = true)
        {
            if (!ScreenAttached) return;

            // Without a record screen controller the indicator falls back to the default colour,
            // which hides it.
            OptionalColour curColour = OptionalColour.Default;
            if (RecordScreenController != null)
            {
                curColour = RecordScreenController.RecordController.CurrentColour;
            }
            // Acts only when the colour differs from the one the screen shows, so repeated events
            // do not re-run show or hide.
            if (!curColour.Equals((OptionalColour)GlanceModeScreen.ChunkColouringIndicatorColour))
            {
                // colour has changed
                GlanceModeScreen.ChunkColouringIndicatorColour = curColour.Colour;

                if (curColour.IsDefault)
                {
                    GlanceModeScreen.HideChunkColourIndicator(animate);
                }
                else
                {
                    GlanceModeScreen.ShowChunkColourIndicator();
                }
            }

        }

        private void UpdateTimeDisplay()
        {
            // Writes only the text controllers, so it runs even without a screen; it does need a
            // record screen controller.
            if (RecordScreenController == null) return;

            var doc = RecordScreenController.Document;
            var recorder = RecordScreenController.AudioRecorder;

            // Total length is the document length plus the current chunk's leading silence, length
            // and trailing silence, so the time keeps rising while a chunk is still being
            // recorded.
            var totalDocLength = doc.Length +
                                 recorder.CurChunkLeadingSilence +
                                 recorder.CurChunkLength +
                                 recorder.CurChunkTrailingSilence;

            SectionNumberController.Text = MobilePlatformUtilsBase.SharedInstance.FormatSectionNumberForDisplay(doc.Sections.Count);
            TimeDisplayController.Text = MobilePlatformUtilsBase.SharedInstance.FormatTimeForDisplay((int)totalDocLength.Seconds);
        }

        private void UpdateScreen(bool animate = true)
        {
            UpdateChunkColourIndicator(animate);
            UpdateTimeDisplay();
        }


        #endregion


        private void ConnectRecordScreenController(ANRecordScreenController controller)
        {
            // detach old controller
            if (m_recScreenController != controller)
            {
                // Reached only when the controller differs; every subscription and action link on
                // the old one is removed before the new one is stored.
                if (m_recScreenController != null)
                {
                    var recorder = m_recScreenController.RecordController;
                    recorder.CurrentColourChanged -= RecordController_CurrentColourChanged;
                    recorder.VirtualChunkUpdated -= RecordController_VirtualChunkUpdated;
                    m_recScreenController.GlanceModeChunkColourChanged -= m_recScreenController_GlanceModeChunkColourChanged;
                    m_recScreenController.Document.SectionsChanged -= Document_SectionsChanged;
                       
                    SectionBreakAction.LinkedAction = null;
                    ChunkColouringAction.LinkedAction = null;
                }
                m_recScreenController = controller;
                if (m_recScreenController != null)
                {
                    var recorder = m_recScreenController.RecordController;
                    // If the new controller is not recording, glance mode is closed and no events
                    // or action links are attached, although the field still refers to the new
                    // controller.
                    if (CloseIfNotRecording())
                    {
                        return; // don't  attach this record controller
                    }
                    recorder.CurrentColourChanged += RecordController_CurrentColourChanged;
                    recorder.VirtualChunkUpdated += RecordController_VirtualChunkUpdated;
                    m_recScreenController.GlanceModeChunkColourChanged += m_recScreenController_GlanceModeChunkColourChanged;
                    m_recScreenController.Document.SectionsChanged += Document_SectionsChanged;
                    

                    // Glance mode's actions forward to the record screen's section break and chunk
                    // highlight actions.
                    SectionBreakAction.LinkedAction = m_recScreenController.InsertSectionBreakBtn;
                    ChunkColouringAction.LinkedAction = m_recScreenController.HighlightChunkAction;
                    UpdateScreen(false); // update UI to show current state
                }
            }
        }

        private bool CloseIfNotRecording()
        {
            // With no controller there is nothing to mirror, so true is returned without closing
            // the screen; false is returned only while recording.
            if (m_recScreenController == null) return true;
            if (m_recScreenController.RecordController.State != RecordController.RecordState.Recording)
            {
                GlanceModeScreen?.CloseGlanceMode();
                return true;
            }
            return false;
        }

        private void m_recScreenController_GlanceModeChunkColourChanged(object sender, EventArgs e)
        {
            UpdateChunkColourIndicator();
        }


        private void Document_SectionsChanged(object sender, ListChangedEventArgs<Model.Section> e)
        {
            if (!ScreenAttached) return;

            // Clearing the sections hides the section number, and it reappears once insertions
            // complete; other change types leave it as it is.
            if ( e.ChangeType == ListChangeType.Clear)
            {
                GlanceModeScreen.HideSectionNumberView();
            }
            else if (e.ChangeType == ListChangeType.InsertedItemsComplete)
            {   // show after first has been inserted
                GlanceModeScreen.ShowSectionNumberViewAnimated();
            }
        }
    }

}
