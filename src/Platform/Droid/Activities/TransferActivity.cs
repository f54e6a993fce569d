/*
 * Runs a file-transfer screen backed by an HTTP server kept in a process-wide cache. OnCreate
 * creates the server if none is cached and subscribes to its request events. OnStart starts the
 * server and OnStop stops it, except when the activity is only being recreated for a configuration
 * change, in which case the server and the connected flag carry over. The first request swaps the
 * "not connected" fragment for the "connected" one, and progress events mark a transfer as running
 * so that leaving the screen asks for confirmation.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AudioNote.Controller;
using AudioNote.Platform.Droid.Controller;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Util;
using Java.Net;
using WifiManager = Android.Net.Wifi.WifiManager;

namespace AudioNote.Platform.Droid.Activities
{
    [Activity(Label = "@string/transferViewTitle", ParentActivity = typeof(MainActivity))]
    class TransferActivity : AbstractActivity
    {
        /// <summary>
        /// Bundle key, written only during a configuration change, so a fresh launch starts
        /// disconnected.
        /// </summary>
        private const string RECEIVED_AUTH_REQUESTED_KEY = "receivedAuthenticatedRequest";
        const int PasscodeLength = 4;
        RelativeLayout m_transferInfoLayout;
        /// <summary>
        /// True once a request has begun since the last real stop; UpdateShownFragment uses it to
        /// pick the fragment.
        /// </summary>
        bool m_receivedAuthenticatedRequest;
        /// <summary>
        /// Set by progress events and cleared when a request ends; while true, leaving the screen
        /// needs confirmation.
        /// </summary>
        bool m_transferInProgress;


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Transfer);
            m_transferInfoLayout = FindViewById<RelativeLayout>(Resource.Id.transferInfoLayout);
            m_transferInfoLayout.Click += OnInfoClick;

            HttpFileTransferServerCache serverCache = HttpFileTransferServerCache.Instance;
            // The cached server outlives a recreated activity, so the new instance reuses it
            // instead of creating another.
            if (serverCache.Server == null)
            {
                serverCache.CreateServer(PasscodeLength);
            }
            // Each activity instance subscribes to the shared server; OnDestroy removes these
            // handlers so a destroyed instance is no longer called.
            serverCache.Server!.RequestBegan += Server_RequestBegan;
            serverCache.Server!.RequestEnded += Server_RequestEnded;
            serverCache.Server!.RequestProgressChanged += Server_RequestProgressChanged;

            if (bundle != null)
                m_receivedAuthenticatedRequest = bundle.GetBoolean(RECEIVED_AUTH_REQUESTED_KEY);

        }

        protected override void OnStart()
        {
            base.OnStart();
            // Shows the fragment matching the restored or reset connected flag, with no animation.
            UpdateShownFragment(false);

            HttpFileTransferServerCache.Instance.Server!.Start();
        }

        protected override void OnStop()
        {
            // During a configuration change the server keeps running and the connected state is
            // kept; otherwise the server stops and the next start shows the disconnected view.
            if (!this.IsChangingConfigurations)
            {
                HttpFileTransferServerCache.Instance.Server?.Stop();
                m_receivedAuthenticatedRequest = false;
            }

            base.OnStop();
        }

        protected override void OnDestroy()
        {
            HttpFileTransferServerCache serverCache = HttpFileTransferServerCache.Instance;
            if (serverCache.Server != null)
            {
                serverCache.Server.RequestBegan -= Server_RequestBegan;
                serverCache.Server.RequestEnded -= Server_RequestEnded;
                serverCache.Server.RequestProgressChanged -= Server_RequestProgressChanged;
            }

            // The next instance picks up the same server in OnCreate, so it is destroyed only when
            // the activity is really going away.
            if (!this.IsChangingConfigurations)
            {
                serverCache.DestroyServer();
            }
            m_transferInfoLayout.Click -= OnInfoClick;

            base.OnDestroy();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // A normal stop already resets the flag in OnStop, so it is saved only for recreation.
            if (this.IsChangingConfigurations)
                outState.PutBoolean(RECEIVED_AUTH_REQUESTED_KEY, m_receivedAuthenticatedRequest);

            base.OnSaveInstanceState(outState);
        }

        protected override void NavigateBack()
        {
            // Back navigation may show a confirmation before finishing.
            HandleExitAttempt();
        }

        private void OnInfoClick(object sender, EventArgs e)
        {
            WebActivity.StartWebActivity(
                this,
                Resources.GetString(Resource.String.transferInfoText)!,
                Resources.GetString(Resource.String.selletorLink_aboutSelletorRecImportShorturl)!
            );
        }

        void Server_RequestBegan(object sender, EventArgs e)
        {
            // Posting runs the window change on the main looper thread, whatever thread raised the
            // event; the screen stays on while a request runs.
            Handler handler = new Handler(Looper.MainLooper!);
            handler.Post(() =>
            {
                Window!.AddFlags(WindowManagerFlags.KeepScreenOn);
            });

            // Only the first request switches fragments, with a fade; later requests leave the
            // connected view in place.
            if (!m_receivedAuthenticatedRequest)
            {
                m_receivedAuthenticatedRequest = true;
                UpdateShownFragment(true);
            }
        }

        void Server_RequestEnded(object sender, EventArgs e)
        {
            m_transferInProgress = false;

            Handler handler = new Handler(Looper.MainLooper!);
            handler.Post(() =>
            {
                Window!.ClearFlags(WindowManagerFlags.KeepScreenOn);
            });
        }

        void Server_RequestProgressChanged(object sender, ProgressEventArgs e)
        {
            m_transferInProgress = true;
        }

        async void HandleExitAttempt()
        {
            if (m_transferInProgress)
            {
                MobilePlatformUtilsBase.AlertButtonIndexes result = await MobilePlatformUtilsBase.SharedInstance.ShowAlert(
                    this,
                    Resources!.GetString(Resource.String.transferExitConfirmation_Title)!,
                    Resources!.GetString(Resource.String.transferExitConfirmation_Message)!,
                    Resources!.GetString(Resource.String.cancel)!,
                    Resources!.GetString(Resource.String.ok)!);

                // Only the positive button finishes; any other result keeps the screen open.
                if (result == MobilePlatformUtilsBase.AlertButtonIndexes.Positive)
                {
                    Finish();
                }
            }
            else
            {
                Finish();
            }
        }

        void UpdateShownFragment(bool animate)
        {
            // Replace swaps out whatever is in the container, so repeated calls never stack
            // fragments. CommitAllowingStateLoss lets the commit proceed even after state has been
            // saved.
            var transaction = SupportFragmentManager.BeginTransaction();

            if (animate)
            {
                transaction.SetTransition(AndroidX.Fragment.App.FragmentTransaction.TransitFragmentFade);
            }

            if (m_receivedAuthenticatedRequest)
            {
                var fragment = new TransferConnectedFragment();
                transaction.Replace(Resource.Id.fragment_container, fragment);
            }
            else
            {
                var fragment = new TransferNotConnectedFragment();
                transaction.Replace(Resource.Id.fragment_container, fragment);
            }

            transaction.CommitAllowingStateLoss();
        }
    }
}
