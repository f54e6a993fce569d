// Stand-in for AndroidX's androidx.appcompat (Xamarin binding): AppCompatActivity with its support action bar and action modes, Toolbar, ActionMenuView, MenuBuilder and AppCompat widgets.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.View;
using AndroidX.AppCompat.View.Menu;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
	{
		private ActionBar m_actionBar;

		public AppCompatActivity()
		{
		}

		protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>The action bar (the window's own, or the toolbar set with SetSupportActionBar).</summary>
		public ActionBar SupportActionBar => m_actionBar ?? (m_actionBar = new ActionBar(this, null));

		/// <summary>The action mode on screen, if any (the host picks its items).</summary>
		public ActionMode CurrentActionMode { get; internal set; }

		public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
		{
			m_actionBar = new ActionBar(this, toolbar);
		}

		public virtual bool OnSupportNavigateUp()
		{
			Intent up = ParentActivityIntent;
			return up != null && NavigateUpTo(up);
		}

		public ActionMode StartSupportActionMode(ActionMode.ICallback callback)
		{
			return SupportActionBar.StartActionMode(callback);
		}

		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back && CurrentActionMode != null)
			{
				CurrentActionMode.Finish();
				return true;
			}
			return base.OnKeyDown(keyCode, e);
		}
	}

	public class ActionBar : Java.Lang.Object
	{
		private readonly AppCompatActivity m_activity;

		internal ActionBar(AppCompatActivity activity, AndroidX.AppCompat.Widget.Toolbar toolbar)
		{
			m_activity = activity;
			Toolbar = toolbar;
		}

		internal AndroidX.AppCompat.Widget.Toolbar Toolbar { get; }

		public float Elevation { get; set; }

		public bool DisplayHomeAsUpEnabled { get; private set; }

		public string Title
		{
			get => m_activity.Title;
			set => m_activity.Title = value;
		}

		public bool IsShowing { get; private set; } = true;

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
			DisplayHomeAsUpEnabled = showHomeAsUp;
		}

		/// <summary>
		/// Show and Hide only set IsShowing here, with nothing drawn, whereas AppCompat shows or
		/// hides the bar's view.
		/// </summary>
		public void Show() => IsShowing = true;

		public void Hide() => IsShowing = false;

		/// <summary>Starts an action mode: the callback fills its menu; it stays until finished.</summary>
		public ActionMode StartActionMode(ActionMode.ICallback callback)
		{
			m_activity.CurrentActionMode?.Finish();
			ActionMode mode = new ActionMode(m_activity, callback);
			if (!callback.OnCreateActionMode(mode, mode.Menu))
				return null;
			callback.OnPrepareActionMode(mode, mode.Menu);
			m_activity.CurrentActionMode = mode;
			return mode;
		}
	}
}

namespace AndroidX.AppCompat.View
{
	/// <summary>A contextual action bar: its menu's items go to the callback's OnActionItemClicked.</summary>
	public class ActionMode : Java.Lang.Object
	{
		private readonly AndroidX.AppCompat.App.AppCompatActivity m_activity;
		private readonly ICallback m_callback;

		internal ActionMode(AndroidX.AppCompat.App.AppCompatActivity activity, ICallback callback)
		{
			m_activity = activity;
			m_callback = callback;
			Menu = new Android.Views.Menu(activity);
			Menu.ItemClick += (s, e) => m_callback.OnActionItemClicked(this, e.Item);
		}

		public Android.Views.Menu Menu { get; }

		public MenuInflater MenuInflater => new MenuInflater(m_activity);

		public string Title { get; set; }

		public string Subtitle { get; set; }

		public bool Finished { get; private set; }

		public void Invalidate()
		{
			m_callback.OnPrepareActionMode(this, Menu);
		}

		public void Finish()
		{
			if (Finished)
				return;
			Finished = true;
			if (m_activity.CurrentActionMode == this)
				m_activity.CurrentActionMode = null;
			m_callback.OnDestroyActionMode(this);
		}

		public interface ICallback
		{
			bool OnActionItemClicked(ActionMode mode, IMenuItem item);

			bool OnCreateActionMode(ActionMode mode, IMenu menu);

			void OnDestroyActionMode(ActionMode mode);

			bool OnPrepareActionMode(ActionMode mode, IMenu menu);
		}
	}
}

namespace AndroidX.AppCompat.View.Menu
{
	/// <summary>A menu whose picked items go to its callback.</summary>
	public class MenuBuilder : Android.Views.Menu
	{
		private ICallback m_callback;

		public MenuBuilder(Context context) : base(context)
		{
			ItemClick += (s, e) => m_callback?.OnMenuItemSelected(this, e.Item);
		}

		public IMenuPresenter Presenter { get; private set; }

		public void SetCallback(ICallback callback)
		{
			m_callback = callback;
		}

		public void AddMenuPresenter(IMenuPresenter presenter)
		{
			// Keeps only the last presenter and calls nothing on it, whereas AppCompat's
			// MenuBuilder keeps a list of presenters and initialises each one for the menu.
			Presenter = presenter;
		}

		public interface ICallback
		{
			bool OnMenuItemSelected(MenuBuilder menu, IMenuItem item);

			void OnMenuModeChange(MenuBuilder menu);
		}
	}

	public interface IMenuPresenter
	{
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context)
		{
		}

		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			// Only the title attribute is read here, whereas AppCompat's Toolbar also reads the
			// subtitle, the navigation icon and its other attributes.
			string title = attrs?.GetAttributeValue(null, "title");
			if (title != null)
				Title = Android.Content.Res.ResourceTable.ResolveText(title);
		}

		public string Title { get; set; }
	}

	/// <summary>A bar of menu item buttons; its menu is a MenuBuilder.</summary>
	public class ActionMenuView : LinearLayout
	{
		private readonly MenuBuilder m_menu;

		public ActionMenuView(Context context) : this(context, null)
		{
		}

		public ActionMenuView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			m_menu = new MenuBuilder(context);
		}

		public IMenu Menu => m_menu;

		public ActionMenuPresenter Presenter { get; private set; }

		public MenuBuilder PeekMenu() => m_menu;

		public void SetPresenter(ActionMenuPresenter presenter)
		{
			Presenter = presenter;
		}
	}

	/// <summary>Lays out an action menu's items; keeps its limits.</summary>
	public class ActionMenuPresenter : Java.Lang.Object, IMenuPresenter
	{
		public ActionMenuPresenter(Context context)
		{
		}

		public bool ReserveOverflow { get; private set; }

		public int WidthLimit { get; private set; }

		public int ItemLimit { get; private set; }

		public void SetReserveOverflow(bool reserveOverflow) => ReserveOverflow = reserveOverflow;

		/// <summary>
		/// The strict argument is dropped here and only the width is kept, whereas AppCompat stores
		/// both.
		/// </summary>
		public void SetWidthLimit(int width, bool strict) => WidthLimit = width;

		public void SetItemLimit(int itemCount) => ItemLimit = itemCount;

		/// <summary>
		/// The body is empty in this stub, whereas in AppCompat this call rebuilds the item views
		/// of the menu bar.
		/// </summary>
		public void UpdateMenuView(bool cleared)
		{
		}
	}

	public class AppCompatImageButton : ImageButton
	{
		public AppCompatImageButton(Context context) : base(context)
		{
		}

		public AppCompatImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// defStyleAttr is not passed on here, whereas AppCompat's button applies that style
		/// attribute.
		/// </summary>
		public AppCompatImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
		{
		}
	}

	public class AppCompatSeekBar : SeekBar
	{
		public AppCompatSeekBar(Context context) : base(context)
		{
		}

		public AppCompatSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}
}
