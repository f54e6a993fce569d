/*
 * Turns Android activity lifecycle callbacks into two .NET events, ActivityStarted and
 * ActivityStopped, each carrying the activity in an ActivityLifecycleEventArgs; the other
 * callbacks do nothing. Deriving from Java.Lang.Object is what lets an instance be handed to the
 * Android runtime as a callback object.
 */
using System;
using Android.App;
using Android.OS;
using Java.Lang;

namespace AudioNote.Controller;

class ActivityLifecycleCallbackAdaptor : Java.Lang.Object, Android.App.Application.IActivityLifecycleCallbacks
{
	public event EventHandler<ActivityLifecycleEventArgs>? ActivityStarted;
	public event EventHandler<ActivityLifecycleEventArgs>? ActivityStopped;

    public void OnActivityCreated(Activity? activity, Bundle? savedInstanceState)
    {
    }

    public void OnActivityDestroyed(Activity? activity)
    {
    }

    public void OnActivityPaused(Activity? activity)
    {
    }

    public void OnActivityResumed(Activity? activity)
    {
    }

    public void OnActivitySaveInstanceState(Activity? activity, Bundle? outState)
    {
    }

    public void OnActivityStarted(Activity? activity)
    {
        // Raised only when a handler is attached, with this adaptor as sender.
        this.ActivityStarted?.Invoke(this, new ActivityLifecycleEventArgs(activity!));
    }

    public void OnActivityStopped(Activity? activity)
    {
        this.ActivityStopped?.Invoke(this, new ActivityLifecycleEventArgs(activity!));
    }
}

class ActivityLifecycleEventArgs : EventArgs
{
    public Activity Activity { get; private set; }

    public ActivityLifecycleEventArgs(Activity activity)
    {
        this.Activity = activity;
    }
}
