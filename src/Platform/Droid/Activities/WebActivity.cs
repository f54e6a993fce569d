/*
 * Shows a web page inside the app, taking the page title, URL and the caller's identity from
 * intent extras written by StartWebActivity. File URLs and redirects load in place, and other
 * links are handed to an external viewer. A connection or host lookup failure on the main frame
 * swaps in a bundled error page. The caller's class is kept as a parent intent, so Up returns to
 * whichever screen opened this one rather than only to the declared MainActivity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using AudioNote.Platform.Droid.Util;
using System;

namespace AudioNote.Platform.Droid.Activities
{
    [Activity(Label = "Web View", ParentActivity = typeof(MainActivity))]
    class WebActivity : AbstractActivity
    {
        /// <summary>
        /// Extra keys shared by StartWebActivity, which writes them, and OnCreate, which reads
        /// them.
        /// </summary>
        public static class BundleKeys
        {
            public const string URL_String = "url_string";
            public const string ActivityTitle_String = "activitytitle_string";
            public const string ActivityParent_Intent = "ActivityParent_Intent";
        }

        public static void StartWebActivity(Activity launchFrom, string title, string url)
        {
            Intent newIntent = new Intent(launchFrom, typeof(WebActivity));
            newIntent.PutExtra(BundleKeys.ActivityTitle_String, title);
            newIntent.PutExtra(BundleKeys.URL_String, url);
            // Intent for the caller's own class, used later as the Up target; for example, help
            // opened from LoginActivity returns to LoginActivity.
            Intent parentIntent = new Intent(launchFrom, launchFrom.GetType());
            newIntent.PutExtra(BundleKeys.ActivityParent_Intent, parentIntent);
            launchFrom.StartActivity(newIntent);
        }

        private class NoLinkWebViewClient : WebViewClient
        {
            private WeakReference m_parent;

            public NoLinkWebViewClient(Activity parent)
            {
                m_parent = new WeakReference(parent);
            }

            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                // From https://stackoverflow.com/questions/15710125/prevent-click-on-a-link-in-a-webview
                Android.Net.Uri uri = request.Url;
                // Returning false lets the WebView load the URL itself, so bundled file pages and
                // redirects stay in this view.
                if (uri.Scheme == "file")
                {
                    return false;
                }
                else if (request.IsRedirect)
                {
                    return false;
                }
                else
                {
                    // For example, tapping an https link hands it to another app through
                    // ACTION_VIEW; returning true stops the WebView from loading it too.
                    Intent launchBrowserIntent = new Intent(Intent.ActionView, uri);
                    ((Activity)m_parent.Target).StartActivity(launchBrowserIntent);
                    return true;
                }
            }

            public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
            {
                ClientError errorCode = error.ErrorCode;
                // Failures of sub-resources such as images go to the base handler; only a failed
                // page load is replaced.
                if (request.IsForMainFrame == true)
                {
                    if (errorCode == ClientError.Connect || errorCode == ClientError.HostLookup)
                    {
                        // Loads the error page from the app's assets folder.
                        view.LoadUrl("file:///android_asset/ConnectionError/ConnectionError.html");
                        return;
                    }
                }

                base.OnReceivedError(view, request, error);
            }
        }

        private Intent m_parentIntent;

        public override Intent ParentActivityIntent
        {
            get
            {
                // Without a passed parent intent, Up falls back to the ParentActivity attribute,
                // which is MainActivity.
                if (m_parentIntent != null) return m_parentIntent;
                else return base.ParentActivityIntent;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            WebView webView = new WebView(BaseContext);
            SetContentView(webView);

            webView.SetWebViewClient(new NoLinkWebViewClient(this));

            // Each extra is optional: without a title the label comes from the attribute, and
            // without a URL the view stays blank.
            if (Intent.Extras.ContainsKey(BundleKeys.ActivityTitle_String))
                Title = Intent.Extras.GetString(BundleKeys.ActivityTitle_String);
            if (Intent.Extras.ContainsKey(BundleKeys.URL_String))
                webView.LoadUrl(Intent.Extras.GetString(BundleKeys.URL_String));
            if (Intent.Extras.ContainsKey(BundleKeys.ActivityParent_Intent))
                m_parentIntent = Intent.Extras.GetParcelable<Intent>(BundleKeys.ActivityParent_Intent);
        }
    }
}
