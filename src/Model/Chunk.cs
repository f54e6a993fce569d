using AudioNote.Util;
using AudioNote.Util.Undo;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System;

namespace AudioNote.Model
{
  /// <summary>
  /// A stretch of audio split into leading silence, a main (speech) area and trailing silence.
  /// TotalLength is the sum of the three. Tagged properties report changes through
  /// NotifyPropertyChanged.
  /// </summary>
  class Chunk : UndoableObject, ICloneable, IListItem
  {
    public enum Tags
    {
      OptColour,
      Flags,
      SpeakerID,
      AudioSegment,
      Link,
    }

    /// <summary>
    /// Values are bit flags and may be combined.
    /// </summary>
    [Flags]
    public enum ChunkFlags
    {
      None = 0,
      IsSilenceChunk = 1 << 0,
      IsShaded = 1 << 1,
    }

    private Section owner;

    private int index;

    private AudioSegmentRef audioSegment;

    private TimeUnit leadingSilence;

    private TimeUnit length;

    private TimeUnit trailingSilence;

    private OptionalColour optionalColour;

    private UndoableList<Marker> markers;

    private ChunkFlags flags;

    private ExtRecords extData;

    private byte speakerID;

    private TimeUnit recordDateTimeOffset;

    private ContentLink link;

    #region Public methods

    /// <summary>
    /// Without an explicit offset, RecordDateTimeOffset starts at int.MinValue milliseconds.
    /// </summary>
    public Chunk(AudioSegmentRef audioSegment, TimeUnit leadingSilence, TimeUnit length, TimeUnit trailingSilence)
    : this(audioSegment, leadingSilence, length, trailingSilence, new TimeUnit() { Milliseconds = int.MinValue })
    {
    }

    public Chunk(AudioSegmentRef audioSegment, TimeUnit leadingSilence, TimeUnit length, TimeUnit trailingSilence, TimeUnit recordDateTimeOffset)
    {
      // Owner and index stay null and -1 until a list calls SetOwner and SetIndex.
      this.owner = null;
      this.index = -1;

      this.audioSegment = audioSegment;
      this.leadingSilence = leadingSilence;
      this.length = length;
      this.trailingSilence = trailingSilence;
      this.optionalColour = OptionalColour.Default;
      this.recordDateTimeOffset = recordDateTimeOffset;
      this.markers = new UndoableList<Marker>(this);
      // Marker list changes are hooked so that property changes of each marker are forwarded as
      // MarkerUpdated.
      this.markers.ListChanged += this.markers_ListChanged;
      this.markers.ChainedEvent += this.object_ChainedEvent;
      this.speakerID = 0;
      this.extData = new ExtRecords();
    }

    /// <summary>
    /// True when each chunk's audio starts exactly where the previous one ends, in the same store.
    /// Empty and single-chunk sequences count as contiguous.
    /// </summary>
    public static bool ChunksContiguous(IEnumerable<Chunk> chunks)
    {
      Chunk prevChunk = null;

      foreach (Chunk chunk in chunks)
      {
        if (prevChunk != null)
        {
          AudioSegmentRef prevSegment = prevChunk.AudioSegment;
          AudioSegmentRef thisSegment = chunk.AudioSegment;

          if (prevSegment.AudioStore != thisSegment.AudioStore)
          {
            return false;
          }
          else
          {
            TimeUnit audioEnd = prevSegment.Offset + prevSegment.Length;

            if (thisSegment.Offset != audioEnd)
            {
              return false;
            }
          }
        }

        prevChunk = chunk;
      }

      return true;
    }

    /// <summary>
    /// Returns null for an empty or non-contiguous sequence. The sequence is enumerated several
    /// times, so it must yield the same chunks each time.
    /// </summary>
    public static Chunk MergeChunks(IEnumerable<Chunk> chunks)
    {
      List<Chunk> chunkList = new List<Chunk>(chunks);

      if (chunkList.Count == 0 || ChunksContiguous(chunks) == false)
      {
        return null;
      }

      TimeUnit leadingSilence = TimeUnit.Zero;
      TimeUnit speakerLength = TimeUnit.Zero;
      TimeUnit trailingSilence = TimeUnit.Zero;
      int speakerStart = 0;
      int speakerEnd = chunkList.Count - 1;
      OptionalColour colour;
      byte? speakerID;
      TimeUnit length;
      TimeUnit offset;
      bool isSilecneChunk;
      AudioSegmentRef audioSegment;
      Chunk mergedChunk;
      Dictionary<ContentLink, TimeUnit> linkToLengthMap;
      ContentLink link;
      TimeUnit linkLength;

      // Leading silence
      for (int i = 0; i < chunkList.Count; i++)
      {
        // Ends at the first non-silence chunk, or at the last index when every chunk is silence.
        speakerStart = i;

        Chunk speakerChunk = chunkList[i];

        if (speakerChunk.IsSilenceChunk == false)
        {
          break;
        }

        leadingSilence += speakerChunk.TotalLength;
      }

      // Trailing silence
      for (int i = chunkList.Count - 1; i >= 0; i--)
      {
        // Ends at the last non-silence chunk, or at index 0 when every chunk is silence.
        speakerEnd = i;

        Chunk speakerChunk = chunkList[i];

        if (speakerChunk.IsSilenceChunk == false)
        {
          break;
        }

        trailingSilence += speakerChunk.TotalLength;
      }

      // Chunks are silence. Try to keep as much as possible
      leadingSilence += chunkList[speakerStart].LeadingSilence;
      // The outer silence of the first and last speech chunks joins the merged chunk's silence
      // areas.
      trailingSilence += chunkList[speakerEnd].TrailingSilence;

      // Chunk with user defined colours
      colour = OptionalColour.Default;
      // Stays null until the first speech chunk is seen. Null afterwards means only silence was
      // merged.
      speakerID = null;

      for (int i = speakerStart; i <= speakerEnd; i++)
      {
        Chunk chunk = chunkList[i];

        speakerLength += chunk.TotalLength;

        // Try to retain the first non default colour, otherwise it will be default
        if (colour.IsDefault)
        {
          if (!chunk.OptColour.IsDefault)
          {
            colour = chunk.OptColour;
          }
        }

        // If one of the chunks is a different speaker to the others, make unknown
        if (chunk.IsSilenceChunk == false)
        {
          if (speakerID.HasValue)
          {
            if (chunk.SpeakerID != speakerID.Value)
            {
              speakerID = 0;
            }
          }
          else
          {
            speakerID = chunk.SpeakerID;
          }
        }
      }

      if (speakerID.HasValue == false)
      {
        // Silence only chunk, default to UNKNOWN
        speakerID = 0;
      }

      #region Link

      // Create a map of time per link to find most frequent link to choose from
      // Structure: link-time
      linkToLengthMap = new Dictionary<ContentLink, TimeUnit>();

      // Every chunk, including outer silence chunks, adds its total length to its link's weight.
      foreach (Chunk chunk in chunks)
      {
        if (chunk.Link != null)
        {
          if (linkToLengthMap.TryGetValue(chunk.Link, out linkLength) == false)
          {
            linkLength = TimeUnit.Zero;
          }

          linkLength += chunk.TotalLength;

          linkToLengthMap[chunk.Link] = linkLength;
        }
      }

      // Find longest period link
      link = null;
      linkLength = TimeUnit.Zero;

      foreach (KeyValuePair<ContentLink, TimeUnit> kvp in linkToLengthMap)
      {
        // Strict comparison keeps the first link seen while enumerating the dictionary when two
        // lengths are equal.
        if (kvp.Value > linkLength)
        {
          linkLength = kvp.Value;
          link = kvp.Key;
        }
      }

      // Remove the outer silence of the first and last speech chunks from the speech length,
      // as it is already counted in the leading/trailing silence
      speakerLength -= chunkList[speakerStart].LeadingSilence;
      // Example: chunks silence(3), speech(lead 1, length 5, trail 2) and silence(4) give leading
      // 3+1=4, trailing 4+2=6 and speech 8-1-2=5. The total is 15, the same as 3+8+4.
      speakerLength -= chunkList[speakerEnd].TrailingSilence;

      // Get length of temporary chunk
      AudioStore audioStore = chunkList[0].AudioSegment.AudioStore;
      // Because the chunks are contiguous, the merged segment starting at the first chunk's offset
      // covers all their audio.
      TimeUnit audioStart = chunkList[0].AudioSegment.Offset;
      isSilecneChunk = false;

      // Everything is silence, silently fail and use one whole chunk of chosen silence
      if (chunkList[speakerStart].IsSilenceChunk)
      {
        // When every chunk is silence, speakerStart is the last index, so this subtraction leaves
        // the sum of all total lengths. That sum becomes the main area, with no silence at either
        // end.
        speakerLength = leadingSilence - chunkList[speakerStart].LeadingSilence;
        leadingSilence = TimeUnit.Zero;

        trailingSilence = TimeUnit.Zero;
        isSilecneChunk = true;
      }

      length = leadingSilence + speakerLength + trailingSilence;

      // Create merged chunk
      audioSegment = new AudioSegmentRef(audioStore, audioStart, length);

      mergedChunk = new Chunk(audioSegment, leadingSilence, speakerLength, trailingSilence);
      mergedChunk.IsSilenceChunk = isSilecneChunk;
      mergedChunk.OptColour = colour;
      mergedChunk.SpeakerID = speakerID.Value;
      // The merged chunk takes the first chunk's record offset.
      mergedChunk.RecordDateTimeOffset = chunkList[0].RecordDateTimeOffset;
      mergedChunk.Link = link;

      // Merge markers
      offset = TimeUnit.Zero;

      foreach (Chunk chunk in chunkList)
      {
        foreach (Marker marker in chunk.Markers)
        {
          Marker clone = (Marker)marker.Clone();
          clone.TimeWithinChunk += offset;

          mergedChunk.Markers.Add(clone);
        }

        // Markers move by the total length of the chunks before them. For example, a marker at 2
        // in a chunk that follows a 10-long chunk lands at 12.
        offset += chunk.TotalLength;
      }

      #endregion Link

      return mergedChunk;
    }

    #endregion Public methods

    public override string ToString()
    {
      string asString;

      asString = "Chunk { Length: " + this.Length.ToString() + " }";

      return asString;
    }

    #region ICloneable methods

    /// <summary>
    /// Creates a deep coppy of chunk
    /// </summary>
    public object Clone()
    {
      Chunk clone;

      // Uses the four-argument constructor, so the record offset is copied separately below.
      // Owner, index and event subscribers are not carried over, and the audio segment is shared.
      clone = new Chunk(this.AudioSegment, this.LeadingSilence, this.Length, this.TrailingSilence);
      clone.OptColour = this.OptColour;

      clone.extData = new ExtRecords(this.extData);

      foreach (Marker marker in this.markers)
      {
        clone.Markers.Add((Marker)marker.Clone());
      }

      clone.Flags = this.Flags;
      clone.SpeakerID = this.speakerID;
      clone.RecordDateTimeOffset = this.RecordDateTimeOffset;
      clone.Link = this.Link;

      return clone;
    }

    #endregion ICloneable methods

    #region Public methods

    /// <summary>
    /// Checks to see if the current chunk can be split at the specified point.
    /// </summary>
    /// <param name="splitPoint">The point within the chunk at which to split.</param>
    /// <param name="gap">The length of the gap between the two chunks if
    /// the chunk is split. Only applies if the splitPoint is within the
    /// 'speech part' of the chunk and not the leading/trailing silence.</param>
    /// <param name="minChunkLength">The minimum length of a chunk when editing.</param>
    public bool CanSplit(TimeUnit splitPoint, TimeUnit gap, TimeUnit minChunkLength)
    {
      // Runs a full split and discards the result, so it costs the same as Split.
      Chunk[] outChunks = this.Split(splitPoint, gap, minChunkLength);
      return outChunks != null;
    }

    /// <summary>
    /// Splits the chunk into two at the given split point.
    /// </summary>
    /// <param name="splitPoint">The point within the chunk at which to split.</param>
    /// <param name="gap">The length of the gap between the two chunks if
    /// the chunk is split. Only applies if the splitPoint is within the
    /// 'speech part' of the chunk and not the leading/trailing silence.</param>
    /// <param name="minChunkLength">The minimum length of a chunk when editing.</param>
    public Chunk[] Split(TimeUnit splitPoint, TimeUnit gap, TimeUnit minChunkLength)
    {
      return this.Split(splitPoint, gap, minChunkLength, out _);
    }

    /// <summary>
    /// Splits the chunk into two at the given split point.
    /// </summary>
    /// <param name="splitPoint">The point within the chunk at which to split.</param>
    /// <param name="gap">The length of the gap between the two chunks if
    /// the chunk is split. Only applies if the splitPoint is within the
    /// 'speech part' of the chunk and not the leading/trailing silence.</param>
    /// <param name="minChunkLength">The minimum length of a chunk when editing.</param>
    /// <param name="invisible">Whether the split to not produce any visible changes</param>
    public Chunk[] Split(TimeUnit splitPoint, TimeUnit gap, TimeUnit minChunkLength, out bool invisible)
    {
      invisible = false;

      // Needs room for two minimum-length halves. For example, with a minimum of 100 a chunk of
      // 150 cannot be split. A zero minimum never fails here.
      if (this.TotalLength < TimeUnit.FromRawValue(minChunkLength.RawValue * 2))
      {
        return null;
      }

      // We allow cropping to zero so we keep track of the actual split point as we clip it to
      // the min value
      TimeUnit originalSplitPoint = splitPoint;

      // Only with a zero minimum can the cut fall at or past an edge. Then one element of the
      // result is null and the other is a clone of the whole chunk.
      if (minChunkLength == TimeUnit.Zero)
      {
        if (splitPoint <= TimeUnit.Zero)
        {
          return new Chunk[] { null, (Chunk)this.Clone() };
        }

        if (splitPoint >= this.TotalLength)
        {
          return new Chunk[] { (Chunk)this.Clone(), null };
        }
      }

      // Clip the split point to the min chunk length and/or gap
      splitPoint = TimeUnit.Max(minChunkLength, splitPoint);
      // Keeps the cut inside [min, total - min], so each half is at least the minimum. The check
      // above guarantees this range is not empty.
      splitPoint = TimeUnit.Min(this.TotalLength - minChunkLength, splitPoint);

      // Ignore gap for silence chunks, silence chunks that have moved the silence will have the
      // gap added, adding it here too would accumulate extra gaps into the silence
      if (this.IsSilenceChunk)
      {
        gap = TimeUnit.Zero;
      }

      int splitType = 0;
      Chunk[] outChunk = new Chunk[2];
      // The audio is cut at the clamped point, so the two halves' segments together equal the
      // original segment.
      AudioSegmentRef[] audioSegs = this.AudioSegment.CutRelative(splitPoint);

      // Split types: 0 cuts inside speech with a gap, 1 makes the first half silence only, 2 makes
      // the second half silence only, and 3 makes both halves silence.
      if (this.Length >= (minChunkLength + gap) * 2)
      {
        // Enough space to split chunk in the middle
        if (splitPoint <= (this.SpeechStartTime + minChunkLength + gap))
        {
          splitType = 1;
        }
        else if (splitPoint >= (this.SpeechEndTime - minChunkLength - gap))
        {
          splitType = 2;
        }
        else
        {
          splitType = 0;
        }
      }
      else if (this.Length < minChunkLength * 2)
      {
        // Cant fit minChunkLength inside main area
        // Allow utter butchering to fit them in
        // Crop to chunk end
        if (splitPoint <= this.SpeechStartTime)
        {
          splitType = 1;
        }
        // Crop to cunk start
        else if (splitPoint >= this.SpeechEndTime)
        {
          splitType = 2;
        }
        // Cut to silence
        else
        {
          splitType = 3;
        }
      }
      else
      {
        // Min chunk length is smaller than that main area but is more than half
        // not enough room for a gap, cut at the middle
        TimeUnit speechMiddle = this.SpeechStartTime + this.Length / 2;

        if (originalSplitPoint < speechMiddle)
        {
          splitType = 1;
        }
        else
        {
          splitType = 2;
        }
      }

      switch (splitType)
      {
        case 0:
          // Normal 
          {
            // With no gap the halves play as before. A gap adds silence that can be seen.
            invisible = gap == TimeUnit.Zero;

            // Continuing the example: the first half is lead 2, length 4, trail 1, and the second
            // is lead 1, length 4, trail 3. The totals 7 and 8 add up to 15.
            outChunk[0] = new Chunk(audioSegs[0], this.LeadingSilence, splitPoint - gap - this.SpeechStartTime, gap);
            outChunk[1] = new Chunk(audioSegs[1], gap, this.SpeechEndTime - splitPoint - gap, this.TrailingSilence);
          }
          break;

        case 1:
          // Remove speech from chunk 0
          {
            invisible = this.IsSilenceChunk;

            // If the cut falls inside the leading silence, the rest of that silence stays as the
            // second half's leading silence.
            TimeUnit silenceEnd = TimeUnit.Max(this.SpeechStartTime, splitPoint);

            outChunk[0] = new Chunk(audioSegs[0], TimeUnit.Zero, splitPoint, TimeUnit.Zero);
            outChunk[0].IsSilenceChunk = true;

            outChunk[1] = new Chunk(audioSegs[1], silenceEnd - splitPoint, this.SpeechEndTime - silenceEnd, this.TrailingSilence);
          }
          break;

        case 2:
          // Remove speech from chunk 1
          {
            invisible = this.IsSilenceChunk;

            // If the cut falls inside the trailing silence, the silence before it stays as the
            // first half's trailing silence.
            TimeUnit silenceStart = TimeUnit.Min(this.SpeechEndTime, splitPoint);

            outChunk[0] = new Chunk(audioSegs[0], this.LeadingSilence, silenceStart - this.SpeechStartTime, splitPoint - silenceStart);

            outChunk[1] = new Chunk(audioSegs[1], TimeUnit.Zero, this.TotalLength - splitPoint, TimeUnit.Zero);
            outChunk[1].IsSilenceChunk = true;
          }
          break;

        case 3:
          // Cut in the middle
          {
            // Both halves become silence only, each keeping its whole length as its main area.
            invisible = true;

            outChunk[0] = new Chunk(audioSegs[0], TimeUnit.Zero, splitPoint, TimeUnit.Zero);
            outChunk[0].IsSilenceChunk = true;

            outChunk[1] = new Chunk(audioSegs[1], TimeUnit.Zero, this.TotalLength - splitPoint, TimeUnit.Zero);
            outChunk[1].IsSilenceChunk = true;
          }
          break;
      }

      foreach (Marker marker in this.Markers)
      {
        // A marker exactly at the cut goes to the second half, with its time made relative to that
        // half's start.
        if (marker.TimeWithinChunk < splitPoint)
        {
          outChunk[0].Markers.Add((Marker)marker.Clone());
        }
        else
        {
          Marker clone = (Marker)marker.Clone();

          clone.TimeWithinChunk -= splitPoint;
          outChunk[1].Markers.Add(clone);
        }
      }

      // Copy the properties of this chunk, keeping the silence flag set by the split
      for (int counter = 0; counter < outChunk.Length; ++counter)
      {
        bool originalIsSilence = outChunk[counter].IsSilenceChunk;

        outChunk[counter].OptColour = this.OptColour;
        outChunk[counter].Flags = this.Flags;
        outChunk[counter].SpeakerID = this.speakerID;
        outChunk[counter].extData = new ExtRecords(this.extData);
        outChunk[counter].Link = this.Link;

        // Copying Flags would overwrite the silence flag set by the split. ORing it back makes a
        // half silence if either the split or the original marked it.
        outChunk[counter].IsSilenceChunk |= originalIsSilence;
      }

      outChunk[0].RecordDateTimeOffset = this.RecordDateTimeOffset;
      // The second half's record offset moves on by the clamped split point.
      outChunk[1].RecordDateTimeOffset = this.RecordDateTimeOffset + splitPoint;

      return outChunk;
    }

    /// <summary>
    /// Cuts the chunk into two at the given split point.
    /// </summary>
    /// <param name="splitPoint">The point within the chunk at which to cut.</param>
    public Chunk[] Cut(TimeUnit splitPoint)
    {
      // Zero gap and zero minimum make the cut exact. A cut at or beyond either edge yields a null
      // half.
      return this.Split(splitPoint, TimeUnit.Zero, TimeUnit.Zero);
    }

    /// <summary>
    /// Crops the silence in a chunk to make a new chunk. From this version, we only intend calling this to
    /// remove the silence not used, with the leading silence first and the remainder from the trailing silence.
    /// </summary>
    /// <param name="maxLeadingSilence">The length of the silence at the start of the chunk.</param>
    /// <param name="maxTrailingSilence">The length of the silence at the end of the chunk.</param>
    /// <returns></returns>
    public Chunk CropSilence(TimeUnit maxLeadingSilence, TimeUnit maxTrailingSilence)
    {
      // Silence can only shrink here, never grow beyond what the chunk already has.
      TimeUnit newLeadingSilence = TimeUnit.Min(this.LeadingSilence, maxLeadingSilence);
      TimeUnit newTrailingSilence = TimeUnit.Min(this.TrailingSilence, maxTrailingSilence);
      TimeUnit newLength = newLeadingSilence + this.Length + newTrailingSilence;

      // The audio start moves on by the leading silence removed, keeping the audio aligned with
      // the speech. For example, lead 5 cropped to 2 moves the offset by 3.
      AudioSegmentRef audioSegment = new AudioSegmentRef(this.AudioSegment.AudioStore, this.AudioSegment.Offset + (this.LeadingSilence - newLeadingSilence), newLength);

      // Markers are not copied to the cropped chunk.
      Chunk chunk = new Chunk(audioSegment, newLeadingSilence, this.Length, newTrailingSilence, this.recordDateTimeOffset);
      chunk.OptColour = this.OptColour;
      chunk.Flags = this.Flags;
      chunk.SpeakerID = this.speakerID;
      chunk.Link = this.Link;
      chunk.extData = new ExtRecords(this.extData);

      return chunk;
    }

    public bool HasExtendedData(bool includeAll)
    {
      if (this.extData.HasExtendedData(includeAll))
      {
        return true;
      }

      // The chunk's audio store counts as well, so chunks sharing a store answer alike for its
      // records.
      if (this.audioSegment.AudioStore.HasExtendedData(includeAll))
      {
        return true;
      }

      foreach (Marker marker in this.markers)
      {
        if (marker.HasExtendedData(includeAll))
        {
          return true;
        }
      }

      // Do not check parent Node's extended data as that will return true
      // if any other chunk has it

      return false;
    }
    #endregion Public methods

    #region Public properties

    /// <summary>
    /// Gets the Section that this chunk belongs to
    /// </summary>
    public Section Owner { get { return this.owner; } }

    public int Index { get { return this.index; } }

    /// <summary>
    /// Gets/sets the audio data associated with this chunk.
    /// </summary>
    [Tag(Tags.AudioSegment)]
    public AudioSegmentRef AudioSegment
    {
      get { return this.audioSegment; }
      set
      {
        AudioSegmentRef oldValue = this.audioSegment;
        // Uses AudioSegmentRef equality, so assigning an equal segment raises no notification.
        if (oldValue != value)
        {
          this.audioSegment = value;
          NotifyPropertyChanged(Tags.AudioSegment, oldValue, value);
        }
      }
    }

    /// <summary>
    /// Gets the length of the "leading" silence area.
    /// Only use this value if you are handling the leading/trailing silence areas yourself,
    /// in which case use this in combination with Length.
    /// </summary>
    public TimeUnit LeadingSilence { get { return this.leadingSilence; } }

    /// <summary>
    /// Gets the length of the "main" area.
    /// Only use this value if you are handling the leading/trailing silence areas yourself,
    /// in which case use this in combination with LeadingSilence.
    /// </summary>
    public TimeUnit Length { get { return this.length; } }

    /// <summary>
    /// Gets the length of the "trailing" silence area.
    /// Only use this value if you are handling the leading/trailing silence areas yourself,
    /// in which case use this in combination with Length.
    /// </summary>
    public TimeUnit TrailingSilence { get { return this.trailingSilence; } }

    /// <summary>
    /// Gets the total length of the chunk.
    /// </summary>
    public TimeUnit TotalLength { get { return this.LeadingSilence + this.Length + this.TrailingSilence; } }

    /// <summary>
    /// Gets the time within the chunk of the start of speech.
    /// </summary>
    public TimeUnit SpeechStartTime { get { return this.LeadingSilence; } }

    /// <summary>
    /// Gets the time of the start of speech relative to the recording.
    /// </summary>
    public TimeUnit SpeechStartTimeOffset { get { return this.SpeechStartTime + this.RecordDateTimeOffset; } }

    /// <summary>
    /// Gets the time of the end of the chunk relative to the recording.
    /// </summary>
    public TimeUnit EndTimeOffset { get { return this.SpeechEndTime + this.RecordDateTimeOffset + this.TrailingSilence; } }

    /// <summary>
    /// Gets the time within the chunk of the end of speech.
    /// </summary>
    public TimeUnit SpeechEndTime { get { return this.LeadingSilence + this.Length; } }

    /// <summary>
    /// Gets the time of the end of speech relative to the recording.
    /// </summary>
    public TimeUnit SpeechEndTimeOffset { get { return this.SpeechEndTime + this.RecordDateTimeOffset; } }

    /// <summary>
    /// Gets the time of the middle of speech relative to the recording.
    /// </summary>
    public TimeUnit SpeechMiddleOffset { get { return this.RecordDateTimeOffset + this.SpeechStartTime + ((this.SpeechEndTime - this.SpeechStartTime) / 2); } }

    /// <summary>
    /// Gets whether the Chunk has a default colour or a user-defined one.
    /// </summary>
    public bool IsDefaultColour { get { return this.optionalColour.IsDefault; } }

    /// <summary>
    /// Gets/sets the colour for the chunk when being displayed in graphical form. If IsDefault is true,
    /// the colour will be determined by the containing sections colour settings.
    /// </summary>
    [Tag(Tags.OptColour)] public OptionalColour OptColour
    {
      get { return this.optionalColour; }
      set
      {
        OptionalColour oldValue = this.optionalColour;
        // Raises a notification only when the colour really changes.
        if (!oldValue.Equals(value))
        {
          this.optionalColour = value;
          NotifyPropertyChanged(Tags.OptColour, oldValue, value);
        }
      }
    }

    public bool IsShaded
    {
      get { return HasFlags(ChunkFlags.IsShaded); }
      set { SetFlags(ChunkFlags.IsShaded, value); }
    }

    /// <summary>
    /// Gets the ILIst of markers in this chunk.
    /// </summary>
    public IListEx<Marker> Markers { get { return this.markers; } }

    /// <summary>
    /// Gets/sets whether this chunk is a "silence only" chunk.
    /// Ideally, this would be determined by setting Length to zero; however,
    /// to add room for a silence chunk to temporarily grow before we pull it into speech,
    /// we need to be able to retain the LeadingSilence/TrailingSilence values while also
    /// having a length of zero.
    /// </summary>
    public bool IsSilenceChunk
    {
      get { return HasFlags(ChunkFlags.IsSilenceChunk); }
      set { SetFlags(ChunkFlags.IsSilenceChunk, value); }
    }

    [Tag(Tags.Flags)]
    public ChunkFlags Flags
    {
      get { return this.flags; }
      set
      {
        ChunkFlags oldValue = this.flags;
        if (oldValue != value)
        {
          this.flags = value;
          NotifyPropertyChanged(Tags.Flags, oldValue, value);
        }
      }
    }

    /// <summary>
    /// Gets/sets the ID for the speaker associated with this chunk.
    /// </summary>
    [Tag(Tags.SpeakerID)]
    public byte SpeakerID
    {
      get { return this.speakerID; }
      set
      {
        byte oldValue = this.speakerID;
        if (oldValue != value)
        {
          this.speakerID = value;
          NotifyPropertyChanged(Tags.SpeakerID, oldValue, value);
        }
      }
    }

    /// <summary>
    /// Unlike the tagged properties, changing this raises no notification.
    /// </summary>
    public TimeUnit RecordDateTimeOffset
    {
      get { return this.recordDateTimeOffset; }
      set { this.recordDateTimeOffset = value; }
    }

    public DateTime? RecordDateTime
    {
      get
      {
        DateTime? startTime = null;

        // Null when the audio store has no recording time.
        if (this.AudioSegment.AudioStore.RecordDateTime.HasValue)
        {
          startTime = this.AudioSegment.AudioStore.RecordDateTime.Value;
          startTime = startTime.Value.AddMilliseconds(this.RecordDateTimeOffset.Milliseconds);
        }

        return startTime;
      }
    }

    public DateTime? RecordEndDateTime
    {
      get
      {
        DateTime? endTime = null;

        if (this.AudioSegment.AudioStore.RecordDateTime.HasValue)
        {
          endTime = this.AudioSegment.AudioStore.RecordDateTime.Value;
          // EndTimeOffset equals RecordDateTimeOffset + TotalLength, so this is the start time
          // plus the whole chunk.
          endTime = endTime.Value.AddMilliseconds(this.EndTimeOffset.Milliseconds);
        }

        return endTime;
      }
    }

    [Tag(Tags.Link)]
    public ContentLink Link
    {
      get
      {
        return this.link;
      }

      set
      {
        if (this.link != value)
        {
          ContentLink oldValue = this.link;
          this.link = value;

          NotifyPropertyChanged(Tags.Link, oldValue, value);
        }
      }
    }

    /// <summary>
    /// Gets the ExtendedDataContainer.
    /// </summary>
    public ExtRecords ExtendedData { get { return this.extData; } }
    #endregion Public properties

    /// <summary>
    /// Goes through the Flags setter, so each real change is notified.
    /// </summary>
    private void SetFlags(ChunkFlags flagsToSet, bool newValue)
    {
      if (newValue)
      {
        this.Flags |= flagsToSet;
      }
      else
      {
        this.Flags &= ~flagsToSet;
      }
    }

    private bool HasFlags(ChunkFlags flagsToCheck)
    {
      // True only when every given bit is set.
      return (this.flags & flagsToCheck) == flagsToCheck;
    }

    public event EventHandler<ListChangedEventArgs<Marker>> MarkerListChanged;
    public event EventHandler<PropertyChangedEventArgs> MarkerUpdated;

    void IListItem.SetOwner(object owner)
    {
      // An owner that is not a Section is stored as null.
      this.owner = owner as Section;
    }

    void IListItem.SetIndex(int index)
    {
      this.index = index;
    }    

    /// <summary>
    /// The Listen2 ranking algorithm makes use of markers to highlight
    /// important parts of the recording. This function emulates that behaviour
    /// and sets the chunk's colour to match the most recent marker
    /// </summary>
    public void SetColourFromMarker()
    {
      // Starting below zero lets a marker at time 0 count. With >=, the later marker in the list
      // wins among markers at the same time.
      TimeUnit markerPos = TimeUnit.FromRawValue(-1);
      Color? markerColour = null;

      foreach (Marker marker in this.Markers)
      {
        if (marker.TimeWithinChunk >= markerPos)
        {
          markerPos = marker.TimeWithinChunk;
          markerColour = marker.Colour;
        }
      }

      if (markerColour.HasValue)
      {
        this.OptColour = new OptionalColour(markerColour.Value);
      }
    }

    /// <summary>
    /// Returns pieces covering this chunk's audio, taken from the given chunks where they overlap
    /// it. offset shifts their audio offsets onto this chunk's store positions. The chunks must be
    /// in ascending order, because the loop stops at the first one past the end.
    /// </summary>
    public IList<Chunk> Intersect(IList<Chunk> chunks, TimeUnit offset, bool setColours, bool removeMarkers)
    {
      List<Chunk> splits = new List<Chunk>();

      TimeUnit currentAbsoluteCurrentPos = this.AudioSegment.Offset;
      TimeUnit absoluteEndPos = currentAbsoluteCurrentPos + this.TotalLength;
      TimeUnit coveredTime = TimeUnit.Zero;

      for (int i = 0; i < chunks.Count; i++)
      {
        Chunk splitChunk = chunks[i];
        
        TimeUnit splitChunkAbsoluteStart = splitChunk.AudioSegment.Offset + offset;
        TimeUnit splitChunkAbsoluteEnd = splitChunkAbsoluteStart + splitChunk.TotalLength;

        // Ignore parts not part of our cut chunk
        if (splitChunkAbsoluteEnd <= currentAbsoluteCurrentPos)
        {
          continue;
        }
        else if (splitChunkAbsoluteStart >= absoluteEndPos)
        {
          break;
        }

        if(splits.Count == 0 && splitChunkAbsoluteStart > currentAbsoluteCurrentPos)
        {
          // Audio before the first overlapping chunk comes from this chunk.
          splits.Add(this.Cut(splitChunkAbsoluteStart - currentAbsoluteCurrentPos)[0]);
        }

        Chunk intersectChunk = (Chunk)splitChunk.Clone();

        // Cut before the start of us
        if (splitChunkAbsoluteStart < currentAbsoluteCurrentPos)
        {
          // Trims the part before this chunk's start. The cut is exact, so the second half is
          // never null here.
          intersectChunk = intersectChunk.Cut(currentAbsoluteCurrentPos - splitChunkAbsoluteStart)[1];
          splitChunkAbsoluteStart = currentAbsoluteCurrentPos;
        }

        if (splitChunkAbsoluteEnd > absoluteEndPos)
        {
          // Trims the part past this chunk's end.
          intersectChunk = intersectChunk.Cut(absoluteEndPos - splitChunkAbsoluteStart)[0];
          splitChunkAbsoluteEnd = absoluteEndPos;
        }

        if (setColours)
        {
          intersectChunk.SetColourFromMarker();
        }

        if (removeMarkers)
        {
          intersectChunk.Markers.Clear();
        }

        splits.Add(intersectChunk);
        // coveredTime is an absolute position.
        coveredTime = splitChunkAbsoluteEnd;
      }

      // Cut off remaining
      if (coveredTime < absoluteEndPos)
      {
        // If nothing overlapped, coveredTime is zero, so the cut point is zero or negative and the
        // whole chunk is added.
        splits.Add(this.Cut(coveredTime - currentAbsoluteCurrentPos)[1]);
      }

      return splits;
    }

    protected virtual void OnMarkerListChanged(ListChangedEventArgs<Marker> e)
    {
      if (this.MarkerListChanged != null)
      {
        this.MarkerListChanged(this, e);
      }
    }

    protected virtual void OnMarkerUpdated(PropertyChangedEventArgs e)
    {
      if (this.MarkerUpdated != null)
      {
        this.MarkerUpdated(this, e);
      }
    }

    private void markers_ListChanged(object sender, ListChangedEventArgs<Marker> e)
    {
      // Subscriptions follow list membership, so removed markers stop raising MarkerUpdated.
      switch (e.ChangeType)
      {
        case ListChangeType.InsertedItems:
          foreach (Marker newItem in e.NewItems)
          {
            newItem.PropertyChanged += this.marker_PropertyChanged;
          }
          break;

        case ListChangeType.RemovedItems:
          foreach (Marker oldItem in e.OldItems)
          {
            oldItem.PropertyChanged -= this.marker_PropertyChanged;
          }
          break;

        case ListChangeType.ReplacedItem:
          e.OldItem.PropertyChanged -= this.marker_PropertyChanged;
          e.NewItem.PropertyChanged += this.marker_PropertyChanged;
          break;
      }

      // Raised only after subscriptions are updated, so handlers see markers already wired.
      OnMarkerListChanged(e);
    }

    private void marker_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      OnMarkerUpdated(e);
    }

    private void object_ChainedEvent(object sender, ChainedEventArgs e)
    {
      // Chained events from the marker list are re-raised as this chunk's own.
      OnChainedEvent(e);
    }
  }
}
