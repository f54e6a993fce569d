/*
 * Typed wrapper that casts an intent's parcelable extra to T; a missing extra gives null, and an
 * extra of another type makes the cast throw.
 */
using Android.Content;
using System;
using Java.Lang;

namespace AudioNote.Platform.Droid.Util
{
    internal static class IntentExtensions
    {
        public static T GetParcelableExtra<T>(this Intent intent,
                                              string name)
            where T : Java.Lang.Object
        {
            return (T)intent.GetParcelableExtra(name);
        }
    }
}
