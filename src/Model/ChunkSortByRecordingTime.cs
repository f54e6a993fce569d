/*
 * Orders chunks by their offset within the recording, earliest first; chunks with equal offsets
 * compare as equal.
 */
using System.Collections.Generic;

namespace AudioNote.Model
{
  class ChunkSortByRecordingTime : IComparer<Chunk>
  {
    public int Compare(Chunk x, Chunk y)
    {
      if (x.RecordDateTimeOffset < y.RecordDateTimeOffset)
      {
        return -1;
      }
      else if (x.RecordDateTimeOffset > y.RecordDateTimeOffset)
      {
        return 1;
      }

      return 0;
    }
  }
}
