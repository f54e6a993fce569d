using System.IO;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Views;
using AudioNote.Platform.Droid;
using AudioNote.Platform.Droid.Activities;
using Xunit;

namespace AudioNote.Tests
{
	/// <summary>
	/// The app's start, as the host plays it: the Application, then the launcher activity (or one named, as a try may).
	/// The device's UI loop is one for the process, and the audio tests' players tick on it too: so these tests run in
	/// their collection, one at a time.
	/// </summary>
	[Collection("Microphone")]
	public class StartTests
	{
		[Fact]
		public void Splash_WithNoValidLicence_OpensTheLoginScreen()
		{
			StartApp();

			Device.Launch(Device.MainLauncher);
			Device.RunUiLoop(true);

			Assert.IsType<LoginActivity>(Device.CurrentActivity);
			Assert.DoesNotContain(Device.Activities, a => a is SplashActivity);
			Assert.NotNull(View("Email_EditText"));
			Assert.NotNull(View("Pin_EditText"));
			Assert.NotNull(View("Login_Button"));
			Assert.Equal(ViewStates.Gone, View("AccessExpired_Button").Visibility);
		}

		[Fact]
		public void Splash_WithALicenceThatDoesNotValidate_OpensLoginWithTheAccessExpiredHelp()
		{
			StartApp();
			// A licence whose signature is not the maker's (and long expired).
			string licenceFile = new AudioNote.Controller.ActivationController().LicenceFilePath;
			File.WriteAllText(licenceFile, "{\"SignedLicenceCore\":{\"MachineHash\":\"0\",\"ExpiryDate\":\"20200101\",\"LicenceType\":1,\"Signature\":\"AAAA\"}}");
			try
			{
				Device.Launch(Device.MainLauncher);
				Device.RunUiLoop(true);

				Assert.IsType<LoginActivity>(Device.CurrentActivity);
				Assert.Equal(ViewStates.Visible, View("AccessExpired_Button").Visibility);
				View("AccessExpired_Button").PerformClick();
				Device.RunUiLoop(true);
				Assert.IsType<WebActivity>(Device.CurrentActivity);
			}
			finally
			{
				File.Delete(licenceFile);
			}
		}

		[Fact]
		public void MainActivity_StartedDirectly_ShowsItsToolbar()
		{
			StartApp();
			// No interrupted recording to bring back (a recording another test left would open over the list).
			string recoveryFile = AudioNote.Controller.AppControllerBase.SharedInstance.TryGetRecoveryFilePath();
			if (recoveryFile != null)
			{
				File.Delete(recoveryFile);
			}

			Device.Launch(typeof(MainActivity));
			Device.RunUiLoop(true);

			Assert.IsType<MainActivity>(Device.CurrentActivity);
			Assert.Equal(ViewStates.Visible, View("toolbarRecordBtn").Visibility);
			Assert.Equal(ViewStates.Visible, View("transferBtn").Visibility);
			Assert.Equal(ViewStates.Visible, View("settingsBtn").Visibility);
		}

		/// <summary>
		/// Starts the app's process as the host does (once), and closes what earlier tests left on screen.
		/// </summary>
		static void StartApp()
		{
			Looper.Prepare();
			if (!(Device.Application is MainApplication))
			{
				Device.StartApplication(typeof(MainApplication));
			}
			foreach (Activity activity in Device.Activities.Reverse().ToList())
			{
				activity.Finish();
			}
			Device.RunUiLoop(true);
		}

		static Android.Views.View View(string idName)
		{
			int id = Android.Content.Res.ResourceTable.GetIdentifier(idName, "id");
			return Device.CurrentActivity.FindViewById(id);
		}
	}
}
