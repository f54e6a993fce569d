/*
 * Backs the template editor screen. It holds a working copy of one colour key, keeps the name
 * field and the colour list view in step with it, routes colour taps to a per-colour editor, and
 * checks the result before the screen closes. The screen and the colour list controller are both
 * held weakly. UpdateEditorState does nothing until a colour list controller is set, and runs
 * again whenever ColourKey or ColourListController is assigned. Colour edits come back through
 * HandleEditedColourKeyEntry and name edits through the name text controller. CanExit or
 * UpdateKeyToMinimumRequirements then decides whether the copy can be kept. OriginalColourKey lets
 * the name checks accept the name the template started with.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using AudioNote.Forms;

using AudioNote.Model;

using AudioNote.Util;
using AudioNote.Util.Prefs;

using AudioNote.Properties;



namespace AudioNote.Controller
{
    class EditColourTemplateController
    {
        /******************************
         *      Member Variables      *
         ******************************/

        WeakReference<ANColourListBase> m_weakColourListController;
        /// <summary>
        /// Weak, like the colour list reference above, so the editor keeps neither the screen nor
        /// the list view alive; every use goes through TryGetTarget.
        /// </summary>
        WeakReference<IEditColourTemplateScreen> m_weakOwner;
        /// <summary>
        /// Working copy being edited; the ColourKey setter stores a Clone of the assigned key
        /// rather than the key itself.
        /// </summary>
        ColourKey m_colourKey;
        bool m_isDefault;

        AbstractAction m_restoreBtn;

        /******************************
         *     Public Properties      *
         ******************************/

        public ColourKey ColourKey
        {
            get
            {
                return m_colourKey;
            }
            set
            {
                // Uses ColourKey's != operator; assigning the same key again skips both the clone
                // and the refresh.
                if (m_colourKey != value)
                {
                    m_colourKey = (ColourKey)value.Clone();
                    UpdateEditorState();
                }
            }
        }

        /// <summary>
        /// The key as it was before editing; only its Name is read here, by IsNameUnique.
        /// </summary>
        public ColourKey OriginalColourKey
        {
            get;
            set;
        }

        public bool IsDefault
        {
            get
            {
                return m_isDefault;
            }
            set
            {
                if (m_isDefault != value)
                {
                    m_isDefault = value;
                    // The screen is asked to update its buttons only when the value really
                    // changes.
                    UpdateButtonStates();
                }
            }
        }


        public ANTextViewController TemplateNameController
        {
            get;
            private set;
        }

        public ANReadOnlyTextViewController TemplateNameHelpController
        {
            get;
            private set;
        }

        public AbstractAction RestoreBtn
        {
            get { return m_restoreBtn; }
        }

        public ANColourListBase ColourListController
        {
            get
            {
                ANColourListBase controller = null;
                m_weakColourListController.TryGetTarget(out controller);
                return controller;
            }

            set
            {
                // Storing the target and then refreshing binds the current key to the new list
                // view and attaches the tap handlers.
                m_weakColourListController.SetTarget(value);
                UpdateEditorState();
            }
        }

        /******************************
         *    Public Methods          *
         ******************************/

        public EditColourTemplateController(IEditColourTemplateScreen owner)
        {
            if (owner == null) throw new ArgumentNullException("owner");
            m_weakOwner = new WeakReference<IEditColourTemplateScreen>(owner);
            m_weakColourListController = new WeakReference<ANColourListBase>(null);
            m_colourKey = new ColourKey();
            // OriginalColourKey and the working copy start as the same blank key, so its empty
            // name counts as the original name.
            OriginalColourKey = m_colourKey;

            m_restoreBtn = new AbstractAction();
            m_restoreBtn.ActionPerformed += RestoreBtn_ActionPerformed;

            TemplateNameHelpController = new ANReadOnlyTextViewController();
            TemplateNameController = new ANTextViewController();
            TemplateNameController.TextDidChange += TemplateNameController_TextDidChange;
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure, each showing its own
        /// notification: a non-blank key without a name, then a duplicate name, then a non-blank
        /// key with no chunk colour. A fully blank key passes when its name counts as unique, so an
        /// untouched new template can be left without a warning.
        /// </summary>
        public bool CanExit()
        {
            bool blank = IsBlank();

            // missing template name with colours
            if (!blank && String.IsNullOrEmpty(m_colourKey.Name))
            {
                AppControllerBase.SharedInstance.NotifyUser(LocStrings.TemplateMissingNameTitle,
                                                            String.Format(LocStrings.TemplateMissingNameText, m_colourKey.Name),
                                                            false,
                                                            AppControllerBase.NotificationPriorities.Default);
                return false;
            }

            // duplicate template name
            else if (!IsNameUnique())
            {
                AppControllerBase.SharedInstance.NotifyUser(LocStrings.DuplicateTemplateMsgTitle,
                                                            String.Format(LocStrings.DuplicateTemplateMsgText, m_colourKey.Name),
                                                            false,
                                                            AppControllerBase.NotificationPriorities.Default);
                return false;
            }
            // missing colours
            else if (!HasMinimumColours() && !blank)
            {
                AppControllerBase.SharedInstance.NotifyUser(LocStrings.TemplateMissingColoursMsgTitle,
                                                            LocStrings.TemplateMissingColoursMsgText,
                                                            false,
                                                            AppControllerBase.NotificationPriorities.Default);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repairs a non-blank key instead of rejecting it. An empty name becomes the current local
        /// time as text. A duplicate name gets the local time appended, so "Walk" clashing with an
        /// existing "Walk" becomes "Walk " followed by the time. A key without chunk colours gets
        /// one default entry.
        /// </summary>
        public void UpdateKeyToMinimumRequirements()
        {
            if (IsBlank())
            {
                return; // blank entries are left unchanged
            }
            else
            {
                // set name if not set
                if (String.IsNullOrEmpty(m_colourKey.Name))
                {
                    m_colourKey.Name = DateTime.Now.ToLocalTime().ToString();
                }
                // test for duplicate name
                if (!IsNameUnique())
                {
                    // combine name with date
                    m_colourKey.Name = String.Format("{0} {1}", m_colourKey.Name, DateTime.Now.ToLocalTime());
                }
                // test for minimum number of colours
                if (!HasMinimumColours())
                {
                    // assign black to first chunk colour
                    m_colourKey.ChunkColours.Add(new ColourKeyEntry());
                }
            }
        }

        /// <summary>
        /// Null entries are ignored, and so is the call once the screen has gone. Any colour type
        /// other than Chunk or Section throws ArgumentException.
        /// </summary>
        public void HandleEditedColourKeyEntry(ColourKeyEntry original, ColourKeyEntry edited, ColourKey.ColourType colType)
        {
            if (original == null || edited == null)
            {
                return;
            }
            IEditColourTemplateScreen owner = null;
            if (!(m_weakOwner.TryGetTarget(out owner)))
            {
                return;
            }

            if (colType != ColourKey.ColourType.Chunk &&
                colType != ColourKey.ColourType.Section)
            {
                throw new ArgumentException("ColourType_int missing or invalid");
            }


            PreferencesList<ColourKeyEntry> colourList = colType == ColourKey.ColourType.Chunk ? m_colourKey.ChunkColours :
                                                                                                 m_colourKey.SectionBGColours;
            // process edited colour
            bool updatedColour = colourList.Replace(original, edited);
            // An entry that Replace does not match is treated as new and appended to the chosen
            // list.
            if (!updatedColour) // Id wasn't found add it
            {
                colourList.Add(edited);
            }

            owner.NotifyDataSetChanged();
        }

        // update controls and screen elements to reflect the state of the controller
        private void UpdateEditorState()
        {
            ANColourListBase listController = null;
            // Returns both when the weak lookup fails and when the target is null, so editor state
            // is applied only while a list controller is attached.
            if (!(m_weakColourListController.TryGetTarget(out listController)) ||
                 listController == null)
            {
                return;
            }

            if (ColourKey.UserEditable)
            {
                // Removing before adding keeps each handler attached only once, because this
                // method runs on every ColourKey or ColourListController assignment.
                listController.SectionColourTapped -= ListViewController_SectionColourTapped;
                listController.ChunkColourTapped -= ListViewController_ChunkColourTapped;
                listController.AddChunkColourTapped -= ListViewController_AddChunkColourTapped;
                listController.AddSectionColourTapped -= ListViewController_AddSectionColourTapped;
                listController.SectionColourTapped += ListViewController_SectionColourTapped;
                listController.ChunkColourTapped += ListViewController_ChunkColourTapped;                
                listController.AddChunkColourTapped += ListViewController_AddChunkColourTapped;
                listController.AddSectionColourTapped += ListViewController_AddSectionColourTapped;
                listController.ShowAddNewChunkColour = true;
                listController.ShowAddNewSectionColour = true;
                // Predefined templates that are user-editable keep their colours editable but get
                // a fixed name.
                if (ColourKey.PreDefined)
                {
                    SetNameReadOnly();
                }
                else
                {
                    TemplateNameHelpController.Text = LocStrings.EditColourTemplateNameHelp;
                }
            }
            else
            { // id user editable false
                // Keys that are not user-editable get a read-only name, and this call attaches no
                // tap handlers for them.
                SetNameReadOnly();
            }

            // Restore is enabled only for predefined templates.
            RestoreBtn.Enabled = ColourKey.PreDefined;
            listController.ShowDefaultChunkColour = false;
            listController.ShowDefaultSectionColour = false;
            listController.ColourKey = m_colourKey;
            TemplateNameController.Text = m_colourKey.Name;
        }

        private void SetNameReadOnly()
        {
            TemplateNameController.ReadOnly = true;
            TemplateNameHelpController.Text = LocStrings.EditColourTemplateNameHelpReadOnly;
        }

        /// <summary>
        /// Starts from the full picker palette and removes each colour already in use. List.Remove
        /// drops only the first match, so a colour listed twice in the palette survives one use.
        /// </summary>
        private List<Color> GetPaletteWithoutUsedColours(ICollection<ColourKeyEntry> usedColours)
        {
            ColourPickerPalette palette = new ColourPickerPalette();
            List<Color> paletteList = new List<Color>(palette.Colours);
            foreach (var val in usedColours)
            {
                paletteList.Remove(val.Colour);
            }
            return paletteList;
        }

        private void StartEditor(ColourKey.ColourType type, ColourKeyEntry entry)
        {
            IEditColourTemplateScreen owner = null;
            if (!(m_weakOwner.TryGetTarget(out owner)))
            {
                return;
            }
            List<Color> availableColours = new List<Color>();
            if (type == ColourKey.ColourType.Section)
            {
                availableColours = GetPaletteWithoutUsedColours(m_colourKey.SectionBGColours);
            }
            else
            {
                availableColours = GetPaletteWithoutUsedColours(m_colourKey.ChunkColours);
            }
            // The tapped entry's own colour was removed as used, so it is put back first. For
            // example, a palette of red, green and blue, with green used and being edited, gives
            // green, red, blue. A null entry means a colour is being added, and a new
            // ColourKeyEntry is sent to the editor.
            if (entry != null)
            {
                availableColours.Insert(0, entry.Colour);
            }
            else
            {
                entry = new ColourKeyEntry();
            }
            owner.StartEditor(type, entry, availableColours);
        }

        private void ListViewController_SectionColourTapped(object sender, ANColourListBase.ColourListEventArgs e)
        {
            // Indexes outside the section colour list are ignored.
            if (e.ListIndex >= 0 && e.ListIndex < m_colourKey.SectionBGColours.Count)
            {
                StartEditor(ColourKey.ColourType.Section,
                            m_colourKey.SectionBGColours[e.ListIndex]);
            }
        }

        private void ListViewController_ChunkColourTapped(object sender, ANColourListBase.ColourListEventArgs e)
        {
            if (e.ListIndex >= 0 && e.ListIndex < m_colourKey.ChunkColours.Count)
            {
                StartEditor(ColourKey.ColourType.Chunk,
                            m_colourKey.ChunkColours[e.ListIndex]);
            }
        }

        private void ListViewController_AddChunkColourTapped(object sender, ANColourListBase.ColourListEventArgs e)
        {
            StartEditor(ColourKey.ColourType.Chunk, null);
        }

        private void ListViewController_AddSectionColourTapped(object sender, ANColourListBase.ColourListEventArgs e)
        {
            StartEditor(ColourKey.ColourType.Section, null);
        }

        private void TemplateNameController_TextDidChange(object sender, EventArgs e)
        {
            // List table updates are suspended while the name is written; with no list controller
            // attached, both steps are skipped.
            ColourListController?.TableUpdatesSuspended = true;
            m_colourKey.Name = TemplateNameController.Text;
            ColourListController?.TableUpdatesSuspended = false;
        }

        private void RestoreBtn_ActionPerformed(object sender, EventArgs e)
        {
            RestoreWithWarning();
        }

        private bool IsNameUnique()
        {
            // Keeping the original name is allowed even though that name is already in the
            // template list; any other name must not be found there. Example: editing "Walk" and
            // leaving its name gives true, while renaming it to an existing "Run" gives false.
            bool originalName = m_colourKey.Name == OriginalColourKey.Name;
            bool duplicateName = Preferences.SharedInstance.ColourTemplates.FindByName(m_colourKey.Name) >= 0;
            // a name is unique if the original was used or the name wasn't found in the test above
            return !(!originalName && duplicateName);
        }

        private bool HasMinimumColours()
        {
            // right now the only requirement is that the template have at least one chunk colour
            return m_colourKey.ChunkColours.Count > 0;
        }

        /// <summary>
        /// Blank means nothing has been entered yet: no chunk colours, no section colours and an
        /// empty name.
        /// </summary>
        public bool IsBlank()
        {
            return (m_colourKey.ChunkColours.Count == 0 &&
                    m_colourKey.SectionBGColours.Count == 0 &&
                    String.IsNullOrEmpty(m_colourKey.Name));
        }

        private async void RestoreWithWarning()
        {
            IEditColourTemplateScreen owner = null;
            if (!(m_weakOwner.TryGetTarget(out owner)))
            {
                return;
            }
            var result = await MobilePlatformUtilsBase.SharedInstance.ShowAlert(owner, 
                                                                                LocStrings.RestoreTemplateWarningTitle,
                                                                                LocStrings.RestoreTemplateWarningMsgText, 
                                                                                LocStrings.AlertBtnCancel, 
                                                                                LocStrings.AlertBtnOK,
                                                                                null);
            if (result == MobilePlatformUtilsBase.AlertButtonIndexes.Positive)
            {
                // Resets the working copy only after the user confirms with OK.
                Preferences.SharedInstance.ResetColourTemplate(m_colourKey);
            }
        }

        /// <summary>
        /// Forwarded to the screen while it still exists.
        /// </summary>
        private void UpdateButtonStates()
        {
            IEditColourTemplateScreen owner = null;
            if (!(m_weakOwner.TryGetTarget(out owner)))
            {
                return;
            }
            owner.UpdateButtonStates();
        }
    }
}
