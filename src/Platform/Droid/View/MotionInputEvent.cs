using Android.Views;
using AudioNote.View;
using PointF = System.Drawing.PointF;

namespace AudioNote.Platform.Droid.View
{
	/// <summary>
	/// A platform-neutral view of an Android touch event: its kind and its (first pointer's) location in dp.
	/// </summary>
	internal class MotionInputEvent : IMotionInputEvent
	{
		/// <summary>
		/// The wrapped event is kept as given; every property reads it afresh, so a recycled
		/// MotionEvent changes what this object reports.
		/// </summary>
		private readonly MotionEvent m_nativeEvent;

		public MotionInputEvent(MotionEvent nativeEvent)
		{
			m_nativeEvent = nativeEvent;
		}

		/// <summary>
		/// Gets the Android event.
		/// </summary>
		public MotionEvent NativeEvent
		{
			get { return m_nativeEvent; }
		}

		/// <summary>
		/// GetX and GetY read pointer index 0, so even for a second finger's PointerDown or
		/// PointerUp this is the first pointer's position, not the finger that changed. A new
		/// PointF is built, converted from px to dp, on every read.
		/// </summary>
		public PointF Location
		{
			get { return new PointF(AndroidUtils.ConvertPxToDp(m_nativeEvent.GetX()), AndroidUtils.ConvertPxToDp(m_nativeEvent.GetY())); }
		}

		public MotionInputEventAction Action
		{
			get
			{
				// ActionMasked strips the pointer-index bits, so a second or later finger going
				// down or up still matches PointerDown or PointerUp below.
				switch (m_nativeEvent.ActionMasked)
				{
					// The first finger and any extra finger both start a gesture, and both kinds
					// of lift end one, so callers can't tell them apart.
					case MotionEventActions.Down:
					case MotionEventActions.PointerDown:
						return MotionInputEventAction.Begin;
					case MotionEventActions.Move:
						return MotionInputEventAction.Move;
					case MotionEventActions.Up:
					case MotionEventActions.PointerUp:
						return MotionInputEventAction.End;
					case MotionEventActions.Cancel:
						return MotionInputEventAction.Cancel;
					// Outside, hover and scroll actions, among others, fall through to Unknown.
					default:
						return MotionInputEventAction.Unknown;
				}
			}
		}
	}
}
