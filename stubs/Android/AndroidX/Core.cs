// Stand-in for AndroidX's androidx.core (Xamarin binding): ContextCompat, ActivityCompat, NotificationCompat, FileProvider, DrawableCompat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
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

	/// <summary>
	/// Gives content:// URIs for the app's files as the provider the manifest declares for the authority does: its
	/// FILE_PROVIDER_PATHS resource names folders (files-path, cache-path, external-files-path...), and a file's URI is
	/// content://&lt;authority&gt;/&lt;the folder's name&gt;/&lt;the file's path below it&gt;.
	/// </summary>
	public class FileProvider : ContentProvider
	{
		private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			// Path.GetFullPath does not resolve symbolic links, unlike the canonical paths the
			// AndroidX FileProvider compares, so a file under a linked folder may not match here.
			string path = Path.GetFullPath(file.AbsolutePath);
			// The first matching root in file order wins here, whereas AndroidX picks the most
			// specific (longest) root that contains the file.
			foreach (KeyValuePair<string, string> root in Roots(context, authority))
			{
				string dir = Path.GetFullPath(root.Value).TrimEnd('/') + "/";
				if (path.StartsWith(dir, StringComparison.Ordinal))
				{
					string rest = string.Join("/", path.Substring(dir.Length).Split('/').Select(Uri.EscapeDataString));
					return Android.Net.Uri.Parse("content://" + authority + "/" + Uri.EscapeDataString(root.Key) + "/" + rest);
				}
			}
			throw new ArgumentException("Failed to find configured root that contains " + path);
		}

		/// <summary>The file a URI from <see cref="GetUriForFile"/> stands for, or null if it isn't one.</summary>
		internal static string GetFilePath(Context context, Android.Net.Uri uri)
		{
			string[] parts = uri.Path.TrimStart('/').Split('/', 2);
			if (parts.Length < 2)
				return null;
			foreach (KeyValuePair<string, string> root in Roots(context, uri.Authority))
			{
				if (root.Key == parts[0])
					return Path.Combine(root.Value, parts[1]);
			}
			return null;
		}

		/// <summary>The named folders of the manifest's provider for the authority (none if it declares none).</summary>
		private static IEnumerable<KeyValuePair<string, string>> Roots(Context context, string authority)
		{
			// The manifest and the paths file are read again on every call, whereas AndroidX
			// caches the path strategy for each authority.
			XDocument manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
			XElement provider = manifest.Descendants("provider").FirstOrDefault(p => (string)p.Attribute(AndroidNs + "authorities") == authority);
			string paths = (string)provider?.Elements("meta-data").FirstOrDefault(m => (string)m.Attribute(AndroidNs + "name") == "android.support.FILE_PROVIDER_PATHS")?.Attribute(AndroidNs + "resource");
			if (paths == null)
				yield break;
			foreach (XElement e in XDocument.Load(ResourceTable.GetFilePath(ResourceTable.GetIdentifier(paths))).Root.Elements())
			{
				Java.IO.File dir;
				switch (e.Name.LocalName)
				{
					case "root-path": dir = new Java.IO.File("/"); break;
					case "files-path": dir = context.FilesDir; break;
					case "cache-path": dir = context.CacheDir; break;
					case "external-path": dir = Android.OS.Environment.ExternalStorageDirectory; break;
					case "external-files-path": dir = context.GetExternalFilesDir(null); break;
					case "external-cache-path": dir = context.ExternalCacheDir; break;
					// Elements this stub does not know are skipped, including external-media-path,
					// which AndroidX accepts.
					default: continue;
				}
				yield return new KeyValuePair<string, string>((string)e.Attribute("name"), Path.Combine(dir.AbsolutePath, (string)e.Attribute("path") ?? ""));
			}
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
