// Stand-in for Android's android.content.Context and ContextWrapper (Xamarin.Android binding): folders under the device's data folder, services, activities.
using System;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
	[Flags]
	public enum Bind
	{
		None = 0,
		AutoCreate = 1,
		DebugUnbind = 2,
		NotForeground = 4
	}

	[Flags]
	public enum FileCreationMode
	{
		Private = 0,
		Append = 0x8000
	}

	public abstract class Context : Java.Lang.Object
	{
		public const string AudioService = "audio";
		public const string InputMethodService = "input_method";
		public const string NotificationService = "notification";
		public const string NsdService = "servicediscovery";
		public const string WindowService = "window";
		public const string ConnectivityService = "connectivity";
		public const string WifiService = "wifi";
		public const string ClipboardService = "clipboard";
		public const string LayoutInflaterService = "layout_inflater";

		protected Context()
		{
		}

		protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
		{
		}

		public virtual Context ApplicationContext => Application.Context;

		public virtual string PackageName => Application.PackageName;

		public virtual Resources Resources => Resources.System;

		public virtual ContentResolver ContentResolver => ContentResolver.Instance;

		public virtual PackageManager PackageManager => PackageManager.Instance;

		public virtual Looper MainLooper => Looper.MainLooper;

		public virtual Resources.Theme Theme => new Resources.Theme();

		/// <summary>&lt;data folder&gt;/files</summary>
		public virtual Java.IO.File FilesDir => Device.Folder("files");

		/// <summary>&lt;data folder&gt;/cache</summary>
		public virtual Java.IO.File CacheDir => Device.Folder("cache");

		/// <summary>&lt;data folder&gt;/external/files[/type]</summary>
		public virtual Java.IO.File GetExternalFilesDir(string type)
		{
			return Device.Folder(type == null ? Path.Combine("external", "files") : Path.Combine("external", "files", type));
		}

		public virtual Java.IO.File ExternalCacheDir => Device.Folder(Path.Combine("external", "cache"));

		public virtual Java.IO.File GetDir(string name, FileCreationMode mode)
		{
			return Device.Folder("app_" + name);
		}

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			return Device.GetSystemService(name, this);
		}

		public string GetString(int resId)
		{
			return Resources.GetString(resId);
		}

		public string GetString(int resId, params Java.Lang.Object[] formatArgs)
		{
			return Resources.GetString(resId, formatArgs);
		}

		public Java.Lang.ICharSequence GetText(int resId)
		{
			return Resources.GetTextFormatted(resId);
		}

		public virtual void StartActivity(Intent intent)
		{
			Device.StartActivity(this, intent, -1, null);
		}

		public virtual void StartActivity(Intent intent, Bundle options)
		{
			Device.StartActivity(this, intent, -1, options);
		}

		public void StartActivity(Type type)
		{
			StartActivity(new Intent(this, type));
		}

		public virtual ComponentName StartService(Intent service)
		{
			return Device.StartService(this, service);
		}

		public virtual ComponentName StartForegroundService(Intent service)
		{
			return Device.StartService(this, service);
		}

		public virtual bool StopService(Intent service)
		{
			return Device.StopService(service);
		}

		public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags)
		{
			return Device.BindService(this, service, conn, flags);
		}

		public virtual void UnbindService(IServiceConnection conn)
		{
			Device.UnbindService(conn);
		}

		public virtual void SendBroadcast(Intent intent)
		{
			Device.SendBroadcast(this, intent);
		}

		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			Device.RegisterReceiver(receiver, filter);
			return null;
		}

		public virtual void UnregisterReceiver(BroadcastReceiver receiver)
		{
			Device.UnregisterReceiver(receiver);
		}

		public virtual Permission CheckSelfPermission(string permission)
		{
			return Device.CheckPermission(permission);
		}

		public virtual Stream OpenFileInput(string name)
		{
			return File.OpenRead(Path.Combine(FilesDir.Path, name));
		}

		public virtual Stream OpenFileOutput(string name, FileCreationMode mode)
		{
			return new FileStream(Path.Combine(FilesDir.Path, name), mode == FileCreationMode.Append ? FileMode.Append : FileMode.Create);
		}

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return SharedPreferences.Get(name);
		}
	}

	public class ContextWrapper : Context
	{
		private Context m_base;

		public ContextWrapper()
		{
		}

		public ContextWrapper(Context baseContext)
		{
			m_base = baseContext;
		}

		protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
		{
		}

		public Context BaseContext => m_base ?? this;

		protected virtual void AttachBaseContext(Context baseContext)
		{
			m_base = baseContext;
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		private readonly System.Collections.Generic.List<string> m_actions = new System.Collections.Generic.List<string>();

		public IntentFilter()
		{
		}

		public IntentFilter(string action)
		{
			m_actions.Add(action);
		}

		public void AddAction(string action)
		{
			m_actions.Add(action);
		}

		public bool HasAction(string action)
		{
			return m_actions.Contains(action);
		}

		public int Priority { get; set; }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public interface IServiceConnection
	{
		void OnServiceConnected(ComponentName name, IBinder service);

		void OnServiceDisconnected(ComponentName name);
	}

	public interface IDialogInterface
	{
		void Dismiss();

		void Cancel();
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);

		bool GetBoolean(string key, bool defValue);

		int GetInt(string key, int defValue);

		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);

		ISharedPreferencesEditor PutBoolean(string key, bool value);

		ISharedPreferencesEditor PutInt(string key, int value);

		ISharedPreferencesEditor Remove(string key);

		bool Commit();

		void Apply();
	}

	/// <summary>Shared preferences kept in memory for the run.</summary>
	internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
	{
		private static readonly System.Collections.Generic.Dictionary<string, SharedPreferences> s_all = new System.Collections.Generic.Dictionary<string, SharedPreferences>();
		private readonly Bundle m_values = new Bundle();

		public static SharedPreferences Get(string name)
		{
			lock (s_all)
			{
				if (!s_all.TryGetValue(name ?? "", out SharedPreferences prefs))
					s_all[name ?? ""] = prefs = new SharedPreferences();
				return prefs;
			}
		}

		public string GetString(string key, string defValue) => m_values.GetString(key, defValue);

		public bool GetBoolean(string key, bool defValue) => m_values.GetBoolean(key, defValue);

		public int GetInt(string key, int defValue) => m_values.GetInt(key, defValue);

		public ISharedPreferencesEditor Edit() => this;

		public ISharedPreferencesEditor PutString(string key, string value)
		{
			m_values.PutString(key, value);
			return this;
		}

		public ISharedPreferencesEditor PutBoolean(string key, bool value)
		{
			m_values.PutBoolean(key, value);
			return this;
		}

		public ISharedPreferencesEditor PutInt(string key, int value)
		{
			m_values.PutInt(key, value);
			return this;
		}

		public ISharedPreferencesEditor Remove(string key)
		{
			m_values.Remove(key);
			return this;
		}

		public bool Commit() => true;

		public void Apply()
		{
		}
	}
}
