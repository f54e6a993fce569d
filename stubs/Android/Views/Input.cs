// Stand-in for Android's android.view input events (Xamarin.Android binding): MotionEvent, KeyEvent, DragEvent, Keycode, GestureDetector, ScaleGestureDetector.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
	[Flags]
	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
		Outside = 4,
		PointerDown = 5,
		PointerUp = 6,
		HoverMove = 7,
		Mask = 0xff,
		PointerIndexMask = 0xff00
	}

	/// <summary>A touch event: one or more pointers with their positions, and the positions between the last event and this one (history).</summary>
	public sealed class MotionEvent : Java.Lang.Object
	{
		private readonly PointerCoords[] m_pointers;
		private readonly int[] m_ids;
		private readonly List<PointerCoords[]> m_history = new List<PointerCoords[]>();

		private MotionEvent(long downTime, long eventTime, MotionEventActions action, PointerCoords[] pointers, int[] ids)
		{
			DownTime = downTime;
			EventTime = eventTime;
			Action = action;
			m_pointers = pointers;
			m_ids = ids;
		}

		/// <summary>
		/// metaState is ignored in this stub, unlike Android, which stores it in the event.
		/// </summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
		{
			return new MotionEvent(downTime, eventTime, action, new[] { new PointerCoords { X = x, Y = y, Pressure = 1 } }, new[] { 0 });
		}

		/// <summary>An event with several pointers (ids 0..n-1).</summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, PointF[] points)
		{
			return new MotionEvent(downTime, eventTime, action, points.Select(p => new PointerCoords { X = p.X, Y = p.Y, Pressure = 1 }).ToArray(), Enumerable.Range(0, points.Length).ToArray());
		}

		public static MotionEvent Obtain(MotionEvent other)
		{
			return other.Offset(0, 0);
		}

		/// <summary>Adds a historical position set (the pointers' positions before this event's).</summary>
		public void AddBatch(long eventTime, PointF[] points)
		{
			m_history.Add(points.Select(p => new PointerCoords { X = p.X, Y = p.Y, Pressure = 1 }).ToArray());
		}

		internal MotionEvent Offset(float dx, float dy)
		{
			MotionEvent copy = new MotionEvent(DownTime, EventTime, Action, m_pointers.Select(p => p.Moved(dx, dy)).ToArray(), m_ids);
			foreach (PointerCoords[] h in m_history)
				copy.m_history.Add(h.Select(p => p.Moved(dx, dy)).ToArray());
			return copy;
		}

		public void OffsetLocation(float deltaX, float deltaY)
		{
			foreach (PointerCoords p in m_pointers.Concat(m_history.SelectMany(h => h)))
			{
				p.X += deltaX;
				p.Y += deltaY;
			}
		}

		public long DownTime { get; }

		public long EventTime { get; }

		public MotionEventActions Action { get; set; }

		public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;

		public int ActionIndex => ((int)Action & 0xff00) >> 8;

		public int PointerCount => m_pointers.Length;

		public int HistorySize => m_history.Count;

		/// <summary>
		/// RawX follows GetX here, so OffsetLocation and Transform move it, while Android's raw
		/// coordinates ignore those calls.
		/// </summary>
		public float RawX => GetX();

		public float RawY => GetY();

		public float GetX() => m_pointers[0].X;

		public float GetY() => m_pointers[0].Y;

		public float GetX(int pointerIndex) => m_pointers[pointerIndex].X;

		public float GetY(int pointerIndex) => m_pointers[pointerIndex].Y;

		public float GetHistoricalX(int pos) => m_history[pos][0].X;

		public float GetHistoricalY(int pos) => m_history[pos][0].Y;

		public int GetPointerId(int pointerIndex) => m_ids[pointerIndex];

		public int FindPointerIndex(int pointerId) => Array.IndexOf(m_ids, pointerId);

		public void GetPointerCoords(int pointerIndex, PointerCoords outPointerCoords)
		{
			outPointerCoords.CopyFrom(m_pointers[pointerIndex]);
		}

		public void GetHistoricalPointerCoords(int pointerIndex, int pos, PointerCoords outPointerCoords)
		{
			outPointerCoords.CopyFrom(m_history[pos][pointerIndex]);
		}

		/// <summary>Maps every position through the matrix.</summary>
		public void Transform(Matrix matrix)
		{
			foreach (PointerCoords p in m_pointers.Concat(m_history.SelectMany(h => h)))
			{
				float[] pt = { p.X, p.Y };
				matrix.MapPoints(pt);
				p.X = pt[0];
				p.Y = pt[1];
			}
		}

		/// <summary>
		/// Empty here, while Android returns the event to a pool, after which it must not be used.
		/// </summary>
		public void Recycle()
		{
		}

		public override string ToString() => "MotionEvent { action=" + Action + ", x=" + GetX() + ", y=" + GetY() + " }";

		public sealed class PointerCoords : Java.Lang.Object
		{
			public float X { get; set; }

			public float Y { get; set; }

			public float Pressure { get; set; }

			public float Size { get; set; }

			public void CopyFrom(PointerCoords other)
			{
				X = other.X;
				Y = other.Y;
				Pressure = other.Pressure;
				Size = other.Size;
			}

			internal PointerCoords Moved(float dx, float dy) => new PointerCoords { X = X + dx, Y = Y + dy, Pressure = Pressure, Size = Size };
		}
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1,
		Multiple = 2
	}

	public enum Keycode
	{
		Unknown = 0,
		Back = 4,
		Enter = 66,
		Del = 67,
		Menu = 82,
		Headsethook = 79,
		MediaPlayPause = 85,
		MediaStop = 86,
		MediaNext = 87,
		MediaPrevious = 88,
		MediaRewind = 89,
		MediaFastForward = 90,
		MediaPlay = 126,
		MediaPause = 127
	}

	public class KeyEvent : Java.Lang.Object, Android.OS.IParcelable
	{
		public KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; }

		public Keycode KeyCode { get; }

		public int RepeatCount { get; set; }

		public int DescribeContents() => 0;

		/// <summary>
		/// Only action and key code are written, so RepeatCount is lost across a parcel, while
		/// Android's KeyEvent writes more fields.
		/// </summary>
		public void WriteToParcel(Android.OS.Parcel dest, Android.OS.ParcelableWriteFlags flags)
		{
			dest.WriteInt((int)Action);
			dest.WriteInt((int)KeyCode);
		}

		[Java.Interop.ExportField("CREATOR")]
		public static Android.OS.IParcelableCreator InitializeCreator() => new Creator();

		private sealed class Creator : Java.Lang.Object, Android.OS.IParcelableCreator
		{
			public Java.Lang.Object CreateFromParcel(Android.OS.Parcel source) => new KeyEvent((KeyEventActions)source.ReadInt(), (Keycode)source.ReadInt());

			public Java.Lang.Object[] NewArray(int size) => new Java.Lang.Object[size];
		}
	}

	public enum DragAction
	{
		Started = 1,
		Location = 2,
		Drop = 3,
		Ended = 4,
		Entered = 5,
		Exited = 6
	}

	public class DragEvent : Java.Lang.Object
	{
		public DragEvent(DragAction action, float x, float y, Java.Lang.Object localState, ClipData clipData)
		{
			Action = action;
			m_x = x;
			m_y = y;
			LocalState = localState;
			ClipData = clipData;
		}

		private readonly float m_x;
		private readonly float m_y;

		public DragAction Action { get; }

		public Java.Lang.Object LocalState { get; }

		public ClipData ClipData { get; }

		public bool Result { get; set; }

		public float GetX() => m_x;

		public float GetY() => m_y;
	}

	/// <summary>Detects taps, double taps and flings from touch events.</summary>
	public class GestureDetector : Java.Lang.Object
	{
		private const int DoubleTapTimeout = 300;
		private const float TouchSlop = 16;
		private readonly IOnGestureListener m_listener;
		private MotionEvent m_down;
		private MotionEvent m_previousUp;
		private bool m_moved;

		public GestureDetector(Context context, IOnGestureListener listener)
		{
			m_listener = listener;
		}

		public GestureDetector(IOnGestureListener listener) : this(null, listener)
		{
		}

		/// <summary>
		/// Unlike Android, this stub never calls OnLongPress, OnShowPress or OnDoubleTapEvent and
		/// uses a fixed touch slop of 16.
		/// </summary>
		public bool OnTouchEvent(MotionEvent e)
		{
			switch (e.ActionMasked)
			{
				case MotionEventActions.Down:
					m_down = MotionEvent.Obtain(e);
					m_moved = false;
					return m_listener.OnDown(e);
				case MotionEventActions.Move:
					if (m_down == null)
						return false;
					// The distances run from the down event to this one, so they add up over a
					// drag, while Android passes the distance moved since the previous scroll.
					float dx = m_down.GetX() - e.GetX(), dy = m_down.GetY() - e.GetY();
					if (!m_moved && dx * dx + dy * dy < TouchSlop * TouchSlop)
						return false;
					m_moved = true;
					return m_listener.OnScroll(m_down, e, dx, dy);
				case MotionEventActions.Up:
					if (m_down == null)
						return false;
					bool handled;
					if (m_moved)
					{
						// Velocity here is the average from down to up, and any drag past the slop
						// ends in OnFling, while Android measures the final speed and needs a
						// minimum fling velocity.
						float seconds = Math.Max(1, e.EventTime - m_down.EventTime) / 1000f;
						handled = m_listener.OnFling(m_down, e, (e.GetX() - m_down.GetX()) / seconds, (e.GetY() - m_down.GetY()) / seconds);
					}
					else
					{
						handled = m_listener.OnSingleTapUp(e);
						IOnDoubleTapListener dt = m_listener as IOnDoubleTapListener;
						if (dt != null && m_previousUp != null && e.EventTime - m_previousUp.EventTime < DoubleTapTimeout)
						{
							// Android calls OnDoubleTap on the second down with the first tap's
							// down event, but this stub calls it on the second up with the second
							// tap's down.
							handled |= dt.OnDoubleTap(m_down);
							m_previousUp = null;
						}
						else
						{
							// a single tap is confirmed once the double-tap timeout passes without a second tap
							MotionEvent up = MotionEvent.Obtain(e);
							m_previousUp = up;
							if (dt != null)
							{
								new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(() =>
								{
									if (m_previousUp == up)
									{
										m_previousUp = null;
										dt.OnSingleTapConfirmed(up);
									}
								}, DoubleTapTimeout);
							}
						}
					}
					m_down = null;
					return handled;
				default:
					m_down = null;
					return false;
			}
		}

		public interface IOnGestureListener
		{
			bool OnDown(MotionEvent e);

			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

			void OnLongPress(MotionEvent e);

			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

			void OnShowPress(MotionEvent e);

			bool OnSingleTapUp(MotionEvent e);
		}

		public interface IOnDoubleTapListener
		{
			bool OnDoubleTap(MotionEvent e);

			bool OnDoubleTapEvent(MotionEvent e);

			bool OnSingleTapConfirmed(MotionEvent e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
		{
			public virtual bool OnDown(MotionEvent e) => false;

			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;

			public virtual void OnLongPress(MotionEvent e)
			{
			}

			public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;

			public virtual void OnShowPress(MotionEvent e)
			{
			}

			public virtual bool OnSingleTapUp(MotionEvent e) => false;

			public virtual bool OnDoubleTap(MotionEvent e) => false;

			public virtual bool OnDoubleTapEvent(MotionEvent e) => false;

			public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
		}
	}

	/// <summary>Detects two-finger pinches: the scale factor is the change in the pointers' span.</summary>
	public class ScaleGestureDetector : Java.Lang.Object
	{
		private readonly IOnScaleGestureListener m_listener;
		private float m_previousSpan;

		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
		{
			m_listener = listener;
		}

		public bool IsInProgress { get; private set; }

		public float FocusX { get; private set; }

		public float FocusY { get; private set; }

		public float ScaleFactor { get; private set; } = 1f;

		public float CurrentSpan { get; private set; }

		public bool OnTouchEvent(MotionEvent e)
		{
			if (e.PointerCount < 2 || e.ActionMasked == MotionEventActions.Up || e.ActionMasked == MotionEventActions.Cancel || e.ActionMasked == MotionEventActions.PointerUp)
			{
				if (IsInProgress)
				{
					m_listener.OnScaleEnd(this);
					IsInProgress = false;
				}
				return true;
			}
			// Focus and span come from the first two pointers only here, while Android averages
			// over all pointers that are down.
			FocusX = (e.GetX(0) + e.GetX(1)) / 2;
			FocusY = (e.GetY(0) + e.GetY(1)) / 2;
			float dx = e.GetX(0) - e.GetX(1), dy = e.GetY(0) - e.GetY(1);
			CurrentSpan = (float)Math.Sqrt(dx * dx + dy * dy);
			if (!IsInProgress)
			{
				m_previousSpan = CurrentSpan;
				ScaleFactor = 1f;
				IsInProgress = m_listener.OnScaleBegin(this);
				return true;
			}
			ScaleFactor = m_previousSpan > 0 ? CurrentSpan / m_previousSpan : 1f;
			if (m_listener.OnScale(this))
				m_previousSpan = CurrentSpan;
			return true;
		}

		public interface IOnScaleGestureListener
		{
			bool OnScale(ScaleGestureDetector detector);

			bool OnScaleBegin(ScaleGestureDetector detector);

			void OnScaleEnd(ScaleGestureDetector detector);
		}

		public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
		{
			public virtual bool OnScale(ScaleGestureDetector detector) => false;

			public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;

			public virtual void OnScaleEnd(ScaleGestureDetector detector)
			{
			}
		}
	}
}
