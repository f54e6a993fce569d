// Stand-in for Android's android.net.nsd package and android.net.wifi.WifiManager (Xamarin.Android binding): service registrations are recorded on the Device and confirmed on the UI loop.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Net.Nsd
{
	public enum NsdProtocol
	{
		DnsSd = 1
	}

	public enum NsdFailure
	{
		InternalError = 0,
		AlreadyActive = 3,
		MaxLimit = 4
	}

	public class NsdServiceInfo : Java.Lang.Object
	{
		public string ServiceName { get; set; }

		public string ServiceType { get; set; }

		public int Port { get; set; }

		public override string ToString() => "name: " + ServiceName + ", type: " + ServiceType + ", port: " + Port;
	}

	/// <summary>Registers DNS-SD services: each registration is listed (and recorded on the Device) and the listener told on the UI loop.</summary>
	public class NsdManager : Java.Lang.Object
	{
		internal static readonly NsdManager Instance = new NsdManager();
		private readonly Dictionary<IRegistrationListener, NsdServiceInfo> m_registered = new Dictionary<IRegistrationListener, NsdServiceInfo>();

		public IEnumerable<NsdServiceInfo> RegisteredServices => m_registered.Values;

		public void RegisterService(NsdServiceInfo serviceInfo, NsdProtocol protocolType, IRegistrationListener listener)
		{
			Handler h = new Handler(Looper.MainLooper);
			if (m_registered.ContainsKey(listener))
			{
				h.Post(() => listener.OnRegistrationFailed(serviceInfo, NsdFailure.AlreadyActive));
				return;
			}
			m_registered[listener] = serviceInfo;
			Android.App.Device.Record("nsd registered: " + serviceInfo);
			h.Post(() => listener.OnServiceRegistered(serviceInfo));
		}

		public void UnregisterService(IRegistrationListener listener)
		{
			if (!m_registered.TryGetValue(listener, out NsdServiceInfo info))
				throw new ArgumentException("listener not registered");
			m_registered.Remove(listener);
			Android.App.Device.Record("nsd unregistered: " + info);
			new Handler(Looper.MainLooper).Post(() => listener.OnServiceUnregistered(info));
		}

		public interface IRegistrationListener
		{
			void OnRegistrationFailed(NsdServiceInfo serviceInfo, NsdFailure errorCode);

			void OnServiceRegistered(NsdServiceInfo serviceInfo);

			void OnServiceUnregistered(NsdServiceInfo serviceInfo);

			void OnUnregistrationFailed(NsdServiceInfo serviceInfo, NsdFailure errorCode);
		}
	}
}

namespace Android.Net.Wifi
{
	/// <summary>The Wi-Fi service; the stand-in device is on a network.</summary>
	public class WifiManager : Java.Lang.Object
	{
		public bool IsWifiEnabled => true;
	}
}
