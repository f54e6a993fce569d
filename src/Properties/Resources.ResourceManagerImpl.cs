/*
 * Exposes named text entries as static read-only properties, each fetching its value from
 * stringTable by a fixed string key. A nested ResourceManagerImpl does the same lookup for a name
 * supplied at run time. Both routes read the same table, so the property BtnNext and
 * GetString("BtnNext") return the same entry. No value is cached: every property read performs a
 * fresh lookup.
 */
namespace AudioNote.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal static partial class Resources {
        

        /// <summary>
        /// Each getter is an expression body, so the lookup runs on every access rather than once.
        /// The key literal, not the property name, decides which entry is read, so renaming a
        /// property keeps it reading the same key.
        /// </summary>
        public static string AudioPaneTimecode => stringTable["AudioPaneTimecode"];
        
        public static string HdrBtnToolTipDisplayTimecode => stringTable["HdrBtnToolTipDisplayTimecode"];
        
        public static string WarnFontNotSupported => stringTable["WarnFontNotSupported"];
        
        public static string ToolTipScrollToCursor => stringTable["ToolTipScrollToCursor"];
        
        public static string MenuItemPushText => stringTable["MenuItemPushText"];
        
        public static string MenuItemPushDisabled => stringTable["MenuItemPushDisabled"];
        
        /// <summary>
        /// A separate key from AudioPaneTimecode, so the blank and filled timecode texts are edited
        /// independently in the table.
        /// </summary>
        public static string AudioPaneBlankTimecode => stringTable["AudioPaneBlankTimecode"];

        /// <summary>
        /// The transcription import group covers a menu item, dialog title, file filter, progress
        /// text, undo description and two error texts. ErrImportingTranscriptionFormat is its own
        /// key, separate from ErrImportingTranscription.
        /// </summary>
        public static string MenuItemImportTranscription => stringTable["MenuItemImportTranscription"];
        
        public static string TitleImportTranscription => stringTable["TitleImportTranscription"];

        /// <summary>
        /// Filter entries come back as raw table text. Any filter syntax they carry is not checked
        /// here.
        /// </summary>
        public static string FilterJsonFiles => stringTable["FilterJsonFiles"];
        
        public static string OpImportingTranscription => stringTable["OpImportingTranscription"];
        
        public static string UndoDescImportTranscription => stringTable["UndoDescImportTranscription"];
        
        public static string ErrImportingTranscription => stringTable["ErrImportingTranscription"];

        public static string ErrImportingTranscriptionFormat => stringTable["ErrImportingTranscriptionFormat"];

        /// <summary>
        /// The maximise state has only a tooltip key, while the minimise state has both a text and
        /// a tooltip key.
        /// </summary>
        public static string HomeTabMaximiseTooltip => stringTable["HomeTabMaximiseTooltip"];

        public static string HomeTabMinimiseText => stringTable["HomeTabMinimiseText"];

        public static string HomeTabMinimiseTooltip => stringTable["HomeTabMinimiseTooltip"];

        public static string DragonTranscriptionNotSupported => stringTable["DragonTranscriptionNotSupported"];

        public static string MenuItemPlaybackMono => stringTable["MenuItemPlaybackMono"];

        public static string MenuItemFindText => stringTable["MenuItemFindText"];

        /// <summary>
        /// Each of the three search scopes (active, all and open documents) has two keys, a label
        /// and a watermark, stored as separate table entries.
        /// </summary>
        public static string FindInActiveDocument => stringTable["FindInActiveDocument"];

        public static string FindInActiveDocumentWatermark => stringTable["FindInActiveDocumentWatermark"];

        public static string FindInAllDocuments => stringTable["FindInAllDocuments"];

        public static string FindInAllDocumentsWatermark => stringTable["FindInAllDocumentsWatermark"];

        public static string FindInOpenDocuments => stringTable["FindInOpenDocuments"];

        public static string FindInOpenDocumentsWatermark => stringTable["FindInOpenDocumentsWatermark"];
        
        public static string ToolTipToolbarBtnFindNext => stringTable["ToolTipToolbarBtnFindNext"];

        public static string ToolTipToolbarBtnFindPrevious => stringTable["ToolTipToolbarBtnFindPrevious"];

        /// <summary>
        /// URL values are looked up like any other text, so changing a link target means editing
        /// the table entry, not this code. The getter does not parse the value into a URI.
        /// </summary>
        public static string URLUsageData => stringTable["URLUsageData"];

        public static string ErrUsageData => stringTable["ErrUsageData"];

        public static string URLRegisterUsage => stringTable["URLRegisterUsage"];

        public static string StatusRecordSetting => stringTable["StatusRecordSetting"];

        /// <summary>
        /// The overflow entry and the toolbar entry for download are separate keys, so their
        /// captions can differ.
        /// </summary>
        public static string OverflowItemDownload => stringTable["OverflowItemDownload"];

        public static string ToolbarItemDownload => stringTable["ToolbarItemDownload"];

        public static string MenuItemImportIntoNewProject => stringTable["MenuItemImportIntoNewProject"];
        public static string MenuItemHeadingImportInto => stringTable["MenuItemHeadingImportInto"];
        /// <summary>
        /// Close, close all and close other each have their own key in the tab context menu.
        /// </summary>
        public static string TabContextMenuItemClose => stringTable["TabContextMenuItemClose"];

        public static string TabContextMenuItemCloseAll => stringTable["TabContextMenuItemCloseAll"];

        public static string TabContextMenuItemCloseOther => stringTable["TabContextMenuItemCloseOther"];
        
        public static string TitleBasicFileManagerTab => stringTable["TitleBasicFileManagerTab"];
        
        public static string MenuItemHighCut => stringTable["MenuItemHighCut"];
        public static string MenuItemThinner => stringTable["MenuItemThinner"];

        /// <summary>
        /// A separate tooltip key for scroll-to-cursor during recording, distinct from
        /// ToolTipScrollToCursor, so the two states can carry different text.
        /// </summary>
        public static string ToolTipScrollToCursorDuringRecording => stringTable["ToolTipScrollToCursorDuringRecording"];
        
        /// <summary>
        /// Returned as raw text. This getter compiles and validates nothing, so whatever pattern
        /// syntax the entry holds is interpreted only where it is used.
        /// </summary>
        public static string FileNameRecordedRegex => stringTable["FileNameRecordedRegex"];
        
        public static string KeyDescDefaultTextColour => stringTable["KeyDescDefaultTextColour"];
        
        public static string KeyDescTextColour => stringTable["KeyDescTextColour"];
        
        public static string TitlePortableDevices => stringTable["TitlePortableDevices"];
        
        /// <summary>
        /// Singular and plural forms are separate keys (ConfirmDeleteFile/ConfirmDeleteFiles,
        /// ErrUnableToCopyFile/ErrUnableToCopyFiles). Choosing between them by item count does not
        /// happen here.
        /// </summary>
        public static string ConfirmDeleteFile => stringTable["ConfirmDeleteFile"];

        public static string ConfirmDeleteFiles => stringTable["ConfirmDeleteFiles"];

        public static string ErrDeletingFile => stringTable["ErrDeletingFile"];

        public static string StatusSearchingForAudioFiles => stringTable["StatusSearchingForAudioFiles"];

        public static string ErrUnableToCopyFile => stringTable["ErrUnableToCopyFile"];
        
        public static string ErrUnableToCopyFiles => stringTable["ErrUnableToCopyFiles"];

        public static string TitleCopyingFiles => stringTable["TitleCopyingFiles"];

        public static string TitleDeleteFiles => stringTable["TitleDeleteFiles"];
        
        /// <summary>
        /// Mac-specific information and file filter texts have their own keys, separate from the
        /// general filters.
        /// </summary>
        public static string InfoMacPortableDevsLimitations => stringTable["InfoMacPortableDevsLimitations"];

        public static string FilterRTFDFilesMac => stringTable["FilterRTFDFilesMac"];

        public static string FilterRTFFilesMac => stringTable["FilterRTFFilesMac"];

        public static string BtnLocate => stringTable["BtnLocate"];

        /// <summary>
        /// The missing-audio-file error and its title are separate keys, used with the BtnLocate
        /// caption above.
        /// </summary>
        public static string ErrMissingAudioFile => stringTable["ErrMissingAudioFile"];

        public static string TitleMissingAudioFile => stringTable["TitleMissingAudioFile"];
        
        public static string ToolTipToolbarBtnRecordDefault => stringTable["ToolTipToolbarBtnRecordDefault"];

        public static string ErrFileNotFound => stringTable["ErrFileNotFound"];

        /// <summary>
        /// Side panel commands and tooltips come in matching pairs. Each SidePanelCmd key (copy
        /// slide text to the reference pane, copy it to the text pane, create link, remove link)
        /// has a ToolTipSidePanel key for the same action.
        /// </summary>
        public static string SidePanelCmdCopySlideTextToRefPane => stringTable["SidePanelCmdCopySlideTextToRefPane"];
        
        public static string SidePanelCmdCopySlideTextToTextPane => stringTable["SidePanelCmdCopySlideTextToTextPane"];

        public static string ToolTipSidePanelCopySlideTextToRefPane => stringTable["ToolTipSidePanelCopySlideTextToRefPane"];

        public static string ToolTipSidePanelCopySlideTextToTextPane => stringTable["ToolTipSidePanelCopySlideTextToTextPane"];

        public static string ToolTipScrCapBtnCurSection => stringTable["ToolTipScrCapBtnCurSection"];

        public static string ToolTipScrCapBtnNewSection => stringTable["ToolTipScrCapBtnNewSection"];
        
        public static string HdrBtnToolTipShowHideLinks => stringTable["HdrBtnToolTipShowHideLinks"];

        public static string UndoDescCreateLink => stringTable["UndoDescCreateLink"];

        public static string SidePanelCmdCreateLink => stringTable["SidePanelCmdCreateLink"];

        public static string SidePanelCmdRemoveLink => stringTable["SidePanelCmdRemoveLink"];

        public static string ToolTipSidePanelCreateLink => stringTable["ToolTipSidePanelCreateLink"];

        public static string ToolTipSidePanelRemoveLink => stringTable["ToolTipSidePanelRemoveLink"];

        public static string UndoDescDeleteSectionScribble => stringTable["UndoDescDeleteSectionScribble"];

        public static string UndoDescPasteImageAndScribble => stringTable["UndoDescPasteImageAndScribble"];

        /// <summary>
        /// Button captions for keeping or removing a shortcut, followed by the title and message
        /// for hiding the learn banner.
        /// </summary>
        public static string BtnKeepShortcut => stringTable["BtnKeepShortcut"];

        public static string BtnRemoveShortcut => stringTable["BtnRemoveShortcut"];

        public static string MsgHideLearnBanner => stringTable["MsgHideLearnBanner"];

        public static string TitleHideLearnBanner => stringTable["TitleHideLearnBanner"];

        /// <summary>
        /// Export menu items, then the dialog title, warning, follow-up message and prompt used in
        /// the transcription export flow.
        /// </summary>
        public static string MenuItemExportAudioBySectionColour => stringTable["MenuItemExportAudioBySectionColour"];

        public static string MenuItemExportAudioForTranscription => stringTable["MenuItemExportAudioForTranscription"];

        public static string MenuItemExportAudioFromSelectedSections => stringTable["MenuItemExportAudioFromSelectedSections"];

        public static string MenuItemExportToSpeechmatics => stringTable["MenuItemExportToSpeechmatics"];

        public static string TitleExportAudioForTranscriptionDialog => stringTable["TitleExportAudioForTranscriptionDialog"];

        public static string WarnTranscriptionExportChunksSelected => stringTable["WarnTranscriptionExportChunksSelected"];

        public static string MsgNowGetAudioTranscribed => stringTable["MsgNowGetAudioTranscribed"];

        public static string TitleNowGetAudioTranscribed => stringTable["TitleNowGetAudioTranscribed"];

        public static string PromptExportAudioFromSectionColours => stringTable["PromptExportAudioFromSectionColours"];

        public static string MenuItemExportToTranscription => stringTable["MenuItemExportToTranscription"];

        /// <summary>
        /// The extension and filters are returned as stored text. Nothing here adds a dot or a
        /// wildcard pattern.
        /// </summary>
        public static string FileExtensionTranscriptionAudio => stringTable["FileExtensionTranscriptionAudio"];

        public static string FilterTRSCFiles => stringTable["FilterTRSCFiles"];

        public static string ErrImportingText => stringTable["ErrImportingText"];

        public static string WarnEmptyTextImport => stringTable["WarnEmptyTextImport"];

        public static string WarnNoWord => stringTable["WarnNoWord"];

        public static string URLTranscriptionService => stringTable["URLTranscriptionService"];

        public static string WarnProjectEditedSinceTranscriptionExport => stringTable["WarnProjectEditedSinceTranscriptionExport"];

        /// <summary>
        /// Accessibility names, one key for each of the four panes and one for the separator
        /// between panes.
        /// </summary>
        public static string AudioPaneAccessibilityName => stringTable["AudioPaneAccessibilityName"];

        public static string ImagesPaneAccessibilityName => stringTable["ImagesPaneAccessibilityName"];

        public static string ReferencePaneAccessibilityName => stringTable["ReferencePaneAccessibilityName"];

        public static string TextPaneAccessibilityName => stringTable["TextPaneAccessibilityName"];

        public static string PaneSeparatorAccessibilityName => stringTable["PaneSeparatorAccessibilityName"];

        public static string WarnNoKeynote => stringTable["WarnNoKeynote"];

        public static string FilterKeynote => stringTable["FilterKeynote"];
        
        public static string FilterTranscriptFiles => stringTable["FilterTranscriptFiles"];

        public static string WarnIncorrectTranscriptionFormat => stringTable["WarnIncorrectTranscriptionFormat"];
        
        /// <summary>
        /// Keys for the new-feature popover: dismiss button, heading, learn-more link, message and
        /// the URL that link points to.
        /// </summary>
        public static string PopoverButtonNewFeatureDismiss => stringTable["PopoverButtonNewFeatureDismiss"];

        public static string PopoverHeadingNewFeature => stringTable["PopoverHeadingNewFeature"];

        public static string PopoverLinkNewFeatureLearnMore => stringTable["PopoverLinkNewFeatureLearnMore"];

        public static string PopoverMessageTextAudioLinking => stringTable["PopoverMessageTextAudioLinking"];

        public static string URLLearnMoreContentLinking => stringTable["URLLearnMoreContentLinking"];

        /// <summary>
        /// Keys for the survey dialog: its title, question and confirmation headings and messages,
        /// and its buttons.
        /// </summary>
        public static string BtnPilotSurveyLater => stringTable["BtnPilotSurveyLater"];

        public static string HeadingPilotSurveyQuestion => stringTable["HeadingPilotSurveyQuestion"];
        
        public static string MsgPilotSurveyQuestion => stringTable["MsgPilotSurveyQuestion"];
        
        public static string TitlePilotSurveyDialog => stringTable["TitlePilotSurveyDialog"];
        
        public static string BtnContinue => stringTable["BtnContinue"];
        
        public static string BtnPilotSurveyChangeAnswer => stringTable["BtnPilotSurveyChangeAnswer"];

        public static string HeadingPilotSurveyConfirmation => stringTable["HeadingPilotSurveyConfirmation"];

        public static string MsgPilotSurveyConfirmation => stringTable["MsgPilotSurveyConfirmation"];

        /// <summary>
        /// BtnNext and PopoverButtonNext are separate keys, so the dialog and popover Next captions
        /// can differ even if the table holds the same text.
        /// </summary>
        public static string BtnNext => stringTable["BtnNext"];
        
        public static string PopoverButtonNext => stringTable["PopoverButtonNext"];
        
        public static string TextHomeTabLearnTabPopover => stringTable["TextHomeTabLearnTabPopover"];
        
        /// <summary>
        /// Audio file problems: a zero-length file, too little audio to save, and the two failures
        /// when reading a file's duration.
        /// </summary>
        public static string ErrZeroLengthAudioFile => stringTable["ErrZeroLengthAudioFile"];
        
        public static string InfoNotEnoughAudioToSave => stringTable["InfoNotEnoughAudioToSave"];

        public static string ErrReadingAudioFileDuration => stringTable["ErrReadingAudioFileDuration"];

        public static string ErrOpeningAudioFileToReadDuration => stringTable["ErrOpeningAudioFileToReadDuration"];

        /// <summary>
        /// A wrapper with no fields of its own. Unlike the static properties, it is used through an
        /// instance.
        /// </summary>
        public class ResourceManagerImpl {
            /// <summary>
            /// Resolves a name chosen at run time against the same stringTable the properties use,
            /// so any property's key works here too. What happens for a name missing from the table
            /// is decided by stringTable's indexer, not by this method.
            /// </summary>
            public string GetString(string stringName) {
                return Resources.stringTable[stringName];
            }
        }
    }
}
