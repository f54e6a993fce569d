/*
 * Feeds audio chunks produced by a subclass into the document's current section and records them
 * as one undoable step per file. A subclass calls StartFile to open the step, creating and
 * appending a section if none is current. It then calls AddChunk for each chunk and FinishFile to
 * stop collecting. AddChunk writes into the step opened by the latest StartFile, so StartFile must
 * come first. The current section and its index are kept in step through the document's
 * SectionsChanged event. Undo removes the collected chunks from the end of their section, and Redo
 * appends them again.
 */
using System;
using AudioNote.Model;
using AudioNote.Util;
using AudioNote.Util.Undo;

namespace AudioNote.Controller {
    internal abstract class AudioProcessController {
        /// <summary>
        /// Used both as the description of the document undo step that StartFile closes and as the
        /// argument passed to the audio undo step.
        /// </summary>
        protected abstract string GetUndoDescription();

        public event EventHandler DocumentModified;
        public event EventHandler ChunkAdded;
        public event EventHandler CurrentSectionChanged;
        public event EventHandler CurrentSectionIndexChanged;

        private Document document;
        private UndoHistory undoHistory;
        private Section currentSection;
        private int currentSectionIndex;

        /// <summary>
        /// Step that collects the chunks of the file in progress. StartFile sets it and FinishFile
        /// clears it to null, and AddChunk relies on it being set.
        /// </summary>
        private AddAudioUndoStep currentOperation;

        public Document Document {
            get { return document; }
        }

        public UndoHistory UndoHistory {
            get { return undoHistory; }
        }

        public Section CurrentSection {
            get { return currentSection; }
            // CurrentSectionChanged fires before the index is updated, so its handlers still see
            // the old index. A null section maps to index -1.
            set {
                if (currentSection != value) {
                    currentSection = value;
                    OnCurrentSectionChanged(new EventArgs());

                    if (currentSection == null) {
                        CurrentSectionIndex = -1;
                    } else {
                        CurrentSectionIndex = currentSection.Index;
                    }
                }
            }
        }

        public int CurrentSectionIndex {
            get { return currentSectionIndex; }
            private set {
                if (currentSectionIndex != value) {
                    currentSectionIndex = value;
                    OnCurrentSectionIndexChanged(new EventArgs());
                }
            }
        }

        public AudioProcessController(
                Document document,
                UndoHistory undoHistory) {
            this.document = document;
            this.undoHistory = undoHistory;
            this.currentSection = null;
            // -1 means no section is current, matching what the CurrentSection setter stores for
            // null.
            this.currentSectionIndex = -1;
            this.currentOperation = null;
            document.SectionsChanged +=
                new EventHandler<ListChangedEventArgs<Section>>(
                    document_SectionsChanged);
        }

        /// <summary>
        /// Section creation and registration of the audio step happen between one
        /// BeginUndoStep/EndUndoStep pair on the document. The step stores the section's index
        /// rather than the section, and Undo and Redo look the section up by that index.
        /// </summary>
        protected void StartFile() {
            document.BeginUndoStep();

            if (currentSection == null) {
                currentSection = new Section();
                document.Sections.Add(currentSection);
            }

            currentOperation = new AddAudioUndoStep(
                GetUndoDescription(),
                this,
                currentSection.Index);
            // The step is registered while still empty, and AddChunk fills the same object later.
            undoHistory.AddStep(currentOperation);

            document.EndUndoStep(GetUndoDescription());
        }

        protected void FinishFile() {
            currentOperation = null;
        }

        /// <summary>
        /// Undo recording is suspended while the chunk goes into the section, because
        /// currentOperation already tracks it. The finally block resumes undo even if an add
        /// throws, and the events fire only after the chunk is in both lists.
        /// </summary>
        protected void AddChunk(Chunk chunk) {
            document.SuspendUndo();

            try {
                currentSection.Chunks.Add(chunk);
                currentOperation.Chunks.AddLast(chunk);
            }
            finally {
                document.ResumeUndo();
            }

            OnDocumentModified(new EventArgs());
            OnChunkAdded(new EventArgs());
        }

        /// <summary>
        /// Hook run at the start of AddAudioUndoStep.Undo, before any chunk is removed.
        /// </summary>
        protected virtual void NotifyUndoOperation() {
        }

        protected virtual void OnCurrentSectionChanged(EventArgs e) {
            if (CurrentSectionChanged != null) {
                CurrentSectionChanged(this, e);
            }
        }

        protected virtual void OnCurrentSectionIndexChanged(EventArgs e) {
            if (CurrentSectionIndexChanged != null) {
                CurrentSectionIndexChanged(this, e);
            }
        }

        protected void OnDocumentModified(EventArgs e) {
            if (DocumentModified != null) {
                DocumentModified(this, e);
            }
        }

        protected void OnChunkAdded(EventArgs e) {
            if (ChunkAdded != null) {
                ChunkAdded(this, e);
            }
        }

        /// <summary>
        /// Acts only once the change is complete. It reads the index back from the section itself,
        /// because inserting or removing earlier sections shifts it.
        /// </summary>
        private void document_SectionsChanged(object sender,
                ListChangedEventArgs<Section> e) {
            if (e.Complete) {
                if (CurrentSection != null) {
                    CurrentSectionIndex = CurrentSection.Index;
                }
            }
        }

        private class AddAudioUndoStep : UndoStep {
            public System.Collections.Generic.LinkedList<Chunk> Chunks {
                get { return chunks; }
            }

            private AudioProcessController owner;
            /// <summary>
            /// Section index captured when the file started, and used by both Undo and Redo.
            /// </summary>
            private int firstSectionIndex;

            private System.Collections.Generic.LinkedList<Chunk> chunks;

            public AddAudioUndoStep(
                    string undoDesc,
                    AudioProcessController owner,
                    int firstSectionIndex) {
                this.owner = owner;
                this.firstSectionIndex = firstSectionIndex;

                chunks = new System.Collections.Generic.LinkedList<Chunk>();
            }

            /// <summary>
            /// Removes as many chunks as were collected from the end of the section, so it relies
            /// on them still being the last ones. For example, with 10 chunks in the section and 3
            /// in the step, indexes 7 to 9 are removed.
            /// </summary>
            public override void Undo() {
                owner.NotifyUndoOperation();

                Section s = owner.document.Sections[firstSectionIndex];
                s.Chunks.RemoveRange(s.Chunks.Count - chunks.Count, chunks.Count);
            }

            /// <summary>
            /// Appends the same chunk objects back at the end of the section, in their recorded
            /// order.
            /// </summary>
            public override void Redo() {
                Section s = owner.document.Sections[firstSectionIndex];
                s.Chunks.AddRange(chunks);
            }
        }
    }
}
