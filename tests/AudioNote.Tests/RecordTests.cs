/*
 * TapRecord starts the app process once, removes any recovery file left with no recording open,
 * launches the main screen and taps record. Each test first writes a microphone WAV with
 * MakeMicWav and sets it in ZENREZA_MIC_WAV. It then drives the record screen with Choose and
 * Device.Back through the finish and saved screens, and reads the saved file with ReadDocument.
 * While a new recording runs, its DocFilePath is the recovery file, and the tests check that this
 * file is gone once the recording is saved or discarded. Each test deletes the files it created.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AudioNote.Controller;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Platform.Droid;
using AudioNote.Platform.Droid.Activities;
using AudioNote.Platform.Droid.Services;
using Xunit;

using static AudioNote.Tests.TestHelpers;

using Color = System.Drawing.Color;

using Activity = Android.App.Activity;

namespace AudioNote.Tests
{
	/// <summary>
	/// A new recording, from the main screen's record button to the saved file, through the screens as the
	/// app joins them. In the microphone collection: the microphone stand-in's WAV file is a process-wide setting.
	/// </summary>
	[Collection("Microphone")]
	public class RecordTests
	{
		/// <summary>
		/// Chooses an item of the record screen's toolbar.
		/// </summary>
		static void Choose(Activity screen, int itemId)
		{
			// The item is looked up in the toolbar's menu and must be enabled before it is
			// clicked.
			IMenuItem item = screen.FindViewById<ActionMenuView>(Resource.Id.actionMenuView).Menu.FindItem(itemId);
			Assert.True(item.IsEnabled);
			((Android.Views.MenuItem)item).PerformClick();
		}

		/// <summary>
		/// Writes a 16 kHz mono WAV for the microphone: speech-like bursts (a warbling tone) of 700 ms, each followed
		/// by 500 ms of silence.
		/// </summary>
		static string MakeMicWav(int seconds)
		{
			const int rate = 16000;
			short[] samples = new short[rate * seconds];
			for (int i = 0; i < samples.Length; i++)
			{
				// The position within a 1.2 s period, which is 19200 samples; the first 11200
				// samples (0.7 s) of each period carry the tone.
				int inBurst = i % (rate * 12 / 10);
				double t = (double)i / rate;
				// A 300 Hz tone whose frequency term wobbles by 80 at 5 Hz, with amplitude 9000.
				samples[i] = inBurst < rate * 7 / 10 ? (short)(9000 * Math.Sin(2 * Math.PI * (300 + 80 * Math.Sin(2 * Math.PI * 5 * t)) * t)) : (short)0;
			}
			return WriteMicWav(samples, rate);
		}

		/// <summary>
		/// Starts the app's process if it isn't yet, opens the main screen and taps its record button; returns once recording.
		/// </summary>
		static AppControllerBase TapRecord()
		{
			// The application is started only once per process; later tests reuse SharedInstance.
			if (AppControllerBase.SharedInstance == null)
			{
				Device.StartApplication(typeof(MainApplication));
			}
			AppControllerBase app = AppControllerBase.SharedInstance;
			// no interrupted recording to bring back (one another test left would open over the main screen)
			string recoveryFile = app.TryGetRecoveryFilePath();
			// The file is deleted only when no recording is open, so a recording in progress keeps
			// its own file.
			if (recoveryFile != null && app.CurrentRecording == null)
			{
				File.Delete(recoveryFile);
			}
			Activity main = Device.Launch(typeof(MainActivity));
			Pump(() => true);
			Touch(main.FindViewById<RelativeLayout>(Resource.Id.toolbarRecordBtn));
			// TapRecord returns only once the session is actually recording.
			Pump(() => app.CurrentRecording?.RecordingState == RecordingState.RECORDING);
			return app;
		}

		[Fact]
		public void RecordButton_RecordColourSectionBreakStopAndSave_SavesTheRecordingInProjectsAndShowsItSaved()
		{
			string mic = MakeMicWav(12);
			SetEnv("ZENREZA_MIC_WAV", mic, 1);
			AppControllerBase app = TapRecord();
			string title = "Optics " + Guid.NewGuid().ToString("N").Substring(0, 8);
			Activity screen = Device.CurrentActivity;
			Assert.IsType<RecordActivity>(screen);
			// Recording runs the recorder service and posts a notification with id int.MaxValue.
			Assert.True(Device.Services.ContainsKey(typeof(RecorderService)));
			Assert.True(Device.Notifications.ContainsKey(int.MaxValue));
			ANRecordScreenController recording = app.CurrentRecording;
			// The new recording's DocFilePath is kept here to check that it is deleted after
			// saving.
			string recoveryFile = recording.DocFilePath;
			Wait(2500);
			// After 2.5 s of recording, the time display has moved off zero.
			Assert.NotEqual("0:00:00", screen.FindViewById<TextView>(Resource.Id.MainActivityTimeDisplay).Text);
			Choose(screen, Resource.Id.Action_InsertSectionBreak);
			ListView colours = screen.FindViewById<ListView>(Resource.Id.RightPane_Tags_ListView);
			// The colour at row 1 applies to the new section's chunks, while the first section
			// keeps the default colour, as checked below.
			colours.PerformItemClick(colours.GetChildAt(1), 1, 1);
			Color review = recording.Document.ColourKey.ChunkColours[1].Colour;
			Wait(3000);
			Choose(screen, Resource.Id.Action_RecordStop);

			Pump(() => Device.CurrentActivity is FinishRecordingActivity);
			Activity finish = Device.CurrentActivity;
			// Title, module and lecturer are typed into the finish screen; Back then saves and
			// opens the saved screen.
			finish.FindViewById<EditText>(Resource.Id.NoteTitleEditText).Text = title;
			finish.FindViewById<EditText>(Resource.Id.NoteModuleEditText).Text = "Physics";
			finish.FindViewById<EditText>(Resource.Id.NoteLecturerEditText).Text = "Dr Snell";
			Device.Back();
			Pump(() => Device.CurrentActivity is SavedRecordingActivity);

			// The saved file is named after the title, with the document extension.
			string saved = Path.Combine(app.DocFileMgr.SavedDocsDir, title + AppControllerBase.RecordDocumentFormat.Extension);
			Assert.False(File.Exists(recoveryFile));
			Device.Back();
			Pump(() => Device.CurrentActivity is MainActivity);
			ListView files = Device.CurrentActivity.FindViewById<ListView>(Resource.Id.fileManListView);
			// Back on the main screen, the list has a row showing the new title.
			Assert.Contains(Enumerable.Range(0, files.ChildCount), i => files.GetChildAt(i).FindViewById<TextView>(Resource.Id.title)?.Text == title);

			Document doc = ReadDocument(saved);
			Assert.Equal(title, doc.Metadata.Title);
			Assert.Equal("Physics", doc.Metadata.Module);
			Assert.Equal("Dr Snell", doc.Metadata.Lecturer);
			Assert.Equal(2, doc.Sections.Count);
			// Each section has at least one chunk that is not silence, because the tone bursts
			// were recorded in both.
			Assert.All(doc.Sections, s => Assert.Contains(s.Chunks, c => !c.IsSilenceChunk));
			Assert.All(doc.Sections[0].Chunks, c => Assert.True(c.IsDefaultColour));
			Assert.All(doc.Sections[1].Chunks, c => Assert.Equal(review, c.OptColour.Colour));
			// The chunks lie end to end from zero, and each segment is exactly as long as its
			// chunk.
			TimeUnit end = TimeUnit.Zero;
			foreach (Chunk chunk in doc.AllChunks)
			{
				Assert.Equal(end, chunk.AudioSegment.Offset);
				Assert.Equal(chunk.TotalLength, chunk.AudioSegment.Length);
				end += chunk.TotalLength;
			}
			// More than 5 s were recorded (waits of 2.5 s and 3 s).
			Assert.True(end.Seconds > 5);
			var audio = (EmbeddedAudioStore)doc.AllChunks[0].AudioSegment.AudioStore;
			// The embedded audio's duration is within 0.5 s of the chunks' total length.
			Assert.InRange(AudioFileProcessor.GetFileDuration(audio).Seconds, end.Seconds - 0.5, end.Seconds + 0.5);
			FinishActivities();
			File.Delete(mic);
		}

		[Fact]
		public void BackWhileRecording_AsksToStopFirst_CancelGoesOnRecording_StopOpensTheFinishScreen()
		{
			string mic = MakeMicWav(8);
			SetEnv("ZENREZA_MIC_WAV", mic, 1);
			AppControllerBase app = TapRecord();
			ANRecordScreenController recording = app.CurrentRecording;
			Wait(1500);

			Device.Back();
			Pump(() => Device.Dialogs.Count > 0);
			var ask = (AlertDialog)Device.Dialogs.Last();
			Assert.Equal(AudioNote.Properties.LocStrings.AlertTitleCancelRecording, ask.Title);
			// The negative button cancels the question and recording goes on.
			ask.PressButton(AlertDialog.ButtonNegative);
			Wait(500);
			Assert.IsType<RecordActivity>(Device.CurrentActivity);
			Assert.Equal(RecordingState.RECORDING, recording.RecordingState);

			Device.Back();
			Pump(() => Device.Dialogs.Count > 0);
			((AlertDialog)Device.Dialogs.Last()).PressButton(AlertDialog.ButtonPositive);
			Pump(() => Device.CurrentActivity is FinishRecordingActivity);
			Assert.Equal(RecordingState.STOPPED, recording.RecordingState);

			string title = "Asked " + Guid.NewGuid().ToString("N").Substring(0, 8);
			Device.CurrentActivity.FindViewById<EditText>(Resource.Id.NoteTitleEditText).Text = title;
			// Back from the finish screen saves the recording under the title, and the file is
			// deleted afterwards.
			Device.Back();
			Pump(() => app.CurrentRecording == null);
			FinishActivities();
			File.Delete(Path.Combine(app.DocFileMgr.SavedDocsDir, title + AppControllerBase.RecordDocumentFormat.Extension));
			File.Delete(mic);
		}

		[Fact]
		public void RecordingInterrupted_OnTheNextStartTheMainScreenOpensItFromItsRecoveryFile_AndItCanBeSaved()
		{
			string mic = MakeMicWav(8);
			SetEnv("ZENREZA_MIC_WAV", mic, 1);
			AppControllerBase app = TapRecord();
			// The recovery file of the recording in progress.
			string recoveryFile = app.CurrentRecording.DocFilePath;
			Wait(2000);
			// the process ends here: what it leaves is the recovery file and the recording's temp audio as they stand
			string audio = ((EmbeddedAudioStore)app.CurrentRecording.Document.GetAudioStores().Single()).TempFilePath;
			string leftBehind = Path.Combine(Path.GetTempPath(), "an-rec-recovery-" + Guid.NewGuid().ToString("N") + ".ran");
			// The copies capture the recovery file and the temporary audio mid-recording, before
			// Stop writes anything further.
			File.Copy(recoveryFile, leftBehind);
			File.Copy(audio, leftBehind + ".audio");
			// This session is stopped and saved normally under another title.
			Choose(Device.CurrentActivity, Resource.Id.Action_RecordStop);
			Pump(() => Device.CurrentActivity is FinishRecordingActivity);
			string first = "Before " + Guid.NewGuid().ToString("N").Substring(0, 8);
			Device.CurrentActivity.FindViewById<EditText>(Resource.Id.NoteTitleEditText).Text = first;
			Device.Back();
			Pump(() => app.CurrentRecording == null);
			FinishActivities();
			// The copies are moved back over the recovery file and the temporary audio, so the
			// disk looks as it did 2 s into the recording.
			File.Move(leftBehind, recoveryFile);
			File.Move(leftBehind + ".audio", audio, true);

			// Launching the main screen finds the recovery file and opens the recording on the
			// record screen.
			Device.Launch(typeof(MainActivity));
			Pump(() => Device.CurrentActivity is RecordActivity && app.CurrentRecording != null);
			ANRecordScreenController recovered = app.CurrentRecording;
			// The recovered recording counts as new and is not in playback mode.
			Assert.True(recovered.IsNew);
			Assert.False(recovered.IsInPlaybackMode);
			Assert.Contains(recovered.Document.Sections[0].Chunks, c => !c.IsSilenceChunk);

			// Back from the recovered recording goes straight to the finish screen.
			Device.Back();
			Pump(() => Device.CurrentActivity is FinishRecordingActivity);
			string title = "Recovered " + Guid.NewGuid().ToString("N").Substring(0, 8);
			Device.CurrentActivity.FindViewById<EditText>(Resource.Id.NoteTitleEditText).Text = title;
			Device.Back();
			Pump(() => Device.CurrentActivity is SavedRecordingActivity);
			string saved = Path.Combine(app.DocFileMgr.SavedDocsDir, title + AppControllerBase.RecordDocumentFormat.Extension);
			Document doc = ReadDocument(saved);
			Assert.False(File.Exists(recoveryFile));
			// The saved file has as many chunks in its first section as the recovered document.
			Assert.Equal(recovered.Document.Sections[0].Chunks.Count, doc.Sections[0].Chunks.Count);
			// the saved file holds the audio itself, not the temp file the recovery file referred to
			Assert.NotEqual(audio, ((EmbeddedAudioStore)doc.GetAudioStores().Single()).TempFilePath);
			FinishActivities();
			File.Delete(saved);
			// Both saved recordings are deleted: the recovered one and the one saved before the
			// recovery.
			File.Delete(Path.Combine(app.DocFileMgr.SavedDocsDir, first + AppControllerBase.RecordDocumentFormat.Extension));
			File.Delete(mic);
		}

		[Fact]
		public void SaveFails_DiscardChanges_LeavesNoFileInProjects_DeletesTheRecoveryFileAndTheRecordedAudioAndGoesBackToTheMainScreen()
		{
			string mic = MakeMicWav(6);
			SetEnv("ZENREZA_MIC_WAV", mic, 1);
			AppControllerBase app = TapRecord();
			ANRecordScreenController recording = app.CurrentRecording;
			string recoveryFile = recording.DocFilePath;
			Wait(1500);
			Choose(Device.CurrentActivity, Resource.Id.Action_RecordStop);
			Pump(() => Device.CurrentActivity is FinishRecordingActivity);
			// The recording's temporary audio file, which exists once recording has stopped.
			string audio = ((EmbeddedAudioStore)recording.Document.GetAudioStores().Single()).TempFilePath;
			Assert.True(File.Exists(audio));
			// the recorded audio is damaged: the recording's file is created, then writing it fails
			File.WriteAllText(audio, "not audio");
			string title = "Damaged " + Guid.NewGuid().ToString("N").Substring(0, 8);
			string target = Path.Combine(app.DocFileMgr.SavedDocsDir, title + AppControllerBase.RecordDocumentFormat.Extension);
			Device.CurrentActivity.FindViewById<EditText>(Resource.Id.NoteTitleEditText).Text = title;

			Device.Back();
			// The failed save shows the cannot-save alert.
			Pump(() => Device.Dialogs.Count > 0);
			var alert = (AlertDialog)Device.Dialogs.Last();
			Assert.Equal(AudioNote.Properties.LocStrings.AlertTitleCannotSaveChanges, alert.Title);
			// The positive button discards the changes.
			alert.PressButton(AlertDialog.ButtonPositive);
			Pump(() => app.CurrentRecording == null);
			Pump(() => true);

			// After discarding, the main screen is current and the recovery file, the temporary
			// audio and the target file are all gone.
			Assert.IsType<MainActivity>(Device.CurrentActivity);
			Assert.False(File.Exists(recoveryFile));
			Assert.False(File.Exists(audio));
			Assert.False(File.Exists(target));
			FinishActivities();
			File.Delete(mic);
		}
	}
}
