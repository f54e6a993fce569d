// Stand-in for Android's android.content.pm package (Xamarin.Android binding): PackageManager, Permission, ResolveInfo and the manifest enums.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0
	}

	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1,
		MatchDefaultOnly = 0x10000
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
		Sensor = 4
	}

	[Flags]
	public enum ConfigChanges
	{
		Keyboard = 0x10,
		KeyboardHidden = 0x20,
		Orientation = 0x80,
		ScreenLayout = 0x100,
		UiMode = 0x200,
		ScreenSize = 0x400
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3
	}

	public enum UiOptions
	{
		None = 0,
		SplitActionBarWhenNarrow = 1
	}

	[Flags]
	public enum ForegroundService
	{
		TypeNone = 0,
		TypeDataSync = 1,
		TypeMediaPlayback = 2,
		TypeMicrophone = 128
	}

	public class ResolveInfo : Java.Lang.Object
	{
	}

	/// <summary>
	/// The device's package manager: its features are those the host's Device sets; an intent resolves to the app's
	/// activities of its component or, for an action, to the handlers the host has declared (Device.IntentHandlers).
	/// </summary>
	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		public const string FeatureCamera = "android.hardware.camera";
		public const string FeatureCameraFront = "android.hardware.camera.front";
		public const string FeatureCameraAny = "android.hardware.camera.any";
		public const string FeatureMicrophone = "android.hardware.microphone";

		public bool HasSystemFeature(string name)
		{
			return Android.App.Device.Features.Contains(name);
		}

		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
		{
			List<ResolveInfo> list = new List<ResolveInfo>();
			if (intent.Component != null)
				list.Add(new ResolveInfo());
			else if (intent.Action != null && Android.App.Device.IntentHandlers.Contains(intent.Action))
				list.Add(new ResolveInfo());
			return list;
		}

		public IList<ResolveInfo> QueryIntentActivities(Intent intent, ResolveInfoFlags flags)
		{
			return QueryIntentActivities(intent, (PackageInfoFlags)flags.Value);
		}

		public sealed class ResolveInfoFlags : Java.Lang.Object
		{
			private ResolveInfoFlags(long value)
			{
				Value = value;
			}

			public long Value { get; }

			public static ResolveInfoFlags Of(long value) => new ResolveInfoFlags(value);
		}
	}
}
