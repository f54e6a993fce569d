using System;

namespace AudioNote.Util
{
	/// <summary>
	/// A timer raising <see cref="Tick"/> on the main thread every <see cref="Interval"/> milliseconds while enabled.
	/// The platform supplies the implementation (on Android <see cref="AudioNote.Platform.Droid.Util.Timer"/>).
	/// </summary>
	internal abstract class TimerBase : IDisposable
	{
		/// <summary>
		/// Raised every interval while the timer is enabled.
		/// </summary>
		public event EventHandler Tick;

		/// <summary>
		/// Gets or sets a value indicating whether the timer is running.
		/// </summary>
		public abstract bool Enabled { get; set; }

		/// <summary>
		/// Gets or sets the interval between ticks, in milliseconds.
		/// </summary>
		public abstract int Interval { get; set; }

		/// <summary>
		/// Creates a timer for the platform.
		/// </summary>
		public static TimerBase CreateTimer()
		{
			return new AudioNote.Platform.Droid.Util.Timer();
		}

		/// <summary>
		/// Creates a timer for the platform that keeps to its interval as closely as the platform allows
		/// (used to poll audio playback and recording).
		/// </summary>
		public static TimerBase CreateAccurateTimer()
		{
			return new AudioNote.Platform.Droid.Util.Timer();
		}

		/// <summary>
		/// Releases the platform resources of the timer.
		/// </summary>
		public abstract void Dispose();

		/// <summary>
		/// Raises the <see cref="Tick"/> event.
		/// </summary>
		/// <param name="e">EventArgs.</param>
		protected virtual void OnTick(EventArgs e)
		{
			if (Tick != null)
				Tick(this, e);
		}
	}
}
