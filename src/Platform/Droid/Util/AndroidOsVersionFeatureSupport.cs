/*
 * Reports PDF support as true on Android API level 21 (Lollipop) or newer.
 */
using Android.OS;

namespace AudioNote.Platform.Droid.Util
{
	internal static class AndroidOsVersionFeatureSupport
	{
		public static bool SupportsPDF => Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop;
	}
}
