// Stand-in for Android's android.net.Uri (Xamarin.Android binding), over System.Uri.
using System;

namespace Android.Net
{
	public class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		private readonly string m_text;

		private Uri(string text)
		{
			m_text = text;
		}

		/// <summary>
		/// A null string is accepted here, where Android throws.
		/// </summary>
		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public static Uri FromFile(Java.IO.File file)
		{
			return new Uri(new System.Uri(System.IO.Path.GetFullPath(file.Path)).AbsoluteUri);
		}

		public static readonly Uri Empty = new Uri("");

		private System.Uri Parsed => System.Uri.TryCreate(m_text, UriKind.Absolute, out System.Uri u) ? u : null;

		public string Scheme => Parsed?.Scheme;

		public string Path => Parsed != null ? System.Uri.UnescapeDataString(Parsed.AbsolutePath) : m_text;

		public string Host => Parsed?.Host;

		public string Authority => Parsed?.Authority;

		public string LastPathSegment => System.IO.Path.GetFileName(Path);

		/// <summary>
		/// With no query this gives an empty string, where Android gives null.
		/// </summary>
		public string Query => Parsed?.Query.TrimStart('?');

		public override string ToString()
		{
			return m_text;
		}

		public override bool Equals(object obj)
		{
			return obj is Uri other && other.m_text == m_text;
		}

		public override int GetHashCode()
		{
			return m_text.GetHashCode();
		}

		public int DescribeContents() => 0;

		public void WriteToParcel(Android.OS.Parcel dest, Android.OS.ParcelableWriteFlags flags)
		{
			dest.WriteString(m_text);
		}

		[Java.Interop.ExportField("CREATOR")]
		public static Android.OS.IParcelableCreator InitializeCreator()
		{
			return new Creator();
		}

		private sealed class Creator : Java.Lang.Object, Android.OS.IParcelableCreator
		{
			public Java.Lang.Object CreateFromParcel(Android.OS.Parcel source) => new Uri(source.ReadString());

			public Java.Lang.Object[] NewArray(int size) => new Java.Lang.Object[size];
		}
	}
}
