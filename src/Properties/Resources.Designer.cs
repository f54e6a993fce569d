namespace AudioNote.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal static partial class Resources {
        
        private static global::System.Collections.Generic.Dictionary<string, string> stringTable;
        
        private static global::AudioNote.Properties.Resources.ResourceManagerImpl resourceMgr;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::AudioNote.Properties.Resources.ResourceManagerImpl ResourceManager {
            get {
		return resourceMgr;
            }
        }
        
        public static string WarnNoPowerPoint {
            get {
                return Resources.stringTable["WarnNoPowerPoint"];
            }
        }
        
        public static string ToolbarLabelChunkColoursMac {
            get {
                return Resources.stringTable["ToolbarLabelChunkColoursMac"];
            }
        }
        
        public static string StatusLabelVisible {
            get {
                return Resources.stringTable["StatusLabelVisible"];
            }
        }
        
        public static string TitleImportImages {
            get {
                return Resources.stringTable["TitleImportImages"];
            }
        }
        
        public static string InfoFilesRecovered2S {
            get {
                return Resources.stringTable["InfoFilesRecovered2S"];
            }
        }
        
        public static string WarnMergeSectionsWithImages {
            get {
                return Resources.stringTable["WarnMergeSectionsWithImages"];
            }
        }
        
        public static string ToolTipToolbarBtnUndoWithDescription {
            get {
                return Resources.stringTable["ToolTipToolbarBtnUndoWithDescription"];
            }
        }
        
        public static string ErrCheckingForUpdates {
            get {
                return Resources.stringTable["ErrCheckingForUpdates"];
            }
        }
        
        public static string MenuItemTextHeadingOutputDevices {
            get {
                return Resources.stringTable["MenuItemTextHeadingOutputDevices"];
            }
        }
        
        public static string ToolTipSidePanelCheckSpelling {
            get {
                return Resources.stringTable["ToolTipSidePanelCheckSpelling"];
            }
        }
        
        public static string ToolTipSidePanelSubscript {
            get {
                return Resources.stringTable["ToolTipSidePanelSubscript"];
            }
        }
        
        public static string DragonInactive {
            get {
                return Resources.stringTable["DragonInactive"];
            }
        }
        
        public static string ErrNetLicUnknownError {
            get {
                return Resources.stringTable["ErrNetLicUnknownError"];
            }
        }
        
        public static string ToolbarItemExport {
            get {
                return Resources.stringTable["ToolbarItemExport"];
            }
        }
        
        public static string OverflowItemStop {
            get {
                return Resources.stringTable["OverflowItemStop"];
            }
        }
        
        public static string ErrCLIActivationNotSupported {
            get {
                return Resources.stringTable["ErrCLIActivationNotSupported"];
            }
        }
        
        public static string HdrAudio {
            get {
                return Resources.stringTable["HdrAudio"];
            }
        }
        
        public static string WarnNoAudioToExport {
            get {
                return Resources.stringTable["WarnNoAudioToExport"];
            }
        }
        
        public static string MenuItemOpenProject {
            get {
                return Resources.stringTable["MenuItemOpenProject"];
            }
        }
        
        public static string BtnIgnore {
            get {
                return Resources.stringTable["BtnIgnore"];
            }
        }
        
        public static string MenuItemNewFromVideo {
            get {
                return Resources.stringTable["MenuItemNewFromVideo"];
            }
        }
        
        public static string ErrPowerPointBusy {
            get {
                return Resources.stringTable["ErrPowerPointBusy"];
            }
        }
        
        public static string FilterJPEGFiles {
            get {
                return Resources.stringTable["FilterJPEGFiles"];
            }
        }
        
        public static string FilterUserDictionary {
            get {
                return Resources.stringTable["FilterUserDictionary"];
            }
        }
        
        public static string TitleEmbeddingAudio {
            get {
                return Resources.stringTable["TitleEmbeddingAudio"];
            }
        }
        
        public static string ToolTipSidePanelStrikethrough {
            get {
                return Resources.stringTable["ToolTipSidePanelStrikethrough"];
            }
        }
        
        public static string OverflowItemRename {
            get {
                return Resources.stringTable["OverflowItemRename"];
            }
        }
        
        public static string MenuItemExportText {
            get {
                return Resources.stringTable["MenuItemExportText"];
            }
        }
        
        public static string ErrCLIInvalidLicenceKey {
            get {
                return Resources.stringTable["ErrCLIInvalidLicenceKey"];
            }
        }
        
        public static string FmtANT {
            get {
                return Resources.stringTable["FmtANT"];
            }
        }
        
        public static string ToolTipToolbarBtnSearch {
            get {
                return Resources.stringTable["ToolTipToolbarBtnSearch"];
            }
        }
        
        public static string ErrFutureFileFormat {
            get {
                return Resources.stringTable["ErrFutureFileFormat"];
            }
        }
        
        public static string ToolTipToolbarBtnTransfer {
            get {
                return Resources.stringTable["ToolTipToolbarBtnTransfer"];
            }
        }
        
        public static string MenuItemTextHide {
            get {
                return Resources.stringTable["MenuItemTextHide"];
            }
        }
        
        public static string UndoDescConvertToLinked {
            get {
                return Resources.stringTable["UndoDescConvertToLinked"];
            }
        }
        
        public static string ToolbarItemTextToSpeech {
            get {
                return Resources.stringTable["ToolbarItemTextToSpeech"];
            }
        }
        
        public static string StatusLabelCursor {
            get {
                return Resources.stringTable["StatusLabelCursor"];
            }
        }
        
        public static string TitleUpdateCheckFailed {
            get {
                return Resources.stringTable["TitleUpdateCheckFailed"];
            }
        }
        
        public static string BtnAbort {
            get {
                return Resources.stringTable["BtnAbort"];
            }
        }
        
        public static string ToolTipSidePanelSplitSegment {
            get {
                return Resources.stringTable["ToolTipSidePanelSplitSegment"];
            }
        }
        
        public static string ErrPlayingAudio {
            get {
                return Resources.stringTable["ErrPlayingAudio"];
            }
        }
        
        public static string ErrWriteFailed {
            get {
                return Resources.stringTable["ErrWriteFailed"];
            }
        }
        
        public static string MenuItemEditColourKey {
            get {
                return Resources.stringTable["MenuItemEditColourKey"];
            }
        }
        
        public static string ToolTipToolbarBtnTools {
            get {
                return Resources.stringTable["ToolTipToolbarBtnTools"];
            }
        }
        
        public static string WarnLostClipboardData {
            get {
                return Resources.stringTable["WarnLostClipboardData"];
            }
        }
        
        public static string MenuItemTextColour {
            get {
                return Resources.stringTable["MenuItemTextColour"];
            }
        }
        
        public static string ToolTipToolbarBtnRemoveSectionBreak {
            get {
                return Resources.stringTable["ToolTipToolbarBtnRemoveSectionBreak"];
            }
        }
        
        public static string FilterBMPFiles {
            get {
                return Resources.stringTable["FilterBMPFiles"];
            }
        }
        
        public static string ErrCopyingAudio {
            get {
                return Resources.stringTable["ErrCopyingAudio"];
            }
        }
        
        public static string TitleExportVideo {
            get {
                return Resources.stringTable["TitleExportVideo"];
            }
        }
        
        public static string TextPresCapNoTab {
            get {
                return Resources.stringTable["TextPresCapNoTab"];
            }
        }
        
        public static string PromptExtractChunkColours {
            get {
                return Resources.stringTable["PromptExtractChunkColours"];
            }
        }
        
        public static string HdrNotes {
            get {
                return Resources.stringTable["HdrNotes"];
            }
        }
        
        public static string PromptSelectRecordingsFolder {
            get {
                return Resources.stringTable["PromptSelectRecordingsFolder"];
            }
        }
        
        public static string ListGroupImportedKey {
            get {
                return Resources.stringTable["ListGroupImportedKey"];
            }
        }
        
        public static string OverflowItemCaptureScreen {
            get {
                return Resources.stringTable["OverflowItemCaptureScreen"];
            }
        }
        
        public static string SidePanelCmdContColouring {
            get {
                return Resources.stringTable["SidePanelCmdContColouring"];
            }
        }
        
        public static string MenuItemTextCopyTo {
            get {
                return Resources.stringTable["MenuItemTextCopyTo"];
            }
        }
        
        public static string ErrWritingToFile {
            get {
                return Resources.stringTable["ErrWritingToFile"];
            }
        }
        
        public static string MenuItemExtractSections {
            get {
                return Resources.stringTable["MenuItemExtractSections"];
            }
        }
        
        public static string TitleExtractingAudio {
            get {
                return Resources.stringTable["TitleExtractingAudio"];
            }
        }
        
        public static string MsgLicenceKeyChanged {
            get {
                return Resources.stringTable["MsgLicenceKeyChanged"];
            }
        }
        
        public static string MenuItemImportImages {
            get {
                return Resources.stringTable["MenuItemImportImages"];
            }
        }
        
        public static string ToolTipToolbarBtnShowAudioPane {
            get {
                return Resources.stringTable["ToolTipToolbarBtnShowAudioPane"];
            }
        }
        
        public static string ToolTipToolbarBtnDecreaseVolume {
            get {
                return Resources.stringTable["ToolTipToolbarBtnDecreaseVolume"];
            }
        }
        
        public static string ToolbarItemNew {
            get {
                return Resources.stringTable["ToolbarItemNew"];
            }
        }
        
        public static string ToolbarItemRevealInShell {
            get {
                return Resources.stringTable["ToolbarItemRevealInShell"];
            }
        }
        
        public static string MenuItemImportSlides {
            get {
                return Resources.stringTable["MenuItemImportSlides"];
            }
        }
        
        public static string KeySkipForwards {
            get {
                return Resources.stringTable["KeySkipForwards"];
            }
        }
        
        public static string SidePanelHeadingAudioPane {
            get {
                return Resources.stringTable["SidePanelHeadingAudioPane"];
            }
        }
        
        public static string BtnBuyNow {
            get {
                return Resources.stringTable["BtnBuyNow"];
            }
        }
        
        public static string MenuItemSpeechToTextSettings {
            get {
                return Resources.stringTable["MenuItemSpeechToTextSettings"];
            }
        }
        
        public static string MenuItemProvideFeedback {
            get {
                return Resources.stringTable["MenuItemProvideFeedback"];
            }
        }
        
        public static string TitleTransferFromRecorder {
            get {
                return Resources.stringTable["TitleTransferFromRecorder"];
            }
        }
        
        public static string FilterWMVFiles {
            get {
                return Resources.stringTable["FilterWMVFiles"];
            }
        }
        
        public static string CompatExtData {
            get {
                return Resources.stringTable["CompatExtData"];
            }
        }
        
        public static string UndoDescCropSilence {
            get {
                return Resources.stringTable["UndoDescCropSilence"];
            }
        }
        
        public static string ToolTipSidePanelBold {
            get {
                return Resources.stringTable["ToolTipSidePanelBold"];
            }
        }
        
        public static string TitleSpeechRecognition {
            get {
                return Resources.stringTable["TitleSpeechRecognition"];
            }
        }
        
        public static string ToolTipToolbarBtnDelete {
            get {
                return Resources.stringTable["ToolTipToolbarBtnDelete"];
            }
        }
        
        public static string MenuItemViewNotesFiles {
            get {
                return Resources.stringTable["MenuItemViewNotesFiles"];
            }
        }
        
        public static string ErrImportingPowerPoint {
            get {
                return Resources.stringTable["ErrImportingPowerPoint"];
            }
        }
        
        public static string ToolTipToolbarBtnDecreaseSpeed {
            get {
                return Resources.stringTable["ToolTipToolbarBtnDecreaseSpeed"];
            }
        }
        
        public static string MenuItemStopSpeaking {
            get {
                return Resources.stringTable["MenuItemStopSpeaking"];
            }
        }
        
        public static string UndoDescAppendDocument {
            get {
                return Resources.stringTable["UndoDescAppendDocument"];
            }
        }
        
        public static string UndoDescCutChunks {
            get {
                return Resources.stringTable["UndoDescCutChunks"];
            }
        }
        
        public static string MsgCLIActivationFailed {
            get {
                return Resources.stringTable["MsgCLIActivationFailed"];
            }
        }
        
        public static string MenuItemInsertSectionBelow {
            get {
                return Resources.stringTable["MenuItemInsertSectionBelow"];
            }
        }
        
        public static string TextFontPreview1 {
            get {
                return Resources.stringTable["TextFontPreview1"];
            }
        }
        
        public static string UndoDescPushAudioBack {
            get {
                return Resources.stringTable["UndoDescPushAudioBack"];
            }
        }
        
        public static string TitleHomeTab {
            get {
                return Resources.stringTable["TitleHomeTab"];
            }
        }
        
        public static string UndoDescCutSectionImage {
            get {
                return Resources.stringTable["UndoDescCutSectionImage"];
            }
        }
        
        public static string TitleConfirmResetAllOptions {
            get {
                return Resources.stringTable["TitleConfirmResetAllOptions"];
            }
        }
        
        public static string AudioSettingsLP {
            get {
                return Resources.stringTable["AudioSettingsLP"];
            }
        }
        
        public static string ToolTipSidePanelClearChunkColour {
            get {
                return Resources.stringTable["ToolTipSidePanelClearChunkColour"];
            }
        }
        
        public static string DirRecordingsGroup {
            get {
                return Resources.stringTable["DirRecordingsGroup"];
            }
        }
        
        public static string MenuItemSpeechToTextScribeToTextPane {
            get {
                return Resources.stringTable["MenuItemSpeechToTextScribeToTextPane"];
            }
        }
        
        public static string FilterPowerPoint {
            get {
                return Resources.stringTable["FilterPowerPoint"];
            }
        }
        
        public static string MenuItemRemoveSectionBreak {
            get {
                return Resources.stringTable["MenuItemRemoveSectionBreak"];
            }
        }
        
        public static string MenuItemTextRecordPresentation {
            get {
                return Resources.stringTable["MenuItemTextRecordPresentation"];
            }
        }
        
        public static string KeyItalic {
            get {
                return Resources.stringTable["KeyItalic"];
            }
        }
        
        public static string ErrFileDamaged {
            get {
                return Resources.stringTable["ErrFileDamaged"];
            }
        }
        
        public static string MenuItemTransferFromPortableDevice {
            get {
                return Resources.stringTable["MenuItemTransferFromPortableDevice"];
            }
        }
        
        public static string TitleSpellCheckComplete {
            get {
                return Resources.stringTable["TitleSpellCheckComplete"];
            }
        }
        
        public static string UndoDescPasteSections {
            get {
                return Resources.stringTable["UndoDescPasteSections"];
            }
        }
        
        public static string MenuItemNewFromAudio {
            get {
                return Resources.stringTable["MenuItemNewFromAudio"];
            }
        }
        
        public static string MenuItemReorderBySectionCol {
            get {
                return Resources.stringTable["MenuItemReorderBySectionCol"];
            }
        }
        
        public static string UndoDescRecordAudio {
            get {
                return Resources.stringTable["UndoDescRecordAudio"];
            }
        }
        
        public static string VideoSizeLarge {
            get {
                return Resources.stringTable["VideoSizeLarge"];
            }
        }
        
        public static string ToolbarItemPortableDevices {
            get {
                return Resources.stringTable["ToolbarItemPortableDevices"];
            }
        }
        
        public static string SidePanelCmdInsertSectionAbove {
            get {
                return Resources.stringTable["SidePanelCmdInsertSectionAbove"];
            }
        }
        
        public static string ToolTipSidePanelContColouring {
            get {
                return Resources.stringTable["ToolTipSidePanelContColouring"];
            }
        }
        
        public static string ToolbarItemExtract {
            get {
                return Resources.stringTable["ToolbarItemExtract"];
            }
        }
        
        public static string MenuItemNewFromSlides {
            get {
                return Resources.stringTable["MenuItemNewFromSlides"];
            }
        }
        
        public static string ToolTipToolbarBtnOpen {
            get {
                return Resources.stringTable["ToolTipToolbarBtnOpen"];
            }
        }
        
        public static string SidePanelSectionHeadingFormatting {
            get {
                return Resources.stringTable["SidePanelSectionHeadingFormatting"];
            }
        }
        
        public static string FileTypeEmbedded {
            get {
                return Resources.stringTable["FileTypeEmbedded"];
            }
        }
        
        public static string ColKeyDefaultBGLabel {
            get {
                return Resources.stringTable["ColKeyDefaultBGLabel"];
            }
        }
        
        public static string HelpURLPresCapture {
            get {
                return Resources.stringTable["HelpURLPresCapture"];
            }
        }
        
        public static string WarnNoMarkedChunks {
            get {
                return Resources.stringTable["WarnNoMarkedChunks"];
            }
        }
        
        public static string TitleNoUpdates {
            get {
                return Resources.stringTable["TitleNoUpdates"];
            }
        }
        
        public static string MenuItemLowCut {
            get {
                return Resources.stringTable["MenuItemLowCut"];
            }
        }
        
        public static string FileNameRecording {
            get {
                return Resources.stringTable["FileNameRecording"];
            }
        }
        
        public static string ErrSiteLicenceHardwareChanged {
            get {
                return Resources.stringTable["ErrSiteLicenceHardwareChanged"];
            }
        }
        
        public static string WarnConvertingWMAMac {
            get {
                return Resources.stringTable["WarnConvertingWMAMac"];
            }
        }
        
        public static string MenuItemSpeechToTextOpenProfile {
            get {
                return Resources.stringTable["MenuItemSpeechToTextOpenProfile"];
            }
        }
        
        public static string TitleConfirmRemoveHistoryItems {
            get {
                return Resources.stringTable["TitleConfirmRemoveHistoryItems"];
            }
        }
        
        public static string ErrPastingFromClipboard {
            get {
                return Resources.stringTable["ErrPastingFromClipboard"];
            }
        }
        
        public static string PromptExtractSectionColours {
            get {
                return Resources.stringTable["PromptExtractSectionColours"];
            }
        }
        
        public static string ToolTipToolbarBtnSpeechToTextDragon {
            get {
                return Resources.stringTable["ToolTipToolbarBtnSpeechToTextDragon"];
            }
        }
        
        public static string ToolbarItemPlaybackEffects {
            get {
                return Resources.stringTable["ToolbarItemPlaybackEffects"];
            }
        }
        
        public static string MenuItemExtractAudio {
            get {
                return Resources.stringTable["MenuItemExtractAudio"];
            }
        }
        
        public static string MsgCLIActivating {
            get {
                return Resources.stringTable["MsgCLIActivating"];
            }
        }
        
        public static string ErrSavingFile {
            get {
                return Resources.stringTable["ErrSavingFile"];
            }
        }
        
        public static string SpeechRecognitionClosingProfile {
            get {
                return Resources.stringTable["SpeechRecognitionClosingProfile"];
            }
        }
        
        public static string UndoDescPasteChunks {
            get {
                return Resources.stringTable["UndoDescPasteChunks"];
            }
        }
        
        public static string TitleImportSlides {
            get {
                return Resources.stringTable["TitleImportSlides"];
            }
        }
        
        public static string ErrImportingAudio {
            get {
                return Resources.stringTable["ErrImportingAudio"];
            }
        }
        
        public static string ToolTipToolbarBtnFindInFiles {
            get {
                return Resources.stringTable["ToolTipToolbarBtnFindInFiles"];
            }
        }
        
        public static string MenuItemExportVideo {
            get {
                return Resources.stringTable["MenuItemExportVideo"];
            }
        }
        
        public static string MenuItemTextDefaultColour {
            get {
                return Resources.stringTable["MenuItemTextDefaultColour"];
            }
        }
        
        public static string MenuItemDeactivate {
            get {
                return Resources.stringTable["MenuItemDeactivate"];
            }
        }
        
        public static string MenuItemNewFromStarter {
            get {
                return Resources.stringTable["MenuItemNewFromStarter"];
            }
        }
        
        public static string UndoDescCaptureScreen {
            get {
                return Resources.stringTable["UndoDescCaptureScreen"];
            }
        }
        
        public static string ListItemTextColour {
            get {
                return Resources.stringTable["ListItemTextColour"];
            }
        }
        
        public static string ToolTipToolbarBtnTextToSpeech {
            get {
                return Resources.stringTable["ToolTipToolbarBtnTextToSpeech"];
            }
        }
        
        public static string FmtRANEmbedded {
            get {
                return Resources.stringTable["FmtRANEmbedded"];
            }
        }
        
        public static string MenuItemTextAbortAllFiles {
            get {
                return Resources.stringTable["MenuItemTextAbortAllFiles"];
            }
        }
        
        public static string ToolTipToolbarBtnStopPlayback {
            get {
                return Resources.stringTable["ToolTipToolbarBtnStopPlayback"];
            }
        }
        
        public static string MenuItemNew {
            get {
                return Resources.stringTable["MenuItemNew"];
            }
        }
        
        public static string WarnConversionRequiredLinked {
            get {
                return Resources.stringTable["WarnConversionRequiredLinked"];
            }
        }
        
        public static string SidePanelCmdCopyAllText {
            get {
                return Resources.stringTable["SidePanelCmdCopyAllText"];
            }
        }
        
        public static string AudioSettingsStereoExtraHQ {
            get {
                return Resources.stringTable["AudioSettingsStereoExtraHQ"];
            }
        }
        
        public static string ToolTipSidePanelCmdInsertSectionBelow {
            get {
                return Resources.stringTable["ToolTipSidePanelCmdInsertSectionBelow"];
            }
        }
        
        public static string ErrSiteLicenceNotValidForPlatform {
            get {
                return Resources.stringTable["ErrSiteLicenceNotValidForPlatform"];
            }
        }
        
        public static string ConfirmRemoveTemplates {
            get {
                return Resources.stringTable["ConfirmRemoveTemplates"];
            }
        }
        
        public static string MdFieldNameRecorded {
            get {
                return Resources.stringTable["MdFieldNameRecorded"];
            }
        }
        
        public static string UnitBytes {
            get {
                return Resources.stringTable["UnitBytes"];
            }
        }
        
        public static string URLRenewLicence {
            get {
                return Resources.stringTable["URLRenewLicence"];
            }
        }
        
        public static string MenuItemTextAutoGainEnabled {
            get {
                return Resources.stringTable["MenuItemTextAutoGainEnabled"];
            }
        }
        
        public static string DetailsAudioSettings {
            get {
                return Resources.stringTable["DetailsAudioSettings"];
            }
        }
        
        public static string ToolTipToolbarBtnHideNotesPane {
            get {
                return Resources.stringTable["ToolTipToolbarBtnHideNotesPane"];
            }
        }
        
        public static string ToolTipToolbarBtnRefresh {
            get {
                return Resources.stringTable["ToolTipToolbarBtnRefresh"];
            }
        }
        
        public static string UndoDescDeleteSections {
            get {
                return Resources.stringTable["UndoDescDeleteSections"];
            }
        }
        
        public static string TitleRecovered {
            get {
                return Resources.stringTable["TitleRecovered"];
            }
        }
        
        public static string ErrExtractingAudio {
            get {
                return Resources.stringTable["ErrExtractingAudio"];
            }
        }
        
        public static string UndoDescTextEdit {
            get {
                return Resources.stringTable["UndoDescTextEdit"];
            }
        }
        
        public static string MenuItemAudioReplace {
            get {
                return Resources.stringTable["MenuItemAudioReplace"];
            }
        }
        
        public static string AudioSettingsStandard {
            get {
                return Resources.stringTable["AudioSettingsStandard"];
            }
        }
        
        public static string ToolTipToolbarBtnEffects {
            get {
                return Resources.stringTable["ToolTipToolbarBtnEffects"];
            }
        }
        
        public static string TitleAudioReplace {
            get {
                return Resources.stringTable["TitleAudioReplace"];
            }
        }
        
        public static string TextTimeMonth {
            get {
                return Resources.stringTable["TextTimeMonth"];
            }
        }
        
        public static string ToolTipToolbarBtnRevealInShell {
            get {
                return Resources.stringTable["ToolTipToolbarBtnRevealInShell"];
            }
        }
        
        public static string ProgPleaseWait {
            get {
                return Resources.stringTable["ProgPleaseWait"];
            }
        }
        
        public static string ToolbarItemTools {
            get {
                return Resources.stringTable["ToolbarItemTools"];
            }
        }
        
        public static string TextFontPreview3 {
            get {
                return Resources.stringTable["TextFontPreview3"];
            }
        }
        
        public static string MenuItemAbout {
            get {
                return Resources.stringTable["MenuItemAbout"];
            }
        }
        
        public static string LabelSiteLicence {
            get {
                return Resources.stringTable["LabelSiteLicence"];
            }
        }
        
        public static string BtnNo {
            get {
                return Resources.stringTable["BtnNo"];
            }
        }
        
        public static string WarnMigrationError {
            get {
                return Resources.stringTable["WarnMigrationError"];
            }
        }
        
        public static string WarnRestrictedMode {
            get {
                return Resources.stringTable["WarnRestrictedMode"];
            }
        }
        
        public static string TitleSavingAudio {
            get {
                return Resources.stringTable["TitleSavingAudio"];
            }
        }
        
        public static string ToolbarItemRefresh {
            get {
                return Resources.stringTable["ToolbarItemRefresh"];
            }
        }
        
        public static string BtnOK {
            get {
                return Resources.stringTable["BtnOK"];
            }
        }
        
        public static string InfoFilesRecovered3S {
            get {
                return Resources.stringTable["InfoFilesRecovered3S"];
            }
        }
        
        public static string ErrCopyingToClipboard {
            get {
                return Resources.stringTable["ErrCopyingToClipboard"];
            }
        }
        
        public static string UndoDescAppendExtractedAudio {
            get {
                return Resources.stringTable["UndoDescAppendExtractedAudio"];
            }
        }
        
        public static string ToolTipSidePanelSuperscript {
            get {
                return Resources.stringTable["ToolTipSidePanelSuperscript"];
            }
        }
        
        public static string FilterWMAFiles {
            get {
                return Resources.stringTable["FilterWMAFiles"];
            }
        }
        
        public static string MenuItemVoiceMonster {
            get {
                return Resources.stringTable["MenuItemVoiceMonster"];
            }
        }
        
        public static string OverflowItemSkipForwards {
            get {
                return Resources.stringTable["OverflowItemSkipForwards"];
            }
        }
        
        public static string SidePanelCmdDelete {
            get {
                return Resources.stringTable["SidePanelCmdDelete"];
            }
        }
        
        public static string MenuItemManage {
            get {
                return Resources.stringTable["MenuItemManage"];
            }
        }
        
        public static string MsgCLIInstallSiteLicenceUsageWin {
            get {
                return Resources.stringTable["MsgCLIInstallSiteLicenceUsageWin"];
            }
        }
        
        public static string MenuItemExportAlbumToITunes {
            get {
                return Resources.stringTable["MenuItemExportAlbumToITunes"];
            }
        }
        
        public static string ToolTipToolbarBtnSkipBack {
            get {
                return Resources.stringTable["ToolTipToolbarBtnSkipBack"];
            }
        }
        
        public static string TitleConvertAudio {
            get {
                return Resources.stringTable["TitleConvertAudio"];
            }
        }
        
        public static string ToolTipSidePanelCopy {
            get {
                return Resources.stringTable["ToolTipSidePanelCopy"];
            }
        }
        
        public static string ToolTipToolbarBtnPause {
            get {
                return Resources.stringTable["ToolTipToolbarBtnPause"];
            }
        }
        
        public static string LabelUpdatesDisabledBySerialNo {
            get {
                return Resources.stringTable["LabelUpdatesDisabledBySerialNo"];
            }
        }
        
        public static string ErrImportingImages {
            get {
                return Resources.stringTable["ErrImportingImages"];
            }
        }
        
        public static string MdHintLecturer {
            get {
                return Resources.stringTable["MdHintLecturer"];
            }
        }
        
        public static string TitlePastingAudio {
            get {
                return Resources.stringTable["TitlePastingAudio"];
            }
        }
        
        public static string TitleWarning {
            get {
                return Resources.stringTable["TitleWarning"];
            }
        }
        
        public static string TextNewDocument {
            get {
                return Resources.stringTable["TextNewDocument"];
            }
        }
        
        public static string StatusSelection {
            get {
                return Resources.stringTable["StatusSelection"];
            }
        }
        
        public static string ErrReadOnly {
            get {
                return Resources.stringTable["ErrReadOnly"];
            }
        }
        
        public static string ToolTipToolbarBtnIncreaseSpeed {
            get {
                return Resources.stringTable["ToolTipToolbarBtnIncreaseSpeed"];
            }
        }
        
        public static string TitleTutorial {
            get {
                return Resources.stringTable["TitleTutorial"];
            }
        }
        
        public static string MenuItemFindInFiles {
            get {
                return Resources.stringTable["MenuItemFindInFiles"];
            }
        }
        
        public static string ToolTipSidePanelBulletedList {
            get {
                return Resources.stringTable["ToolTipSidePanelBulletedList"];
            }
        }
        
        public static string ToolTipToolbarBtnRecord {
            get {
                return Resources.stringTable["ToolTipToolbarBtnRecord"];
            }
        }
        
        public static string UndoDescChunkColour {
            get {
                return Resources.stringTable["UndoDescChunkColour"];
            }
        }
        
        public static string ColTmpNameBlank {
            get {
                return Resources.stringTable["ColTmpNameBlank"];
            }
        }
        
        public static string ToolTipToolbarBtnRedo {
            get {
                return Resources.stringTable["ToolTipToolbarBtnRedo"];
            }
        }
        
        public static string ErrSiteLicenceSignatureInvalid {
            get {
                return Resources.stringTable["ErrSiteLicenceSignatureInvalid"];
            }
        }
        
        public static string MenuItemTextUndo {
            get {
                return Resources.stringTable["MenuItemTextUndo"];
            }
        }
        
        public static string ToolTipToolbarBtnHideAudioPane {
            get {
                return Resources.stringTable["ToolTipToolbarBtnHideAudioPane"];
            }
        }
        
        public static string TitleActivationNotPermitted {
            get {
                return Resources.stringTable["TitleActivationNotPermitted"];
            }
        }
        
        public static string MenuItemFullScreen {
            get {
                return Resources.stringTable["MenuItemFullScreen"];
            }
        }
        
        public static string AudioSettingsExtraLP {
            get {
                return Resources.stringTable["AudioSettingsExtraLP"];
            }
        }
        
        public static string TitleRollbackChanges {
            get {
                return Resources.stringTable["TitleRollbackChanges"];
            }
        }
        
        public static string SidePanelSectionHeadingSections {
            get {
                return Resources.stringTable["SidePanelSectionHeadingSections"];
            }
        }
        
        public static string SidePanelCmdStartSpeaking {
            get {
                return Resources.stringTable["SidePanelCmdStartSpeaking"];
            }
        }
        
        public static string AACBtnDownloadQuickTime {
            get {
                return Resources.stringTable["AACBtnDownloadQuickTime"];
            }
        }
        
        public static string ListItemExtractChunkColour {
            get {
                return Resources.stringTable["ListItemExtractChunkColour"];
            }
        }
        
        public static string DirITunesExport {
            get {
                return Resources.stringTable["DirITunesExport"];
            }
        }
        
        public static string OverflowItemRefresh {
            get {
                return Resources.stringTable["OverflowItemRefresh"];
            }
        }
        
        public static string ErrCreatingRecordDirectory {
            get {
                return Resources.stringTable["ErrCreatingRecordDirectory"];
            }
        }
        
        public static string FilterM4AFiles {
            get {
                return Resources.stringTable["FilterM4AFiles"];
            }
        }
        
        public static string PromptNoImages {
            get {
                return Resources.stringTable["PromptNoImages"];
            }
        }
        
        public static string UndoDescDragDropAudio {
            get {
                return Resources.stringTable["UndoDescDragDropAudio"];
            }
        }
        
        public static string MdHintTitle {
            get {
                return Resources.stringTable["MdHintTitle"];
            }
        }
        
        public static string TitleError {
            get {
                return Resources.stringTable["TitleError"];
            }
        }
        
        public static string StatusVisible {
            get {
                return Resources.stringTable["StatusVisible"];
            }
        }
        
        public static string UndoDescSetSectionColours {
            get {
                return Resources.stringTable["UndoDescSetSectionColours"];
            }
        }
        
        public static string MenuItemSpeakAndImportAll {
            get {
                return Resources.stringTable["MenuItemSpeakAndImportAll"];
            }
        }
        
        public static string DragonProfileChanged {
            get {
                return Resources.stringTable["DragonProfileChanged"];
            }
        }
        
        public static string BtnRetry {
            get {
                return Resources.stringTable["BtnRetry"];
            }
        }
        
        public static string MenuItemTextLoopbackOnly {
            get {
                return Resources.stringTable["MenuItemTextLoopbackOnly"];
            }
        }
        
        public static string TitleAudioReplaceFilePrefix {
            get {
                return Resources.stringTable["TitleAudioReplaceFilePrefix"];
            }
        }
        
        public static string MenuItemListTypeRomanLC {
            get {
                return Resources.stringTable["MenuItemListTypeRomanLC"];
            }
        }
        
        public static string FilterPNGFiles {
            get {
                return Resources.stringTable["FilterPNGFiles"];
            }
        }
        
        public static string HdrBtnToolTipVolume {
            get {
                return Resources.stringTable["HdrBtnToolTipVolume"];
            }
        }
        
        public static string ToolTipCancelImport {
            get {
                return Resources.stringTable["ToolTipCancelImport"];
            }
        }
        
        public static string ErrCLIInvalidProxyURL {
            get {
                return Resources.stringTable["ErrCLIInvalidProxyURL"];
            }
        }
        
        public static string ErrNoSpeech {
            get {
                return Resources.stringTable["ErrNoSpeech"];
            }
        }
        
        public static string MenuItemImportAudio {
            get {
                return Resources.stringTable["MenuItemImportAudio"];
            }
        }
        
        public static string SidePanelCmdCopyTextFromThisSlide {
            get {
                return Resources.stringTable["SidePanelCmdCopyTextFromThisSlide"];
            }
        }
        
        public static string DragonDialogStatusDisabledForSpeaker {
            get {
                return Resources.stringTable["DragonDialogStatusDisabledForSpeaker"];
            }
        }
        
        public static string StatusCursorPos {
            get {
                return Resources.stringTable["StatusCursorPos"];
            }
        }
        
        public static string ErrNoPrinters {
            get {
                return Resources.stringTable["ErrNoPrinters"];
            }
        }
        
        public static string ToolTipToolbarBtnImportInto {
            get {
                return Resources.stringTable["ToolTipToolbarBtnImportInto"];
            }
        }
        
        public static string MdFieldNameTopic {
            get {
                return Resources.stringTable["MdFieldNameTopic"];
            }
        }
        
        public static string UndoDescInsertSectionBreak {
            get {
                return Resources.stringTable["UndoDescInsertSectionBreak"];
            }
        }
        
        public static string ToolTipToolbarBtnShowImportedTextPane {
            get {
                return Resources.stringTable["ToolTipToolbarBtnShowImportedTextPane"];
            }
        }
        
        public static string NotFound {
            get {
                return Resources.stringTable["NotFound"];
            }
        }
        
        public static string BrowserBlankDocument {
            get {
                return Resources.stringTable["BrowserBlankDocument"];
            }
        }
        
        public static string ProgConvertingFile {
            get {
                return Resources.stringTable["ProgConvertingFile"];
            }
        }
        
        public static string ToolTipSidePanelSpeechSettings {
            get {
                return Resources.stringTable["ToolTipSidePanelSpeechSettings"];
            }
        }
        
        public static string TitleAdditionalSoftware {
            get {
                return Resources.stringTable["TitleAdditionalSoftware"];
            }
        }
        
        public static string SidePanelCmdMergeSegments {
            get {
                return Resources.stringTable["SidePanelCmdMergeSegments"];
            }
        }
        
        public static string ToolTipSidePanelItalic {
            get {
                return Resources.stringTable["ToolTipSidePanelItalic"];
            }
        }
        
        public static string URLFeedback {
            get {
                return Resources.stringTable["URLFeedback"];
            }
        }
        
        public static string DirUnsavedRecordings {
            get {
                return Resources.stringTable["DirUnsavedRecordings"];
            }
        }
        
        public static string ToolTipSidePanelCopyAllTextAndImages {
            get {
                return Resources.stringTable["ToolTipSidePanelCopyAllTextAndImages"];
            }
        }
    }
}
