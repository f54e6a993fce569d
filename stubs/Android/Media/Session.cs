// Stand-in for Android's android.media.session package (Xamarin.Android binding): a MediaSession records its state; a MediaController's transport controls call the session's callback.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Media.Session
{
	[Flags]
	public enum MediaSessionFlags
	{
		HandlesMediaButtons = 1,
		HandlesTransportControls = 2
	}

	public enum PlaybackStateCode
	{
		None = 0,
		Stopped = 1,
		Paused = 2,
		Playing = 3,
		FastForwarding = 4,
		Rewinding = 5,
		Buffering = 6,
		Error = 7
	}

	public class PlaybackState : Java.Lang.Object
	{
		public const long ActionStop = 1;
		public const long ActionPause = 2;
		public const long ActionPlay = 4;
		public const long ActionRewind = 8;
		public const long ActionSkipToPrevious = 16;
		public const long ActionSkipToNext = 32;
		public const long ActionFastForward = 64;
		public const long ActionSeekTo = 256;
		public const long ActionPlayPause = 512;

		public PlaybackStateCode State { get; private set; }

		public long Position { get; private set; }

		public float PlaybackSpeed { get; private set; }

		public long Actions { get; private set; }

		public class Builder : Java.Lang.Object
		{
			private readonly PlaybackState m_s = new PlaybackState();

			public Builder SetActions(long actions)
			{
				m_s.Actions = actions;
				return this;
			}

			public Builder SetState(PlaybackStateCode state, long position, float playbackSpeed)
			{
				m_s.State = state;
				m_s.Position = position;
				m_s.PlaybackSpeed = playbackSpeed;
				return this;
			}

			/// <summary>
			/// The update time is dropped here; Android keeps it to work out the current position
			/// while playing.
			/// </summary>
			public Builder SetState(PlaybackStateCode state, long position, float playbackSpeed, long updateTime)
			{
				return SetState(state, position, playbackSpeed);
			}

			/// <summary>
			/// As with the other builders here, Build returns the one instance, so later setter
			/// calls change it; Android builds a new state.
			/// </summary>
			public PlaybackState Build() => m_s;
		}
	}

	/// <summary>A media session: its state and metadata are kept for the host; controllers reach its callback.</summary>
	public sealed class MediaSession : Java.Lang.Object
	{
		public MediaSession(Context context, string tag)
		{
			Tag = tag;
			SessionToken = new Token(this);
			Device.MediaSessions.Add(this);
			Device.Record("media session created: " + tag);
		}

		public string Tag { get; }

		public Token SessionToken { get; }

		public bool Active { get; set; }

		public MediaSessionFlags Flags { get; private set; }

		public Callback SessionCallback { get; private set; }

		public PlaybackState PlaybackState { get; private set; }

		public MediaMetadata Metadata { get; private set; }

		public PendingIntent SessionActivity { get; private set; }

		public bool Released { get; private set; }

		public void SetFlags(MediaSessionFlags flags) => Flags = flags;

		public void SetCallback(Callback callback) => SessionCallback = callback;

		/// <summary>
		/// The handler is ignored: transport controls call the callback straight away on the
		/// caller's thread, while Android delivers callbacks on the handler's thread.
		/// </summary>
		public void SetCallback(Callback callback, Android.OS.Handler handler) => SessionCallback = callback;

		public void SetPlaybackState(PlaybackState state) => PlaybackState = state;

		public void SetMetadata(MediaMetadata metadata) => Metadata = metadata;

		public void SetSessionActivity(PendingIntent pi) => SessionActivity = pi;

		/// <summary>
		/// Empty here; Android switches the session to local playback with these attributes.
		/// </summary>
		public void SetPlaybackToLocal(AudioAttributes attributes)
		{
		}

		public void Release()
		{
			Released = true;
			Active = false;
			Device.Record("media session released: " + Tag);
		}

		public sealed class Token : Java.Lang.Object
		{
			internal Token(MediaSession session)
			{
				Session = session;
			}

			internal MediaSession Session { get; }
		}

		public abstract class Callback : Java.Lang.Object
		{
			public virtual void OnPlay()
			{
			}

			public virtual void OnPause()
			{
			}

			public virtual void OnStop()
			{
			}

			public virtual void OnSkipToNext()
			{
			}

			public virtual void OnSkipToPrevious()
			{
			}

			public virtual void OnSeekTo(long pos)
			{
			}

			public virtual bool OnMediaButtonEvent(Intent mediaButtonIntent) => false;
		}
	}

	public sealed class MediaController : Java.Lang.Object
	{
		private readonly MediaSession m_session;

		public MediaController(Context context, MediaSession.Token token)
		{
			m_session = token.Session;
		}

		public PlaybackState PlaybackState => m_session.PlaybackState;

		public MediaMetadata Metadata => m_session.Metadata;

		public TransportControls GetTransportControls() => new TransportControls(m_session);

		public sealed class TransportControls : Java.Lang.Object
		{
			private readonly MediaSession m_session;

			internal TransportControls(MediaSession session)
			{
				m_session = session;
			}

			public void Play() => m_session.SessionCallback?.OnPlay();

			public void Pause() => m_session.SessionCallback?.OnPause();

			public void Stop() => m_session.SessionCallback?.OnStop();

			public void SkipToNext() => m_session.SessionCallback?.OnSkipToNext();

			public void SkipToPrevious() => m_session.SessionCallback?.OnSkipToPrevious();

			public void SeekTo(long pos) => m_session.SessionCallback?.OnSeekTo(pos);
		}
	}
}
