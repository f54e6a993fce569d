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
using AudioNote.Controller;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Platform.Droid;
using AudioNote.Platform.Droid.Activities;
using Xunit;

using Activity = Android.App.Activity;

namespace AudioNote.Tests
{
	/// <summary>
	/// What the tests share to drive the app as the device does: the app's start, the UI loop, the microphone
	/// stand-in's WAV file and the recordings' files. The test classes take it in with <c>using static</c>.
	/// </summary>
	static class TestHelpers
	{
		/// <summary>
		/// A finger down and up on a view, as the touch screen delivers it.
		/// </summary>
		public static void Touch(Android.Views.View view)
		{
			// Down time and down event time are equal; the up comes 80 ms later, a short tap.
			long now = System.Environment.TickCount64;
			view.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, 1, 1, 0));
			view.DispatchTouchEvent(MotionEvent.Obtain(now, now + 80, MotionEventActions.Up, 1, 1, 0));
		}

		// The native library reads the process environment; Environment.SetEnvironmentVariable keeps its own copy.
		[DllImport("libc", EntryPoint = "setenv")]
		internal static extern int SetEnv(string name, string value, int overwrite);

		/// <summary>
		/// Removes the variable from the process environment.
		/// </summary>
		[DllImport("libc", EntryPoint = "unsetenv")]
		internal static extern int UnsetEnv(string name);

		/// <summary>
		/// Starts the app's process once, as the system does before its first activity.
		/// </summary>
		internal static AppControllerBase StartApp()
		{
			if (AppControllerBase.SharedInstance == null)
			{
				Device.StartApplication(typeof(MainApplication));
			}
			// One turn of the loop runs even after an earlier start, so what the start posted has
			// run.
			Pump(() => true);
			return AppControllerBase.SharedInstance;
		}

		/// <summary>
		/// Runs the UI loop (timers and the background work post to it) at least once, until <paramref name="done"/>;
		/// a time-out says what <paramref name="state"/> gives.
		/// </summary>
		internal static void Pump(Func<bool> done, int timeoutMs = 20000, Func<string> state = null)
		{
			var clock = Stopwatch.StartNew();
			do
			{
				// The time-out is checked before each turn, default 20 s. The loop runs at least
				// once, so Pump(() => true) is a single turn.
				Assert.True(clock.ElapsedMilliseconds < timeoutMs, "timed out " + state?.Invoke());
				Looper.MainLooper.RunPending();
				// The 10 ms sleep gives background threads time to post to the loop.
				Thread.Sleep(10);
			}
			while (!done());
		}

		/// <summary>
		/// Runs the UI loop for <paramref name="ms"/> milliseconds.
		/// </summary>
		internal static void Wait(int ms)
		{
			var clock = Stopwatch.StartNew();
			Pump(() => clock.ElapsedMilliseconds >= ms);
		}

		/// <summary>
		/// The back key pressed and let go on the screen on top, as the device delivers it.
		/// </summary>
		internal static void Back()
		{
			Activity activity = Device.CurrentActivity;
			activity.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
			// If the key down already finished the screen, no key up is sent to it.
			if (!activity.IsFinishing)
			{
				activity.OnKeyUp(Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back));
			}
		}

		/// <summary>
		/// Stops the recording and saves it under <paramref name="title"/> from the finish screen; returns the saved file.
		/// </summary>
		internal static string StopAndSave(AppControllerBase app, ANRecordScreenController recording, string title)
		{
			recording.StopBtn.PerformAction();
			Pump(() => Device.CurrentActivity is FinishRecordingActivity);
			// The title is typed on the finish screen, and back then saves under it.
			Device.CurrentActivity.FindViewById<EditText>(Resource.Id.NoteTitleEditText).Text = title;
			Back();
			// CurrentRecording becomes null once the save is done.
			Pump(() => app.CurrentRecording == null);
			return Path.Combine(app.DocFileMgr.SavedDocsDir, title + AppControllerBase.RecordDocumentFormat.Extension);
		}

		/// <summary>
		/// Opens the main screen (the app's first screen behind the licence check); a first launch's intro slide show on
		/// top of it is closed.
		/// </summary>
		internal static MainActivity ShowMainScreen()
		{
			var main = (MainActivity)Device.Launch(typeof(MainActivity));
			Pump(() => true);
			// A first launch's intro slide show opens above the main screen. Those screens are
			// finished top first.
			foreach (Activity above in Device.Activities.SkipWhile(a => a != main).Skip(1).Reverse().ToList())
			{
				above.Finish();
			}
			Pump(() => Device.CurrentActivity == main);
			return main;
		}

		/// <summary>
		/// Finishes every open activity, the top one first.
		/// </summary>
		internal static void FinishActivities()
		{
			foreach (Activity activity in Device.Activities.Reverse().ToList())
			{
				activity.Finish();
			}
			Pump(() => true);
		}

		/// <summary>
		/// Writes <paramref name="samples"/> as a mono 16-bit PCM WAV file (for the microphone stand-in, or at
		/// <paramref name="path"/>); returns its path.
		/// </summary>
		internal static string WriteMicWav(short[] samples, int rate, string path = null)
		{
			// Without a path, a uniquely named temp file is used.
			path = path ?? Path.Combine(Path.GetTempPath(), "an-mic-" + Guid.NewGuid().ToString("N") + ".wav");
			using (var w = new BinaryWriter(File.Create(path)))
			{
				// A 44-byte header. The RIFF size is 36 plus the data bytes; for example, 320000
				// samples give 640000 data bytes and a RIFF size of 640036.
				w.Write("RIFF".ToCharArray());
				w.Write(36 + samples.Length * 2);
				w.Write("WAVEfmt ".ToCharArray());
				// The fmt chunk: 16 bytes, format 1 (PCM), 1 channel.
				w.Write(16);
				w.Write((short)1);
				w.Write((short)1);
				w.Write(rate);
				// Byte rate is rate × 2 and block align is 2, for mono 16-bit samples.
				w.Write(rate * 2);
				w.Write((short)2);
				w.Write((short)16);
				w.Write("data".ToCharArray());
				w.Write(samples.Length * 2);
				foreach (short s in samples)
				{
					w.Write(s);
				}
			}
			return path;
		}

		/// <summary>
		/// Writes <paramref name="doc"/> to <paramref name="path"/> as the app saves a recording.
		/// </summary>
		internal static void WriteDocument(Document doc, string path)
		{
			using (DocumentFileBase file = DocumentIO.OpenDocumentFile(path))
			{
				// A null result means there is nothing to run synchronously.
				file.BeginWriteDocument(doc, false)?.StartSync();
				file.EndWriteDocument();
			}
		}

		/// <summary>
		/// Reads the recording at <paramref name="path"/> as the app opens one.
		/// </summary>
		internal static Document ReadDocument(string path)
		{
			var doc = new Document();
			using (DocumentFileBase file = DocumentIO.OpenDocumentFile(path))
			{
				// A null result means there is nothing to run synchronously.
				file.BeginReadDocument()?.StartSync();
				file.EndReadDocument(doc);
			}
			return doc;
		}
	}
}
