namespace AudioNote.Platform.Droid
{
	/// <summary>The resource symbols (<see cref="AudioNote.Resource"/>) under the name the Android code also uses.</summary>
	public class Resource : AudioNote.Resource
	{
	}

	/// <summary>Ids of the strings that dialogs show.</summary>
	internal static class DialogStrings
	{
		/// <summary>
		/// Each alias is a const copy of a generated resource id, so it is fixed at compile time
		/// and usable in switch cases and attribute arguments.
		/// </summary>
		public const int ConfirmDeleteRecordingTitle = Resource.String.ConfirmDeleteRecordingTitle;
		public const int ConfirmDeleteRecordingMessage = Resource.String.ConfirmDeleteRecordingMessage;
	}

	/// <summary>Ids of the strings that many screens share.</summary>
	internal static class SharedStrings
	{
		public const int Cancel = Resource.String.cancel;
		/// <summary>
		/// The alias name differs from the resource name, deleteDialogButton.
		/// </summary>
		public const int Delete = Resource.String.deleteDialogButton;
	}

	/// <summary>Ids of the recorder's strings.</summary>
	internal static class RecorderStrings
	{
		public const int ShareFileChooserTitle = Resource.String.ShareFileChooserTitle;
	}

	/// <summary>Ids of the Selletor app's strings.</summary>
	internal static class SelletorStrings
	{
		public const int RecordSeeOurWebsite = Resource.String.RecordSeeOurWebsite;
		public const int RecQualityFooterText = Resource.String.RecQualityFooterText;
		public const int RecQualityFooterText2 = Resource.String.RecQualityFooterText2;
	}
}
