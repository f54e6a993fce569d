using System;
using System.IO;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AudioNote.Controller;
using AudioNote.IO;
using AudioNote.Util;
using AudioNote.Platform.Droid;
using AudioNote.Platform.Droid.Activities;
using Xunit;

namespace AudioNote.Tests
{
	/// <summary>
	/// The app's start and its screens, as the host plays them: the Application, then the launcher activity (or one
	/// named, as a try may), then taps and typing.
	/// The device's UI loop is one for the process, and the audio tests' players tick on it too: so these tests run in
	/// their collection, one at a time.
	/// </summary>
	[Collection("Microphone")]
	public class StartTests
	{
		[Fact]
		public void Splash_WithNoLicence_OpensTheLoginScreen()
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
		public void MainActivity_StartedDirectly_ShowsItsToolbar()
		{
			StartApp();

			Device.Launch(typeof(MainActivity));
			Device.RunUiLoop(true);

			Assert.IsType<MainActivity>(Device.CurrentActivity);
			Assert.Equal(ViewStates.Visible, View("toolbarRecordBtn").Visibility);
			Assert.Equal(ViewStates.Visible, View("transferBtn").Visibility);
			Assert.Equal(ViewStates.Visible, View("settingsBtn").Visibility);
		}

		[Fact]
		public void ColourKeys_NewKeyWithANameAndAChunkColour_JoinsTheColourKeys()
		{
			StartApp();
			var templates = Preferences.SharedInstance.ColourTemplates;
			int count = templates.Count;
			var keysScreen = Device.Launch(typeof(ColourTemplatesActivity));
			Device.RunUiLoop(true);

			keysScreen.PerformOptionsItemSelected(keysScreen.OptionsMenu.FindItem(Resource.Id.colourTemplatesMenuNew));
			Device.RunUiLoop(true);
			Assert.IsType<EditColourTemplateActivity>(Device.CurrentActivity);
			((EditText)View("colourTemplateNameEditText")).Text = "Seminar";
			var colours = (ListView)View("colourTemplateColoursListView");
			colours.PerformItemClick(colours.GetChildAt(0), 0, 0);
			Android.Views.View entryEditor = Device.Dialogs.Last().ContentView;
			entryEditor.FindViewById<EditText>(Resource.Id.colourEntryLabelEditText).Text = "Key point";
			entryEditor.FindViewById(Resource.Id.colourEntryPaletteButton).PerformClick();
			Device.Back();
			Device.RunUiLoop(true);

			int index = templates.FindByName("Seminar");
			try
			{
				Assert.Same(keysScreen, Device.CurrentActivity);
				Assert.Equal(count + 1, templates.Count);
				Assert.Equal("Key point", Assert.Single(templates[index].ChunkColours).Label);
			}
			finally
			{
				if (index >= 0)
				{
					templates.RemoveAt(index);
				}
			}
		}

		[Fact]
		public void AnnotationSettings_AnotherColourKeyChosen_GoesToTheRecording()
		{
			StartApp();
			AppControllerBase app = AppControllerBase.SharedInstance;
			string[] savedBefore = Directory.GetFiles(app.DocFileMgr.SavedDocsDir);
			app.StartNewRecording();
			WaitUntil(() => app.CurrentRecording?.RecordingState == RecordingState.RECORDING);
			ANRecordScreenController recording = app.CurrentRecording;

			recording.AnnotationSettingsBtn.PerformAction();
			Device.RunUiLoop(true);
			Assert.IsType<AnnotationSettingsActivity>(Device.CurrentActivity);
			var keys = (ListView)View("annotationColourKeysListView");
			keys.PerformItemClick(keys.GetChildAt(1), 1, 1);
			Device.Back();
			Device.RunUiLoop(true);

			Assert.IsType<RecordActivity>(Device.CurrentActivity);
			Assert.Equal(Preferences.SharedInstance.ColourTemplates[1].Name, recording.Document.Metadata.ColourKey.Name);

			recording.StopBtn.PerformAction();
			WaitUntil(() => Device.CurrentActivity is FinishRecordingActivity);
			Device.Back();
			WaitUntil(() => app.CurrentRecording == null);
			foreach (string file in Directory.GetFiles(app.DocFileMgr.SavedDocsDir).Except(savedBefore))
			{
				app.DocFileMgr.DeleteFile(file);
			}
		}

		/// <summary>
		/// Runs the UI loop until <paramref name="done"/> (the recorder and the saving run in the background).
		/// </summary>
		static void WaitUntil(Func<bool> done)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(60), "timed out");
				Device.RunUiLoop();
				System.Threading.Thread.Sleep(10);
			}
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
			// Not the first launch (that one shows the intro slide show over the main screen).
			Preferences.SharedInstance.Save();
			// No interrupted recording to bring back (one another test left would open over the main screen).
			string recoveryFile = AppControllerBase.SharedInstance.TryGetRecoveryFilePath();
			if (recoveryFile != null && AppControllerBase.SharedInstance.CurrentRecording == null)
			{
				File.Delete(recoveryFile);
			}
		}

		static Android.Views.View View(string idName)
		{
			int id = Android.Content.Res.ResourceTable.GetIdentifier(idName, "id");
			return Device.CurrentActivity.FindViewById(id);
		}
	}
}
