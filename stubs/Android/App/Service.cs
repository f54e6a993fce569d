// Stand-in for Android's android.app.Service (Xamarin.Android binding): created, bound and started by the Device.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
	public enum StartCommandResult
	{
		NotSticky = 2,
		Sticky = 1,
		RedeliverIntent = 3
	}

	[Flags]
	public enum StartCommandFlags
	{
		None = 0,
		Redelivery = 1,
		Retry = 2
	}

	[Flags]
	public enum StopForegroundFlags
	{
		Detach = 2,
		Remove = 1
	}

	public abstract class Service : ContextWrapper
	{
		protected Service()
		{
		}

		protected Service(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		internal bool Started { get; set; }

		/// <summary>The id of the notification the service runs in the foreground with, or 0.</summary>
		public int ForegroundNotificationId { get; private set; }

		public virtual Application Application => Device.Application;

		public virtual void OnCreate()
		{
		}

		public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
		{
			return StartCommandResult.Sticky;
		}

		public abstract IBinder OnBind(Intent intent);

		public virtual bool OnUnbind(Intent intent)
		{
			return false;
		}

		public virtual void OnDestroy()
		{
		}

		public void StartForeground(int id, Notification notification)
		{
			// Here an id of 0 is accepted and means the service is not in the foreground. Android
			// throws for id 0.
			ForegroundNotificationId = id;
			NotificationManager.Instance.Notify(id, notification);
		}

		public void StartForeground(int id, Notification notification, Android.Content.PM.ForegroundService foregroundServiceType)
		{
			// The foreground service type is ignored here, unlike Android, which checks it.
			StartForeground(id, notification);
		}

		public void StopForeground(StopForegroundFlags flags)
		{
			if ((flags & StopForegroundFlags.Remove) != 0 && ForegroundNotificationId != 0)
				NotificationManager.Instance.Cancel(ForegroundNotificationId);
			ForegroundNotificationId = 0;
		}

		public void StopForeground(bool removeNotification)
		{
			StopForeground(removeNotification ? StopForegroundFlags.Remove : StopForegroundFlags.Detach);
		}

		public void StopSelf()
		{
			Device.StopSelf(this);
		}
	}
}
