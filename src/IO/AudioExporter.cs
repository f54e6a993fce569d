/*
 * Exports a queue of audio segments into one output file through a native processing handle,
 * either copying the audio verbatim or converting it with playback effects and optional
 * still-image video. Start runs StartSync on a worker thread and then reports error, cancellation
 * or completion. StartSync checks and sets up the handle in PrepareExport, writes the segments one
 * by one, and runs CleanUpExport on every exit path. WriteSegment opens each segment's input store
 * and, on the first segment, the output file and the video frames. It then starts the native run
 * and waits on a ManualResetEvent that the native stopped callback sets. Cancel shares that event
 * and the cancelled flag with the writing thread, and the actual processed times are collected as
 * the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AudioNote.Model;
using AudioNote.Util;
using AudioNote.Properties;
using System.Threading;
using System.Drawing;

namespace AudioNote.IO
{

    /// <summary>
    /// Subclasses change the output path through CreateOutputFile and the progress text through
    /// StartingConversion. The OnCancelled, OnComplete and OnErrorOccurred overrides release the
    /// rendered video frames before passing each event on.
    /// </summary>
    class AudioExporter : ProgressiveOperationBase, IDisposable
    {
        #region Public members
        /// <summary>
        /// Limit on the total queue length for WAV output, in seconds (10800 s is three hours).
        /// PrepareExport converts it to milliseconds and refuses longer WAV exports unless
        /// IgnoreWAVLengthLimit is set.
        /// </summary>
        public const int MAX_WAV_FILE_LENGTH_SECS = 10800;

        /// <summary>
        /// AudioFileMetadata is a struct, so this getter returns a copy. To change one field, read
        /// the value, edit it and assign it back. OpenOutputFile reads it when the output file
        /// opens.
        /// </summary>
        public AudioFileMetadata Metadata
        {
            get { return this.metadata; }
            set { this.metadata = value; }
        }

        public bool IgnoreWAVLengthLimit
        {
            get { return ignoreWavLengthLimit; }
            set { ignoreWavLengthLimit = value; }
        }

        /// <summary>
        /// Passed to the native handle just before the output file opens; if that call fails, the
        /// failure is only logged and the export goes on.
        /// </summary>
        public bool EnableFastConversion
        {
            get { return enableFastConversion; }
            set { enableFastConversion = value; }
        }

        /// <summary>
        /// Speed, gain and filter settings applied to each segment when not copying; Speed also
        /// scales video frame durations in AddVideoFrames.
        /// </summary>
        public PlaybackEffects PlaybackEffects
        {
            get;
            private set;
        }

        /// <summary>
        /// Source frames to show as video. PrepareVideoFrames renders them at VideoFrameSize into a
        /// separate list when the export starts, so frames added after that point are not used.
        /// </summary>
        public IList<VideoFrame> VideoFrames
        {
            get;
            private set;
        }

        public Size VideoFrameSize
        {
            get;
            set;
        }

        /// <summary>
        /// Video is produced only while this has a value, VideoFrames is non-empty and the export
        /// is not in copy mode (see VideoEnabled).
        /// </summary>
        public AudioFormat? VideoFormat
        {
            get;
            set;
        }

        /// <summary>
        /// When set, this replaces the input format that OpenAudioStore would otherwise derive from
        /// each store's Format.
        /// </summary>
        public AudioLibFormat? ForceInputFormat
        {
            get;
            set;
        }

        /// <summary>
        /// When true, WriteSegment trims or skips a segment whose start falls inside the range
        /// actually processed for the previous segment.
        /// </summary>
        public bool AvoidOverlaps
        {
            get;
            set;
        }

        /// <summary>
        /// Cast to int and passed to the native OpenOutputFile call; it stays 0 unless set.
        /// </summary>
        public uint OutputChannelCount
        {
            get;
            set;
        }

        /// <summary>
        /// The bitrate flag only takes effect for WAV output (see OpenOutputFile).
        /// </summary>
        public AudioExporter(IEnumerable<AudioSegmentRef> segments, string outputFilename, AudioFormat outputFormat, bool copy)
            : this(segments, outputFilename, outputFormat, copy, false)
        {
            bitRateFlag = AudioOutputBitrateFlag.UNKNOWN;
        }

        public AudioExporter(IEnumerable<AudioSegmentRef> segments, string outputFilename, AudioFormat outputFormat, bool copy, bool embedding) 
            : this(segments, outputFilename, outputFormat,copy,embedding,AudioOutputBitrateFlag.UNKNOWN)
        {
        }

        /// <summary>
        /// Segments are copied into the queue in enumeration order, so later changes to the passed
        /// sequence do not affect the export. copy selects verbatim copying, which PrepareExport
        /// checks against the formats; embedding, together with copy and MP3 output, makes
        /// WriteSegment start each cut a little earlier.
        /// </summary>
        public AudioExporter(IEnumerable<AudioSegmentRef> segments, string outputFilename, AudioFormat outputFormat, bool copy, bool embedding, AudioOutputBitrateFlag bitRate)
        {
            this.bitRateFlag = bitRate;
            this.audioQueue = new AudioQueue();

            foreach (AudioSegmentRef s in segments)
                this.audioQueue.AddLast(s);

            this.outputFilename = outputFilename;
            this.outputFormat = outputFormat;
            this.copy = copy;
            this.embedding = embedding;
            this.metadata = new AudioFileMetadata();
            this.ignoreWavLengthLimit = false;
            this.enableFastConversion = false;
            // The delegate is kept in a field so the same instance is registered with the native
            // side and stays referenced while it may be called.
            this.stoppedDelegate = this.ProcessingStopped;
            this.stoppedEvent = new ManualResetEvent(false);
            // A zero handle means no native processor exists; Cancel and CleanUpExport both test
            // for this.
            this.hAntProcess = IntPtr.Zero;
            this.cancelled = false;
            this.outputFileOpen = false;
            this.currentAudioStore = null;
            this.actualTimes = new AudioMapper();
            this.PlaybackEffects = new PlaybackEffects();
            this.VideoFrames = new List<VideoFrame>();
            this.VideoFrameSize = new Size( 640, 480 );
            this.VideoFormat = AudioFormat.MP4;
            this.ForceInputFormat = null;
            this.AvoidOverlaps = false;
            this.resizedVideoFrames = null;
        }

        /// <summary>
        /// Video frames are rendered on the calling thread before the worker starts, so StartSync
        /// finds them ready and does not render them again.
        /// </summary>
        public override void Start()
        {
            if( this.VideoEnabled )
                this.PrepareVideoFrames();

            // The worker reports exceptions through OnErrorOccurred and does not rethrow them. It
            // raises OnCancelled whenever the cancelled flag is set, even after an error. It
            // raises OnComplete only when StartSync returned without throwing and no cancel
            // happened, passing on the AudioMapper from StartSync.
            ThreadBase thread = ThreadBase.Create(
                delegate()
                {
                    bool success = false;
                    object result = null;

                    try
                    {
                        this.StartSync(out result);
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        this.OnErrorOccurred(new ExceptionEventArgs(ex));
                    }

                    if (this.cancelled)
                        this.OnCancelled(new EventArgs());
                    else if (success)
                        this.OnComplete(new OperationCompletedEventArgs(result));
                }
            );

            thread.Start();
        }

        /// <summary>
        /// Runs the whole export on the calling thread. It returns false when cancelled part way
        /// and true otherwise, with result set to the collected actual times. Exceptions are logged
        /// and rethrown.
        /// </summary>
        public override bool StartSync(out object result)
        {
            // Get ready
            if (this.VideoEnabled && this.resizedVideoFrames == null)
                this.PrepareVideoFrames();

            this.StartingConversion();

            try
            {
                this.PrepareExport();

                // The flag is checked between segments. A cancel during a segment is handled
                // inside WriteSegment by skipping that segment's bookkeeping, and the loop then
                // stops before the next one.
                while (this.audioQueue.Count > 0)
                {
                    if (this.cancelled)
                        break;

                    this.WriteSegment(this.audioQueue.RemoveFirst());
                }

                result = this.actualTimes;
                return !this.cancelled;
            }
            catch (Exception ex)
            {
                Log.SharedInstance.LogException(Log.Severity.ERROR, ex);
                throw;
            }
            finally
            {
                this.CleanUpExport();
            }
        }

        /// <summary>
        /// Acts only while a native handle exists. It sets the flag first so the writing thread
        /// sees it on waking, asks the native side to stop, then blocks until the stopped callback
        /// sets the event.
        /// </summary>
        public override void Cancel()
        {
            if (this.hAntProcess != IntPtr.Zero)
            {
                this.cancelled = true;
                AudioProcessNativeMethods.Stop(this.hAntProcess);
                this.stoppedEvent.WaitOne();
            }
        }

        /// <summary>
        /// Stores a copy of the map with a new list per store, so later edits to the caller's lists
        /// do not change the export; null clears all silences. Keys are kept as given and matched
        /// with TryGetValue when each segment is set up.
        /// </summary>
        public void SetSilences(IDictionary<AudioStore, IList<TimeRange>> newSilenceRanges)
        {
            if (newSilenceRanges == null)
            {
                this.silences = null;
                return;
            }

            Dictionary<AudioStore, IList<TimeRange>> clonedSilences = new Dictionary<AudioStore, IList<TimeRange>>();

            if (newSilenceRanges != null)
                foreach (KeyValuePair<AudioStore, IList<TimeRange>> ranges in newSilenceRanges)
                    clonedSilences[ranges.Key] = new List<TimeRange>(ranges.Value);

            this.silences = clonedSilences;
        }

        public void Dispose()
        {
        }
        #endregion

        #region Public static members
        /// <summary>
        /// Returns the format shared by every segment's store. It returns UNKNOWN when the sequence
        /// is empty, when any store's format is UNKNOWN, or when two formats differ. Example: WAV,
        /// WAV gives WAV; WAV, MP4 gives UNKNOWN.
        /// </summary>
        public static AudioFormat GetSegmentsFormat(IEnumerable<AudioSegmentRef> segments)
        {
            AudioFormat format = AudioFormat.UNKNOWN;

            foreach (AudioSegmentRef seg in segments)
            {
                if (format == AudioFormat.UNKNOWN)
                {
                    format = seg.AudioStore.Format;

                    if (format == AudioFormat.UNKNOWN)
                        return AudioFormat.UNKNOWN;
                }
                else
                {
                    if (seg.AudioStore.Format != format)
                        return AudioFormat.UNKNOWN;
                }
            }

            return format;
        }
        #endregion

        #region Protected properties
        /// <summary>
        /// Video needs a chosen video format and at least one frame, and is off in copy mode.
        /// </summary>
        protected bool VideoEnabled
        {
            get
            {
                return this.VideoFormat.HasValue && this.VideoFrames.Count > 0 && !this.copy;
            }
        }
        #endregion

        #region Protected members
        /// <summary>
        /// Hook called from OpenOutputFile; its return value becomes the output file name. This
        /// version returns the stored name unchanged.
        /// </summary>
        protected virtual string CreateOutputFile(string outputFileName)
        {
            return this.outputFilename;
        }

        /// <summary>
        /// Hook called at the start of StartSync, before any format check or native setup.
        /// </summary>
        protected virtual void StartingConversion()
        {
        }

        /// <summary>
        /// Each completion path releases the rendered frames. DisposeVideoFrames sets the list to
        /// null, so when error and cancel both fire, the second call does nothing.
        /// </summary>
        protected override void OnCancelled(EventArgs e)
        {
            this.DisposeVideoFrames();
            base.OnCancelled(e);
        }

        protected override void OnComplete(OperationCompletedEventArgs e)
        {
            this.DisposeVideoFrames();
            base.OnComplete(e);
        }

        protected override void OnErrorOccurred(ExceptionEventArgs e)
        {
            this.DisposeVideoFrames();
            base.OnErrorOccurred(e);
        }
        #endregion

        #region Private methods
        void CheckResult(AudioLibError result)
        {
            AudioProcessNativeMethods.CheckResult(result);
        }

        /// <summary>
        /// Perform initialization before starting audio export by doing the
        /// following:
        /// 
        /// 1)  Checks to see that the output format is valid and does not
        ///     exceed the maximum file size in the case of WAV.
        ///     
        /// 2)  Calculates the total duration of all the segments to export.
        ///     
        /// 3)  Initializes the ANT library.
        ///     
        ///     a)  Calls AudioProcessNativeMethods.Create() to create an instance
        ///         processing object.
        ///         
        ///     b)  Calls AudioProcessNativeMethods.Init() to initialize the
        ///         resources in the ANT library instance.
        ///         
        ///     c)  Sets copy mode to true or false, depending on whether the
        ///         audio will be copied verbatim into the output or converted.
        ///         
        ///     d)  Sets the processing completed delegate.
        /// </summary>
        private void PrepareExport()
        {
            // Example: the limit becomes 10,800,000 ms, so a WAV queue longer than three hours is
            // refused before any native work starts.
            if (this.outputFormat == AudioFormat.WAV && !this.ignoreWavLengthLimit && this.audioQueue.Length > TimeUnit.FromMilliseconds(MAX_WAV_FILE_LENGTH_SECS * 1000))
                throw new AudioExportException(Resources.ErrExportedFileTooLarge);

            // In copy mode the inputs must share the output format. Mixed or unknown inputs yield
            // UNKNOWN here and are refused below.
            AudioFormat format = AudioExporter.GetSegmentsFormat(this.audioQueue);

            if (this.copy)
            {
                // Allow copying MOV (X264) to MP4.
                if (format != this.outputFormat && (format != AudioFormat.MOV || this.outputFormat != AudioFormat.MP4))
                    throw new IncompatibleFormatsException();
            }
            else
            {
                // MP3 can be the target only in copy mode; converting to MP3 is refused here.
                if (this.outputFormat == AudioFormat.MP3)
                    throw new InvalidFormatException();
            }

            // Totals are sums of segment lengths. Zero-length whole-file segments add nothing
            // here; WriteSegment adds them once the file's duration is known.
            this.totalAudioLength = TimeUnit.Zero;
            this.exportedAudioLength = TimeUnit.Zero;

            foreach (AudioSegmentRef seg in this.audioQueue)
                this.totalAudioLength += seg.Length;

            // Order matters here. The handle is created and initialised before copy mode and the
            // stopped callback are set, and all of this happens before any input or output file
            // opens. A failing step throws, and StartSync's finally still destroys a handle that
            // was created.
            this.CheckResult(AudioProcessNativeMethods.Create(ref this.hAntProcess));
            this.CheckResult(AudioProcessNativeMethods.Init(this.hAntProcess));
            this.CheckResult(AudioProcessNativeMethods.SetCopyMode(this.hAntProcess, this.copy));
            this.CheckResult(AudioProcessNativeMethods.SetStoppedDelegate(this.hAntProcess, this.stoppedDelegate));

            // Video output is configured on the handle here, before the output file opens. The
            // frames themselves are added in AddVideoFrames right after it opens.
            if( this.VideoEnabled )
            {
                AudioLibFormat antVideoFormat = AudioUtils.ConvertVideoFormat( this.VideoFormat.Value );
                this.CheckResult(AudioProcessNativeMethods.EnableVideo( this.hAntProcess, this.VideoFrameSize.Width, this.VideoFrameSize.Height, antVideoFormat ) );
            }

            // Reset so a new export does not start with a cancel or an open output left in these
            // fields.
            this.cancelled = false;
            this.outputFileOpen = false;
        }

        /// <summary>
        /// Opens an audio store, ready for processing.
        /// </summary>
        /// <param name="store">The audio store to open.</param>
        private void OpenAudioStore(AudioStore store)
        {
            // If the same audio store is already open, do nothing.
            if (this.currentAudioStore == store)
                return;

            // Close any open audio file.
            if (this.currentAudioStore != null)
                this.CloseAudioStore();

            AudioLibFormat format;

            // When ForceInputFormat is set, it applies to every store regardless of that store's
            // own Format.
            if( this.ForceInputFormat != null && this.ForceInputFormat.HasValue )
            {
                format = this.ForceInputFormat.Value;
            }
            else
            {
                format = AudioUtils.ConvertFormat( store.Format );
            }

            // What kind of audio store is it?
            if (store is ExtFileAudioStore)
            {
                // Use full file path.
                ExtFileAudioStore extStore = (ExtFileAudioStore)store;

                this.CheckResult(AudioProcessNativeMethods.OpenInputFile(this.hAntProcess, extStore.FullPath, format));
            }
            else if (store is EmbeddedAudioStore)
            {
                // Extract to temporary location, then use temporary file path.
                EmbeddedAudioStore embStore = (EmbeddedAudioStore)store;

                this.CheckResult(AudioProcessNativeMethods.OpenInputFile(this.hAntProcess, embStore.TempFilePath, format));
            }
            else if (store is MobileAudioStore)
            {
                // Directly specify range.
                MobileAudioStore mobStore = (MobileAudioStore)store;

                string filePath = mobStore.Owner.FilePath;
                // The input is a sub-range of the owner's file, given by the store's start and end
                // offsets, so no separate file is opened.
                UInt64 start = (UInt64)mobStore.StartOffset;
                UInt64 end = (UInt64)mobStore.EndOffset;

                this.CheckResult(AudioProcessNativeMethods.OpenInputFileWithRange(this.hAntProcess, filePath, start, end, format));
            }
            else
            {
                // Unknown.
                throw new NotSupportedException();
            }

            // Remember currently open audio file.
            this.currentAudioStore = store;
        }

        /// <summary>
        /// Closes the current open input audio file.
        /// </summary>
        private void CloseAudioStore()
        {
            // Models are read back while this store is still current, because
            // UpdateAudioStoreProcessingModels writes them to currentAudioStore. Clearing it
            // afterwards makes the next OpenAudioStore open its input again.
            if (this.currentAudioStore != null)
            {
                this.UpdateAudioStoreProcessingModels();
                this.CheckResult(AudioProcessNativeMethods.CloseInputFile(this.hAntProcess));
                this.currentAudioStore = null;
            }
        }

        /// <summary>
        /// Opens the output file, ready for writing.
        /// </summary>
        private void OpenOutputFile()
        {
            // Opened at most once per export; WriteSegment calls this only when no output is open.
            if (this.outputFileOpen)
                return;

            // Tags are sent only if a text field is set, and missing ones become empty strings.
            // IsEmpty does not consider album art.
            if (!this.Metadata.IsEmpty)
            {
                string album = this.Metadata.Album == null ? string.Empty : this.Metadata.Album;
                string artist = this.Metadata.Artist == null ? string.Empty : this.Metadata.Artist;
                string title = this.Metadata.Title == null ? string.Empty : this.Metadata.Title;
                AudioProcessNativeMethods.SetMetaData(this.hAntProcess, album, artist, title);
            }

            ImageSetBase albumArt = this.Metadata.AlbumArt;

            AudioOutputBitrateFlag bitRate;

            // The caller's bitrate flag applies only to WAV output; every other format gets
            // UNKNOWN. Example: an MP4 export given a WAV bitrate flag passes UNKNOWN.
            switch (this.outputFormat)
            {
                case AudioFormat.WAV:
                    bitRate = this.bitRateFlag;
                    break;
                default:
                    bitRate = AudioOutputBitrateFlag.UNKNOWN;
                    break;
            }

            // The hook may return a different path. That path replaces the stored name and is used
            // both for the open call and for error messages.
            this.outputFilename = this.CreateOutputFile(this.outputFilename);

            try
            {
                this.CheckResult(AudioProcessNativeMethods.EnableFastConversion(this.hAntProcess, this.enableFastConversion));
            }
            catch (Exception e)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, e, "Setting fast transcode option");
            }

            // Only after a successful open is the file marked open and the overlap history
            // cleared. After a failed open, outputFileOpen stays false and CloseOutputFile does
            // nothing.
            this.CheckResult(AudioProcessNativeMethods.OpenOutputFile(this.hAntProcess, this.outputFilename, this.outputFormat, 0,(int)this.OutputChannelCount,(int)bitRate));
            this.outputFileOpen = true;
            this.lastCopiedRange = null;
        }

        /// <summary>
        /// Closes the output file.
        /// </summary>
        private void CloseOutputFile()
        {
            // Guarded by the flag, so CleanUpExport can call this whether or not an output was
            // ever opened.
            if (this.outputFileOpen)
            {
                this.CheckResult(AudioProcessNativeMethods.CloseOutputFile(this.hAntProcess));
                this.outputFileOpen = false;
            }
        }

        /// <summary>
        /// This method attempts to clean up from an export. Any exceptions 
        /// that are thrown are caught and ignored.
        /// </summary>
        private void CleanUpExport()
        {
            // Input is closed before output, and each close is tried even if the other fails.
            // Failures are logged as warnings, so they do not replace an exception already leaving
            // StartSync.
            try
            {
                this.CloseAudioStore();
            }
            catch (Exception e)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, e);
            }

            try
            {
                this.CloseOutputFile();
            }
            catch (Exception e)
            {
                Log.SharedInstance.LogException(Log.Severity.WARNING, e);
            }

            // The stopped callback is cleared before Destroy. The handle is then zeroed, so a
            // later Cancel does nothing.
            if (this.hAntProcess != IntPtr.Zero)
            {
                AudioProcessNativeMethods.SetStoppedDelegate(this.hAntProcess, null);
                AudioProcessNativeMethods.Destroy(this.hAntProcess);
                this.hAntProcess = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Write a single segment.
        /// </summary>
        private void WriteSegment(AudioSegmentRef segment)
        {
            // Open new input file if needed.
            try
            {
                // Any failure to open the input is rethrown as an IOException naming the store,
                // including NotSupportedException for an unknown store type.
                this.OpenAudioStore(segment.AudioStore);
            }
            catch (Exception e)
            {
                throw new IOException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ErrOpeningAudioFile, segment.AudioStore.Name), e);
            }

            int start_ms;
            int end_ms;
            TimeUnit duration;

            // Open new output file if needed.
            if (!this.outputFileOpen)
            {
                try
                {
                    // The output opens on the first segment, after that segment's input is open.
                    // Video frames are then added once for the whole export.
                    this.OpenOutputFile();
                }
                catch (Exception e)
                {
                    throw new IOException(String.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ErrOpeningAudioFile, this.outputFilename), e);
                }

                this.AddVideoFrames();
            }

            // Offsets are in milliseconds, and the end is offset plus length. Example: offset 2000
            // ms and length 3000 ms give the interval 2000–5000.
            start_ms = segment.Offset.Milliseconds;
            end_ms = segment.Length.Milliseconds + start_ms;
            duration = segment.Length;

            // If both start and end time are zero, process whole file.
            if (start_ms == 0 && end_ms == 0)
            {
                int fileDuration_ms = 0;

                // The whole-file duration was not in the total PrepareExport computed, so it is
                // added now. Example: a 90 s file raises the total by 90 s and becomes this
                // segment's duration for progress.
                this.CheckResult(AudioProcessNativeMethods.GetFileDuration(this.hAntProcess, ref fileDuration_ms));

                duration = TimeUnit.FromMilliseconds(fileDuration_ms);
                this.totalAudioLength += duration;
            }
            else if (this.copy && this.embedding && this.outputFormat == AudioFormat.MP3)
            {
                // Special case - editing a MP3 file by embedding it.
                // As MP3 compresses in packets, cut points may be off. We add a few milliseconds
                // at the beginning to reduce possibility of a word being cut off.
                start_ms = Math.Max(0, start_ms - AudioExporter.MP3_PRE_EDIT_MARGIN);
            }

            // Example: the last range is 1000–5000 ms. A new segment of 3000–8000 becomes
            // 5000–8000. One of 2000–4000 is skipped and adds nothing to the actual times or the
            // exported length. One of 6000–9000 is left as is.
            if (this.AvoidOverlaps && this.lastCopiedRange.HasValue)
            {
                TimeUnit lastStart = this.lastCopiedRange.Value.Start;
                TimeUnit lastEnd = this.lastCopiedRange.Value.End;

                if (start_ms >= lastStart.Milliseconds && start_ms < lastEnd.Milliseconds)
                {
                    if (end_ms <= lastEnd.Milliseconds)
                        return;

                    start_ms = lastEnd.Milliseconds;
                }
            }

            // Effects are set again for each segment, before its interval, because the silences
            // and processing models depend on the current store.
            if( !this.copy )
            {
                this.SetUpOutputProcessingEffects( this.currentAudioStore );
            }
            
            // Set input interval.
            this.CheckResult(AudioProcessNativeMethods.SetInputInterval(this.hAntProcess, start_ms, end_ms));
            
            // Start processing.
            this.stoppedEvent.Reset();

            // The event was reset before Start, so a signal from an earlier segment cannot end
            // this wait early. A failed start throws AudioCopyException.
            if (AudioProcessNativeMethods.Start(this.hAntProcess) != AudioLibError.NO_ERROR)
                throw new AudioCopyException();
 
            if (!this.copy)
            {
                // When converting, this polls every 500 ms to update Progress; when copying, it
                // waits without updates. Example: total 60 s, 20 s exported, native reports
                // 0–10000 ms so far: Progress = 30/60 = 0.5.
                while (!this.stoppedEvent.WaitOne(500, false))
                {
                    int start = 0;
                    int end = 0;

                    if (AudioProcessNativeMethods.GetActualTimes(this.hAntProcess, ref start, ref end) == AudioLibError.NO_ERROR)
                    {
                        TimeUnit current = this.exportedAudioLength + TimeUnit.FromMilliseconds(end - start);
                        this.Progress = (float)(current / this.totalAudioLength);
                    }
                }
            }
            else
                this.stoppedEvent.WaitOne();

            // After a cancel, the actual times and exported length stay unchanged. Otherwise the
            // range from GetActualTimes is recorded for the result and for overlap checks, and
            // progress moves on by the requested duration.
            if (!this.cancelled)
            {
                int start = 0;
                int end = 0;
                
                this.CheckResult(AudioProcessNativeMethods.GetActualTimes(this.hAntProcess, ref start, ref end));

                TimeUnit startUnit = TimeUnit.FromMilliseconds(start);
                TimeUnit endUnit = TimeUnit.FromMilliseconds(end);

                this.actualTimes.AddRange(startUnit,endUnit);
                this.lastCopiedRange = new TimeRange(startUnit, endUnit);

                this.exportedAudioLength += duration;
                this.Progress = (float)(this.exportedAudioLength / this.totalAudioLength);
            }
        }

        /// <summary>
        /// Stopped processing delegate.
        /// </summary>
        private void ProcessingStopped(IntPtr hSender)
        {
            // Called by the native side when a run ends; setting the event releases WriteSegment
            // and any waiting Cancel.
            this.stoppedEvent.Set();
        }

        /// <summary>
        /// Sets the silences for the specified audio store, if any are known for it.
        /// </summary>
        private void SetSilencesForAudioStore(AudioStore audioStore)
        {
            // Stores with no entry, or no map at all, leave the handle's silences unchanged.
            IDictionary<AudioStore, IList<TimeRange>> silences = this.silences;
            IList<TimeRange> storeSilences = null;

            if (silences != null)
            {
                if (!silences.TryGetValue(audioStore, out storeSilences))
                    storeSilences = null;
            }

            if (storeSilences != null)
                this.SetSilenceRanges(storeSilences);
        }

        private void SetUpOutputProcessingEffects( AudioStore store )
        {
            // Gain comes from AutoVolumeGain when normalisation is enabled, otherwise from Gain.
            // Silences and processing models are looked up for the given store only when the
            // effects require them.
            this.CheckResult( AudioProcessNativeMethods.SetSpeed( this.hAntProcess, this.PlaybackEffects.Speed ) );

            if( this.PlaybackEffects.Preferences.EnableGainNormalisation )
                this.CheckResult( AudioProcessNativeMethods.SetGain( this.hAntProcess, this.PlaybackEffects.AutoVolumeGain ) );
            else
                this.CheckResult(AudioProcessNativeMethods.SetGain(this.hAntProcess, this.PlaybackEffects.Gain));

            if( this.PlaybackEffects.SilencesRequired )
                this.SetSilencesForAudioStore( store);

            if( this.PlaybackEffects.Preferences.EnableNoiseCancellation )
                this.CheckResult( AudioProcessNativeMethods.EnableCancel( this.hAntProcess ) );

            if( this.PlaybackEffects.Preferences.EnableClickSuppression )
                this.CheckResult( AudioProcessNativeMethods.EnableSuppression( this.hAntProcess ) );

            if( this.PlaybackEffects.Preferences.EnableGainNormalisation )
                this.CheckResult( AudioProcessNativeMethods.EnableGainNormalization( this.hAntProcess ) );

            if (this.PlaybackEffects.Preferences.EnableBrighten)
                this.CheckResult(AudioProcessNativeMethods.EnableBrighten(this.hAntProcess));

            if (this.PlaybackEffects.Preferences.EnableThin)
                this.CheckResult(AudioProcessNativeMethods.EnableThin(this.hAntProcess));
            
            if( this.PlaybackEffects.Preferences.EnableLowCut )
                this.CheckResult( AudioProcessNativeMethods.SetHighPassFilter( this.hAntProcess, this.PlaybackEffects.LowCutHz ) );

            if( this.PlaybackEffects.Preferences.EnableHighCut )
                this.CheckResult( AudioProcessNativeMethods.EnableHighCut( this.hAntProcess ) );

            if( this.PlaybackEffects.Preferences.EnableMono )
                this.CheckResult( AudioProcessNativeMethods.EnableMono( this.hAntProcess ) );

            if( this.PlaybackEffects.UpdateOutputProcessingModels )
                this.SetProcessingModelsForAudioStore( store );

            if (this.PlaybackEffects.VoiceEffect != AudioProcessNativeMethods.VoiceEffect.None)
                AudioProcessNativeMethods.SetVoice(this.hAntProcess, (int)this.PlaybackEffects.VoiceEffect);
        }

        /// <summary>
        /// Sets silence ranges.
        /// </summary>
        private void SetSilenceRanges(IList<TimeRange> silenceRanges)
        {
            // Ranges are sent as two parallel millisecond arrays. Example: 1–2 s and 5–6 s give
            // starts {1000, 5000}, ends {2000, 6000} and count 2.
            int[] starts = new int[silenceRanges.Count];
            int[] ends = new int[silenceRanges.Count];

            for (int i = 0; i < silenceRanges.Count; i++)
            {
                starts[i] = silenceRanges[i].Start.Milliseconds;
                ends[i] = silenceRanges[i].End.Milliseconds;
            }

            this.CheckResult(AudioProcessNativeMethods.SetSilences(this.hAntProcess, starts, ends, silenceRanges.Count));
        }

        /// <summary>
        /// Sets the processing models for a specified audio store.
        /// </summary>
        /// <param name="audioStore"></param>
        private void SetProcessingModelsForAudioStore(AudioStore audioStore)
        {
            // Models stored on this store by an earlier export are loaded into the handle. A
            // native failure is only logged, and the segment is then processed without them.
            AudioProcessingModels models = audioStore.AudioProcessingModels;
            
            if (models != null)
            {
                byte[] data = models.GetData();

                try
                {
                    this.CheckResult(AudioProcessNativeMethods.SetProcessOutputSaveArray(this.hAntProcess, data));
                }
                catch( AudioException e )
                {
                    Log.SharedInstance.LogException(Log.Severity.WARNING, e, "Setting audio processing models");
                }
            }
        }

        /// <summary>
        /// Updates the processing models for the current input audio store.
        /// </summary>
        private void UpdateAudioStoreProcessingModels()
        {
            // Reads the handle's models into a buffer of the size it reports and saves them on the
            // current store, replacing earlier ones. It is called only from CloseAudioStore while
            // a store is current. A failure is logged and the old models are kept.
            if (this.PlaybackEffects.UpdateOutputProcessingModels)
            {
                int size = AudioProcessNativeMethods.GetProcessOutputSaveArraySize(this.hAntProcess);
                byte[] data = new byte[size];

                try
                {
                    AudioProcessNativeMethods.CheckResult(AudioProcessNativeMethods.GetProcessOutputSaveArray(this.hAntProcess, data));
                    this.currentAudioStore.AudioProcessingModels = new AudioProcessingModels( data );
                }
                catch( AudioException e )
                {
                    Log.SharedInstance.LogException(Log.Severity.WARNING, e, "Retrieving audio processing models");
                }
            }
        }

        private void PrepareVideoFrames()
        {
            int targetWidth = this.VideoFrameSize.Width;
            int targetHeight = this.VideoFrameSize.Height;

            // Builds a new list owned by this exporter; DisposeVideoFrames later disposes its
            // images.
            this.resizedVideoFrames = new List<VideoFrame>();

            foreach( VideoFrame frame in this.VideoFrames )
            {
                TimeUnit duration = frame.DisplayDuration;

                // Frames with zero or negative duration are dropped. A frame with no image or
                // scribble is kept with a null image, which AddVideoFrames sends as a black frame.
                if( duration > TimeUnit.Zero )
                {
                    ImageSetBase resizedImage = null;

                    if( frame.HasImageOrScribble )
                    {
                        using( ImageRendererBase renderer = RendererUtils.CreateRenderer(frame.Image,frame.Scribble) )
                        {
                            // The background is black for a plain image and white when a scribble
                            // is present. The content is placed in the rectangle FitRectangle
                            // computes for the renderer's size and rendered at the full
                            // VideoFrameSize.
                            Color backColor = frame.Scribble.IsEmpty ? Color.Black : Color.White;
                            Rectangle imageRect = GraphicsUtils.FitRectangle( renderer.Size, this.VideoFrameSize, true );
                            resizedImage = renderer.Render( this.VideoFrameSize, imageRect, backColor);
                        }
                    }

                    // The new frame holds only the rendered image and no separate scribble.
                    this.resizedVideoFrames.Add( new VideoFrame( resizedImage, null, duration ) );
                }
            }
        }

        private void DisposeVideoFrames()
        {
            // Disposes the rendered images and drops the list, so a repeat call does nothing and a
            // later StartSync renders the frames again.
            if( this.resizedVideoFrames != null )
            {
                foreach( VideoFrame frame in this.resizedVideoFrames )
                {
                    if( frame.Image != null )
                        frame.Image.Dispose();
                }

                this.resizedVideoFrames = null;
            }
        }

        /// <summary>
        /// Sends every rendered frame once, right after the output opens. Durations are divided by
        /// the playback speed so the video keeps pace with sped-up audio. Example: a 4 s frame at
        /// speed 2.0 is added as 2000 ms.
        /// </summary>
        private void AddVideoFrames()
        {
            if( !this.VideoEnabled )
                return;
			
            int width = this.VideoFrameSize.Width;
            int height = this.VideoFrameSize.Height;
            const int BYTES_PER_PIXEL = 4;

            foreach( VideoFrame frame in this.resizedVideoFrames )
            {
                byte[] data = null;
                TimeUnit duration = frame.DisplayDuration;
                ImageSetBase image = frame.Image;

                if( image == null )
                {
                    // Example: 640x480 gives 1,228,800 bytes, with every fourth byte set to 255.
                    data = new byte[width * height * BYTES_PER_PIXEL];

                    for( int i = 0; i < data.Length; i += BYTES_PER_PIXEL )
                    {
                        // Alpha 100%, all others 0%.
                        data[i + 3] = 255;
                    }
                }
                else
                {
                    // Rendered images are passed as the bytes from GetBitmapData, with their
                    // length sent alongside.
                    data = image.GetBitmapData( true );
                }

                duration = TimeUnit.FromSecondsDouble( duration.Seconds / this.PlaybackEffects.Speed );
                this.CheckResult( AudioProcessNativeMethods.AddVideoFrame( this.hAntProcess, data, data.Length, duration.Milliseconds ) );
            }
        }
        #endregion

        #region Private variables
        /// <summary>
        /// Segments still to write; StartSync removes them from the front.
        /// </summary>
        AudioQueue audioQueue;
        string outputFilename;
        AudioFormat outputFormat;
        AudioOutputBitrateFlag bitRateFlag;
        bool copy;
        bool embedding;
        AudioFileMetadata metadata;
        bool ignoreWavLengthLimit;
        bool enableFastConversion;
        /// <summary>
        /// Native processor handle; zero when none exists.
        /// </summary>
        IntPtr hAntProcess;
        ProcessingStoppedDelegate stoppedDelegate;
        ManualResetEvent stoppedEvent;
        /// <summary>
        /// Set by Cancel and read by the writing thread; PrepareExport clears it.
        /// </summary>
        bool cancelled;
        bool outputFileOpen;
        /// <summary>
        /// The input store now open on the handle, or null. Consecutive segments from one store
        /// reuse the open input.
        /// </summary>
        AudioStore currentAudioStore;
        /// <summary>
        /// Sum of segment lengths plus the whole-file durations found in WriteSegment; Progress
        /// divides by it.
        /// </summary>
        TimeUnit totalAudioLength;
        TimeUnit exportedAudioLength;
        /// <summary>
        /// Actual processed ranges of every completed segment, returned as the export result.
        /// </summary>
        AudioMapper actualTimes;
        /// <summary>
        /// Range processed for the previous segment of the current output, used by AvoidOverlaps;
        /// null until a segment has been written.
        /// </summary>
        TimeRange? lastCopiedRange;
        IDictionary<AudioStore, IList<TimeRange>> silences;
        List<VideoFrame> resizedVideoFrames;

        private const int ANT_AUDIO_FAIL = 0;
        private const int ANT_AUDIO_OK = 1;
        private const int DEFAULT_POLL_INTERVAL = 100;
        /// <summary>
        /// Milliseconds moved back from each cut start when embedding MP3 in copy mode, clamped at
        /// zero. Example: a start of 1000 ms becomes 750 ms, and one of 100 ms becomes 0.
        /// </summary>
        private const int MP3_PRE_EDIT_MARGIN = 250;
        #endregion
    }
}
