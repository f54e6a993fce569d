using AudioNote.Controller;
using AudioNote.IO;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Java.Lang;
using System;
using System.Text;

namespace AudioNote.Platform.Droid.IO
{
	/// <summary>
	/// Android audio sessions: playback and recording both take permanent audio focus on the music
	/// stream and release it at the end.
	/// </summary>
	internal class AudioSessionManager : AudioSessionManagerBase
	{
		/// <summary>
		/// Receives audio-focus changes from the system and turns them into ducking or
		/// interruptions on its owner.
		/// </summary>
		class FocusChangeListener : Java.Lang.Object, AudioManager.IOnAudioFocusChangeListener
		{
			private const float FullGain = 1.0f;
			private const float DuckGain = 0.5f;

			/// <summary>
			/// Weak, so the listener registered with AudioManager does not keep the session manager
			/// alive; callbacks after it is collected are dropped.
			/// </summary>
			private WeakReference m_weakOwner;
			private AudioFocus m_lastState;

			public FocusChangeListener(AudioSessionManager owner)
			{
				m_weakOwner = new WeakReference(owner);
				// Starts as Gain so a first Gain callback ends an interruption instead of only
				// restoring volume.
				m_lastState = AudioFocus.Gain;
			}

			public void OnAudioFocusChange(AudioFocus focusChange)
			{
				var owner = m_weakOwner.Target as AudioSessionManager;
				if (owner == null)
					return;

				switch (focusChange)
				{
					case AudioFocus.LossTransientCanDuck:
						if (owner.ActivePlayer != null)
							owner.ActivePlayer.PlaybackEffects.Gain = DuckGain;
						break;

					case AudioFocus.Loss:
						owner.HandleInterruptionBegan();
						break;

					case AudioFocus.LossTransient:
						owner.HandleInterruptionBegan();
						break;

					case AudioFocus.None:
						break;

					case AudioFocus.Gain:
						// A gain that follows ducking only restores full volume; a gain after any
						// other loss ends the interruption.
						if (m_lastState == AudioFocus.LossTransientCanDuck)
						{
							// Audio ducking apparently implemented by adjusting audio sessions
							// and must be reset before each session begins,
							// using AudioManager.setParameters(String keyValuePairs) (API level 1)
							// http://developer.android.com/reference/android/media/AudioManager.html#setParameters(java.lang.String)
							// http://stackoverflow.com/questions/12784071/how-to-activate-audio-ducking-using-android-audiocontext-in-ecp
							// Could not find any examples of reset parameters to use to restore audio ducking, so just set gain instead
							if (owner.ActivePlayer != null)
								owner.ActivePlayer.PlaybackEffects.Gain = FullGain;
						}
						else
							owner.HandleInterruptionEnded(true);
						break;
				}
				// Recorded after every callback, including None, so the next Gain compares against
				// the latest change.
				m_lastState = focusChange;
			}
		}

		private FocusChangeListener m_focusChangeListener;
		private AudioFocusRequestClass currentFocusRequest;

		public AudioSessionManager()
		{
			m_focusChangeListener = new FocusChangeListener(this);
			currentFocusRequest = null;
		}

		#region AudioSessionManagerBase implementation

		protected override bool MuteWhileRecording
		{
			// Yes, we can adjust this setting on Android
			get;
			set;
		}

		protected override void BeginPlaybackSession()
		{
			var title = Application.Context.Resources.GetString(Resource.String.audio_session_error_explanation);
			var message = Application.Context.Resources.GetString(Resource.String.audio_session_play_denied_message);
			RequestAudioFocus(title, message);
		}

		protected override void EndPlaybackSession()
		{
			// API 26 deprecates the listener-based way to abandon audio focus
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
				AudioManager.AbandonAudioFocus(m_focusChangeListener);
			else
				if (currentFocusRequest != null)
				{
					AudioManager.AbandonAudioFocusRequest(currentFocusRequest);
					// Cleared so a second end, such as after a recording session, abandons
					// nothing.
					currentFocusRequest = null;
				}
		}

		protected override void BeginRecordingSession()
		{
			var title = Application.Context.Resources.GetString(Resource.String.audio_session_error_explanation);
			var message = Application.Context.Resources.GetString(Resource.String.audio_session_record_denied_message);
			RequestAudioFocus(title, message);
		}

		protected override void EndRecordingSession()
		{
			// Recording takes focus the same way as playback, so it releases it the same way.
			EndPlaybackSession();
		}

		#endregion

		#region Android-specific methods

		private AudioManager AudioManager 
		{
			get 
			{
				// Looked up on every access; nothing is cached.
				AudioManager audioManager = (AudioManager)AndroidUtils.AppContext.GetSystemService(Context.AudioService);
				return audioManager;
			}
		}

		private void RequestAudioFocus(string errorTitle, string errorMessage)
		{
			// Certain Android devices allow music to play regardless of audio focus, see
			// http://stackoverflow.com/a/7788573
			// It is therefore advisable for password entry dialogs etc to call
			// AppControllerBase.StopActiveAudio() before popping up a dialog box, as on the iPhone,
			// since iPhone will kill the music anyway even if the dialog is cancelled

			// AudioFocusDeniedException must be handled by caller

			AudioFocusRequest focusResult;
			if (Build.VERSION.SdkInt < BuildVersionCodes.O)
			{
				focusResult = AudioManager.RequestAudioFocus(m_focusChangeListener,
					// Use the music stream.
					Stream.Music,
					// Request permanent focus.
					AudioFocus.Gain);
			}
			else
			{
				AudioAttributes audioAttributes = new AudioAttributes.Builder().SetLegacyStreamType(Stream.Music).Build();
				AudioFocusRequestClass focusRequest = new AudioFocusRequestClass.Builder(AudioFocus.Gain)
					.SetOnAudioFocusChangeListener(m_focusChangeListener)
					.SetAudioAttributes(audioAttributes)
					.Build();
				focusResult = AudioManager.RequestAudioFocus(focusRequest);
				// Any result other than Failed counts as held, so the request is kept for
				// abandoning later.
				if (focusResult != AudioFocusRequest.Failed)
					currentFocusRequest = focusRequest;
			}

			// The user is notified before the exception is thrown, so callers only need to handle
			// the exception.
			if (focusResult == AudioFocusRequest.Failed)
			{
				AudioNote.Controller.AppControllerBase.SharedInstance.NotifyUser(errorTitle, errorMessage, true, AudioNote.Controller.AppControllerBase.NotificationPriorities.Default);

				var message = Application.Context.Resources.GetString(Resource.String.audio_session_play_generic_refusal_message);
				throw new AudioFocusDeniedException(message);
			}
		}

		#endregion
	}
}
