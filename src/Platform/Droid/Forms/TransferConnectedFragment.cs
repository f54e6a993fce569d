/*
 * Screen shown while the transfer server is connected: a computer image spins continuously and a
 * progress panel tracks the current request. Server events are subscribed in OnResume and removed
 * in OnPause, so only a resumed fragment receives them. Each handler posts its work to a
 * main-looper Handler, so view changes run on the UI thread. A request start resets the bar,
 * progress events show the panel and advance the bar, and a request end hides the panel.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Animation;
using Android.Views.Animations;

using AndroidX.Core.Content;
using AndroidX.Fragment.App;

using AudioNote.Controller;
using AudioNote.Platform.Droid.Controller;
using AudioNote.Util;

namespace AudioNote.Platform.Droid.Forms
{
	using View = Android.Views.View;

	class TransferConnectedFragment : Fragment
	{
		RelativeLayout m_progressLayout;
		ProgressBar m_progressBar;
		TextView m_progressBarTextView;

		Handler m_uiHandler;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate(Resource.Layout.TransferConnected, container, false);
			ImageView computerImageView = rootView.FindViewById<ImageView>(Resource.Id.computerImageView);
			m_progressLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.verificationProgressLayout);
			m_progressBar = m_progressLayout.FindViewById<ProgressBar>(Resource.Id.downloadProgressBar);
			m_progressBarTextView = m_progressLayout.FindViewById<TextView>(Resource.Id.timeRemainingTextView);

			// One full counter-clockwise turn every 1400 ms at constant speed, repeated
			// indefinitely.
			var rotation = ObjectAnimator.OfFloat(computerImageView, "rotation", 0f, -360f);
			rotation.SetDuration(1400);
			rotation.SetInterpolator(new LinearInterpolator());
			rotation.RepeatCount = ValueAnimator.Infinite;
			rotation.RepeatMode = ValueAnimatorRepeatMode.Restart;
			rotation.Start();

			// Created in OnCreateView, which runs before OnResume subscribes to the server, so
			// every handler has it to post to.
			m_uiHandler = new Handler(Looper.MainLooper);

			return rootView;
		}

		public override void OnPause()
		{
			// Handlers are detached from the same cached server instance that OnResume attached
			// them to.
			HttpFileTransferServerBase server = HttpFileTransferServerCache.Instance.Server;
			server.RequestProgressChanged -= this.Server_RequestProgressChanged;
			server.RequestBegan -= this.Server_RequestBegan;
			server.RequestEnded -= this.Server_RequestEnded;
			base.OnPause();
		}

		public override void OnResume()
		{
			base.OnResume();
			
			HttpFileTransferServerBase server = HttpFileTransferServerCache.Instance.Server;
			server.RequestProgressChanged += this.Server_RequestProgressChanged;
			server.RequestEnded += this.Server_RequestEnded;
			server.RequestBegan += this.Server_RequestBegan;
		}

		void Server_RequestProgressChanged(object sender, ProgressEventArgs e)
		{
			m_uiHandler.Post(() => {
				// The label is built only on the first progress event after the panel was hidden;
				// later events update just the bar.
				if (m_progressLayout.Visibility != ViewStates.Visible)
				{
					string transferText = "Transferring: ";
                    // UserState must hold a string, which is shown after the fixed prefix.
                    string resultString = string.Format("{0}{1}", transferText, (string)e.UserState);
                    var spanString = new Android.Text.SpannableString(resultString);
                    int idealTextColor = ContextCompat.GetColor(Activity, Resource.Color.primaryDarkColor);
					Android.Graphics.Color color = new Android.Graphics.Color(idealTextColor);

					// Colours only the text after the prefix, from the prefix length to the end.
					spanString.SetSpan(new Android.Text.Style.ForegroundColorSpan(color), transferText.Length, resultString.Length, Android.Text.SpanTypes.ExclusiveExclusive);
                    m_progressBarTextView.SetText(spanString, Android.Widget.TextView.BufferType.Spannable);
                    m_progressLayout.Visibility = ViewStates.Visible;
				}

				// Fractional progress is rounded down, so 42.9 shows as 42.
				int progress = (int)Math.Floor(e.Progress);
				// The animated overload exists only from API level 24 (N); older versions set the
				// value directly.
				if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.N)
				{
					m_progressBar.SetProgress(progress, animate: true);
				}
				else
				{
					m_progressBar.Progress = progress;
				}
			});
		}

		void Server_RequestEnded(object sender, EventArgs e)
		{
			m_uiHandler.Post(() => {
				// Invisible keeps the panel's space in the layout.
				m_progressLayout.Visibility = ViewStates.Invisible;
			});
		}

		void Server_RequestBegan(object sender, EventArgs e)
		{
			// Reset the progress bar when a new request begins.
			m_uiHandler.Post(() => {
				m_progressBar.Progress = 0;
			});
		}
	}
}
