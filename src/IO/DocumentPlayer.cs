using System;
using System.Linq;
using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.IO
{
	internal class DocumentPlayer : IDisposable
	{
		public const int TRANS_MODE_MIN_PLAY_LENGTH_MS = 2500;

		private Document document;
		private AudioPlayer audioPlayer;
		private TimeUnit startPos;
		private TimeUnit currentPos;
		private PlaybackState state;
		private bool seeking;
		private bool willResume;
		private bool transcriptionMode;
		private bool stopping;
		private DeferredEventHandler resumePlaybackEvent;
		private bool importing;
		private TimeUnit? seekLaterTime;

		public event EventHandler StateChanged;
		public event EventHandler PositionUpdated;
		public event EventHandler<ExceptionEventArgs> ErrorOccurred;

		public Document Document
		{
			get { return document; }
			set
			{
				// Playback is stopped before the handlers are moved to the new document.
				Stop();
				if (document != null)
				{
					RemoveEventHandlers(document);
				}

				document = value;

				if (document != null)
				{
					AddEventHandlers(document);
				}
			}
		}

		public PlaybackState State
		{
			get { return state; }
			protected set
			{
				if (state != value)
				{
					state = value;

					// Events are held back while seeking or while a stop-and-resume is pending, so
					// listeners never see the brief STOPPED state those steps pass through.
					if (!seeking && !willResume)
					{
						OnStateChanged(new EventArgs());
					}
				}
			}
		}

		public TimeUnit Position
		{
			get { return currentPos; }
		}

		public bool TranscriptionMode
		{
			get { return transcriptionMode; }
			set { transcriptionMode = value; }
		}

		public TimeUnit PositionUpdateResolution
		{
			get { return audioPlayer.PositionUpdateResolution; }
			set { audioPlayer.PositionUpdateResolution = value; }
		}

		public PlaybackEffects PlaybackEffects
		{
			get { return audioPlayer.PlaybackEffects; }
		}

        public bool Importing
        {
            get { return importing; }
            set { importing = value; }
        }

        public AudioPlayer AudioPlayer
        {
			get { return audioPlayer; }
        }

		public DocumentPlayer() : this(null)
		{
		}

		public DocumentPlayer(Document document)
		{
			Document = document;

			audioPlayer = new AudioPlayer();
			audioPlayer.StateChanged += new EventHandler(audioPlayer_StateChanged);
			audioPlayer.PositionUpdated += new EventHandler(audioPlayer_PositionUpdated);
			audioPlayer.ErrorOccurred += new EventHandler<ExceptionEventArgs>(audioPlayer_ErrorOccurred);
			audioPlayer.PlaybackEffects.PropertyChanged += PlaybackEffects_PropertyChanged;
			audioPlayer.PlaybackEffects.Preferences.PropertyChanged += PlaybackEffects_PropertyChanged;

			startPos = TimeUnit.Zero;
			currentPos = TimeUnit.Zero;
			state = PlaybackState.STOPPED;
			seeking = false;
			willResume = false;
			transcriptionMode = false;
			stopping = false;

			resumePlaybackEvent = new DeferredEventHandler();
			resumePlaybackEvent.EventOccurred += resumePlaybackEvent_EventOccurred;
		}

		public void Play()
		{
			if (document == null)
			{
				return;
			}

			if (audioPlayer.State == PlaybackState.STOPPED)
			{
				QueueUpSegments();
				startPos = currentPos;
				audioPlayer.Play();
			}
		}

		public void Seek(TimeUnit newPos)
		{
			if (document == null)
			{
				return;
			}

			if (document.Updating)
			{
				// While the document is updating, only the latest requested seek is kept;
				// doc_UpdatingChanged applies it once the update ends.
				seekLaterTime = newPos;
				return;
			}

			newPos = TimeUnit.Max(TimeUnit.Zero, TimeUnit.Min(newPos, document.Length));
			if (newPos == currentPos)
			{
				return;
			}

			// If the player isn't currently playing, just move the position.

			if (audioPlayer.State == PlaybackState.STOPPED)
			{
				currentPos = newPos;
			}

			// If the player is currently playing, restart it.

			else if (audioPlayer.State == PlaybackState.PLAYING)
			{
				// Raising seeking hides the audio player's state changes during the restart;
				// afterwards only a state other than PLAYING is passed on.
				seeking = true;
				currentPos = newPos;
				startPos = currentPos;
				QueueUpSegments();
				audioPlayer.Restart();
				seeking = false;
				if (audioPlayer.State != PlaybackState.PLAYING)
				{
					State = audioPlayer.State;
				}
			}

			// If it's currently paused, pause at a given position.

			else
			{
				// The audio player is stopped but State stays PAUSED; Resume then sees a stopped
				// audio player and queues again from the new currentPos.
				seeking = true;
				audioPlayer.Stop();
				currentPos = newPos;
				seeking = false;
			}

			OnPositionUpdated(new EventArgs());
		}

		public void Pause()
		{
			if (document == null)
			{
				return;
			}

			if (audioPlayer.State == PlaybackState.PLAYING)
			{
				audioPlayer.Pause();
			}
		}

		public void Resume()
		{
			if (document == null)
			{
				return;
			}

			if (State == PlaybackState.PAUSED)
			{
				if (audioPlayer.State == PlaybackState.PAUSED)
				{
					audioPlayer.Resume();
				}
				else if (audioPlayer.State == PlaybackState.STOPPED)
				{
					QueueUpSegments();
					startPos = currentPos;
					audioPlayer.Play();
				}
			}
		}

		public void Stop()
		{
			if (document == null)
			{
				return;
			}

			if (audioPlayer.State != PlaybackState.STOPPED)
			{
				// Raising stopping keeps the audio player's STOPPED from being passed on early;
				// with the audio player stopped, the transcription Seek below only moves the
				// position, and StateChanged is raised once by the assignment after it.
				stopping = true;
				audioPlayer.Stop();
				stopping = false;
				if (transcriptionMode)
				{
					// Return to a position 2 seconds before the one at which
					// playback ended, in case the user wants to replay some
					// audio they maybe wrote. We don't need to do this (i.e.,
					// Seek) when playback ends because the user can manually
					// back up.
					Seek(currentPos - TimeUnit.FromSecondsDouble(2));
				}
				State = PlaybackState.STOPPED;
			}
		}

		public void CloseAudioStore()
		{
			audioPlayer.CloseAudioStore();
		}

		public void Dispose()
		{
			Stop();
			audioPlayer.Dispose();
		}

		protected void OnStateChanged(EventArgs e)
		{
			if (StateChanged != null)
			{
				StateChanged(this, e);
			}
		}
		protected void OnPositionUpdated(EventArgs e)
		{
			if (PositionUpdated != null)
			{
				PositionUpdated(this, e);
			}
		}
		protected void OnErrorOccurred(ExceptionEventArgs e)
		{
			if (ErrorOccurred != null)
			{
				ErrorOccurred(this, e);
			}
		}

		private void AddEventHandlers(Document doc)
		{
			doc.SectionContentsChanged += document_SectionContentsChanged;
			doc.SectionsChanged += doc_SectionsChanged;
			doc.UpdatingChanged += doc_UpdatingChanged;
		}

		private void RemoveEventHandlers(Document doc)
		{
			doc.SectionContentsChanged -= document_SectionContentsChanged;
			doc.SectionsChanged -= doc_SectionsChanged;
			doc.UpdatingChanged -= doc_UpdatingChanged;
		}

		private void QueueUpSegments()
		{
			audioPlayer.ClearQueue();

			if (!Document.HasChunks)
			{
				return;
			}

			// The position is clamped in case the document got shorter while stopped.
			currentPos = TimeUnit.Max(TimeUnit.Zero, TimeUnit.Min(currentPos, document.Length));

			int firstChunkIndex;
			AudioSegmentRef firstSegment = GetFirstPlaybackSegment(currentPos, out firstChunkIndex);
			if (firstSegment != null)
			{
				audioPlayer.AddSegment(firstSegment);
			}

			if (PlaybackEffects.SilencesRequired)
			{
				// This needs to be called if filtering OR DSP is being used
				audioPlayer.SetSilences(document.FindAllSilences());
			}

			for (int i = firstChunkIndex + 1; i < document.AllChunks.Count; i++)
			{
				// In transcription mode, only enqueue 2.5 seconds of audio at a time
				// for your transcription convenience.
				if (transcriptionMode && audioPlayer.QueueLength >= TimeUnit.FromMilliseconds(TRANS_MODE_MIN_PLAY_LENGTH_MS))
				{
					return;
				}

				audioPlayer.AddSegment(document.AllChunks[i].AudioSegment);
			}
		}

		private void RequeueSegments()
		{
			// When we're using the player in transcription mode, updating a
			// segment while it's in the audio queue can get nasty fast. For
			// the sake of simplicity, we're blocking requeuing (and thus
			// updates) when we're in transcription mode.
			if (transcriptionMode)
			{
				return;
			}

			// Estimate what timecode we'll end up needing to replace the audio queue from.
			TimeUnit seekPos = currentPos;
			AudioSegmentRef curSegment = audioPlayer.CurrentSegment;
			if (curSegment != null)
			{
				TimeUnit curSegmentPos = audioPlayer.PositionInCurrentSegment;
				// This is where the queued audio after the current segment begins; e.g. at 10 s, 1
				// s into a 4 s segment, it is 13 s.
				seekPos = currentPos + (curSegment.Length - curSegmentPos);
			}

			// When the estimate reaches the end of the document, the queue is left as it is.
			if (seekPos >= document.Length)
			{
				// We're near the end of the doc - this isn't called for effects resets.
				return;
			}

			// Get updated segments to replace the queue with.
			int firstChunkIndex;
			audioPlayer.ClearQueue();
			AudioSegmentRef firstSegment = GetFirstPlaybackSegment(seekPos, out firstChunkIndex);
			if (firstSegment != null)
			{
				audioPlayer.AddSegment(firstSegment);
			}

			for (int i = firstChunkIndex + 1; i < document.AllChunks.Count; i++)
			{
				audioPlayer.AddSegment(document.AllChunks[i].AudioSegment);
			}
		}

		private AudioSegmentRef GetFirstPlaybackSegment(TimeUnit startTime, out int firstChunk)
		{
			// find the first playback segment, and cut it at the starting position
			firstChunk = document.GetAbsChunkIndexAtTime(startTime);
			TimeUnit chunkStartTime = startTime - document.GetChunkStartTime(firstChunk);
			AudioSegmentRef firstSegment = document.AllChunks[firstChunk].AudioSegment;
			// Element 1 of the cut is the part from the offset onward; callers treat a null result
			// as nothing left to play.
			AudioSegmentRef firstPlaybackSegment = firstSegment.CutRelative(chunkStartTime)[1];
			return firstPlaybackSegment;
		}

		private bool CanContinue()
		{
			// if no segment is currently playing, we can't continue
			if (audioPlayer.CurrentSegment == null)
			{
				return false;
			}

			TimeUnit segmentStart = startPos + audioPlayer.Position;
			AudioSegmentRef playBufferTail = audioPlayer.CurrentSegment;

			TimeUnit posInSegment = audioPlayer.PositionInCurrentSegment;
			// A negative position in the segment means lookahead; segmentStart is shifted by it
			// and the cut is taken from the segment start.
			if (posInSegment < TimeUnit.Zero)
			{
				// lookahead - need to take into account
				segmentStart -= posInSegment;
				posInSegment = TimeUnit.Zero;
			}
			playBufferTail = playBufferTail.CutRelative(posInSegment)[1];

			if (playBufferTail == null)
			{
				// nothing left of the current segment
				return false;
			}

			int chunk;
			AudioSegmentRef playListHead = GetFirstPlaybackSegment(segmentStart, out chunk);

			if (playListHead == null)
			{
				return false;
			}

			if (!playListHead.AudioStore.Equals(playBufferTail.AudioStore))
			{
				// the audiostores are different, so my further examinations
				// would be pointless.
				return false;
			}

			// build a queue as long as the playhead's remaining audio
			AudioQueue playQueue = new AudioQueue();

			playQueue.AddLast(playListHead);
			chunk++;
			// Chunks are added until the queue covers the remaining audio; a second chunk added
			// means the head alone was shorter than the tail.
			while (chunk < document.AllChunks.Count && playQueue.Length < playBufferTail.Length)
			{
				AudioSegmentRef allSegment = document.AllChunks[chunk].AudioSegment;
				// compare the audio stores
				if (!allSegment.AudioStore.Equals(playBufferTail.AudioStore))
				{
					return false;
				}
				playQueue.AddLast(allSegment);
				chunk++;
			}

			// and compare them for identity
			if (playQueue.Count == 1)
			{
				AudioSegmentRef playHead = playQueue.RemoveFirst();
				if (playHead.Offset == playBufferTail.Offset)
				{
					return true;
				}
				else
				{
					return false;
				}
			}

			return false;
		}

		private void HandleDocChanged()
		{
			if (audioPlayer.State == PlaybackState.STOPPED)
			{
				return;
			}

			if (CanContinue())
			{
				RequeueSegments();
			}
			else
			{
				// Stop playback, and then resume it (if required) at the appropriate timecode on the
				// DocumentPlayer's UI thread.
				if (State == PlaybackState.PLAYING && !importing)
				{
					// willResume must be set before Stop so the STOPPED state is not reported; the
					// deferred handler plays again and clears it.
					willResume = true;
					resumePlaybackEvent.NotifyEvent();
				}

				Stop();
			}
		}

		private void document_SectionContentsChanged(object sender, ListChangedEventArgs<Chunk> e)
		{
			// Partial changes and changes made during a batch update are ignored; the end of the
			// update is handled by doc_UpdatingChanged.
			if (e.Complete && (!document.Updating))
			{
				HandleDocChanged();
			}
		}

		private void doc_SectionsChanged(object sender, ListChangedEventArgs<Section> e)
		{
			if (e.Complete && (!document.Updating))
			{
				HandleDocChanged();
			}
		}

		private void doc_UpdatingChanged(object sender, EventArgs e)
		{
			if (!document.Updating)
			{
				// A deferred seek rebuilds the queue itself when playing, so HandleDocChanged is
				// not also called.
				if (seekLaterTime != null && seekLaterTime != currentPos)
				{
					Seek((TimeUnit)seekLaterTime);
				}
				else
				{
					HandleDocChanged();
				}
				seekLaterTime = null;
			}
		}

		private void audioPlayer_StateChanged(object sender, EventArgs e)
		{
			// if a playback loop is propagating an event, don't pass it on
			if (!seeking && !stopping)
			{
				State = audioPlayer.State;
			}
		}

		private void audioPlayer_PositionUpdated(object sender, EventArgs e)
		{
			// The audio player's position is added to startPos, so startPos must be reset to
			// currentPos every time the queue is rebuilt from currentPos.
			currentPos = startPos + audioPlayer.Position;
			OnPositionUpdated(new EventArgs());
		}

		private void audioPlayer_ErrorOccurred(object sender, ExceptionEventArgs e)
		{
			// Clears seeking so an error in the middle of a seek does not keep hiding later state
			// changes.
			seeking = false;
			OnErrorOccurred(e);
		}

		private void resumePlaybackEvent_EventOccurred(object sender, EventArgs e)
		{
			Play();
			willResume = false;

			// Play did not reach PLAYING, so the change held back while willResume was set is
			// reported here.
			if (State != PlaybackState.PLAYING)
			{
				OnStateChanged(new EventArgs());
			}
		}

		private void PlaybackEffects_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (Model.PlaybackEffectsPrefs.Tags.EnableNoiseCancellation.Equals(e.Tag) ||
				Model.PlaybackEffectsPrefs.Tags.EnableClickSuppression.Equals(e.Tag) ||
				Model.PlaybackEffectsPrefs.Tags.EnableGainNormalisation.Equals(e.Tag) ||
				Model.PlaybackEffectsPrefs.Tags.EnableBrighten.Equals(e.Tag) ||
				Model.PlaybackEffectsPrefs.Tags.EnableThin.Equals(e.Tag) ||
				Model.PlaybackEffectsPrefs.Tags.EnableLowCut.Equals(e.Tag) ||
				Model.PlaybackEffectsPrefs.Tags.EnableHighCut.Equals(e.Tag) ||
				PlaybackEffects.Tags.VoiceEffect.Equals(e.Tag) ||
				Model.PlaybackEffectsPrefs.Tags.EnableMono.Equals(e.Tag))
			{
				// While playing, a wholesale restart is the simplest way to
				// apply these changes to the audio being heard.
				if (State == PlaybackState.PLAYING)
				{
					// Requeue the loaded segments from the current position and
					// restart playback with the new effects.
					seeking = true;
					// The finally block resets seeking even if queueing or the restart throws.
					try
					{
						QueueUpSegments();
                        startPos = currentPos;
						audioPlayer.Restart();
					}
					finally
					{
						seeking = false;
					}
				}
			}
		}
	}
}
