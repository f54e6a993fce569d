/*
 * Adapts a GestureDetector to a view's touch listener by handing every touch event to it and
 * returning its result as whether the event was consumed.
 */
using Android.Views;
using System;

namespace AudioNote.Platform.Droid.Util
{
	using View = Android.Views.View;

	internal class TouchGestureListener : Java.Lang.Object, View.IOnTouchListener
	{
		private readonly GestureDetector _detector;
		public TouchGestureListener(GestureDetector detector)
		{
			_detector = detector;
		}

		public bool OnTouch(View v, MotionEvent e)
		{
			return _detector.OnTouchEvent(e);
		}
	}
}
