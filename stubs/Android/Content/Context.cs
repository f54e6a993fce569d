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

	public abstract class Context : Java.Lang.Object
	{
		public const string AudioService = "audio";
		public const string InputMethodService = "input_method";
		public const string NotificationService = "notification";
		public const string NsdService = "servicediscovery";

		protected Context()
		{
		}

		protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
		{
		}

		public virtual Context ApplicationContext => Application.Context;

		public virtual string PackageName => Device.PackageName;

		public virtual Resources Resources => Resources.System;

		public virtual ContentResolver ContentResolver => ContentResolver.Instance;

		public virtual PackageManager PackageManager => PackageManager.Instance;

		public virtual Looper MainLooper => Looper.MainLooper;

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
			// Goes through the same Device.StartService call as StartService. On Android, the
			// started service must then call StartForeground soon after; nothing here expects it
			// to.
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

		public virtual Permission CheckSelfPermission(string permission)
		{
			return Device.CheckPermission(permission);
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

		/// <summary>
		/// Falls back to the wrapper itself when no base is set, whereas Android's BaseContext
		/// gives null.
		/// </summary>
		public Context BaseContext => m_base ?? this;

		protected virtual void AttachBaseContext(Context baseContext)
		{
			// Replaces any earlier base, unlike Android, which throws IllegalStateException when a
			// base context is already attached.
			m_base = baseContext;
		}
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

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}
}
