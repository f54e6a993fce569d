namespace AudioNote.Util
{
	/// <summary>
	/// Progress of a long task, with the state the task reports it for (e.g. the name of the file
	/// being sent). It is the <see cref="AudioNote.IO.ProgressEventArgs"/> under the names its
	/// handlers here read.
	/// </summary>
	internal class ProgressEventArgs : AudioNote.IO.ProgressEventArgs
	{
		/// <summary>
		/// The percentage of the task completed (<see cref="AudioNote.IO.ProgressEventArgs.PercentDone"/>).
		/// </summary>
		public float Progress
		{
			// PercentDone is passed through unchanged, so this is a percentage (50 when half
			// done), not a fraction.
			get { return PercentDone; }
		}

		/// <summary>
		/// The state the progress is reported for.
		/// </summary>
		public object UserState { get; private set; }

		/// <summary>
		/// Initialises a new progress event.
		/// </summary>
		/// <param name="progress">The percentage of the task completed.</param>
		/// <param name="userState">The state the progress is reported for.</param>
		public ProgressEventArgs(float progress, object userState)
			: base(progress)
		{
			// userState is stored as given and may be null.
			UserState = userState;
		}
	}
}
