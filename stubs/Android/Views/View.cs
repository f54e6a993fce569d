// Stand-in for Android's android.view.View (Xamarin.Android binding): keeps its state and raises its events; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	/// <summary>
	/// Holds a view's state and raises its events without drawing anything; layout, focus, touch
	/// and drag run synchronously over the view tree, and several members do less than Android's
	/// View, as noted where they stand.
	/// </summary>
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	public interface IViewParent
	{
		IViewParent Parent { get; }

		void RequestLayout();

		void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
	}

	public class View : Java.Lang.Object
	{
		private ViewStates m_visibility = ViewStates.Visible;
		private bool m_enabled = true;
		private Dictionary<int, Java.Lang.Object> m_keyedTags;
		private ViewTreeObserver m_observer;
		private IOnTouchListener m_touchListener;
		private IOnDragListener m_dragListener;
		private int m_left, m_top, m_right, m_bottom;
		private bool m_focused;

		public View(Context context)
		{
			Context = context;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
			if (attrs != null)
				ApplyAttributes(attrs);
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
		{
		}

		protected View(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		public Context Context { get; private set; }

		public virtual int Id { get; set; } = -1;

		public Java.Lang.Object Tag { get; set; }

		public IViewParent Parent { get; internal set; }

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		public virtual ViewStates Visibility
		{
			get => m_visibility;
			set => m_visibility = value;
		}

		public virtual bool Enabled
		{
			get => m_enabled;
			set => m_enabled = value;
		}

		public bool Clickable { get; set; }

		public bool LongClickable { get; set; }

		public bool Focusable { get; set; }

		public bool FocusableInTouchMode { get; set; }

		public virtual bool Pressed { get; set; }

		public virtual bool Selected { get; set; }

		public virtual bool Activated { get; set; }

		public float Alpha { get; set; } = 1f;

		public float Rotation { get; set; }

		public float ScaleX { get; set; } = 1f;

		public float ScaleY { get; set; } = 1f;

		public float TranslationX { get; set; }

		public float TranslationY { get; set; }

		public float Elevation { get; set; }

		public string ContentDescription { get; set; }

		public virtual Drawable Background { get; set; }

		private int m_scrollX, m_scrollY;

		/// <summary>Setting it scrolls the view, as ScrollTo does.</summary>
		public int ScrollX
		{
			get => m_scrollX;
			set => ScrollTo(value, m_scrollY);
		}

		/// <summary>Setting it scrolls the view, as ScrollTo does.</summary>
		public int ScrollY
		{
			get => m_scrollY;
			set => ScrollTo(m_scrollX, value);
		}

		public bool HorizontalScrollBarEnabled { get; set; } = true;

		public int PaddingLeft { get; private set; }

		public int PaddingTop { get; private set; }

		public int PaddingRight { get; private set; }

		public int PaddingBottom { get; private set; }

		public int Left => m_left;

		public int Top => m_top;

		public int Right => m_right;

		public int Bottom => m_bottom;

		public int Width => m_right - m_left;

		public int Height => m_bottom - m_top;

		public int MeasuredWidth => Width;

		public int MeasuredHeight => Height;

		public float GetX() => m_left + TranslationX;

		public float GetY() => m_top + TranslationY;

		public void SetX(float x) => TranslationX = x - m_left;

		public void SetY(float y) => TranslationY = y - m_top;

		public bool IsShown
		{
			get
			{
				for (View v = this; v != null; v = v.Parent as View)
				{
					if (v.Visibility != ViewStates.Visible)
						return false;
				}
				return IsAttachedToWindow;
			}
		}

		public bool IsAttachedToWindow { get; private set; }

		public bool IsFocused => m_focused;

		/// <summary>
		/// True only when this view holds focus, unlike Android, where it is also true when a
		/// descendant does.
		/// </summary>
		public bool HasFocus => m_focused;

		/// <summary>
		/// Each read makes a new Handler on the main looper, even when detached, unlike Android,
		/// which returns the attached window's handler or null.
		/// </summary>
		public virtual Handler Handler => new Handler(Looper.MainLooper);

		public ViewTreeObserver ViewTreeObserver => RootView.m_observer ?? (RootView.m_observer = new ViewTreeObserver());

		public View RootView
		{
			get
			{
				View v = this;
				while (v.Parent is View p)
					v = p;
				return v;
			}
		}

		/// <summary>
		/// A new Binder on each read here, unlike Android, whose token stays the same for the
		/// window.
		/// </summary>
		public IBinder WindowToken => IsAttachedToWindow ? new Binder() : null;

		public Resources Resources => Context.Resources;

		public event EventHandler Click;

		public event EventHandler<TouchEventArgs> Touch;

		public event EventHandler<FocusChangeEventArgs> FocusChange;

		/// <summary>Reads the common XML attributes (id, tag, visibility, enabled, layout size, padding...).</summary>
		private void ApplyAttributes(IAttributeSet attrs)
		{
			string id = attrs.GetAttributeValue(AttributeSet.AndroidNs, "id");
			if (id != null)
				Id = ResourceTable.GetIdentifier(id);
			string tag = attrs.GetAttributeValue(AttributeSet.AndroidNs, "tag");
			if (tag != null)
				Tag = new Java.Lang.String(ResourceTable.ResolveText(tag));
			switch (attrs.GetAttributeValue(AttributeSet.AndroidNs, "visibility"))
			{
				case "gone": m_visibility = ViewStates.Gone; break;
				case "invisible": m_visibility = ViewStates.Invisible; break;
			}
			if (attrs.GetAttributeValue(AttributeSet.AndroidNs, "enabled") == "false")
				m_enabled = false;
			if (attrs.GetAttributeValue(AttributeSet.AndroidNs, "clickable") == "true")
				Clickable = true;
			string description = attrs.GetAttributeValue(AttributeSet.AndroidNs, "contentDescription");
			if (description != null)
				ContentDescription = ResourceTable.ResolveText(description);
			string alpha = attrs.GetAttributeValue(AttributeSet.AndroidNs, "alpha");
			if (alpha != null)
				Alpha = float.Parse(alpha, System.Globalization.CultureInfo.InvariantCulture);
			string background = attrs.GetAttributeValue(AttributeSet.AndroidNs, "background");
			if (background != null)
				Background = background.StartsWith("#", StringComparison.Ordinal) ? new ColorDrawable(new Color(ResourceTable.ParseColor(background))) : ResourceTable.GetIdentifier(background) != 0 ? Context.Resources.GetDrawable(ResourceTable.GetIdentifier(background)) : null;
			int padding = AttributeSet.Dimension(attrs, "padding", 0);
			PaddingLeft = AttributeSet.Dimension(attrs, "paddingLeft", AttributeSet.Dimension(attrs, "paddingStart", padding));
			PaddingRight = AttributeSet.Dimension(attrs, "paddingRight", AttributeSet.Dimension(attrs, "paddingEnd", padding));
			PaddingTop = AttributeSet.Dimension(attrs, "paddingTop", padding);
			PaddingBottom = AttributeSet.Dimension(attrs, "paddingBottom", padding);
		}

		public void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}

		public void SetBackgroundColor(Color color)
		{
			Background = new ColorDrawable(color);
		}

		public void SetBackgroundResource(int resid)
		{
			Background = resid == 0 ? null : Context.Resources.GetDrawable(resid);
		}

		public void SetBackgroundDrawable(Drawable d)
		{
			Background = d;
		}

		public Java.Lang.Object GetTag(int key)
		{
			return m_keyedTags != null && m_keyedTags.TryGetValue(key, out Java.Lang.Object v) ? v : null;
		}

		public void SetTag(int key, Java.Lang.Object tag)
		{
			(m_keyedTags ?? (m_keyedTags = new Dictionary<int, Java.Lang.Object>()))[key] = tag;
		}

		public View FindViewById(int id)
		{
			return id == -1 ? null : FindViewTraversal(v => v.Id == id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		public View FindViewWithTag(Java.Lang.Object tag)
		{
			return tag == null ? null : FindViewTraversal(v => tag.Equals(v.Tag));
		}

		internal virtual View FindViewTraversal(Predicate<View> match)
		{
			return match(this) ? this : null;
		}

		public View FindFocus()
		{
			return FindViewTraversal(v => v.m_focused);
		}

		/// <summary>
		/// Takes focus and returns true even if the view is not focusable or not visible, unlike
		/// Android, which refuses such views.
		/// </summary>
		public virtual bool RequestFocus()
		{
			View old = RootView.FindFocus();
			if (old == this)
				return true;
			if (old != null)
			{
				old.m_focused = false;
				old.OnFocusChanged(false);
			}
			m_focused = true;
			OnFocusChanged(true);
			return true;
		}

		public virtual void ClearFocus()
		{
			if (!m_focused)
				return;
			m_focused = false;
			OnFocusChanged(false);
		}

		private void OnFocusChanged(bool hasFocus)
		{
			FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
		}

		public void SetOnTouchListener(IOnTouchListener listener)
		{
			m_touchListener = listener;
		}

		public void SetOnDragListener(IOnDragListener listener)
		{
			m_dragListener = listener;
		}

		/// <summary>A tap: raises Click; true if anything handled it.</summary>
		public virtual bool PerformClick()
		{
			// Returns false for a disabled view here, unlike Android, which calls the click
			// listener whatever the enabled state.
			if (!Enabled || Click == null)
				return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		/// <summary>Gives a touch event to the Touch handlers (or touch listener), then to OnTouchEvent.</summary>
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			return DispatchTouchEventToSelf(e);
		}

		/// <summary>Gives a touch event to this view only, not to its children: its touch listener, Touch handlers, then OnTouchEvent (a tap the host aims at this view).</summary>
		public bool DispatchTouchEventToSelf(MotionEvent e)
		{
			if (Enabled && m_touchListener != null && m_touchListener.OnTouch(this, e))
				return true;
			if (Enabled && Touch != null)
			{
				TouchEventArgs args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled)
					return true;
			}
			return OnTouchEvent(e);
		}

		/// <summary>A clickable view is pressed on Down and clicked on Up.</summary>
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if (!Clickable && Click == null)
				return false;
			switch (e.ActionMasked)
			{
				case MotionEventActions.Down:
					Pressed = true;
					break;
				case MotionEventActions.Up:
					if (Pressed)
						PerformClick();
					Pressed = false;
					break;
				case MotionEventActions.Cancel:
					Pressed = false;
					break;
			}
			return true;
		}

		public virtual bool DispatchDragEvent(DragEvent e)
		{
			if (m_dragListener != null && m_dragListener.OnDrag(this, e))
				return true;
			return OnDragEvent(e);
		}

		public virtual bool OnDragEvent(DragEvent e)
		{
			return false;
		}

		public bool StartDragAndDrop(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
		{
			// The shadow builder and flags are ignored, and no shadow is drawn.
			DragEvent e = new DragEvent(DragAction.Started, 0, 0, myLocalState, data);
			s_drag = e;
			RootView.DispatchDragEventToTree(e);
			return true;
		}

		/// <summary>The drag in progress (its Started event), until it is dropped.</summary>
		private static DragEvent s_drag;

		/// <summary>
		/// The user lifts the finger of the drag in progress over this view at (x, y) in its coordinates: the view gets
		/// Location and Drop, then every view of its window gets Ended with the drop's result. False if no drag is in progress.
		/// </summary>
		public bool DropDrag(float x, float y)
		{
			DragEvent drag = s_drag;
			if (drag == null)
				return false;
			s_drag = null;
			DispatchDragEvent(new DragEvent(DragAction.Location, x, y, drag.LocalState, drag.ClipData));
			bool result = DispatchDragEvent(new DragEvent(DragAction.Drop, x, y, drag.LocalState, drag.ClipData));
			RootView.DispatchDragEventToTree(new DragEvent(DragAction.Ended, x, y, drag.LocalState, drag.ClipData) { Result = result });
			return true;
		}

		internal virtual void DispatchDragEventToTree(DragEvent e)
		{
			DispatchDragEvent(e);
		}

		public bool Post(Action action)
		{
			return Handler.Post(action);
		}

		public bool Post(Java.Lang.IRunnable action)
		{
			return Handler.Post(action);
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			return Handler.PostDelayed(action, delayMillis);
		}

		/// <summary>
		/// Does nothing here, unlike Android, which schedules a redraw; the other invalidate
		/// methods are empty too.
		/// </summary>
		public void Invalidate()
		{
		}

		public void Invalidate(Rect dirty)
		{
		}

		public void PostInvalidate()
		{
		}

		public void PostInvalidateOnAnimation()
		{
		}

		public virtual void RequestLayout()
		{
			if (IsAttachedToWindow)
				Handler.Post(() => RootView.LayoutTree());
		}

		public void ForceLayout()
		{
		}

		public void BringToFront()
		{
			if (Parent is ViewGroup g)
				g.MoveToFront(this);
		}

		public virtual void ScrollTo(int x, int y)
		{
			int oldX = m_scrollX, oldY = m_scrollY;
			m_scrollX = x;
			m_scrollY = y;
			if (oldX != x || oldY != y)
			{
				OnScrollChanged(x, y, oldX, oldY);
				ViewTreeObserver.RaiseScrollChanged();
			}
		}

		public void ScrollBy(int x, int y)
		{
			ScrollTo(ScrollX + x, ScrollY + y);
		}

		protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
		}

		/// <summary>
		/// Sums positions and the parents' scroll offsets only, ignoring translation, scale and the
		/// window's place on screen, which Android counts.
		/// </summary>
		public void GetLocationOnScreen(int[] location)
		{
			int x = 0, y = 0;
			for (View v = this; v != null; v = v.Parent as View)
			{
				x += v.Left - (v == this ? 0 : v.ScrollX);
				y += v.Top - (v == this ? 0 : v.ScrollY);
			}
			location[0] = x;
			location[1] = y;
		}

		public void GetLocationInWindow(int[] location) => GetLocationOnScreen(location);

		public bool GetGlobalVisibleRect(Rect r)
		{
			int[] loc = new int[2];
			GetLocationOnScreen(loc);
			r.Set(loc[0], loc[1], loc[0] + Width, loc[1] + Height);
			return IsShown;
		}

		public void GetDrawingRect(Rect outRect)
		{
			outRect.Set(ScrollX, ScrollY, ScrollX + Width, ScrollY + Height);
		}

		public void GetHitRect(Rect outRect)
		{
			outRect.Set(Left, Top, Right, Bottom);
		}

		public virtual void Draw(Canvas canvas)
		{
			OnDraw(canvas);
		}

		protected virtual void OnDraw(Canvas canvas)
		{
		}

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
		}

		/// <summary>
		/// Stores nothing, unlike Android; MeasuredWidth and MeasuredHeight give the laid-out size
		/// instead.
		/// </summary>
		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
		}

		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		/// <summary>Places the view; calls OnSizeChanged when its size changes, then OnLayout.</summary>
		public void Layout(int l, int t, int r, int b)
		{
			int oldW = Width, oldH = Height;
			int oldL = m_left, oldT = m_top, oldR = m_right, oldB = m_bottom;
			m_left = l;
			m_top = t;
			m_right = r;
			m_bottom = b;
			bool changed = oldL != l || oldT != t || oldR != r || oldB != b;
			if (oldW != Width || oldH != Height)
				OnSizeChanged(Width, Height, oldW, oldH);
			// Called on every Layout here, unlike Android, which skips OnLayout when nothing
			// changed and no layout was requested.
			OnLayout(changed, l, t, r, b);
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
		}

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
		}

		/// <summary>Lays out the tree from this root over the screen, then raises the global layout event.</summary>
		internal void LayoutTree()
		{
			Android.Util.DisplayMetrics m = Android.App.Device.DisplayMetrics;
			Layout(0, 0, m.WidthPixels, m.HeightPixels);
			ViewTreeObserver.RaiseGlobalLayout();
		}

		protected virtual void OnAttachedToWindow()
		{
		}

		protected virtual void OnDetachedFromWindow()
		{
		}

		protected virtual void OnFinishInflate()
		{
		}

		internal void PerformFinishInflate()
		{
			OnFinishInflate();
		}

		internal virtual void DispatchAttached(bool attached)
		{
			if (IsAttachedToWindow == attached)
				return;
			IsAttachedToWindow = attached;
			if (attached)
				OnAttachedToWindow();
			else
				OnDetachedFromWindow();
		}

		public override string ToString()
		{
			string id = Android.Content.Res.ResourceTable.TryGetName(Id, out _, out string name) ? name : null;
			return GetType().Name + (id != null ? "#" + id : "");
		}

		public interface IOnTouchListener
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public interface IOnDragListener
		{
			bool OnDrag(View v, DragEvent e);
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }

			public MotionEvent Event { get; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; }
		}

		/// <summary>Draws the drag shadow; the stand-in draws nothing.</summary>
		public class DragShadowBuilder : Java.Lang.Object
		{
			public DragShadowBuilder()
			{
			}

			public DragShadowBuilder(View view)
			{
				View = view;
			}

			protected DragShadowBuilder(IntPtr javaReference, JniHandleOwnership transfer)
			{
			}

			public View View { get; }

			public virtual void OnDrawShadow(Canvas canvas)
			{
			}
		}

		public static int GenerateViewId()
		{
			// The first id given is 0x00100001, unlike Android, which counts from 1.
			return System.Threading.Interlocked.Increment(ref s_nextId);
		}

		private static int s_nextId = 0x00100000;
	}
}
