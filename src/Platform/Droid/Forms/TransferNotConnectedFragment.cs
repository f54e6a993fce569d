/*
 * Screen shown while no computer is connected. It fills the device's friendly name into the layout
 * text and builds help text whose link opens the guide page in a web activity. It also shows the
 * server's passcode one element per label.
 */
using System.Collections.Generic;
using System.Text;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;

using AndroidX.Fragment.App;

using AudioNote.Platform.Droid.Controller;
using Android.App;

namespace AudioNote.Platform.Droid.Forms
{
	using View = Android.Views.View;

	class TransferNotConnectedFragment : Fragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate(Resource.Layout.TransferNotConnected, container, false);

			TextView mainTextView = rootView.FindViewById<TextView>(Resource.Id.transferTextView);
			// The layout's own text serves as the format string, and its {0} receives the device
			// name.
			mainTextView.Text = string.Format(mainTextView.Text, AndroidUtils.DeviceFriendlyName);

			BuildHelpText(rootView);

			List<TextView> passcodeLabels = new List<TextView>
			{
				rootView.FindViewById<TextView>(Resource.Id.passcodeCharacter1),
				rootView.FindViewById<TextView>(Resource.Id.passcodeCharacter2),
				rootView.FindViewById<TextView>(Resource.Id.passcodeCharacter3),
				rootView.FindViewById<TextView>(Resource.Id.passcodeCharacter4)
			};


			// Each of the four labels takes the next element of the cached passcode in order, so
			// the passcode needs at least four elements.
			var passcodeEnumerator = HttpFileTransferServerCache.Instance.Passcode.GetEnumerator();
			foreach (TextView passcodeLabel in passcodeLabels)
			{
				passcodeEnumerator.MoveNext();
				passcodeLabel.Text = passcodeEnumerator.Current.ToString();
			}

			return rootView;
		}

		void BuildHelpText(View rootView)
		{
			TextView helpTextView = rootView.FindViewById<TextView>(Resource.Id.transferHelpTextView);
			string link = base.Resources.GetString(Resource.String.transferHelpLink);
			// The help format takes the device name as {0} and the link text as {1}.
			string format = string.Format(base.Resources.GetString(Resource.String.transferHelpFormat), AndroidUtils.DeviceFriendlyName, link);
			// Legacy mode parses the resource's HTML into styled spans.
			ISpanned str = Html.FromHtml(format, FromHtmlOptions.ModeLegacy);
			// The dictionary pairs the link text with the span that handles taps on it.
			helpTextView.TextFormatted = AndroidUtils.SetLinkClickHandler(str, new Dictionary<string, ClickableSpan>
			{
                { link, new HelpLinkHanlder(this.Activity) }
			});
			// Needed so taps on the clickable span reach its OnClick.
			helpTextView.MovementMethod = new LinkMovementMethod();
		}

		class HelpLinkHanlder : ClickableSpan
		{
			/// <summary>
			/// A weak reference, so the span held by the text view does not keep the activity
			/// alive.
			/// </summary>
			System.WeakReference<Activity> m_weakParent;

			public HelpLinkHanlder(Activity parent)
			{
				m_weakParent = new System.WeakReference<Activity>(parent);
			}

            public override void OnClick(View widget)
			{
				Activity parent = null;
				// If the activity has already been collected, the tap does nothing.
				if (m_weakParent.TryGetTarget(out parent))
				{
					Activities.WebActivity.StartWebActivity(parent, parent.Resources.GetString(Resource.String.guide_page_title), parent.Resources.GetString(Resource.String.guide_page_url));
				}
            }
		}
	}
}
