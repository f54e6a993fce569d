/*
 * IServiceConnection that keeps the bound binder cast to T and forwards connect and disconnect
 * events to optional callbacks.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using System;
using Java.Lang;

namespace AudioNote.Platform.Droid.Services
{
	internal class GenericServiceConnection<T> : Java.Lang.Object, IServiceConnection
		where T : class, IBinder
	{
		private Action<T> m_onConnected;
		private Action m_onDisconnected;

		public bool IsBound { get; private set; }
		public T ServiceBinder { get; private set; }

		public GenericServiceConnection(Action<T> onConnected = null,
										Action onDisconnected = null)
		{
			m_onConnected = onConnected;
			m_onDisconnected = onDisconnected;

			IsBound = false;
			ServiceBinder = null;
		}

		/// <summary>
		/// A binder that is not a T leaves ServiceBinder null and does not set IsBound, yet the
		/// callback still runs and receives null.
		/// </summary>
		public virtual void OnServiceConnected(ComponentName name, IBinder binder)
		{
			ServiceBinder = (binder as T);
			if (ServiceBinder != null)
				IsBound = true;

			if (m_onConnected != null)
				m_onConnected(ServiceBinder);
		}

		/// <summary>
		/// Clears the binder and the bound flag before the callback runs, so the callback sees the
		/// disconnected state.
		/// </summary>
		public void OnServiceDisconnected(ComponentName name)
		{
			IsBound = false;
			ServiceBinder = null;

			if (m_onDisconnected != null)
				m_onDisconnected();
		}
	}
}
