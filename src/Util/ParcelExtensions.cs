/*
 * Adds a Parcel extension that reads a parcelable using the class loader of T's Java class, then
 * casts it to T.
 */
using System;
using Android.OS;

// Background http://developer.android.com/about/versions/android-4.3.html#SecurityChanges

namespace AudioNote.Util
{
	internal static class ParcelExtensions
	{
		public static T ReadParcelable<T>(this Parcel parcel) where T : global::Java.Lang.Object, IParcelable
		{
			global::Java.Lang.Class classType = global::Java.Lang.Class.FromType (typeof(T));

			return (T) parcel.ReadParcelable (loader: classType.ClassLoader);
		}
	}
}
