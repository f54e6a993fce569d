/*
 * Adapts an Action<int> into a ViewPager2 page-change callback and registers it on the pager. The
 * extension returns the callback object so the caller can later unregister it.
 */
using Android.Runtime;
using AndroidX.ViewPager2.Widget;
using System;

namespace AudioNote.Platform.Droid.Controls
{
    internal static class ViewPager2Extensions
    {
        public static ViewPager2.OnPageChangeCallback RegisterOnPageChangeCallback(this ViewPager2 viewPager, Action<int> callback)
        {
            var action = new ActionPageChangeCallback(callback);
            viewPager.RegisterOnPageChangeCallback(action);
            return action;
        }

        private class ActionPageChangeCallback : ViewPager2.OnPageChangeCallback
        {
            private readonly Action<int> action;

            public ActionPageChangeCallback(Action<int> action)
            {
                this.action = action;
            }

            /// <summary>
            /// Only page selection is forwarded; the new page index goes straight to the action.
            /// </summary>
            public override void OnPageSelected(int position)
            {
                this.action.Invoke(position);
            }
        }
    }
}
