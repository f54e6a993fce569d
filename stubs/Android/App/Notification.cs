// Stand-in for Android's android.app notification classes (Xamarin.Android binding): Notification(.Builder/.Action/styles), NotificationChannel, NotificationManager, PendingIntent; posted notifications are recorded on the Device.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Media.Session;

namespace Android.App
{
	public enum NotificationImportance
	{
		None = 0,
		Min = 1,
		Low = 2,
		Default = 3,
		High = 4,
		Max = 5
	}

	public enum NotificationPriority
	{
		Min = -2,
		Low = -1,
		Default = 0,
		High = 1,
		Max = 2
	}

	public enum NotificationVisibility
	{
		Secret = -1,
		Private = 0,
		Public = 1
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 0x40000000,
		NoCreate = 0x20000000,
		CancelCurrent = 0x10000000,
		UpdateCurrent = 0x08000000,
		Immutable = 0x04000000,
		Mutable = 0x02000000
	}

	/// <summary>An intent the system sends on the app's behalf later (when the host taps a notification or its action).</summary>
	public sealed class PendingIntent : Java.Lang.Object
	{
		private readonly Context m_context;
		private readonly string m_kind;

		private PendingIntent(Context context, string kind, int requestCode, Intent intent)
		{
			m_context = context;
			m_kind = kind;
			RequestCode = requestCode;
			Intent = intent;
		}

		public int RequestCode { get; }

		public Intent Intent { get; }

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			// The flags are ignored here in all three factories, and each call makes a new
			// PendingIntent. On Android, NoCreate gives null when no match exists, and matching
			// request codes and intents give the same PendingIntent.
			return new PendingIntent(context, "activity", requestCode, intent);
		}

		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent(context, "broadcast", requestCode, intent);
		}

		public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent(context, "service", requestCode, intent);
		}

		/// <summary>Sends the intent: starts the activity or service, or delivers the broadcast.</summary>
		public void Send()
		{
			switch (m_kind)
			{
				case "activity": m_context.StartActivity(Intent); break;
				case "service": m_context.StartService(Intent); break;
				default: Device.SendBroadcast(m_context, Intent); break;
			}
		}
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}

		public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance) : this(id, name?.ToString(), importance)
		{
		}

		public string Id { get; }

		public string Name { get; }

		public NotificationImportance Importance { get; }

		public string Description { get; set; }

		public NotificationVisibility LockscreenVisibility { get; set; }

		public bool ShowBadge { get; private set; } = true;

		public void SetShowBadge(bool showBadge)
		{
			ShowBadge = showBadge;
		}

		/// <summary>
		/// The sound is dropped here, whereas Android keeps it on the channel.
		/// </summary>
		public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes attributes)
		{
		}

		/// <summary>
		/// The vibration setting is dropped here, whereas Android keeps it on the channel.
		/// </summary>
		public void EnableVibration(bool vibration)
		{
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new NotificationManager();

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			// A channel with a known id is replaced whole here, whereas Android keeps most
			// settings of a channel that already exists.
			Device.NotificationChannels.RemoveAll(c => c.Id == channel.Id);
			Device.NotificationChannels.Add(channel);
		}

		public void Notify(int id, Notification notification)
		{
			lock (Device.Notifications)
				Device.Notifications[id] = notification;
		}

		public void Notify(string tag, int id, Notification notification)
		{
			// The tag is ignored here, so notifications with the same id replace one another. On
			// Android, a notification is known by its tag and id together.
			Notify(id, notification);
		}

		public void Cancel(int id)
		{
			lock (Device.Notifications)
				Device.Notifications.Remove(id);
		}

		public void CancelAll()
		{
			lock (Device.Notifications)
				Device.Notifications.Clear();
		}

		/// <summary>
		/// This is always true here, unlike Android, which reports whether the user allows the
		/// app's notifications.
		/// </summary>
		public bool AreNotificationsEnabled() => true;
	}

	public class Notification : Java.Lang.Object
	{
		public string ChannelId { get; internal set; }

		public string Title { get; internal set; }

		public string Text { get; internal set; }

		public int SmallIcon { get; internal set; }

		public Bitmap LargeIcon { get; internal set; }

		public int Priority { get; internal set; }

		public int Color { get; internal set; }

		public string Category { get; internal set; }

		public NotificationVisibility Visibility { get; internal set; }

		public bool AutoCancel { get; internal set; }

		public bool Ongoing { get; internal set; }

		public PendingIntent ContentIntent { get; set; }

		public Style ContentStyle { get; internal set; }

		public List<Action> Actions { get; } = new List<Action>();

		public override string ToString()
		{
			return Title + ": " + Text;
		}

		public class Action : Java.Lang.Object
		{
			public Action(int icon, string title, PendingIntent intent)
			{
				Icon = icon;
				Title = title;
				ActionIntent = intent;
			}

			public Action(int icon, Java.Lang.ICharSequence title, PendingIntent intent) : this(icon, title?.ToString(), intent)
			{
			}

			public int Icon { get; }

			public string Title { get; }

			public PendingIntent ActionIntent { get; }
		}

		public abstract class Style : Java.Lang.Object
		{
		}

		public class BigTextStyle : Style
		{
			public string Text { get; private set; }

			public BigTextStyle BigText(string text)
			{
				Text = text;
				return this;
			}

			public BigTextStyle BigText(Java.Lang.ICharSequence text) => BigText(text?.ToString());
		}

		public class MediaStyle : Style
		{
			public MediaSession.Token Session { get; private set; }

			public int[] CompactActions { get; private set; }

			public MediaStyle SetMediaSession(MediaSession.Token token)
			{
				Session = token;
				return this;
			}

			public MediaStyle SetShowActionsInCompactView(params int[] actions)
			{
				CompactActions = actions;
				return this;
			}
		}

		public class Builder : Java.Lang.Object
		{
			private readonly Notification m_n = new Notification();

			public Builder(Context context)
			{
			}

			public Builder(Context context, string channelId)
			{
				m_n.ChannelId = channelId;
			}

			public Builder SetContentTitle(string title)
			{
				m_n.Title = title;
				return this;
			}

			public Builder SetContentTitle(Java.Lang.ICharSequence title) => SetContentTitle(title?.ToString());

			public Builder SetContentText(string text)
			{
				m_n.Text = text;
				return this;
			}

			public Builder SetContentText(Java.Lang.ICharSequence text) => SetContentText(text?.ToString());

			public Builder SetSmallIcon(int icon)
			{
				m_n.SmallIcon = icon;
				return this;
			}

			public Builder SetLargeIcon(Bitmap icon)
			{
				m_n.LargeIcon = icon;
				return this;
			}

			public Builder SetPriority(int priority)
			{
				m_n.Priority = priority;
				return this;
			}

			public Builder SetCategory(string category)
			{
				m_n.Category = category;
				return this;
			}

			public Builder SetVisibility(NotificationVisibility visibility)
			{
				m_n.Visibility = visibility;
				return this;
			}

			public Builder SetAutoCancel(bool autoCancel)
			{
				m_n.AutoCancel = autoCancel;
				return this;
			}

			public Builder SetOngoing(bool ongoing)
			{
				m_n.Ongoing = ongoing;
				return this;
			}

			public Builder SetContentIntent(PendingIntent intent)
			{
				m_n.ContentIntent = intent;
				return this;
			}

			public Builder SetStyle(Style style)
			{
				m_n.ContentStyle = style;
				return this;
			}

			public Builder AddAction(Action action)
			{
				m_n.Actions.Add(action);
				return this;
			}

			public Builder SetChannelId(string channelId)
			{
				m_n.ChannelId = channelId;
				return this;
			}

			public Builder SetColor(int argb)
			{
				m_n.Color = argb;
				return this;
			}

			/// <summary>
			/// This does nothing here, whereas Android records whether the time is shown.
			/// </summary>
			public Builder SetShowWhen(bool show) => this;

			/// <summary>
			/// This does nothing here, whereas Android records the flag on the notification.
			/// </summary>
			public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;

			public Notification Build()
			{
				// Each call returns the same object here, so builder calls made after posting
				// change the posted notification. On Android, Build makes a new Notification each
				// time.
				return m_n;
			}
		}
	}
}
