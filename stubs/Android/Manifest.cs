// Stand-in for Xamarin.Android's Android.Manifest: the permission names the app asks for.
namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string Camera = "android.permission.CAMERA";
			public const string RecordAudio = "android.permission.RECORD_AUDIO";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
		}
	}
}
