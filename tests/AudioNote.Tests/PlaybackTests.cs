/*
 * SaveRecording writes a three-second, four-chunk document straight into the recordings folder,
 * and OpenFromList opens it by tapping its row on the main screen. Each test then drives the
 * DocumentPlayer through toolbar items, media keys, Seek or an audio-focus loss, and checks its
 * State and Position. Close backs out of the record screen and finishes every activity, so the
 * next test starts on an empty activity stack. Expected positions are computed from the same
 * constants that shape the samples.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AudioNote.Controller;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Platform.Droid;
using AudioNote.Platform.Droid.Activities;
using AudioNote.Platform.Droid.View.Mobile.Window;
using AudioNote.Util;
using Xunit;

using static AudioNote.Tests.TestHelpers;

using Activity = Android.App.Activity;

namespace AudioNote.Tests
{
	/// <summary>
	/// Opening a saved recording from the recordings list and playing it on the record screen, through the started
	/// app as the host drives it. In the microphone collection: other tests there record and play through the same
	/// native library and audio focus.
	/// </summary>
	[Collection("Microphone")]
	public class PlaybackTests
	{
		const int Rate = 16000;
		/// <summary>
		/// Each chunk is 750 ms: 100 ms lead, 500 ms speech, and 150 ms trailing (750 - 100 - 500).
		/// Chunk k therefore starts at k * 750 ms, and its speech starts at k * 750 + 100 ms.
		/// </summary>
		const int ChunkMs = 750;
		const int LeadingMs = 100;
		const int SpeechMs = 500;

		/// <summary>
		/// Saves, with the app's document writer, a recording of two sections of two chunks (a 1 kHz tone in each chunk's
		/// speech) into the recordings folder.
		/// </summary>
		static string SaveRecording(AppControllerBase app, string title)
		{
			// 16000 * 4 * 750 / 1000 = 48000 samples, which is 3 s.
			short[] samples = new short[Rate * 4 * ChunkMs / 1000];
			for (int i = 0; i < samples.Length; i++)
			{
				// The sample's millisecond within its chunk; for example, i = 20000 is at 1250 ms,
				// which is 500 ms into the second chunk and so inside its speech (100 to 600).
				int inChunkMs = i * 1000 / Rate % ChunkMs;
				samples[i] = inChunkMs >= LeadingMs && inChunkMs < LeadingMs + SpeechMs ? (short)(10000 * Math.Sin(2 * Math.PI * 1000 * i / Rate)) : (short)0;
			}
			// The WAV is written to a temporary name the store supplies and then wrapped as the
			// document's embedded audio.
			string temp = EmbeddedAudioStore.GetTemporaryFileName(AudioFormat.WAV);
			WriteMicWav(samples, Rate, temp);
			var store = EmbeddedAudioStore.FromTemporaryFile("Recording.wav", temp, AudioFormat.WAV);
			var doc = new Document();
			doc.Metadata.Title = title;
			for (int c = 0; c < 4; c++)
			{
				// A section is added at c = 0 and c = 2, so c / 2 places chunks 0 and 1 in the
				// first section and chunks 2 and 3 in the second.
				if (c % 2 == 0)
				{
					doc.Sections.Add(new Section());
				}
				// The segments are contiguous: chunk c starts at c * 750 ms.
				var segment = new AudioSegmentRef(store, TimeUnit.FromMilliseconds(c * ChunkMs), TimeUnit.FromMilliseconds(ChunkMs));
				doc.Sections[c / 2].Chunks.Add(new Chunk(segment, TimeUnit.FromMilliseconds(LeadingMs), TimeUnit.FromMilliseconds(SpeechMs),
					TimeUnit.FromMilliseconds(ChunkMs - LeadingMs - SpeechMs)));
			}
			// The title becomes the file name, which is the text OpenFromList looks for in the
			// list.
			string path = Path.Combine(app.DocFileMgr.SavedDocsDir, title + AppControllerBase.RecordDocumentFormat.Extension);
			WriteDocument(doc, path);
			return path;
		}

		/// <summary>
		/// Starts on the recordings list and taps the recording's row, as the user does; returns the session the record screen shows.
		/// </summary>
		static ANRecordScreenController OpenFromList(AppControllerBase app, string title)
		{
			Activity main = Device.Launch(typeof(MainActivity));
			Pump(() => true);
			ListView list = main.FindViewById<ListView>(Resource.Id.fileManListView);
			// Single throws unless exactly one row has both the title and an info button, which is
			// why callers give each title a random suffix.
			int row = Enumerable.Range(0, list.ChildCount).Single(i => list.GetChildAt(i).FindViewById<TextView>(Resource.Id.title)?.Text == title
				&& list.GetChildAt(i).FindViewById(Resource.Id.info_button) != null);
			list.PerformItemClick(list.GetChildAt(row), row, list.GetItemIdAtPosition(row));
			// The method waits until the record screen is current and the session has its
			// RecordingScreen.
			Pump(() => Device.CurrentActivity is RecordActivity && app.CurrentRecording?.RecordingScreen != null);
			return app.CurrentRecording;
		}

		static void PressMenu(int itemId)
		{
			ActionMenuView bar = Device.CurrentActivity.FindViewById<ActionMenuView>(Resource.Id.actionMenuView);
			// The item must be enabled, so clicking a disabled item fails the test instead of
			// passing silently.
			Assert.True(bar.Menu.FindItem(itemId).IsEnabled);
			((MenuItem)bar.Menu.FindItem(itemId)).PerformClick();
		}

		/// <summary>
		/// Leaves the record screen with the back key and finishes the list (and the tour a first start shows on it).
		/// </summary>
		static void Close(AppControllerBase app)
		{
			Activity screen = Device.CurrentActivity;
			screen.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
			// Key up is sent only when key down has not already finished the screen.
			if (!screen.IsFinishing)
			{
				screen.OnKeyUp(Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back));
			}
			Pump(() => app.CurrentRecording == null && !Device.Activities.Any(a => a is RecordActivity));
			// The list is copied in reverse, so the topmost activity finishes first and the loop
			// is not thrown off as activities leave the list.
			foreach (Activity activity in Device.Activities.Reverse().ToList())
			{
				activity.Finish();
			}
			Pump(() => Device.Activities.Count == 0);
		}

		[Fact]
		public void TapTheRow_RecordScreenInPlaybackModeShowsTheSectionsAndPlaysToTheEnd()
		{
			AppControllerBase app = StartApp();
			string title = "Seminar " + Guid.NewGuid().ToString("N").Substring(0, 8);
			string path = SaveRecording(app, title);

			ANRecordScreenController recording = OpenFromList(app, title);

			Assert.True(recording.IsInPlaybackMode);
			Assert.Equal(path, recording.DocFilePath);
			var sections = recording.AudioView.SectionElements.Select(s => (SectionElement)s.View).ToList();
			// Each section view holds two ChunkElement children.
			Assert.Equal(new[] { 2, 2 }, sections.Select(s => Enumerable.Range(0, s.ChildCount).Count(i => s.GetChildAt(i) is ChunkElement)));
			// The player's effects read the shared preferences object itself.
			Assert.Same(Preferences.SharedInstance.PlaybackEffectsPrefs, recording.DocPlayer.PlaybackEffects.Preferences);

			TextView time = Device.CurrentActivity.FindViewById<TextView>(Resource.Id.MainActivityTimeDisplay);
			var times = new List<string>();
			// The time display is recorded at every position update; Distinct then drops the
			// repeats.
			recording.DocPlayer.PositionUpdated += (s, e) => times.Add(time.Text);
			PressMenu(Resource.Id.Action_PlayPause);
			Assert.Equal(PlaybackState.PLAYING, recording.DocPlayer.State);
			Pump(() => recording.DocPlayer.State == PlaybackState.STOPPED);

			// Playback stops at the end: 4 * 750 = 3000 ms.
			Assert.Equal(4 * ChunkMs, recording.DocPlayer.Position.Milliseconds);
			// The h:mm:ss display passes through each whole second of the 3 s recording.
			Assert.Equal(new[] { "0:00:00", "0:00:01", "0:00:02", "0:00:03" }, times.Distinct());
			Close(app);
		}

		[Fact]
		public void MediaKeys_NextSkipsToTheNextChunksSpeech_PreviousInItsFirstSecondGoesBackAChunk_PauseStops()
		{
			AppControllerBase app = StartApp();
			string title = "Lesson " + Guid.NewGuid().ToString("N").Substring(0, 8);
			SaveRecording(app, title);
			ANRecordScreenController recording = OpenFromList(app, title);
			DocumentPlayer player = recording.DocPlayer;

			PressMenu(Resource.Id.Action_PlayPause);
			// The wait ends once playback is inside the first chunk's speech.
			Pump(() => player.Position.Milliseconds > LeadingMs + 50);
			Assert.True(Device.MediaKey(Keycode.MediaNext));
			Pump(() => player.Position.Milliseconds >= ChunkMs);
			// Next jumps to the second chunk's speech at 750 + 100 = 850 ms; the 300 ms margin
			// allows for playback continuing before the check.
			Assert.InRange(player.Position.Milliseconds, ChunkMs + LeadingMs, ChunkMs + LeadingMs + 300);

			Assert.True(Device.MediaKey(Keycode.MediaPrevious));
			Pump(() => player.Position.Milliseconds < ChunkMs);
			// Pressed within a second of that jump, Previous goes back a chunk to the first
			// chunk's speech at 100 ms.
			Assert.InRange(player.Position.Milliseconds, LeadingMs, LeadingMs + 300);

			Assert.True(Device.MediaKey(Keycode.MediaPause));
			Assert.Equal(PlaybackState.STOPPED, player.State);
			Close(app);
		}

		[Fact]
		public void SkipForwardsInTheLastChunk_GoesToTheRecordingsEnd()
		{
			AppControllerBase app = StartApp();
			string title = "Talk " + Guid.NewGuid().ToString("N").Substring(0, 8);
			SaveRecording(app, title);
			DocumentPlayer player = OpenFromList(app, title).DocPlayer;

			PressMenu(Resource.Id.Action_PlayPause);
			// 3 * 750 + 100 + 100 = 2450 ms is inside the last chunk's speech, so there is no next
			// chunk and skipping forwards goes to the end at 3000 ms.
			player.Seek(TimeUnit.FromMilliseconds(3 * ChunkMs + LeadingMs + 100));
			PressMenu(Resource.Id.Action_SkipForwards);

			Assert.Equal(4 * ChunkMs, player.Position.Milliseconds);
			Close(app);
		}

		[Fact]
		public void AudioFocusLostWhilePlaying_PlaybackStops_AndPlayGoesOnFromThere()
		{
			AppControllerBase app = StartApp();
			string title = "Workshop " + Guid.NewGuid().ToString("N").Substring(0, 8);
			SaveRecording(app, title);
			ANRecordScreenController recording = OpenFromList(app, title);
			DocumentPlayer player = recording.DocPlayer;
			var audio = (AudioManager)Application.Context.GetSystemService(Context.AudioService);

			PressMenu(Resource.Id.Action_PlayPause);
			Pump(() => player.Position.Milliseconds >= 1000);
			// A transient loss of audio focus is given away while playback is past 1000 ms.
			audio.TakeFocus(AudioFocus.LossTransient);
			Pump(() => true);

			Assert.Equal(PlaybackState.STOPPED, player.State);
			int stoppedAt = player.Position.Milliseconds;
			Assert.InRange(stoppedAt, 1000, 2000);
			PressMenu(Resource.Id.Action_PlayPause);
			Assert.Equal(PlaybackState.PLAYING, player.State);
			// Play resumes within 100 ms of where the focus loss stopped it.
			Assert.InRange(player.Position.Milliseconds, stoppedAt, stoppedAt + 100);
			Close(app);
		}
	}
}
