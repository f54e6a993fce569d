using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.IO
{
    /// <summary>
    /// Implements audio recording functionality.
    /// </summary>
    class AudioRecorder : AudioProcessorBase, IDisposable
    {
        /// <summary>
        /// Sample rate to use when recording to the backup .wav file.
        /// </summary>
        public const int BACKUP_WAV_SAMPLERATE = 16000;

        /// <summary>
        /// Number of channels to use when recording to the backup .wav file.
        /// </summary>
        /// <remarks>
        /// This is always 1 - no multichannel support.
        /// </remarks>
        public const int BACKUP_WAV_CHANNELS = 1;

        /// <summary>
        /// Flags to use when recording to the backup .wav file.
        /// </summary>
        public const AudioOutputBitrateFlag BACKUP_WAV_FLAGS = AudioOutputBitrateFlag.MULAW;

        /// <summary>
        /// Legacy value (JRT).
        /// </summary>
        private const int ANT_AUDIO_FAIL = 0;

        /// <summary>
        /// Legacy value (JRT).
        /// </summary>
        private const int ANT_AUDIO_OK = 1;

        /// <summary>
        /// The time between position/metering polls (in milliseconds).
        /// </summary>
        private const int DEFAULT_POLL_INTERVAL = 33;

        /// <summary>
        /// Min time between checks for a finished audio chunk.
        /// </summary>
        private const int CHUNK_UPDATE_INTERVAL = 10;

        /// <summary>
        /// Audio chunk size to use.
        /// </summary>
        private const int CHUNK_SIZE = 5369;

        /// <summary>
        /// Default chunking sensitivity.
        /// </summary>
        private const float DEFAULT_SENSITIVITY = 1f;

        /// <summary>
        /// Min time between MFCC updates.
        /// </summary>
        private const int MFCC_UPDATE_INTERVAL = 10;

        /// <summary>
        /// Available recording features.
        /// </summary>
        private AudioLibRecFeatures recFeatures;

        /// <summary>
        /// Current recorder state.
        /// </summary>
        private RecordingState state = RecordingState.STOPPED;

        /// <summary>
        /// Indicates whether or not recording is paused.
        /// </summary>
        private bool paused;

        /// <summary>
        /// Timer used to poll for updates (position, audio level).
        /// </summary>
        private TimerBase updateTimer;

        /// <summary>
        /// Current recording position.
        /// </summary>
        private TimeUnit currentPosition = TimeUnit.Zero;

        /// <summary>
        /// Current audio input level.
        /// </summary>
        private float currentAudioLevel;

        /// <summary>
        /// Timestamp for the last chunk update.
        /// </summary>
        private int lastChunkUpdateTime;

        /// <summary>
        /// Timestamp for the last MFCC update.
        /// </summary>
        private int lastMFCCUpdateTime;

        /// <summary>
        /// The store that we are recording into.
        /// </summary>
        private EmbeddedAudioStore embeddedStore;

        /// <summary>
        /// Chunking sensitivity (0 to 1).
        /// </summary>
        private float chunkingSensitivity = DEFAULT_SENSITIVITY;

        /// <summary>
        /// If true, AGC is enabled while recording.
        /// </summary>
        private bool enableAGC;

        /// <summary>
        /// Set when recording has stopped.
        /// </summary>
        private ManualResetEvent processingFinishedEvent;

        /// <summary>
        /// Strongly hold reference to processing stopped delegate.
        /// </summary>
        private ProcessingStoppedDelegate stoppedDelegate;

        /// <summary>
        /// Start position of the current chunk.
        /// </summary>
        private TimeUnit curChunkStart;

        /// <summary>
        /// Fires when preparation for recording is starting.
        /// </summary>
        /// <remarks>
        /// This is where you should stop any other activities that
        /// could use the audio hardware (i.e. playback).
        /// </remarks>
        public event EventHandler PrepareForRecording;

        /// <summary>
        /// Fires when the recorder has stopped and other activities
        /// can safely resume.
        /// </summary>
        /// <remarks>
        /// This is where you can resume audio hardware activities like
        /// playback after they were halted in PrepareForRecording.
        /// </remarks>
        public event EventHandler CleanUpAfterRecording;

        /// <summary>
        /// Fires when the value of the <see cref="State"/> member changes.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Fires when the value of the <see cref="Paused"/> member changes.
        /// </summary>
        public event EventHandler PausedChanged;

        /// <summary>
        /// Fires when the value of the <see cref="Position"/> member changes.
        /// </summary>
        public event EventHandler PositionUpdated;

        /// <summary>
        /// Fires when the value of the <see cref="AudioLevel"/> member changes.
        /// </summary>
        public event EventHandler AudioLevelUpdated;

        /// <summary>
        /// Fires when one or more of the available audio devices change.
        /// </summary>
        public event EventHandler DeviceInfoUpdated;

        /// <summary>
        /// Current recorder state.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This can be one of the values in <see cref="RecordingState"/>.
        /// </para>
        /// </remarks>
        public RecordingState State
        {
            get
            {
                return state;
            }
            private set
            {
                // StateChanged fires only on an actual transition.
                if (state != value)
                {
                    state = value;
                    OnStateChanged();
                }
            }
        }

        /// <summary>
        /// Indicates whether or not recording is paused.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This has no meaning unless <see cref="State"/> is equal to
        /// <see cref="RecordingState.RECORDING"/>.
        /// </para>
        /// </remarks>
        public bool Paused
        {
            get
            {
                return paused;
            }
            protected set
            {
                if (paused != value)
                {
                    paused = value;
                    OnPausedChanged(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Current recording position.
        /// </summary>
        public TimeUnit Position
        {
            get
            {
                return currentPosition;
            }
            private set
            {
                // PositionUpdated fires only when the value changes; Stop raises it explicitly
                // when it needs an event regardless.
                if (currentPosition != value)
                {
                    currentPosition = value;
                    OnPositionUpdated();
                }
            }
        }

        /// <summary>
        /// The length of audio in the current chunk before the first
        /// phrase (or, if no phrases have been identifed yet, the length of 
        /// audio before the current position).
        /// </summary>
        public TimeUnit CurChunkLeadingSilence
        {
            get
            {
                if (QueueLength > 0)
                {
                    // Queue item 0 is where the first phrase starts and item 1 is where it ends.
                    // Example: chunk start 10 s, queue [12 s, 15 s] and position 20 s give 2 s
                    // leading, 3 s length and 5 s trailing.
                    return GetQueueItem(0) - curChunkStart;
                }
                else
                {
                    // With an empty queue the whole chunk so far counts as leading silence and
                    // CurChunkLength is zero.
                    return Position - curChunkStart;
                }
            }
        }

        /// <summary>
        /// The length of the first phrase in the current chunk (or, if a
        /// phrase has not been identified yet, the length of the audio since
        /// the beginning of the chunk).
        /// </summary>
        public TimeUnit CurChunkLength
        {
            get
            {
                if (QueueLength > 1)
                {
                    return GetQueueItem(1) - GetQueueItem(0);
                }
                else if (QueueLength > 0)
                {
                    // With only a start boundary the phrase is treated as still running. Example:
                    // queue [12 s] at position 14 s gives a length of 2 s and no trailing silence.
                    return Position - GetQueueItem(0);
                }
                else
                {
                    return TimeUnit.Zero;
                }
            }
        }

        /// <summary>
        /// The length of audio in the current chunk after the first phrase.
        /// </summary>
        public TimeUnit CurChunkTrailingSilence
        {
            get
            {
                if (QueueLength > 1)
                {
                    return Position - GetQueueItem(1);
                }
                else
                {
                    return TimeUnit.Zero;
                }
            }
        }

        /// <summary>
        /// Current audio input level in the range 0-1.
        /// </summary>
        public float AudioLevel
        {
            get
            {
                return currentAudioLevel;
            }
            private set
            {
                // Clamped before the comparison, so out-of-range readings such as 1.3 are stored
                // as 1 and fire no event when already at 1.
                value = Math.Max(0f, Math.Min(value, 1f));

                if (currentAudioLevel != value)
                {
                    currentAudioLevel = value;
                    OnAudioLevelUpdated();
                }
            }
        }

        /// <summary>
        /// Indicates whether or not loopback recording is available.
        /// </summary>
        public bool LoopbackAvailable
        {
            get
            {
                // Both features are required, because loopback records from output devices next to
                // the inputs.
                return FeatureEnabled(AudioLibRecFeatures.Loopback) &&
                    FeatureEnabled(AudioLibRecFeatures.MultiDevices);
            }
        }

        /// <summary>
        /// A list of the available input devices.
        /// </summary>
        public List<RecordingDevice> AvailableInputDevices { get; private set; }

        /// <summary>
        /// A list of the available output devices.
        /// </summary>
        public List<RecordingDevice> AvailableOutputDevices { get; private set; }

        /// <summary>
        /// A list of the recording devices/inputs to use.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This is a weird design in that we support multiple record devices/inputs
        /// while at the same time supporting multiple input source types
        /// (i.e. mic/line) as different entries in our RecordingDevice
        /// list (when one would likely suffice if we supported getting
        /// multiple simultaneous input sources from a RecordingDevice).
        /// 
        /// Try to avoid iterating this.
        /// </para>
        /// </remarks>
        public IList<RecordingDevice> RecordDevices { get; private set; }

        /// <summary>
        /// The default input device.
        /// </summary>
        public RecordingDevice DefaultInputDevice { get; private set; }

        /// <summary>
        /// The default output device.
        /// </summary>
        public RecordingDevice DefaultOutputDevice { get; private set; }

        /// <summary>
        /// If true (and the available audio hardware supports it), automatic
        /// gain control will be enabled during recording.
        /// </summary>
        public bool EnableAutoGain
        {
            get
            {
                return enableAGC;
            }
            set
            {
                if (enableAGC != value)
                {
                    enableAGC = value;

                    // Sent immediately only while recording; otherwise Start applies it, provided
                    // the Volume feature is present.
                    if (State == RecordingState.RECORDING)
                    {
                        AudioProcessNativeMethods.EnableAGC(hAntProcess, enableAGC);
                    }
                }
            }
        }

        /// <summary>
        /// If true (and the audio device supports it), audio will not be
        /// passed through a noise filter during recording.
        /// </summary>
        public bool EnableRawStreams
        {
            get;
            set;
        }

        /// <summary>
        /// Controls the frequency with which chunks are created when
        /// recording.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Value should be in the range 0 (less frequent) to 1 (more frequent).
        /// </para>
        /// </remarks>
        public float ChunkingSensitivity
        {
            get
            {
                return chunkingSensitivity;
            }
            set
            {
                // Clamped into range, so 1.5 becomes 1 and -0.2 becomes 0.
                chunkingSensitivity = Math.Max(0f, Math.Min(value, 1f));
            }
        }

        /// <summary>
        /// Sample rate for audio to be recorded (e.g. 11025, 22050, 44100).
        /// </summary>
        public int SampleRate { get; private set; }

        /// <summary>
        /// Number of channels in audio to be recorded.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Should be 1 (mono) or 2 (stereo).
        /// </para>
        /// </remarks>
        public int NumberOfChannels { get; private set; }

        /// <summary>
        /// Bitrate (or nominal bitrate) of audio to be recorded.
        /// </summary>
        public int Bitrate { get; private set; }

        /// <summary>
        /// Initializes the recorder.
        /// </summary>
        public AudioRecorder()
        {
            // We must strongly hold the reference, otherwise back-end goes and hits an
            // object that has got destructed.
            stoppedDelegate = new ProcessingStoppedDelegate(ProcessingFinished);

            // Created unsignalled; it is set only from the native stopped callback.
            processingFinishedEvent = new ManualResetEvent(false);

            //init ANT process
            CheckResult(AudioProcessNativeMethods.Create(ref hAntProcess));

            try
            {
                CheckResult(AudioProcessNativeMethods.Init(hAntProcess));
                CheckResult(AudioProcessNativeMethods.SetCopyMode(hAntProcess, false));
                CheckResult(AudioProcessNativeMethods.SetStoppedDelegate(hAntProcess, stoppedDelegate));

                // Feature flags are read once here, and FeatureEnabled only tests this snapshot.
                // This has to happen before RefreshDeviceInformation below, which branches on
                // MultiDevices.
                recFeatures = AudioProcessNativeMethods.GetRecordingFeatures(hAntProcess);
            }
            catch
            {
                // Dispose never runs when the constructor throws, so the native process is
                // destroyed here before the exception propagates.
                AudioProcessNativeMethods.Destroy(hAntProcess);
                throw;
            }

            //set up polling
            updateTimer = TimerBase.CreateAccurateTimer();
            // 33 ms gives about 30 position and level polls per second.
            updateTimer.Interval = DEFAULT_POLL_INTERVAL;
            updateTimer.Tick += updateTimer_Tick;

            //init state
            currentPosition = TimeUnit.Zero;
            lastChunkUpdateTime = 0;
            lastMFCCUpdateTime = 0;
            paused = false;

            // The device lists must exist before RefreshDeviceInformation, which clears and
            // refills them in place rather than replacing them.
            AvailableInputDevices = new List<RecordingDevice>();
            AvailableOutputDevices = new List<RecordingDevice>();
            RefreshDeviceInformation();
            SetRecordDevices(new RecordingDevice[] { DefaultInputDevice });

            chunkingSensitivity = DEFAULT_SENSITIVITY;
            SampleRate = 0;
            NumberOfChannels = 0;
            Bitrate = 0;
        }

        /// <summary>
        /// Record to new file.
        /// </summary>
        public void Start(AudioStore audioStore, int sampleRate, int channels, int bitrate)
        {
            // Start does nothing unless the recorder is stopped, so a second call while recording
            // leaves the open session untouched.
            if (State != RecordingState.STOPPED)
            {
                return;
            }

            // Cleared before every session so the wait in Stop cannot be satisfied by the signal
            // left over from the previous Stop.
            processingFinishedEvent.Reset();

            SampleRate = sampleRate;
            NumberOfChannels = channels;
            Bitrate = bitrate;

            // Raised before any check below can throw. On the failure paths up to a successful
            // file open, CleanUpAfterRecording is not raised.
            OnPrepareForRecording(new EventArgs());

            if (RecordDevices.Count < 1)
            {
                throw new NoAudioInputsException(Properties.Resources.ErrNoAudioInputs);
            }

            AudioFormat format = audioStore.Format;
            string path;
            long? fileStart;
            bool hasSwitch;

            // Only embedded stores can get a backup file. Store types other than these two throw
            // NotSupportedException before any native setup.
            if (audioStore is EmbeddedAudioStore)
            {
                hasSwitch = true;
                embeddedStore = (EmbeddedAudioStore)audioStore;
                path = embeddedStore.TempFilePath;
                fileStart = null;
            }
            else if (audioStore is ExtFileAudioStore)
            {
                ExtFileAudioStore store = (ExtFileAudioStore)audioStore;
                hasSwitch = false;
                path = store.FullPath;
                fileStart = null;
            }
            else
            {
                throw new NotSupportedException();
            }

            //bump up the bitrate a little so that we don't magically port formats
            if (format == AudioFormat.WMA)
            {
                bitrate += DEFAULT_MIN_CHUNK_LENGTH_MS;
            }

            // Write mu-law (or similarly compressed) audio to a separate 
            // backup .wav file. (This file will only contain recorded
            // audio if the recording process crashes and we use
            // EmbeddedAudioStore.RecoverCrashedTempFiles to create
            // an audio store to replace this one.)
            if (hasSwitch)
            {
                // We support mulaw everywhere because it's in the Windows .wav spec, so
                // there is no need to exclude any other platforms here.
                Set<AudioFormat> disallowed = new Set<AudioFormat>();
                // No backup is written when the main output is already .wav or mu-law. For a WAV
                // main file, BeginCommit copies that file directly instead.
                disallowed.Add(AudioFormat.WAV);
                disallowed.Add(AudioFormat.MuLaw);
                hasSwitch = !disallowed.Contains(format);
            }

            if (hasSwitch)
            {
                try
                {
                    // The backup has the store's base name with a .wav extension and goes to the
                    // second native output at 16 kHz, mono, mu-law.
                    string fileName = embeddedStore.BaseFileName + AudioStore.ExtensionFromFormat(AudioFormat.WAV);
                    EmbeddedAudioStore tempStore = EmbeddedAudioStore.CreateEmptyTempFile(fileName, AudioFormat.WAV);

                    CheckResult(AudioProcessNativeMethods.OpenOutputFile_2(hAntProcess, tempStore.TempFilePath,
                        AudioFormat.WAV, BACKUP_WAV_SAMPLERATE,
                        BACKUP_WAV_CHANNELS, (int)BACKUP_WAV_FLAGS));

                    // Attached only after the native file has opened, so Stop and BeginCommit find
                    // a backup only when one is actually being written.
                    embeddedStore.BackupAudioStore = tempStore;
                }
                catch (Exception ex)
                {
                    AudioProcessNativeMethods.CloseOutputFile(hAntProcess);
                    // Without an embedded store, BeginCommit returns null for this session.
                    embeddedStore = null;

                    // Device errors get the device-initialisation message; every other failure is
                    // reported as a failure to open the file at path.
                    if (ex is AudioException && ((AudioException)ex).ErrorCode == AudioLibError.ANT_ERR_INPUT_DEVICE_ERROR)
                    {
                        throw new AudioException(Properties.Resources.ErrRecordingDeviceInitialisation, ex);
                    }
                    else
                    {
                        throw new AudioException(string.Format(CultureInfo.CurrentCulture,
                            Properties.Resources.ErrOpeningAudioFile, path), ex);
                    }
                }
            }

            try
            {
                CheckResult(AudioProcessNativeMethods.ResetProcessingFlags(hAntProcess));

                // AGC and raw streams are sent to the native process only when the hardware
                // reports the feature; otherwise the property value is kept but not applied.
                if (FeatureEnabled(AudioLibRecFeatures.Volume))
                {
                    CheckResult(AudioProcessNativeMethods.EnableAGC(hAntProcess, enableAGC));
                }

                if (FeatureEnabled(AudioLibRecFeatures.RawStreams))
                {
                    CheckResult(AudioProcessNativeMethods.EnableRawStreams
                        (hAntProcess, EnableRawStreams));
                }

                CheckResult(AudioProcessNativeMethods.EnableChunking(hAntProcess, CHUNK_SIZE));
                // Sensitivity is sent only here, so changing ChunkingSensitivity during a
                // recording takes effect at the next Start.
                CheckResult(AudioProcessNativeMethods.SetChunkingSensitivity(hAntProcess, chunkingSensitivity));

                CheckResult(AudioProcessNativeMethods.EnablePeak(hAntProcess));

                // 3/25/2013 - for now we are only supporting mfcc on one channel as we are using an average of the MFCCs to 
                // 'weight' the time based score. There might be a problem with feature extraction confidence if the 
                // sensitivity to individual mics is too high or too low across multiple mics
                if (MFCC.Enabled && RecordDevices.Count == 1)
                {
                    CheckResult(AudioProcessNativeMethods.EnableComputeMfcc(hAntProcess));
                }

                // An unknown device type throws NotImplementedException here, which the catch
                // below wraps as a recording error.
                SetRecordingDevices();
            }
            catch (Exception ex)
            {
                throw new AudioException(Properties.Resources.ErrRecording, ex);
            }

            StartSilence();

            // Records whether the output file opened, which decides whether CleanUpAfterRecording
            // is raised on failure.
            bool fileOpened = false;
            try
            {
                if (fileStart != null)
                {
                    CheckResult(AudioProcessNativeMethods.OpenOutputFileWithOffset(hAntProcess, path, 
                        (ulong)fileStart.Value, format, sampleRate, channels, bitrate));
                }
                else
                {
                    CheckResult(AudioProcessNativeMethods.OpenOutputFile(hAntProcess, path, 
                        format, sampleRate, channels, bitrate));
                }
                fileOpened = true;

                try
                {
                    // Each nested catch undoes only the step that succeeded: the inner one stops
                    // the native process, the next closes the output file, and the outer one
                    // resets this recorder.
                    CheckResult(AudioProcessNativeMethods.Start(hAntProcess));

                    try
                    {
                        // One timestamp is shared by the MFCC data, the store and the backup store
                        // so that all three agree.
                        DateTime recordDate = DateTime.UtcNow;

                        // 3/25/2013 - for now we are only supporting mfcc on one channel as we are using an average of the MFCCs to 
                        // 'weight' the time based score. There might be a problem with feature extraction confidence if the 
                        // sensitivity to individual mics is too high or too low across multiple mics
                        if (MFCC.Enabled && RecordDevices.Count == 1)
                        {
                            audioStore.MFCC = GetMFCC(recordDate);
                        }

                        audioStore.RecordDateTime = recordDate;
                        if (embeddedStore != null && embeddedStore.BackupAudioStore != null)
                        {
                            embeddedStore.BackupAudioStore.RecordDateTime = audioStore.RecordDateTime;
                        }

                        if (audioStore is MobileAudioStore)
                        {
                            MobileAudioStore mobileStore = (MobileAudioStore)audioStore;
                            mobileStore.Recording = true;
                        }
                    }
                    catch
                    {
                        AudioProcessNativeMethods.Stop(hAntProcess);
                        throw;
                    }
                }
                catch
                {
                    AudioProcessNativeMethods.CloseOutputFile(hAntProcess);
                    throw;
                }
            }
            catch (Exception ex)
            {
                StopSilence();
                audioStore = null;
                embeddedStore = null;

                if (fileOpened)
                {
                    OnCleanUpAfterRecording(new EventArgs());
                }

                if (ex is AudioException && ((AudioException)ex).ErrorCode == AudioLibError.ANT_ERR_INPUT_DEVICE_ERROR)
                {
                    throw new AudioException(Properties.Resources.ErrRecordingDeviceInitialisation, ex);
                }
                else
                {
                    throw new AudioException(string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.ErrOpeningAudioFile, path), ex);
                }
            }

            // The fields are assigned directly, so no PositionUpdated event fires. The tick
            // baselines are set to now so the first poll waits a full interval.
            currentPosition = TimeUnit.Zero;
            curChunkStart = TimeUnit.Zero;
            lastChunkUpdateTime = Environment.TickCount;
            lastMFCCUpdateTime = Environment.TickCount;

            OnAddSection(new AddSectionEventArgs(null));
            BeginProcessing(audioStore);

            // State changes to RECORDING only after every native step has succeeded; from then on
            // EnableAutoGain changes are sent to the native process immediately.
            Paused = false;
            State = RecordingState.RECORDING;
            // The timer starts last so the first tick sees a fully started session.
            updateTimer.Enabled = true;
        }

        /// <summary>
        /// Stop recording.
        /// </summary>
        public void Stop()
        {
            if (State == RecordingState.RECORDING)
            {
                AudioStore audioStore = AudioStore;
                // The timer is stopped first so that no tick polls the native process while it is
                // stopping or after its files are closed.
                updateTimer.Enabled = false;
                CheckResult(AudioProcessNativeMethods.Stop(hAntProcess));
                // Blocks until the native side calls ProcessingFinished through the registered
                // stopped delegate. The chunk and MFCC fetches below come after this wait so they
                // can pick up results produced up to the end of the recording.
                processingFinishedEvent.WaitOne();
                StopSilence();
                FetchChunkResults();
                // 3/25/2013 - for now we are only supporting mfcc on one channel as we are using an average of the MFCCs to 
                // 'weight' the time based score. There might be a problem with feature extraction confidence if the 
                // sensitivity to individual mics is too high or too low across multiple mics
                if (MFCC.Enabled && RecordDevices.Count == 1)
                {
                    FetchMFCCData();
                }

                int lenMs = 0;
                int sampleCount = 0;
                // On failure lenMs stays 0, EndProcessing is skipped, and the Position assignment
                // further down is skipped as well.
                if (AudioProcessNativeMethods.GetActualTimes(hAntProcess, ref sampleCount, ref lenMs) == AudioLibError.ANT_ERR_OK)
                {
                    Position = TimeUnit.FromMilliseconds(lenMs);
                    EndProcessing(lenMs, true);
                    // Moving the chunk start to the end makes the leading silence zero once
                    // recording stops.
                    curChunkStart = TimeUnit.FromMilliseconds(lenMs);
                    // Raised explicitly because the Position setter fires only on a change, and
                    // listeners need to re-read the CurChunk values after curChunkStart moves.
                    OnPositionUpdated();
                }

                AudioProcessNativeMethods.CloseOutputFile(hAntProcess);

                if (audioStore is MobileAudioStore)
                {
                    MobileAudioStore mobileAudio = (MobileAudioStore)audioStore;
                    mobileAudio.Recording = false;
                    mobileAudio.Owner.NotifyMobileStoreClosed(mobileAudio);
                }

                if (embeddedStore != null && embeddedStore.BackupAudioStore != null)
                {
                    EmbeddedAudioStore tempStore = embeddedStore.BackupAudioStore;
                    embeddedStore.BackupAudioStore = null;

                    // The backup is detached from the store before its writer is closed and its
                    // temp store disposed. CloseOutputFile_2 pairs with the OpenOutputFile_2 call
                    // in Start.
                    AudioProcessNativeMethods.CloseOutputFile_2(hAntProcess);
                    tempStore.Dispose();
                }

                if (audioStore is ExtFileAudioStore)
                {
                    ExtFileAudioStore fileStore = (ExtFileAudioStore)audioStore;
                    fileStore.SetFile(fileStore.FullPath);
                }

                AudioLevel = 0f;

                if (lenMs != 0)
                {
                    Position = TimeUnit.FromMilliseconds(lenMs);
                }

                Paused = false;
                // State becomes STOPPED before CleanUpAfterRecording is raised, so those handlers
                // already see the recorder stopped.
                State = RecordingState.STOPPED;

                OnCleanUpAfterRecording(new EventArgs());

                // Cleared last; after this BeginCommit returns null.
                embeddedStore = null;
            }
        }

        /// <summary>
        /// Pauses recording.
        /// </summary>
        public void Pause()
        {
            if (State == RecordingState.RECORDING && !Paused)
            {
                CheckResult(AudioProcessNativeMethods.PauseRecording(hAntProcess));
                // Raising the clean-up event while paused lets playback use the hardware until
                // Resume.
                OnCleanUpAfterRecording(new EventArgs());
                Paused = true;
            }
        }

        /// <summary>
        /// Resumes recording.
        /// </summary>
        public void Resume()
        {
            if (State == RecordingState.RECORDING && Paused)
            {
                // Listeners stop their other audio activity before the native process takes the
                // hardware again.
                OnPrepareForRecording(new EventArgs());
                CheckResult(AudioProcessNativeMethods.ResumeRecording(hAntProcess));
                Paused = false;
            }
        }

        /// <summary>
        /// Completes the current audio chunk.
        /// </summary>
        /// <param name="allowSplit">
        /// If true, the current audio chunk may be short and may split a
        /// phrase. If false, the recording current position must not be
        /// located in the middle of a phrase (except at the end).
        /// </param>
        /// <remarks>
        /// <para>
        /// This method must be called within the <c>AddChunk</c> event
        /// if <c>allowSplit</c> is false.
        /// </para>
        /// </remarks>
        public void FinishChunk(bool allowSplit)
        {
            if (State != RecordingState.RECORDING)
            {
                return;
            }

            // Chunk results are fetched first so the queue holds the newest phrase boundaries
            // before the chunk is closed at the current position.
            FetchChunkResults();
            FinishChunk(Position, TimeUnit.Zero, allowSplit);
        }

        /// <summary>
        /// Completes the current audio chunk at some point in the past.
        /// </summary>
        /// <param name="endPos">
        /// Recommended end position for this chunk. This position is only
        /// used if <c>allowSplit="true"</c>.
        /// </param>
        /// <param name="minChunkLength">
        /// Minimum length for this chunk. This value is only used if
        /// <c>allowSplit="true"</c>.
        /// </param>
        /// <param name="allowSplit">
        /// If true, the current audio chunk may be short and may split a
        /// phrase. If false, the recording current position must not be
        /// located in the middle of a phrase (except at the end).
        /// </param>
        /// <remarks>
        /// <para>
        /// This method must be called within the <c>AddChunk</c> event
        /// if <c>allowSplit</c> is false.
        /// </para>
        /// </remarks>
        public void FinishChunk(TimeUnit endPos, TimeUnit minChunkLength, bool allowSplit)
        {
            // Example: offset 10 s, leading silence 2 s and length 3 s put the first phrase at 12
            // s to 15 s. With allowSplit false, an endPos of 12 s or 16 s finishes the chunk,
            // while 13 s or exactly 15 s is ignored.
            TimeUnit chunkStart = CurChunkOffset + CurChunkLeadingSilence;
            TimeUnit chunkEnd = chunkStart + CurChunkLength;
            // FinishChunkInternal is always told to split here; the guard is what keeps a
            // non-splitting request from ending inside the phrase.
            if (allowSplit || endPos <= chunkStart || endPos > chunkEnd)
            {
                FinishChunkInternal(endPos, minChunkLength, true);
            }
        }

        /// <summary>
        /// Begins preparations to save a recording to a regular sound file
        /// in an <see cref="ExtFileAudioStore"/>.
        /// </summary>
        /// <remarks>
        /// <para>
        /// While recording, this method returns an operation to copy the
        /// backup .wav file (or the recorded .wav file) to a temporary file.
        /// </para>
        /// </remarks>
        public IProgressiveOperation BeginCommit(Document document)
        {
            // A null return means there is nothing to copy, either because no embedded store is
            // being recorded or because recording has stopped.
            if (embeddedStore == null)
            {
                return null;
            }

            if (State == RecordingState.RECORDING)
            {
                EmbeddedAudioStore backupTempStore = embeddedStore.BackupAudioStore;

                // The backup copy is preferred whenever one exists; a WAV main file is copied
                // directly; otherwise unsaved chunks are clipped and no operation is returned.
                if (backupTempStore != null)
                {
                    // This file will already have a WAV extension
                    EmbeddedAudioStore resultTempStore = EmbeddedAudioStore.
                        CreateEmptyTempFile(backupTempStore.Name, backupTempStore.Format);
                    CommitInfo info = new CommitInfo(resultTempStore, document);
                    return new CopyFileOperation(backupTempStore.TempFilePath,
                        resultTempStore.TempFilePath, info);
                }
                else if (embeddedStore.Format == AudioFormat.WAV)
                {
                    // This file will already have a WAV extension
                    EmbeddedAudioStore resultTempStore = EmbeddedAudioStore.
                        CreateEmptyTempFile(embeddedStore.Name, embeddedStore.Format);
                    CommitInfo info = new CommitInfo(resultTempStore, document);
                    return new CopyFileOperation(embeddedStore.TempFilePath,
                        resultTempStore.TempFilePath, info);
                }
                else
                {
                    AudioUtils.ClipUnsavedChunks(document, embeddedStore);
                }
            }

            return null;
        }

        /// <summary>
        /// Completes the commit operation.
        /// </summary>
        /// <param name="result">
        /// Additional info for commit (will be a <see cref="CommitInfo"/>).
        /// </param>
        public void EndCommit(object result)
        {
            // result must be the CommitInfo carried by the operation from BeginCommit; any other
            // type throws InvalidCastException.
            CommitInfo info = (CommitInfo)result;
            EmbeddedAudioStore resultTempStore = info.TempStore;
            Document document = info.Document;

            // The copy was taken while recording was still writing to the file, so FixWAVFile runs
            // on it before it replaces the embedded store.
            CheckResult(AudioProcessNativeMethods.FixWAVFile(hAntProcess, resultTempStore.TempFilePath));

            document.ReplaceAudioStore(embeddedStore, resultTempStore);

            AudioUtils.ClipUnsavedChunks(document, resultTempStore);
        }

        /// <summary>
        /// Indicates if a feature is available.
        /// </summary>
        /// <param name="recFeature">
        /// Feature to check.
        /// </param>
        /// <returns>
        /// True if the feature is available, false otherwise.
        /// </returns>
        public bool FeatureEnabled(AudioLibRecFeatures recFeature)
        {
            // Every bit of recFeature must be present, so a combined flag needs all of its parts,
            // and passing zero returns true.
            return ((recFeatures & recFeature) == recFeature);
        }

        /// <summary>
        /// Re-aquires the list of available audio input devices.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Fires the <see cref="DeviceInfoUpdated"/> event.
        /// </para>
        /// </remarks>
        public void RefreshDeviceInformation()
        {
            if (FeatureEnabled(AudioLibRecFeatures.MultiDevices))
            {
                // Without a matching default id, the default device stays null.
                AvailableInputDevices.Clear();
                RecordingDevice defaultInputDevice;
                AvailableInputDevices.AddRange(GetAvailableDevices(ZenrezaDeviceType.InputDevice,
                    out defaultInputDevice));

                AvailableOutputDevices.Clear();
                RecordingDevice defaultOutputDevice;
                AvailableOutputDevices.AddRange(GetAvailableDevices(ZenrezaDeviceType.OutputDevice,
                    out defaultOutputDevice));

                DefaultInputDevice = defaultInputDevice;
                DefaultOutputDevice = defaultOutputDevice;
            }
            else
            {
                // Without multi-device support there is one unspecified input and no outputs, so
                // loopback cannot be selected.
                AvailableInputDevices.Clear();
                AvailableInputDevices.Add(RecordingDevice.UnspecifiedInputDevice);

                AvailableOutputDevices.Clear();

                DefaultInputDevice = RecordingDevice.UnspecifiedInputDevice;
                DefaultOutputDevice = null;
            }

            OnDeviceInfoUpdated(new EventArgs());
        }

        /// <summary>
        /// Sets the list of devices to record from.
        /// </summary>
        /// <param name="recDevices">
        /// Collection of the devices to record from.
        /// </param>
        public void SetRecordDevices(IEnumerable<RecordingDevice> recDevices)
        {
            // The caller's collection is copied so later changes to it have no effect. The
            // selection reaches the native process only at the next Start.
            List<RecordingDevice> list = new List<RecordingDevice>(recDevices);
            RecordDevices = list.AsReadOnly();
        }

        /// <summary>
        /// Gets the default device selection.
        /// </summary>
        /// <returns>
        /// The default recording device(s)
        /// </returns>
        public RecordingDevice[] GetDefaultDeviceSelection()
        {
            // Input is preferred, then output for loopback. An empty array makes the next Start
            // throw NoAudioInputsException.
            if (DefaultInputDevice != null)
            {
                return new RecordingDevice[] { DefaultInputDevice };
            }
            else if (DefaultOutputDevice != null)
            {
                return new RecordingDevice[] { DefaultOutputDevice };
            }
            else
            {
                return new RecordingDevice[0];
            }
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        public void Dispose()
        {
            // The timer is disposed first so that no tick can reach a destroyed native handle.
            updateTimer.Dispose();
            AudioProcessNativeMethods.Destroy(hAntProcess);
        }

        /// <summary>
        /// Fires the <see cref="PrepareForRecording"/> event.
        /// </summary>
        /// <param name="e">
        /// Event data.
        /// </param>
        protected virtual void OnPrepareForRecording(EventArgs e)
        {
            if (PrepareForRecording != null)
            {
                PrepareForRecording(this, e);
            }
        }

        /// <summary>
        /// Fires the <see cref="CleanUpAfterRecording"/> event.
        /// </summary>
        /// <param name="e">
        /// Event data.
        /// </param>
        protected virtual void OnCleanUpAfterRecording(EventArgs e)
        {
            if (CleanUpAfterRecording != null)
            {
                CleanUpAfterRecording(this, e);
            }
        }

        /// <summary>
        /// Fires the <see cref="StateChanged"/> event.
        /// </summary>
        protected void OnStateChanged()
        {
            if (StateChanged != null)
            {
                StateChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Fires the <see cref="PausedChanged"/> event.
        /// </summary>
        /// <param name="e">
        /// Event data.
        /// </param>
        protected virtual void OnPausedChanged(EventArgs e)
        {
            if (PausedChanged != null)
            {
                PausedChanged(this, e);
            }
        }

        /// <summary>
        /// Fires the <see cref="PositionUpdated"/> event.
        /// </summary>
        protected void OnPositionUpdated()
        {
            if (PositionUpdated != null)
            {
                PositionUpdated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Fires the <see cref="AudioLevelUpdated"/> event.
        /// </summary>
        protected void OnAudioLevelUpdated()
        {
            if (AudioLevelUpdated != null)
            {
                AudioLevelUpdated(this, new EventArgs());
            }
        }

        protected override void OnAddChunk(Chunk chunk)
        {
            // Advanced before the base raises the event, so handlers already see the next chunk's
            // start in the CurChunk properties.
            curChunkStart += chunk.TotalLength;
            base.OnAddChunk(chunk);
        }

        /// <summary>
        /// Fires the <see cref="DeviceInfoUpdated"/> event.
        /// </summary>
        /// <param name="e">
        /// Event data.
        /// </param>
        protected void OnDeviceInfoUpdated(EventArgs e)
        {
            if (DeviceInfoUpdated != null)
            {
                DeviceInfoUpdated(this, e);
            }
        }

        /// <summary>
        /// Sets <see cref="processingFinishedEvent"/> when recording has
        /// ended.
        /// </summary>
        /// <param name="hSender">
        /// The ANT process.
        /// </param>
        private void ProcessingFinished(IntPtr hSender)
        {
            // Called by the native side; it only signals the event that Stop waits on.
            processingFinishedEvent.Set();
        }

        /// <summary>
        /// Configures the devices to record from.
        /// </summary>
        private void SetRecordingDevices()
        {
            List<int> inputIds = new List<int>();
            List<int> outputIds = new List<int>();

            foreach (RecordingDevice recDevice in RecordDevices)
            {
                switch (recDevice.DeviceType)
                {
                    case ZenrezaDeviceType.InputDevice:
                        inputIds.Add(recDevice.Id);
                        break;
                    case ZenrezaDeviceType.OutputDevice:
                        outputIds.Add(recDevice.Id);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            // The input ids are always sent, even when the list is empty; output ids are sent only
            // when loopback is supported.
            CheckResult(AudioProcessNativeMethods.SetRecordingDevices
                 (hAntProcess, inputIds.ToArray(), ZenrezaDeviceType.InputDevice));

            if (FeatureEnabled(AudioLibRecFeatures.Loopback))
            {
                CheckResult(AudioProcessNativeMethods.SetRecordingDevices
                    (hAntProcess, outputIds.ToArray(), ZenrezaDeviceType.OutputDevice));
            }
        }

        /// <summary>
        /// Polls for the current position and updates <see cref="Position"/>.
        /// </summary>
        private void UpdatePosition()
        {
            int lenMs = 0;
            int sampleCount = 0;
            // The result code is ignored here; on a failed call lenMs stays 0 and Position is set
            // to zero.
            AudioProcessNativeMethods.GetActualTimes(hAntProcess, ref sampleCount, ref lenMs);
            Position = TimeUnit.FromMilliseconds(lenMs);
        }

        /// <summary>
        /// Polls for the current chunking results.
        /// </summary>
        private void FetchChunkResults()
        {
            // Each buffer holds 1000 entries. The counts go in as capacities and come back as the
            // number filled, and the arrays are trimmed to those counts before being added.
            int[] startSamples = new int[1000];
            int startSamplesCount = startSamples.Length;
            int[] unknownStarts = new int[1000];
            int unknownStartsCount = unknownStarts.Length;
            // On a native error no results are added during this poll.
            if (AudioProcessNativeMethods.FetchChunkResults(hAntProcess, startSamples, ref startSamplesCount,
                unknownStarts, ref unknownStartsCount) == AudioLibError.ANT_ERR_OK)
            {
                Array.Resize(ref startSamples, startSamplesCount);
                Array.Resize(ref unknownStarts, unknownStartsCount);
                AddResults(startSamples, unknownStarts);
            }
        }

        /// <summary>
        /// Start remover (legacy - now done in ANT code).
        /// </summary>
        private void StartSilence()
        {
        }

        /// <summary>
        /// Stops silence remover (legacy - now done in ANT code).
        /// </summary>
        private void StopSilence()
        {
        }

        /// <summary>
        /// Gets the available recording devices of a given device type.
        /// </summary>
        /// <param name="deviceType">
        /// Device type
        /// </param>
        /// <param name="defaultDevice">
        /// Returns the default device of the requested device type (or null
        /// if there are no devices of the requested device type).
        /// </param>
        /// <returns>
        /// A list of the available devices.
        /// </returns>
        private IList<RecordingDevice> GetAvailableDevices(ZenrezaDeviceType deviceType, out RecordingDevice defaultDevice)
        {
            int numTotalDevices = AudioProcessNativeMethods.
                GetRecordingDeviceCount(hAntProcess, deviceType, true);
            // The default id is looked up once and compared with each device's id below.
            int defaultDeviceID = GetDefaultDeviceID(deviceType);

            List<RecordingDevice> result = new List<RecordingDevice>(numTotalDevices);
            defaultDevice = null;

            for (int i = 0; i < numTotalDevices; i++)
            {
                try
                {
                    string name;
                    CheckResult(AudioProcessNativeMethods.GetRecordingDeviceName
                        (hAntProcess, i, deviceType, out name));

                    int id;
                    CheckResult(AudioProcessNativeMethods.GetRecordingDeviceID
                        (hAntProcess, i, deviceType, out id));

                    RecordingDevice device = new RecordingDevice(name, id, deviceType);

                    if (id == defaultDeviceID)
                    {
                        defaultDevice = device;
                    }

                    result.Add(device);
                }
                catch (AudioException ex)
                {
                    // A device whose name or id cannot be read is logged and left out, so the list
                    // can be shorter than the reported count.
                    Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Getting recording device info");
                }
            }

            //ensure our device ordering gets the first device as default.
            result.Sort(delegate(RecordingDevice a, RecordingDevice b)
            {
                if (a.Id == b.Id)
                {
                    return 0;
                }
                else if (a.Id == defaultDeviceID)
                {
                    return -1;
                }
                else if (b.Id == defaultDeviceID)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            });

            return result;
        }

        private IList<RecordingDevice> GetDeviceList(ZenrezaDeviceType deviceType)
        {
            switch (deviceType)
            {
                case ZenrezaDeviceType.InputDevice:
                    return AvailableInputDevices;
                case ZenrezaDeviceType.OutputDevice:
                    return AvailableOutputDevices;
                default:
                    // Only input and output device types have lists.
                    throw new NotImplementedException();
            }
        }

        private RecordingDevice GetDeviceWithID(ZenrezaDeviceType deviceType, int id)
        {
            foreach (RecordingDevice device in GetDeviceList(deviceType))
            {
                if (id == device.Id)
                {
                    return device;
                }
            }

            // Returns null when no device in the list has this id.
            return null;
        }

        private int GetDefaultDeviceID(ZenrezaDeviceType deviceType)
        {
            int id = -1;

            try
            {
                // Index -1 requests the default device of this type.
                CheckResult(AudioProcessNativeMethods.GetRecordingDeviceID
                    (hAntProcess, -1, deviceType, out id));
            }
            catch (AudioException ex)
            {
                // A failed lookup is logged and not rethrown, so device enumeration carries on.
                Log.SharedInstance.LogException(Log.Severity.WARNING, ex, "Getting default device of type " + deviceType.ToString());
            }

            return id;
        }

        /// <summary>
        /// Fires when the position update timer elapses.
        /// </summary>
        /// <param name="sender">
        /// Sender (this AudioRecorder).
        /// </param>
        /// <param name="e">
        /// Event data.
        /// </param>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            UpdatePosition();

            int currentLevel = 0;
            AudioProcessNativeMethods.GetCurrentLevel(hAntProcess, ref currentLevel);
            // The level is scaled by Int16.MaxValue, so 16384 gives about 0.5. The setter clamps
            // the result into 0 to 1.
            AudioLevel = currentLevel / (float)Int16.MaxValue;

            int currentTime = Environment.TickCount;

            // TickCount differences stay correct across its wraparound in unchecked int
            // arithmetic. With a 10 ms interval and 33 ms ticks, in practice every tick fetches.
            if (currentTime - lastChunkUpdateTime > CHUNK_UPDATE_INTERVAL)
            {
                FetchChunkResults();
                lastChunkUpdateTime = currentTime;
            }

            if (currentTime - lastMFCCUpdateTime > MFCC_UPDATE_INTERVAL)
            {
                // 3/25/2013 - for now we are only supporting mfcc on one channel as we are using an average of the MFCCs to 
                // 'weight' the time based score. There might be a problem with feature extraction confidence if the 
                // sensitivity to individual mics is too high or too low across multiple mics
                if (MFCC.Enabled && RecordDevices.Count == 1)
                {
                    FetchMFCCData();
                }
                lastMFCCUpdateTime = currentTime;
            }
        }

        /// <summary>
        /// Carries the copy's target store and document from BeginCommit through to EndCommit.
        /// </summary>
        private class CommitInfo
        {
            public EmbeddedAudioStore TempStore;
            public Document Document;

            public CommitInfo(EmbeddedAudioStore tempStore, Document document)
            {
                TempStore = tempStore;
                Document = document;
            }
        }
    }
}
