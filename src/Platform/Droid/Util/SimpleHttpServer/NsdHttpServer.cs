/*
 * HTTP server that also announces itself on the local network through Android's network service
 * discovery. Start sets a wildcard listener prefix for the port, starts the base server and then
 * registers an _http._tcp. service. The outcome arrives later on NsdRegistrationListener, which
 * sets or clears m_serviceRegistered through a weak reference. Stop unregisters only when that
 * flag says registration succeeded, then stops the base server.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Net.Nsd;
using Android.OS;
using AudioNote.Util;
using AudioNote.Util.SimpleHttpServer;
using System;
using System.Globalization;

namespace AudioNote.Platform.Droid.Util.SimpleHttpServer
{
    class NsdHttpServer : AudioNote.Util.SimpleHttpServer.SimpleHttpServer
	{
		private int m_port;

		private NsdServiceInfo m_serviceInfo;
		private NsdRegistrationListener m_registrationListener;
		/// <summary>
		/// Set only from the listener callbacks, so it stays false until the system confirms
		/// registration and stays true until it confirms unregistration.
		/// </summary>
		private Boolean m_serviceRegistered;

		public NsdHttpServer(string serviceName, int port) : base()
		{
			m_port = port;

			// The same service info, with its name, DNS-SD type and port, is reused for every
			// registration.
			m_serviceInfo = new NsdServiceInfo();
			m_serviceInfo.ServiceName = serviceName;
			m_serviceInfo.ServiceType = "_http._tcp.";
			m_serviceInfo.Port = m_port;
		}

		public override void Start()
		{
			if (!IsRunning)
			{
				SetListenerPrefixes();

				//
				// Start the server first before registering the service in-case
				// the registration takes longer than the timeout set within HttpClient.
				//
				base.Start();
				m_registrationListener = new NsdRegistrationListener(this);

				// Construct the NsdManager at this level to avoid leaking service connections.
				NsdManager nsdManager = (NsdManager)Application.Context.GetSystemService(Context.NsdService);
				nsdManager.RegisterService(m_serviceInfo, NsdProtocol.DnsSd, m_registrationListener);
			}
		}

		public override void Stop()
		{
			if (IsRunning)
			{
				// If Stop runs before OnServiceRegistered has fired, no unregister request is
				// sent.
				if (m_serviceRegistered)
				{
					NsdManager nsdManager = (NsdManager)Application.Context.GetSystemService(Context.NsdService);
					nsdManager.UnregisterService(m_registrationListener);
					m_registrationListener = null;
				}

				base.Stop();
			}
		}

		private void SetListenerPrefixes()
		{
			ListenerPrefixes.Add
			(
				string.Format
				(
					CultureInfo.InvariantCulture,
					"http://*:{0}/",
					m_port
				)
			);
		}

		private class NsdRegistrationListener : Java.Lang.Object, NsdManager.IRegistrationListener
		{
			/// <summary>
			/// Weak, so the listener, which the system holds while the service is registered, does
			/// not keep the server object alive.
			/// </summary>
			private WeakReference m_weakOwner;

			public NsdRegistrationListener(NsdHttpServer owner)
			{
				m_weakOwner = new WeakReference(owner);
			}

			/// <summary>
			/// Failures are only logged as warnings; the registered flag keeps its current value.
			/// </summary>
			public void OnRegistrationFailed(NsdServiceInfo serviceInfo, NsdFailure errorCode)
			{
				NsdRegistrationException e = NsdRegistrationException.Create("Failed to register service", serviceInfo, errorCode);
				Log.SharedInstance.LogException(Log.Severity.WARNING, e);
			}

			public void OnServiceRegistered(NsdServiceInfo serviceInfo)
			{
				// The server may already have been collected, in which case the callback does
				// nothing.
				NsdHttpServer owner = m_weakOwner.Target as NsdHttpServer;
				if (owner != null)
				{
					owner.m_serviceRegistered = true;
				}
			}

			public void OnServiceUnregistered(NsdServiceInfo serviceInfo)
			{
				NsdHttpServer owner = m_weakOwner.Target as NsdHttpServer;
				if (owner != null)
				{
					owner.m_serviceRegistered = false;
				}
			}

			public void OnUnregistrationFailed(NsdServiceInfo serviceInfo, NsdFailure errorCode)
			{
				NsdRegistrationException e = NsdRegistrationException.Create("Failed to unregister service", serviceInfo, errorCode);
				Log.SharedInstance.LogException(Log.Severity.WARNING, e);
			}
		}
	}

	internal class NsdRegistrationException : System.Exception
	{
		public static NsdRegistrationException Create(string message, NsdServiceInfo info, NsdFailure error)
		{
			// Builds a multi-line message: the caller's message followed by one line each for the
			// error code, service name, service type and port.
			string exMessage = string.Format(
				"{0}\nError Code: {1}\nService Name: {2}\nService Type: {3}\nService Port: {4}",
				message, error.ToString(), info.ServiceName, info.ServiceType, info.Port
			);
			return new NsdRegistrationException(exMessage);
		}

		public NsdRegistrationException(string message) : base(message) { }
	}
}
