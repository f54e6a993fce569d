/*
 * Drives the colour template list screen. It tracks which rows are selected, shows or hides the
 * new, copy and delete actions to match that selection, and applies edits, copies and deletions to
 * the shared template list in Preferences. The screen is held through a weak reference, so each
 * entry point first checks that the screen still exists and does nothing if it has gone. Selection
 * changes pass through ListItemSelectionChanged into UpdateButtonStates. The copy and delete
 * handlers ask for confirmation with an alert, change the templates, and then ask the screen to
 * refresh. Row positions are used directly as indexes into the shared template list, so the rows
 * and the list must stay in the same order.
 */
using System;
using System.Collections.Generic;

using AudioNote.Forms;

using AudioNote.Model;

using AudioNote.Util;
using AudioNote.Util.Prefs;

using AudioNote.Properties;

namespace AudioNote.Controller
{
    class ColourTemplatesViewController
    {
        /******************************
         *      Member Variables      *
         ******************************/

        private WeakReference<IColourTemplatesScreen> m_weakOwner;

        AbstractAction m_newTemplateBtn;
        AbstractAction m_deleteBtn;
        AbstractAction m_copyBtn;
        /// <summary>
        /// Row positions of the selected items, in the order they were selected; the list is sorted
        /// only when deleting.
        /// </summary>
        List<int> m_selectedItemPositions = new List<int>();
        /// <summary>
        /// Number of selected rows whose templates IsDeletable rejects; compared with the selection
        /// count to decide whether delete is offered.
        /// </summary>
        int m_disabledSelectedCount;

        /******************************
         *     Public Properties      *
         ******************************/

        public AbstractAction NewTemplateBtn
        {
            get { return m_newTemplateBtn; }
        }

        public AbstractAction CopyBtn
        {
            get { return m_copyBtn; }
        }

        public AbstractAction DeleteBtn
        {
            get { return m_deleteBtn; }
        }

        /******************************
         *         Public Methods     *
         ******************************/

        public ColourTemplatesViewController(IColourTemplatesScreen parent)
        {
            if (parent == null) throw new ArgumentNullException("parent");
            m_weakOwner = new WeakReference<IColourTemplatesScreen>(parent);
            m_disabledSelectedCount = 0;

            m_newTemplateBtn = new AbstractAction();
            m_newTemplateBtn.ActionPerformed += NewTemplateBtn_ActionPerformed;

            m_deleteBtn = new AbstractAction();
            m_deleteBtn.ActionPerformed += DeleteBtn_ActionPerformed;

            m_copyBtn = new AbstractAction();
            m_copyBtn.ActionPerformed += CopyBtn_ActionPerformed;

            // Nothing is selected at construction, so copy and delete start hidden; the new
            // template action is left as AbstractAction constructs it.
            SetButtonEnableStateForPlatform(m_deleteBtn, false);
            SetButtonEnableStateForPlatform(m_copyBtn, false);
        }

        /// <summary>
        /// Opens the editor on the template shown at the tapped row; nothing happens if the screen
        /// has gone.
        /// </summary>
        public void ListItemClicked(int position)
        {
            IColourTemplatesScreen owner = null;
            if (m_weakOwner.TryGetTarget(out owner))
            {
                ColourKey listItem = owner.GetListItem(position);
                owner.StartEditor(listItem);
            }
        }

        public void ClearSelection()
        {
            m_selectedItemPositions.Clear();
            m_disabledSelectedCount = 0;
            UpdateButtonStates();
        }

        public void ListItemSelectionChanged(int position, bool selected)
        {
            if (selected)
            {
                // Deletability is checked on both select and deselect, so the disabled count rises
                // and falls for the same rows, as long as the template at that position does not
                // change in between.
                if (!IsDeletable(position))
                {
                    ++m_disabledSelectedCount;
                }
                m_selectedItemPositions.Add(position);
            }
            else
            {
                if (!IsDeletable(position))
                {
                    --m_disabledSelectedCount;
                }
                m_selectedItemPositions.Remove(position);
            }
            UpdateButtonStates();
        }

        /// <summary>
        /// Applies the editor's result: edited replaces original, or is appended when Replace finds
        /// no match. When setAsDefault is set, the template is found again by name and made the
        /// default. A null edited leaves the list unchanged but can still make original the
        /// default.
        /// </summary>
        public void HandleEditedTemplate(ColourKey original, ColourKey edited, bool setAsDefault)
        {
            IColourTemplatesScreen owner = null;
            if (!(m_weakOwner.TryGetTarget(out owner)))
            {
                return;
            }

            // process edited colour key
            ColourTemplateList templates = Preferences.SharedInstance.ColourTemplates;
            if (edited != null)
            {
                bool updatedTemplate = templates.Replace(original, edited);
                // handle the case where Id isn't found in the list
                if (!updatedTemplate)
                {
                    templates.Add(edited);
                }
            }

            if (setAsDefault)
            {
                // -1 means the name was not found; in that case the default template stays as it
                // was.
                int defaultIndex = -1;
                if (edited == null)
                {
                    defaultIndex = templates.FindByName(original.Name);
                }
                else
                {
                    defaultIndex = templates.FindByName(edited.Name);
                }
                if (defaultIndex >= 0)
                {
                    templates.DefaultTemplate = templates[defaultIndex];
                }
            }

            owner.NotifyDataSetChanged();
        }

        /******************************
         *    UI Event Handlers       *
         ******************************/

        private void NewTemplateBtn_ActionPerformed(object sender, EventArgs e)
        {
            CreateNewTemplate();
        }

        private void CopyBtn_ActionPerformed(object sender, EventArgs e)
        {
            HandleMultipleTemplateCopy();
        }

        private void DeleteBtn_ActionPerformed(object sender, EventArgs e)
        {
            HandleMultipleTemplateDelete();
        }

        /******************************
         *    Private Methods        *
         ******************************/

        private void CreateNewTemplate()
        {
            IColourTemplatesScreen owner = null;
            if (m_weakOwner.TryGetTarget(out owner))
            {
                ColourKey blankKey = new ColourKey();
                owner.StartEditor(blankKey);
            }
        }

        /// <summary>
        /// async void so it can run from the button handler. The alert is awaited without blocking,
        /// and the screen reference taken before the await is reused after it.
        /// </summary>
        private async void HandleMultipleTemplateCopy()
        {
            IColourTemplatesScreen owner = null;
            if (!(m_weakOwner.TryGetTarget(out owner)))
            {
                return;
            }
            var result = await MobilePlatformUtilsBase.SharedInstance.ShowAlert(owner,
                                                                                LocStrings.AlertTitleCopyColourTemplates, 
                                                                                LocStrings.AlertMessageCopyColourTemplates, 
                                                                                LocStrings.AlertBtnCancel, 
                                                                                LocStrings.AlertBtnOK,
                                                                                null);
            // Only the OK button copies; any other result leaves the templates and the selection
            // unchanged.
            if (result == MobilePlatformUtilsBase.AlertButtonIndexes.Positive)
            {
                foreach (var position in m_selectedItemPositions)
                {
                    if (position >= 0)
                    {
                        // Each copy is cloned from its row and gets a suffix formatted from the
                        // current time. It is marked user-editable and not predefined, so
                        // IsDeletable accepts it later.
                        ColourKey templateToCopy = (ColourKey)owner.GetListItem(position).Clone();
                        templateToCopy.Name += String.Format(LocStrings.CopySuffix, DateTime.Now);
                        templateToCopy.PreDefined = false;
                        templateToCopy.UserEditable = true;

                        Preferences.SharedInstance.ColourTemplates.Add(templateToCopy);
                    }
                }
                owner.NotifyDataSetChanged();
            }

        }

        private async void HandleMultipleTemplateDelete()
        {
            IColourTemplatesScreen owner = null;
            if (!(m_weakOwner.TryGetTarget(out owner)))
            {
                return;
            }
            var result = await MobilePlatformUtilsBase.SharedInstance.ShowAlert(owner,
                                                                                LocStrings.AlertTitleDeleteColourTemplates, 
                                                                                LocStrings.AlertMessageDeleteColourTemplates, 
                                                                                LocStrings.AlertBtnCancel,
                                                                                LocStrings.AlertBtnOK,
                                                                                null);
            if (result == MobilePlatformUtilsBase.AlertButtonIndexes.Positive)
            {
                ColourTemplateList templates = Preferences.SharedInstance.ColourTemplates;
                // Removing from the highest position down keeps the lower positions valid. With
                // selection {5, 2}, sorting gives {2, 5}; removing 5 first leaves index 2 on the
                // same template, whereas removing 2 first would shift the template at 5 to 4.
                m_selectedItemPositions.Sort();
                for (int i = m_selectedItemPositions.Count - 1; i >= 0; --i)
                {
                    int position = m_selectedItemPositions[i];
                    // Selected templates that are not deletable are skipped, and the rest are
                    // still removed.
                    if (IsDeletable(position))
                    {
                        templates.RemoveAt(position);
                    }
                }

                owner.NotifyDataSetChanged();
                // Selection mode ends only after a confirmed delete; cancelling keeps the
                // selection.
                owner.FinishSelectionMode();
            }
        }

        /// <summary>
        /// True when no deletable item is selected, including an empty selection (0 == 0). Example:
        /// 3 selected with 1 disabled gives 1 != 3, so delete is shown.
        /// </summary>
        private bool OnlyDisabledSelected()
        {
            return m_disabledSelectedCount == m_selectedItemPositions.Count;
        }

        /// <summary>
        /// A template is deletable only if it is user-editable and not predefined. position indexes
        /// the shared Preferences list directly, so it must be in range.
        /// </summary>
        private bool IsDeletable(int position)
        {
            ColourKey template = Preferences.SharedInstance.ColourTemplates[position];
            return template.UserEditable && !template.PreDefined;
        }

        /// <summary>
        /// New template is offered only when nothing is selected, copy only when something is, and
        /// delete only when at least one selected template is deletable.
        /// </summary>
        private void UpdateButtonStates()
        {

            if (OnlyDisabledSelected())
            {
                SetButtonEnableStateForPlatform(DeleteBtn, false);
            }
            else
            {
                SetButtonEnableStateForPlatform(DeleteBtn, true);
            }

            if (m_selectedItemPositions.Count > 0)
            {   // there are selected items
                SetButtonEnableStateForPlatform(CopyBtn, true);
                SetButtonEnableStateForPlatform(NewTemplateBtn, false);
            }
            else
            {   // there are no selected items
                SetButtonEnableStateForPlatform(NewTemplateBtn, true);
                SetButtonEnableStateForPlatform(CopyBtn, false);
            }
        }

        /// <summary>
        /// Disabled actions are also hidden, so the screen shows only actions that can run.
        /// </summary>
        private void SetButtonEnableStateForPlatform(AbstractAction action, bool enabled)
        {
            action.Enabled = enabled;
            action.Visible = enabled;
        }
    }
}
