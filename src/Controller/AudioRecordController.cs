/*
 * Drives an audio recorder and turns each chunk it reports into a document chunk tagged with the
 * colour and content link chosen while it was recorded. Start selects devices by record mode and
 * subscribes to the recorder's events. When the recorder enters the recording state, per-session
 * state is reset and StartFile opens the undo step; when it leaves that state, the step is closed
 * and the handlers are removed. The chunk still being recorded, the virtual chunk, carries a
 * pending colour and link that are applied when the recorder delivers it. SetCurrentColour records
 * each colour change as an undo step over a range of chunk indexes, and the device selection is
 * rebuilt whenever the recorder reports new device information.
 */
using System;
using System.Collections.Generic;
using AudioNote.IO;
using AudioNote.Model;
using AudioNote.Util;
using AudioNote.Util.Undo;

namespace AudioNote.Controller {
    internal class AudioRecordController : AudioProcessController,
            IDisposable {
        public event EventHandler StateChanged;
        public event EventHandler RecordDevicesChanged;
        public event EventHandler RecordModeChanged;
        public event EventHandler VirtualChunkUpdated;
        public event EventHandler CurrentColourChanged;

        private AudioRecorder audioRec;
        private RecordingState state;
        private bool disposed;
        /// <summary>
        /// Chunks delivered in the current session; null while stopped and recreated when recording
        /// starts. recordedChunksRO is a read-only view over the same list, so colour steps holding
        /// it also see chunks added later.
        /// </summary>
        private List<Chunk> recordedChunks;
        private IList<Chunk> recordedChunksRO;
        private ContinuousColouringModes continuousColouringMode;
        /// <summary>
        /// Most recent colour step of the session, or null. SetCurrentColour compares its
        /// FirstChunkIndex with the chunk count.
        /// </summary>
        private ColourChangeUndoStep currentColourChange;
        /// <summary>
        /// Colour steps whose LastChunkIndex is still -1, meaning open-ended. audioRec_AddChunk
        /// closes them when continuous colouring is off.
        /// </summary>
        private LinkedList<ColourChangeUndoStep> contColourChanges;
        private OptionalColour currentColour;
        private RecordModes recordMode;
        /// <summary>
        /// Colour that the chunk in progress receives when the recorder delivers it; index Count in
        /// the colour steps refers to it.
        /// </summary>
        private OptionalColour virtualChunkColour;
        private ContentLink virtualChunkLink;
        /// <summary>
        /// Defaults as of the last device update, used to recognise selected devices that were the
        /// defaults at that time.
        /// </summary>
        private RecordingDevice defaultInputDevice;
        private RecordingDevice defaultOutputDevice;

        public AudioRecorder Recorder {
            get { return audioRec; }
        }

        public IList<Chunk> RecordedChunks {
            get { return recordedChunksRO; }
        }

        /// <summary>
        /// Read-only list that SetRecordDevices replaces as a whole.
        /// </summary>
        public IList<RecordingDevice> RecordDevices { get; private set; }

        public RecordModes RecordMode {
            get { return recordMode; }
            set {
                if (recordMode != value) {
                    recordMode = value;
                    OnRecordModeChanged(new EventArgs());
                }
            }
        }

        public bool EnableAGC { get; set; }
        public bool EnableRawStreams { get; set; }

        public ContinuousColouringModes ContinuousColouringMode {
            get { return continuousColouringMode; }
            set { continuousColouringMode = value; }
        }

        public bool ContinuousColouringEnabled {
            get {
                return ContinuousColouringMode !=
                    ContinuousColouringModes.None;
            }
        }

        public AudioNote.IO.RecordingState State {
            get { return state; }
            private set {
                if (state != value) {
                    state = value;
                    OnStateChanged(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Raises VirtualChunkUpdated only when Equals reports a different colour.
        /// </summary>
        public OptionalColour VirtualChunkColour {
            get { return virtualChunkColour; }
            private set {
                if (!virtualChunkColour.Equals(value)) {
                    virtualChunkColour = value;
                    OnVirtualChunkUpdated(new EventArgs());
                }
            }
        }

        public OptionalColour CurrentColour {
            get { return currentColour; }
            private set {
                if (!currentColour.Equals(value)) {
                    currentColour = value;
                    OnCurrentColourChanged(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Public setter so ContentLinkController can create the link on demand; audioRec_AddChunk
        /// resets it to null after each chunk.
        /// </summary>
        public ContentLink VirtualChunkLink {
            get { return virtualChunkLink; }
            set {
                if (virtualChunkLink != value) {
                    virtualChunkLink = value;
                    OnVirtualChunkUpdated(new EventArgs());
                }
            }
        }

        /// <summary>
        /// True only while audioRec_AddChunk is running.
        /// </summary>
        public bool AddingChunk { get; private set; }

        public AudioRecordController(
                AudioRecorder audioRec,
                Document document,
                UndoHistory undoHistory) : base(document, undoHistory) {
            recordedChunks = null;
            recordedChunksRO = null;

            this.audioRec = audioRec;

            // Assigned to the fields directly, so no change events fire during construction.
            state = RecordingState.STOPPED;
            currentColour = OptionalColour.Default;
            virtualChunkColour = OptionalColour.Default;

            // Cached before the default selection is built, so the first DeviceInfoUpdated can
            // tell which selected devices were defaults.
            defaultInputDevice = audioRec.DefaultInputDevice;
            defaultOutputDevice = audioRec.DefaultOutputDevice;

            UseDefaultRecordMode();
            UseDefaultRecordDevices();

            this.audioRec.DeviceInfoUpdated +=
                new EventHandler(audioRec_DeviceInfoUpdated);
        }

        /// <summary>
        /// Must be called while recording, because recordedChunksRO is null otherwise. Worked case:
        /// MobileApp mode, 4 chunks recorded, red current, with its step starting at index 4, the
        /// chunk in progress. Choosing red again makes atColourChangeChunk true and newColour
        /// Default. The new step then starts at 5, chunk 4 stays red, and later chunks get the
        /// default colour. With continuous colouring off, choosing the same colour changes nothing.
        /// </summary>
        public void SetCurrentColour(OptionalColour newColour) {
            OptionalColour oldColour = this.currentColour;

            // True only when the same non-default colour is chosen again.
            bool chunkInProgress = oldColour.Equals(newColour) &&
                !newColour.IsDefault;

            // Also requires that the latest change began at the chunk in progress, whose index
            // equals the number of finished chunks.
            bool atColourChangeChunk = chunkInProgress && currentColourChange != null &&
                currentColourChange.FirstChunkIndex == recordedChunksRO.Count;

            // if we switch to the same colour and continuous colouring is
            // enabled, colour the next chunk with the default colour instead
            // and make it seem like nothing happened at all
            if (oldColour.Equals(newColour) && ContinuousColouringEnabled) {
                newColour = OptionalColour.Default;
            }

            if (!oldColour.Equals(newColour)) {
                int chunkIndex = recordedChunksRO.Count;
                ColourChangeUndoStep step = null;

                // Only the DesktopV3 rule reads this.
                bool isChunkInProgress =
                    this.audioRec.CurChunkTrailingSilence > TimeUnit.Zero;

                bool forceInProgressChunkChange = false;

                if (this.ContinuousColouringMode ==
                        ContinuousColouringModes.DesktopV3) {
                    // In desktop V3, the colour change that begins a new chunk
                    // must actually begin after the chunk, i.e. on the following
                    // chunk. This is to make colour-coded recordings compatible
                    // with the desktop versions. Chunks in progress are unaffected.
                    // If we are in a chunk at this point, move the colour
                    // change back.
                    if (atColourChangeChunk || (chunkInProgress && isChunkInProgress)) {
                        forceInProgressChunkChange = true;
                    }
                }
                else if (this.ContinuousColouringMode ==
                        ContinuousColouringModes.MobileApp) {
                    // In the mobile app settings of the continuous colouring
                    // feature, colour changes can only occur on chunk boundaries.
                    if (atColourChangeChunk) {
                        forceInProgressChunkChange = true;
                    }
                }
                else if (this.ContinuousColouringMode ==
                        ContinuousColouringModes.MobileAppImmediate) {
                    if (atColourChangeChunk) {
                        forceInProgressChunkChange = true;
                    }
                }

                // Forced case: the step starts after the chunk in progress, and that chunk keeps
                // its current pending colour.
                if (forceInProgressChunkChange) {
                    step = new ColourChangeUndoStep(this, oldColour, newColour,
                        chunkIndex + 1, -1);
                }
                else {
                    // Normal case: the step starts at the chunk in progress, which takes the new
                    // colour at once.
                    step = new ColourChangeUndoStep(this, oldColour, newColour,
                        chunkIndex, -1);

                    this.VirtualChunkColour = newColour;
                }

                currentColourChange = step;
                contColourChanges.AddLast(currentColourChange);

                // The step is added inside its own document undo bracket, described as a chunk
                // colour change.
                Document.BeginUndoStep();
                UndoHistory.AddStep(currentColourChange);
                Document.EndUndoStep(Properties.Resources.UndoDescChunkColour);

                // Set last, so CurrentColourChanged fires only after the step is registered.
                CurrentColour = newColour;
            }
        }

        /// <summary>
        /// Does nothing while the recorder is already recording. The handlers are attached before
        /// audioRec.Start so that its switch to recording reaches audioRec_StateChanged. If Start
        /// throws, they are removed again: an AudioFocusDeniedException is swallowed, and any other
        /// exception is rethrown.
        /// </summary>
        public void Start(AudioStore audioStore, int sampleRate, int channels,
                int bitrate) {
            if (audioRec.State != RecordingState.RECORDING) {
                audioRec.RefreshDeviceInformation();

                AddAudioRecEventHandlers();

                audioRec.EnableAutoGain = EnableAGC;
                audioRec.EnableRawStreams = EnableRawStreams;

                // set up audio rec with selected device
                List<RecordingDevice> devices = new List<RecordingDevice>();

                // Keeps selected devices whose type is enabled by the RecordMode flags. With Input
                // alone, output devices are dropped; with Input and Loopback, both kinds are kept.
                foreach (RecordingDevice d in RecordDevices) {
                    switch (d.DeviceType) {
                        case ZenrezaDeviceType.InputDevice:
                            if ((RecordMode & RecordModes.Input) ==
                                    RecordModes.Input) {
                                devices.Add(d);
                            }
                            break;
                        case ZenrezaDeviceType.OutputDevice:
                            if ((RecordMode & RecordModes.Loopback) ==
                                    RecordModes.Loopback) {
                                devices.Add(d);
                            }
                            break;
                    }
                }

                audioRec.SetRecordDevices(devices);

                try {
                    audioRec.Start(audioStore, sampleRate, channels, bitrate);
                }
                catch (AudioFocusDeniedException) {
                    RemoveAudioRecEventHandlers();
                }
                catch {
                    RemoveAudioRecEventHandlers();
                    throw;
                }
            }
        }

        /// <summary>
        /// Calls the recorder only if both the recorder and this controller consider recording
        /// active.
        /// </summary>
        public void Stop() {
            if (audioRec.State != RecordingState.STOPPED &&
                    state != RecordingState.STOPPED) {
                audioRec.Stop();
            }
        }

        /// <summary>
        /// The sequence is copied into a new list, so later changes to the caller's collection have
        /// no effect. The event fires even if the devices are unchanged.
        /// </summary>
        public void SetRecordDevices(IEnumerable<RecordingDevice> newRecDevices) {
            List<RecordingDevice> newDeviceList =
                new List<RecordingDevice>(newRecDevices);
            RecordDevices = newDeviceList.AsReadOnly();
            OnRecordDevicesChanged(new EventArgs());
        }

        public void UseDefaultRecordMode() {
            this.RecordMode = RecordModes.Input;
        }

        public void UseDefaultRecordDevices() {
            SetRecordDevices(GetDefaultDeviceSelection());
        }

        /// <summary>
        /// Input device first, then output; missing defaults are skipped, so the list can be empty.
        /// </summary>
        public IList<RecordingDevice> GetDefaultDeviceSelection() {
            List<RecordingDevice> list = new List<RecordingDevice>();
            RecordingDevice defaultInput = audioRec.DefaultInputDevice;
            RecordingDevice defaultOutput = audioRec.DefaultOutputDevice;

            // add the input device first
            if (defaultInput != null) {
                list.Add(defaultInput);
            }

            if (defaultOutput != null) {
                list.Add(defaultOutput);
            }

            return list;
        }

        /// <summary>
        /// The disposed flag makes repeated calls harmless. Removing with a new delegate instance
        /// works because C# delegates compare by target and method.
        /// </summary>
        public void Dispose() {
            if (!disposed) {
                Stop();
                audioRec.DeviceInfoUpdated -=
                    new EventHandler(audioRec_DeviceInfoUpdated);
                disposed = true;
            }
        }

        protected override string GetUndoDescription() {
            return Properties.Resources.UndoDescRecordAudio;
        }

        /// <summary>
        /// While recording, a section index change also refreshes views of the virtual chunk.
        /// </summary>
        protected override void OnCurrentSectionIndexChanged(EventArgs e) {
            base.OnCurrentSectionIndexChanged(e);

            if (audioRec.State == RecordingState.RECORDING) {
                OnVirtualChunkUpdated(new EventArgs());
            }
        }

        protected virtual void OnStateChanged(EventArgs e) {
            if (StateChanged != null) {
                StateChanged(this, e);
            }
        }

        protected virtual void OnRecordDevicesChanged(EventArgs e) {
            if (RecordDevicesChanged != null) {
                RecordDevicesChanged(this, e);
            }
        }

        protected virtual void OnRecordModeChanged(EventArgs e) {
            if (RecordModeChanged != null) {
                RecordModeChanged(this, e);
            }
        }

        protected virtual void OnVirtualChunkUpdated(EventArgs e) {
            if (VirtualChunkUpdated != null) {
                VirtualChunkUpdated(this, e);
            }
        }

        protected virtual void OnCurrentColourChanged(EventArgs e) {
            if (CurrentColourChanged != null) {
                CurrentColourChanged(this, e);
            }
        }

        /// <summary>
        /// Runs before AddAudioUndoStep.Undo removes chunks, so the recorder stops before the
        /// section shrinks.
        /// </summary>
        protected override void NotifyUndoOperation() {
            base.NotifyUndoOperation();

            // stop recording when an undo step is executed
            audioRec.Stop();
        }

        private void AddAudioRecEventHandlers() {
            audioRec.AddChunk += new EventHandler<AddChunkEventArgs>(
                audioRec_AddChunk);
            audioRec.StateChanged += new EventHandler(audioRec_StateChanged);
            audioRec.PositionUpdated += new EventHandler(
                audioRec_PositionUpdated);
        }

        private void RemoveAudioRecEventHandlers() {
            audioRec.AddChunk -= new EventHandler<AddChunkEventArgs>(
                audioRec_AddChunk);
            audioRec.StateChanged -= new EventHandler(audioRec_StateChanged);
            audioRec.PositionUpdated -= new EventHandler(
                audioRec_PositionUpdated);
        }

        /// <summary>
        /// The chunk is added to recordedChunks first, so open colour steps, whose end follows
        /// Count, grow to include it. The pending colour and link are applied before AddChunk, so
        /// the chunk enters the document already tagged. The link is then cleared, so the next
        /// chunk gets a fresh link from ContentLinkController.
        /// </summary>
        private void audioRec_AddChunk(object sender, AddChunkEventArgs e) {
            AddingChunk = true;
            recordedChunks.Add(e.Chunk);

            Document.BeginUpdate();

            try {
                e.Chunk.OptColour = VirtualChunkColour;
                e.Chunk.Link = VirtualChunkLink;

                AddChunk(e.Chunk);

                OnVirtualChunkUpdated(new EventArgs());

                // apply deferred colour to all chunk changes if continuous colouring
                // is off
                if (!ContinuousColouringEnabled && currentColourChange != null) {
                    foreach (ColourChangeUndoStep cs in contColourChanges) {
                        if (cs.LastChunkIndex == -1) {
                            cs.LastChunkIndex = recordedChunks.Count - 1;
                        }
                    }

                    contColourChanges.Clear();
                    currentColourChange = null;

                    CurrentColour = OptionalColour.Default;
                }

                // The next chunk starts with whatever colour is current now.
                VirtualChunkColour = currentColour;
                VirtualChunkLink = null;
            }
            finally {
                Document.EndUpdate();
                AddingChunk = false;
            }
        }

        /// <summary>
        /// Each new session gets a fresh chunk list, so colour steps from an earlier session keep
        /// the view of the old list they captured. currentColour is written to the field directly
        /// here, without raising CurrentColourChanged.
        /// </summary>
        private void audioRec_StateChanged(object sender, EventArgs e) {
            if (audioRec.State == RecordingState.RECORDING) {
                currentColour = OptionalColour.Default;
                VirtualChunkColour = OptionalColour.Default;
                VirtualChunkLink = null;
                recordedChunks = new List<Chunk>();
                recordedChunksRO = recordedChunks.AsReadOnly();
                currentColourChange = null;
                contColourChanges = new LinkedList<ColourChangeUndoStep>();

				this.State = RecordingState.RECORDING;
                
                // StartFile runs after the session state is reset and State is RECORDING, so chunk
                // additions find recordedChunks ready.
                StartFile();
            }
            else {
                FinishFile();

                OnVirtualChunkUpdated(new EventArgs());
                // The handlers are removed on every stop, so each Start must attach them again.
                RemoveAudioRecEventHandlers();

                this.State = RecordingState.STOPPED;
                currentColour = OptionalColour.Default;
                VirtualChunkColour = OptionalColour.Default;
                VirtualChunkLink = null;
                recordedChunks = null;
                recordedChunksRO = null;
                currentColourChange = null;
                contColourChanges = null;
            }
        }

        private void audioRec_PositionUpdated(object sender, EventArgs e) {
            OnVirtualChunkUpdated(new EventArgs());
        }

        /// <summary>
        /// Selected devices that were the previous defaults are replaced by the new defaults. Other
        /// selected devices are kept only if still available, without duplicates. Example:
        /// selection [old default input A, USB mic B], new default input C, and B unplugged. This
        /// gives [C]; since it has no output device, the new default output is added if one exists.
        /// </summary>
        private void audioRec_DeviceInfoUpdated(object sender, EventArgs e) {
            List<RecordingDevice> newDevices = new List<RecordingDevice>();
            RecordingDevice newDefaultInput = audioRec.DefaultInputDevice;
            RecordingDevice newDefaultOutput = audioRec.DefaultOutputDevice;
            List<RecordingDevice> availableDevices = new List<RecordingDevice>();

            availableDevices.AddRange(audioRec.AvailableInputDevices);
            availableDevices.AddRange(audioRec.AvailableOutputDevices);

            foreach (RecordingDevice curDevice in RecordDevices) {
                // if the user has the default device selected, do not decay
                // the session with the current selection as the default and
                // instead just update the session to the new default (which
                // may be the same thing)
                if (curDevice.Equals(defaultInputDevice)) {
                    if (newDefaultInput != null) {
                        newDevices.Add(newDefaultInput);
                    }
                }
                else if (curDevice.Equals(defaultOutputDevice)) {
                    if (newDefaultOutput != null) {
                        newDevices.Add(newDefaultOutput);
                    }
                }
                else if (availableDevices.Contains(curDevice) &&
                        !newDevices.Contains(curDevice)) {
                    newDevices.Add(curDevice);
                }
            }

            // if the input or output device is no longer present, replace it
            // with the system default
            int inDevices = 0, outDevices = 0;

            foreach (RecordingDevice d in newDevices) {
                switch (d.DeviceType) {
                    case ZenrezaDeviceType.InputDevice:
                        inDevices++;
                        break;
                    case ZenrezaDeviceType.OutputDevice:
                        outDevices++;
                        break;
                }
            }

            if (inDevices == 0 && (newDefaultInput != null)) {
                newDevices.Add(newDefaultInput);
            }

            if (outDevices == 0 && (newDefaultOutput != null)) {
                newDevices.Add(newDefaultOutput);
            }

            // Stored only after the loop, because the loop compares against the previous defaults.
            this.defaultInputDevice = newDefaultInput;
            this.defaultOutputDevice = newDefaultOutput;

            SetRecordDevices(newDevices);
        }

        /// <summary>
        /// Colour change over chunk indexes firstChunkIndex to lastChunkIndex inclusive. A last
        /// index of -1 keeps the range open up to the chunk in progress, at index Count.
        /// </summary>
        private class ColourChangeUndoStep : UndoStep {
            public int FirstChunkIndex {
                get { return firstChunkIndex; }
            }

            public int LastChunkIndex {
                get { return lastChunkIndex; }
                set { lastChunkIndex = value; }
            }

            public int EffectiveLastChunkIndex {
                get {
                    return (lastChunkIndex != -1) ? lastChunkIndex :
                        recordedChunksRO.Count;
                }
            }

            private AudioRecordController owner;
            private OptionalColour oldColour;
            private OptionalColour[] oldColours;
            private OptionalColour newColour;
            /// <summary>
            /// View captured from the owner at construction, so the step keeps working on its own
            /// session's chunks.
            /// </summary>
            private IList<Chunk> recordedChunksRO;
            private int firstChunkIndex;
            private int lastChunkIndex;

            /// <summary>
            /// Snapshots the colours currently in the range. With Count 4, first 4 and last -1, the
            /// effective end is 4, so one colour is captured: the pending one. With first 5, the
            /// length is max(0, 4-5+1) = 0 and the loop does not run.
            /// </summary>
            public ColourChangeUndoStep(AudioRecordController owner,
                    OptionalColour oldColour, OptionalColour newColour,
                    int firstChunkIndex, int lastChunkIndex) :
                    base(Properties.Resources.UndoDescChunkColour) {
                this.owner = owner;
                this.oldColour = oldColour;
                this.newColour = newColour;
                this.firstChunkIndex = firstChunkIndex;
                this.lastChunkIndex = lastChunkIndex;
                this.recordedChunksRO = owner.recordedChunksRO;

                int length = Math.Max(0, this.EffectiveLastChunkIndex -
						firstChunkIndex + 1);
                oldColours = new OptionalColour[length];

                for (int i = firstChunkIndex; i <= this.EffectiveLastChunkIndex; ++i) {
                    oldColours[i - firstChunkIndex] = GetChunkColour(i);
                }
            }

            /// <summary>
            /// An open range may have grown since the snapshot. Indexes past the snapshot get
            /// oldColour: with a snapshot of index 4 alone and Count now 6, chunk 4 gets its saved
            /// colour, while 5 and the pending chunk 6 get oldColour.
            /// </summary>
            public override void Undo() {
                for (int i = firstChunkIndex; i <= this.EffectiveLastChunkIndex;
                        ++i) {
                    int j = i - firstChunkIndex;

                    if (j < oldColours.Length) {
                        SetChunkColour(i, oldColours[j]);
                    }
                    else {
                        // if oldColours isn't long enough, revert everything
                        // back to the previous colour
                        SetChunkColour(i, oldColour);
                    }
                }

                owner.CurrentColour = oldColour;
            }

            /// <summary>
            /// Paints the whole current range, including the chunk in progress if the range reaches
            /// it.
            /// </summary>
            public override void Redo() {
                for (int i = firstChunkIndex; i <= this.EffectiveLastChunkIndex; ++i) {
                    SetChunkColour(i, newColour);
                }

                owner.CurrentColour = newColour;
            }

            /// <summary>
            /// Index Count is the chunk in progress, whose colour is still pending.
            /// </summary>
            private OptionalColour GetChunkColour(int index) {
                if (index == recordedChunksRO.Count) {
                    return owner.VirtualChunkColour;
                }
                else {
                    return recordedChunksRO[index].OptColour;
                }
            }

            /// <summary>
            /// Indexes outside 0..Count are ignored.
            /// </summary>
            private void SetChunkColour(int index, OptionalColour colour) {
                if (index == recordedChunksRO.Count) {
                    owner.VirtualChunkColour = colour;
                }
                else if (index >= 0 && index < recordedChunksRO.Count) {
                    recordedChunksRO[index].OptColour = colour;
                }
            }
        }

        private enum ColourChangeTypes {
            VirtualOnwards,
            AfterVirtual
        }
    }
}
