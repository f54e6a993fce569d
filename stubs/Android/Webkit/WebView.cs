// Stand-in for Android's android.webkit package (Xamarin.Android binding): a WebView records the pages it loads; the host can follow a link or fail a load through its client.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
	public enum ClientError
	{
		Unknown = -1,
		HostLookup = -2,
		Connect = -6,
		Timeout = -8
	}

	public interface IWebResourceRequest
	{
		Android.Net.Uri Url { get; }

		bool IsForMainFrame { get; }

		bool IsRedirect { get; }

		bool HasGesture { get; }

		string Method { get; }
	}

	public class WebResourceError : Java.Lang.Object
	{
		public WebResourceError(ClientError errorCode, string description)
		{
			ErrorCode = errorCode;
			Description = description;
		}

		public ClientError ErrorCode { get; }

		public string Description { get; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

		public virtual void OnPageFinished(WebView view, string url)
		{
		}

		public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
		{
		}
	}

	public class WebView : ViewGroup
	{
		private WebViewClient m_client = new WebViewClient();

		public WebView(Context context) : base(context)
		{
		}

		public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>The page shown.</summary>
		public string Url { get; private set; }

		public void SetWebViewClient(WebViewClient client)
		{
			m_client = client ?? new WebViewClient();
		}

		public void LoadUrl(string url)
		{
			Url = url;
			Android.App.Device.Record("web view loads " + url);
			m_client.OnPageFinished(this, url);
		}

		public bool CanGoBack() => false;

		/// <summary>The user taps a link: the client may take it, else the page loads.</summary>
		public void FollowLink(string url, bool isRedirect = false)
		{
			Request request = new Request(Android.Net.Uri.Parse(url), isRedirect);
			if (!m_client.ShouldOverrideUrlLoading(this, request))
				LoadUrl(url);
		}

		/// <summary>The current page fails to load (no network...): the client is told.</summary>
		public void FailLoad(ClientError error)
		{
			m_client.OnReceivedError(this, new Request(Android.Net.Uri.Parse(Url ?? ""), false), new WebResourceError(error, error.ToString()));
		}

		private sealed class Request : Java.Lang.Object, IWebResourceRequest
		{
			public Request(Android.Net.Uri url, bool isRedirect)
			{
				Url = url;
				IsRedirect = isRedirect;
			}

			public Android.Net.Uri Url { get; }

			public bool IsForMainFrame => true;

			public bool IsRedirect { get; }

			public bool HasGesture => true;

			public string Method => "GET";
		}
	}
}
