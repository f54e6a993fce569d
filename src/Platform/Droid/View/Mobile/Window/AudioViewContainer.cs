/*
 * Connects the platform-neutral audio view to Android. It creates the element views, converts
 * scroll positions and touch points between pixels and dp, and passes taps, flings and double taps
 * to the audio view or to its listeners. Its parent must be a horizontal scroll view, and several
 * members cast it without checking. ScrollRectIntoView, OnSizeChanged and Window_SizeChanged work
 * together to keep the right-hand end of the content in view as the content grows or the window is
 * resized. They share m_scrollingToEnd, which ScrollRectIntoView sets when a target reaches the
 * content's end and OnSizeChanged clears. Every scroll change raises VisibleAreaChanged and
 * resizes the window's scroll buttons.
 */
using System;
using System.Drawing;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using AudioNote.Model;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Util;
using AudioNote.View.Mobile;
using AudioNote.View.Mobile.Window;

namespace AudioNote.Platform.Droid.View.Mobile.Window
{
	internal class AudioViewContainer : GroupElement, IAudioViewWindow, IGestureListenerTapDelegate, IGestureListenerFlingDelegate
	{
		public event EventHandler<XPTapEventArgs> XPTapped;
		public event EventHandler ClientRectangleChanged;
		public event EventHandler VisibleAreaChanged;

		/// <summary>
		/// The owning window holds the overlaid scroll buttons, so the button properties here read
		/// and write through it.
		/// </summary>
		private AudioViewWindow m_window;
		/// <summary>
		/// While this is set, OnSizeChanged keeps moving to the end as the content widens. It is
		/// cleared once the view reaches the end or the user drags.
		/// </summary>
		private bool m_scrollingToEnd;
		/// <summary>
		/// Holds the visible area last seen by the scroll-change handler, so that a new area can be
		/// compared with it and a scroll direction worked out.
		/// </summary>
		private RectangleF m_oldVisibleArea;
		private GestureDetector m_tapGestureDetector;

		public AudioViewContainer(int width, int height, AudioViewWindow window)
		    : base(window.Context)
		{
			Initialize(width, height, window);
		}

		public AudioView AudioView { get; set; }

		public IAudioViewGroupView RootView => this;

		public bool ScrollToEndButtonVisible
		{
			get => m_window.ScrollToEndButtonVisible;
			set => m_window.ScrollToEndButtonVisible = value;
		}

		/// <summary>
		/// Taken from the bounds of the first child element in the model, in dp, rather than from
		/// this view's own pixel size.
		/// </summary>
		public SizeF ClientSize => new(this.RootView.Model.ChildElements[0].Bounds.Width, this.RootView.Model.ChildElements[0].Bounds.Height);

		public RectangleF ClientRectangle => this.Bounds;

		/// <summary>
		/// Gives the scroll view's viewport in dp: X is the horizontal scroll offset and Y is the
		/// scroll view's own position. It is an empty rectangle when the parent is not a
		/// HorizontalScrollView, for example before the view is attached.
		/// </summary>
		public RectangleF VisibleArea
		{
			get
			{
				var scrollView = this.Parent as HorizontalScrollView;
				if (scrollView != null)
				{
					return new RectangleF(AndroidUtils.ConvertPxToDp(scrollView.ScrollX), AndroidUtils.ConvertPxToDp(scrollView.GetY()), AndroidUtils.ConvertPxToDp(scrollView.Width), AndroidUtils.ConvertPxToDp(scrollView.Height));
				}
				return default;
			}
		}

		public ScrollDirection LastScrollDirection { get; private set; }

		/// <summary>
		/// Unlike VisibleArea, this does not handle a missing scroll-view parent, so it needs one.
		/// </summary>
		public PointF ContentScrollOffset
		{
			get
			{
				var scrollView = this.Parent as HorizontalScrollView;
				return new PointF(AndroidUtils.ConvertPxToDp(scrollView.ScrollX),
					AndroidUtils.ConvertPxToDp(scrollView.ScrollY));
			}
		}

		public bool ScrollRightToCursorButtonVisible
		{
			get => m_window.ScrollRightToCursorButtonVisible;
			set => m_window.ScrollRightToCursorButtonVisible = value;
		}

		public bool ScrollLeftToCursorButtonVisible
		{
			get => m_window.ScrollLeftToCursorButtonVisible;
			set => m_window.ScrollLeftToCursorButtonVisible = value;
		}

		public IAudioViewGroupView CreateGroupView()
		{
			return new GroupElement(this.Context);
		}

		public IAudioViewSectionView CreateSectionView()
		{
			// The parent must already be an ANHorizontalScrollView when a section view is created,
			// because the cast would otherwise throw.
			return new SectionElement(this.Context, (ANHorizontalScrollView)this.Parent);
		}

		public IAudioViewChunkView CreateChunkView()
		{
			return new ChunkElement(this.Context);
		}

		public IAudioViewCursorView CreateCursorView()
		{
			return new CursorElement(this.Context);
		}

		public IAudioViewSectionNumberView CreateSectionNumberView()
		{
			// Section number elements are added to the window rather than to this scrolled
			// content, and the proxy links each one back to this container.
			var element = m_window.CreateSectionNumberElement();
			return new SectionNumberProxy(element, this);
		}

		public IAudioViewTimeLimitView CreateTimeLimitView()
		{
			return new TimeLimitElement(this.Context);
		}

		public void SuspendAnimations()
		{
			// Not Implemented
		}

		public void ResumeAnimations()
		{
			// Not Implemented
		}

		/// <summary>
		/// Works in dp and pixels. If the scroll view is 1000px wide at ScrollX 200, a rect from
		/// 500px to 1300px ends past 1200, so the view scrolls to 300. A rect at least as wide as
		/// the viewport, or one starting left of ScrollX, is aligned to its left edge. A rect that
		/// is already fully visible leaves scrollToX at -1, and nothing moves.
		/// </summary>
		public void ScrollRectIntoView(RectangleF rect, bool animate)
		{
			// Widens the target so the scroll-to-end button, which sits over the right edge, does
			// not hide the end of the target.
			if (m_window.ScrollToEndButtonVisible)
			{
				rect.Width = rect.Width + m_window.ScrollToEndButtonSize;
			}

			// Reaching the content's right edge turns on follow-to-end for the size changes that
			// come after.
			if (rect.Right >= this.ClientSize.Width)
			{
				m_scrollingToEnd = true;
			}

			var hsv = (HorizontalScrollView)this.Parent;
			// Left and top are clamped to 0, but the right edge is not.
			var leftX = Math.Max(AndroidUtils.ConvertDpToPxInt(rect.X), 0);
			var leftY = Math.Max(AndroidUtils.ConvertDpToPxInt(rect.Y), 0);
			var rightX = AndroidUtils.ConvertDpToPxInt(rect.Right);
			var width = AndroidUtils.ConvertDpToPxInt(rect.Width);

			var scrollToX = -1;
			if (leftX < hsv.ScrollX || width >= hsv.Width)
			{
				scrollToX = leftX;
			}
			else if (rightX > hsv.ScrollX + hsv.Width)
			{
				scrollToX = rightX - hsv.Width;
			}

			if (scrollToX > -1)
			{
				if (scrollToX > hsv.GetChildAt(0).Width)
				{
					// The target lies beyond the current content width, so the scroll is posted to the
					// main looper to run after the content has been laid out
					var handler = new Handler(Looper.MainLooper);
					handler.Post(() => hsv.ScrollTo(scrollToX, leftY));
					
					return;
				}
				hsv.ScrollTo(scrollToX, leftY);
			}
		}

		/// <summary>
		/// Only left edges are compared, so a change that leaves X the same is recorded as None.
		/// </summary>
		public void NotifyScrollOffsetChanged(RectangleF oldVisibleArea, RectangleF newVisibleArea)
		{
			if(newVisibleArea.Left > oldVisibleArea.Left)
			{
				this.LastScrollDirection = ScrollDirection.Right;
			}
			else if(newVisibleArea.Left < oldVisibleArea.Left)
			{
				this.LastScrollDirection = ScrollDirection.Left;
			}
			else
			{
				this.LastScrollDirection = ScrollDirection.None;
			}

			this.OnVisibleAreaChanged(new EventArgs());
			this.LayoutScrollButtonView();
		}

		/// <summary>
		/// Touch points arrive in pixels and are raised in dp. Returning true consumes the gesture.
		/// </summary>
		public bool OnSingleTap(MotionEvent e)
		{
			var convertedPointF = new PointF(AndroidUtils.ConvertPxToDp(e.GetX()), AndroidUtils.ConvertPxToDp(e.GetY()));
			this.OnXPTapped(new XPTapEventArgs(convertedPointF));

			return true;
		}

		/// <summary>
		/// A fling is treated as a tap at the point where it started, and its velocities are
		/// ignored.
		/// </summary>
		public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			this.OnSingleTap(e1);

			return true;
		}

		public bool OnDoubleTap(MotionEvent e)
		{
			this.AudioView.ToggleZoom();

			return true;
		}

		/// <summary>
		/// Starts watching scroll changes once attached. The handler reports a change only when the
		/// visible area really differs, and always records the latest area.
		/// </summary>
		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();

			m_oldVisibleArea = this.VisibleArea;
			var scrollView = (ANHorizontalScrollView)this.Parent;
			scrollView.ViewTreeObserver.ScrollChanged += (sender, e) =>
			{
				if (!m_oldVisibleArea.Equals(this.VisibleArea))
				{
					this.NotifyScrollOffsetChanged(m_oldVisibleArea, this.VisibleArea);
				}

				m_oldVisibleArea = this.VisibleArea;
			};
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);

			var scrollView = (ANHorizontalScrollView)this.Parent;
			var oldScrollViewWidth = scrollView.Width;
			// This is how far the viewport reaches past the old content end. It is 0 when the view
			// sits exactly at the end and negative before it.
			var sizeChange = oldScrollViewWidth - (oldw - scrollView.ScrollX);

			// Example: with a 1000px viewport and oldw 3000, a ScrollX of 2000 counts as at the
			// end. Growing to w 3500 then sets ScrollX to 3500-1000+0 = 2500, which keeps the end
			// in view.
			var scrolledToEnd = scrollView.ScrollX >= oldw - oldScrollViewWidth;
			scrollView.HorizontalScrollBarEnabled = (!scrolledToEnd) || scrollView.UserDragging;

			// Follow-to-end only applies when the content is scrollable both before and after the
			// change.
			if (oldw >= oldScrollViewWidth && w >= oldScrollViewWidth)
			{
				// If the content size is changing while the view is already at it's end then we need to scroll to ensure
				// the end the stays visible
				var cursorFollowsRecording = scrolledToEnd && this.AudioView != null && this.AudioView.CursorFollowsRecording;
				var requestScrollToEnd = cursorFollowsRecording || m_scrollingToEnd;

				if (requestScrollToEnd)
				{
					scrollView.ScrollX = (int)Math.Ceiling((double)(w - oldScrollViewWidth + sizeChange));
				}
			}

			if (m_scrollingToEnd)
			{
				if (scrolledToEnd || scrollView.UserDragging)
				{
					m_scrollingToEnd = false;
				}
			}

			this.OnClientRectangleChanged(new EventArgs());
			this.LayoutScrollButtonView();
		}

		protected virtual void OnClientRectangleChanged(EventArgs e)
		{
			this.ClientRectangleChanged?.Invoke(this, e);
		}

		protected virtual void OnVisibleAreaChanged(EventArgs e)
		{
			this.VisibleAreaChanged?.Invoke(this, e);
		}

		protected virtual void OnXPTapped(XPTapEventArgs e)
		{
			this.XPTapped?.Invoke(this, e);
		}

		/// <summary>
		/// The window must not be null. Touch events go to a gesture detector, and its dispatcher
		/// calls back into OnSingleTap, OnFling and OnDoubleTap here.
		/// </summary>
		private void Initialize(int width, int height, AudioViewWindow window)
		{
			if (window == null)
			{
				throw new ArgumentNullException("parent");
			}

            m_window = window;
			m_window.SizeChanged += this.Window_SizeChanged;

			this.LayoutParameters = new global::Android.Widget.RelativeLayout.LayoutParams(width, height);

			m_scrollingToEnd = false;

			m_tapGestureDetector = new GestureDetector(null, new GestureListenerDelegateDispatcher(this));
			this.Touch += (sender, e) => m_tapGestureDetector.OnTouchEvent(e.Event);
		}

		/// <summary>
		/// The scroll buttons are squares whose side equals the viewport height in dp. The window
		/// repositions them only when this value changes.
		/// </summary>
		private void LayoutScrollButtonView()
		{
			m_window.ScrollToEndButtonSize = this.VisibleArea.Height;
		}

		private void Window_SizeChanged(object sender, SizeChangeEventArgs e)
		{
			if (this.AudioView == null)
			{
				return;
			}

			// It is possible for the "SizeChanged" event to occur prior to the
			// audio view container's child element layout, which means the content
			// size will be zero-width by default. This handler detects when the size
			// of the child element is not yet set, and ensures the "SizeChanged"
			// event is handled after the child element layout takes place. The
			// handler is only applied and removed if the content width is zero.
			EventHandler onLayout = null;
			onLayout = (object viewtree, EventArgs ev) =>
			{
				var viewTreeObserver = (ViewTreeObserver)viewtree;
				viewTreeObserver.GlobalLayout -= onLayout;

				if (this.AudioView == null)
				{
					return;
				}

				// e.Width is the window width in pixels, converted here to compare with the
				// content width. Content narrower than the window gets another layout on a later
				// message-loop pass.
				var newClientWidth = AndroidUtils.ConvertPxToDp(e.Width);
				if (this.AudioView.ContentSize.Width < newClientWidth)
				{
					this.Handler.Post(() => this.AudioView?.RequestLayout());
				}
			};

			this.ViewTreeObserver.GlobalLayout += onLayout;

			// Will be > 0 if this is not the initial size change event
			if (e.OldWidth > 0)
			{
				// Will be true if the container was scrolled t its edge
				var hsv = (ANHorizontalScrollView)this.Parent;
				// rightOffset is minus the distance from the viewport's right edge to the content
				// end, and is capped at 0. With content 3000, ScrollX 1000 and an old window of
				// 1000, it is -1000.
				var scrolledToEnd = hsv.ScrollX >= this.Width - e.OldWidth;
				var rightOffset = Math.Min(e.OldWidth - (this.Width - hsv.ScrollX), 0);
				// The width is captured before posting, so the posted code can measure how much
				// the content grew in the meantime.
				var oldContentWidth = this.Width;

				this.Handler.Post(() =>
				{
					if (this.AudioView == null)
					{
						return;
					}

					if (!scrolledToEnd)
					{
						rightOffset -= this.Width - oldContentWidth;
					}

					// The viewport's right edge keeps its distance from the content end.
					// Continuing the example, a new window of 1500 over unchanged content gives
					// 3000-1500-1000 = 500, so the right edge stays at 2000.
					var newScrollOffset = this.Width - e.Width + rightOffset;
					var cursorLeft = AndroidUtils.ConvertDpToPx(this.AudioView.CursorRect.Left);

					// HACK: Local hacking to prevent the content shifting to the cursor following recording position
					// after the screen rotates
					if (cursorLeft < newScrollOffset && this.AudioView.IsCursorWithinBounds)
					{
						this.AudioView.ScrollCursorIntoView(false);
					}
					else
					{
						hsv.ScrollX = newScrollOffset;
					}
				});
			}
		}
	}
}
