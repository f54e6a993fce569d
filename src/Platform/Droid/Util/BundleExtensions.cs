/*
 * Typed wrappers over Bundle lookups: GetParcelable<T> casts the stored value to T, while
 * GetParcelableArrayList<T> returns the untyped list unchanged.
 */
using Android.OS;
using System;
using System.Collections;
using System.Collections.Generic;
using AudioNote.Util;

using Android.Runtime;

namespace AudioNote.Platform.Droid.Util
{
	internal static class BundleExtensions
	{
		public static T GetParcelable<T>(this Bundle bundle,
										 string key)
			where T : Java.Lang.Object, IParcelable
		{
			// A missing key gives null; a stored value of another type makes the cast throw.
			return (T)bundle.GetParcelable(key);
		}

		public static IList GetParcelableArrayList<T>(this Bundle bundle,
													  string key)
			where T : Java.Lang.Object, IParcelable
		{
			return bundle.GetParcelableArrayList(key);
		}
	}
}
