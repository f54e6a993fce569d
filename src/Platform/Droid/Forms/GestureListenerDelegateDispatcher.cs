/*
 * Relays gestures from a GestureDetector to a weakly held controller, calling it only through the
 * tap or fling delegate interfaces it implements. With TreatFlingAsTap set, flings act as taps.
 * The first fling is held while a 600 ms timer runs. A second fling or confirmed tap inside that
 * window becomes a double tap on the held event, while timer expiry delivers the held event as a
 * single tap. One lock guards the held fling across gesture callbacks and the timer.
 */
using System;
using Android.Views;
using AudioNote.Platform.Droid.Util;

namespace AudioNote.Platform.Droid.Forms
{
	/// <summary>
	/// Extends the behaviour of GestureDetector.SimpleOnGestureListener to add
	/// support for asking its delegate to handle events any element
	/// of which is not currently overridden in the controller.
	/// </summary>
	internal class GestureListenerDelegateDispatcher : GestureDetector.SimpleOnGestureListener
	{
		/// <summary>
		/// Held weakly, so the dispatcher does not keep the controller alive. Once the controller
		/// is gone, delegating callbacks return false.
		/// </summary>
		WeakReference m_weakController;

		#region Explicit fling vs. double-tap detection on Android

		CountdownTimer m_pendingTimer;
		MotionEvent m_pendingFling;
		object m_pendingFlingLockObj;
		private const int FLING_THRESHOLD_MS = 600;
		public bool TreatFlingAsTap { get; set; }

		#endregion

		public GestureListenerDelegateDispatcher(IGestureListenerBaseDelegate controller)
		{
			m_weakController = new WeakReference(controller);
			m_pendingTimer = new CountdownTimer(FLING_THRESHOLD_MS, FLING_THRESHOLD_MS);
			m_pendingTimer.Finished += PendingTimer_Finished;
			m_pendingFlingLockObj = new object();
		}

		public override bool OnDoubleTap(MotionEvent e)
		{
			var target = m_weakController.Target as IGestureListenerTapDelegate;
			return target != null && target.OnDoubleTap(e);
		}

		public override bool OnSingleTapConfirmed(MotionEvent e)
		{
			lock (m_pendingFlingLockObj)
			{
				if (m_pendingFling != null)
				{
					m_pendingTimer.Cancel();
					var fling = m_pendingFling;
					m_pendingFling = null;
					// A tap within 600 ms of a held fling counts as a double tap on the fling's
					// event. For example, a fling at 1000 ms and a tap at 1400 ms differ by 400.
					if ((e.EventTime - fling.EventTime) < FLING_THRESHOLD_MS)
						return OnDoubleTap(fling);
				}
			}
            
            var target = m_weakController.Target as IGestureListenerTapDelegate;
			if (target != null)
				return target.OnSingleTap(e);
			return false;
		}

		public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			if (TreatFlingAsTap)
			{
				// Always use single-tap threshold for consistency
				lock (m_pendingFlingLockObj)
				{
					if (m_pendingFling != null)
					{
						m_pendingTimer.Cancel();

						var lastFling = m_pendingFling;
						m_pendingFling = null;
						if ((e1.EventTime - lastFling.EventTime) < FLING_THRESHOLD_MS)
							OnDoubleTap(lastFling);
						else
							OnSingleTapConfirmed(e1);
					}
					else
					{
						// Holds the first fling and starts the timer. While the flag is set,
						// flings never reach the fling delegate.
						m_pendingFling = e1;
						m_pendingTimer.Start();
					}
					return true;
				}
            }

			var target = m_weakController.Target as IGestureListenerFlingDelegate;
			return target != null && target.OnFling(e1, e2, velocityX, velocityY);
		}

		void PendingTimer_Finished(object sender, EventArgs e)
		{
			lock (m_pendingFlingLockObj)
			{
				if (m_pendingFling != null)
				{
					var fling = m_pendingFling;
					m_pendingFling = null;
					// The held fling is cleared first, so OnSingleTapConfirmed skips its pending
					// check and delivers the event as a single tap.
					OnSingleTapConfirmed(fling);
				}
			}
		}
	}
}
