// Stand-in for the Android system (activity manager, service manager, notification and toast services): the device the host program plays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;

namespace Android.App
{
	/// <summary>
	/// The device: the activity stack and its lifecycle, started services, and what the app shows (toasts, dialogs,
	/// notifications) or asks of other apps (intents with no activity of its own), recorded for the host to print and act on.
	/// Settings: the environment variable ANDROID_DATA_DIR names the data folder that holds every app folder
	/// (FilesDir, CacheDir, external files); without it the folder is "AudioNote.Device" in the temp folder.
	/// Work the app posts to the UI thread waits in <see cref="Looper.MainLooper"/> until the host runs it (<see cref="RunUiLoop"/>).
	/// </summary>
	public static partial class Device
	{
		private static readonly List<Activity> s_activities = new List<Activity>();
		private static readonly Dictionary<Type, Service> s_services = new Dictionary<Type, Service>();
		private static readonly List<KeyValuePair<IServiceConnection, Service>> s_connections = new List<KeyValuePair<IServiceConnection, Service>>();
		private static Application s_application;

		public static string DataDir
		{
			get
			{
				string dir = System.Environment.GetEnvironmentVariable("ANDROID_DATA_DIR");
				return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "AudioNote.Device") : dir;
			}
		}

		/// <summary>A folder under the data folder, made if missing.</summary>
		public static Java.IO.File Folder(string relativePath)
		{
			string path = Path.Combine(DataDir, relativePath);
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		/// <summary>The app's package name.</summary>
		public static string PackageName { get; set; } = "com.selletor.selletorrecorder";

		public static DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 720, HeightPixels = 1280, Density = 2f, DensityDpi = 320, ScaledDensity = 2f };

		/// <summary>Hardware features the device has.</summary>
		public static HashSet<string> Features { get; } = new HashSet<string> { PackageManager.FeatureMicrophone, PackageManager.FeatureCamera };

		/// <summary>Intent actions that some app on the device handles (the host plays them: it sees them in <see cref="StartedIntents"/>).</summary>
		public static HashSet<string> IntentHandlers { get; } = new HashSet<string> { Intent.ActionView, Intent.ActionSend, Intent.ActionSendMultiple, Intent.ActionChooser, Intent.ActionPick, Intent.ActionGetContent, Android.Provider.MediaStore.ActionImageCapture };

		/// <summary>Permissions the user has refused; every other permission is granted when asked.</summary>
		public static HashSet<string> DeniedPermissions { get; } = new HashSet<string>();

		/// <summary>The running activities, the top (current) one last.</summary>
		public static IReadOnlyList<Activity> Activities => s_activities;

		public static Activity CurrentActivity => s_activities.LastOrDefault();

		public static List<Android.Widget.Toast> Toasts { get; } = new List<Android.Widget.Toast>();

		/// <summary>Dialogs on screen, the top one last.</summary>
		public static List<Dialog> Dialogs { get; } = new List<Dialog>();

		/// <summary>Posted notifications by id.</summary>
		public static Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();

		public static List<NotificationChannel> NotificationChannels { get; } = new List<NotificationChannel>();

		/// <summary>Every intent the app started (activities, choosers, other apps), oldest first.</summary>
		public static List<Intent> StartedIntents { get; } = new List<Intent>();

		public static List<Intent> Broadcasts { get; } = new List<Intent>();

		/// <summary>Other things the app did that the host may show (service registrations, media sessions, web pages...).</summary>
		public static List<string> Events { get; } = new List<string>();

		public static IReadOnlyDictionary<Type, Service> Services => s_services;

		public static void Record(string text)
		{
			lock (Events)
				Events.Add(text);
		}

		public static Application Application
		{
			get
			{
				if (s_application == null)
				{
					s_application = new Application();
					s_application.OnCreate();
				}
				return s_application;
			}
		}

		private static bool s_assembliesLoaded;

		/// <summary>Loads the assemblies next to the program that aren't loaded yet (the app's assembly may not be, until one of its types is touched).</summary>
		public static void LoadAppAssemblies()
		{
			if (s_assembliesLoaded)
				return;
			s_assembliesLoaded = true;
			HashSet<string> loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
			foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
			{
				if (loaded.Contains(Path.GetFileNameWithoutExtension(dll)))
					continue;
				try
				{
					Assembly.LoadFrom(dll);
				}
				catch (Exception e) when (e is BadImageFormatException || e is FileLoadException)
				{
				}
			}
		}

		/// <summary>Types of the loaded assemblies, where the app's activities, services and views are looked up.</summary>
		public static IEnumerable<Type> AppTypes()
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
			{
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				foreach (Type t in types)
					yield return t;
			}
		}

		/// <summary>The activity marked MainLauncher = true.</summary>
		public static Type MainLauncher
		{
			get
			{
				LoadAppAssemblies();
				return AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			}
		}

		/// <summary>Runs the work waiting on the UI thread; returns how many ran.</summary>
		public static int RunUiLoop(bool ignoreDelays = false)
		{
			return Looper.MainLooper.RunPending(ignoreDelays);
		}

		private static Type Resolve(Intent intent, Type baseType)
		{
			ComponentName c = intent.Component;
			if (c == null)
				return null;
			if (c.Type != null)
				return c.Type;
			LoadAppAssemblies();
			return AppTypes().FirstOrDefault(t => baseType.IsAssignableFrom(t) && (t.FullName == c.ClassName || t.Name == c.ClassName));
		}

		/// <summary>Launches an activity now, as the system does for a started intent (the host uses it to start the app).</summary>
		public static Activity Launch(Type activityType, Intent intent = null)
		{
			return LaunchActivity(activityType, intent ?? new Intent(Application, activityType), null, -1);
		}

		internal static void StartActivity(Context from, Intent intent, int requestCode, Bundle options)
		{
			StartedIntents.Add(intent);
			Type type = Resolve(intent, typeof(Activity));
			if (type == null)
			{
				if (requestCode >= 0 && from is Activity caller)
					s_outsideRequests.Add(new OutsideRequest { Caller = caller, RequestCode = requestCode, Intent = new Intent(intent) });
				return;
			}
			Intent copy = new Intent(intent);
			Looper.MainLooper.Enqueue(() => LaunchActivity(type, copy, from as Activity, requestCode), 0);
		}

		private static Activity LaunchActivity(Type type, Intent intent, Activity caller, int requestCode)
		{
			Activity previous = CurrentActivity;
			ActivityAttribute attr = type.GetCustomAttribute<ActivityAttribute>();
			if ((intent.Flags & ActivityFlags.SingleTop) != 0 && previous?.GetType() == type)
			{
				previous.PerformPause();
				previous.PerformNewIntent(intent);
				previous.PerformResume();
				return previous;
			}
			if ((intent.Flags & ActivityFlags.ClearTop) != 0 || attr?.LaunchMode == LaunchMode.SingleTask)
			{
				Activity existing = s_activities.LastOrDefault(a => a.GetType() == type);
				if (existing != null)
				{
					foreach (Activity above in s_activities.Skip(s_activities.IndexOf(existing) + 1).Reverse().ToList())
						above.Finish();
					existing.Intent = intent;
					existing.PerformNewIntent(intent);
					return existing;
				}
			}
			Activity activity = (Activity)Activator.CreateInstance(type, true);
			activity.Attach(intent, caller, requestCode, attr);
			previous?.PerformPause();
			s_activities.Add(activity);
			activity.PerformCreate(null);
			activity.PerformStart();
			activity.PerformResume();
			if (previous != null)
			{
				previous.PerformStop();
				if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
					previous.Finish();
			}
			return activity;
		}

		internal static void Finished(Activity activity)
		{
			int index = s_activities.IndexOf(activity);
			if (index < 0)
				return;
			bool wasTop = index == s_activities.Count - 1;
			if (wasTop)
				activity.PerformPause();
			s_activities.RemoveAt(index);
			Activity next = CurrentActivity;
			if (wasTop && next != null)
				next.PerformRestart();
			activity.PerformStop();
			activity.PerformDestroy();
			if (activity.Caller != null && activity.RequestCode >= 0 && s_activities.Contains(activity.Caller))
				activity.Caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
			if (wasTop && next != null)
				next.PerformResume();
			Dialogs.RemoveAll(d => d.Context == activity);
		}

		/// <summary>Plays a result for a request the app made of another app (an intent in <see cref="StartedIntents"/>).</summary>
		public static void DeliverResult(Activity activity, int requestCode, Result resultCode, Intent data)
		{
			activity.PerformActivityResult(requestCode, resultCode, data);
		}

		/// <summary>The back key: the top dialog is cancelled, else the current activity handles it.</summary>
		public static void Back()
		{
			if (Dialogs.Count > 0)
				Dialogs[Dialogs.Count - 1].Cancel();
			else
				CurrentActivity?.OnBackPressed();
		}

		/// <summary>Turns the screen: the current activity gets the new configuration.</summary>
		public static void Rotate()
		{
			DisplayMetrics m = DisplayMetrics;
			(m.WidthPixels, m.HeightPixels) = (m.HeightPixels, m.WidthPixels);
			CurrentActivity?.OnConfigurationChanged(Application.Resources.Configuration);
		}

		internal static Permission CheckPermission(string permission)
		{
			return DeniedPermissions.Contains(permission) ? Permission.Denied : Permission.Granted;
		}

		internal static Java.Lang.Object GetSystemService(string name, Context context)
		{
			switch (name)
			{
				case Context.AudioService: return Android.Media.AudioManager.Instance;
				case Context.NotificationService: return NotificationManager.Instance;
				case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
				case Context.NsdService: return Android.Net.Nsd.NsdManager.Instance;
				default: return null;
			}
		}

		private static Service GetOrCreateService(Context from, Intent intent)
		{
			Type type = Resolve(intent, typeof(Service));
			if (type == null)
				return null;
			if (!s_services.TryGetValue(type, out Service service))
			{
				service = (Service)Activator.CreateInstance(type, true);
				s_services[type] = service;
				service.OnCreate();
			}
			return service;
		}

		internal static ComponentName StartService(Context from, Intent intent)
		{
			StartedIntents.Add(intent);
			Service service = GetOrCreateService(from, intent);
			if (service == null)
				return null;
			service.Started = true;
			service.OnStartCommand(intent, StartCommandFlags.None, 1);
			return intent.Component;
		}

		internal static bool StopService(Intent intent)
		{
			Type type = Resolve(intent, typeof(Service));
			if (type == null || !s_services.TryGetValue(type, out Service service))
				return false;
			service.Started = false;
			DestroyIfUnused(service);
			return true;
		}

		internal static void StopSelf(Service service)
		{
			service.Started = false;
			DestroyIfUnused(service);
		}

		private static void DestroyIfUnused(Service service)
		{
			if (service.Started || s_connections.Any(c => c.Value == service))
				return;
			s_services.Remove(service.GetType());
			service.OnDestroy();
		}

		/// <summary>Creates the service if needed, calls its OnBind, and posts the connection's OnServiceConnected to the UI loop.</summary>
		internal static bool BindService(Context from, Intent intent, IServiceConnection connection, Bind flags)
		{
			Service service = GetOrCreateService(from, intent);
			if (service == null)
				return false;
			IBinder binder = service.OnBind(intent);
			s_connections.Add(new KeyValuePair<IServiceConnection, Service>(connection, service));
			ComponentName name = new ComponentName(from, service.GetType());
			Looper.MainLooper.Enqueue(() => connection.OnServiceConnected(name, binder), 0);
			return true;
		}

		internal static void UnbindService(IServiceConnection connection)
		{
			int index = s_connections.FindIndex(c => c.Key == connection);
			if (index < 0)
				throw new ArgumentException("Service not registered: " + connection);
			Service service = s_connections[index].Value;
			s_connections.RemoveAt(index);
			if (!s_connections.Any(c => c.Value == service))
				service.OnUnbind(null);
			DestroyIfUnused(service);
		}

		/// <summary>Delivers a broadcast to the app's receivers whose [IntentFilter] names its action (or that it names).</summary>
		public static void SendBroadcast(Context from, Intent intent)
		{
			Broadcasts.Add(intent);
			List<BroadcastReceiver> targets = new List<BroadcastReceiver>();
			Type explicitType = Resolve(intent, typeof(BroadcastReceiver));
			foreach (Type t in AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null))
			{
				if (t == explicitType || t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
					targets.Add((BroadcastReceiver)Activator.CreateInstance(t, true));
			}
			foreach (BroadcastReceiver receiver in targets)
				receiver.OnReceive(from ?? Application, new Intent(intent));
		}
	}
}
