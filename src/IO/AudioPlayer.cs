/*
 * Plays a queue of audio segments through a native processing handle, one segment after another.
 * Play takes the first segment off the queue, opens the file behind its audio store, sets the
 * segment's interval and the playback effects on the handle, and starts it. A poll timer then
 * reads the native state and play position every 33 ms. It maps the native segment ID to a time in
 * the queue, and starts the next segment once the native stopped callback has fired. When the
 * queue is empty and the library reports Stopped, it stops. The disableTimer flag keeps ticks out
 * while file and start calls are under way. Dispose stops playback, closes the store and releases
 * the handle.
 */
using System;
using System.Collections.Generic;
using AudioNote.Util;
using AudioNote.Model;
using System.Threading;
namespace AudioNote.IO
{
	/// <summary>
	/// Wrapper for Ant_Play class.
	/// </summary>
	internal class AudioPlayer : IDisposable
	{
		/// <summary>
		/// Poll interval in milliseconds, so position is checked about 30 times a second (1000 / 33
		/// ≈ 30).
		/// </summary>
		const int DEFAULT_POLL_INTERVAL = 33;
		/// <summary>
		/// Restart and Stop wait this long for the native stopped callback, then log a warning and
		/// carry on.
		/// </summary>
		const int WAIT_TIMEOUT_SECS = 10;

        /// <summary>
		/// Pointer to the native Ant_Play object.
		/// </summary>
		private IntPtr hAntPlay;

		#region events

		/// <summary>
		/// Raised when an error occurs during playback.
		/// </summary>
		public event EventHandler<ExceptionEventArgs> ErrorOccurred;

		/// <summary>
		/// Raised when State changes.
		/// </summary>
		public event EventHandler StateChanged;

		/// <summary>
		/// Raised when the playback position is changed.
		/// </summary>
		public event EventHandler PositionUpdated;

		/// <summary>
		/// Raised when ready to prepare for playback.
		/// </summary>
		public event EventHandler PrepareForPlayback;

		/// <summary>
		/// Raised when ready to clean up after playback.
		/// </summary>
		public event EventHandler CleanUpAfterPlayback;

		#endregion

		/// <summary>
		/// The constructor sets this backing field directly, so the initial STOPPED raises no
		/// StateChanged; every later change goes through State.
		/// </summary>
		private PlaybackState state;

		/// <summary>
		/// Kept in a field so the delegate handed to native code stays reachable for the player's
		/// lifetime; a delegate held only by native code can be garbage collected while the
		/// callback pointer is still in use.
		/// </summary>
		private ProcessingStoppedDelegate callbackDelegate;

		/// <summary>
		/// Playback state.
		/// </summary>
		public PlaybackState State
		{
			get { return state; }
			private set
			{
				// Only a real change raises StateChanged, so calling PlaybackFinished while
				// already STOPPED, as a failed Play does, raises no event.
				if(state != value)
				{
					state = value;
					OnStateChanged(new EventArgs());
				}
			}
		}

		/// <summary>
		/// Timer for polling the player.
		/// </summary>
		private TimerBase pollTimer;

		/// <summary>
		/// Position in queue.
		/// </summary>
		public TimeUnit Position
		{
			get { return playbackPos; }
		}

		/// <summary>
		/// Position in the current segment.
		/// </summary>
		public TimeUnit PositionInCurrentSegment
		{
			get { return posInSegment; }
		}

		/// <summary>
		/// <see cref="TimeUnit"/> object representing the total length of the queue.
		/// </summary>
		public TimeUnit QueueLength
		{
			get { return audioQueue.Length; }
		}

		/// <summary>
		/// Resolution of the position update timer in Position unit.
		/// </summary>
		public TimeUnit PositionUpdateResolution
		{
			get { return TimeUnit.Zero; }
			set { }
		}

		/// <summary>
		/// Playback effects.
		/// </summary>
		public PlaybackEffects PlaybackEffects { get; private set; }

		/// <summary>
		/// The <see cref="AudioSegmentRef"/> currently being played.
		/// </summary>
		public AudioSegmentRef CurrentSegment { get { return currentSegment; } }

		/// <summary>
		/// PlayNextSegment sets this only for the first segment after a reset; later segments
		/// become current when UpdatePlaybackPos sees their ID.
		/// </summary>
		private AudioSegmentRef currentSegment;

		/// <summary>
		/// Position in the current segment.
		/// </summary>
		private TimeUnit posInSegment;

		/// <summary>
		/// Position in the audio queue.
		/// </summary>
		private TimeUnit playbackPos;
		
		/// <summary>
		/// Position in the audio queue of the last position update event.
		/// </summary>
		private TimeUnit prevPlaybackPos;

		/// <summary>
		/// Holds the segments not yet started; PlayNextSegment removes each one from the front as
		/// it starts.
		/// </summary>
		private AudioQueue audioQueue;

		/// <summary>
		/// Time where the next segment will start playing. 
		/// </summary>
		private TimeUnit nextSegmentStartTime;
		
		/// <summary>
		/// Keyed by nextSegmentID at the time each segment starts; UpdatePlaybackPos looks up the
		/// ID that GetPlayPos reports and ignores IDs it cannot find.
		/// </summary>
		private Dictionary<int, SegmentInfo> segmentInfo;
		/// <summary>
		/// Starts at 1 and is not reset by ResetPlaybackState, so IDs keep rising across plays.
		/// </summary>
		private int nextSegmentID;
		
		/// <summary>
		/// Store whose file is open on the handle; OpenAudioStore skips reopening when the next
		/// segment uses the same store.
		/// </summary>
		private AudioStore currentAudioStore;
		/// <summary>
		/// Copy of the last silence list sent to the handle, kept so identical ranges are not sent
		/// again; cleared whenever another store is opened.
		/// </summary>
		private IList<TimeRange> currentSilenceRanges;
		private IDictionary<AudioStore, IList<TimeRange>> silences;
		
		/// <summary>
		/// Set by the native stopped callback; Stop and Restart block on it, and it is reset before
		/// each Start.
		/// </summary>
		private ManualResetEvent processingFinishedEvent;
		private bool processingFinished;
		
		/// <summary>
		/// Flag to suspend the polling process. Used when accessing a file over a network.
		/// </summary>
		private bool disableTimer;
		
		/// <summary>
		/// Data object for a playback segment <see cref="SegmentInfo"/>.
		/// </summary>
		private struct SegmentInfo
		{
			/// <summary>
			/// Start of the segment measured from the beginning of the queue: the total length of
			/// the segments started before it since the last reset.
			/// </summary>
			public TimeUnit TimeInQueue;
			public AudioSegmentRef Segment;

            public SegmentInfo(TimeUnit timeInQueue, AudioSegmentRef segment)
            {
				TimeInQueue = timeInQueue;
				Segment = segment;
            }
		}

		/// <summary>
		/// Instantiates an AudioPlayer object.
		/// </summary>
		public AudioPlayer()
		{
			callbackDelegate = new ProcessingStoppedDelegate(ProcessingFinishedCallback);

			CheckResult(AudioProcessNativeMethods.Create(ref hAntPlay));

			// If any setup call fails, the handle is destroyed before the exception propagates, so
			// no native object is left behind.
			try
			{
				CheckResult(AudioProcessNativeMethods.Init(hAntPlay));
				CheckResult(AudioProcessNativeMethods.EnablePlayback(hAntPlay));
				CheckResult(AudioProcessNativeMethods.SetStoppedDelegate(hAntPlay, callbackDelegate));
			}
			catch
			{
				AudioProcessNativeMethods.Destroy(hAntPlay);
				throw;
			}

			state = PlaybackState.STOPPED;
			audioQueue = new AudioQueue();
			silences = null;

			currentAudioStore = null;
			currentSilenceRanges = null;

			processingFinishedEvent = new ManualResetEvent(false);
			processingFinished = false;

			segmentInfo = new Dictionary<int, SegmentInfo>();
			playbackPos = TimeUnit.Zero;
			posInSegment = TimeUnit.Zero;
			prevPlaybackPos = TimeUnit.Zero;
			nextSegmentID = 1;

			this.PlaybackEffects = new PlaybackEffects();
			// Speed and gain changes reach the running handle at once through
			// PlaybackEffects_PropertyChanged; other effects apply when the next segment starts.
			this.PlaybackEffects.PropertyChanged += new EventHandler<AudioNote.Util.PropertyChangedEventArgs>(PlaybackEffects_PropertyChanged);

			// Play enables the timer after the first segment has started.
			pollTimer = AudioNote.Util.TimerBase.CreateAccurateTimer();
			pollTimer.Interval = DEFAULT_POLL_INTERVAL;
			pollTimer.Tick += new EventHandler(pollTimer_Tick);

			disableTimer = false;
		}

		public void AddSegment(AudioSegmentRef segment)
		{
			// Segments added during playback are picked up by the poll timer when the current
			// segment finishes.
			audioQueue.AddLast(segment);
		}

		/// <summary>
		/// Copies each list into a new dictionary, so later changes to the caller's lists do not
		/// affect playback; null clears all silences.
		/// </summary>
		public void SetSilences(IDictionary<AudioStore, IList<TimeRange>> newSilences)
		{
			if(newSilences == null)
			{
				silences = null;
				return;
			}

			Dictionary<AudioStore, IList<TimeRange>> copy = new Dictionary<AudioStore, IList<TimeRange>>();
			if(newSilences != null)
			{
				foreach(KeyValuePair<AudioStore, IList<TimeRange>> silence in newSilences)
				{
					copy[silence.Key] = new List<TimeRange>(silence.Value);
				}
			}
			silences = copy;
		}

		public void Play()
		{
			// Only works from STOPPED; paused playback continues through Resume.
			if(state != PlaybackState.STOPPED)
				return;
	
			ResetPlaybackState();
			bool playbackStarted;

			try
			{
				// A PrepareForPlayback handler can throw AudioFocusDeniedException to cancel
				// quietly, without raising ErrorOccurred.
				OnPrepareForPlayback(new EventArgs());
				playbackStarted = PlayNextSegment();
			}
			catch(AudioFocusDeniedException)
			{
				PlaybackFinished();
				return;
			}
			catch(Exception e)
			{
				PlaybackFinished();
				OnErrorOccurred(new ExceptionEventArgs(e));
				return;
			}
			
			// False means the queue was empty, so nothing plays and the cleanup runs at once.
			if(playbackStarted)
			{
				pollTimer.Enabled = true;
				State = PlaybackState.PLAYING;
			}
			else
			{
				PlaybackFinished();
			}
		}

		public void Pause()
		{
			if(state == PlaybackState.PLAYING)
			{
				// State changes only if the native call returns OK; on any other result it stays
				// PLAYING.
				if(AudioProcessNativeMethods.PausePlayback(hAntPlay) == AudioLibError.OK)
				{
					State = PlaybackState.PAUSED;
				}
			}
		}

		public void Resume()
		{
			if(state == PlaybackState.PAUSED)
			{
				if(AudioProcessNativeMethods.ResumePlayback(hAntPlay) == AudioLibError.OK)
				{
					State = PlaybackState.PLAYING;
				}
			}
		}

		/// <summary>
		/// Discards remaining queue and reads the queue from the start.
		/// </summary>
		public void Restart()
		{
			// Does nothing while paused or stopped.
			if(state == PlaybackState.PLAYING)
			{
				// Abort makes the native side fire the stopped callback; waiting for it ensures
				// the processing models read next belong to a finished run.
				AudioProcessNativeMethods.Abort(hAntPlay);

				// The TimeoutException is thrown and caught only so that it is logged with a stack
				// trace; execution continues either way.
				if(!processingFinishedEvent.WaitOne(TimeSpan.FromSeconds(WAIT_TIMEOUT_SECS), false))
				{
					try
					{
						throw new TimeoutException();
					}
					catch(Exception e)
					{
						Log.SharedInstance.LogException(Log.Severity.WARNING, e);
					}
				}

				// Models are saved before PlayNextSegment may open a different store and replace
				// currentAudioStore.
				UpdateAudioStoreProcessingModels();
				ResetPlaybackState();

				try
				{
					// Plays the next segment still queued, with positions counted from zero again;
					// the timer stays on. If the queue is empty, a later tick finds the library
					// stopped and finishes playback.
					PlayNextSegment();
				}
				catch(Exception e)
				{
					PlaybackFinished();
					OnErrorOccurred(new ExceptionEventArgs(e));
				}
			}
		}

		public void Stop()
		{
			if(state != PlaybackState.STOPPED)
			{	
				// Cleared before stopping, so the poll timer finds no segment left to start.
				audioQueue.Clear();
				AudioProcessNativeMethods.Stop(hAntPlay);

				if(!processingFinishedEvent.WaitOne(TimeSpan.FromSeconds(WAIT_TIMEOUT_SECS), false))
				{
					try
					{
						throw new TimeoutException();
					}
					catch(Exception e)
					{
						Log.SharedInstance.LogException(Log.Severity.WARNING, e);
					}
				}

				UpdateAudioStoreProcessingModels();

				PlaybackFinished();
			}
		}

		public void ClearQueue()
		{
			audioQueue.Clear();
			// Clears the silences as well as the segments.
			silences = null;
		}

		public void CloseAudioStore()
		{
			// Refused unless STOPPED, because otherwise the open file is the one the handle is
			// reading.
			if(State == PlaybackState.STOPPED)
			{
				DoCloseAudioStore();
			}
		}

		public void Dispose()
		{
			// Stop brings state to STOPPED so that CloseAudioStore acts; both still need the
			// handle, which Destroy releases last.
			Stop();
			CloseAudioStore();
			AudioProcessNativeMethods.Destroy(hAntPlay);
		}
		#region private methods

		protected void OnErrorOccurred(ExceptionEventArgs e)
		{
			if(ErrorOccurred != null)
			{
				ErrorOccurred(this, e);
			}
		}

		protected void OnStateChanged(EventArgs e)
		{
			if(StateChanged != null)
			{
				StateChanged(this, e);
			}
		}

		protected void OnPositionUpdated(EventArgs e)
		{
			if(PositionUpdated != null)
			{
				PositionUpdated(this, e);
			}
		}

		protected void OnPrepareForPlayback(EventArgs e)
		{
			if(PrepareForPlayback != null)
			{
				PrepareForPlayback(this, e);
			}
		}

		protected void OnCleanUpAfterPlayback(EventArgs e)
		{
			if(CleanUpAfterPlayback != null)
			{
				CleanUpAfterPlayback(this, e);
			}
		}

		private void CheckResult(AudioLibError errorCode)
		{
			AudioProcessNativeMethods.CheckResult(errorCode);
		}

		private void ResetPlaybackState()
		{
			prevPlaybackPos = TimeUnit.Zero;
			playbackPos = TimeUnit.Zero;
			posInSegment = TimeUnit.Zero;
			nextSegmentStartTime = TimeUnit.Zero;
			currentSegment = null;
			// Leaves nextSegmentID and the queue untouched.
			segmentInfo.Clear();
		}

		private void OpenAudioStore(AudioStore store)
		{
			// Check for converting store that has not finished converting
			if(store is ConvertingAudioStore)
			{
				ConvertingAudioStore cas = (ConvertingAudioStore)store;
				// While conversion is unfinished, the input store is opened and recorded as
				// current instead.
				if(!cas.ConversionComplete)
				{
					store = cas.InputAudioStore;
				}
			}

			// Consecutive segments from one store keep its file open.
			if(store == currentAudioStore)
				return;
			
			if(currentAudioStore != null)
			{
				DoCloseAudioStore();
			}

			String path = null;
			AudioFormat fmt = store.Format;
			currentSilenceRanges = null;

			// disable timer when we are accessing a file because opening a file 
			// over a network can be slow
			disableTimer = true;
			try
			{
				// A mobile store is a byte range inside its owner's file; the offsets are cast to
				// ulong for the native call.
				if(store is MobileAudioStore)
				{
					MobileAudioStore mas = (MobileAudioStore)store;
					path = mas.Owner.FilePath;
					long start = mas.StartOffset;
					long end = mas.EndOffset; 

					CheckResult(AudioProcessNativeMethods.OpenInputFileWithRange(hAntPlay, path, (ulong)start, (ulong)end, fmt));
				}
				else
				{
					if(store is EmbeddedAudioStore)
					{
						EmbeddedAudioStore eas = (EmbeddedAudioStore)store;
						path = eas.TempFilePath;
					}
					else if(store is ExtFileAudioStore)
					{
						ExtFileAudioStore efas = (ExtFileAudioStore)store;
						path = efas.FullPath;
					}
					else
					{
						throw new NotSupportedException();
					}

					bool exists;
					try
					{
						exists = System.IO.File.Exists(path);
					}
					catch
					{
						// If the existence check itself throws, the file is assumed present and
						// the native open reports the real error.
						exists = true;
					}
					
					if(exists)
					{
						CheckResult(AudioProcessNativeMethods.OpenInputFile(hAntPlay, path, fmt));
					}
					else
						throw new System.IO.FileNotFoundException("The file could not be found.", path);
				}
			}
			catch(Exception e)
			{
				// Every failure, including an unsupported store type (path still null) and a
				// missing file, is wrapped with the path in AudioFileException.
				throw new AudioFileException(e.Message, path, e);
			}
			finally
			{
				disableTimer = false;
			}

			// Set only after a successful open; after a failure it stays null, since any earlier
			// store was already closed.
			currentAudioStore = store;
		}

		private void DoCloseAudioStore()
		{
			if(currentAudioStore != null)
			{
				disableTimer = true;
				try
				{
					// Close failures are only logged, so the store reference is still released
					// below.
					CheckResult(AudioProcessNativeMethods.CloseInputFile(hAntPlay));
				}
				catch(Exception e)
				{
					Log.SharedInstance.LogException(Log.Severity.WARNING, e);
				}
				finally
				{
					disableTimer = false;
				}

				// Need to finish any ConvertingAudioStore to avoid leaving a temporary file behind
				if(currentAudioStore is ConvertingAudioStore)
				{
					ConvertingAudioStore cas = (ConvertingAudioStore)currentAudioStore;
					cas.NotifyConversionComplete();
				}
				
				currentAudioStore = null;
			}
		}

		/// <summary>
		/// Removes and plays the first <see cref="AudioSegmentRef"/> from the queue.
		/// </summary>
		/// <returns>False if the queue was empty, true otherwise.</returns>
		private bool PlayNextSegment()
		{
			if(audioQueue.Count > 0)
			{
				AudioSegmentRef seg;
				seg = audioQueue.RemoveFirst();
				OpenAudioStore(seg.AudioStore);
				
				if(this.currentSegment == null)
				{
					this.currentSegment = seg;
				}

				// disable timer to prevent race conditions
				disableTimer = true;

				try
				{					
					TimeUnit start = seg.Offset;
					TimeUnit end = seg.Offset + seg.Length;
					
					// Order per segment: reset flags, enable playback, set the interval in file
					// milliseconds, apply effects, clear the finished flag, then Start. For
					// example, Offset 2000 ms and Length 500 ms give the interval 2000–2500.
					AudioProcessNativeMethods.ResetProcessingFlags(hAntPlay);
					AudioProcessNativeMethods.EnablePlayback(hAntPlay);
					CheckResult(AudioProcessNativeMethods.SetInputInterval(hAntPlay, start.Milliseconds, end.Milliseconds));
					SetUpOutputProcessingEffects(seg.AudioStore);

					processingFinished = false;
					// Cleared before Start so a stopped callback from the previous segment is not
					// taken for this one.
					processingFinishedEvent.Reset();

					CheckResult(AudioProcessNativeMethods.Start(hAntPlay));
				}
				finally
				{
					disableTimer = false;
				}

				// For segments of 3 s then 2 s: ID 1 starts at 0, ID 2 at 3 s, and
				// nextSegmentStartTime ends at 5 s.
				SegmentInfo segInfo = new SegmentInfo(nextSegmentStartTime, seg);
				segmentInfo[nextSegmentID] = segInfo;
				nextSegmentStartTime += seg.Length;
				nextSegmentID++;

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Called from native code; it only sets the flag and the event, which the timer and the
		/// waits in Stop and Restart read.
		/// </summary>
		private void ProcessingFinishedCallback(IntPtr hSender)
		{
			processingFinished = true;
			processingFinishedEvent.Set();
		}

		/// <summary>
		/// Performs cleanup that is necessary when playback is complete.
		/// </summary>
		private void PlaybackFinished()
		{
			// The timer is disabled first so no tick acts on the cleared state; the store's file
			// stays open until CloseAudioStore or the next open.
			pollTimer.Enabled = false;
			
			State = PlaybackState.STOPPED;
			currentSegment = null;
			segmentInfo.Clear();
			silences = null;
			OnCleanUpAfterPlayback(new EventArgs());
		}

		/// <summary>
		/// Updates the playback position by querying the native audio library.
		/// </summary>
		private void UpdatePlaybackPos()
		{
			int playPos = 0;
			int segmentID = 0;
			// A failed query or an unknown ID leaves all positions unchanged.
			if(AudioProcessNativeMethods.GetPlayPos(hAntPlay, ref playPos, ref segmentID) != AudioLibError.OK)
			{
				return;
			}

			SegmentInfo segInfo;
			if(!segmentInfo.TryGetValue(segmentID, out segInfo))
			{
				return;
			}

			currentSegment = segInfo.Segment;
			// The native position is in file time; subtracting the offset gives the position in
			// the segment. ID 2 with Offset 10 s, TimeInQueue 3 s and native 10.5 s gives 0.5 s in
			// the segment and 3.5 s in the queue.
			posInSegment = TimeUnit.FromMilliseconds(playPos) - segInfo.Segment.Offset;
			playbackPos = segInfo.TimeInQueue + posInSegment;

			// Only forward movement raises PositionUpdated; prevPlaybackPos returns to zero only
			// in ResetPlaybackState.
			if(playbackPos > prevPlaybackPos)
			{
				prevPlaybackPos = playbackPos;
				OnPositionUpdated(new EventArgs());
			}
		}

		/// <summary>
		/// Sets silences in the native audio library
		/// </summary>
		/// <param name="audioStore">The audio store whose silences to set in the native library.</param>
		/// <returns>True if silences were found for the current audio stores, false otherwise</returns>
		private bool SetSilencesForAudioStore(AudioStore audioStore)
		{
			// Read once into a local so the lookup uses one dictionary even if silences is
			// replaced meanwhile.
			IDictionary<AudioStore, IList<TimeRange>> temp = silences;
			if(temp != null)
			{
				IList<TimeRange> list;
				if(!temp.TryGetValue(audioStore, out list))
					return false;
				SetSilenceRanges(list);
				return true;
			}
			else
				return false;
		}

		private void SetSilenceRanges(IList<TimeRange> silenceRanges)
		{
			int[] starts = new int[silenceRanges.Count];
			int[] ends = new int[silenceRanges.Count];

			bool different;
			// Compared first by reference, then by count, then element by element with Equals;
			// equal lists are not sent again.
			if(silenceRanges == currentSilenceRanges)
			{
				different = false;
			}
			else if(currentSilenceRanges == null)
			{
				different = true;
			}
			else if(currentSilenceRanges.Count != silenceRanges.Count)
			{
				different = true;
			}
			else
			{
				different = false;
				for(int i = 0; i < silenceRanges.Count; i++)
				{
					if(!currentSilenceRanges[i].Equals(silenceRanges[i]))
					{
						different = true;
						break;
					}
				}
			}

			if(different)
			{
				for(int i = 0; i < silenceRanges.Count; i++)
				{
					starts[i] = silenceRanges[i].Start.Milliseconds;
					ends[i] = silenceRanges[i].End.Milliseconds;
				}
				CheckResult(AudioProcessNativeMethods.SetSilences(hAntPlay, starts, ends, silenceRanges.Count));
				// Stored as a copy so later changes to the caller's list cannot hide a real
				// difference.
				currentSilenceRanges = new List<TimeRange>(silenceRanges);
			}

		}

		private void SetUpOutputProcessingEffects(AudioStore audioStore)
		{
			// set all processing effects
			CheckResult(AudioProcessNativeMethods.SetSpeed(hAntPlay, this.PlaybackEffects.Speed));

			// With gain normalisation on, AutoVolumeGain is used as the gain; otherwise Gain is
			// used.
			if(this.PlaybackEffects.Preferences.EnableGainNormalisation)
			{
				CheckResult(AudioProcessNativeMethods.SetGain(hAntPlay, this.PlaybackEffects.AutoVolumeGain));
			}
			else
			{
				CheckResult(AudioProcessNativeMethods.SetGain(hAntPlay, this.PlaybackEffects.Gain));
			}

			if(this.PlaybackEffects.SilencesRequired)
			{
				// The result is ignored; if the store has no entry, the ranges sent earlier stay
				// on the handle.
				SetSilencesForAudioStore(audioStore);
			}

			if(this.PlaybackEffects.Preferences.EnableNoiseCancellation)
			{
				CheckResult(AudioProcessNativeMethods.EnableCancel(hAntPlay));
			}

			if(this.PlaybackEffects.Preferences.EnableClickSuppression)
			{
				CheckResult(AudioProcessNativeMethods.EnableSuppression(hAntPlay));
			}

			if(this.PlaybackEffects.Preferences.EnableGainNormalisation)
			{
				CheckResult(AudioProcessNativeMethods.EnableGainNormalization(hAntPlay));
			}

			if(this.PlaybackEffects.Preferences.EnableBrighten)
			{
				CheckResult(AudioProcessNativeMethods.EnableBrighten(hAntPlay));
			}

			if(this.PlaybackEffects.Preferences.EnableThin)
			{
				CheckResult(AudioProcessNativeMethods.EnableThin(hAntPlay));
			}

			if(this.PlaybackEffects.Preferences.EnableLowCut)
			{
				CheckResult(AudioProcessNativeMethods.SetHighPassFilter(hAntPlay, this.PlaybackEffects.LowCutHz));
			}

			if(this.PlaybackEffects.Preferences.EnableHighCut)
			{
				CheckResult(AudioProcessNativeMethods.EnableHighCut(hAntPlay));
			}

			if(this.PlaybackEffects.Preferences.EnableMono)
			{
				CheckResult(AudioProcessNativeMethods.EnableMono(hAntPlay));
			}

			// The result of this call is not checked.
			AudioProcessNativeMethods.SetVoice(hAntPlay, (int)(this.PlaybackEffects.VoiceEffect));

			// set audio processing models (e.g. gain normalisation)
			SetProcessingModelsForAudioStore(audioStore);
		}

		/// <summary>
		/// A null model set sends nothing; a failed send is logged and playback continues.
		/// </summary>
		private void SetProcessingModelsForAudioStore(AudioStore audioStore)
		{
			AudioProcessingModels apm = audioStore.AudioProcessingModels;
			if(apm != null)
			{
				byte[] data = apm.GetData();
				try
				{
					CheckResult(AudioProcessNativeMethods.SetProcessOutputSaveArray(hAntPlay, data));
				}
				catch(AudioException e)
				{
					Log.SharedInstance.LogException(Log.Severity.WARNING, e, "Setting audio processing models");
				}
			}
		}

		/// <summary>
		/// After a run, reads the models the native side has adapted and stores them on the current
		/// store: size first, then a buffer of that size is filled.
		/// </summary>
		private void UpdateAudioStoreProcessingModels()
		{
			if(currentAudioStore == null)
				return;

			if(this.PlaybackEffects.UpdateOutputProcessingModels)
			{
				int arrSize = AudioProcessNativeMethods.GetProcessOutputSaveArraySize(hAntPlay);
				byte[] temp = new byte[arrSize];
				try
				{
					AudioProcessNativeMethods.CheckResult(AudioProcessNativeMethods.GetProcessOutputSaveArray(hAntPlay, temp));
					currentAudioStore.AudioProcessingModels = new AudioProcessingModels(temp);
				}
				catch(AudioException e)
				{
					Log.SharedInstance.LogException(Log.Severity.WARNING, e, "Retrieving audio processing models");
				}
			}
		}

		private void pollTimer_Tick(object sender, EventArgs e)
		{
			// Skips this tick while a file, close or start call on the handle is in progress.
			if(disableTimer)
			{
				return;
			}

			AudioLibState libState = AudioLibState.Stopped;
			disableTimer = true;
			try
			{
				// A failed state query skips the whole tick, including the position update.
				if(AudioProcessNativeMethods.ProcessingFinished(hAntPlay, ref libState) != AudioLibError.OK)
				{
					return;
				}
			}
			finally
			{
				disableTimer = false;
			}

			UpdatePlaybackPos();
			if(audioQueue.Count > 0)
			{
				// The next segment starts only once the stopped callback for the current one has
				// fired.
				if(processingFinished)
				{
					UpdateAudioStoreProcessingModels();
					try
					{
						PlayNextSegment();
					}
					catch(Exception ex)
					{
						PlaybackFinished();
						OnErrorOccurred(new ExceptionEventArgs(ex));
					}
				}
			}
			else
			{
				// queue is empty
				if(libState == AudioLibState.Stopped)
				{
					// make sure we don't update the playback position in case
					// UpdatePlaybackPos was called by an event in the native library
					// between calls to pollTimer_Tick
					playbackPos = nextSegmentStartTime;
					// The position is first set to the end of the last segment, so listeners see
					// the full length before playback stops.
					OnPositionUpdated(new EventArgs());
					
					AudioProcessNativeMethods.Stop(hAntPlay);
					UpdateAudioStoreProcessingModels();
					PlaybackFinished();
				}
			}
		}

		private void PlaybackEffects_PropertyChanged(object sender, AudioNote.Util.PropertyChangedEventArgs e)
		{
			// Only speed and gain changes reach the running handle here; each gain tag sets the
			// gain directly, whatever the normalisation setting.
			if(AudioNote.IO.PlaybackEffects.Tags.Speed.Equals(e.Tag))
			{
				AudioProcessNativeMethods.SetSpeed(hAntPlay, this.PlaybackEffects.Speed);
			}
			else if(AudioNote.IO.PlaybackEffects.Tags.Gain.Equals(e.Tag))
			{
				AudioProcessNativeMethods.SetGain(hAntPlay, this.PlaybackEffects.Gain);
			}
			else if(AudioNote.IO.PlaybackEffects.Tags.AutoVolumeGain.Equals(e.Tag))
			{
				AudioProcessNativeMethods.SetGain(hAntPlay, this.PlaybackEffects.AutoVolumeGain);
			}
		}

		#endregion
	}
}
