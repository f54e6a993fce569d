using System;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AudioNote.Platform.Droid;
using AudioNote.Platform.Droid.Activities;
using Xunit;

namespace AudioNote.Tests
{
	/// <summary>
	/// The app's start, as the host plays it: the Application, then an activity, then taps and typing.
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
		}

		[Fact]
		public void Login_WithAnEmptyPin_SaysTheDetailsAreInvalidAndSendsNoRequest()
		{
			using (var server = new LicenceServer())
			{
				StartApp();
				Device.Launch(typeof(LoginActivity));
				Device.RunUiLoop(true);

				((EditText)View("Email_EditText")).Text = "someone@example.com";
				View("Login_Button").PerformClick();

				Assert.Equal("Email or PIN is invalid!", WaitForToast());
				Assert.Equal(0, server.Requests);
				Assert.IsType<LoginActivity>(Device.CurrentActivity);
			}
		}

		[Fact]
		public void Login_RefusedByTheLicenceServer_SaysNoLicenceWasFound()
		{
			using (var server = new LicenceServer())
			{
				StartApp();
				Device.Launch(typeof(LoginActivity));
				Device.RunUiLoop(true);

				((EditText)View("Email_EditText")).Text = "someone@example.com";
				((EditText)View("Pin_EditText")).Text = "1234";
				View("Login_Button").PerformClick();

				Assert.Equal("No licence was found matching these details.", WaitForToast());
				SpinWait.SpinUntil(() => server.Requests > 0, TimeSpan.FromSeconds(2));
				Assert.Equal(1, server.Requests);
				Assert.IsType<LoginActivity>(Device.CurrentActivity);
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
			Device.Toasts.Clear();
		}

		static Android.Views.View View(string idName)
		{
			int id = Android.Content.Res.ResourceTable.GetIdentifier(idName, "id");
			return Device.CurrentActivity.FindViewById(id);
		}

		/// <summary>
		/// Runs the UI loop until the app shows a toast (the login's request runs in the background).
		/// </summary>
		static string WaitForToast()
		{
			var clock = Stopwatch.StartNew();
			while (Device.Toasts.Count == 0 && clock.Elapsed < TimeSpan.FromSeconds(20))
			{
				Device.RunUiLoop();
				Thread.Sleep(10);
			}
			return Device.Toasts.LastOrDefault()?.Text;
		}

		/// <summary>
		/// The licence server stand-in (stubs/LicenceServer), on a free port, with the app pointed at it.
		/// </summary>
		sealed class LicenceServer : IDisposable
		{
			readonly Process m_process;
			int m_requests;

			public LicenceServer()
			{
				var listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				int port = ((IPEndPoint)listener.LocalEndpoint).Port;
				listener.Stop();

				var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "LicenceServer.dll") + " " + port)
				{
					RedirectStandardOutput = true,
					UseShellExecute = false,
				};
				m_process = Process.Start(start);
				// Its first line says it is listening; each line after it is a request it answered.
				m_process.StandardOutput.ReadLine();
				new Thread(() =>
				{
					while (m_process.StandardOutput.ReadLine() != null)
					{
						Interlocked.Increment(ref m_requests);
					}
				}) { IsBackground = true }.Start();
				System.Environment.SetEnvironmentVariable("SELLETOR_ACTIVATION_SERVER", "http://127.0.0.1:" + port + "/");
			}

			/// <summary>The activation requests the server has answered.</summary>
			public int Requests => Volatile.Read(ref m_requests);

			public void Dispose()
			{
				System.Environment.SetEnvironmentVariable("SELLETOR_ACTIVATION_SERVER", null);
				m_process.Kill();
				m_process.Dispose();
			}
		}
	}
}
