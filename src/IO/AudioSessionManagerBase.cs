using System;
using System.Collections.Generic;
using System.Linq;
using AudioNote;
using AudioNote.Util;
using AudioNote.Platform.Droid.IO;

namespace AudioNote.IO
{
	/// <summary>
	/// Handles management of audio session (i.e. interruptions to record/playback) and
	/// coordinates interrupted player/recorder resumption.
	/// </summary>
	/// <remarks>
	/// 1) Must be subclassed by respective audio platform classes to provide platform-specific implemenations for
	/// audio session control/routing functionality, normally needed to support Speakerphone enable/disable,
	/// and to record with headset mic, and listen through built-in speakers; and to make Speakerphone power
	/// usage more battery friendly.
	///
	/// 2) Audio sessions are reference counted.  The subclass should override BeginPlaybackSession, EndPlaybackSession,
	/// BeginRecordingSession and EndRecordingSession to track usage accordingly.
	///
	/// 3) SHouldRestartPlayback and ShouldRestartRecordng event handlers should be handled to resume playback/recording after
	/// audio session interruption.
	///
	/// 4) Subclass should also hook iOS interruption API and call HandleInterruptionBegan/HandleInterruptionEnded
	///
	/// </remarks>
	abstract internal class AudioSessionManagerBase
	{
		// Data members

		private LinkedList<AudioPlayer> players;
		private LinkedList<AudioRecorder> recorders;

		// Public events

		/// <summary>
		/// Event which indicates that any playback that is interrupted should be re-started
		/// </summary>
		public event EventHandler ShouldRestartPlayback;

		/// <summary>
		/// Event which indicates that any recording that is interrupted should be re-started
		/// </summary>
		public event EventHandler ShouldRestartRecording;

		// Public interface

		/// <summary>
		/// Gets the Singleton instance
		/// </summary>
		public static AudioSessionManagerBase SharedInstance { get; private set; }

		/// <summary>
		/// Gets the active recorder, if any
		/// </summary>
		public AudioRecorder ActiveRecorder { get; private set; }

		/// <summary>
		/// Gets the active player, if any
		/// </summary>
		public AudioPlayer ActivePlayer { get; private set; }

		/// <summary>
		/// Gets the interrupted reecorder, if any
		/// </summary>
		public AudioRecorder InterruptedRecorder { get; private set; }

		/// <summary>
		/// Gets the interrupted player, if any
		/// </summary>
		public AudioPlayer InterruptedPlayer { get; private set; }


		/// <summary>
		/// Registers a player in the manager's list of players
		/// </summary>
		/// <param name="player">Player to register</param>
		public void RegisterPlayer(AudioPlayer player)
		{
			// A player registered twice is listed twice and gets two sets of handlers, but
			// UnregisterPlayer removes only one of each.
			players.AddLast(player);
			AddPlayerEventHandlers(player);
		}

		/// <summary>
		/// Unregisters a player in the manager's list of players
		/// </summary>
		/// <param name="player">Player to unregister</param>
		public void UnregisterPlayer(AudioPlayer player)
		{
			// Clearing this first means HandleInterruptionEnded will not raise a restart event for
			// a player that has left the list.
			if (Object.ReferenceEquals(InterruptedPlayer, player))
			{
				InterruptedPlayer = null;
			}
			// Handlers are detached before removal so later prepare or cleanup signals from this
			// player no longer reach the manager.
			RemovePlayerEventHandlers(player);
			players.Remove(player);
		}

		/// <summary>
		/// Registers a recorder in the manager's list of recorders
		/// </summary>
		/// <param name="recorder">Recorder to register</param>
		public void RegisterRecorder(AudioRecorder recorder)
		{
			recorders.AddLast(recorder);
			AddRecorderEventHandlers(recorder);
		}

		/// <summary>
		/// Unregisters a recorder in the manager's list of recorders
		/// </summary>
		/// <param name="recorder">Recorder to unregister</param>
		public void UnregisterRecorder(AudioRecorder recorder)
		{
			if (Object.ReferenceEquals(InterruptedRecorder, recorder))
			{
				InterruptedRecorder = null;
			}
			RemoveRecorderEventHandlers(recorder);
			recorders.Remove(recorder);
		}

		/// <summary>
		/// Creates the singleton instance
		/// </summary>
		static AudioSessionManagerBase()
		{
			// This builds the concrete AudioSessionManager subclass, so SharedInstance is set
			// before any static member of this class is first used.
			SharedInstance = new AudioSessionManager();
		}

		/// <summary>
		/// Initialises a new instance of the AudioSessionManagerBase class.
		/// </summary>
		/// <remarks>
		/// This class is a singleton. The only call to this method should be
		/// in the static ctor.
		/// </remarks>
		protected AudioSessionManagerBase()
		{
			players = new LinkedList<AudioPlayer>();
			recorders = new LinkedList<AudioRecorder>();
			ActiveRecorder = null;
			ActivePlayer = null;
			InterruptedPlayer = null;
			InterruptedRecorder = null;

			// Hook to-notify when muteWhilerecording changes
			Preferences.SharedInstance.ZenrezaRec.PropertyChanged += ZenrezaRecPrefs_PropertyChanged;
			Preferences.SharedInstance.ZenrezaRec.ForceUpdateAll();
		}

		/// <summary>
		/// Gets or sets whether system and app sounds are muted while recording
		/// </summary>
		protected abstract bool MuteWhileRecording { get; set; }

		/// <summary>
		/// Raises the ShouldRestartPlayback event.
		/// </summary>
		/// <param name="e"></param>
		protected void OnShouldRestartPlayback(EventArgs e)
		{
			// An event with no subscribers is null, and invoking it directly would throw.
			if (ShouldRestartPlayback != null)
			{
				ShouldRestartPlayback(this, e);
			}
		}

		/// <summary>
		/// Raises the ShouldRestartRecording event
		/// </summary>
		/// <param name="e"></param>
		protected void OnShouldRestartRecording(EventArgs e)
		{
			if (ShouldRestartRecording != null)
			{
				ShouldRestartRecording(this, e);
			}
		}

		/// <summary>
		/// Call to indicate an audio session interruption has begun.  For iOS, this
		/// should be called from a iOS-platform audio session implementation.
		/// </summary>
		/// <remarks>
		/// This class saves recorders and players that are actively recording or playing
		/// on the interruption (and then stops these and recored the operation in progress)
		/// so that they can be restarted upon interruption end.
		/// </remarks>
		protected void HandleInterruptionBegan()
		{
			// Every recorder that is not stopped gets stopped, but only the last one in list order
			// is remembered as InterruptedRecorder.
			foreach (AudioRecorder r in recorders)
			{
				if (RecordingState.STOPPED != r.State)
				{
					r.Stop(); // Stop recording
					// Assigning after Stop matters: if stopping signals CleanUpAfterRecording for
					// the active recorder, that handler clears InterruptedRecorder, and setting it
					// here keeps the record.
					InterruptedRecorder = r;
				}
			}

			foreach (AudioPlayer p in players)
			{
				if (PlaybackState.STOPPED != p.State)
				{
					p.Stop(); // Stop playback
					// As with recorders, only the last non-stopped player is kept, and it is
					// assigned after Stop so a cleanup signal cannot clear it.
					InterruptedPlayer = p;
				}
			}
		}

		/// <summary>
		/// Call to indicate an audio session interruption has ended.  For iOS, this
		/// should be called from a iOS-platform audio session implementation.
		/// </summary>
		/// <param name="shouldResume">Indicates whether recorders and players that were
		/// running before the interruption should be resumed.</param>
		protected void HandleInterruptionEnded(bool shouldResume)
		{
			// When not resuming, the interrupted references stay in place. A later prepare signal,
			// a cleanup from the active object, or unregistration clears them.
			if (shouldResume)
			{
				if (null != InterruptedRecorder)
				{
					// Subscribers receive only this manager and empty args, so they find what to
					// restart through InterruptedRecorder and InterruptedPlayer.
					OnShouldRestartRecording(new EventArgs());
				}

				if (null != InterruptedPlayer)
				{
					OnShouldRestartPlayback(new EventArgs());
				}
			}
		}

		/// <summary>
		/// Begins an audio playback session from parameters
		/// </summary>
		/// <remarks>
		/// Implemenetations should reference counteds and should adjust the audio hardware configuration for playback,
		/// otherwise no-OP
		/// </remarks>
		protected abstract void BeginPlaybackSession();

		/// <summary>
		/// End an audio playback session
		/// </summary>
		/// <remarks>
		/// Implemenetations should reference counteds and should adjust the audio hardware configuration for playback,
		/// otherwise no-OP
		/// </remarks>
		protected abstract void EndPlaybackSession();

		/// <summary>
		/// Begins an audio recording session based on 'Speakerphone On/Off' and 'Earpiece/Speakerphone' preferences
		/// </summary>
		/// <remarks>
		/// Implemenetations should reference counteds and should adjust the audio hardware configuration for recording,
		/// otherwise no-OP
		/// </remarks>
		protected abstract void BeginRecordingSession();

		/// <summary>
		/// End an audio recording session
		/// </summary>
		/// <remarks>
		/// Implemenetations should reference counteds and should adjust the audio hardware configuration for recording,
		/// otherwise no-OP
		/// </remarks>
		protected abstract void EndRecordingSession();

		// Private methods

		/// <summary>
		/// Hooks up event handlers for player to get notified as and when it prepares and cleans up from playback
		/// </summary>
		/// <remarks>
		/// PrepareForPlayback will be signalled prior to first operation against the player object
		/// CleanupAfterPlayback will be signalled after last operation against the player object
		///
		/// However, in the multiple access case (i.e. Playback and running the recorded sounds test) these may be
		/// signalled than once, so checks to ensure no double calls are required.
		///
		/// PrepareForPlayback will only be signalled if not actively playbacking or recording
		/// CleanupAfterPlayback only signalled if not actively playbacking or recording
		/// </remarks>
		/// <param name="player"></param>
		private void AddPlayerEventHandlers(AudioPlayer player)
		{
			player.PrepareForPlayback += player_PrepareForPlayback;
			player.CleanUpAfterPlayback += player_CleanUpAfterPlayback;
		}

		/// <summary>
		/// Unhooks event handlers for player to get notified as and when it prepares and cleans up from playback
		/// </summary>
		/// <param name="player"></param>
		private void RemovePlayerEventHandlers(AudioPlayer player)
		{
			player.PrepareForPlayback -= player_PrepareForPlayback;
			player.CleanUpAfterPlayback -= player_CleanUpAfterPlayback;
		}

		/// <summary>
		/// Hooks up event handlers for recorder to get notified as and when it prepares and cleans up from record
		/// </summary>
		/// <remarks>
		/// PrepareForRecording will be signalled prior to first operation against the recorder object
		/// CleanupAfterRecording will be signalled after last operation against the recorder object
		/// </remarks>
		/// <param name="recorder"></param>
		private void AddRecorderEventHandlers(AudioRecorder recorder)
		{
			recorder.PrepareForRecording += recorder_PrepareForRecording;
			recorder.CleanUpAfterRecording += recorder_CleanUpAfterRecording;
		}

		/// <summary>
		/// Unhooks event handlers for recorder to get notified as and when it prepares and cleans up from recording
		/// </summary>
		/// <param name="recorder"></param>
		private void RemoveRecorderEventHandlers(AudioRecorder recorder)
		{
			recorder.PrepareForRecording -= recorder_PrepareForRecording;
			recorder.CleanUpAfterRecording -= recorder_CleanUpAfterRecording;
		}

		private void player_PrepareForPlayback(object sender, EventArgs e)
		{
			// A prepare from any player drops a pending restart, and the latest preparer becomes
			// ActivePlayer even if another was active. If sender is not an AudioPlayer,
			// ActivePlayer becomes null. BeginPlaybackSession runs on every prepare, so
			// implementations must cope with repeated begins.
			InterruptedPlayer = null;
			ActivePlayer = sender as AudioPlayer;
			BeginPlaybackSession();
		}

		private void player_CleanUpAfterPlayback(object sender, EventArgs e)
		{
			// Cleanup from a player other than the active one is ignored, so EndPlaybackSession
			// pairs only with the latest preparer.
			if (Object.ReferenceEquals(ActivePlayer, sender))
			{
				InterruptedPlayer = null;
				ActivePlayer = null;
				EndPlaybackSession();
			}
		}

		/// <summary>
		/// Recorders follow the same rules as players: the latest preparer becomes active and any
		/// pending restart is dropped.
		/// </summary>
		private void recorder_PrepareForRecording(object sender, EventArgs e)
		{
			InterruptedRecorder = null;
			ActiveRecorder = sender as AudioRecorder;
			BeginRecordingSession();
		}

		private void recorder_CleanUpAfterRecording(object sender, EventArgs e)
		{
			if (Object.ReferenceEquals(ActiveRecorder, sender))
			{
				InterruptedRecorder = null;
				ActiveRecorder = null;
				EndRecordingSession();
			}
		}

		private void ZenrezaRecPrefs_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the mute tag updates MuteWhileRecording; other preference changes are ignored.
			if (SelletorRecorderPrefs.Tags.MuteSystemAndAppsWhileRecording.Equals(e.Tag))
			{
				MuteWhileRecording = Preferences.SharedInstance.ZenrezaRec.MuteSystemAndAppsWhileRecording;
			}
		}
	}
}
