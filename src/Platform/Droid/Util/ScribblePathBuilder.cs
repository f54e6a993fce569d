using System.Collections.Generic;
using System.Drawing;
using Android.Views;
using AudioNote.Platform.Droid.View;
using AudioNote.View;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Util
{
	class ScribblePathBuilder : ScribblePathBuilderBase
    {
        protected override IEnumerable<PointF> GetPointerCoords(IMotionInputEvent e)
        {
            MotionEvent nativeEvent = ((MotionInputEvent)e).NativeEvent;
            var pointerIndex = nativeEvent.FindPointerIndex(CurrentPointerId);
            // If the current pointer is not part of this event, nothing is yielded.
            if (pointerIndex > -1)
            {
                var pointerCoords = new MotionEvent.PointerCoords();

                // NB Because we're using the native Android touch events wrapped inside a
                // ANMotionEventWrapper wrapped inside a platform-agnostic input event,
                // we cannot simply copy all this data as-is (or repackage it) because we'd introduce
                // Android dependencies onto the platform-agnostic code. Therefore, we have to
                // extract the data from the Android SDK-specific motion event object and place it in
                // our own platform-agnostic objects.  Hence, all the copying and awful code here.

                // process historical points first - these are events that came in between
                // the current batch of events that we process here
                // NB scale to DP - we'll need it that way
                for (int i = 0; i < nativeEvent.HistorySize; i++)
				{
					// Historical samples come out oldest first, ahead of the current position, so
					// the points are in time order, each converted from px to dp.
					nativeEvent.GetHistoricalPointerCoords(pointerIndex, i, pointerCoords);
					yield return new PointF(AndroidUtils.ConvertPxToDp(pointerCoords.X), AndroidUtils.ConvertPxToDp(pointerCoords.Y));
				}

				nativeEvent.GetPointerCoords(pointerIndex, pointerCoords);
				yield return new PointF(AndroidUtils.ConvertPxToDp(pointerCoords.X), AndroidUtils.ConvertPxToDp(pointerCoords.Y));
            }
        }

        protected override int GetPointerId(IMotionInputEvent e)
		{
			MotionEvent motionEvent = ((MotionInputEvent)e).NativeEvent;
			// This is always the pointer at index 0, which need not be CurrentPointerId in later
			// events.
			return motionEvent.GetPointerId (0);
		}
	}
}
