using System;

namespace AudioNote.Platform.Droid.Util
{
    /// <summary>
    /// PanGestureDetector is a convenience class used to detect 1- or 2-finger pan gestures.
    /// It would be nice if Android included this, but it doesn't provide much more than
    /// a simple tap gesture when presented with two simultaneous touches, and we can't
    /// simply compare touch distances because one of the touches could be a palm accidentally
    /// grazing the screen
    /// </summary>
    internal class PanGestureDetector
    {
        /// <summary>
        /// This is both the window for a second finger after the first and the grace delay before
        /// ending a pan once fingers lift.
        /// </summary>
        const long POINTER_DOWN_MAX_TIME_DIFF_MS = 100L;
        public event EventHandler<PanEventArgs> PanChanged;
        public event EventHandler PanStarted; 
        public event EventHandler PanFinished;

        public class PanEventArgs : EventArgs
        {
            public float DistanceX { get; }
            public float DistanceY { get; }

            public PanEventArgs(float distanceX, float distanceY)
            {
                DistanceX = distanceX;
                DistanceY = distanceY;
            }
        }

        public bool PanInProgress => m_panInProgress;

        bool m_pointer1Down;
        bool m_pointer2Down;
        bool m_panInProgress;
        int m_pointerID;
        float m_lastX;
        float m_lastY;
        long m_pointer1DownTime;
        long m_pointer2DownTime;
        private CountdownTimer m_resetTimer;

        public PanGestureDetector()
        {
            // Finished fires once this interval has passed after Start, and it is used to end a
            // pan.
            m_resetTimer = new CountdownTimer(POINTER_DOWN_MAX_TIME_DIFF_MS, POINTER_DOWN_MAX_TIME_DIFF_MS);
            m_resetTimer.Finished += ResetTimer_Elapsed;
            Reset();
        }

        public bool OnTouchEvent(Android.Views.MotionEvent e)
        {
            bool eventsIncludedInPan = true;

            // check time since last pointer down, only do for pointer1 to simplify race conditions
            // (if this code becomes generalized to support more than 2 pointers, then we would need
            // to add support for pointer2)
            if (m_pointer1Down && !m_panInProgress)
            {
                // This runs before dispatch so a stale first finger is cleared first. For example,
                // first finger at 1000 ms and second at 1150 ms gives 150 > 100, so after the
                // reset the PointerDown sees no first finger and starts no pan.
                long pointerDownTimeDelta = e.EventTime - m_pointer1DownTime;

                if (pointerDownTimeDelta > POINTER_DOWN_MAX_TIME_DIFF_MS)
                {
                    // finger 1 was down for a long time on its own then another finger appeared...
                    // this isn't a pan gesture so just reset everything
                    Reset();
                }
            }

            // The return value says whether this event belongs to a pan; Down always returns
            // false.
            switch (e.ActionMasked)
            {
                case Android.Views.MotionEventActions.Down:
                    eventsIncludedInPan = HandleDownEvent(e);
                    break;
                case Android.Views.MotionEventActions.PointerDown:
                    eventsIncludedInPan = HandleAdditionalPointerDownEvent(e);
                    break;
                case Android.Views.MotionEventActions.Move:
                    eventsIncludedInPan = HandleMoveEvent(e);
                    break;
                case Android.Views.MotionEventActions.PointerUp:
                    eventsIncludedInPan = HandleAdditionalPointerUpEvent(e);
                    break;
                case Android.Views.MotionEventActions.Up:
                    eventsIncludedInPan = HandleUpEvent(e);
                    break;
                default:
                    break;
            }
            return eventsIncludedInPan;
        }

        private bool HandleDownEvent(Android.Views.MotionEvent e)
        {
            // The finger is tracked by ID, not index, because indices shift as other pointers
            // lift.
            m_pointerID = e.GetPointerId(0);
            m_pointer1Down = true;
            m_pointer1DownTime = e.EventTime;

            // Cancelling lets a finger that returns within the grace delay continue the same pan
            // instead of finishing it.
            m_resetTimer.Cancel();

            // save initial position - will use this to
            // calculate change in position
            m_lastX = e.GetX(0);
            m_lastY = e.GetY(0);

            return false;
        }

        private bool HandleAdditionalPointerDownEvent(Android.Views.MotionEvent e)
        {
            // 2nd pointer down will begin pan gesture, provided this is within
            // a short while after 1st pointer down
            if (!m_panInProgress && m_pointer1Down)
            {
                // The only gate is timing; no distance between the fingers is checked.
                m_panInProgress = true;
                OnPanStarted();
            }

            m_pointer2DownTime = e.EventTime;
            m_pointer2Down = true;

            return m_panInProgress;
        }

        private bool HandleMoveEvent(Android.Views.MotionEvent e)
        {
            if (m_panInProgress)
            {
                var pointerIndex = e.FindPointerIndex(m_pointerID);
                if (pointerIndex < 0)
                {
                    // pointer ID has not been found - odd, but handle it
                    pointerIndex = 0;
                    m_pointerID = e.GetPointerId(pointerIndex);
                    m_lastX = e.GetX(pointerIndex);
                    m_lastY = e.GetY(pointerIndex);
                }
                float newX = e.GetX(pointerIndex);
                float newY = e.GetY(pointerIndex);
                // Deltas are since the previous move, not since the pan began. For example, x
                // going from 100 to 104 reports 4.
                float distanceX = newX - m_lastX;
                float distanceY = newY - m_lastY;
                OnPanChanged(distanceX, distanceY);
                m_lastX = newX;
                m_lastY = newY;
            }
            return m_panInProgress;
        }

        private bool HandleAdditionalPointerUpEvent(Android.Views.MotionEvent e)
        {
            // close to the time the 2nd pointer goes up, the 1st one should
            // be lifted too

            m_pointer2Down = false;
 
            return m_panInProgress;
        }

        private bool HandleUpEvent(Android.Views.MotionEvent e)
        {
            if (m_panInProgress)
            {
                // The pan stays in progress after the first finger lifts, so a quick re-touch
                // resumes it.
                m_pointer1Down = false;

                // start timer - we will need to reset everything if another finger
                // doesn't appear soon; therefore we need to wait a short time before
                // reset to give it a chance to reappear

                if(!m_pointer2Down)
                {
                    // The timer starts only if no second finger is still down.
                    m_resetTimer.Start();                
                }
            }

            return m_panInProgress;
        }

        private void ResetTimer_Elapsed(object sender, EventArgs e)
        {
            // If a finger came down again before the timer fired, the pan is kept and not
            // finished.
            if (!m_pointer1Down)
            {
                // pointer 1 is still up - safe to reset
                Reset();

                OnPanFinished();
            }
        }

        /// <summary>
        /// The last position and the timer are left as they are; the next Down overwrites the
        /// position.
        /// </summary>
        private void Reset()
        {
            m_pointer1Down = false;
            m_pointer2Down = false;
            m_panInProgress = false;
            m_pointer1DownTime = 0L;
            m_pointer2DownTime = 0L;
            m_pointerID = 0;
        }

        private void OnPanChanged(float distanceX, float distanceY)
        {
            if (PanChanged != null)
            {
                PanChanged(this, new PanEventArgs(distanceX, distanceY));
            }
        }

        private void OnPanStarted()
        {
            if (PanStarted != null)
            {
                PanStarted(this, EventArgs.Empty);
            }
        }

        private void OnPanFinished()
        {
            if (PanFinished != null)
            {
                PanFinished(this, EventArgs.Empty);
            }
        }
    }
}
