namespace AudioNote.Platform.Droid.Forms
{
	/// <summary>
	/// The controller a <see cref="GestureListenerDelegateDispatcher"/> hands gestures to; the gestures
	/// it handles are named by the delegate interfaces that extend this one.
	/// </summary>
	internal interface IGestureListenerBaseDelegate
	{
	}
}
