namespace AudioNote.Forms
{
	/// <summary>
	/// A screen of the app (on Android an Activity). The controllers pass it back to the platform
	/// to show alerts and start other screens over it.
	/// </summary>
	internal interface IWindow
	{
	}
}
