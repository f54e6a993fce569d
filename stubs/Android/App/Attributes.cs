// Stand-in for Xamarin.Android's manifest attributes: [Application], [Activity], [Service], [BroadcastReceiver], [IntentFilter].
using System;
using Android.Content.PM;
using Android.Views;

namespace Android.App
{
	/// <summary>
	/// Plain attribute classes holding manifest settings, which Device reads by reflection
	/// (MainLauncher, NoHistory, LaunchMode, IntentFilter actions); each has only some of the
	/// properties Xamarin.Android's matching attribute has.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }

		public string Icon { get; set; }

		public string Theme { get; set; }

		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }

		public string Icon { get; set; }

		public string Theme { get; set; }

		public string Name { get; set; }

		public bool MainLauncher { get; set; }

		public bool NoHistory { get; set; }

		public bool Exported { get; set; }

		public bool ResizeableActivity { get; set; }

		public Type ParentActivity { get; set; }

		public LaunchMode LaunchMode { get; set; }

		public ScreenOrientation ScreenOrientation { get; set; }

		public ConfigChanges ConfigurationChanges { get; set; }

		public UiOptions UiOptions { get; set; }

		public SoftInput WindowSoftInputMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public string Name { get; set; }

		public bool Exported { get; set; }

		public ForegroundService ForegroundServiceType { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }

		public string[] Categories { get; set; }

		public string DataMimeType { get; set; }

		public string DataScheme { get; set; }

		public int Priority { get; set; }
	}
}

namespace Android.Content
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public string Name { get; set; }

		public bool Enabled { get; set; } = true;

		public bool Exported { get; set; }
	}
}
