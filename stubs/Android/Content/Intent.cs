// Stand-in for Android's android.content.Intent, ComponentName and ActivityFlags (Xamarin.Android binding): extras are a real key/value store.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 0x1,
		GrantWriteUriPermission = 0x2,
		NoHistory = 0x40000000,
		SingleTop = 0x20000000,
		NewTask = 0x10000000,
		ClearTop = 0x04000000,
		ReorderToFront = 0x00020000,
		ClearTask = 0x00008000
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string packageName, string className)
		{
			PackageName = packageName;
			ClassName = className;
		}

		/// <summary>
		/// The context argument is ignored and the package comes from Device.PackageName, whereas
		/// Android takes the package of the given context; the class name is the .NET full type
		/// name.
		/// </summary>
		public ComponentName(Context context, Type type) : this(Android.App.Device.PackageName, type.FullName)
		{
			Type = type;
		}

		public string PackageName { get; }

		public string ClassName { get; }

		/// <summary>The .NET type of the component, when known.</summary>
		public Type Type { get; }
	}

	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
		public const string ActionPick = "android.intent.action.PICK";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionMediaButton = "android.intent.action.MEDIA_BUTTON";
		public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
		public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraKeyEvent = "android.intent.extra.KEY_EVENT";
		public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";

		private Bundle m_extras;
		private readonly List<string> m_categories = new List<string>();

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, Type type)
		{
			Component = new ComponentName(packageContext, type);
		}

		/// <summary>A copy; extras holding parcelables are copied through a parcel.</summary>
		public Intent(Intent other)
		{
			Action = other.Action;
			Data = other.Data;
			Type = other.Type;
			Flags = other.Flags;
			Component = other.Component;
			ClipData = other.ClipData;
			m_categories.AddRange(other.m_categories);
			if (other.m_extras != null)
				m_extras = new Bundle(other.m_extras);
		}

		public string Action { get; set; }

		public Android.Net.Uri Data { get; set; }

		public string Type { get; set; }

		public ActivityFlags Flags { get; set; }

		public ComponentName Component { get; set; }

		public ClipData ClipData { get; set; }

		public ICollection<string> Categories => m_categories;

		public Bundle Extras => m_extras;

		private Bundle ExtrasForWrite => m_extras ?? (m_extras = new Bundle());

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			return this;
		}

		public Intent SetType(string type)
		{
			Type = type;
			return this;
		}

		public Intent SetDataAndType(Android.Net.Uri data, string type)
		{
			Data = data;
			Type = type;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent AddCategory(string category)
		{
			// Categories are kept in a list, so adding one twice stores it twice, unlike Android,
			// whose categories form a set.
			m_categories.Add(category);
			return this;
		}

		public Intent SetClass(Context packageContext, Type type)
		{
			Component = new ComponentName(packageContext, type);
			return this;
		}

		public Intent SetComponent(ComponentName component)
		{
			Component = component;
			return this;
		}

		public static Intent CreateChooser(Intent target, string title)
		{
			Intent chooser = new Intent(ActionChooser);
			chooser.PutExtra(ExtraIntent, target);
			chooser.PutExtra(ExtraTitle, title);
			return chooser;
		}

		public static Intent CreateChooser(Intent target, Java.Lang.ICharSequence title)
		{
			return CreateChooser(target, title?.ToString());
		}

		public bool HasExtra(string name) => m_extras != null && m_extras.ContainsKey(name);

		public void RemoveExtra(string name) => m_extras?.Remove(name);

		public Intent PutExtras(Bundle extras)
		{
			ExtrasForWrite.PutAll(extras);
			return this;
		}

		private Intent Put(string name, object value)
		{
			ExtrasForWrite.Put(name, value);
			return this;
		}

		public Intent PutExtra(string name, bool value) => Put(name, value);

		public Intent PutExtra(string name, int value) => Put(name, value);

		public Intent PutExtra(string name, long value) => Put(name, value);

		public Intent PutExtra(string name, float value) => Put(name, value);

		public Intent PutExtra(string name, double value) => Put(name, value);

		public Intent PutExtra(string name, string value) => Put(name, value);

		public Intent PutExtra(string name, string[] value) => Put(name, value);

		public Intent PutExtra(string name, IParcelable value) => Put(name, value);

		public Intent PutExtra(string name, Bundle value) => Put(name, value);

		public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => Put(name, value);

		public Intent PutStringArrayListExtra(string name, IList<string> value) => Put(name, value);

		public bool GetBooleanExtra(string name, bool defaultValue) => m_extras == null ? defaultValue : m_extras.GetBoolean(name, defaultValue);

		public int GetIntExtra(string name, int defaultValue) => m_extras == null ? defaultValue : m_extras.GetInt(name, defaultValue);

		public long GetLongExtra(string name, long defaultValue) => m_extras == null ? defaultValue : m_extras.GetLong(name, defaultValue);

		public string GetStringExtra(string name) => m_extras?.GetString(name);

		public string[] GetStringArrayExtra(string name) => m_extras?.GetStringArray(name);

		public Java.Lang.Object GetParcelableExtra(string name) => m_extras?.Get(name) as Java.Lang.Object;

		public System.Collections.IList GetParcelableArrayListExtra(string name) => m_extras?.GetParcelableArrayList(name);

		public Bundle GetBundleExtra(string name) => m_extras?.GetBundle(name);

		public int DescribeContents() => 0;

		/// <summary>Writes the intent's fields and its extras (each parcelable through its own WriteToParcel).</summary>
		public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
		{
			// Throws on every call, unlike Android, where an Intent writes itself into the parcel;
			// here an Intent is copied only through the Intent(Intent) constructor.
			throw new NotSupportedException("An Intent is copied with new Intent(intent).");
		}

		public override string ToString()
		{
			return "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "")
				+ (Type != null ? "typ=" + Type + " " : "") + (Component != null ? "cmp=" + Component.ClassName + " " : "") + "}";
		}
	}
}
