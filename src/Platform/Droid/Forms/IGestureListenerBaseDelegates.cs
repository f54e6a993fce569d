/*
 * Two gesture callback contracts that both extend the base delegate. One receives a fling between
 * two motion events with its velocities, and the other receives single and double taps.
 */
using Android.Views;

namespace AudioNote.Platform.Droid.Forms
{
	internal interface IGestureListenerFlingDelegate : IGestureListenerBaseDelegate
	{
		bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
	}

    internal interface IGestureListenerTapDelegate : IGestureListenerBaseDelegate
    {
		bool OnSingleTap(MotionEvent e);
		bool OnDoubleTap(MotionEvent e);
    }
}
