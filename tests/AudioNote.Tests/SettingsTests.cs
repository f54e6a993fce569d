using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AudioNote.Controller;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Platform.Droid;
using AudioNote.Platform.Droid.Activities;
using AudioNote.Util;
using Xunit;

using static AudioNote.Tests.TestHelpers;
using Activity = Android.App.Activity;
using Switch = Android.Widget.Switch;

namespace AudioNote.Tests
{
	/// <summary>
	/// The settings screen and the screens it opens, from the main screen as the host plays them. They share the
	/// device's UI loop and activities with the other screen tests, so they run in their collection, one at a time;
	/// each puts back the preferences it changed.
	/// </summary>
	[Collection("Microphone")]
	public class SettingsTests
	{
		[Fact]
		public void NoiseCancellationSwitchedOff_StillOffAfterARestart()
		{
			OpenSettings();
			var noiseSwitch = (Switch)View("noiseCancellationSwitch");
			bool before = noiseSwitch.Checked;
			try
			{
				if (noiseSwitch.Checked)
				{
					noiseSwitch.PerformClick();
				}
				// Leaving the settings screen saves the preferences. The reload below reads what
				// was saved.
				Device.Back();
				Device.RunUiLoop(true);

				// The next start of the app loads the saved preferences.
				var restarted = new Preferences();
				Assert.True(restarted.Load());
				Assert.False(restarted.PlaybackEffectsPrefs.EnableNoiseCancellation);
			}
			finally
			{
				// The earlier value is put back and saved so later tests load what they had.
				Preferences.SharedInstance.PlaybackEffectsPrefs.EnableNoiseCancellation = before;
				Preferences.SharedInstance.Save();
				CloseAll();
			}
		}

		[Fact]
		public void ColourKeyRenamedGivenAColourAndOneDraggedOff_ListShowsItAndItIsSaved()
		{
			string name = "Key " + Guid.NewGuid().ToString("N").Substring(0, 6);
			try
			{
				OpenEditor(0);
				((EditText)View("colourTemplateNameEditText")).Text = name;
				var colours = (ListView)View("colourTemplateColoursListView");
				// The row after the last colour adds a colour. For example, with 3 colours it is
				// row 3.
				int newColourRow = Preferences.SharedInstance.ColourTemplates[0].ChunkColours.Count;
				TapRow(colours, newColourRow);
				Android.Views.View entryEditor = Device.Dialogs.Last().ContentView;
				entryEditor.FindViewById<EditText>(Resource.Id.colourEntryLabelEditText).Text = "Later";
				entryEditor.FindViewById<LinearLayout>(Resource.Id.colourEntryPaletteLayout).GetChildAt(0).PerformClick();
				// Read before the drag, since removing it moves another colour to index 0.
				string removed = Preferences.SharedInstance.ColourTemplates[0].ChunkColours[0].Label;
				// A long click starts the drag, and the drop onto the remove target takes the
				// colour off.
				colours.PerformItemLongClick(colours.GetChildAt(0), 0, 0);
				View("colourTemplateRemoveDropTarget").DropDrag(10, 10);
				// Back from the editor keeps the edits and returns to the key list.
				Device.Back();
				Device.RunUiLoop(true);

				Assert.IsType<ColourTemplatesActivity>(Device.CurrentActivity);
				var templates = (ListView)View("colourTemplatesListView");
				Assert.Equal(name, templates.GetChildAt(0).FindViewById<TextView>(Resource.Id.templateHeading).Text);

				// Another key made the default by dragging the switch's thumb: the switch changes without a click.
				TapRow(templates, 1);
				((Switch)View("colourTemplateDefaultSwitch")).Checked = true;
				Device.Back();
				Device.RunUiLoop(true);
				// The key in row 1 is expected to be the one named Lecture.
				Assert.Equal("Lecture", Preferences.SharedInstance.ColourTemplates.DefaultTemplate.Name);
				// Two backs: key list to settings, then settings to the main screen.
				Device.Back();
				Device.Back();
				Device.RunUiLoop(true);

				var restarted = new Preferences();
				restarted.Load();
				Assert.Equal(name, restarted.ColourTemplates[0].Name);
				Assert.Equal("Later", restarted.ColourTemplates[0].ChunkColours.Last().Label);
				Assert.DoesNotContain(restarted.ColourTemplates[0].ChunkColours, c => c.Label == removed);
			}
			finally
			{
				// The colour keys are reset and saved so later tests see the original set.
				Preferences.SharedInstance.ResetColourTemplates(true);
				Preferences.SharedInstance.Save();
				CloseAll();
			}
		}

		[Fact]
		public void RecordingQualityHQChosen_TheNextRecordingIsSavedAsOpusAtItsBitrate()
		{
			string title = "Quality " + Guid.NewGuid().ToString("N").Substring(0, 8);
			AppControllerBase app = null;
			try
			{
				OpenSettings();
				View("recordingQualityRow").PerformClick();
				Device.RunUiLoop(true);
				// Row 3 is HQ, as the settings row shows next.
				TapRow((ListView)View("recQualityListView"), 3);
				Device.Back();
				Device.RunUiLoop(true);
				Assert.Equal("HQ", ((TextView)View("recordingQualityTextView")).Text);
				Device.Back();
				Device.RunUiLoop(true);

				app = AppControllerBase.SharedInstance;
				app.StartNewRecording();
				Pump(() => app.CurrentRecording?.RecordingState == RecordingState.RECORDING);
				// About 3 s of audio, enough to measure the bitrate.
				Wait(3000);
				var audio = (EmbeddedAudioStore)ReadDocument(StopAndSave(app, app.CurrentRecording, title)).GetAudioStores().Single();

				// the saved recording's audio: Ogg Opus, about 48 Kbps (give or take the container)
				byte[] ogg = File.ReadAllBytes(audio.TempFilePath);
				Assert.Equal(AudioFormat.OPUS, audio.Format);
				// An Ogg page begins with "OggS". The first page's header is 27 bytes plus one
				// segment-table byte, so OpusHead starts at byte 28.
				Assert.Equal("OggS", System.Text.Encoding.ASCII.GetString(ogg, 0, 4));
				Assert.Equal("OpusHead", System.Text.Encoding.ASCII.GetString(ogg, 28, 8));
				// Bits divided by whole seconds (integer division). For example, 3 s at 48 Kbps is
				// about 18000 bytes, and the accepted range is 45600 to 55200.
				Assert.InRange(ogg.Length * 8 / AudioFileProcessor.GetFileDuration(audio).Seconds, 48000 * 0.95, 48000 * 1.15);
			}
			finally
			{
				Preferences.SharedInstance.RecordSettings = AudioSettings.DefaultSettings;
				Preferences.SharedInstance.Save();
				CloseAll();
				if (app != null)
				{
					// The saved recording is removed by the same name that StopAndSave built.
					File.Delete(Path.Combine(app.DocFileMgr.SavedDocsDir, title + AppControllerBase.RecordDocumentFormat.Extension));
				}
			}
		}

		/// <summary>
		/// Starts the app's process as the host does (once), opens the main screen (without an interrupted recording
		/// that would open over it, or the first launch's slide show) and taps its Settings button.
		/// </summary>
		static void OpenSettings()
		{
			Looper.Prepare();
			if (!(Device.Application is MainApplication))
			{
				Device.StartApplication(typeof(MainApplication));
			}
			// Screens earlier tests left open are closed before the main screen is launched.
			CloseAll();
			string recoveryFile = AppControllerBase.SharedInstance.TryGetRecoveryFilePath();
			if (recoveryFile != null)
			{
				File.Delete(recoveryFile);
			}
			Activity main = Device.Launch(typeof(MainActivity));
			Device.RunUiLoop(true);
			// A first launch's intro slide show opens over it.
			foreach (Activity above in Device.Activities.SkipWhile(a => a != main).Skip(1).Reverse().ToList())
			{
				above.Finish();
			}
			Device.RunUiLoop(true);
			// The main screen's toolbar buttons act on the touch's lift.
			Android.Views.View settingsBtn = View("settingsBtn");
			settingsBtn.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 10, 10, 0));
			settingsBtn.DispatchTouchEvent(MotionEvent.Obtain(0, 80, MotionEventActions.Up, 10, 10, 0));
			Device.RunUiLoop(true);
			Assert.IsType<SettingsActivity>(Device.CurrentActivity);
		}

		/// <summary>
		/// Opens the colour key list from the settings and taps the key in row <paramref name="row"/>.
		/// </summary>
		static void OpenEditor(int row)
		{
			OpenSettings();
			View("editColourTemplatesButton").PerformClick();
			Device.RunUiLoop(true);
			TapRow((ListView)View("colourTemplatesListView"), row);
			Assert.IsType<EditColourTemplateActivity>(Device.CurrentActivity);
		}

		static void TapRow(ListView list, int row)
		{
			// GetChildAt(row) takes the row's view directly, so the row must be on screen with row
			// 0 first.
			list.PerformItemClick(list.GetChildAt(row), row, list.GetItemIdAtPosition(row));
			Device.RunUiLoop(true);
		}

		static void CloseAll()
		{
			foreach (Activity activity in Device.Activities.Reverse().ToList())
			{
				activity.Finish();
			}
			Device.RunUiLoop(true);
		}

		static Android.Views.View View(string idName)
		{
			// Ids are looked up by name at run time, on whichever screen is on top.
			int id = Android.Content.Res.ResourceTable.GetIdentifier(idName, "id");
			return Device.CurrentActivity.FindViewById(id);
		}
	}
}
