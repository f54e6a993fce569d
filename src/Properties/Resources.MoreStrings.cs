/*
 * Provides read-only static string properties on Resources, each returning the entry that
 * stringTable holds under a key spelled exactly like the property's own name. Callers get named,
 * compile-checked members instead of writing key literals, while each lookup stays a plain indexer
 * call with no fallback, caching or transformation. The accessors only read stringTable and never
 * add to or change it, and since nothing is cached, each read sees the table's current entry for
 * that key. Resources has no access modifier, which makes it internal to its assembly even though
 * its members are public.
 */
using System.Collections.Generic;

namespace AudioNote.Properties
{
    static partial class Resources
    {
        /// <summary>
        /// The key literal repeats the property name here and in every accessor below. Renaming a
        /// property leaves its key unchanged, so a rename must update both, or the getter will ask
        /// stringTable for a key it may not hold.
        /// </summary>
        public static string TitleChangingActiveSerial
        {
            get
            {
                // The key is a string literal, so a misspelling still compiles and only surfaces
                // when the lookup runs. What happens then is decided by stringTable's indexer, not
                // by this getter.
                return stringTable["TitleChangingActiveSerial"];
            }
        }
        public static string WarnUncompressedFile
        {
            get
            {
                return stringTable["WarnUncompressedFile"];
            }
        }
        public static string ToolTipSidePanelClearSectionColour
        {
            get
            {
                return stringTable["ToolTipSidePanelClearSectionColour"];
            }
        }
        public static string BtnClose
        {
            get
            {
                return stringTable["BtnClose"];
            }
        }
        public static string MenuItemTryActivate
        {
            get
            {
                return stringTable["MenuItemTryActivate"];
            }
        }
        public static string MenuItemProperties
        {
            get
            {
                return stringTable["MenuItemProperties"];
            }
        }
        public static string TitleImportAudioReplace
        {
            get
            {
                return stringTable["TitleImportAudioReplace"];
            }
        }
        public static string MenuItemSectionColour
        {
            get
            {
                return stringTable["MenuItemSectionColour"];
            }
        }
        public static string ErrUnsupportedAudioFormat
        {
            get
            {
                return stringTable["ErrUnsupportedAudioFormat"];
            }
        }
        public static string SidePanelCmdClearTextColour
        {
            get
            {
                return stringTable["SidePanelCmdClearTextColour"];
            }
        }
        public static string MenuItemSpeakAndImport
        {
            get
            {
                return stringTable["MenuItemSpeakAndImport"];
            }
        }
        /// <summary>
        /// Each accessor has only a getter, so entries cannot be replaced through Resources. Any
        /// change to what these properties return has to be made in stringTable itself.
        /// </summary>
        public static string BtnDone
        {
            get
            {
                return stringTable["BtnDone"];
            }
        }
        public static string WarnNotImplemented
        {
            get
            {
                return stringTable["WarnNotImplemented"];
            }
        }
        public static string MsgCLISiteLicenceInstallationSuccessful
        {
            get
            {
                return stringTable["MsgCLISiteLicenceInstallationSuccessful"];
            }
        }
        public static string SidePanelCmdStopSpeaking
        {
            get
            {
                return stringTable["SidePanelCmdStopSpeaking"];
            }
        }
        public static string ToolbarItemVoiceEffects
        {
            get
            {
                return stringTable["ToolbarItemVoiceEffects"];
            }
        }
        public static string SidePanelSectionHeadingTextColours
        {
            get
            {
                return stringTable["SidePanelSectionHeadingTextColours"];
            }
        }
        public static string OverflowItemImportInto
        {
            get
            {
                return stringTable["OverflowItemImportInto"];
            }
        }
        public static string ErrNoSpeechRecognition
        {
            get
            {
                return stringTable["ErrNoSpeechRecognition"];
            }
        }
        public static string UndoDescSetChunkColours
        {
            get
            {
                return stringTable["UndoDescSetChunkColours"];
            }
        }
        /// <summary>
        /// The entry is returned exactly as stored. If it holds composite-format placeholders, the
        /// caller must fill them, since no string.Format call happens here.
        /// </summary>
        public static string FmtRAN
        {
            get
            {
                return stringTable["FmtRAN"];
            }
        }
        public static string MenuItemHelpContents
        {
            get
            {
                return stringTable["MenuItemHelpContents"];
            }
        }
        public static string MenuItemListTypeAlphaLC
        {
            get
            {
                return stringTable["MenuItemListTypeAlphaLC"];
            }
        }
        public static string MenuItemTextStop
        {
            get
            {
                return stringTable["MenuItemTextStop"];
            }
        }
        public static string LabelNotApplicable
        {
            get
            {
                return stringTable["LabelNotApplicable"];
            }
        }
        public static string WarnCompatANT
        {
            get
            {
                return stringTable["WarnCompatANT"];
            }
        }
        public static string MenuItemSave
        {
            get
            {
                return stringTable["MenuItemSave"];
            }
        }
        public static string UndoDescDeleteSectionImage
        {
            get
            {
                return stringTable["UndoDescDeleteSectionImage"];
            }
        }
        public static string ToolbarItemRecord
        {
            get
            {
                return stringTable["ToolbarItemRecord"];
            }
        }
        /// <summary>
        /// Only the unit text comes back. Converting and rounding byte counts, and joining the
        /// number to this text, is left to the code that displays it.
        /// </summary>
        public static string UnitGigabytes
        {
            get
            {
                return stringTable["UnitGigabytes"];
            }
        }
        public static string ToolTipToolbarBtnImport
        {
            get
            {
                return stringTable["ToolTipToolbarBtnImport"];
            }
        }
        public static string MenuItemListTypeNumeric
        {
            get
            {
                return stringTable["MenuItemListTypeNumeric"];
            }
        }
        public static string FilterGIFFiles
        {
            get
            {
                return stringTable["FilterGIFFiles"];
            }
        }
        public static string ErrSavingAudio
        {
            get
            {
                return stringTable["ErrSavingAudio"];
            }
        }
        public static string PromptNoAudio
        {
            get
            {
                return stringTable["PromptNoAudio"];
            }
        }
        public static string MenuItemExportUsePlaybackSettings
        {
            get
            {
                return stringTable["MenuItemExportUsePlaybackSettings"];
            }
        }
        public static string SidePanelCmdCheckSpelling
        {
            get
            {
                return stringTable["SidePanelCmdCheckSpelling"];
            }
        }
        public static string TextRecentDocuments
        {
            get
            {
                return stringTable["TextRecentDocuments"];
            }
        }
        public static string BtnEditTags
        {
            get
            {
                return stringTable["BtnEditTags"];
            }
        }
        public static string TitleAcquiringLicence
        {
            get
            {
                return stringTable["TitleAcquiringLicence"];
            }
        }
        public static string AudioSettingsHQ
        {
            get
            {
                return stringTable["AudioSettingsHQ"];
            }
        }
        public static string DragonDialogStatusSpeakerIsBusy
        {
            get
            {
                return stringTable["DragonDialogStatusSpeakerIsBusy"];
            }
        }
        public static string ErrNetLicLoadConfig
        {
            get
            {
                return stringTable["ErrNetLicLoadConfig"];
            }
        }
        public static string ToolTipSidePanelIndent
        {
            get
            {
                return stringTable["ToolTipSidePanelIndent"];
            }
        }
        public static string BtnChoose
        {
            get
            {
                return stringTable["BtnChoose"];
            }
        }
        public static string ErrOpeningAudioFile
        {
            get
            {
                return stringTable["ErrOpeningAudioFile"];
            }
        }
        public static string MdFieldNotSet
        {
            get
            {
                return stringTable["MdFieldNotSet"];
            }
        }
        /// <summary>
        /// MsgCLIActivateUsageMac is a separate key. This getter makes no platform check, so the
        /// code reading these properties chooses which one applies.
        /// </summary>
        public static string MsgCLIActivateUsageWin
        {
            get
            {
                return stringTable["MsgCLIActivateUsageWin"];
            }
        }
        public static string MenuItemLocateUserData
        {
            get
            {
                return stringTable["MenuItemLocateUserData"];
            }
        }
        /// <summary>
        /// This names a file rather than holding display text, but it goes through the same lookup
        /// as every other entry. No path combining or existence check happens here.
        /// </summary>
        public static string HelpFileName
        {
            get
            {
                return stringTable["HelpFileName"];
            }
        }
        public static string MenuItemUpgradeLicence
        {
            get
            {
                return stringTable["MenuItemUpgradeLicence"];
            }
        }
        public static string TitleRestrictedMode
        {
            get
            {
                return stringTable["TitleRestrictedMode"];
            }
        }
        public static string WarnVideoExportNotSupported
        {
            get
            {
                return stringTable["WarnVideoExportNotSupported"];
            }
        }
        public static string StatusImportingFile
        {
            get
            {
                return stringTable["StatusImportingFile"];
            }
        }
        public static string UndoDescInsertEmptySection
        {
            get
            {
                return stringTable["UndoDescInsertEmptySection"];
            }
        }
        /// <summary>
        /// The stored text comes back unformatted. If a caller needs a description inside it, the
        /// caller must insert it.
        /// </summary>
        public static string MenuItemTextRedoWithDescription
        {
            get
            {
                return stringTable["MenuItemTextRedoWithDescription"];
            }
        }
        public static string OverflowItemSkipBack
        {
            get
            {
                return stringTable["OverflowItemSkipBack"];
            }
        }
        public static string ToolTipToolbarBtnCaptureScreen
        {
            get
            {
                return stringTable["ToolTipToolbarBtnCaptureScreen"];
            }
        }
        public static string MenuItemVoiceNone
        {
            get
            {
                return stringTable["MenuItemVoiceNone"];
            }
        }
        /// <summary>
        /// InfoFilesRecovered1 and InfoFilesRecovered2P are separately keyed entries. Nothing here
        /// picks among the three by count, so that choice rests with the caller.
        /// </summary>
        public static string InfoFilesRecovered3P
        {
            get
            {
                return stringTable["InfoFilesRecovered3P"];
            }
        }
        public static string ErrNetLicProtocolError
        {
            get
            {
                return stringTable["ErrNetLicProtocolError"];
            }
        }
        /// <summary>
        /// This is not a constant. Its value is whatever stringTable holds under the key at the
        /// moment of the read, and each read repeats the lookup.
        /// </summary>
        public static string AppName
        {
            get
            {
                return stringTable["AppName"];
            }
        }
        public static string MenuItemOpenProjectList
        {
            get
            {
                return stringTable["MenuItemOpenProjectList"];
            }
        }
        public static string ToolTipToolbarBtnPauseMode
        {
            get
            {
                return stringTable["ToolTipToolbarBtnPauseMode"];
            }
        }
        public static string KeyPlayStop
        {
            get
            {
                return stringTable["KeyPlayStop"];
            }
        }
        public static string ErrImportingPDF
        {
            get
            {
                return stringTable["ErrImportingPDF"];
            }
        }
        public static string AACWarnRequirements
        {
            get
            {
                return stringTable["AACWarnRequirements"];
            }
        }
        public static string HdrImages
        {
            get
            {
                return stringTable["HdrImages"];
            }
        }
        public static string ToolTipToolbarBtnRename
        {
            get
            {
                return stringTable["ToolTipToolbarBtnRename"];
            }
        }
        public static string MenuItemRecordFrom
        {
            get
            {
                return stringTable["MenuItemRecordFrom"];
            }
        }
        public static string TitleConfirmClearHistoryItems
        {
            get
            {
                return stringTable["TitleConfirmClearHistoryItems"];
            }
        }
        public static string ConfirmResetColourTemplates
        {
            get
            {
                return stringTable["ConfirmResetColourTemplates"];
            }
        }
        /// <summary>
        /// Like the other path and URL entries, this is a plain string from the table. Nothing here
        /// resolves it against a base directory or checks that it exists.
        /// </summary>
        public static string HomeTabLocalContentPath
        {
            get
            {
                return stringTable["HomeTabLocalContentPath"];
            }
        }
        public static string ToolTipToolbarBtnExtract
        {
            get
            {
                return stringTable["ToolTipToolbarBtnExtract"];
            }
        }
        /// <summary>
        /// Time-unit words such as this one and TextTimeDay are independent keys. The class does no
        /// pluralisation or number formatting, so callers pick the key matching their quantity.
        /// </summary>
        public static string TextTimeWeeks
        {
            get
            {
                return stringTable["TextTimeWeeks"];
            }
        }
        public static string MsgCLIActivateUsageMac
        {
            get
            {
                return stringTable["MsgCLIActivateUsageMac"];
            }
        }
        public static string ToolbarItemCaptureScreen
        {
            get
            {
                return stringTable["ToolbarItemCaptureScreen"];
            }
        }
        public static string MsgCLIActivationSuccessful
        {
            get
            {
                return stringTable["MsgCLIActivationSuccessful"];
            }
        }
        public static string WarnLicenceExpiry
        {
            get
            {
                return stringTable["WarnLicenceExpiry"];
            }
        }
        public static string ProgExportingPPT
        {
            get
            {
                return stringTable["ProgExportingPPT"];
            }
        }
        public static string ErrorAudioReplaceNotPerformed
        {
            get
            {
                return stringTable["ErrorAudioReplaceNotPerformed"];
            }
        }
        public static string WarnAudioReplaceNoMatch
        {
            get
            {
                return stringTable["WarnAudioReplaceNoMatch"];
            }
        }
        public static string ErrIncorrectFormat
        {
            get
            {
                return stringTable["ErrIncorrectFormat"];
            }
        }
        public static string ListItemHighlighter
        {
            get
            {
                return stringTable["ListItemHighlighter"];
            }
        }
        public static string TitleLicenceExpired
        {
            get
            {
                return stringTable["TitleLicenceExpired"];
            }
        }
        public static string ErrNetLicTimeout
        {
            get
            {
                return stringTable["ErrNetLicTimeout"];
            }
        }
        public static string MsgConfirmCancelImport
        {
            get
            {
                return stringTable["MsgConfirmCancelImport"];
            }
        }
        public static string MsgRemoveBreakAfterImportSection
        {
            get
            {
                return stringTable["MsgRemoveBreakAfterImportSection"];
            }
        }
        public static string SpeechEngineTrained
        {
            get
            {
                return stringTable["SpeechEngineTrained"];
            }
        }
        public static string OverflowItemFindInFiles
        {
            get
            {
                return stringTable["OverflowItemFindInFiles"];
            }
        }
        public static string MenuItemSelectSearchFolders
        {
            get
            {
                return stringTable["MenuItemSelectSearchFolders"];
            }
        }
        public static string ErrPPTCapErrorsOccurred
        {
            get
            {
                return stringTable["ErrPPTCapErrorsOccurred"];
            }
        }
        public static string MenuItemChangeSerialNumber
        {
            get
            {
                return stringTable["MenuItemChangeSerialNumber"];
            }
        }
        public static string ToolTipSidePanelDelete
        {
            get
            {
                return stringTable["ToolTipSidePanelDelete"];
            }
        }
        public static string TitleImportingAudio
        {
            get
            {
                return stringTable["TitleImportingAudio"];
            }
        }
        public static string LabelNotRegistered
        {
            get
            {
                return stringTable["LabelNotRegistered"];
            }
        }
        public static string StatusCursorFile
        {
            get
            {
                return stringTable["StatusCursorFile"];
            }
        }
        /// <summary>
        /// URL entries are returned as raw strings. The getter neither parses them as URIs nor
        /// checks their scheme, so a malformed value in the table reaches the caller unchanged.
        /// </summary>
        public static string URLDownloadFlip4Mac
        {
            get
            {
                return stringTable["URLDownloadFlip4Mac"];
            }
        }
        public static string ConfirmExportToITunes
        {
            get
            {
                return stringTable["ConfirmExportToITunes"];
            }
        }
        public static string PromptNoText
        {
            get
            {
                return stringTable["PromptNoText"];
            }
        }
        public static string ToolTipToolbarBtnPresentationMode
        {
            get
            {
                return stringTable["ToolTipToolbarBtnPresentationMode"];
            }
        }
        public static string UndoDescConvertToEmbedded
        {
            get
            {
                return stringTable["UndoDescConvertToEmbedded"];
            }
        }
        public static string MenuItemResources
        {
            get
            {
                return stringTable["MenuItemResources"];
            }
        }
        public static string ErrSiteLicenceExpired
        {
            get
            {
                return stringTable["ErrSiteLicenceExpired"];
            }
        }
        public static string WarnEmptyAudioFiles
        {
            get
            {
                return stringTable["WarnEmptyAudioFiles"];
            }
        }
        public static string ListItemMarker
        {
            get
            {
                return stringTable["ListItemMarker"];
            }
        }
        public static string MenuItemVoiceHelium
        {
            get
            {
                return stringTable["MenuItemVoiceHelium"];
            }
        }
        public static string UndoDescAppendExtractedSections
        {
            get
            {
                return stringTable["UndoDescAppendExtractedSections"];
            }
        }
        public static string WarnLargeWAVFile
        {
            get
            {
                return stringTable["WarnLargeWAVFile"];
            }
        }
        public static string ErrRecording
        {
            get
            {
                return stringTable["ErrRecording"];
            }
        }
        public static string HdrImportedText
        {
            get
            {
                return stringTable["HdrImportedText"];
            }
        }
        public static string ErrFileFormatVersionNotSupported
        {
            get
            {
                return stringTable["ErrFileFormatVersionNotSupported"];
            }
        }
        public static string ToolTipToolbarBtnSkipForwards
        {
            get
            {
                return stringTable["ToolTipToolbarBtnSkipForwards"];
            }
        }
        public static string ListItemExtractSectionColour
        {
            get
            {
                return stringTable["ListItemExtractSectionColour"];
            }
        }
        public static string WarnCompressingWAVMac
        {
            get
            {
                return stringTable["WarnCompressingWAVMac"];
            }
        }
        public static string ToolbarItemSpeechToText
        {
            get
            {
                return stringTable["ToolbarItemSpeechToText"];
            }
        }
        public static string WarnFileSizeMismatch
        {
            get
            {
                return stringTable["WarnFileSizeMismatch"];
            }
        }
        public static string ToolTipTabBtnCloseTab
        {
            get
            {
                return stringTable["ToolTipTabBtnCloseTab"];
            }
        }
        public static string MenuItemOptions
        {
            get
            {
                return stringTable["MenuItemOptions"];
            }
        }
        public static string ProgCopyingFile
        {
            get
            {
                return stringTable["ProgCopyingFile"];
            }
        }
        public static string InfoNoConversionRequired
        {
            get
            {
                return stringTable["InfoNoConversionRequired"];
            }
        }
        public static string WarnAudioReplaceLocalFileBad
        {
            get
            {
                return stringTable["WarnAudioReplaceLocalFileBad"];
            }
        }
        public static string CustomTheme
        {
            get
            {
                return stringTable["CustomTheme"];
            }
        }
        public static string SidePanelCmdPaste
        {
            get
            {
                return stringTable["SidePanelCmdPaste"];
            }
        }
        public static string TitleUpgradeLicence
        {
            get
            {
                return stringTable["TitleUpgradeLicence"];
            }
        }
        public static string WarnExtData
        {
            get
            {
                return stringTable["WarnExtData"];
            }
        }
        public static string WarnSelectMergeChunks
        {
            get
            {
                return stringTable["WarnSelectMergeChunks"];
            }
        }
        public static string ColFilename
        {
            get
            {
                return stringTable["ColFilename"];
            }
        }
        public static string MenuItemTutorial
        {
            get
            {
                return stringTable["MenuItemTutorial"];
            }
        }
        public static string StatusLabelSelection
        {
            get
            {
                return stringTable["StatusLabelSelection"];
            }
        }
        public static string MenuItemSpeechToTextScribeByColour
        {
            get
            {
                return stringTable["MenuItemSpeechToTextScribeByColour"];
            }
        }
        public static string TitleEditColourKey
        {
            get
            {
                return stringTable["TitleEditColourKey"];
            }
        }
        public static string ListItemDefaultMarker
        {
            get
            {
                return stringTable["ListItemDefaultMarker"];
            }
        }
        public static string ConfirmResetAllOptions
        {
            get
            {
                return stringTable["ConfirmResetAllOptions"];
            }
        }
        public static string MenuItemTransferFromSelletorRecorder
        {
            get
            {
                return stringTable["MenuItemTransferFromSelletorRecorder"];
            }
        }
        public static string MsgConfirmTranscode
        {
            get
            {
                return stringTable["MsgConfirmTranscode"];
            }
        }
        public static string SidePanelCmdCustomiseColours
        {
            get
            {
                return stringTable["SidePanelCmdCustomiseColours"];
            }
        }
        /// <summary>
        /// File-dialog filter entries are returned as stored. This code neither builds nor
        /// validates filter syntax, so the stored text must already be in the form the dialog code
        /// expects.
        /// </summary>
        public static string FilterWAVFiles
        {
            get
            {
                return stringTable["FilterWAVFiles"];
            }
        }
        public static string StatusPaneButtonsLabel
        {
            get
            {
                return stringTable["StatusPaneButtonsLabel"];
            }
        }
        public static string MenuItemTextStopRecording
        {
            get
            {
                return stringTable["MenuItemTextStopRecording"];
            }
        }
        public static string InfoImagesFromVideo
        {
            get
            {
                return stringTable["InfoImagesFromVideo"];
            }
        }
        public static string TitleExportText
        {
            get
            {
                return stringTable["TitleExportText"];
            }
        }
        public static string ErrExportingToITunes
        {
            get
            {
                return stringTable["ErrExportingToITunes"];
            }
        }
        public static string SidePanelSectionHeadingChunks
        {
            get
            {
                return stringTable["SidePanelSectionHeadingChunks"];
            }
        }
        public static string FileNameSynthSpeech
        {
            get
            {
                return stringTable["FileNameSynthSpeech"];
            }
        }
        public static string ToolTipToolbarBtnShowImagesPane
        {
            get
            {
                return stringTable["ToolTipToolbarBtnShowImagesPane"];
            }
        }
        public static string StatusCheckingForUpdates
        {
            get
            {
                return stringTable["StatusCheckingForUpdates"];
            }
        }
        public static string AACURLQuickTime
        {
            get
            {
                return stringTable["AACURLQuickTime"];
            }
        }
        public static string OpImportingPowerPoint
        {
            get
            {
                return stringTable["OpImportingPowerPoint"];
            }
        }
        public static string SidePanelCmdInsertSectionBelow
        {
            get
            {
                return stringTable["SidePanelCmdInsertSectionBelow"];
            }
        }
        public static string TitleSearchingForFiles
        {
            get
            {
                return stringTable["TitleSearchingForFiles"];
            }
        }
        public static string WarnQuickTimeRequired
        {
            get
            {
                return stringTable["WarnQuickTimeRequired"];
            }
        }
        public static string TitleImportPDF
        {
            get
            {
                return stringTable["TitleImportPDF"];
            }
        }
        public static string UndoDescImportPowerPoint
        {
            get
            {
                return stringTable["UndoDescImportPowerPoint"];
            }
        }
        public static string TitleConfirmExportToITunes
        {
            get
            {
                return stringTable["TitleConfirmExportToITunes"];
            }
        }
        public static string MenuItemPageSetup
        {
            get
            {
                return stringTable["MenuItemPageSetup"];
            }
        }
        /// <summary>
        /// The device label comes straight from the table. It is display text for a default choice,
        /// and nothing here queries audio devices.
        /// </summary>
        public static string DevNameDefaultOutput
        {
            get
            {
                return stringTable["DevNameDefaultOutput"];
            }
        }
        public static string FilterAACFiles
        {
            get
            {
                return stringTable["FilterAACFiles"];
            }
        }
        public static string TextTimeDay
        {
            get
            {
                return stringTable["TextTimeDay"];
            }
        }
        public static string ToolTipSidePanelClearTextColour
        {
            get
            {
                return stringTable["ToolTipSidePanelClearTextColour"];
            }
        }
        public static string KeyUnderline
        {
            get
            {
                return stringTable["KeyUnderline"];
            }
        }
        public static string DirPortableDevice
        {
            get
            {
                return stringTable["DirPortableDevice"];
            }
        }
        public static string MenuItemSpeechToTextSetup
        {
            get
            {
                return stringTable["MenuItemSpeechToTextSetup"];
            }
        }
        public static string MenuItemClickSuppression
        {
            get
            {
                return stringTable["MenuItemClickSuppression"];
            }
        }
        public static string TextPresCapNoImages
        {
            get
            {
                return stringTable["TextPresCapNoImages"];
            }
        }
        public static string ToolTipSidePanelCopyTextFromSlides
        {
            get
            {
                return stringTable["ToolTipSidePanelCopyTextFromSlides"];
            }
        }
        public static string ErrCannotOpenFile
        {
            get
            {
                return stringTable["ErrCannotOpenFile"];
            }
        }
        public static string ErrSavingPreferences
        {
            get
            {
                return stringTable["ErrSavingPreferences"];
            }
        }
        public static string ToolTipSidePanelStartSpeaking
        {
            get
            {
                return stringTable["ToolTipSidePanelStartSpeaking"];
            }
        }
        /// <summary>
        /// This is the first of the three recovery-message keys, alongside InfoFilesRecovered2P and
        /// InfoFilesRecovered3P. Each is a separate lookup with no shared logic.
        /// </summary>
        public static string InfoFilesRecovered1
        {
            get
            {
                return stringTable["InfoFilesRecovered1"];
            }
        }
        public static string ErrExportingVideo
        {
            get
            {
                return stringTable["ErrExportingVideo"];
            }
        }
        public static string SidePanelCmdMinimize
        {
            get
            {
                return stringTable["SidePanelCmdMinimize"];
            }
        }
        public static string TitleResources
        {
            get
            {
                return stringTable["TitleResources"];
            }
        }
        public static string MdFieldNameSpeaker
        {
            get
            {
                return stringTable["MdFieldNameSpeaker"];
            }
        }
        public static string FilterPDF
        {
            get
            {
                return stringTable["FilterPDF"];
            }
        }
        public static string ToolTipToolbarBtnVoices
        {
            get
            {
                return stringTable["ToolTipToolbarBtnVoices"];
            }
        }
        public static string UndoDescShiftImages
        {
            get
            {
                return stringTable["UndoDescShiftImages"];
            }
        }
        public static string MenuItemImportQualitySpeech
        {
            get
            {
                return stringTable["MenuItemImportQualitySpeech"];
            }
        }
        public static string ColTmpNameDefault
        {
            get
            {
                return stringTable["ColTmpNameDefault"];
            }
        }
        public static string TitleConfirmSaveChanges
        {
            get
            {
                return stringTable["TitleConfirmSaveChanges"];
            }
        }
        public static string ToolbarLabelTextColoursMac
        {
            get
            {
                return stringTable["ToolbarLabelTextColoursMac"];
            }
        }
        public static string URLRestrictedModeWarning
        {
            get
            {
                return stringTable["URLRestrictedModeWarning"];
            }
        }
        /// <summary>
        /// This entry is looked up independently of the per-type Filter entries. Nothing here
        /// concatenates filters, so any combined filter string is assembled by the caller.
        /// </summary>
        public static string FilterAll
        {
            get
            {
                return stringTable["FilterAll"];
            }
        }
        public static string UndoDescMergeChunks
        {
            get
            {
                return stringTable["UndoDescMergeChunks"];
            }
        }
        public static string MenuItemListTypeRomanUC
        {
            get
            {
                return stringTable["MenuItemListTypeRomanUC"];
            }
        }
        public static string ErrSiteLicenceUnsupportedFileVersion
        {
            get
            {
                return stringTable["ErrSiteLicenceUnsupportedFileVersion"];
            }
        }
        public static string TitleSaveSelectedAudioDialog
        {
            get
            {
                return stringTable["TitleSaveSelectedAudioDialog"];
            }
        }
        public static string MenuItemTextNoneAvailable
        {
            get
            {
                return stringTable["MenuItemTextNoneAvailable"];
            }
        }
        public static string ListItemDefaultHighlighter
        {
            get
            {
                return stringTable["ListItemDefaultHighlighter"];
            }
        }
        public static string SidePanelCmdCut
        {
            get
            {
                return stringTable["SidePanelCmdCut"];
            }
        }
        public static string ToolTipToolbarBtnStop
        {
            get
            {
                return stringTable["ToolTipToolbarBtnStop"];
            }
        }
        public static string DragonStoppedResponding
        {
            get
            {
                return stringTable["DragonStoppedResponding"];
            }
        }
        public static string ErrLoadDictionary
        {
            get
            {
                return stringTable["ErrLoadDictionary"];
            }
        }
        public static string UndoDescSwapImages
        {
            get
            {
                return stringTable["UndoDescSwapImages"];
            }
        }
        public static string ConfirmRemoveHistoryItems
        {
            get
            {
                return stringTable["ConfirmRemoveHistoryItems"];
            }
        }
        public static string MenuItemSpeechToTextScribeAll
        {
            get
            {
                return stringTable["MenuItemSpeechToTextScribeAll"];
            }
        }
        public static string HdrBtnToolTipCompress
        {
            get
            {
                return stringTable["HdrBtnToolTipCompress"];
            }
        }
        public static string FilterAIFFFiles
        {
            get
            {
                return stringTable["FilterAIFFFiles"];
            }
        }
        public static string BtnChangeSerialNumber
        {
            get
            {
                return stringTable["BtnChangeSerialNumber"];
            }
        }
        public static string SidePanelCmdRestore
        {
            get
            {
                return stringTable["SidePanelCmdRestore"];
            }
        }
        public static string MsgTransferFromRecorder
        {
            get
            {
                return stringTable["MsgTransferFromRecorder"];
            }
        }
        public static string WarnAudioRemovableDrive
        {
            get
            {
                return stringTable["WarnAudioRemovableDrive"];
            }
        }
        public static string MenuItemTextAbortThisFile
        {
            get
            {
                return stringTable["MenuItemTextAbortThisFile"];
            }
        }
        public static string ErrNetLicConnectionFailed
        {
            get
            {
                return stringTable["ErrNetLicConnectionFailed"];
            }
        }
        public static string FilterPencastFiles
        {
            get
            {
                return stringTable["FilterPencastFiles"];
            }
        }
        public static string MdFieldNameTitle
        {
            get
            {
                return stringTable["MdFieldNameTitle"];
            }
        }
        public static string URLHomeTabContentRemote
        {
            get
            {
                return stringTable["URLHomeTabContentRemote"];
            }
        }
        public static string HdrBtnToolTipTruncateText
        {
            get
            {
                return stringTable["HdrBtnToolTipTruncateText"];
            }
        }
        public static string InfoNoUpdates
        {
            get
            {
                return stringTable["InfoNoUpdates"];
            }
        }
        public static string ErrITunesTimeout
        {
            get
            {
                return stringTable["ErrITunesTimeout"];
            }
        }
        public static string ErrCLIActivationError
        {
            get
            {
                return stringTable["ErrCLIActivationError"];
            }
        }
        public static string WarnUnnamedTemplate
        {
            get
            {
                return stringTable["WarnUnnamedTemplate"];
            }
        }
        public static string MenuItemOpenFromCloud
        {
            get
            {
                return stringTable["MenuItemOpenFromCloud"];
            }
        }
        public static string UntitledText
        {
            get
            {
                return stringTable["UntitledText"];
            }
        }
        public static string OverflowItemRecord
        {
            get
            {
                return stringTable["OverflowItemRecord"];
            }
        }
        public static string BtnTransfer
        {
            get
            {
                return stringTable["BtnTransfer"];
            }
        }
        public static string FilterWMFFiles
        {
            get
            {
                return stringTable["FilterWMFFiles"];
            }
        }
        public static string ToolTipSidePanelStopSpeaking
        {
            get
            {
                return stringTable["ToolTipSidePanelStopSpeaking"];
            }
        }
        public static string MenuItemTextMicAndLoopback
        {
            get
            {
                return stringTable["MenuItemTextMicAndLoopback"];
            }
        }
        public static string ToolTipToolbarBtnNew
        {
            get
            {
                return stringTable["ToolTipToolbarBtnNew"];
            }
        }
        public static string TitleExportingToITunes
        {
            get
            {
                return stringTable["TitleExportingToITunes"];
            }
        }
        /// <summary>
        /// Only the stored directory name is returned. Expanding it into a full path under a user
        /// or system folder, and creating the folder, happens outside this getter.
        /// </summary>
        public static string DirDefaultRecordings
        {
            get
            {
                return stringTable["DirDefaultRecordings"];
            }
        }
        public static string PerformingSpeakAndImportAudio
        {
            get
            {
                return stringTable["PerformingSpeakAndImportAudio"];
            }
        }
        public static string WarnLicenceExpired
        {
            get
            {
                return stringTable["WarnLicenceExpired"];
            }
        }
        /// <summary>
        /// The stored format is returned without being applied. Callers pass it, with the time
        /// values, to whatever formatting call they use.
        /// </summary>
        public static string StatusTimeFormat
        {
            get
            {
                return stringTable["StatusTimeFormat"];
            }
        }
        public static string MenuItemTextHeadingInputDevices
        {
            get
            {
                return stringTable["MenuItemTextHeadingInputDevices"];
            }
        }
        public static string ErrNetLicConnectionLost
        {
            get
            {
                return stringTable["ErrNetLicConnectionLost"];
            }
        }
        public static string ToolTipToolbarBtnExport
        {
            get
            {
                return stringTable["ToolTipToolbarBtnExport"];
            }
        }
        public static string ToolTipSidePanelCmdInsertSectionAbove
        {
            get
            {
                return stringTable["ToolTipSidePanelCmdInsertSectionAbove"];
            }
        }
        public static string ErrNotActivated
        {
            get
            {
                return stringTable["ErrNotActivated"];
            }
        }
        public static string MenuItemVoiceChipmunk
        {
            get
            {
                return stringTable["MenuItemVoiceChipmunk"];
            }
        }
        public static string MenuItemTextPause
        {
            get
            {
                return stringTable["MenuItemTextPause"];
            }
        }
        public static string MenuItemTextCopyAllText
        {
            get
            {
                return stringTable["MenuItemTextCopyAllText"];
            }
        }
        public static string CompatImagesPane
        {
            get
            {
                return stringTable["CompatImagesPane"];
            }
        }
        public static string MenuItemVoiceManly
        {
            get
            {
                return stringTable["MenuItemVoiceManly"];
            }
        }
        public static string ErrNetLicensing
        {
            get
            {
                return stringTable["ErrNetLicensing"];
            }
        }
        public static string ToolbarItemInsertSectionBreak
        {
            get
            {
                return stringTable["ToolbarItemInsertSectionBreak"];
            }
        }
        public static string MenuItemOpenRecent
        {
            get
            {
                return stringTable["MenuItemOpenRecent"];
            }
        }
        public static string FilterOGGFiles
        {
            get
            {
                return stringTable["FilterOGGFiles"];
            }
        }
        public static string MsgSpellCheckComplete
        {
            get
            {
                return stringTable["MsgSpellCheckComplete"];
            }
        }
        /// <summary>
        /// This is the middle entry of the recovery-message set. Keeping all three keys present in
        /// stringTable is what lets the caller's choice among them succeed.
        /// </summary>
        public static string InfoFilesRecovered2P
        {
            get
            {
                return stringTable["InfoFilesRecovered2P"];
            }
        }
        public static string MenuItemTools
        {
            get
            {
                return stringTable["MenuItemTools"];
            }
        }
        public static string ErrAcceptLicenceAgreement
        {
            get
            {
                return stringTable["ErrAcceptLicenceAgreement"];
            }
        }
        public static string MenuItemBrighten
        {
            get
            {
                return stringTable["MenuItemBrighten"];
            }
        }
        public static string ErrCLIInitialiseLicenceStorage
        {
            get
            {
                return stringTable["ErrCLIInitialiseLicenceStorage"];
            }
        }
        public static string ToolTipSidePanelEditColourKey
        {
            get
            {
                return stringTable["ToolTipSidePanelEditColourKey"];
            }
        }
        public static string MenuItemTextMicOnly
        {
            get
            {
                return stringTable["MenuItemTextMicOnly"];
            }
        }
        public static string BackgroundMessageOpenHomeTab
        {
            get
            {
                return stringTable["BackgroundMessageOpenHomeTab"];
            }
        }
        public static string OverflowItemPauseMode
        {
            get
            {
                return stringTable["OverflowItemPauseMode"];
            }
        }
        public static string OverflowItemSections
        {
            get
            {
                return stringTable["OverflowItemSections"];
            }
        }
        public static string ToolbarItemOverflow
        {
            get
            {
                return stringTable["ToolbarItemOverflow"];
            }
        }
        public static string ToolTipToolbarBtnOverflow
        {
            get
            {
                return stringTable["ToolTipToolbarBtnOverflow"];
            }
        }
        public static string MenuItemHeadingNoiseCancellation
        {
            get
            {
                return stringTable["MenuItemHeadingNoiseCancellation"];
            }
        }
        public static string MenuItemVideoGuides
        {
            get
            {
                return stringTable["MenuItemVideoGuides"];
            }
        }
        public static string TTSBadLeadingCharacters
        {
            get
            {
                return stringTable["TTSBadLeadingCharacters"];
            }
        }
        public static string URLContactUs
        {
            get
            {
                return stringTable["URLContactUs"];
            }
        }
        public static string SpeechRecognitionNotAvailable
        {
            get
            {
                return stringTable["SpeechRecognitionNotAvailable"];
            }
        }
        public static string ToolbarItemPauseMode
        {
            get
            {
                return stringTable["ToolbarItemPauseMode"];
            }
        }
        public static string ErrProjectFileDoesNotExist
        {
            get
            {
                return stringTable["ErrProjectFileDoesNotExist"];
            }
        }
        public static string URLResources
        {
            get
            {
                return stringTable["URLResources"];
            }
        }
        public static string UndoDescSendSpeechToAudioPane
        {
            get
            {
                return stringTable["UndoDescSendSpeechToAudioPane"];
            }
        }
        public static string MdHintEditTitle
        {
            get
            {
                return stringTable["MdHintEditTitle"];
            }
        }
        /// <summary>
        /// ExportNoAudioTimecodeFormat is a separate key. Neither getter looks at whether audio
        /// exists, so the export code must choose between the two.
        /// </summary>
        public static string ExportAudioTimecodeFormat
        {
            get
            {
                return stringTable["ExportAudioTimecodeFormat"];
            }
        }
        public static string ExportImagesPane
        {
            get
            {
                return stringTable["ExportImagesPane"];
            }
        }
        public static string ExportNoAudioTimecodeFormat
        {
            get
            {
                return stringTable["ExportNoAudioTimecodeFormat"];
            }
        }
        public static string ExportReferencePane
        {
            get
            {
                return stringTable["ExportReferencePane"];
            }
        }
        public static string ExportTextPane
        {
            get
            {
                return stringTable["ExportTextPane"];
            }
        }
        public static string ExportTimecodes
        {
            get
            {
                return stringTable["ExportTimecodes"];
            }
        }
        /// <summary>
        /// As with every entry in this class, the value is returned as stored. No normalisation is
        /// done here, such as adding or stripping a leading dot for use as an extension.
        /// </summary>
        public static string FileExtensionPhilipsBookmarks
        {
            get
            {
                return stringTable["FileExtensionPhilipsBookmarks"];
            }
        }
    }
}
