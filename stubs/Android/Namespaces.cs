// Stand-in for small Java/Android types in namespaces src/ imports: java.net.URLEncoder, java.security.MessageDigest, android.gesture.GestureOverlayView, android.app.job.JobService.
using System;

namespace Java.Net
{
	public static class URLEncoder
	{
		/// <summary>
		/// The encoding name is ignored and null gives an empty string, where Java throws; unlike
		/// Java, '*' is escaped and '~' is left as is.
		/// </summary>
		public static string Encode(string s, string enc) => Uri.EscapeDataString(s ?? "").Replace("%20", "+");
	}
}

namespace Java.Security
{
	public class MessageDigest : Java.Lang.Object
	{
		private readonly System.Security.Cryptography.HashAlgorithm m_hash;

		private MessageDigest(System.Security.Cryptography.HashAlgorithm hash)
		{
			m_hash = hash;
		}

		public static MessageDigest GetInstance(string algorithm)
		{
			switch (algorithm.ToUpperInvariant().Replace("-", ""))
			{
				case "MD5": return new MessageDigest(System.Security.Cryptography.MD5.Create());
				case "SHA1": return new MessageDigest(System.Security.Cryptography.SHA1.Create());
				case "SHA256": return new MessageDigest(System.Security.Cryptography.SHA256.Create());
				default: throw new ArgumentException("NoSuchAlgorithmException: " + algorithm);
			}
		}

		public byte[] Digest(byte[] input) => m_hash.ComputeHash(input);
	}
}

namespace Android.Gestures
{
	public class GestureOverlayView : Android.Widget.FrameLayout
	{
		public GestureOverlayView(Android.Content.Context context) : base(context)
		{
		}

		public GestureOverlayView(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
		{
		}
	}
}

namespace Android.App.Job
{
	public abstract class JobService : Android.App.Service
	{
		public override Android.OS.IBinder OnBind(Android.Content.Intent intent) => null;
	}
}
