using System;
using System.Drawing;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AudioNote.Platform.Droid.View
{
	/// <summary>
	/// A horizontal scroll view that tells when the area it shows changes, and whether the user is dragging it.
	/// </summary>
	internal class ANHorizontalScrollView : HorizontalScrollView
	{
		/// <summary>
		/// Triggered when the view is scrolled; the arguments hold the area now shown, in pixels of the scrolled content.
		/// </summary>
		public event EventHandler<ScrollEventArgs> VisibleAreaChanged;

		public ANHorizontalScrollView(Context context)
			: base(context)
		{
		}

		public ANHorizontalScrollView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
		}

		protected ANHorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Gets whether the user's finger is on the view (from touch down until it is lifted).
		/// </summary>
		public bool UserDragging { get; private set; }

		public override bool OnTouchEvent(MotionEvent e)
		{
			switch (e.ActionMasked)
			{
				case MotionEventActions.Down:
				case MotionEventActions.Move:
					UserDragging = true;
					break;
				case MotionEventActions.Up:
				case MotionEventActions.Cancel:
					UserDragging = false;
					break;
			}
			return base.OnTouchEvent(e);
		}

		protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
			base.OnScrollChanged(l, t, oldl, oldt);
			VisibleAreaChanged?.Invoke(this, new ScrollEventArgs(new Rectangle(l, t, Width, Height)));
		}
	}

	/// <summary>
	/// The area a scroll view shows after it was scrolled.
	/// </summary>
	internal class ScrollEventArgs : EventArgs
	{
		public ScrollEventArgs(Rectangle visibleRectangle)
		{
			VisibleRectangle = visibleRectangle;
		}

		/// <summary>
		/// Gets the area shown, in pixels of the scrolled content.
		/// </summary>
		public Rectangle VisibleRectangle { get; private set; }
	}
}
