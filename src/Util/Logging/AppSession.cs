namespace AudioNote.Util.Logging
{
	/// <summary>
	/// One run of the app, whose usage events are uploaded together (see <see cref="IUsageLogger"/>).
	/// </summary>
	internal class AppSession
	{
	}
}
