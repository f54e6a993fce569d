// Stand-in for Android's android.app.Activity (Xamarin.Android binding): lifecycle driven by the Device, content view inflated from the layout XML.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1
	}

	public class Activity : ContextWrapper
	{
		private Window m_window;
		private Menu m_optionsMenu;
		private string m_title;

		public Activity()
		{
		}

		protected Activity(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		internal Activity Caller { get; private set; }

		internal int RequestCode { get; private set; } = -1;

		internal Result ResultCode { get; private set; } = Result.Canceled;

		internal Intent ResultData { get; private set; }

		/// <summary>The activity's state: "created", "started", "resumed", "paused", "stopped" or "destroyed".</summary>
		public string LifecycleState { get; private set; } = "initialized";

		internal void Attach(Intent intent, Activity caller, int requestCode, ActivityAttribute attr)
		{
			Intent = intent;
			Caller = caller;
			RequestCode = requestCode;
			if (attr?.Label != null)
				m_title = attr.Label.StartsWith("@", StringComparison.Ordinal) ? ResourceTable.ResolveText(attr.Label) : attr.Label;
		}

		public Intent Intent { get; set; }

		public virtual Application Application => Device.Application;

		public string Title
		{
			get => m_title;
			set => m_title = value;
		}

		public Java.Lang.ICharSequence TitleFormatted
		{
			get => m_title == null ? null : new Java.Lang.String(m_title);
			set => m_title = value?.ToString();
		}

		public void SetTitle(int titleId)
		{
			m_title = GetString(titleId);
		}

		public Window Window => m_window ?? (m_window = new Window(this));

		public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);

		public virtual MenuInflater MenuInflater => new MenuInflater(this);

		/// <summary>The options menu built by OnCreateOptionsMenu (the host shows and picks its items).</summary>
		public IMenu OptionsMenu => m_optionsMenu;

		public bool IsFinishing { get; private set; }

		public bool IsDestroyed { get; private set; }

		/// <summary>
		/// Fixed at false here; Android reports true while the activity is being destroyed so it
		/// can be recreated for a configuration change.
		/// </summary>
		public bool IsChangingConfigurations => false;

		public ScreenOrientation RequestedOrientation { get; set; }

		public virtual View CurrentFocus => Window.DecorView.FindFocus();

		public virtual Intent ParentActivityIntent
		{
			get
			{
				Type parent = GetType().GetCustomAttributes(typeof(ActivityAttribute), true) is ActivityAttribute[] a && a.Length > 0 ? a[0].ParentActivity : null;
				return parent == null ? null : new Intent(this, parent);
			}
		}

		public ComponentName CallingActivity => Caller == null || RequestCode < 0 ? null : new ComponentName(this, Caller.GetType());

		public virtual void SetContentView(int layoutResID)
		{
			Window.SetContentView(LayoutInflater.Inflate(layoutResID, Window.ContentParent, false));
		}

		public virtual void SetContentView(View view)
		{
			Window.SetContentView(view);
		}

		public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
		{
			view.LayoutParameters = @params;
			Window.SetContentView(view);
		}

		public View FindViewById(int id)
		{
			return Window.DecorView.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)Window.DecorView.FindViewById(id);
		}

		/// <summary>Runs the action now on the UI thread, else posts it to the UI loop.</summary>
		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread)
				action();
			else
				new Handler(Looper.MainLooper).Post(action);
		}

		public void RunOnUiThread(Java.Lang.IRunnable action)
		{
			RunOnUiThread(action.Run);
		}

		public virtual void StartActivityForResult(Intent intent, int requestCode)
		{
			Device.StartActivity(this, intent, requestCode, null);
		}

		public void StartActivityForResult(Type activityType, int requestCode)
		{
			StartActivityForResult(new Intent(this, activityType), requestCode);
		}

		public void SetResult(Result resultCode)
		{
			ResultCode = resultCode;
			ResultData = null;
		}

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data == null ? null : new Intent(data);
		}

		public virtual void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			Device.Finished(this);
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		/// <summary>
		/// This stub only finishes and reports true; Android returns false when it cannot navigate
		/// up to the target activity.
		/// </summary>
		public virtual bool NavigateUpTo(Intent upIntent)
		{
			Finish();
			return true;
		}

		public void InvalidateOptionsMenu()
		{
			if (m_optionsMenu != null)
				CreateOptionsMenu();
		}

		/// <summary>
		/// No dialog is shown. Each result is the device's current grant state, posted to the UI
		/// loop, whereas Android asks the user first.
		/// </summary>
		public void RequestPermissions(string[] permissions, int requestCode)
		{
			Permission[] results = Array.ConvertAll(permissions, p => Device.CheckPermission(p));
			new Handler(Looper.MainLooper).Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
		}

		/// <summary>
		/// Fixed at false here; Android returns true after the user has denied the permission
		/// without asking not to be asked again.
		/// </summary>
		public virtual bool ShouldShowRequestPermissionRationale(string permission)
		{
			return false;
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
		}

		public virtual void OnConfigurationChanged(Configuration newConfig)
		{
		}

		public virtual bool OnCreateOptionsMenu(IMenu menu)
		{
			return true;
		}

		public virtual bool OnPrepareOptionsMenu(IMenu menu)
		{
			return true;
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return false;
		}

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			return false;
		}

		public virtual bool DispatchTouchEvent(MotionEvent ev)
		{
			return Window.DecorView.DispatchTouchEvent(ev) || OnTouchEvent(ev);
		}

		public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			// Back acts on key down in this stub; Android starts tracking the key here and calls
			// OnBackPressed on key up.
			if (keyCode == Keycode.Back)
			{
				OnBackPressed();
				return true;
			}
			return false;
		}

		public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			return false;
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnPostCreate(Bundle savedInstanceState)
		{
		}

		/// <summary>As Android's Activity.onStart, tells the application's lifecycle callbacks the activity has started.</summary>
		protected virtual void OnStart()
		{
			Application.Dispatch(c => c.OnActivityStarted(this));
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPostResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnNewIntent(Intent intent)
		{
		}

		protected virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
		{
		}

		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
		}

		internal virtual void DispatchFragments(string stage)
		{
		}

		private void CreateOptionsMenu()
		{
			Menu menu = new Menu(this);
			if (OnCreateOptionsMenu(menu))
			{
				OnPrepareOptionsMenu(menu);
				m_optionsMenu = menu;
			}
			else
				m_optionsMenu = null;
		}

		/// <summary>Picks an options menu item (or Up, with Android.Resource.Id.Home), as a tap on the action bar does.</summary>
		public bool PerformOptionsItemSelected(IMenuItem item)
		{
			if (item is MenuItem mi && mi.PerformClick())
				return true;
			if (OnOptionsItemSelected(item))
				return true;
			if (item.ItemId == Android.Resource.Id.Home && ParentActivityIntent != null)
				return NavigateUpTo(ParentActivityIntent);
			return false;
		}

		internal void PerformCreate(Bundle state)
		{
			OnCreate(state);
			LifecycleState = "created";
			Application.Dispatch(c => c.OnActivityCreated(this, state));
			if (state != null)
				OnRestoreInstanceState(state);
			OnPostCreate(state);
		}

		internal void PerformStart()
		{
			OnStart();
			LifecycleState = "started";
			DispatchFragments("start");
		}

		internal void PerformRestart()
		{
			OnRestart();
			PerformStart();
		}

		internal void PerformResume()
		{
			OnResume();
			LifecycleState = "resumed";
			DispatchFragments("resume");
			Application.Dispatch(c => c.OnActivityResumed(this));
			OnPostResume();
			if (m_optionsMenu == null)
				CreateOptionsMenu();
		}

		internal void PerformPause()
		{
			DispatchFragments("pause");
			OnPause();
			LifecycleState = "paused";
			Application.Dispatch(c => c.OnActivityPaused(this));
		}

		internal void PerformStop()
		{
			// as the platform does: an activity that is finishing (back, Finish) keeps no instance state
			if (!IsFinishing)
			{
				Bundle outState = new Bundle();
				OnSaveInstanceState(outState);
				Application.Dispatch(c => c.OnActivitySaveInstanceState(this, outState));
			}
			DispatchFragments("stop");
			OnStop();
			LifecycleState = "stopped";
			Application.Dispatch(c => c.OnActivityStopped(this));
		}

		internal void PerformDestroy()
		{
			DispatchFragments("destroy");
			OnDestroy();
			IsDestroyed = true;
			LifecycleState = "destroyed";
			Application.Dispatch(c => c.OnActivityDestroyed(this));
		}

		internal void PerformNewIntent(Intent intent)
		{
			OnNewIntent(intent);
		}

		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}
	}
}
