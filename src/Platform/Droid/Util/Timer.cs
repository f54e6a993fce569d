using AudioNote.Util;
using System;
using System.Threading;
using Android.OS;
using Java.Util.Concurrent;

namespace AudioNote.Platform.Droid.Util
{
	// Workaround for working with async -> sync issues due to the lifetime of the Handler class.
	// We cannot put the handler as a member of the Timer class as there will be lifecycle issues
	// with the runnable instance getting collected by the GC prior to the TickHandler instance.
	//
	// We encapsulate the Timer parent into a TickHandler instance to run the Timer's async
	// ticking routine to allow an event handler to be attached to.
	internal class Timer : TimerBase
	{
		/// <summary>
		/// Holds the Timer weakly. Once the timer is collected, ticks do nothing.
		/// </summary>
		private class TickHandler : Java.Lang.Object, Java.Lang.IRunnable
		{
			private WeakReference<Timer> m_parent;

			public TickHandler(Timer timer)
			{
				if (timer == null)
					throw new ArgumentNullException(nameof(timer));
				m_parent = new WeakReference<Timer>(timer);
			}

			public void Run()
			{
				// Get Timer instance.
				Timer parent = null;
				if (!m_parent.TryGetTarget(out parent))
					return;

				// If not enabled, disregard.
				if (!parent.m_enabled)
					return;

				// Post handler and run event handlers on the main thread.
				var handler = new Handler(Looper.MainLooper);
				// m_enabled is checked again on the main thread, since the timer may be disabled
				// between the post and the run.
				handler.Post(
					() =>
					{
						if (parent.m_enabled)
							parent.OnTick(new EventArgs());
					});
			}
		}

		IScheduledFuture m_runningTask;
		ScheduledThreadPoolExecutor m_stpe;
		int m_interval;
		bool m_enabled;

		public override bool Enabled
		{
			get
			{
				return m_enabled;
			}
			set
			{
				// Setting the current value does nothing.
				if (value == m_enabled)
					return;

				if (value == true)
					EnableTimer();
				else
					DisableTimer();
			}
		}

		public override int Interval
		{
			get
			{
				return m_interval;
			}
			set
			{
				// Intervals below 1 ms become 1. A change while enabled restarts the schedule, so
				// the next tick is a full new interval away.
				value = Math.Max(1, value);
				if (m_interval != value)
				{
					m_interval = value;
					if (m_enabled)
					{
						DisableTimer();
						EnableTimer();
					}
				}
			}
		}

		public Timer() : base()
		{
			m_stpe = null;
			m_runningTask = null;
			m_enabled = false;
			m_interval = 1000;
		}

		public override void Dispose()
		{
			//
			// Our internal TickHandler's reference to the parent Timer is weak, but the
			// scheduled executor requires explicit shutdown.
			//
			Enabled = false;
		}

		private void EnableTimer()
		{
			// A non-null executor means the timer is running, so a second one is never started.
			if (m_stpe != null)
				return;

			m_stpe = new ScheduledThreadPoolExecutor(1);
			// With a fixed delay, each wait counts from the end of the previous Run. Run only
			// posts, so ticks do not pile up. The first tick comes after one interval.
			m_runningTask = m_stpe.ScheduleWithFixedDelay(new TickHandler(this),
						    m_interval, m_interval, TimeUnit.Milliseconds);
			m_enabled = true;
		}

		private void DisableTimer()
		{
			if (m_runningTask != null)
			{
				// Cancel(true) interrupts a Run in progress. A tick already posted sees m_enabled
				// false and is skipped.
				m_runningTask.Cancel(true);
				m_stpe.ShutdownNow();
				m_stpe = null;
				m_enabled = false;
			}
		}
	}
}
