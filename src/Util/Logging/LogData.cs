namespace AudioNote.Util.Logging
{
	/// <summary>
	/// One logged usage event (see <see cref="IUsageLogger"/>).
	/// </summary>
	internal class LogData
	{
	}
}
