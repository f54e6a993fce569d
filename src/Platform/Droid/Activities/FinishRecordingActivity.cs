using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AudioNote.Controller;
using AudioNote.Forms;
using AudioNote.Platform.Droid.Services;

namespace AudioNote.Platform.Droid.Activities
{
	/// <summary>
	/// Shown when a recording is stopped: the user gives its title, module and lecturer, and leaving the screen saves it
	/// (<see cref="FinishRecordingController"/>, which the record screen's controller creates with this screen through
	/// <see cref="RecorderService.FinishRecordingActivityStartedHandler"/>). Once saved, <see cref="SavedRecordingActivity"/> follows.
	/// </summary>
	[Activity(Label = "@string/recInfoTitle", ParentActivity = typeof(RecordActivity))]
	internal class FinishRecordingActivity : MetadataEditBaseActivity
	{
		GenericServiceConnection<RecorderService.RecorderServiceBinder> m_serviceConnection;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.recinfo);

			ConnectControls();
			m_fileSizeTextView.Visibility = ViewStates.Gone;
			FindViewById<TextView>(Resource.Id.recInfoFileSizeLabel).Visibility = ViewStates.Gone;

			m_serviceConnection = new GenericServiceConnection<RecorderService.RecorderServiceBinder>(RecorderService_Connected);
			BindService(new Intent(this, typeof(RecorderService)), m_serviceConnection, Bind.AutoCreate);
		}

		protected override void OnDestroy()
		{
			// The connection may not be bound yet, or binding may have failed. UnbindService on a
			// connection that was never registered throws.
			if (m_serviceConnection.IsBound)
			{
				UnbindService(m_serviceConnection);
			}
			base.OnDestroy();
		}

		protected override void NavigateBack()
		{
			// Leaving the screen counts as confirming the details. The base back navigation runs
			// only when OnShouldSaveMetadata returns false.
			if (!OnShouldSaveMetadata(new ModalFormEventArgs(ModalResult.OK, true)))
			{
				base.NavigateBack();
			}
		}

		public override void FinishedClosed()
		{
			// The controller may call this off the UI thread, so starting activities and finishing
			// are posted back to it.
			RunOnUiThread(() =>
			{
				if (ShowCompletionScreen)
				{
					StartActivity(typeof(SavedRecordingActivity));
				}
				OnDismissed(new ModalFormEventArgs(ModalResult.OK, true));
				Finish();
			});
		}

		public override void FinishedCancelled()
		{
			RunOnUiThread(() =>
			{
				OnDismissed(new ModalFormEventArgs(ModalResult.Cancel, true));
				Finish();
			});
		}

		void RecorderService_Connected(RecorderService.RecorderServiceBinder binder)
		{
			var service = binder?.ServiceInstance;
			var handler = service?.FinishRecordingActivityStartedHandler;
			if (handler != null)
			{
				// Clearing the handler before calling it makes it run once. A later reconnect of
				// this or another screen finds null and does nothing.
				service.FinishRecordingActivityStartedHandler = null;
				// this screen shows the session now: the controller's alerts (a failed save) come here
				service.RecordController.Window = this;
				handler(this);
			}
		}
	}
}
