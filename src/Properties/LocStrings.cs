/*
 * Holds the app's user-facing English text as static readonly string fields, grouped by screen:
 * login notifications, alerts and their buttons, action-sheet items, toasts, image placeholders,
 * help links, colour-key editing, in-app purchase messages and progress labels. Nothing is
 * computed here. Each field is set once before the class is first used and is then read directly
 * by name. A few values are composite format strings with a single {0} slot that must be filled by
 * formatting with one argument. The rest are used as they are or joined to other text.
 */
namespace AudioNote.Properties {
    /// <summary>
    /// Being static and internal, the class cannot be instantiated and is reachable only from its
    /// own assembly. The readonly fields are assigned once by the type initializer and cannot be
    /// reassigned afterwards.
    /// </summary>
    internal static class LocStrings {
        /// <summary>
        /// A plain name with no placeholder, so it can be shown as is or passed as the argument to
        /// the one-slot format strings further down.
        /// </summary>
        public static readonly string TextAppName = "Selletor Link";

        /// <summary>
        /// Login failures come as Title/Text pairs, one pair for each failure kind: general, no
        /// activations left, no matching licence and connection problem, plus the invalid-input
        /// pair below. Keep both halves of a pair together so a title never appears without its
        /// matching body.
        /// </summary>
        public static readonly string LoginFailedNotificationTitle = "Login Failed";
        public static readonly string LoginFailedNotificationText = "Login failed, please try again.";
        public static readonly string LoginFailedMaxActivationsNotificationTitle = "No Activations Remaining";
        public static readonly string LoginFailedMaxActivationsNotificationText = "You have already activated on the maximum number of devices allowed.";
        public static readonly string LoginFailedNoLicenceNotificationTitle = "Invalid Licence Details";
        public static readonly string LoginFailedNoLicenceNotificationText = "No licence was found matching these details.";
        public static readonly string LoginFailedConnectionIssueNotificationTitle = "Internet Connection Issue";
        public static readonly string LoginFailedConnectionIssueNotificationText = "Login failed, please check your internet connection and try again.";
        public static readonly string LoginInvalidDetailsTitle = "Invalid Details";
        public static readonly string LoginInvalidDetailsText = "Email or PIN is invalid!";
        /// <summary>
        /// Two captions for the same login button: one for the idle state and one for while a login
        /// is under way.
        /// </summary>
        public static readonly string LoginButtonIdleTitle = "Login";
        public static readonly string LoginButtonWorkingTitle = "Logging In...";

        public static readonly string AccessExpiredHelpButtonTitle = "Access expired? Find out how to retrieve your files >";

        public static readonly string AccessibilityHintPdfPagePickerItem = "Double tap to insert PDF page.";

        /// <summary>
        /// The prefix ends with a space because a page number is joined straight onto it. "Page " +
        /// 4 gives "Page 4"; without the space it would read "Page4".
        /// </summary>
        public static readonly string AccessibilityHintPdfPageNumberPrefix = "Page ";

        public static readonly string TableItemNewRecording = "Start New Recording...";

        /// <summary>
        /// The fields for the recording-in-progress alert are its title, two button captions and
        /// its message. The message field follows the buttons instead of sitting next to the title.
        /// </summary>
        public static readonly string AlertTitleCancelRecording = "Recording In Progress";
        public static readonly string AlertBtnCancel = "Cancel";
        public static readonly string AlertBtnStopRecording = "Stop";
        public static readonly string AlertMessageCancelRecording = "You must stop the current recording before continuing.";

        /// <summary>
        /// Both fields hold the same word but are independent, one for the navigation title and one
        /// for the file name. Changing one leaves the other as it is.
        /// </summary>
        public static readonly string NavTitleUntitledRecording = "Untitled";
        public static readonly string FileNameUntitled = "Untitled";

        /// <summary>
        /// From here on, fields are grouped by kind (titles, then buttons, then messages) rather
        /// than by dialog. The delete alert's title, its AlertBtnDelete caption and
        /// AlertMessageDeleteFiles are therefore spread across three blocks.
        /// </summary>
        public static readonly string AlertTitleDeleteFiles = "Delete Recordings?";
        public static readonly string AlertTitleRecordingTitle = "Recording Title";
        public static readonly string AlertTitleCannotOpenRecording = "Cannot Open Recording";
        public static readonly string AlertTitleCannotSaveChanges = "Cannot Save Changes";
        public static readonly string AlertTitleCannotStartRecording = "Cannot Start Recording";
        public static readonly string AlertTitleLowStorageSpace = "Low Storage Space";
        public static readonly string AlertTitlePhotoLibraryAccess = "Photo Library Access";
        public static readonly string AlertTitleCannotSavePhoto = "Cannot Save Photo";
        public static readonly string AlertTitleCannotOpenPage = "Cannot Open Page";
        public static readonly string AlertTitleRecordingStopped = "Recording Stopped";

        public static readonly string AlertTitleRemoveImages = "Remove Images & Scribbles?";
        public static readonly string AlertMessageRemoveImages = "Remove any images and scribbles from this section?";

        public static readonly string AlertBtnDelete = "Delete";
        public static readonly string AlertBtnRemove = "Remove";
        public static readonly string AlertBtnOK = "OK";
        public static readonly string AlertBtnDiscardChanges = "Discard Changes";

        public static readonly string AlertMessageDeleteFiles = "This will permanently delete the selected recordings.";
        public static readonly string AlertMessageEnterTitle = "Enter a title to help you identify the recording later:";
        public static readonly string AlertMessageRecNotFound = "The selected recording could not be found.";
        public static readonly string AlertMessageRecMetadataChanged = "Your changes could not be saved because another app changed the recording info while you were editing it. Please try again.";
        public static readonly string AlertMessageErrSavingChanges = "An error occurred while saving the recording.";
        public static readonly string AlertMessageErrOpeningFile = "An error occurred while opening the recording.";
        public static readonly string AlertMessageErrStartingRecording = "An error occurred while starting recording.";
        /// <summary>
        /// Each permission message has one {0} slot for a name, so formatting it with no argument
        /// throws FormatException. Both strings also contain a non-ASCII arrow character, so the
        /// source file must stay in an encoding that keeps it.
        /// </summary>
        public static readonly string AlertMessageErrRecordPermissionDenied = "Please allow {0} to access the microphone in Settings → Privacy → Microphone.";
        public static readonly string AlertMessageErrPhotosAccessDenied = "To use this feature, please allow {0} to access your photos in Settings → Privacy → Photos.";

        /// <summary>
        /// Confirmation texts for copying and deleting colour keys, each as a Title/Message pair.
        /// </summary>
        public static readonly string AlertTitleCopyColourTemplates = "Copy Colour Keys";
        public static readonly string AlertMessageCopyColourTemplates = "Would you like to create a copy of the selected colour keys?";
        public static readonly string AlertTitleDeleteColourTemplates = "Delete Colour Keys";
        public static readonly string AlertMessageDeleteColourTemplates = "Would you like to delete the selected colour keys?";

        public static readonly string AlertTitleUpgradeToModifyRecording = "Upgrade Required";
        public static readonly string AlertMessageUpgradeToModifyRecording = "Upgrade to modify existing recordings.";

        /// <summary>
        /// Title/message pair used when more than one recording is selected for sharing.
        /// </summary>
        public static readonly string AlertTitleSharingMultipleFilesWarning = "Unabled to Share";
        public static readonly string AlertMessageSharingMultipleFilesWarning = "Please select a single recording";

        public static readonly string AlertTitleCancelTransfer = "Cancel Transfer?";
        public static readonly string AlertMessageCancelTransfer = "A transfer is still in progress, would you like to cancel it and exit?";

        /// <summary>
        /// Action-sheet titles and button captions. SheetButtonCancel holds the same word as
        /// AlertBtnCancel but is a separate field.
        /// </summary>
        public static readonly string SheetTitleAddImage = "Add Image";
        public static readonly string SheetTitleMoreOptions = "More Options";
        public static readonly string SheetButtonClearLog = "Clear Log";
        public static readonly string SheetButtonEditRecInfo = "Edit Recording Info";
        public static readonly string SheetButtonSettings = "App Settings";
        public static readonly string SheetButtonColourKey = "Colour Key";
        public static readonly string SheetButtonReplaceSlideDeck = "Choose PDF";
        public static readonly string SheetButtonGlanceMode = "Glance Mode";
        public static readonly string SheetButtonRecordStartGlanceMode = "Record in Glance Mode";
        public static readonly string SheetButtonCancel = "Cancel";
        public static readonly string SheetButtonDeleteRecording = "Delete Recording";
        public static readonly string SheetButtonShareRecording = "Share Recording";

        /// <summary>
        /// Toast texts come as Title/Text pairs, except the pin toast, which has a single line.
        /// </summary>
        public static readonly string ToastTextHelpNotificationDismissedTitle = "Help Dismissed";
        public static readonly string ToastTextHelpNotificationDismissedText = "The help slide show is always available from settings.";

        public static readonly string ToastPinTextHelp = "Label Saved to Notes View";

        public static readonly string ToastTextScribbleViewTapNotificationDismissedTitle = "Scribble Opened";
        public static readonly string ToastTextScribbleViewTapNotificationDismissedText = "You can also tap images to open Scribble";

        public static readonly string ButtonTakePhoto = "Take Photo";
        public static readonly string ButtonSelectFromPhotoLibrary = "Select From Photo Library";

        /// <summary>
        /// One {0} slot for the reason. For example, string.Format(ErrorInitialisingRecordSession,
        /// "device busy") yields "Recording could not be started: device busy"; the playback string
        /// works the same way.
        /// </summary>
        public static readonly string ErrorInitialisingRecordSession = "Recording could not be started: {0}";
        public static readonly string ErrorInitialisingPlaybackSession = "Playback could not be started: {0}";
        public static readonly string ErrorInsufficientStorage = "Not enough storage space is available to continue recording.";
        public static readonly string ErrorSavingPhoto = "The photo could not be saved to the photos library.";

        /// <summary>
        /// Placeholder captions for an empty image slot: one for each way of adding an image, plus
        /// a fallback for when none is enabled.
        /// </summary>
        public static readonly string TextImagePlaceholderCameraEnabled = "Take a photo";
        public static readonly string TextImagePlaceholderSlideEnabled = "Add a PDF page";
        public static readonly string TextImagePlaceholderGalleryEnabled = "Add an image";
        public static readonly string TextImagePlaceholderScribbleEnabled = "Scribble";
        public static readonly string TextImagePlaceholderDisabled = "No image";

        /// <summary>
        /// string.Format(TextVersion, "3.2") gives "Version 3.2". Calling it with no argument
        /// throws FormatException.
        /// </summary>
        public static readonly string TextVersion = "Version {0}";

        /// <summary>
        /// One {0} slot, filled at the start of the sentence. Formatting with a name X gives "X
        /// stopped recording."
        /// </summary>
        public static readonly string NotificationBodyStoppedRecording = "{0} stopped recording.";
        /// <summary>
        /// Help links are kept as literal absolute URL strings, split by topic, with a separate
        /// user guide link for each platform. Nothing here checks them, so a malformed value shows
        /// up only when it is parsed or opened.
        /// </summary>
        public static readonly string URLAboutSelletorRecorder = "http://help.example/SelletorRecorder/AboutSelletorRecorder";
        public static readonly string URLAboutAudioNotetaker = "http://help.example/SelletorRecorder/AboutAudioNotetaker";
        public static readonly string URLWhatNext = "http://help.example/SelletorRecorder/WhatNext";
        public static readonly string URLWiFiTransferHelp = "http://help.example/SelletorRecorder/TransferHelp";
        public static readonly string URLHelpUserGuideIOS = "http://help.example/SelletorRecorder/iOS/Help/UserGuide";
        public static readonly string URLHelpUserGuideAndroid = "http://help.example/SelletorRecorder/Android/Help/UserGuide";

        /// <summary>
        /// Headings for the two colour lists, followed by the default, fallback and "new" names
        /// used for individual colours.
        /// </summary>
        public static readonly string ChunkColourListHeading = "Chunk Colours";
        public static readonly string SectionColourListHeading = "Section Colours";
        /// <summary>
        /// The suffix starts with a space so it can be joined straight onto a name after
        /// formatting. "Default" + string.Format(CopySuffix, 2) gives "Default (Copy 2)".
        /// </summary>
        public static readonly string CopySuffix = " (Copy {0})";
        public static readonly string ColourDefaultName = "Default";
        public static readonly string ColourUntitledName = "Colour";
        public static readonly string ColourNewName = "New Colour...";

        /// <summary>
        /// The next three Title/Text pairs are the validation messages for a colour key: missing
        /// name, duplicate name and no chunk colours.
        /// </summary>
        public static readonly string TemplateMissingNameTitle = "Name Missing!";
        public static readonly string TemplateMissingNameText = "Please give the colour key a meaningful name.";

        public static readonly string DuplicateTemplateMsgTitle = "Name already exists!";
        /// <summary>
        /// The slot takes the clashing name. string.Format(DuplicateTemplateMsgText, "Lecture")
        /// gives "Lecture already exists! Please choose a unique name."
        /// </summary>
        public static readonly string DuplicateTemplateMsgText = "{0} already exists! Please choose a unique name.";

        public static readonly string TemplateMissingColoursMsgTitle = "Colours Missing!";
        public static readonly string TemplateMissingColoursMsgText = "The colour key needs at least one chunk colour!";

        public static readonly string ColourTemplatesListHeader = "Hint: Tap 'Select' to copy and delete items.";

        /// <summary>
        /// Button caption, then the warning title and message for resetting a colour key.
        /// </summary>
        public static readonly string RestoreTemplateButtonName = "Restore";
        public static readonly string RestoreTemplateWarningTitle = "Restore Colour Key?";
        public static readonly string RestoreTemplateWarningMsgText = "This will restore the colour key to its initial state, removing any customisations.";

        /// <summary>
        /// Two alternative help texts for the name field, one for colour keys that can be renamed
        /// and one for keys that cannot.
        /// </summary>
        public static readonly string EditColourTemplateNameHelp = "Give the colour key a meaningful name.";
        public static readonly string EditColourTemplateNameHelpReadOnly = "This colour key cannot be renamed, however an editable copy can be made from the previous screen.";
        public static readonly string EditColourTemplateName = "Colour Key Name";

        /// <summary>
        /// string.Format(SectionNumberFormatString, 5) gives "Section 5".
        /// </summary>
        public static readonly string SectionNumberFormatString = "Section {0}";

        public static readonly string GlanceModeHelpText1 = "Tap Screen Once to Insert Section Break";
        public static readonly string GlanceModeHelpText2 = "Double Tap to Colour";

        public static readonly string InsertSectionBreakAccessabilityLabel = "Insert Section Break";

        public static readonly string BarButtonTitleSelect = "Select";

        public static readonly string IAPPurchaseButtonTitlePurchased = "Purchased";
        public static readonly string IAPSectionHeading = "Selletor Recorder Premium";

        /// <summary>
        /// Purchase outcomes come as Title/Description pairs: deferred approval, purchases not
        /// allowed, restore failed and restore succeeded.
        /// </summary>
        public static readonly string IAPDeferredPurchaseNotificationTitle = "Waiting For Approval";
        public static readonly string IAPDeferredPurchaseNotificationDescription = "Your purchase is awaiting approval from your family delegate.";
        public static readonly string IAPErrorStoreDisallowedNotificationTitle = "Unable to Make Purchases!";
        public static readonly string IAPErrorStoreDisallowedNotificationDescription = "Your app store account is not allowed to make purchases.";
        public static readonly string IAPErrorRestoreFailedTitle = "Restore Purchases Failed";
        public static readonly string IAPErrorRestoreFailedDescription = "Unable to restore purchased products, please try again later.";
        public static readonly string IAPRestoreSucceededTitle = "Purchases Restored";
        public static readonly string IAPRestoreSucceededDescription = "Your purchases have been restored.";
        /// <summary>
        /// A bare {0}, so formatting returns only the argument's text.
        /// string.Format(UpgradeSlidePriceLabelFormatSpecifier, "4.99") gives "4.99".
        /// </summary>
        public static readonly string UpgradeSlidePriceLabelFormatSpecifier = "{0}";

        /// <summary>
        /// Progress labels shown while slides load or a PDF is imported. Each ends with three dots
        /// rather than a single ellipsis character.
        /// </summary>
        public static readonly string ProgressTextLoadingSlides = "Loading Slides...";
        public static readonly string ProgressTextImportingPDF = "Importing PDF Document...";

        /// <summary>
        /// Title/message pair for a document that fails to open.
        /// </summary>
        public static readonly string ErrorFailedToOpenDocumentTitle = "Open Failed";
        public static readonly string ErrorFailedToOpenDocumentMessage = "An error occured while attempting to open the document.Please contact support @help.example for assistance.";
    }
}
