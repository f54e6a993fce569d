// Stand-in for the Android system's part in starting an app and routing media keys: the application the manifest names, the active media session.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Media.Session;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public static partial class Device
	{
		/// <summary>Media sessions the app created, oldest first.</summary>
		public static List<MediaSession> MediaSessions { get; } = new List<MediaSession>();

		/// <summary>
		/// Creates the app's process as the system does: an instance of the app's own Application subclass (the one the
		/// manifest names) becomes the application context, then its OnCreate runs. Called once, before the first activity.
		/// </summary>
		public static Application StartApplication(Type applicationType)
		{
			Application app;
			try
			{
				app = (Application)Activator.CreateInstance(applicationType, true);
			}
			catch (MissingMethodException)
			{
				app = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
			}
			s_application = app;
			app.OnCreate();
			return app;
		}

		/// <summary>A media key press: goes to the active media session's callback (its OnMediaButtonEvent, else the transport call the key stands for); false if no session is active.</summary>
		public static bool MediaKey(Keycode key)
		{
			MediaSession session = MediaSessions.LastOrDefault(s => s.Active && !s.Released);
			MediaSession.Callback callback = session?.SessionCallback;
			if (callback == null)
				return false;
			Intent intent = new Intent(Intent.ActionMediaButton);
			intent.PutExtra(Intent.ExtraKeyEvent, new KeyEvent(KeyEventActions.Down, key));
			if (callback.OnMediaButtonEvent(intent))
				return true;
			PlaybackStateCode state = session.PlaybackState?.State ?? PlaybackStateCode.None;
			switch (key)
			{
				case Keycode.MediaPlay: callback.OnPlay(); break;
				case Keycode.MediaPause: callback.OnPause(); break;
				case Keycode.MediaPlayPause:
				case Keycode.Headsethook:
					if (state == PlaybackStateCode.Playing)
						callback.OnPause();
					else
						callback.OnPlay();
					break;
				case Keycode.MediaStop: callback.OnStop(); break;
				case Keycode.MediaNext: callback.OnSkipToNext(); break;
				case Keycode.MediaPrevious: callback.OnSkipToPrevious(); break;
				default: return false;
			}
			return true;
		}
	}
}
