using System;
using Android.App;
using Android.Runtime;
using AudioNote.Droid;
using AudioNote.Platform.Droid.Controller;

namespace AudioNote.Platform.Droid
{
	/// <summary>
	/// The app's process: created by the system when the app starts, before any of its activities. It creates the
	/// app controller (<see cref="AudioNote.Controller.AppControllerBase.SharedInstance"/>) and the notification channels.
	/// </summary>
	[Application]
	internal class MainApplication : Application
	{
		public MainApplication(IntPtr handle, JniHandleOwnership transfer)
			: base(handle, transfer)
		{
		}

		/// <summary>
		/// Preferences are loaded first, then the controller is created, then the notification
		/// channels.
		/// </summary>
		public override void OnCreate()
		{
			base.OnCreate();

			AudioNote.Util.Preferences.SharedInstance.Load();
			// The result is not kept: the controller is reached through
			// AppControllerBase.SharedInstance.
			new AppController();
			NotificationsHelper.CreateChannels();
		}
	}
}
