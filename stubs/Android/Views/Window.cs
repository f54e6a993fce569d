// Stand-in for Android's android.view.Window, ViewTreeObserver and window enums (Xamarin.Android binding): the activity's view tree.
using System;
using Android.App;
using Android.Content;
using Android.Widget;

namespace Android.Views
{
	/// <summary>
	/// Holds window flags and an activity's view tree; the decor view is a FrameLayout whose only
	/// child is the content frame, without the extra layers of Android's decor.
	/// </summary>
	[Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 0x80,
		Fullscreen = 0x400,
		Secure = 0x2000
	}

	[Flags]
	public enum SoftInput
	{
		StateUnspecified = 0,
		AdjustResize = 0x10,
		AdjustPan = 0x20,
		AdjustNothing = 0x30,
		StateHidden = 2,
		StateAlwaysHidden = 3
	}

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		Top = 0x30,
		Bottom = 0x50,
		Left = 0x03,
		Right = 0x05,
		Start = 0x00800003,
		End = 0x00800005,
		CenterVertical = 0x10,
		CenterHorizontal = 0x01,
		Center = 0x11,
		FillHorizontal = 0x07,
		FillVertical = 0x70,
		Fill = 0x77
	}

	/// <summary>The activity's window: a decor view holding the content view.</summary>
	public class Window : Java.Lang.Object
	{
		private readonly FrameLayout m_decor;
		private readonly FrameLayout m_content;

		internal Window(Context context)
		{
			Context = context;
			m_decor = new FrameLayout(context);
			m_content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
			m_decor.AddView(m_content, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
			m_decor.DispatchAttached(true);
		}

		public Context Context { get; }

		public View DecorView => m_decor;

		internal ViewGroup ContentParent => m_content;

		public WindowManagerFlags Flags { get; private set; }

		public SoftInput SoftInputMode { get; private set; }

		public int StatusBarColor { get; set; }

		public void AddFlags(WindowManagerFlags flags)
		{
			Flags |= flags;
		}

		public void ClearFlags(WindowManagerFlags flags)
		{
			Flags &= ~flags;
		}

		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
		{
			Flags = (Flags & ~mask) | (flags & mask);
		}

		public void SetSoftInputMode(SoftInput mode)
		{
			SoftInputMode = mode;
		}

		/// <summary>Replaces the content and posts a layout pass (which raises GlobalLayout) to the UI loop.</summary>
		internal void SetContentView(View view)
		{
			m_content.RemoveAllViews();
			if (view.LayoutParameters == null)
				view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			m_content.AddView(view);
			m_decor.RequestLayout();
		}

		public View FindViewById(int id) => m_decor.FindViewById(id);
	}

	public class ViewTreeObserver : Java.Lang.Object
	{
		public bool IsAlive => true;

		public event EventHandler GlobalLayout;

		public event EventHandler ScrollChanged;

		internal void RaiseGlobalLayout()
		{
			GlobalLayout?.Invoke(this, EventArgs.Empty);
		}

		internal void RaiseScrollChanged()
		{
			ScrollChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction
	{
		Unspecified = 0,
		None = 1,
		Go = 2,
		Search = 3,
		Send = 4,
		Next = 5,
		Done = 6
	}

	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2
	}

	[Flags]
	public enum ShowFlags
	{
		Forced = 2,
		Implicit = 1
	}

	/// <summary>The soft keyboard: records whether it is shown.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		/// <summary>
		/// Static, so every manager shares one flag; ShowSoftInput sets it and returns true
		/// whatever view is passed.
		/// </summary>
		public static bool KeyboardShown { get; private set; }

		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			KeyboardShown = true;
			return true;
		}

		public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
		{
			bool was = KeyboardShown;
			KeyboardShown = false;
			return was;
		}

		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
		{
			KeyboardShown = !KeyboardShown;
		}
	}
}
