// Stand-in for Android's android.app.Application (Xamarin.Android binding): the app's process-wide context.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
	/// <summary>
	/// Keeps lifecycle callbacks in a list and runs Dispatch over a snapshot of it; the handle
	/// constructor ignores both arguments, unlike Xamarin's, which wraps the Java object.
	/// </summary>
	public class Application : ContextWrapper
	{
		private readonly List<IActivityLifecycleCallbacks> m_callbacks = new List<IActivityLifecycleCallbacks>();

		public Application()
		{
		}

		public Application(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		/// <summary>The application context.</summary>
		public static Context Context => Device.Application;

		public virtual void OnCreate()
		{
		}

		public virtual void OnTerminate()
		{
		}

		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
		{
			m_callbacks.Add(callback);
		}

		public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
		{
			m_callbacks.Remove(callback);
		}

		internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
		{
			foreach (IActivityLifecycleCallbacks c in m_callbacks.ToArray())
				call(c);
		}

		public interface IActivityLifecycleCallbacks
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState);

			void OnActivityStarted(Activity activity);

			void OnActivityResumed(Activity activity);

			void OnActivityPaused(Activity activity);

			void OnActivityStopped(Activity activity);

			void OnActivitySaveInstanceState(Activity activity, Bundle outState);

			void OnActivityDestroyed(Activity activity);
		}
	}
}
