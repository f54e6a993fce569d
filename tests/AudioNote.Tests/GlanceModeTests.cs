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
using AudioNote.Util;
using Xunit;

using static AudioNote.Tests.TestHelpers;

using Activity = Android.App.Activity;

namespace AudioNote.Tests
{
	/// <summary>
	/// Glance mode while recording, the glance chunk colour chosen in the settings, and the annotation
	/// settings opened from glance mode and from the record screen, through the screens as the app joins them. In the microphone collection: the
	/// microphone stand-in's WAV file is a process-wide setting.
	/// </summary>
	[Collection("Microphone")]
	public class GlanceModeTests
	{
		/// <summary>
		/// A finger down and up on a screen whose views take no touch: the activity gets it, as on a device.
		/// </summary>
		static void TapScreen(Activity screen)
		{
			// Both events share the same down time, so they form one gesture, and the up comes 80
			// ms later so it reads as a quick tap. The point (200, 300) only has to land on the
			// screen, because no view there takes the touch.
			long now = System.Environment.TickCount64;
			screen.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, 200, 300, 0));
			screen.DispatchTouchEvent(MotionEvent.Obtain(now, now + 80, MotionEventActions.Up, 200, 300, 0));
		}

		/// <summary>
		/// Picks row <paramref name="row"/> of a list on the screen on top.
		/// </summary>
		static void PickRow(int listId, int row)
		{
			ListView list = Device.CurrentActivity.FindViewById<ListView>(listId);
			// The view is found by its index among the visible children, so row must be on screen.
			// Position and id are both passed as row.
			list.PerformItemClick(list.GetChildAt(row), row, row);
		}

		static T Open<T>(Action open) where T : Activity
		{
			open();
			// Waits up to 20 s for a T to be on top. If it isn't, the activity stack is reported
			// joined with " < ".
			Pump(() => Device.CurrentActivity is T, 20000, () => string.Join(" < ", Device.Activities.Select(a => a.GetType().Name)));
			return (T)Device.CurrentActivity;
		}

		/// <summary>
		/// Writes a 16 kHz mono WAV for the microphone: 600 ms tone bursts, each followed by 400 ms of silence.
		/// </summary>
		static string MakeMicWav(int seconds)
		{
			const int rate = 16000;
			short[] samples = new short[rate * seconds];
			for (int i = 0; i < samples.Length; i++)
			{
				// At 16000 Hz, samples 0–9599 of each second (600 ms) carry a 440 Hz tone at
				// amplitude 10000, and samples 9600–15999 (400 ms) are zero. 20 seconds is 320000
				// samples.
				samples[i] = i % rate < rate * 6 / 10 ? (short)(10000 * Math.Sin(2 * Math.PI * 440 * i / rate)) : (short)0;
			}
			return WriteMicWav(samples, rate);
		}

		[Fact]
		public void GlanceMode_TapBreaksTheSection_DoubleTapColoursInTheChosenColour_SettingsReturnToIt_StopClosesIt()
		{
			string mic = MakeMicWav(20);
			// Set before the app starts, so that the recording started below reads this file.
			SetEnv("ZENREZA_MIC_WAV", mic, 1);
			AppControllerBase app = StartApp();
			Activity main = Device.Launch(typeof(MainActivity));
			// Lets the launch run once. An intro slideshow, if the app shows one, is then on top,
			// and it must be dismissed before the main screen can be driven.
			Pump(() => true);
			if (Device.CurrentActivity is IntroSlideShowActivity intro)
			{
				Open<MainActivity>(() => intro.FindViewById<Button>(Resource.Id.slideOkButton).PerformClick());
			}

			// the glance chunk colour, chosen in the settings from the default template
			var settings = Open<SettingsActivity>(() => Touch(main.FindViewById<Button>(Resource.Id.settingsBtn)));
			Open<GlanceModeColourActivity>(() => settings.FindViewById<Button>(Resource.Id.glanceModeChunkColourButton).PerformClick());
			// Row 3 of the colour list is taken to be entry 3 of the default template's chunk
			// colours, as the assert below expects.
			PickRow(Resource.Id.colourListView, 3);
			Open<SettingsActivity>(Device.Back);
			Open<MainActivity>(Device.Back);
			ColourKeyEntry chosen = Preferences.SharedInstance.ColourTemplates.DefaultTemplate.ChunkColours[3];
			Assert.Equal(chosen.Colour.ToArgb(), Preferences.SharedInstance.ZenrezaRec.GlanceModeChunkColour.Colour.ToArgb());

			// glance mode from the record screen while recording
			RecordActivity record = Open<RecordActivity>(() => Touch(main.FindViewById<RelativeLayout>(Resource.Id.toolbarRecordBtn)));
			// Glance mode is opened only once the recording is running, so that the taps below act
			// on a live recording.
			Pump(() => app.CurrentRecording?.RecordingState == RecordingState.RECORDING);
			ANRecordScreenController recording = app.CurrentRecording;
			IMenuItem glanceItem = record.FindViewById<ActionMenuView>(Resource.Id.actionMenuView).Menu.FindItem(Resource.Id.Action_GlanceMode);
			var glance = Open<GlanceModeActivity>(() => ((Android.Views.MenuItem)glanceItem).PerformClick());
			// Gives the time display time to move off zero before it is checked.
			Wait(1500);
			Assert.Equal("Section 1", glance.FindViewById<TextView>(Resource.Id.sectionNumberTextView).Text);
			Assert.NotEqual("0:00:00", glance.FindViewById<TextView>(Resource.Id.timeDisplayTextView).Text);
			Assert.True(glance.HelpTextVisible);
			LinearLayout indicator = glance.FindViewById<LinearLayout>(Resource.Id.indicatorLinearLayout);
			// No chunk is coloured yet, so the indicator holds no views.
			Assert.Equal(0, indicator.ChildCount);

			TapScreen(glance);
			// The pause keeps this single tap apart from the double tap below, which must colour
			// rather than break.
			Wait(400);
			Assert.Equal(2, recording.Document.Sections.Count);
			Assert.Equal("Section 2", glance.FindViewById<TextView>(Resource.Id.sectionNumberTextView).Text);

			TapScreen(glance);
			TapScreen(glance);
			Wait(400);
			// The double tap did not add a section. It coloured the current chunk with the colour
			// chosen in the settings and added one indicator.
			Assert.Equal(2, recording.Document.Sections.Count);
			Assert.Equal(chosen.Colour.ToArgb(), recording.RecordController.CurrentColour.Colour.ToArgb());
			Assert.Equal(1, indicator.ChildCount);

			// the annotation settings from glance mode: another colour key and glance chunk colour come back to the recording;
			// a call stops the recording meanwhile, and glance mode closes when the user comes back to it
			var annotations = Open<AnnotationSettingsActivity>(() => ((Android.Views.MenuItem)glance.OptionsMenu.FindItem(Resource.Id.buttGlanceModeSettings)).PerformClick());
			// Row 1 of the colour keys list is template 1, and row 0 of the colour list is that
			// key's chunk colour 0; both are checked after the return.
			PickRow(Resource.Id.annotationColourKeysListView, 1);
			Open<GlanceModeColourActivity>(() => annotations.FindViewById<Button>(Resource.Id.annotationGlanceModeColourButton).PerformClick());
			PickRow(Resource.Id.colourListView, 0);
			Open<AnnotationSettingsActivity>(Device.Back);
			var audio = (Android.Media.AudioManager)Application.Context.GetSystemService(Android.Content.Context.AudioService);
			// The recording stops through loss of audio focus while the annotation settings are on
			// top. Glance mode is therefore only closed when the user comes back to it.
			audio.TakeFocus(Android.Media.AudioFocus.Loss);
			Pump(() => recording.RecordingState == RecordingState.STOPPED);
			Open<RecordActivity>(Device.Back);
			Assert.DoesNotContain(glance, Device.Activities);
			ColourKey lecture = Preferences.SharedInstance.ColourTemplates[1];
			Assert.Equal(lecture.Name, recording.Document.ColourKey.Name);
			Assert.Equal(lecture.ChunkColours[0].Colour.ToArgb(), recording.GlanceModeChunkColour.Colour.ToArgb());

			// the annotation settings from the record screen: its colour list shows the new colour key's colours
			IMenuItem annotationsItem = record.FindViewById<ActionMenuView>(Resource.Id.actionMenuView).Menu.FindItem(Resource.Id.Action_Annotations);
			Open<AnnotationSettingsActivity>(() => ((Android.Views.MenuItem)annotationsItem).PerformClick());
			PickRow(Resource.Id.annotationColourKeysListView, 2);
			Open<RecordActivity>(Device.Back);
			ColourKey meeting = Preferences.SharedInstance.ColourTemplates[2];
			// The tags list has one row per chunk colour plus one per section background colour of
			// the key picked here, template 2.
			Assert.Equal(meeting.ChunkColours.Count + meeting.SectionBGColours.Count, record.FindViewById<ListView>(Resource.Id.RightPane_Tags_ListView).Count);

			// The first back goes to the finish screen, and the second leaves it. The wait ends
			// once no recording is current, and only then is the microphone file deleted.
			Open<FinishRecordingActivity>(Device.Back);
			Device.Back();
			Pump(() => app.CurrentRecording == null);
			FinishActivities();
			File.Delete(mic);
		}
	}
}
