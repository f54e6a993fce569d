// Stand-in for Android's android.media package (Xamarin.Android binding): AudioManager grants audio focus; metadata and attributes are kept; media scans recorded.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.Media
{
	public enum AudioFocus
	{
		None = 0,
		Gain = 1,
		GainTransient = 2,
		GainTransientMayDuck = 3,
		Loss = -1,
		LossTransient = -2,
		LossTransientCanDuck = -3
	}

	public enum AudioFocusRequest
	{
		Failed = 0,
		Granted = 1,
		Delayed = 2
	}

	public enum Stream
	{
		VoiceCall = 0,
		System = 1,
		Ring = 2,
		Music = 3,
		Alarm = 4,
		Notification = 5
	}

	public enum AudioContentType
	{
		Unknown = 0,
		Speech = 1,
		Music = 2,
		Movie = 3,
		Sonification = 4
	}

	public class AudioAttributes : Java.Lang.Object
	{
		public AudioContentType ContentType { get; private set; }

		public Stream LegacyStreamType { get; private set; } = Stream.Music;

		public class Builder : Java.Lang.Object
		{
			private readonly AudioAttributes m_a = new AudioAttributes();

			public Builder SetContentType(AudioContentType contentType)
			{
				m_a.ContentType = contentType;
				return this;
			}

			public Builder SetLegacyStreamType(Stream streamType)
			{
				m_a.LegacyStreamType = streamType;
				return this;
			}

			/// <summary>
			/// Build hands back the builder's one instance, so later setter calls change objects
			/// already built; Android's builders make a new object each time.
			/// </summary>
			public AudioAttributes Build() => m_a;
		}
	}

	public class AudioFocusRequestClass : Java.Lang.Object
	{
		public AudioFocus FocusGain { get; private set; }

		public AudioAttributes AudioAttributes { get; private set; }

		internal AudioManager.IOnAudioFocusChangeListener Listener { get; private set; }

		public class Builder : Java.Lang.Object
		{
			private readonly AudioFocusRequestClass m_r = new AudioFocusRequestClass();

			public Builder(AudioFocus focusGain)
			{
				m_r.FocusGain = focusGain;
			}

			public Builder SetOnAudioFocusChangeListener(AudioManager.IOnAudioFocusChangeListener listener)
			{
				m_r.Listener = listener;
				return this;
			}

			public Builder SetAudioAttributes(AudioAttributes attributes)
			{
				m_r.AudioAttributes = attributes;
				return this;
			}

			public AudioFocusRequestClass Build() => m_r;
		}
	}

	/// <summary>
	/// The device's audio manager: one holder of audio focus at a time. A request is granted; the previous holder
	/// is told it lost focus. The host can take focus away (as a call would) with <see cref="TakeFocus"/>.
	/// </summary>
	public class AudioManager : Java.Lang.Object
	{
		internal static readonly AudioManager Instance = new AudioManager();
		private IOnAudioFocusChangeListener m_holder;

		/// <summary>The listener that holds audio focus, if any.</summary>
		public IOnAudioFocusChangeListener FocusHolder => m_holder;

		/// <summary>
		/// Every request is granted and the earlier holder always gets Loss whatever the duration
		/// hint; Android can refuse focus and sends LossTransient or LossTransientCanDuck for
		/// transient requests.
		/// </summary>
		private AudioFocusRequest Grant(IOnAudioFocusChangeListener listener)
		{
			if (m_holder != null && m_holder != listener)
				m_holder.OnAudioFocusChange(AudioFocus.Loss);
			m_holder = listener;
			return AudioFocusRequest.Granted;
		}

		public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener l, Stream streamType, AudioFocus durationHint)
		{
			return Grant(l);
		}

		public AudioFocusRequest RequestAudioFocus(AudioFocusRequestClass focusRequest)
		{
			return Grant(focusRequest.Listener);
		}

		public AudioFocusRequest AbandonAudioFocus(IOnAudioFocusChangeListener l)
		{
			if (m_holder == l)
				m_holder = null;
			return AudioFocusRequest.Granted;
		}

		public AudioFocusRequest AbandonAudioFocusRequest(AudioFocusRequestClass focusRequest)
		{
			return AbandonAudioFocus(focusRequest.Listener);
		}

		/// <summary>Another app takes focus: the holder is told (Loss, LossTransient...).</summary>
		public void TakeFocus(AudioFocus change)
		{
			IOnAudioFocusChangeListener holder = m_holder;
			if (change == AudioFocus.Loss)
				m_holder = null;
			holder?.OnAudioFocusChange(change);
		}

		/// <summary>
		/// Fixed at false here; Android reports whether music is playing.
		/// </summary>
		public bool MusicActive => false;

		public interface IOnAudioFocusChangeListener
		{
			void OnAudioFocusChange(AudioFocus focusChange);
		}
	}

	public class MediaMetadata : Java.Lang.Object
	{
		public const string MetadataKeyTitle = "android.media.metadata.TITLE";
		public const string MetadataKeyArtist = "android.media.metadata.ARTIST";
		public const string MetadataKeyAlbum = "android.media.metadata.ALBUM";
		public const string MetadataKeyAlbumArtist = "android.media.metadata.ALBUM_ARTIST";
		public const string MetadataKeyAlbumArt = "android.media.metadata.ALBUM_ART";
		public const string MetadataKeyDuration = "android.media.metadata.DURATION";

		private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		public string GetString(string key) => m_values.TryGetValue(key, out object v) ? v as string : null;

		public long GetLong(string key) => m_values.TryGetValue(key, out object v) && v is long l ? l : 0;

		public Bitmap GetBitmap(string key) => m_values.TryGetValue(key, out object v) ? v as Bitmap : null;

		public class Builder : Java.Lang.Object
		{
			private readonly MediaMetadata m_m = new MediaMetadata();

			public Builder PutString(string key, string value)
			{
				m_m.m_values[key] = value;
				return this;
			}

			public Builder PutLong(string key, long value)
			{
				m_m.m_values[key] = value;
				return this;
			}

			public Builder PutBitmap(string key, Bitmap value)
			{
				m_m.m_values[key] = value;
				return this;
			}

			public MediaMetadata Build() => m_m;
		}
	}

	/// <summary>Media scans are recorded on the Device.</summary>
	public class MediaScannerConnection : Java.Lang.Object
	{
		public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
		{
			// Each path is reported at once on the calling thread and MIME types are ignored,
			// while Android scans in the background and calls back later on another thread.
			foreach (string p in paths)
			{
				Android.App.Device.Record("media scan: " + p);
				callback?.OnScanCompleted(p, Android.Net.Uri.FromFile(new Java.IO.File(p)));
			}
		}

		public interface IOnScanCompletedListener
		{
			void OnScanCompleted(string path, Android.Net.Uri uri);
		}
	}
}

namespace Android.Media.Audiofx
{
	/// <summary>The noise suppressor effect; the stand-in device has none.</summary>
	public class NoiseSuppressor : Java.Lang.Object
	{
		public static bool IsAvailable => false;
	}
}
