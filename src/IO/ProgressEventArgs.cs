using System;
using AudioNote.Model;
using AudioNote.Util;
#if ANDROID
using Android.Util;
#endif


namespace AudioNote.IO
{
	/// <summary>
	/// Passed to ProgressChanged event handlers, to report on the progress of long tasks run on background threads.
	/// </summary>
	class ProgressEventArgs : EventArgs
	{
		/// <summary>
		/// The percentage of the long operation completed.
		/// </summary>
		private float percentDone;
		public float PercentDone
		{
			get { return percentDone; }
		}

		/// <summary>
		/// Initialises a new progress event.
		/// </summary>
		/// <param name="percentDone">The progress of the relevant background task, expressed as a percentage.</param>
		public ProgressEventArgs(float percentDone)
		{
			this.percentDone = percentDone;
		}
	}
}
