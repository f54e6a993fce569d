/*
 * Runs the app's controllers end to end. Each test starts the app and drives its screens, dialogs
 * and toasts through the Device helper. The login tests start a separate licence server process on
 * a free loopback port, or point the app at a closed port. The other tests cover saving a
 * recording when the save fails, opening saved and missing recordings, colour key validation,
 * deleting from the main screen, edits clashing with a change made elsewhere, and reopening an
 * interrupted recording on launch. The tests share process-wide environment variables,
 * Preferences.SharedInstance and the saved-docs folder, so file titles carry a random GUID
 * fragment to keep runs from colliding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AudioNote.Controller;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Platform.Droid;
using AudioNote.Platform.Droid.Activities;
using AudioNote.Platform.Droid.Forms;
using AudioNote.Util;
using Xunit;

using static AudioNote.Tests.TestHelpers;

using Activity = Android.App.Activity;
using Environment = System.Environment;

namespace AudioNote.Tests
{
	/// <summary>
	/// The controllers' jobs, through the app as it starts (its Application creates the app controller) and the
	/// screens that drive them. In the microphone collection: the recording job reads the microphone stand-in,
	/// whose WAV file is a process-wide setting.
	/// </summary>
	[Collection("Microphone")]
	public class ControllerTests
	{
		/// <summary>
		/// Notes the toast count before the action, then pumps until a newer toast appears and
		/// returns the first one shown after the action. With 3 toasts already shown, it waits for
		/// a fourth and returns Toasts[3], so a later second toast can't hide the one under test.
		/// </summary>
		static string NextToast(Action action)
		{
			int count = Device.Toasts.Count;
			action();
			Pump(() => Device.Toasts.Count > count);
			return Device.Toasts[count].Text;
		}

		/// <summary>
		/// The licence server stand-in, run as its own program on a free port; the lines it prints (one per request) are kept.
		/// </summary>
		sealed class LicenceServer : IDisposable
		{
			/// <summary>
			/// The server runs as a child dotnet process, and Dispose must kill it.
			/// </summary>
			readonly Process m_process;
			/// <summary>
			/// Output lines arrive on a background thread while the test reads them, so every
			/// access locks this list.
			/// </summary>
			readonly List<string> m_lines = new List<string>();

			public LicenceServer()
			{
				// Binding port 0 lets the OS choose a free loopback port. The listener is stopped
				// again so the server process can bind that port itself.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();

				// Redirecting standard output needs UseShellExecute off. The server DLL is looked
				// up beside the test assembly and gets the port as its only argument.
				var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
				start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "LicenceServer.dll"));
				start.ArgumentList.Add(port.ToString());
				m_process = Process.Start(start);
				m_process.OutputDataReceived += (s, e) =>
				{
					lock (m_lines)
					{
						// A null Data marks the end of the output stream, so it is not stored as a
						// line.
						if (e.Data != null)
						{
							m_lines.Add(e.Data);
						}
					}
				};
				// Asynchronous reading starts only after the handler is attached, so no early line
				// is missed.
				m_process.BeginOutputReadLine();
				// Waits for the server's "listening" line before pointing the app at it, so the
				// first login request doesn't arrive before the server is ready.
				Pump(() => Lines.Any(l => l.Contains("listening")));
				// Points the app's activation requests at this server through a process-wide
				// environment variable. Dispose does not reset it.
				Environment.SetEnvironmentVariable("SELLETOR_ACTIVATION_SERVER", "http://127.0.0.1:" + port + "/");
			}

			public string[] Lines
			{
				get
				{
					// Returns a copy taken under the lock, so callers can enumerate it while more
					// output keeps arriving.
					lock (m_lines)
					{
						return m_lines.ToArray();
					}
				}
			}

			/// <summary>
			/// Only lines starting with "POST" (ordinal match) count as requests. Tests count them
			/// to tell whether the app contacted the server at all.
			/// </summary>
			public string[] Requests => Lines.Where(l => l.StartsWith("POST", StringComparison.Ordinal)).ToArray();

			public void Dispose()
			{
				// Kills the process and waits for it to exit, so its port is free before the next
				// test starts another server.
				m_process.Kill();
				m_process.WaitForExit();
				m_process.Dispose();
			}
		}

		/// <summary>
		/// Starts the app, opens the login screen, lets pending UI work run once, then fills in
		/// email and PIN without pressing Login.
		/// </summary>
		static LoginActivity ShowLogin(string email, string pin)
		{
			StartApp();
			var login = (LoginActivity)Device.Launch(typeof(LoginActivity));
			Pump(() => true);
			login.FindViewById<EditText>(Resource.Id.Email_EditText).Text = email;
			login.FindViewById<EditText>(Resource.Id.Pin_EditText).Text = pin;
			return login;
		}

		[Fact]
		public void MenuItemAction_FollowsAndPerformsItsLinkedControllerAction()
		{
			// The linked action starts disabled, with a counter of how often it is performed.
			var stopBtn = new AbstractAction();
			var performed = 0;
			stopBtn.ActionPerformed += (s, e) => performed++;
			stopBtn.Enabled = false;

			var menuItem = new MenuItemAction();
			menuItem.LinkedAction = stopBtn;
			// Enabled is read through the link, so while the linked action is disabled,
			// PerformAction on the menu item does nothing.
			Assert.False(menuItem.Enabled);
			menuItem.PerformAction();
			Assert.Equal(0, performed);

			stopBtn.Enabled = true;
			stopBtn.Text = "Stop";
			// Enabled and Text follow later changes to the linked action, not just its state when
			// it was linked.
			Assert.True(menuItem.Enabled);
			Assert.Equal("Stop", menuItem.Text);
			menuItem.PerformAction();
			Assert.Equal(1, performed);

			// With the link cleared, PerformAction does nothing and does not throw. The count
			// stays at 1.
			menuItem.LinkedAction = null;
			menuItem.PerformAction();
			Assert.Equal(1, performed);
		}

		[Fact]
		public void Login_EmptyPin_SaysTheDetailsAreInvalidAndSendsNoRequest()
		{
			using (var server = new LicenceServer())
			{
				// A PIN of only spaces counts as empty, so the app rejects the details without
				// contacting the server.
				LoginActivity login = ShowLogin("student@example.org", "   ");

				string toast = NextToast(() => login.FindViewById<Button>(Resource.Id.Login_Button).PerformClick());
				// Gives any late request time to reach the server before asserting that none
				// arrived.
				Wait(300);

				Assert.Equal("Email or PIN is invalid!", toast);
				Assert.Empty(server.Requests);
				Assert.Same(login, Device.CurrentActivity);
				login.Finish();
			}
		}

		[Fact]
		public void Login_RefusedByTheLicenceServer_SaysNoLicenceWasFoundAndStaysOnLogin()
		{
			using (var server = new LicenceServer())
			{
				// The spaces around the email are trimmed before sending, as the request body
				// assertion below checks.
				LoginActivity login = ShowLogin(" student@example.org ", "1234");
				Button button = login.FindViewById<Button>(Resource.Id.Login_Button);

				string toast = NextToast(() => button.PerformClick());

				Assert.Equal("No licence was found matching these details.", toast);
				// Exactly one POST: the app makes no retry after the refusal.
				string request = Assert.Single(server.Requests);
				Assert.Contains("\"Email\":\"student@example.org\"", request);
				Assert.Contains("\"PIN\":\"1234\"", request);
				Assert.Same(login, Device.CurrentActivity);
				// The button text is back to "Login" once the request has ended.
				Assert.Equal("Login", button.Text);
				login.Finish();
			}
		}

		[Fact]
		public void Login_LicenceServerUnreachable_AsksToCheckTheInternetConnection()
		{
			// Takes a free port and closes it again, so the login request finds nothing listening
			// there and fails to connect.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// No server object owns this setting, so the variable stays pointed at the closed port
			// after the test.
			Environment.SetEnvironmentVariable("SELLETOR_ACTIVATION_SERVER", "http://127.0.0.1:" + closedPort + "/");
			LoginActivity login = ShowLogin("student@example.org", "1234");

			string toast = NextToast(() => login.FindViewById<Button>(Resource.Id.Login_Button).PerformClick());

			Assert.Equal("Login failed, please check your internet connection and try again.", toast);
			login.Finish();
		}

		[Fact]
		public void Login_AccessExpiredButton_ShowsOnlyWithAnInvalidLicenceFileAndOpensTheHelpPage()
		{
			StartApp();
			// A fresh ActivationController supplies the licence file's path. Deleting the file
			// first shows that the button stays hidden when there is no licence at all.
			string licenceFile = new ActivationController().LicenceFilePath;
			File.Delete(licenceFile);
			LoginActivity login = ShowLogin("", "");
			Assert.Equal(ViewStates.Gone, login.FindViewById<Button>(Resource.Id.AccessExpired_Button).Visibility);
			login.Finish();

			// A licence whose signature the app's public key doesn't verify.
			File.WriteAllText(licenceFile, "{\"SignedLicenceCore\":{\"MachineHash\":\"X\",\"ExpiryDate\":\"20990101\",\"LicenceType\":1,\"Signature\":\"AAAA\"}}");
			// The finally block removes the written licence, so later tests again start with no
			// licence file.
			try
			{
				login = ShowLogin("", "");
				Button expired = login.FindViewById<Button>(Resource.Id.AccessExpired_Button);
				Assert.Equal(ViewStates.Visible, expired.Visibility);
				expired.PerformClick();
				// The button opens a WebActivity, which gets the help page address as an intent
				// extra.
				Pump(() => Device.CurrentActivity is WebActivity);

				Assert.Equal("https://www.selletor.example/SelletorRecorder/AccessHelp",
					Device.CurrentActivity.Intent.GetStringExtra(WebActivity.BundleKeys.URL_String));
				Device.CurrentActivity.Finish();
				login.Finish();
			}
			finally
			{
				File.Delete(licenceFile);
			}
		}

		/// <summary>
		/// Writes a 16 kHz mono WAV for the microphone stand-in: a 1 kHz tone in the first 600 ms of every second.
		/// </summary>
		static string MakeMicWav(int seconds)
		{
			// A sample is tone when its position within its second is below 9600 (16000 * 6 / 10),
			// and silence otherwise. Sample 20000 is 4000 into second 2, so it is tone.
			const int rate = 16000;
			// One short per sample: 8 seconds gives 128000 samples.
			short[] samples = new short[rate * seconds];
			for (int i = 0; i < samples.Length; i++)
			{
				samples[i] = i % rate < rate * 6 / 10 ? (short)(10000 * Math.Sin(2 * Math.PI * 1000 * i / rate)) : (short)0;
			}
			return WriteMicWav(samples, rate);
		}

		/// <summary>
		/// Starts a new recording as the main screen's record button does, from the microphone stand-in.
		/// </summary>
		static ANRecordScreenController StartRecording(AppControllerBase app)
		{
			// The microphone file must be set before StartNewRecording so the new recording reads
			// it. Its 8 seconds outlast the short recordings made here.
			SetEnv("ZENREZA_MIC_WAV", MakeMicWav(8), 1);
			app.StartNewRecording();
			// Waits until the recording is actually in the RECORDING state and the record screen
			// is on top.
			Pump(() => app.CurrentRecording?.RecordingState == RecordingState.RECORDING && Device.CurrentActivity is RecordActivity);
			return app.CurrentRecording;
		}

		[Fact]
		public void FinishRecording_SaveFailsAndUserCancels_KeepsTheRecordingOpenInItsRecoveryFile()
		{
			AppControllerBase app = StartApp();
			// Eight hex characters of a GUID keep this title clear of files left by other runs.
			string title = "Blocked " + Guid.NewGuid().ToString("N").Substring(0, 8);
			string target = Path.Combine(app.DocFileMgr.SavedDocsDir, title + AppControllerBase.RecordDocumentFormat.Extension);
			// A directory at the exact path the saved file would take makes the save fail, which
			// brings up the "Cannot Save Changes" alert.
			Directory.CreateDirectory(target);
			ANRecordScreenController recording = StartRecording(app);
			// While the recording is new, its document lives in a recovery file. The test keeps
			// that path to check it survives.
			string recoveryFile = recording.DocFilePath;
			// Lets some audio be recorded before stopping.
			Wait(1200);

			recording.StopBtn.PerformAction();
			Pump(() => Device.CurrentActivity is FinishRecordingActivity);
			Device.CurrentActivity.FindViewById<EditText>(Resource.Id.NoteTitleEditText).Text = title;
			Back();
			Pump(() => Device.Dialogs.Count > 0);
			var alert = (AlertDialog)Device.Dialogs.Last();
			Assert.Equal("Cannot Save Changes", alert.Title);
			// The negative button cancels. The app returns to the record screen with the recording
			// stopped, still new, and still in its recovery file.
			alert.PressButton(AlertDialog.ButtonNegative);
			Pump(() => Device.CurrentActivity is RecordActivity);

			Assert.Same(recording, app.CurrentRecording);
			Assert.True(recording.IsNew);
			Assert.Equal(RecordController.RecordState.Stopped, recording.RecordController.State);
			Assert.True(File.Exists(recoveryFile));
			Assert.True(Directory.Exists(target));
			// Removing the blocking directory lets the second save succeed, and closing then
			// writes the recording to the target path as a file.
			Directory.Delete(target);
			recording.CloseBtn.PerformAction();
			Pump(() => Device.CurrentActivity is FinishRecordingActivity);
			Device.CurrentActivity.FindViewById<EditText>(Resource.Id.NoteTitleEditText).Text = title;
			Back();
			Pump(() => app.CurrentRecording == null);
			Assert.True(File.Exists(target));
			FinishActivities();
		}

		/// <summary>
		/// Writes a recording with two sections into the saved recordings' folder.
		/// </summary>
		static string SaveRecording(AppControllerBase app, string title, string path = null)
		{
			// By default the path is the title plus the document extension in the saved-docs
			// folder. Callers pass a path to write elsewhere or to overwrite an existing file.
			path = path ?? Path.Combine(app.DocFileMgr.SavedDocsDir, title + AppControllerBase.RecordDocumentFormat.Extension);
			var doc = new Document();
			doc.Metadata.Title = title;
			doc.Metadata.Lecturer = "Dr Ohm";
			doc.Sections.Add(new Section());
			doc.Sections.Add(new Section());
			WriteDocument(doc, path);
			return path;
		}

		[Fact]
		public void OpenRecording_SavedFile_ShowsItForPlaybackAndClosingLeavesTheFile()
		{
			AppControllerBase app = StartApp();
			string path = SaveRecording(app, "Open " + Guid.NewGuid().ToString("N").Substring(0, 8));
			OperationCompletedEventArgs result = null;

			app.TryOpenRecording(path, true, false, true, r => result = r);
			// Waits both for the completion callback and for the record screen to be on top.
			Pump(() => result != null && Device.CurrentActivity is RecordActivity);

			Assert.True(result.Succeeded);
			ANRecordScreenController recording = app.CurrentRecording;
			Assert.True(recording.IsInPlaybackMode);
			Assert.Equal(path, recording.DocFilePath);
			// Two sections, as SaveRecording writes them, show that the document was read from the
			// file.
			Assert.Equal(2, recording.Document.Sections.Count);
			// Recording is disabled while a saved recording is open for playback.
			Assert.False(recording.RecordBtn.Enabled);
			recording.CloseBtn.PerformAction();
			Pump(() => app.CurrentRecording == null);
			// Closing a playback recording leaves its file on disk.
			Assert.True(File.Exists(path));
			FinishActivities();
		}

		[Fact]
		public void OpenRecording_MissingFile_TellsTheUserItWasNotFoundAndOpensNothing()
		{
			AppControllerBase app = StartApp();
			Device.Launch(typeof(MainActivity));
			Pump(() => true);
			// A full GUID in the name means no file exists at this path.
			string path = Path.Combine(app.DocFileMgr.SavedDocsDir, "Gone " + Guid.NewGuid().ToString("N") + AppControllerBase.RecordDocumentFormat.Extension);
			OperationCompletedEventArgs result = null;

			app.TryOpenRecording(path, true, false, true, r => result = r);
			Pump(() => result != null && Device.Dialogs.Count > 0);

			Assert.False(result.Succeeded);
			Assert.Null(app.CurrentRecording);
			var alert = (AlertDialog)Device.Dialogs.Last();
			Assert.Equal("Cannot Open Recording", alert.Title);
			Assert.Equal("The selected recording could not be found.", alert.Message);
			alert.PressButton(AlertDialog.ButtonNegative);
			FinishActivities();
		}

		[Fact]
		public void EditColourKey_DuplicateNameOrNoChunkColour_SaysWhyAndStaysInTheEditor()
		{
			StartApp();
			// The shared template list: its count is checked at the end to prove the rejected
			// editor added nothing.
			var templates = Preferences.SharedInstance.ColourTemplates;
			int count = templates.Count;
			Activity keysScreen = Device.Launch(typeof(ColourTemplatesActivity));
			Pump(() => true);
			keysScreen.PerformOptionsItemSelected(keysScreen.OptionsMenu.FindItem(Resource.Id.colourTemplatesMenuNew));
			Pump(() => Device.CurrentActivity is EditColourTemplateActivity);
			Activity editor = Device.CurrentActivity;
			EditText name = editor.FindViewById<EditText>(Resource.Id.colourTemplateNameEditText);

			// Pressing Back with an existing key's name gives a toast instead of leaving the
			// editor.
			name.Text = templates[0].Name;
			Assert.Equal(templates[0].Name + " already exists! Please choose a unique name.", NextToast(Back));
			name.Text = "Seminar " + Guid.NewGuid().ToString("N").Substring(0, 8);
			// A unique name still fails, because the new key has no chunk colours yet.
			Assert.Equal("The colour key needs at least one chunk colour!", NextToast(Back));

			Assert.Same(editor, Device.CurrentActivity);
			Assert.Equal(count, templates.Count);
			FinishActivities();
		}

		[Fact]
		public void MainScreenActionMode_LongTapThenDeleteConfirmed_DeletesTheRecordingAndItsRow()
		{
			AppControllerBase app = StartApp();
			string title = "Old " + Guid.NewGuid().ToString("N").Substring(0, 8);
			string path = SaveRecording(app, title);
			// The file is registered with the file manager and preferences are saved, so the main
			// screen lists it when launched.
			app.DocFileMgr.AddOrUpdateFile(path);
			Preferences.SharedInstance.Save();
			var main = (AppCompatActivity)Device.Launch(typeof(MainActivity));
			Pump(() => true);
			ListView files = main.FindViewById<ListView>(Resource.Id.fileManListView);
			// Finds the index of the visible child whose title view shows this title, or -1 if
			// there is none. The ?. skips children that have no title view.
			Func<int> row = () => Enumerable.Range(0, files.ChildCount).FirstOrDefault(i => files.GetChildAt(i).FindViewById<TextView>(Resource.Id.title)?.Text == title, -1);
			Assert.NotEqual(-1, row());

			// A long tap starts the action mode with this row selected.
			files.PerformItemLongClick(files.GetChildAt(row()), row(), files.GetItemIdAtPosition(row()));
			((Android.Views.MenuItem)main.CurrentActionMode.Menu.FindItem(Resource.Id.al_fmanager_menu_delete)).PerformClick();
			Pump(() => Device.Dialogs.Count > 0);
			((AlertDialog)Device.Dialogs.Last()).PressButton(AlertDialog.ButtonPositive);
			// The file is deleted first, then the row disappears. Each is awaited on its own.
			Pump(() => !File.Exists(path));
			Pump(() => row() == -1);

			// The action mode ends once the deletion is done.
			Assert.Null(main.CurrentActionMode);
			FinishActivities();
		}

		[Fact]
		public void RecordingInfo_FileChangedWhileEditing_RefusesToSaveAndKeepsTheOtherChange()
		{
			AppControllerBase app = StartApp();
			string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			string path = SaveRecording(app, "Before " + tag);
			var intent = new Intent(Application.Context, typeof(RecordingInfoActivity));
			intent.PutExtra(RecordingInfoActivity.BundleKeys.FilePath_String, path);
			Activity info = Device.Launch(typeof(RecordingInfoActivity), intent);
			Pump(() => true);
			// Overwrites the file under another title after the info screen has loaded it, so the
			// screen's copy no longer matches the file.
			SaveRecording(app, "Elsewhere " + tag, path);

			info.FindViewById<EditText>(Resource.Id.NoteTitleEditText).Text = "After " + tag;
			Back();
			Pump(() => Device.Dialogs.Count > 0);

			var alert = (AlertDialog)Device.Dialogs.Last();
			Assert.Equal("Cannot Save Changes", alert.Title);
			Assert.StartsWith("Your changes could not be saved because another app changed the recording info", alert.Message);
			alert.PressButton(AlertDialog.ButtonNegative);
			Pump(() => info.IsFinishing);
			// The title written to the file meanwhile is kept, and the screen's edit is dropped.
			Assert.Equal("Elsewhere " + tag, ReadDocument(path).Metadata.Title);
		}

		[Fact]
		public void Recovery_InterruptedRecording_OpensAgainOnLaunchAndClosingItUnrecordedDropsIt()
		{
			AppControllerBase app = StartApp();
			// Writes the interrupted recording at a path the file manager hands out for new
			// documents, creating its folder first in case it does not exist yet.
			string recoveryFile = app.DocFileMgr.GetNewFilePath(AppControllerBase.RecordDocumentFormat.Extension);
			Directory.CreateDirectory(Path.GetDirectoryName(recoveryFile));
			SaveRecording(app, "Interrupted", recoveryFile);
			Preferences.SharedInstance.Save();

			Device.Launch(typeof(MainActivity));
			// Launching the main screen alone reopens the interrupted recording and shows the
			// record screen.
			Pump(() => app.CurrentRecording != null && Device.CurrentActivity is RecordActivity);

			ANRecordScreenController recording = app.CurrentRecording;
			// The reopened recording is new and can record again, not opened for playback.
			Assert.True(recording.IsNew);
			Assert.False(recording.IsInPlaybackMode);
			Assert.True(recording.RecordBtn.Enabled);
			Assert.Equal(2, recording.Document.Sections.Count);
			recording.CloseBtn.PerformAction();
			Pump(() => app.CurrentRecording == null);
			// Closing without recording anything removes the recovery file instead of saving it.
			Assert.False(File.Exists(recoveryFile));
			FinishActivities();
		}
	}
}
