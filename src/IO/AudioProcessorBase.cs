/*
 * Turns the speech start and end times reported by a native audio process into Chunk events, and
 * turns the audio store's index marks into section events. A subclass calls BeginProcessing with
 * an AudioStore, feeds alternating start/end times through AddResults, may force boundaries with
 * FinishChunkInternal, and closes with EndProcessing. Times wait in a queue until a start, its end
 * and the next start are known, so a chunk can end halfway through the following break.
 * prevChunkEndTime and the index-mark cursor carry state across these calls. AudioQueue separately
 * keeps a FIFO of audio segments, merging contiguous pieces of one store and tracking their total
 * length.
 */
using System;
using System.Collections.Generic;
using AudioNote.Model;
using AudioNote.Util;

namespace AudioNote.IO
{
  abstract class AudioProcessorBase
  {
    public const int DEFAULT_MIN_CHUNK_LENGTH_MS = 500;

    public event EventHandler<AddSectionEventArgs> AddSection;
    public event EventHandler<AddChunkEventArgs> AddChunk;
    public event EventHandler<ExceptionEventArgs> ErrorOccurred;

    /// <summary>
    /// Handle of the native process, passed to the MFCC info and fetch calls below.
    /// </summary>
    protected nint hAntProcess;

    /// <summary>
    /// Index marks of the current store and a cursor to the first one not yet raised as a section;
    /// the loops stop at the first mark past a time, so they rely on list order.
    /// </summary>
    IList<IndexMark> indexMarks;
    int nextIndexMark;

    /// <summary>
    /// End in ms of the last emitted chunk; the next chunk starts here, and with an empty queue it
    /// is the floor for newly reported times.
    /// </summary>
    int prevChunkEndTime;
    int prevChunkSpeechEndTime;

    AudioStore audioStore;

    /// <summary>
    /// Pending times where even positions are speech starts and odd positions speech ends, so the
    /// count's parity tells whether the next reported time is a start or an end.
    /// </summary>
    LinkedList<ChunkEvent> resultsQueue;
    /// <summary>
    /// Set by a section event and cleared by the next chunk; while set, that chunk is split at
    /// index marks.
    /// </summary>
    bool inNewSection;

    TimeUnit minChunkLength;

    protected enum QueueState { WaitingForChunkStart, ChunkStarted, ChunkFinished };

    const int defaultFramesPerHour = 85714;

    bool ignoreIndexMarks = false;

    public AudioStore AudioStore
    {
      get { return audioStore; }
    }

    public TimeUnit MinChunkLength
    {
      get { return minChunkLength; }
      set { minChunkLength = value; }
    }

    public TimeUnit CurChunkOffset
    {
      get { return TimeUnit.FromMilliseconds(prevChunkEndTime); }
    }

    public bool AlwaysSplitChunksAtIndexMarks { get; set; }

    public AudioProcessorBase()
    {
      indexMarks = new IndexMark[0];
      nextIndexMark = 0;
      prevChunkEndTime = 0;
      prevChunkSpeechEndTime = 0;
      resultsQueue = new LinkedList<ChunkEvent>();
      audioStore = null;
      minChunkLength = TimeUnit.FromMilliseconds(DEFAULT_MIN_CHUNK_LENGTH_MS);
      AlwaysSplitChunksAtIndexMarks = false;
    }

    public bool IgnoreIndexMarks
    {
      get { return ignoreIndexMarks; }
      set { ignoreIndexMarks = value; }
    }

    protected int QueueLength
    {
      get { return resultsQueue.Count; }
    }

    /// <summary>
    /// Walks from the head, so index must be below QueueLength; otherwise node becomes null and
    /// reading Value throws.
    /// </summary>
    protected TimeUnit GetQueueItem(int index)
    {
      LinkedListNode<ChunkEvent> node = resultsQueue.First;
      for (int i = 0; i < index; ++i)
      {
        node = node.Next;
      }
      return TimeUnit.FromMilliseconds(node.Value.timeMS);
    }

    protected byte GetQueueItemSpeakerID(int index)
    {
      LinkedListNode<ChunkEvent> node = resultsQueue.First;
      for (int i = 0; i < index; ++i)
      {
        node = node.Next;
      }
      return node.Value.speakerID;
    }

    protected virtual void OnErrorOccurred(ExceptionEventArgs e)
    {
      if (ErrorOccurred != null)
      {
        ErrorOccurred.Invoke(this, e);
      }
    }

    protected virtual void OnAddSection(AddSectionEventArgs e)
    {
      inNewSection = true;
      if (AddSection != null)
      {
        AddSection.Invoke(this, e);
      }
    }

    protected virtual void OnAddChunk(Chunk chunk)
    {
      inNewSection = false;
      if (AddChunk != null)
      {
        AddChunk.Invoke(this, new AddChunkEventArgs(chunk));
      }
    }

    /// <summary>
    /// Resets all per-store state; must run before AddResults, because chunks are built as segments
    /// of the stored audioStore.
    /// </summary>
    protected void BeginProcessing(AudioStore audioStore)
    {
      if (audioStore.IndexMarks == null)
      {
        indexMarks = new IndexMark[0];
      }
      else
      {
        indexMarks = audioStore.IndexMarks;
      }
      nextIndexMark = 0;
      prevChunkEndTime = 0;
      prevChunkSpeechEndTime = 0;
      resultsQueue.Clear();
      inNewSection = true;
      this.audioStore = audioStore;

      if (MFCC.Enabled)
        InitMfccFetch();
    }

    protected void AddResults(int[] chunkTiming)
    {
      AddResults(chunkTiming, null);
    }

    protected void AddResults(int[] chunkTiming, int[] eventDetails)
    {
      // Floor for new times, taken once on entry: the last queued time, or the end of the last
      // chunk when nothing is queued.
      int minTime;
      if (resultsQueue.Count > 0)
      {
        minTime = resultsQueue.Last.Value.timeMS;
      }
      else
      {
        minTime = prevChunkEndTime;
      }
      // An odd count means the last queued time is a start, so the first new time is a speech end.
      bool isSpeech = (resultsQueue.Count % 2 == 1);
      for (int i = 0; i < chunkTiming.Length; ++i)
      {
        int curTime = chunkTiming[i];
        byte speakerID = 0;
        if (eventDetails != null && i < eventDetails.Length)
        {
          // Speaker ID is the detail value modulo 0x100; a missing detail gives 0.
          speakerID = (byte)(eventDetails[i] % 0x100);
        }

        if (isSpeech)
        {
          // An end at or before the floor would make zero-length speech, so the queued start is
          // dropped instead of adding the end.
          if (curTime <= minTime)
          {
            if (resultsQueue.Count > 0)
            {
              resultsQueue.RemoveLast();
            }
          }
          else
          {
            resultsQueue.AddLast(new ChunkEvent(curTime, speakerID));
          }
        }
        else
        {
          // A start earlier than the floor is raised to it, so a new chunk never begins before
          // earlier queued times.
          if (curTime < minTime)
          {
            resultsQueue.AddLast(new ChunkEvent(minTime, speakerID));
          }
          else
          {
            resultsQueue.AddLast(new ChunkEvent(curTime, speakerID));
          }
        }
        isSpeech = !isSpeech;
      }

      // Each pass needs a start, its end and the next start; the next start stays queued to begin
      // the following chunk. Example: start 1000, end 3000, next start 3600 gives a chunk with
      // speech 1000 to 3000 that ends at 3300.
      while (resultsQueue.Count >= 3)
      {
        ChunkEvent curStart = resultsQueue.First.Value;
        resultsQueue.RemoveFirst();
        ChunkEvent chunkEnd = resultsQueue.First.Value;
        resultsQueue.RemoveFirst();
        ChunkEvent nextStart = resultsQueue.First.Value;

        int chunkLength = chunkEnd.timeMS - curStart.timeMS;
        if (chunkLength < minChunkLength.Milliseconds && nextStart.timeMS == chunkEnd.timeMS)
        {
          // very short chunk with only a zero-length break afterwards:
          // merge it with the following speech, in case there is more silence coming
          resultsQueue.RemoveFirst();
          resultsQueue.AddFirst(curStart);
        }
        else
        {
          // add the chunk, ending halfway through the following break
          int delta = (nextStart.timeMS - chunkEnd.timeMS)/2;
          AddChunkWithTiming(prevChunkEndTime, curStart.timeMS, chunkEnd.timeMS, nextStart.timeMS-delta, chunkEnd.speakerID);
        }
      }
    }

    /// <summary>
    /// Flushes pending speech up to the file end, using MinChunkLength as the shortest allowed
    /// tail, then drops the queue and the store; BeginProcessing must run again before more
    /// results.
    /// </summary>
    protected void EndProcessing(int fileEndTime, bool addSilence)
    {
      // add it if there is more than a brief "blip" of audio left to add
      if (fileEndTime >= 250)
      {
        FinishChunkInternal(TimeUnit.FromMilliseconds(fileEndTime), minChunkLength, addSilence);
      }
      ClearResultsQueue();
      audioStore = null;
    }

    protected void ClearResultsQueue()
    {
      resultsQueue.Clear();
    }

    private struct ChunkEvent
    {
      public int timeMS;
      public byte speakerID;
      public ChunkEvent(int timeMS, byte speakerID)
      {
        this.timeMS = timeMS;
        this.speakerID = speakerID;
      }
    }

    /// <summary>
    /// Forces a chunk boundary at splitPoint. A speech piece shorter than minSpeechLength is never
    /// split off: the chunk either stops before the speech or stretches to the speech end.
    /// </summary>
    protected void FinishChunkInternal(TimeUnit splitPoint, TimeUnit minSpeechLength, bool allowSilenceChunk)
    {
      int chunkStart = prevChunkEndTime;

      if (resultsQueue.Count <= 0 || splitPoint.Milliseconds <= resultsQueue.First.Value.timeMS)
      {
        // no speech from the last chunk until the split point...
        if (allowSilenceChunk)
        {
          // Add "silence chunk" if the previous chunk has been completed.
          AddChunkWithTiming(chunkStart, chunkStart, splitPoint.Milliseconds, splitPoint.Milliseconds, true, 0);
          // Assigned here as well because AddChunkWithTiming returns without updating it when the
          // span is empty.
          prevChunkEndTime = splitPoint.Milliseconds;
        }
      }
      else
      {
        // Here the head is a speech start, held as chunkEnd, that lies before splitPoint.
        int chunkEnd = resultsQueue.First.Value.timeMS;
        byte chunkEndSpeakerId = resultsQueue.First.Value.speakerID;

        // Example: speech starts at 9800, split at 10000, minimum 500: only 200 ms would fit, so a
        // silence chunk ending at 9800 is emitted and the speech stays queued.
        if (splitPoint.Milliseconds - chunkEnd < minSpeechLength.Milliseconds)
        {
          // Add silence-only chunk as the rest will be too small.
          AddChunkWithTiming(chunkStart, chunkStart, chunkEnd, chunkEnd, true, chunkEndSpeakerId);
          prevChunkEndTime = chunkEnd;
          return; // (The remaining speech audio will be added in the next chunk.)
        }

        resultsQueue.RemoveFirst();

        int nextChunkEnd;
        // No speech end before splitPoint: the speech runs across the split.
        if (resultsQueue.Count <= 0 || splitPoint.Milliseconds < resultsQueue.First.Value.timeMS)
        {
          // If the speech ends less than minSpeechLength after the split, the chunk is stretched
          // to that end instead of leaving a short remainder.
          if (resultsQueue.Count > 0 && resultsQueue.First.Value.timeMS - splitPoint.Milliseconds < minSpeechLength.Milliseconds)
          {
            AddChunkWithTiming(chunkStart, chunkEnd, resultsQueue.First.Value.timeMS, resultsQueue.First.Value.timeMS, chunkEndSpeakerId);
            prevChunkEndTime = resultsQueue.First.Value.timeMS;
            resultsQueue.RemoveFirst();
          }
          else
          {
            AddChunkWithTiming(chunkStart, chunkEnd, splitPoint.Milliseconds, splitPoint.Milliseconds, chunkEndSpeakerId);
            // add a new event that says that speech started at splitPoint
            prevChunkEndTime = splitPoint.Milliseconds;
            // The queued start moves to splitPoint, so the rest of the speech begins the next
            // chunk.
            resultsQueue.AddFirst(new ChunkEvent(splitPoint.Milliseconds, chunkEndSpeakerId));
          }
          return;
        }
        else
        {
          nextChunkEnd = resultsQueue.First.Value.timeMS;
          resultsQueue.RemoveFirst();
        }

        // add the entire chunk up to the split point
        AddChunkWithTiming(chunkStart, chunkEnd, nextChunkEnd, splitPoint.Milliseconds, chunkEndSpeakerId);
        prevChunkEndTime = splitPoint.Milliseconds;
      }
    }

    /// <summary>
    /// After AddResults at most two entries remain, so these states mean nothing pending, a start
    /// only, or a start and end waiting for the next start.
    /// </summary>
    protected QueueState GetQueueState()
    {
      if (resultsQueue.Count == 2)
      {
        return QueueState.ChunkFinished;
      }
      else if (resultsQueue.Count == 1)
      {
        return QueueState.ChunkStarted;
      }
      return QueueState.WaitingForChunkStart;
    }

    protected void CheckResult(AudioLibError errorCode)
    {
      AudioProcessNativeMethods.CheckResult(errorCode);
    }

    /// <summary>
    /// Queries the native MFCC layout; a zero FramesPerHour is replaced by defaultFramesPerHour
    /// before the MFCC is built.
    /// </summary>
    protected MFCC GetMFCC(DateTime? recordDateTime)
    {
      MFCCInfo m = default(MFCCInfo);
      CheckResult(AudioProcessNativeMethods.GetMfccInfo(hAntProcess, ref m));
      if (m.FramesPerHour == 0)
        m.FramesPerHour = defaultFramesPerHour;
      return new MFCC(m, recordDateTime, MFCC.CaptureVersion);
    }

    protected void FetchMFCCData()
    {
      if (!MFCC.Enabled)
        return;

      // The buffer only exists once InitMfccFetch has found an MFCC on the store.
      if (AudioStore == null || AudioStore.MFCC == null || m_mfccBuffer == null)
        return;

      // numBytes goes in as the buffer capacity and is then used as the count of bytes to append.
      int numBytes = m_mfccBuffer.Length;
      if (AudioProcessNativeMethods.FetchMfcc(hAntProcess, m_mfccBuffer, ref numBytes) == AudioLibError.NoError)
      {
        var bytes = new ANArraySegment<byte>(m_mfccBuffer, 0, numBytes);
        AudioStore.MFCC.AppendMFCCData(bytes);
      }
    }

    private byte[] m_mfccBuffer;

    /// <summary>
    /// Raises a section for each not-yet-raised mark at or before pos, advancing the cursor, and
    /// stops at the first later mark.
    /// </summary>
    private void AddIndexSections(int pos) {
      while (nextIndexMark < indexMarks.Count && pos >= indexMarks[nextIndexMark].Time.Milliseconds)
      {
        OnAddSection(new AddSectionEventArgs(indexMarks[nextIndexMark].Text));
        ++nextIndexMark;
      }
    }

    private void AddChunkWithTiming(int chunkStart, int chunkAudioStart, int chunkAudioEnd, int chunkEnd, byte speakerID)
    {
      AddChunkWithTiming(chunkStart, chunkAudioStart, chunkAudioEnd, chunkEnd, false, speakerID);
    }

    /// <summary>
    /// Builds one Chunk from four ms times: the chunk span from chunkStart to chunkEnd with speech
    /// from chunkAudioStart to chunkAudioEnd inside it. Example: 0, 1000, 3000, 3300 gives start
    /// latency 1000, speech 2000 and stop latency 300.
    /// </summary>
    private void AddChunkWithTiming(int chunkStart, int chunkAudioStart, int chunkAudioEnd, int chunkEnd, bool silenceChunk, byte speakerID)
    {
      // Marks up to the speech start become sections first, even when the chunk is then skipped as
      // empty.
      AddIndexSections(chunkAudioStart);
      if (chunkStart >= chunkEnd)
      {
        return;
      }
      TimeUnit startDetectLatency, speechLength, stopDetectLatency;
      startDetectLatency = TimeUnit.FromMilliseconds(chunkAudioStart - chunkStart);
      speechLength = TimeUnit.FromMilliseconds(chunkAudioEnd - chunkAudioStart);
      stopDetectLatency = TimeUnit.FromMilliseconds(chunkEnd - chunkAudioEnd);
      AudioSegmentRef chunkSegment = new AudioSegmentRef(audioStore, TimeUnit.FromMilliseconds(chunkStart), TimeUnit.FromMilliseconds(chunkEnd - chunkStart));
      Chunk chunk = new Chunk(chunkSegment, startDetectLatency, speechLength, stopDetectLatency);
      chunk.IsSilenceChunk = silenceChunk;
      chunk.SpeakerID = speakerID;
      chunk.RecordDateTimeOffset = TimeUnit.FromMilliseconds(chunkStart);

      // Add an additional split at index marks.
      if (inNewSection || AlwaysSplitChunksAtIndexMarks)
      {
        // Each mark before the speech end splits the chunk: the part before it is emitted, a
        // section is raised, and the remainder carries on. A mark that CanSplit refuses is passed
        // over with no section event.
        while (nextIndexMark < indexMarks.Count && indexMarks[nextIndexMark].Time.Milliseconds < chunkAudioEnd)
        {
          TimeUnit relativeTime = indexMarks[nextIndexMark].Time - chunk.AudioSegment.Offset;
          if (chunk.CanSplit(relativeTime, TimeUnit.Zero, TimeUnit.Zero))
          {
            Chunk[] splitChunks = chunk.Split(relativeTime, TimeUnit.Zero, TimeUnit.Zero);
            OnAddChunk(splitChunks[0]);
            // Notify that the chunk is starting at the section.
            OnAddSection(new AddSectionEventArgs(indexMarks[nextIndexMark].Text));
            chunk = splitChunks[1];
          }
          ++nextIndexMark;
        }
      }
      else
      {
        // Otherwise marks up to the speech end are raised as sections ahead of this chunk, which
        // stays whole.
        AddIndexSections(chunkAudioEnd);
      }
      OnAddChunk(chunk);
      
      prevChunkEndTime = chunkEnd;
      prevChunkSpeechEndTime = chunkAudioEnd;
    }

    /// <summary>
    /// Sizes the fetch buffer from the store's MFCC layout as bytes per minute times
    /// MaxAudioLibraryBufferMinutes. Example: 40 bytes per frame at 60000 frames per hour gives
    /// 40000 bytes a minute.
    /// </summary>
    void InitMfccFetch()
    {
      MFCC mfcc = AudioStore.MFCC;
      if (mfcc == null)
        return;

      MFCCInfo info = mfcc.MFCCInfo;
      int bytesPerMin = (info.BytesPerFrame * info.FramesPerHour) / 60;
      int bufSize = bytesPerMin * MFCC.MaxAudioLibraryBufferMinutes;

      m_mfccBuffer = new byte[bufSize];

      // Starts the store's MFCC data empty so fetched blocks append from the beginning.
      mfcc.SetMFCCData(new byte[0]);
    }
  }

  /// <summary>
  /// FIFO of audio segments whose Length always equals the sum of the queued segment lengths.
  /// </summary>
  class AudioQueue : IEnumerable<AudioSegmentRef>
  {
    LinkedList<AudioSegmentRef> queue;
    TimeUnit length;

    public int Count
    {
      get { return queue.Count; }
    }

    public TimeUnit Length
    {
      get { return length; }
    }

    public AudioQueue()
    {
      queue = new LinkedList<AudioSegmentRef>();
      length = TimeUnit.Zero;
    }

    public void AddLast(AudioSegmentRef segment)
    {
      if (queue.Count == 0)
      {
        queue.AddLast(segment);
      }
      else
      {
        // Merge adjacent segments of the same audio store.
        AudioSegmentRef lastSegment = queue.Last.Value;
        TimeUnit lastSegmentEnd = lastSegment.Offset + lastSegment.Length;
        // Example: a segment at 0 of length 2000 followed by one at 2000 of length 500 in the same
        // store becomes a single segment of length 2500.
        if (lastSegment.AudioStore.Equals(segment.AudioStore) && lastSegmentEnd == segment.Offset)
        {
          AudioSegmentRef newSegment = new AudioSegmentRef(lastSegment.AudioStore, lastSegment.Offset, lastSegment.Length + segment.Length);
          queue.RemoveLast();
          queue.AddLast(newSegment);
        }
        else
        {
          queue.AddLast(segment);
        }
      }
      length += segment.Length;
    }

    /// <summary>
    /// The queue must be non-empty; otherwise First is null and reading Value throws.
    /// </summary>
    public AudioSegmentRef RemoveFirst()
    {
      AudioSegmentRef seg = queue.First.Value;
      queue.RemoveFirst();
      length -= seg.Length;
      return seg;
    }

    public void Clear()
    {
      queue.Clear();
      length = TimeUnit.Zero;
    }

    #region IEnumerable<AudioSegmentRef> Members

    public IEnumerator<AudioSegmentRef> GetEnumerator()
    {
      return queue.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return queue.GetEnumerator();
    }

    #endregion
  }
}
