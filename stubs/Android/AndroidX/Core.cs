// Stand-in for AndroidX's androidx.core (Xamarin binding): ContextCompat, ActivityCompat, NotificationCompat, FileProvider, DrawableCompat.
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission)
		{
			return context.CheckSelfPermission(permission);
		}

		public static int GetColor(Context context, int id)
		{
			return context.Resources.GetColor(id).ToArgb();
		}

		public static ColorStateList GetColorStateList(Context context, int id)
		{
			return context.Resources.GetColorStateList(id);
		}

		public static Drawable GetDrawable(Context context, int id)
		{
			return context.Resources.GetDrawable(id);
		}
	}

	/// <summary>Gives content:// URIs for the app's files: content://&lt;authority&gt;/root/&lt;absolute path&gt;.</summary>
	public class FileProvider : ContentProvider
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			string path = file.AbsolutePath.Replace('\\', '/');
			if (!path.StartsWith("/", StringComparison.Ordinal))
				path = "/" + path;
			return Android.Net.Uri.Parse("content://" + authority + "/root" + Uri.EscapeUriString(path));
		}
	}
}

namespace Android.Content
{
	public abstract class ContentProvider : Java.Lang.Object
	{
	}
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
		{
			activity.RequestPermissions(permissions, requestCode);
		}

		public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission)
		{
			return activity.ShouldShowRequestPermissionRationale(permission);
		}
	}

	public static class NotificationCompat
	{
		public const string CategoryService = "service";
		public const string CategoryTransport = "transport";
		public const int PriorityLow = -1;
		public const int PriorityDefault = 0;
		public const int PriorityHigh = 1;
		public const int VisibilityPublic = 1;
		public const int VisibilityPrivate = 0;

		public class Builder : Java.Lang.Object
		{
			private readonly Notification.Builder m_builder;

			public Builder(Context context, string channelId)
			{
				m_builder = new Notification.Builder(context, channelId);
			}

			public Builder SetContentTitle(string title)
			{
				m_builder.SetContentTitle(title);
				return this;
			}

			public Builder SetContentText(string text)
			{
				m_builder.SetContentText(text);
				return this;
			}

			public Builder SetSmallIcon(int icon)
			{
				m_builder.SetSmallIcon(icon);
				return this;
			}

			public Builder SetPriority(int priority)
			{
				m_builder.SetPriority(priority);
				return this;
			}

			public Builder SetCategory(string category)
			{
				m_builder.SetCategory(category);
				return this;
			}

			public Builder SetVisibility(int visibility)
			{
				m_builder.SetVisibility((NotificationVisibility)visibility);
				return this;
			}

			public Builder SetContentIntent(PendingIntent intent)
			{
				m_builder.SetContentIntent(intent);
				return this;
			}

			public Builder SetOngoing(bool ongoing)
			{
				m_builder.SetOngoing(ongoing);
				return this;
			}

			public Builder SetAutoCancel(bool autoCancel)
			{
				m_builder.SetAutoCancel(autoCancel);
				return this;
			}

			public Notification Build() => m_builder.Build();
		}
	}
}

namespace AndroidX.Core.Graphics.Drawable
{
	public static class DrawableCompat
	{
		public static void SetTint(Android.Graphics.Drawables.Drawable drawable, int tint)
		{
			drawable.SetTint(tint);
		}

		public static Android.Graphics.Drawables.Drawable Wrap(Android.Graphics.Drawables.Drawable drawable) => drawable;
	}
}
