using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AudioNote.Util;
using AudioNote.Util.Undo;
using AudioNote.Properties;

namespace AudioNote.Model
{
    /// <summary>
    /// Represents the whole document - metadata and content.
    /// </summary>
    class Document : ICloneable, IUndoableRoot
    {
        Metadata metadata;
        UndoableList<Section> sections;
        int beginUpdateCount = 0;

        /// <summary>
        /// Raised when metadata changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> MetadataUpdated;

        /// <summary>
        /// Raised when sections are inserted or deleted.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<Section>> SectionsChanged;
        /// <summary>
        /// Raised when chunks are inserted or deleted
        /// </summary>
        public event EventHandler<ListChangedEventArgs<Chunk>> SectionContentsChanged;
        /// <summary>
        /// Raised when a section's properties are updated.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> SectionUpdated;
        /// <summary>
        /// Raised when a chunk's properties are updated.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ChunkUpdated;
        /// <summary>
        /// Raised when the document is about to begin an undo/redo step.
        /// </summary>
        public event EventHandler ShouldBeginUndoStep;
        /// <summary>
        /// Raised when the document has finished an undo/redo step.  The handler has the option to cancel the step.
        /// </summary>
        public event EventHandler<EndUndoStepEventArgs> ShouldEndUndoStep;
        /// <summary>
        /// Raised when the value of Updating changes (see note for BeginUpdate).
        /// </summary>
        public event EventHandler UpdatingChanged;
        /// <summary>
        /// Raised when markers are added or removed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<Marker>> MarkerListChanged;
        /// <summary>
        /// Raised when properties of a marker are changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> MarkerUpdated;
        /// <summary>
        /// Raised when the document has created an undoable change but is not yet able to complete the step.
        /// </summary>
        public event EventHandler<UndoableChangeEventArgs> UndoableChange;
        /// <summary>
        /// Raised when another component wishes to perform undoable actions that are not known to the document.
        /// </summary>
        public event EventHandler ShouldSuspendUndo;
        /// <summary>
        /// Raised when the document is able to service undo/redo steps again.
        /// </summary>
        public event EventHandler ShouldResumeUndo;
        /// <summary>
        /// Raised when the text content of a section has changed.
        /// </summary>
        public event EventHandler<RichTextChangedEventArgs> TextChanged;
        /// <summary>
        /// Raised when a section's text attributes are changed.
        /// </summary>
        public event EventHandler<AttributeChangeEventArgs> TextAttributesChanged;
        /// <summary>
        /// Raised when the user has finished editing a section's text.  (Useful for changes that interfere with the
        /// editing itself.  Avoids having to deal with changing the text from within the event itself.)
        /// </summary>
        public event EventHandler<TextEditFinishedEventArgs> TextEditFinished;
        /// <summary>
        /// Raised when the locked panes change.
        /// </summary>
        public event EventHandler LockedPanesChanged;
        /// <summary>
        /// Raised when the colour key of the document is replaced
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> ColourKeyReplaced;
        /// <summary>
        /// Raised when a scribble picture is updated
        /// </summary>
        public event EventHandler<ListChangedEventArgs<AttributedPath>> ScribbleChanged;

        private SectionInfoCache sectionInfoCache;
        private ChunkInfoCache chunkInfoCache;
        private AllChunksList allChunks = null;

        /// <summary>
        /// Constructs an empty document.
        /// </summary>
        public Document()
        {
            metadata = new Metadata();
            sections = new UndoableList<Section>(this);
            sectionInfoCache = new SectionInfoCache(this);
            chunkInfoCache = new ChunkInfoCache(this);
            allChunks = new AllChunksList(this);

            UseDefaultColourKey();

            // The metadata handler is attached after UseDefaultColourKey, so setting the initial
            // key during construction raises no ColourKeyReplaced event.
            metadata.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(metadata_PropertyChanged);
            sections.ChainedEvent += new EventHandler<ChainedEventArgs>(object_ChainedEvent);
        }

        /// <summary>
        /// Clears the document.
        /// </summary>
        public void Clear()
        {
            Sections.Clear();
            Metadata.Clear();

            // Here the handler is already attached, so a key change notification reaches
            // ColourKeyReplaced. If there is no default template, the key stays as Metadata.Clear
            // left it.
            UseDefaultColourKey();
        }

        /// <summary>
        /// Returns the index of the chunk that occurs at the given time, with respect to its first occurence.  No
        /// gaps are assumed.  Each chunk is found at its first index in the document.
        /// </summary>
        /// <remarks>
        /// Complexity: O(log n) with respect to the number of chunks.
        /// </remarks>
        public RelChunkIndex GetChunkAtTime(TimeUnit time)
        {
            // Out-of-range times are clamped, so a time before the start maps to the first chunk
            // and one past the end maps to the last.
            time = TimeUnit.Max(TimeUnit.Zero, TimeUnit.Min(time, Length));

            RelChunkIndex result;
            int absIndex = GetAbsChunkIndexAtTime(time);
            result.Section = chunkInfoCache[absIndex].SectionIndex;
            result.IndexWithinSection = chunkInfoCache[absIndex].IndexWithinSection;
            return result;
        }

        /// <summary>
        /// Returns the index of the chunk that occurs at the given time, with respect to its first occurence.  No
        /// gaps are assumed.  Each chunk is found at its first index in the document.  The provided time is
        /// relative to the beginning of the section.
        /// </summary>
        /// <remarks>
        /// Complexity: O(log n) with respect to the number of chunks.
        /// </remarks>
        public RelChunkIndex GetChunkAtTime(int sectionIndex, TimeUnit timeWithinSection)
        {
            RelChunkIndex result = new RelChunkIndex(sectionIndex, 0);
            Section section = Sections[sectionIndex];

            if (timeWithinSection <= TimeUnit.Zero)
            {
                result.IndexWithinSection = 0;
            }
            else if (timeWithinSection >= section.Length)
            {
                result.IndexWithinSection = section.Chunks.Count - 1;
            }
            else
            {
                // Times inside the section are resolved with the document-wide search, after
                // adding the section start.
                result = GetChunkAtTime(timeWithinSection + GetSectionStartTime(sectionIndex));
            }

            return result;
        }

        /// <summary>
        /// Returns the index of the chunk that occurs at the given time, with respect to its first occurence.  No
        /// gaps are assumed.  Each chunk is found at its first index in the document.  The provided time is
        /// relative to the beginning of the section.
        /// </summary>
        /// <remarks>
        /// Complexity: O(log n) with respect to the number of chunks.
        /// </remarks>
        public RelChunkIndex GetChunkAtTime(int sectionIndex, TimeUnit timeWithinSection, out TimeUnit timeWithinChunk)
        {
            RelChunkIndex result = GetChunkAtTime(sectionIndex, timeWithinSection);
            TimeUnit chunkStart = GetChunkStartTime(GetAbsoluteChunkIndex(result));
            TimeUnit sectionStart = GetSectionStartTime(sectionIndex);
            // Example: the section starts at 10 s, the found chunk starts at 14 s, and
            // timeWithinSection is 5 s. The chunk begins 4 s into the section, so timeWithinChunk
            // is 1 s.
            timeWithinChunk = timeWithinSection - (chunkStart - sectionStart);
            return result;
        }

        /// <summary>
        /// Gets a chunk reference from a relative index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public Chunk GetChunkAtIndex(RelChunkIndex index, bool returnNull = false)
        {            
            // Bounds are checked only when returnNull is set. Otherwise an out-of-range index goes
            // straight to the lists' indexers.
            if (returnNull)
            {
                if (index.Section < 0 || index.Section >= Sections.Count)
                {
                    return null;
                }

                Section thisSection = Sections[index.Section];
                
                if (index.IndexWithinSection < 0 || index.IndexWithinSection >= thisSection.Chunks.Count)
                {
                    return null;
                }
            }

            return Sections[index.Section].Chunks[index.IndexWithinSection];
        }

        /// <summary>
        /// A version of GetChunkAtTime that also reports whether the given time is within a chunk, or outside of
        /// one.
        /// </summary>
        public RelChunkIndex GetIndexAtTime(int sectionIndex, TimeUnit timeWithinSection, out bool betweenChunks)
        {
            if (Sections[sectionIndex].HasChunks)
            {
                TimeUnit timeWithinChunk;
                RelChunkIndex index = GetChunkAtTime(sectionIndex, timeWithinSection, out timeWithinChunk);
                Chunk chunk = Sections[index.Section].Chunks[index.IndexWithinSection];

                // A time at or before the start of speech counts as between chunks, and the
                // chunk's own index is returned as the insertion point. Past the end of speech the
                // index moves on to the next chunk, and may equal the section's chunk count.
                if (timeWithinChunk <= chunk.SpeechStartTime)
                {
                    // before this chunk
                    betweenChunks = true;
                }
                else if (timeWithinChunk < chunk.SpeechEndTime)
                {
                    // This is the index that the user is after.
                    betweenChunks = false;
                }
                else
                {
                    // beyond the end of this chunk
                    betweenChunks = true;
                    index.IndexWithinSection++;
                }

                return index;
            }
            else
            {
                // An empty section has a single insertion point, index 0.
                betweenChunks = true;
                return new RelChunkIndex(sectionIndex, 0);
            }
        }

        /// <summary>
        /// Gets the index of the section containing the given time.
        /// </summary>
        public int GetSectionAtTime(TimeUnit time)
        {
            return SearchForSection(time);
        }

        /// <summary>
        /// Returns the absolute chunk index at a given time.
        /// </summary>
        public int GetAbsChunkIndexAtTime(TimeUnit time)
        {
            // With no chunks, both edge branches return 0, since Math.Max holds the result at
            // zero.
            if (time <= TimeUnit.Zero)
                return 0;
            if (time >= Length)
                return Math.Max(0, AllChunks.Count - 1);

            return SearchForChunk(time, 0, AllChunks.Count - 1);
        }

        /// <summary>
        /// Returns the absolute chunk index at a given time within a given section.
        /// </summary>
        public int GetAbsChunkIndexAtTime(TimeUnit time, int sectionIndex)
        {
            int startIndex = sectionInfoCache[sectionIndex].FirstChunkAbsIndex;
            int endIndex = startIndex + Sections[sectionIndex].Chunks.Count - 1;
            TimeUnit sectionStart = GetSectionStartTime(sectionIndex);
            TimeUnit sectionEnd = sectionStart + Sections[sectionIndex].Length;

            // For an empty section endIndex is startIndex - 1, so Math.Max below keeps the result
            // at startIndex.
            if (time < sectionStart)
                return startIndex;
            if (time >= sectionEnd)
                return Math.Max(startIndex, endIndex);

            return SearchForChunk(time, startIndex, endIndex);
        }

        /// <summary>
        /// Determines the start time of the given section. (Cached)
        /// </summary>
        public TimeUnit GetSectionStartTime(int sectionIndex)
        {
            // Index 0 is answered without touching the cache.
            if (sectionIndex == 0)
                return TimeUnit.Zero;
            else
                return sectionInfoCache[sectionIndex].StartTime;
        }

        /// <summary>
        /// Determines the start time of the absolute chunk index given. (Cached)
        /// </summary>
        public TimeUnit GetChunkStartTime(int chunkAbsIndex)
        {
            // Index 0 is answered without touching the cache, even when the document has no
            // chunks.
            if (chunkAbsIndex == 0)
                return TimeUnit.Zero;
            else
                return chunkInfoCache[chunkAbsIndex].StartTime;
        }

        /// <summary>
        /// Determines the start time of a relative chunk index.
        /// </summary>
        public TimeUnit GetChunkStartTime(RelChunkIndex relIndex)
        {
            return GetChunkStartTime(GetAbsoluteChunkIndex(relIndex));
        }

        /// <summary>
        /// Determines the start time of a relative chunk index, relative to the beginning of its section.
        /// </summary>
        public TimeUnit GetChunkTimeWithinSection(RelChunkIndex relIndex)
        {
            return GetChunkStartTime(relIndex) - GetSectionStartTime(relIndex.Section);
        }

        /// <summary>
        /// Converts a relative chunk index to an absolute chunk index. (Cached)
        /// </summary>
        public int GetAbsoluteChunkIndex(RelChunkIndex relIndex)
        {
            return GetAbsoluteChunkIndex(relIndex.Section, relIndex.IndexWithinSection);
        }

        /// <summary>
        /// Converts a relative chunk index to an absolute chunk index. (Cached)
        /// </summary>
        public int GetAbsoluteChunkIndex(int sectionIndex, int chunkIndex)
        {
            // No range check. A chunkIndex equal to the section's chunk count gives the first
            // absolute index of the next section, which matches the insertion point GetIndexAtTime
            // can return.
            return sectionInfoCache[sectionIndex].FirstChunkAbsIndex + chunkIndex;
        }

        /// <summary>
        /// Converts an absolute chunk index to a relative chunk index. (Cached)
        /// Returns true if the absolute index is valid and false otherwise.
        /// </summary>
        public bool GetRelativeChunkIndex(int absoluteIndex, out int sectionIndex, out int indexWithinSection)
        {
            if (absoluteIndex >= 0 && absoluteIndex < AllChunks.Count)
            {
                sectionIndex = chunkInfoCache[absoluteIndex].SectionIndex;
                indexWithinSection = chunkInfoCache[absoluteIndex].IndexWithinSection;
                return true;
            }
            else
            {
                sectionIndex = -1;
                indexWithinSection = -1;
                return false;
            }
        }

        /// <summary>
        /// Converts an absolute chunk index to a RelChunkIndex.
        /// </summary>
        /// <param name="absoluteIndex"></param>
        /// <returns></returns>
        public RelChunkIndex GetRelativeChunkIndex(int absoluteIndex)
        {
            // Clamped, not rejected: with 3 chunks, 7 becomes 2 and -1 becomes 0. Use the overload
            // returning bool to detect an invalid index.
            absoluteIndex = Math.Max(0, Math.Min(absoluteIndex, AllChunks.Count - 1));
            return new RelChunkIndex(chunkInfoCache[absoluteIndex].SectionIndex,
                chunkInfoCache[absoluteIndex].IndexWithinSection);
        }

        /// <summary>
        /// Gets the section that the given absolute chunk index resides within.
        /// </summary>
        public int GetChunkSection(int chunkAbsIndex)
        {
            return chunkInfoCache[chunkAbsIndex].SectionIndex;

        }

        /// <summary>
        /// Returns a list of all audio stores referenced by chunks in this
        /// document.
        /// </summary>
        public IList<AudioStore> GetAudioStores()
        {
            IList<AudioStore> result = new List<AudioStore>();
            AudioStore previous = null;

            // optimization: search only when the store has changed
            foreach (Chunk chunk in AllChunks)
            {
                AudioStore audioStore = chunk.AudioSegment.AudioStore;
                // The result lists each store once, in order of first appearance. Contains
                // compares with Equals, while the shortcut compares references.
                if (!object.ReferenceEquals(audioStore, previous))
                {
                    if (!result.Contains(audioStore))
                    {
                        result.Add(audioStore);
                    }

                    previous = audioStore;
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a copy of the document, including its metadata, colour key and sections.
        /// </summary>
        public object Clone()
        {
            // The new document starts with the default colour key and no event subscribers. The
            // source's key is cloned over the default, and each section is cloned, not shared.
            Document clone = new Document();
            clone.Metadata.CopyFrom(Metadata);
            clone.ColourKey = (ColourKey)ColourKey.Clone();

            foreach (Section section in Sections)
            {
                clone.Sections.Add((Section)section.Clone());
            }

            return clone;
        }

        /// <summary>
        /// Begins an undo step in document modifications.  Changes made after
        /// this can be undone and redone as though they were a single change.
        /// This method is called such as when considering a change operation by
        /// the user, such as dragging a slider the whole range of the change is
        /// a single step.
        /// </summary>
        /// <seealso cref="EndUndoStep"/>
        public void BeginUndoStep()
        {
            // The document keeps no undo state itself. It only raises the event, and whatever
            // handles it does the grouping. With no subscribers nothing happens.
            OnShouldBeginUndoStep();
        }

        /// <summary>
        /// Ends the current step within which changes can be undone or redone
        /// as though they were a single change.
        /// </summary>
        /// <seealso cref="BeginUndoStep"/>
        public void EndUndoStep(string stepName)
        {
            OnShouldEndUndoStep(stepName);
        }

        /// <summary>
        /// Tell the next handler in the chain to suspend its undo activity.
        /// </summary>
        public void SuspendUndo()
        {
            OnShouldSuspendUndo(new EventArgs());
        }

        /// <summary>
        /// Tell THE next handler in the chain to resume its undo activity.  Calls to ResumeUndo and SuspendUndo must be
        /// paired.
        /// </summary>
        public void ResumeUndo()
        {
            OnShouldResumeUndo(new EventArgs());
        }

        /// <summary>
        /// Begins an update operation on the document.  All possible events
        /// that could be raised are suppressed until the matching call to
        /// EndUpdate(), where a single "Updating" event is then raised
        /// instead.  Clients can check the "Updating" property to determine
        /// if this has happened.
        /// Once BeginUpdate() is called, EndUpdate MUST be called by the
        /// same client thread before any other client threads can modify
        /// the document in any way.  Other client threads are subject to
        /// crashes and other unintended behaviour while an update operation
        /// is in progress.
        /// Also, do not leave updating turned on for an extended period.
        /// Editing operations performed on the GUI thread will effectively
        /// freeze the program.
        /// </summary>
        public void BeginUpdate()
        {
            // Nested calls are counted. UpdatingChanged is raised only on the change from 0 to 1
            // here and from 1 to 0 in EndUpdate, so nested pairs produce one pair of events.
            beginUpdateCount++;

            if (beginUpdateCount == 1)
            {
                OnUpdatingChanged();
            }
        }

        /// <summary>
        /// Ends an update operation on the document.
        /// </summary>
        /// <seealso cref="BeginUpdate"/>
        public void EndUpdate()
        {
            // A surplus EndUpdate at zero is ignored, so the count never goes negative.
            if (beginUpdateCount > 0)
            {
                beginUpdateCount--;

                if (beginUpdateCount == 0)
                {
                    OnUpdatingChanged();
                }
            }
        }

        /// <summary>
        /// Inserts a boundary at the given RelChunkIndex, creating a new section.  If the chunk was already at the
        /// beginning of a section, nothing happens.
        /// </summary>
        public void SplitSectionAtChunk(RelChunkIndex index)
        {
            SplitSectionAtChunk(index, false);
        }

        /// <summary>
        /// Inserts a boundary at the given RelChunkIndex, creating a new section.  If the chunk was already at the
        /// beginning of a section, nothing happens.  If alwaysInsert flag is true, then the function will
        /// always insert a new section resulting in an empty section next to the split position.
        /// </summary>
        public void SplitSectionAtChunk(RelChunkIndex index, bool alwaysInsert)
        {
            BeginUpdate();
            BeginUndoStep();
            try
            {
                // A new section is inserted unless the following section exists and is empty, in
                // which case that empty section is reused as the destination. Either way the
                // chunks end up in index.Section + 1, which is where SliceSectionUndoStep expects
                // them.
                if ((index.Section == Sections.Count - 1 || Sections[index.Section + 1].HasChunks) || alwaysInsert)
                {
                    Sections.Insert(index.Section + 1, new Section());
                }

                // Same pattern as in MergeSections: the insertion above stays on the normal undo
                // path, while the chunk move is replaced by one slice step.
                SuspendUndo();
                try
                {
                    SliceSection(index.Section, index.IndexWithinSection, index.Section + 1);
                }
                finally
                {
                    ResumeUndo();
                }

                UndoStep step = new SliceSectionUndoStep(this, index, true);
                OnUndoableChange(new UndoableChangeEventArgs(step));
            }
            finally
            {
                EndUndoStep(String.Empty);
                EndUpdate();
            }
        }

        /// <summary>
        /// Determines whether the last section can be merged with the previous section.
        /// </summary>
        public bool CanMergeSections(int lastSectionIndex)
        {
            // lastSectionIndex must be at least 1. Merging is refused only when both sections hold
            // an image or scribble, since a section has room for one image set and one scribble,
            // and one would be lost.
            Section section = Sections[lastSectionIndex];
            Section prevSection = Sections[lastSectionIndex - 1];

            if (section.HasImageOrScribble && prevSection.HasImageOrScribble)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Merges the last section with the previous section, removing the last section.
        /// </summary>
        public bool MergeSections(int lastSectionIndex)
        {
            Section section = Sections[lastSectionIndex];
            Section prevSection = Sections[lastSectionIndex - 1];

            // Checked before BeginUpdate, so a refusal leaves no update or undo step open.
            if (!CanMergeSections(lastSectionIndex))
            {
                return false;
            }

            BeginUpdate();
            BeginUndoStep();
            try
            {
                // Captured before any chunks move. The previous section's old chunk count is the
                // point where undo must cut the merged section apart again.
                RelChunkIndex splitPoint = new RelChunkIndex(lastSectionIndex - 1, prevSection.Chunks.Count);
                prevSection.NotesText.CombineSectionText(section.NotesText);
                prevSection.ImportedNotesText.CombineSectionText(section.ImportedNotesText);
                // CanMergeSections has ruled out both sections holding an image or scribble, so
                // this copy never overwrites the previous section's own picture.
                if (section.HasImageOrScribble)
                {
                    prevSection.ImageSet = section.ImageSet;
                    prevSection.Scribble = section.Scribble;
                }

                // The chunk move is done with undo suspended and is recorded instead as the single
                // SliceSectionUndoStep below, not as separate removals and additions.
                SuspendUndo();
                try
                {
                    SliceSection(lastSectionIndex, 0, lastSectionIndex - 1);
                }
                finally
                {
                    ResumeUndo();
                }

                UndoStep step = new SliceSectionUndoStep(this, splitPoint, false);
                OnUndoableChange(new UndoableChangeEventArgs(step));
                // The section is removed only after the slice step has been raised. If the steps
                // are undone in reverse order, the removed section is restored first, so the slice
                // step's undo has a section at splitPoint.Section + 1 to move the chunks back
                // into.
                Sections.RemoveAt(lastSectionIndex);
            }
            finally
            {
                EndUndoStep(String.Empty);
                EndUpdate();
            }

            return true;
        }

        /// <summary>
        /// Removes a range of chunks.
        /// </summary>
        public void RemoveChunkRange(int firstChunkIndex, int chunkCount)
        {
            // An out-of-range first index is clamped to the nearest chunk. chunkCount must not
            // exceed the number of chunks from there to the end, because the loop keeps moving to
            // the next section until the count is used up.
            RelChunkIndex relIndex = GetRelativeChunkIndex(firstChunkIndex);
            Section firstSection = Sections[relIndex.Section];

            BeginUndoStep();
            BeginUpdate();
            try
            {
                int sectionIndex = relIndex.Section;
                int indexWithinSection = relIndex.IndexWithinSection;

                while (chunkCount > 0)
                {
                    Section section = Sections[sectionIndex];

                    // A whole section is cleared only when the range starts at its first chunk and
                    // covers all of it. Emptied sections are kept and never removed. An empty
                    // section on the way matches this branch with zero chunks and is simply
                    // stepped over.
                    if (chunkCount >= section.Chunks.Count && indexWithinSection == 0)
                    {
                        chunkCount -= section.Chunks.Count;
                        section.Chunks.Clear();
                        sectionIndex++;
                        indexWithinSection = 0;
                    }
                    else
                    {
                        // For sections holding 3, 2 and 4 chunks, removing 4 from absolute index 2
                        // takes 1 chunk here from section 0, clears section 1, then takes 1 chunk
                        // from section 2.
                        int count = Math.Min(chunkCount,
                            section.Chunks.Count - indexWithinSection);
                        section.Chunks.RemoveRange(indexWithinSection, count);
                        chunkCount -= count;
                        indexWithinSection = 0;
                        sectionIndex++;
                    }
                }
            }
            finally
            {
                EndUpdate();
                EndUndoStep(Resources.UndoDescDeleteChunks);
            }
        }

        /// <summary>
        /// Retrieves a range of absolute chunks.
        /// </summary>
        public IList<Chunk> GetChunkRange(int firstChunkAbsIndex, int chunkCount)
        {
            List<Chunk> result = new List<Chunk>();

            for (int i = 0; i < chunkCount; i++)
            {
                Chunk chunk = AllChunks[firstChunkAbsIndex + i];
                result.Add(chunk);
            }

            return result;
        }

        /// <summary>
        /// Determines whether the top chunk at the given time can be split.
        /// </summary>
        public bool CanSplitChunk(int sectionIndex, TimeUnit timeWithinSection, TimeUnit gap, TimeUnit minChunkLength)
        {
            // The chunk lookups below need at least one chunk in the section.
            if (Sections.Count < 1)
            {
                return false;
            }

            if (Sections[sectionIndex].Chunks.Count < 1)
            {
                return false;
            }

            RelChunkIndex index = GetChunkAtTime(sectionIndex, timeWithinSection);
            Chunk chunk = GetChunkAtIndex(index);
            TimeUnit chunkStart = GetChunkStartTime(index) - GetSectionStartTime(sectionIndex);
            TimeUnit timeWithinChunk = timeWithinSection - chunkStart;

            return chunk.CanSplit(timeWithinChunk, gap, minChunkLength);
        }

        /// <summary>
        /// Splits the chunk at the top of the current stack at the given position.  The split is made with respect to
        /// the chunk's indices in the document as they are.  The split will contain the user-defined silence marker
        /// and both halves of the split will be of at least minimum length.  If any of these conditions cannot be
        /// met, the function will return false.
        /// <seealso cref="Chunk.Split"/>
        /// </summary>
        /// <param name="timeWithinSection">Time relative to section start, not relative to chunk start!</param>
        public bool SplitChunk(int sectionIndex, TimeUnit timeWithinSection, TimeUnit gap, TimeUnit minChunkLength)
        {
            bool invisibleResult;

            return SplitChunk(sectionIndex, timeWithinSection, gap, minChunkLength, out invisibleResult);
        }

        /// <summary>
        /// Splits the chunk at the top of the current stack at the given position.  The split is made with respect to
        /// the chunk's indices in the document as they are.  The split will contain the user-defined silence marker
        /// and both halves of the split will be of at least minimum length.  If any of these conditions cannot be
        /// met, the function will return false.
        /// <seealso cref="Chunk.Split"/>
        /// </summary>
        /// <param name="timeWithinSection">Time relative to section start, not relative to chunk start!</param>
        /// <param name="invisible">When this method returns, contains true if leading and trailing silence were both zero.</param>
        public bool SplitChunk(int sectionIndex, TimeUnit timeWithinSection, TimeUnit gap, TimeUnit minChunkLength,
            out bool invisible)
        {
            if (CanSplitChunk(sectionIndex, timeWithinSection, gap, minChunkLength))
            {
                RelChunkIndex index = GetChunkAtTime(sectionIndex, timeWithinSection);
                Section section = Sections[sectionIndex];
                Chunk chunk = GetChunkAtIndex(index);
                TimeUnit chunkStart = GetChunkStartTime(index) - GetSectionStartTime(sectionIndex);
                TimeUnit timeWithinChunk = timeWithinSection - chunkStart;

                // Split can still fail after CanSplitChunk has passed, so both halves are checked
                // before the document is touched.
                Chunk[] parts = chunk.Split(timeWithinChunk, gap, minChunkLength, out invisible);
                if (parts[0] == null || parts[1] == null)
                {
                    return false;
                }

                BeginUpdate();
                BeginUndoStep();
                try
                {
                    // The original chunk is replaced in place by its two halves, within one undo
                    // step.
                    int replaceIndex = index.IndexWithinSection;
                    section.Chunks.RemoveAt(replaceIndex);
                    section.Chunks.Insert(replaceIndex, parts[0]);
                    section.Chunks.Insert(replaceIndex + 1, parts[1]);
                }
                finally
                {
                    EndUpdate();
                    EndUndoStep(Resources.UndoDescSplitChunk);
                }

                return true;
            }
            else
            {
                invisible = false;
                return false;
            }
        }

        /// <summary>
        /// Merges a contiguous series of chunks. (Doesn't result in any chunk having a negative length).
        /// </summary>
        public bool MergeChunks(int firstChunk, int chunkCount)
        {
            if (chunkCount < 2)
                return false;
            
            // The merge is computed before anything changes, so a failed merge returns false and
            // leaves the document untouched.
            IList<Chunk> chunksToMerge = GetChunkRange(firstChunk, chunkCount);
            Chunk mergeResult = Chunk.MergeChunks(chunksToMerge);

            if (mergeResult == null)
                return false;

            BeginUpdate();
            BeginUndoStep();
            try
            {
                // Taken before the removal, which changes the layout. The merged chunk goes into
                // the first chunk's section, even when the range spanned several sections.
                RelChunkIndex relIndex = GetRelativeChunkIndex(firstChunk);
                // RemoveChunkRange opens its own undo step and update inside this one. BeginUpdate
                // is counted, so UpdatingChanged is still raised only once.
                RemoveChunkRange(firstChunk, chunkCount);
                Sections[relIndex.Section].Chunks.Insert(relIndex.IndexWithinSection,
                    mergeResult);
            }
            finally
            {
                EndUpdate();
                EndUndoStep(Resources.UndoDescMergeChunks);
            }

            return true;
        }

        /// <summary>
        /// Crops leading and trailing silence from the given range of chunks in
        /// the document, to the specified maximum values.
        /// </summary>
        public void CropSilence(int firstChunkIndex, int chunkCount,
            TimeUnit maxLeadingSilence, TimeUnit maxTrailingSilence)
        {
            if (chunkCount < 1)
            {
                return;
            }

            BeginUndoStep();
            BeginUpdate();
            try
            {
                for (int i = 0; i < chunkCount; i++)
                {
                    int chunkAbsIndex = firstChunkIndex + i;
                    // Replacing a chunk keeps the chunk count, so the absolute indices of the rest
                    // of the range stay valid through the loop.
                    RelChunkIndex index = GetRelativeChunkIndex(chunkAbsIndex);
                    Chunk chunk = AllChunks[chunkAbsIndex];

                    // Only chunks that exceed a limit are replaced. Others are left as they are.
                    if (chunk.LeadingSilence > maxLeadingSilence ||
                        chunk.TrailingSilence > maxTrailingSilence)
                    {
                        Sections[index.Section].Chunks[index.IndexWithinSection] =
                            chunk.CropSilence(maxLeadingSilence, maxTrailingSilence);
                    }
                }
            }
            finally
            {
                EndUpdate();
                EndUndoStep(Resources.UndoDescCropSilence);
            }

        }

        /// <summary>
        /// Crops the lead of a chunk to a max amount of silence.
        /// </summary>
        public void CropLeadingSilence(int chunkIndex, TimeUnit maxLeadingSilence)
        {
            Chunk chunk = AllChunks[chunkIndex];
            if (chunk.LeadingSilence > maxLeadingSilence)
            {
                RelChunkIndex relIndex = GetRelativeChunkIndex(chunkIndex);
                // Cuts off the excess and keeps the second half. A leading silence of 3 s with a
                // maximum of 1 s cuts at 2 s, leaving 1 s before speech.
                TimeUnit cropTime = chunk.LeadingSilence - maxLeadingSilence;
                Chunk[] cutChunk = chunk.Cut(cropTime);
                Sections[relIndex.Section].Chunks[relIndex.IndexWithinSection] = cutChunk[1];
            }
        }

        /// <summary>
        /// Crops the tail of a chunk to a max amount of silence.
        /// </summary>
        public void CropTrailingSilence(int chunkIndex, TimeUnit maxTrailingSilence)
        {
            Chunk chunk = AllChunks[chunkIndex];
            if (chunk.TrailingSilence > maxTrailingSilence)
            {
                RelChunkIndex relIndex = GetRelativeChunkIndex(chunkIndex);
                // The cut point is measured from the chunk start. Speech ending at 8 s with a
                // maximum of 0.5 s cuts at 8.5 s and keeps the first half.
                TimeUnit cropTime = chunk.SpeechEndTime + maxTrailingSilence;
                Chunk[] cutChunk = chunk.Cut(cropTime);
                Sections[relIndex.Section].Chunks[relIndex.IndexWithinSection] = cutChunk[0];
            }
        }

        /// <summary>
        /// Begins an asynchronous operation to retrieve all external audio
        /// stores, both locked and unlocked.  Equivalent to calling
        /// BeginEmbedAudio(GetAudioStores()) and returning null if no
        /// stores are externally linked.
        /// </summary>
        /// <seealso cref="BeginEmbedAudio(IList&lt;ExtFileAudioStore&gt;)"/>
        public IProgressiveOperation BeginEmbedAllAudio()
        {
            IList<AudioStore> allStores = GetAudioStores();
            List<ExtFileAudioStore> toEmbed = new List<ExtFileAudioStore>();
            foreach (AudioStore store in allStores)
            {
                ExtFileAudioStore link = store as ExtFileAudioStore;
                if (link != null)
                {
                    toEmbed.Add(link);
                }
            }

            // Returns null when no store is externally linked, so callers must check before
            // waiting on the operation.
            if (toEmbed.Count > 0)
            {
                return BeginEmbedAudio(toEmbed);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Begins an asynchronous operation to retrieve the specified audio
        /// stores, both locked and unlocked.  The audio wiil be copied to
        /// the application data directory as temporary files.  To determine
        /// the correct embedded audio store for any entries in the list of
        /// stores provided, access the Result property of this asynchronous
        /// operation; it will be a list of key-value pairs of externally
        /// linked stores and correct embedded stores.  To convert to embedded
        /// stores, call EndEmbedAudio().
        /// </summary>
        /// <remarks>
        /// This method is thread-safe.
        /// </remarks>
        /// <seealso cref="EndEmbedAudio"/>
        public IProgressiveOperation BeginEmbedAudio(IList<ExtFileAudioStore> toEmbed)
        {
            ProgressiveOperationList result = new ProgressiveOperationList();

            foreach (ExtFileAudioStore store in toEmbed)
            {
                // We can create the temporary store here without a lock
                // because a temp file with a unique name is guaranteed by
                // this method.
                EmbeddedAudioStore newEmbed = EmbeddedAudioStore.CreateEmptyTempFile(
                    store.Name, store.Format);
                // Each pair of linked store and new embedded store travels as the result of its
                // copy operation, and EndEmbedAudio reads these pairs back.
                newEmbed.CopyAttributesFrom(store);
                KeyValuePair<ExtFileAudioStore, EmbeddedAudioStore> resultEntry =
                    new KeyValuePair<ExtFileAudioStore, EmbeddedAudioStore>(
                    store, newEmbed);

                result.Add(new CopyFileOperation(store.FullPath,
                    newEmbed.TempFilePath, resultEntry));
            }

            return result;
        }

        /// <summary>
        /// Using the result of the provided asynchronous operation, which must
        /// be the result of calling BeginEmbedAudio(), switches all chunks
        /// referencing an externally linked audio store to embeds of those
        /// audio stores.  All chunks are checked and switched if necessary.
        /// Equivalent to calling EndEmbedAudio(result, AllChunks).
        /// </summary>
        /// <seealso cref="EndEmbedAudio(object, IList&lt;Chunk&gt;)"/>
        public void EndEmbedAudio(object result)
        {
            EndEmbedAudio(result, AllChunks);
        }

        /// <summary>
        /// Using the result of the provided asynchronous operation, which must
        /// be the result of calling BeginEmbedAudio(), switches the given
        /// chunks having externally linked audio stores to embeds of those
        /// audio stores.
        /// </summary>
        /// <seealso cref="EndEmbedAudio(object)"/>
        public void EndEmbedAudio(object result, IList<Chunk> chunks)
        {
            Dictionary<ExtFileAudioStore, EmbeddedAudioStore> resultTable =
                new Dictionary<ExtFileAudioStore, EmbeddedAudioStore>();
            // result must be the list of KeyValuePair results from BeginEmbedAudio's operations.
            // Any other element type fails the cast. A repeated key keeps the last value.
            IList<object> resultList = (IList<object>)result;
            foreach (object newObj in resultList)
            {
                KeyValuePair<ExtFileAudioStore, EmbeddedAudioStore> entry =
                    (KeyValuePair<ExtFileAudioStore, EmbeddedAudioStore>)newObj;
                resultTable[entry.Key] = entry.Value;
            }

            BeginUndoStep();
            try
            {
                foreach (Chunk thisChunk in chunks)
                {
                    ExtFileAudioStore original = thisChunk.AudioSegment.AudioStore as ExtFileAudioStore;
                    EmbeddedAudioStore embed;
                    // Chunks on other stores, or on linked stores missing from the result, are
                    // left unchanged. The new reference keeps the same offset and length; only the
                    // store changes.
                    if (original != null && resultTable.TryGetValue(original, out embed))
                    {
                        AudioSegmentRef segRef = thisChunk.AudioSegment;
                        AudioSegmentRef newRef = new AudioSegmentRef(embed, segRef.Offset, segRef.Length);
                        thisChunk.AudioSegment = newRef;
                    }
                }
            }
            finally
            {
                EndUndoStep(Resources.UndoDescConvertToEmbedded);
            }
        }

        /// <summary>
        /// Shifts images and scribbles by a specified offset.
        /// </summary>
        /// <param name="startSection">The first section index to shift.</param>
        /// <param name="offset">The number of sections to shift by.</param>
        public void ShiftImages(int startSection, int offset)
        {
            if (offset == 0)
            {
                return;
            }

            // find the first and last sections with images
            int firstImageIndex = -1;
            for (int i = 0; i < Sections.Count; i++)
            {
                if (Sections[i].HasImageOrScribble)
                {
                    firstImageIndex = i;
                    break;
                }
            }

            // The first index only decides whether there is anything to move at all. It is not
            // used further.
            if (firstImageIndex == -1)
            {
                return;
            }

            int lastImageIndex = -1;
            for (int i = Sections.Count - 1; i >= 0; i--)
            {
                if (Sections[i].HasImageOrScribble)
                {
                    lastImageIndex = i;
                    break;
                }
            }

            BeginUpdate();
            BeginUndoStep();

            try
            {
                List<ImageSetBase> imageSets = new List<ImageSetBase>();
                List<Scribble> scribbles = new List<Scribble>();

                // Images are taken from every section from startSection through the last one
                // holding an image. Each of those sections is left with a fresh empty image set
                // and no scribble. If startSection is past the last image, nothing is moved.
                for (int i = startSection; i <= lastImageIndex; i++)
                {
                    Section section = Sections[i];
                    imageSets.Add(section.ImageSet);
                    scribbles.Add(section.Scribble);
                    section.ImageSet = ImageSetBase.Create();
                    section.Scribble = null;
                }

                // insert sections at the beginning as necessary
                while (startSection + offset < 0)
                {
                    // startSection moves up with each insertion, so it keeps pointing at the same
                    // original section. For startSection 1 and offset -3, two sections are
                    // inserted, startSection becomes 3, and the images land from section 0 on.
                    Sections.Insert(0, new Section());
                    startSection++;
                }

                // add sections at the end as necessary
                while (Sections.Count < (startSection + imageSets.Count + offset))
                {
                    Sections.Add(new Section());
                }

                // move image sets to their new sections
                for (int i = 0; i < imageSets.Count; i++)
                {
                    Section moveTo = Sections[startSection + offset + i];
                    moveTo.ImageSet = imageSets[i];
                    moveTo.Scribble = scribbles[i];
                }
            }
            finally
            {
                EndUpdate();
                EndUndoStep(String.Empty);
            }
        }


        /// <summary>
        /// Determines whether the document contains extended data fields name with the "XData" prefix
        /// </summary>
        public bool HasExtendedData(bool includeAll)
        {
            if (Metadata.HasExtendedData(includeAll))
                return true;

            foreach (Section s in sections)
                if (s.HasExtendedData(includeAll))
                    return true;

            return false;
        }

        /// <summary>
        /// Replaces the old audio store in chunks with a new audio store
        /// </summary>
        /// <param name="oldStore"></param>
        /// <param name="newStore"></param>
        public void ReplaceAudioStore(AudioStore oldStore, AudioStore newStore)
        {
            foreach (Chunk c in AllChunks)
            {
                AudioSegmentRef segment = c.AudioSegment;
                if (segment.AudioStore == oldStore)
                {
                    // The segment object is replaced, not altered, and keeps its offset and
                    // length.
                    AudioSegmentRef newSegment = new AudioSegmentRef(newStore, segment.Offset, segment.Length);
                    c.AudioSegment = newSegment;
                }
            }
        }

        /// <summary>
        /// Finds all silences across all chunks.
        /// </summary>
        public IDictionary<AudioStore, IList<TimeRange>> FindAllSilences()
        {
            // Computed once and reused until object_ChainedEvent clears allSilences on a section
            // or chunk insertion or removal.
            if (allSilences == null)
            {
                Dictionary<AudioStore, AudioMapper> chunkMap = new Dictionary<AudioStore, AudioMapper>();

                // add each chunk's silences
                foreach (Chunk chunk in AllChunks)
                {
                    // A chunk's audio in its store runs from Offset to Offset + TotalLength:
                    // leading silence, then Length of speech, then trailing silence. For Offset
                    // 10, LeadingSilence 1, Length 5 and TotalLength 7, the silences are 10 to 11
                    // and 16 to 17.
                    AudioSegmentRef segment = chunk.AudioSegment;
                    AudioMapper audioMapper;
                    if (!chunkMap.TryGetValue(segment.AudioStore, out audioMapper))
                    {
                        audioMapper = new AudioMapper();
                        chunkMap[segment.AudioStore] = audioMapper;
                    }

                    // leading silence
                    TimeUnit leadBegin = segment.Offset;
                    TimeUnit leadEnd = segment.Offset + chunk.LeadingSilence;
                    audioMapper.AddRange(leadBegin, leadEnd);

                    // tailing silence
                    TimeUnit tailBegin = leadEnd + chunk.Length;
                    TimeUnit tailEnd = leadBegin + chunk.TotalLength;
                    audioMapper.AddRange(tailBegin, tailEnd);
                }

                // convert to read-only lists
                Dictionary<AudioStore, IList<TimeRange>> silenceLists =
                    new Dictionary<AudioStore, IList<TimeRange>>();
                foreach (var keyValue in chunkMap)
                {
                    AudioStore store = keyValue.Key;
                    AudioMapper mapper = keyValue.Value;
                    TimeRange[] ranges = new TimeRange[mapper.Ranges.Count];
                    for (int i = 0; i < mapper.Ranges.Count; i++)
                    {
                        ranges[i] = mapper.Ranges[i];
                    }

                    // The ranges are copied into arrays and wrapped read-only, so callers cannot
                    // alter the cached result.
                    silenceLists[store] = Array.AsReadOnly(ranges);
                }

                allSilences = new ReadOnlyDictionary<AudioStore, IList<TimeRange>>(silenceLists);
            }

            return allSilences;
        }

        /// <summary>
        /// Determines the last timestamp of the audio store, if the audio store has meta data
        /// </summary>
        ///
        /// <param name="audioStore"></param>
        ///
        /// <returns>The date time of the last timestamp, otherwise null</returns>
        public DateTime? GetAudioStoreEndTime(AudioStore audioStore)
        {
            DateTime? lastRecTime = null;

            if (audioStore != null)
            {
                // ok get our last recording position
                // only go with the last timestamp from the last known chunk
                // which is the latest recorded chunk
                if (audioStore.RecordDateTime != null)
                {
                    List<Chunk> matchingChunks = new List<Chunk>();

                    foreach(Chunk chunk in this.AllChunks)
                    {
                        if (chunk.AudioSegment.AudioStore.Equals(audioStore))
                            matchingChunks.Add(chunk);
                    }

                    if (matchingChunks.Count > 0)
                    {
                        ChunkSortByRecordingTime cbyrt = new ChunkSortByRecordingTime();

                        matchingChunks.Sort(cbyrt);

                        // The last chunk in the comparer's order is taken as the latest recording,
                        // and its Length in seconds is added to its record time to get the end.
                        // The result is null when the store is null, the store has no
                        // RecordDateTime, no chunk uses the store, or that chunk has no record
                        // time.
                        Chunk ck = matchingChunks[matchingChunks.Count - 1];

                        if (ck.RecordDateTime != null)
                        {
                            lastRecTime = ck.RecordDateTime;

                            lastRecTime = lastRecTime.Value.AddSeconds(ck.Length.Seconds);
                        }
                    }
                }
            }

            return lastRecTime;
        }

        public bool RecordingStarted { get; set; }

        #region Linked Text
        /// <summary>
        /// Retrieves a list of all chunks linked to the provided link
        /// </summary>
        /// <param name="link">The link to search for</param>
        /// <returns>a list of all chunks linked to the given link</returns>
        public IEnumerable<Chunk> GetLinkedChunks(ContentLink link)
        {
            foreach (Section section in Sections)
                foreach (Chunk linkedChunk in section.GetLinkedChunks(link))
                    yield return linkedChunk;
        }
        /// <summary>
        /// Retrieves a list of all notes text linked to the provided link
        /// </summary>
        /// <param name="link">The link to search for</param>
        /// <returns>a list of all notes text linked to the given link</returns>
        public IEnumerable<LinkedTextRange> GetLinkedNotesText(ContentLink link)
        {
            foreach (Section section in Sections)
                foreach (LinkedTextRange text in section.GetLinkedNotesText(link))
                    yield return text;
        }
        /// <summary>
        /// Retrieves a list of all imported text linked to the provided link
        /// </summary>
        /// <param name="link">The link to search for</param>
        /// <returns>a list of all imported text linked to the given link</returns>
        public IEnumerable<LinkedTextRange> GetLinkedImportedText(ContentLink link)
        {
            foreach (Section section in Sections)
                foreach (LinkedTextRange text in section.GetLinkedImportedText(link))
                    yield return text;
        }
        /// <summary>
        /// Retrieves a list of all pen paths linked to the provided link
        /// </summary>
        /// <param name="link">The link to search for</param>
        /// <returns>a list of all pen paths linked to the given link</returns>
        public IEnumerable<LinkedAttributedPath> GetLinkedPaths(ContentLink link)
        {
            foreach (Section section in Sections)
                foreach (LinkedAttributedPath path in section.GetLinkedPaths(link))
                    yield return path;
        }

        /// <summary>
        /// Retrieves a list of all existing links in the document
        /// </summary>
        /// <returns>a list of links</returns>
        public IList<ContentLink> GetAllLinks()
        {
            // The set drops duplicate links before they are copied to a list.
            Set<ContentLink> result = new Set<ContentLink>();
            foreach (LinkedContentItem item in GetAllLinkedContent())
                result.Add(item.Link);
            return new List<ContentLink>(result);
        }

        /// <summary>
        /// Retrieves a list with all linked content of the given link in the document
        /// </summary>
        /// <param name="link">the link to search links for</param>
        /// <returns>a list of linked content</returns>
        public IEnumerable<LinkedContentItem> GetAllLinkedContent(ContentLink link = null)
        {
            foreach (Section section in Sections)
                foreach (LinkedContentItem item in section.GetAllLinkedContent(link))
                    yield return item;
        }

        /// <summary>
        /// Determines if a link is broken or only a single item
        /// </summary>
        /// <param name="link">the link to check</param>
        /// <returns>true if the link is broken or a single element otherwise false</returns>
        public bool IsLinkBrokenOrEmpty(ContentLink link)
        {
            Set<LinkedContentTypes> result = new Set<LinkedContentTypes>();
            foreach (LinkedContentItem item in GetAllLinkedContent(link))
                result.Add(item.ContentType);
            // Counts distinct content types, not items. Several items of a single type still count
            // as broken or empty.
            return result.Count < 2;
        }
        #endregion

        #region Events
        protected virtual void OnMetadataUpdated(PropertyChangedEventArgs e)
        {
            if (MetadataUpdated != null)
                MetadataUpdated(this, e);
        }

        protected virtual void OnSectionsChanged(ListChangedEventArgs<Section> e)
        {
            if (SectionsChanged!= null)
                SectionsChanged(this, e);
        }

        protected virtual void OnSectionContentsChanged(ListChangedEventArgs<Chunk> e)
        {
            if (SectionContentsChanged != null)
                SectionContentsChanged(this, e);
        }

        protected virtual void OnSectionUpdated(PropertyChangedEventArgs e)
        {
            if (SectionUpdated != null)
                SectionUpdated(this, e);
        }

        protected virtual void OnChunkUpdated(PropertyChangedEventArgs e)
        {
            if (ChunkUpdated != null)
                ChunkUpdated(this, e);
        }
        
        protected virtual void OnShouldBeginUndoStep()
        {
            if (ShouldBeginUndoStep != null)
            {
                ShouldBeginUndoStep(this, new EventArgs());
            }
        }

        protected virtual void OnShouldEndUndoStep(string stepName)
        {
            if (ShouldEndUndoStep != null)
            {
                ShouldEndUndoStep(this, new EndUndoStepEventArgs(stepName));
            }
        }

        protected virtual void OnShouldSuspendUndo(EventArgs e)
        {
            if (ShouldSuspendUndo != null)
            {
                ShouldSuspendUndo(this, e);
            }
        }

        protected virtual void OnShouldResumeUndo(EventArgs e)
        {
            if (ShouldResumeUndo != null)
            {
                ShouldResumeUndo(this, e);
            }
        }

        protected virtual void OnUpdatingChanged()
        {
            if (UpdatingChanged != null)
                UpdatingChanged(this, new EventArgs());
        }

        protected virtual void OnMarkerListChanged(ListChangedEventArgs<Marker> e)
        {
            if (MarkerListChanged != null)
            {
                MarkerListChanged(this, e);
            }
        }

        protected virtual void OnMarkerUpdated(PropertyChangedEventArgs e)
        {
            if (MarkerUpdated != null)
            {
                MarkerUpdated(this, e);
            }
        }

        protected virtual void OnUndoableChange(UndoableChangeEventArgs e)
        {
            if (UndoableChange != null)
            {
                UndoableChange(this, e);
            }
        }

        protected virtual void OnLockedPanesChanged(EventArgs e)
        {
            if (LockedPanesChanged != null)
            {
                LockedPanesChanged(this, e);
            }
        }

        protected virtual void OnColourKeyReplaced(PropertyChangedEventArgs e)
        {
            if (ColourKeyReplaced != null)
            {
                ColourKeyReplaced(this, e);
            }
        }
        #endregion

        #region Event Handlers
        void metadata_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A colour key change is reported as ColourKeyReplaced, with the document as sender,
            // and not as MetadataUpdated.
            Metadata.Tags tag = (Metadata.Tags)e.Tag;
            if (tag == Metadata.Tags.ColourKey)
            {
                OnColourKeyReplaced(
                    new PropertyChangedEventArgs(
                        this,
                        null,
                        e.OldValue,
                        e.NewValue,
                        null));
            }
            else
            {
                OnMetadataUpdated(e);
            }
        }
        #endregion

        /// <summary>
        /// Returns the ABSOLUTE chunk index.
        /// </summary>
        private int SearchForChunk(TimeUnit time, int startIndex, int endIndex)
        {
            // With no chunks there is nothing to search, and callers get -1.
            if (!HasChunks)
                return -1;

            // Each chunk covers the half-open range [StartTime, EndTime), so a time exactly on a
            // boundary belongs to the later chunk.
            BinarySearch<ChunkInfo, TimeUnit>.ItemComparerDelegate comparer =
                delegate(ChunkInfo chunkInfo, TimeUnit searchTime)
                {
                    TimeUnit chunkStart = chunkInfo.StartTime;
                    TimeUnit chunkEnd = chunkInfo.EndTime;

                    if (searchTime < chunkStart)
                        return -1;
                    if (searchTime >= chunkEnd)
                        return 1;

                    return 0;
                };

            return BinarySearch<ChunkInfo, TimeUnit>.Search(comparer, chunkInfoCache, time);
        }

        private int SearchForSection(TimeUnit time)
        {
            if (time < TimeUnit.Zero)
                return 0;
            // Length is zero when the document has no chunks, so every non-negative time takes
            // this branch. The result is then the last section with chunks, or 0 if none has any.
            if (time >= Length)
            {
                for (int i = Sections.Count - 1; i >= 0; i--)
                {
                    if (Sections[i].HasChunks)
                    {
                        return i;
                    }
                }

                return 0;
            }

            int start = 0;
            int end = sectionInfoCache.Count - 1;

            // Binary search over half-open [start, start + Length) ranges. A zero-length section
            // never matches, because no time is both at or after its start and before its end, so
            // the search passes over it. -1 means no range held the time.
            while (start <= end)
            {
                int mid = (start + end) / 2;
                SectionInfo info = sectionInfoCache[mid];
                TimeUnit sectionStart = info.StartTime;
                TimeUnit sectionEnd = info.StartTime + Sections[mid].Length;

                if (time < sectionStart)
                {
                    end = mid - 1;
                }
                else if (time >= sectionEnd)
                {
                    start = mid + 1;
                }
                else
                {
                    return mid;
                }
            }

            return -1;
        }

        /// <summary>
        /// A slice operation that divides a section into two halves.
        /// </summary>
        private void SliceSection(int srcSectionIndex, int splitPoint, int dstSectionIndex)
        {
            Section poorBastard = Sections[srcSectionIndex];
            Section beneficiary = Sections[dstSectionIndex];

            IList<Chunk> chunksToMove = poorBastard.Chunks.GetRange(splitPoint,
                poorBastard.Chunks.Count - splitPoint);
            poorBastard.Chunks.RemoveRange(splitPoint,
                poorBastard.Chunks.Count - splitPoint);
            beneficiary.Chunks.AddRange(chunksToMove);
        }

        private void UseDefaultColourKey()
        {
            ColourKey defaultKey = Preferences.SharedInstance.ColourTemplates.DefaultTemplate;
            if (defaultKey != null)
            {
                ColourKey = defaultKey;
            }
        }

        /// <summary>
        /// Central router for events bubbling up from the section list and everything beneath it.
        /// Only insertions and removals of sections or chunks invalidate the caches. Property
        /// changes are forwarded without touching them.
        /// </summary>
        void object_ChainedEvent(object sender, ChainedEventArgs e)
        {
            if (e.Args is UndoableChangeEventArgs)
            {
                OnUndoableChange((UndoableChangeEventArgs)e.Args);
            }
            else if (e.Args is RichTextChangedEventArgs)
            {
                // Text events keep the original sender. ScribbleChanged below is raised with the
                // document as sender instead.
                if (TextChanged != null)
                    TextChanged(e.Sender, (RichTextChangedEventArgs)e.Args);
            }
            else if (e.Args is AttributeChangeEventArgs)
            {
                if (TextAttributesChanged != null)
                    TextAttributesChanged(e.Sender, (AttributeChangeEventArgs)e.Args);
            }
            else if (e.Args is TextEditFinishedEventArgs)
            {
                if (TextEditFinished != null)
                    TextEditFinished(e.Sender, (TextEditFinishedEventArgs)e.Args);
            }
            else if (e.Args is ListChangedEventArgs<Section>)
            {
                // The caches and the silence table are cleared before the event is raised, so
                // handlers that ask for times or indices see the new layout and not stale
                // positions.
                sectionInfoCache.Invalidate();
                chunkInfoCache.Invalidate();
                allSilences = null;
                OnSectionsChanged(e.Args as ListChangedEventArgs<Section>);
            }
            else if (e.Args is ListChangedEventArgs<Chunk>)
            {
                sectionInfoCache.Invalidate();
                chunkInfoCache.Invalidate();
                allSilences = null;
                OnSectionContentsChanged(e.Args as ListChangedEventArgs<Chunk>);
            }
            else if (e.Args is ListChangedEventArgs<Marker>)
            {
                OnMarkerListChanged(e.Args as
                    ListChangedEventArgs<Marker>);
            }
            else if (e.Args is PropertyChangedEventArgs)
            {
                PropertyChangedEventArgs concreteargs = e.Args as PropertyChangedEventArgs;
                if (e.Sender is Section)
                {
                    OnSectionUpdated(concreteargs);
                }
                else if (e.Sender is Chunk)
                {
                    OnChunkUpdated(concreteargs);
                }
                else if (e.Sender is Marker)
                {
                    OnMarkerUpdated(concreteargs);
                }
            }
            else if (e.Args is ListChangedEventArgs<AttributedPath>)
            {
                ScribbleChanged?.Invoke(this, (e.Args as ListChangedEventArgs<AttributedPath>));
            }
        }
        #region Nested classes
        /// <summary>
        /// Undo step for a split or a merge of sections. For a split, splitPoint is the cut
        /// position in the original section. For a merge, it is the previous section paired with
        /// its chunk count before the merge. Undoing one is redoing the other.
        /// </summary>
        class SliceSectionUndoStep : UndoStep
        {
            Document owner;
            RelChunkIndex splitPoint;
            bool isSplit;

            public SliceSectionUndoStep(Document owner, RelChunkIndex splitPoint, bool isSplit)
            {
                this.owner = owner;
                this.splitPoint = splitPoint;
                this.isSplit = isSplit;
            }

            public override void Undo()
            {
                if (isSplit)
                {
                    // All chunks of the section after the split go back onto the end of the
                    // original section. The section itself is not removed here.
                    owner.SliceSection(splitPoint.Section + 1, 0, splitPoint.Section);
                }
                else
                {
                    owner.SliceSection(splitPoint.Section, splitPoint.IndexWithinSection, splitPoint.Section + 1);
                }
            }

            public override void Redo()
            {
                if (isSplit)
                {
                    owner.SliceSection(splitPoint.Section, splitPoint.IndexWithinSection, splitPoint.Section + 1);
                }
                else
                {
                    owner.SliceSection(splitPoint.Section + 1, 0, splitPoint.Section);
                }
            }
        }

        class SectionInfo
        {
            TimeUnit startTime;
            int firstChunkAbsIndex;

            public TimeUnit StartTime
            {
                get { return startTime; }
            }

            public int FirstChunkAbsIndex
            {
                get { return firstChunkAbsIndex; }
            }

            public SectionInfo(TimeUnit startTime, int firstChunkAbsIndex)
            {
                this.startTime = startTime;
                this.firstChunkAbsIndex = firstChunkAbsIndex;
            }
        }

        class SectionInfoCache : CachedInfo<SectionInfo>
        {
            Document owner;

            public SectionInfoCache(Document owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Start times are running sums of section lengths, and FirstChunkAbsIndex is the
            /// running sum of chunk counts. For sections with 2, 0 and 3 chunks the first indices
            /// are 0, 2 and 2, so an empty section shares its index with the next one.
            /// </summary>
            protected override void RefreshCache()
            {
                TimeUnit time = TimeUnit.Zero;
                int index = 0;
                cache.Clear();

                for (int i = 0; i < owner.Sections.Count; i++)
                {
                    Section s = owner.Sections[i];
                    cache.Add(new SectionInfo(time, index));
                    time += s.Length;
                    index += s.Chunks.Count;
                }
            }
        }

        class ChunkInfo
        {
            Chunk chunk;
            int indexWithinSection;
            int sectionIndex;
            TimeUnit startTime;

            public Chunk Chunk
            {
                get { return chunk; }
            }

            public int IndexWithinSection
            {
                get { return indexWithinSection; }
            }

            public int SectionIndex
            {
                get { return sectionIndex; }
            }

            public TimeUnit StartTime
            {
                get { return startTime; }
            }

            /// <summary>
            /// Adds TotalLength, so the range includes the chunk's leading and trailing silence.
            /// </summary>
            public TimeUnit EndTime
            {
                get { return StartTime + Chunk.TotalLength; }
            }

            public ChunkInfo(Chunk chunk, int indexWithinSection, int sectionIndex, TimeUnit startTime)
            {
                this.chunk = chunk;
                this.indexWithinSection = indexWithinSection;
                this.sectionIndex = sectionIndex;
                this.startTime = startTime;
            }
        }

        class ChunkInfoCache : CachedInfo<ChunkInfo>
        {
            Document owner;

            public ChunkInfoCache(Document owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Chunk start times add up each chunk's TotalLength, silences included, and carry on
            /// across section boundaries.
            /// </summary>
            protected override void RefreshCache()
            {
                cache.Clear();
                TimeUnit time = TimeUnit.Zero;

                for (int s = 0; s < owner.Sections.Count; s++)
                {
                    Section section = owner.Sections[s];

                    for (int c = 0; c < section.Chunks.Count; c++)
                    {
                        Chunk chunk = section.Chunks[c];

                        cache.Add(new ChunkInfo(chunk, c, s, time));
                        time += section.Chunks[c].TotalLength;
                    }
                }
            }
        }

        /// <summary>
        /// Read-only view of all chunks in document order, backed by the chunk cache. Every
        /// modifying member throws. IndexOf compares by reference and is linear.
        /// </summary>
        class AllChunksList : IList<Chunk>
        {
            Document owner;

            public AllChunksList(Document owner)
            {
                this.owner = owner;
            }

            public int IndexOf(Chunk item)
            {
                for (int i = 0; i < owner.chunkInfoCache.Count; i++)
                {
                    if (object.ReferenceEquals(owner.chunkInfoCache[i].Chunk, item))
                    {
                        return i;
                    }
                }

                return -1;
            }

            public void Insert(int index, Chunk item)
            {
                throw new Exception("The collection is read-only.");
            }

            public void RemoveAt(int index)
            {
                throw new Exception("The collection is read-only.");
            }

            public Chunk this[int index]
            {
                get
                {
                    return owner.chunkInfoCache[index].Chunk;
                }
                set
                {
                    throw new Exception("The collection is read-only.");
                }
            }

            public void Add(Chunk item)
            {
                throw new Exception("The collection is read-only.");
            }

            public void Clear()
            {
                throw new Exception("The collection is read-only.");
            }

            public bool Contains(Chunk item)
            {
                return IndexOf(item) != -1;
            }

            public void CopyTo(Chunk[] array, int arrayIndex)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public int Count
            {
                get { return owner.chunkInfoCache.Count; }
            }

            public bool IsReadOnly
            {
                get { return true; }
            }

            public bool Remove(Chunk item)
            {
                throw new Exception("The collection is read-only.");
            }

            public IEnumerator<Chunk> GetEnumerator()
            {
                return new Enumerator(this);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return new Enumerator(this);
            }

            class Enumerator : IEnumerator<Chunk>
            {
                IEnumerator<ChunkInfo> chunkInfoEnumerator;

                public Enumerator(AllChunksList owner)
                {
                    chunkInfoEnumerator = owner.owner.chunkInfoCache.GetEnumerator();
                }

                public Chunk Current
                {
                    get
                    {
                        return chunkInfoEnumerator.Current.Chunk;
                    }
                }

                public void Dispose()
                {
                    chunkInfoEnumerator.Dispose();
                }

                object IEnumerator.Current
                {
                    get
                    {
                        return chunkInfoEnumerator.Current.Chunk;
                    }
                }

                public bool MoveNext()
                {
                    return chunkInfoEnumerator.MoveNext();
                }

                public void Reset()
                {
                    chunkInfoEnumerator.Reset();
                }
            }

        }

        #endregion
        public TimeUnit Length
        {
            get
            {
                // Returns zero whenever the document has no chunks, whatever its sections hold.
                if (HasChunks)
                {
                    int lastSection = Sections.Count - 1;
                    return GetSectionStartTime(lastSection) + Sections[lastSection].Length;
                }
                else
                {
                    return TimeUnit.Zero;
                }
            }
        }

        /// <summary>
        /// Gets whether the document is temporarily not sending change
        /// events.
        /// </summary>
        /// <see cref="BeginUpdate"/>
        /// <see cref="EndUpdate"/>
        public bool Updating
        {
            get { return beginUpdateCount > 0; }
        }

        /// <summary>
        /// Gets metadata objects for this document.  NEVER modify this object
        /// directly.  Instead, modify the properties of the returned object.
        /// </summary>
        public Metadata Metadata
        {
            get { return metadata; }
        }

        /// <summary>
        /// Gets the list of sections in the document.
        /// </summary>
        public Util.IListEx<Section> Sections
        {
            get { return sections; }
        }

        /// <summary>
        /// Returns true if this document has at least one section.
        /// </summary>
        public bool HasSections
        {
            get { return Sections.Count > 0; }
        }

        /// <summary>
        /// Returns true if any audio store of this document has MFCC data.
        /// </summary>
        public bool HasMfccData
        {
            get
            {
                bool result = false;
                IList<AudioStore> stores = GetAudioStores();

                if (stores != null)
                {
                    foreach (AudioStore store in stores)
                    {
                        MFCC mfcc = store.MFCC;
                        // A store counts only when its MFCC data is present, has a positive data
                        // length and a positive frame rate.
                        if (mfcc != null && mfcc.MFCCDataLength > 0 && mfcc.MFCCInfo.FramesPerHour > 0)
                        {
                            result = true;
                            break;
                        }
                    }
                }

                return result;
            }
        }

        public bool HasChunks
        {
            get { return AllChunks.Count > 0; }
        }

        /// <summary>
        /// Returns true if this document has scribbles, images, or either.
        /// </summary>
        public bool HasImagesOrScribbles
        {
            get
            {
                foreach (Section s in Sections)
                {
                    if (s.HasImageOrScribble)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true if this document has at least one image.
        /// </summary>
        public bool HasImages
        {
            get
            {
                foreach (Section s in Sections)
                {
                    if (s.HasImage)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true if this document has scribbles or images.
        /// </summary>
        public bool HasScribbleOrImages
        {
            get
            {
                foreach (Section s in Sections)
                {
                    if (s.HasImage || s.HasScribble)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the colour key of the document.  This is a combination of the
        /// colour table (index to colour mapping) and colour label names.
        /// </summary>
        public ColourKey ColourKey
        {
            get { return metadata.ColourKey; }
            set { metadata.ColourKey = value; }
        }

        /// <summary>
        /// Gets an object containing the list of all chunks in the document
        /// in sequential order.
        /// </summary>
        public IList<Chunk> AllChunks
        {
            get { return allChunks; }
        }
        #region Cached Field Members
        IDictionary<AudioStore, IList<TimeRange>> allSilences;

        public int DocumentUsageId { get; set; }

        #endregion
    }
}
