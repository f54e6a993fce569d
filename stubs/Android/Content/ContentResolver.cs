// Stand-in for Android's android.content.ContentResolver, ContentValues and ClipData (Xamarin.Android binding): content URIs map to files under the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Net;

namespace Android.Content
{
	/// <summary>Opens file:// URIs and the content:// URIs the stand-in hands out (FileProvider, MediaStore inserts) as files.</summary>
	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();
		private readonly Dictionary<string, string> m_inserted = new Dictionary<string, string>();

		/// <summary>The file a URI stands for.</summary>
		public string GetFilePath(Android.Net.Uri uri)
		{
			lock (m_inserted)
			{
				if (m_inserted.TryGetValue(uri.ToString(), out string path))
					return path;
			}
			if (uri.Scheme == "content")
				return AndroidX.Core.Content.FileProvider.GetFilePath(Android.App.Application.Context, uri) ?? uri.Path;
			return uri.Path;
		}

		/// <summary>Another app's provider hands out a content URI for one of its files (as the system picker does for a picked file).</summary>
		public Android.Net.Uri Publish(string path)
		{
			Android.Net.Uri uri = Android.Net.Uri.Parse("content://com.android.providers.media.documents/document/" + Guid.NewGuid().ToString("N"));
			lock (m_inserted)
				m_inserted[uri.ToString()] = path;
			return uri;
		}

		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			return File.OpenRead(GetFilePath(uri));
		}

		public Stream OpenOutputStream(Android.Net.Uri uri)
		{
			string path = GetFilePath(uri);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			return new FileStream(path, FileMode.Create, FileAccess.Write);
		}

		/// <summary>Makes a new file for the row (under the data folder's storage, in the row's relative path) and returns its URI.</summary>
		public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
		{
			string name = values.GetAsString(Android.Provider.MediaStore.MediaColumns.DisplayName) ?? Guid.NewGuid().ToString();
			string relative = values.GetAsString(Android.Provider.MediaStore.MediaColumns.RelativePath) ?? "";
			string dir = Path.Combine(Android.App.Device.DataDir, "storage", relative);
			Directory.CreateDirectory(dir);
			Android.Net.Uri uri = Android.Net.Uri.Parse(url + "/" + Guid.NewGuid().ToString("N"));
			lock (m_inserted)
				m_inserted[uri.ToString()] = Path.Combine(dir, name);
			return uri;
		}

		public Android.OS.ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
		{
			string path = GetFilePath(uri);
			if (!mode.Contains("w") && !File.Exists(path))
				throw new FileNotFoundException("No such file", path);
			return new Android.OS.ParcelFileDescriptor(path);
		}

		public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] selectionArgs)
		{
			// Nothing is changed here and the count is always 1. On Android, the provider updates
			// the matching rows and returns how many there were.
			return 1;
		}

		public int Delete(Android.Net.Uri uri, string where, string[] selectionArgs)
		{
			string path = GetFilePath(uri);
			if (!File.Exists(path))
				return 0;
			File.Delete(path);
			return 1;
		}

		public string GetType(Android.Net.Uri uri)
		{
			// This is always null here, unlike Android, which returns the provider's MIME type for
			// the URI.
			return null;
		}
	}

	public sealed class ContentValues : Java.Lang.Object
	{
		private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		public void Put(string key, string value) => m_values[key] = value;

		public void Put(string key, int value) => m_values[key] = value;

		public void Put(string key, long value) => m_values[key] = value;

		public void Put(string key, bool value) => m_values[key] = value;

		public string GetAsString(string key) => m_values.TryGetValue(key, out object v) ? v?.ToString() : null;

		public bool ContainsKey(string key) => m_values.ContainsKey(key);
	}

	public class ClipDescription : Java.Lang.Object
	{
		public ClipDescription(string label, string[] mimeTypes)
		{
			Label = label;
			MimeTypes = mimeTypes;
		}

		public string Label { get; }

		public string[] MimeTypes { get; }
	}

	public class ClipData : Java.Lang.Object
	{
		private readonly List<Item> m_items = new List<Item>();

		public ClipData(string label, string[] mimeTypes, Item item)
		{
			Description = new ClipDescription(label, mimeTypes);
			m_items.Add(item);
		}

		public ClipDescription Description { get; }

		public int ItemCount => m_items.Count;

		public void AddItem(Item item)
		{
			m_items.Add(item);
		}

		public Item GetItemAt(int index)
		{
			return m_items[index];
		}

		public class Item : Java.Lang.Object
		{
			public Item(Android.Net.Uri uri)
			{
				Uri = uri;
			}

			public Item(string text)
			{
				Text = text;
			}

			public Android.Net.Uri Uri { get; }

			public string Text { get; }
		}
	}
}
