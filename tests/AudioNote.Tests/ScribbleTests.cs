/*
 * Exercises the scribble editor on a section image during a live recording. The test sets an
 * environment variable to a generated WAV path, starts a recording, picks an image for the
 * section, and opens the editor from the image pane. It then draws through synthetic touch strokes
 * and menu items and checks the section's Scribble model after each tool. Finally it goes back,
 * saves, reopens the saved file and compares what was kept. The helpers feed motion events, send
 * the Back key, and click menu items only if they are enabled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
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
using AudioNote.Platform.Droid.Controls;
using Xunit;

using static AudioNote.Tests.TestHelpers;

using Activity = Android.App.Activity;

namespace AudioNote.Tests
{
	/// <summary>
	/// Scribble on a section's image: the scribble editor started from the record screen's image pane while
	/// recording, driven as the host drives it (finger strokes as motion events, toolbar and menu items, the pin's text
	/// field), the recording saved and read back.
	/// </summary>
	[Collection("Microphone")]
	public class ScribbleTests
	{
		/// <summary>
		/// The key up is sent only if the key down did not already start finishing the activity.
		/// </summary>
		static void Back()
		{
			Activity activity = Device.CurrentActivity;
			activity.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
			if (!activity.IsFinishing)
			{
				activity.OnKeyUp(Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back));
			}
			Pump(() => true);
		}

		/// <summary>A finger stroke: down at the first point, moves, up at the last.</summary>
		static void Stroke(Android.Views.View view, params float[] xy)
		{
			// With n points, n+1 events are sent, 20 ms apart. Three points give Down p0, Move p1,
			// Move p2, Up p2. A single point gives Down p0 then Up p0, which is a tap.
			int n = xy.Length / 2;
			for (int i = 0; i <= n; i++)
			{
				int p = Math.Min(i, n - 1) * 2;
				var action = i == 0 ? MotionEventActions.Down : i == n ? MotionEventActions.Up : MotionEventActions.Move;
				view.DispatchTouchEvent(MotionEvent.Obtain(0, i * 20, action, xy[p], xy[p + 1], 0));
			}
			Pump(() => true);
		}

		static IMenuItem Item(Activity screen, int menuViewId, int itemId)
		{
			return screen.FindViewById<ActionMenuView>(menuViewId).Menu.FindItem(itemId);
		}

		static void Choose(IMenuItem item)
		{
			// Clicking a disabled item fails the test instead of being silently ignored.
			Assert.True(item.IsEnabled);
			((Android.Views.MenuItem)item).PerformClick();
			Pump(() => true);
		}

		static string MakeMicWav()
		{
			// The samples come in twenty blocks of 16000. In each block, the first 9600 samples
			// are a sine of amplitude 10000 and the remaining 6400 are zero.
			return WriteMicWav(Enumerable.Range(0, 16000 * 20).Select(i => (short)(i % 16000 < 9600 ? 10000 * Math.Sin(i * 0.4) : 0)).ToArray(), 16000);
		}

		[Fact]
		public void Scribble_PenHighlighterPinEraserGridUndo_BackKeepsItInTheSectionSavedAndShownOnOpening()
		{
			string png = Path.Combine(Path.GetTempPath(), "an-scribble-" + Guid.NewGuid().ToString("N") + ".png");
			File.WriteAllBytes(png, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 1, 0x40, 0, 0, 0, 0xF0, 8, 2, 0, 0, 0 });
			// The variable holds the generated WAV's path for the whole test; finally clears it to
			// an empty string.
			SetEnv("ZENREZA_MIC_WAV", MakeMicWav(), 1);
			try
			{
				if (AppControllerBase.SharedInstance == null)
				{
					Device.StartApplication(typeof(MainApplication));
				}
				AppControllerBase app = AppControllerBase.SharedInstance;
				string title = "Scribble " + Guid.NewGuid().ToString("N").Substring(0, 8);
				app.StartNewRecording();
				// The editor is opened only once the recording is actually in the RECORDING state
				// with its screen on top.
				Pump(() => app.CurrentRecording?.RecordingState == RecordingState.RECORDING && Device.CurrentActivity is RecordActivity);
				ANRecordScreenController recording = app.CurrentRecording;
				Activity record = Device.CurrentActivity;

				// the section's image, picked from the library
				recording.AddImageBtn.PerformAction();
				Pump(() => Device.Dialogs.Count > 0);
				var alert = (AlertDialog)Device.Dialogs.Last();
				// The image source dialog's button is found by its "Library" label, not by a fixed
				// button index.
				alert.PressButton(alert.Buttons.Single(b => b.Value == "Library").Key);
				Pump(() => true);
				// The file path is handed back as the answer to the app's pending pick request.
				// The assertion expects the call to return null.
				Assert.Null(Device.AnswerRequest(png));
				Pump(() => true);
				Section section = recording.Document.Sections.Last();
				Assert.True(section.HasImage);

				record.FindViewById(Resource.Id.ImagePaneScribbleImg).PerformClick();
				Pump(() => Device.CurrentActivity is ScribbleActivity);
				Activity editor = Device.CurrentActivity;
				var view = editor.FindViewById<ScribbleView>(Resource.Id.scribbleScribbleView);
				IMenuItem undo = editor.OptionsMenu.FindItem(Resource.Id.scribbleEditorMenuUndo);
				IMenuItem redo = editor.OptionsMenu.FindItem(Resource.Id.scribbleEditorMenuRedo);
				Assert.False(undo.IsEnabled);
				Assert.False(redo.IsEnabled);

				// pen: two strokes, the second after the size slider and the colour picker changed
				Stroke(view, 40, 40, 90, 70, 140, 100);
				editor.FindViewById<SeekBar>(Resource.Id.scribbleSizeSlider).DragTo(50);
				var colours = editor.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.scribbleColourPicker);
				colours.GetChildAt(2).PerformClick();
				// This second stroke is drawn after the slider and colour changes. Its instrument
				// must differ from the first stroke's: a bigger size and another colour.
				Stroke(view, 40, 300, 140, 320, 240, 340);
				Assert.True(undo.IsEnabled);

				// highlighter: one stroke
				Choose(Item(editor, Resource.Id.actionMenuView, Resource.Id.scribbleMenuHighlighter));
				Stroke(view, 40, 500, 300, 500);

				// pin: placed, its text typed and done
				Choose(Item(editor, Resource.Id.actionMenuView, Resource.Id.scribbleMenuPin));
				// A single point makes the stroke a tap, which places the pin.
				Stroke(view, 200, 200);
				var pinText = editor.FindViewById<EditText>(Resource.Id.pinText);
				pinText.Text = "Wave equation";
				pinText.OnEditorAction(Android.Views.InputMethods.ImeAction.Done);
				Pump(() => true);

				Scribble scribble = section.Scribble;
				// Pins are kept apart from Paths, so the two pen strokes and the highlighter make
				// three paths.
				Assert.Equal(3, scribble.Paths.Count);
				AttributedPath[] pens = scribble.Paths.Take(2).ToArray();
				Assert.All(pens, p => Assert.IsType<PenScribbleInstrument>(p.DrawingInstrument));
				Assert.True(pens[1].DrawingInstrument.Size > pens[0].DrawingInstrument.Size);
				Assert.NotEqual(pens[0].DrawingInstrument.Colour, pens[1].DrawingInstrument.Colour);
				Assert.IsType<HighlighterScribbleInstrument>(scribble.Paths[2].DrawingInstrument);
				AttributedPath pin = Assert.Single(scribble.Pins);
				// Confirming the pin's text appends a numbered line to the section's notes and
				// links the pin to that line.
				Assert.EndsWith("1. Wave equation", section.NotesText.PlainText);
				Assert.NotNull(pin.Link);
				Assert.Contains(section.GetLinkedNotesText(pin.Link), l => l.Link == pin.Link);

				// eraser: erases the first pen stroke
				Choose(Item(editor, Resource.Id.actionMenuView, Resource.Id.scribbleMenuEraser));
				// The eraser taps (90,70), the middle point of the first pen stroke, so only that
				// stroke is removed.
				Stroke(view, 90, 70, 90, 70);
				Assert.Equal(2, scribble.Paths.Count);
				Assert.DoesNotContain(pens[0], scribble.Paths);

				// grid toggles on and off
				Choose(Item(editor, Resource.Id.actionMenuView, Resource.Id.scribbleMenuGrid));
				Assert.True(view.Controller.GridLinesVisible);
				Choose(Item(editor, Resource.Id.actionMenuView, Resource.Id.scribbleMenuGrid));
				Assert.False(view.Controller.GridLinesVisible);

				// undo brings the erased stroke back, redo erases it again
				Choose(undo);
				Assert.Contains(pens[0], scribble.Paths);
				Assert.True(redo.IsEnabled);
				Choose(redo);
				Assert.DoesNotContain(pens[0], scribble.Paths);
				// After the single undo is redone, nothing is left to redo, so redo is disabled
				// again.
				Assert.False(redo.IsEnabled);

				// a second pin whose text is still being typed when back is pressed: the text goes to the notes all the same
				Choose(Item(editor, Resource.Id.actionMenuView, Resource.Id.scribbleMenuPin));
				Stroke(view, 260, 420);
				pinText.Text = "Boundary";
				Back();
				Pump(() => Device.CurrentActivity is RecordActivity);
				Assert.Equal(2, scribble.Pins.Count);
				// Text still being typed when Back is pressed is stored as the second numbered
				// note.
				Assert.EndsWith("1. Wave equation\n2. Boundary", section.NotesText.PlainText);
				var thumbnail = record.FindViewById<ScribbleView>(Resource.Id.ImagePaneScribbleImg);
				Assert.Same(section.Scribble, thumbnail.Controller.Scribble);
				// The thumbnail shares the section's Scribble. Its four renderers are the two
				// remaining paths plus the two pins.
				Assert.Equal(4, thumbnail.Controller.PathRenderers.Count);

				string saved = StopAndSave(app, recording, title);
				app.OpenRecording(saved, true, false, false, null);
				Pump(() => Device.CurrentActivity is RecordActivity && app.CurrentRecording?.Window != null);
				Scribble reopened = app.CurrentRecording.Document.Sections.Last().Scribble;
				Assert.Equal(2, reopened.Paths.Count);
				Assert.IsType<PenScribbleInstrument>(reopened.Paths[0].DrawingInstrument);
				// After reopening, the pen path that remains is the second stroke, so its size and
				// colour are compared with pens[1]. Colours are compared as ARGB values.
				Assert.Equal(pens[1].DrawingInstrument.Size, reopened.Paths[0].DrawingInstrument.Size);
				Assert.Equal(pens[1].DrawingInstrument.Colour.ToArgb(), reopened.Paths[0].DrawingInstrument.Colour.ToArgb());
				Assert.IsType<HighlighterScribbleInstrument>(reopened.Paths[1].DrawingInstrument);
				// The saved pins keep their number as their text; the typed words live in the
				// notes.
				Assert.Equal(new[] { "1", "2" }, reopened.Pins.Select(p => ((PinScribbleInstrument)p.DrawingInstrument).Text));
				thumbnail = Device.CurrentActivity.FindViewById<ScribbleView>(Resource.Id.ImagePaneScribbleImg);
				Assert.Same(reopened, thumbnail.Controller.Scribble);
				Assert.Equal(4, thumbnail.Controller.PathRenderers.Count);
				Back();
				Pump(() => app.CurrentRecording == null);
			}
			finally
			{
				SetEnv("ZENREZA_MIC_WAV", "", 1);
				// Every activity still open is finished, top first, so a failure leaves no screen
				// for the next test.
				foreach (Activity activity in Device.Activities.Reverse().ToList())
				{
					activity.Finish();
				}
				Pump(() => true);
			}
		}
	}
}
