/*
 * Turns Android's CountDownTimer callbacks into .NET events: each tick raises Tick with the
 * milliseconds left, and the end of the countdown raises Finished.
 */
using Android.OS;
using System;

namespace AudioNote.Platform.Droid.Util
{
	internal class CountdownTimer : Android.OS.CountDownTimer
	{
		public event EventHandler Finished;

		public class TickEventArgs : EventArgs
		{
			public long MillisRemaining { get; }
			public TickEventArgs(long millisRemaining)
			{
				this.MillisRemaining = millisRemaining;
			}
		}

		public event EventHandler<TickEventArgs> Tick;


		public CountdownTimer(long time_ms, long notificationInterval_ms) : base(time_ms, notificationInterval_ms)
		{
		}

		/// <summary>
		/// The Android runtime uses this constructor to wrap an existing Java instance from its JNI
		/// handle.
		/// </summary>
		protected CountdownTimer(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public override void OnFinish()
		{
			// When nothing is subscribed, no event is raised.
			if(Finished != null)
				Finished(this, new EventArgs());
		}

		public override void OnTick(long millisUntilFinished)
		{
			if(Tick != null)
				Tick(this, new TickEventArgs(millisUntilFinished));
		}
	}
}
