/*
 * Holds the known document files twice: by path for lookup, and grouped by the month of their
 * metadata date for display, with months newest first and files within a month ordered by date,
 * title and path. Add and Remove report the group and position they touched and raise IndexChanged
 * with a matching change type, so a grouped list can update single rows or whole sections.
 * BeginUpdate and EndUpdate calls nest; a mass update holds back IndexChanged until the outermost
 * EndUpdate, which then raises a single MassUpdate event.
 */
using System;
using System.Collections.Generic;
using AudioNote.Model;

namespace AudioNote.Controller.FileManager
{
    class FileIndex
    {
        private class MonthComparer : IComparer<DateTime>
        {
            public int Compare(DateTime x, DateTime y)
            {
                // Negating the comparison sorts later months first.
                return -x.CompareTo(y);
            }
        }

        private class FileInfoComparer : IComparer<DocumentFileInfo>
        {
            public int Compare(DocumentFileInfo? x, DocumentFileInfo? y)
            {
                // Newest date first, then title and then path in ascending order; entries that are
                // Equals return 0.
                int cmp = -x!.Metadata.DateTime.CompareTo(y!.Metadata.DateTime);
                if (cmp != 0)
                    return cmp;

                cmp = x.Metadata.Title.CompareTo(y.Metadata.Title);
                if (cmp != 0)
                    return cmp;

                cmp = x.FilePath.CompareTo(y.FilePath);
                if (x.Equals(y))
                    return 0;
                else
                    return cmp;
            }
        }

        /// <summary>
        /// Path lookup; every entry here also sits in exactly one month group of groupedFileInfo.
        /// </summary>
        private Dictionary<string, DocumentFileInfo> infoByFilePath;
        /// <summary>
        /// Keys are the first moment of each month, ordered newest first by MonthComparer; each
        /// list is kept sorted by FileInfoComparer.
        /// </summary>
        private SortedList<DateTime, List<DocumentFileInfo>> groupedFileInfo;
        private MonthComparer monthComparer;
        private FileInfoComparer fileInfoComparer;
        /// <summary>
        /// Nesting depth of BeginUpdate calls.
        /// </summary>
        private int beginUpdateCount;
        /// <summary>
        /// True during a mass update, while IndexChanged is suppressed.
        /// </summary>
        private bool massUpdate;

 
        public EventHandler<FileIndexChangeEventArgs>? IndexChanged;
        public EventHandler? UpdateBegunChanged;

        public int FileCount
        {
            get
            {
                return infoByFilePath.Count;
            }
        }

        public IEnumerable<DocumentFileInfo> AllFileInfo
        {
            get
            {
                // Yields files month by month, newest month first, in each group's sorted order.
                foreach (KeyValuePair<DateTime, List<DocumentFileInfo>> kvPair in this.groupedFileInfo)
                {
                    foreach (DocumentFileInfo fileInfo in kvPair.Value)
                    {
                        yield return fileInfo;
                    }
                }
            }
        }

        public bool UpdateBegun
        {
            get
            {
                return this.beginUpdateCount > 0;
            }
        }

        public FileIndex()
        {
            infoByFilePath = new Dictionary<string, DocumentFileInfo>();
            this.monthComparer = new MonthComparer();
            this.fileInfoComparer = new FileInfoComparer();
            this.groupedFileInfo = new SortedList<DateTime, List<DocumentFileInfo>>(this.monthComparer);
            this.beginUpdateCount = 0;
            this.massUpdate = false;
        }

        public void Add(DocumentFileInfo fileInfo)
        {
            int groupIndex, indexInGroup;
            this.Add(fileInfo, out groupIndex, out indexInGroup);
        }


        public bool Add(DocumentFileInfo fileInfo, out int groupIndex, out int indexInGroup)
        {
            // A path already in the index is not added again; the call returns false with both
            // indexes set to -1.
            if (this.infoByFilePath.ContainsKey(fileInfo.FilePath))
            {
                groupIndex = -1;
                indexInGroup = -1;
                return false;
            }

            DateTime month = this.GetMonth(fileInfo);

            infoByFilePath[fileInfo.FilePath] = fileInfo;
            List<DocumentFileInfo>? groupFileInfo;
            if (groupedFileInfo.TryGetValue(month, out groupFileInfo))
            {
                groupIndex = groupedFileInfo.IndexOfKey(month);
                // When no equal entry is found, BinarySearch returns the bitwise complement of the
                // insertion point, so ~ recovers the position that keeps the group sorted; a
                // result of -3 gives index 2.
                indexInGroup = ~(groupFileInfo.BinarySearch(fileInfo, this.fileInfoComparer));
                groupFileInfo.Insert(indexInGroup, fileInfo);
                this.OnIndexChanged(new FileIndexChangeEventArgs(FileIndexChangeEventArgs.ChangeTypes.FileAdded, groupIndex, indexInGroup));
            }
            else
            {
                groupFileInfo = new List<DocumentFileInfo>();
                groupFileInfo.Add(fileInfo);
                groupedFileInfo[month] = groupFileInfo;
                // The index is read after insertion, giving the new month's position among the
                // sorted months.
                groupIndex = groupedFileInfo.IndexOfKey(month);
                indexInGroup = 0;
                // A new month is reported as GroupAdded, not FileAdded, since the list gains a
                // whole section.
                this.OnIndexChanged(new FileIndexChangeEventArgs(FileIndexChangeEventArgs.ChangeTypes.GroupAdded, groupIndex, 0));
            }
            return true;
        }

        public bool GetIndexForFile(string filePath, out int groupIndex, out int indexInGroup)
        {
            DocumentFileInfo? fileInfo;
            if (infoByFilePath.TryGetValue(filePath, out fileInfo))
            {
                // The month is recomputed from the stored entry's date, the same key used when the
                // entry was added.
                DateTime month = this.GetMonth(fileInfo);
                List<DocumentFileInfo> groupFileInfo = groupedFileInfo[month];
                groupIndex = groupedFileInfo.IndexOfKey(month);
                indexInGroup = groupFileInfo.IndexOf(fileInfo);
                return true;
            }

            groupIndex = -1;
            indexInGroup = -1;
            return false;
        }


        public void Remove(string filePath)
        {
            int groupIndex, indexInGroup;
            this.Remove(filePath, out groupIndex, out indexInGroup);
        }

        public bool Remove(string filePath, out int groupIndex, out int indexInGroup)
        {
            DocumentFileInfo? fileInfo;
            if (infoByFilePath.TryGetValue(filePath, out fileInfo))
            {
                infoByFilePath.Remove(filePath);
                DateTime month = this.GetMonth(fileInfo);
                groupIndex = groupedFileInfo.IndexOfKey(month);
                List<DocumentFileInfo> groupFileInfo = groupedFileInfo[month];
                indexInGroup = groupFileInfo.IndexOf(fileInfo);

                groupFileInfo.RemoveAt(indexInGroup);
                // Removing a month's last file drops the month and is reported as GroupRemoved
                // instead of FileRemoved.
                if (groupFileInfo.Count == 0)
                {
                    groupedFileInfo.Remove(month);
                    this.OnIndexChanged(new FileIndexChangeEventArgs(FileIndexChangeEventArgs.ChangeTypes.GroupRemoved, groupIndex, 0));
                }
                else
                    this.OnIndexChanged(new FileIndexChangeEventArgs(FileIndexChangeEventArgs.ChangeTypes.FileRemoved, groupIndex, indexInGroup));

                return true;
            }

            groupIndex = -1;
            indexInGroup = -1;
            return false;
        }

        public void Clear()
        {
            infoByFilePath.Clear();
            groupedFileInfo.Clear();
            // Clear reports a MassUpdate; during a mass update this event is held back like any
            // other.
            this.OnIndexChanged(new FileIndexChangeEventArgs(FileIndexChangeEventArgs.ChangeTypes.MassUpdate, 0, 0));
        }

        public int GetGroupCount()
        {
            return groupedFileInfo.Count;
        }

        public string GetGroupLabel(int groupIndex)
        {
            // "MMMM yyyy" gives the full month name and year in the current culture.
            return groupedFileInfo.Keys[groupIndex].ToString("MMMM yyyy");
        }

        public int GetFileCountInGroup(int groupIndex)
        {
            return groupedFileInfo.Values[groupIndex].Count;
        }

        public DocumentFileInfo GetFileInfo(int groupIndex, int indexInGroup)
        {
            // Indexes are positions in the current sort order and go stale after any Add or
            // Remove.
            return groupedFileInfo.Values[groupIndex][indexInGroup];
        }

        public DocumentFileInfo? GetFileInfo(string filePath)
        {
            DocumentFileInfo? fileInfo;
            if (infoByFilePath.TryGetValue(filePath, out fileInfo))
                return fileInfo;
            else
                return null;
        }

        public void BeginUpdate(bool massUpdate)
        {
            this.beginUpdateCount++;

            // Only the outermost BeginUpdate records the mass-update flag and raises
            // UpdateBegunChanged; the argument to nested calls is ignored.
            if (this.beginUpdateCount == 1)
            {
                this.massUpdate = massUpdate;
                this.OnUpdateBegunChanged(new EventArgs());
            }
        }

        public void EndUpdate()
        {
            // An EndUpdate without a matching BeginUpdate does nothing.
            if (this.beginUpdateCount > 0)
            {
                this.beginUpdateCount--;

                if (this.beginUpdateCount == 0)
                {
                    this.OnUpdateBegunChanged(new EventArgs());

                    // A mass update ends with one MassUpdate event, raised after the flag is
                    // cleared so it is not itself suppressed.
                    if (massUpdate)
                    {
                        this.massUpdate = false;
                        this.OnIndexChanged(new FileIndexChangeEventArgs(FileIndexChangeEventArgs.ChangeTypes.MassUpdate, 0, 0));
                    }
                }
            }
        }

        protected virtual void OnIndexChanged(FileIndexChangeEventArgs e)
        {
            // IndexChanged is suppressed throughout a mass update, and UpdateBegunChanged is not.
            if (!this.massUpdate && this.IndexChanged != null)
                this.IndexChanged(this, e);
        }

        protected virtual void OnUpdateBegunChanged(EventArgs e)
        {
            if (this.UpdateBegunChanged != null)
                this.UpdateBegunChanged(this, e);
        }

        private DateTime GetMonth(DocumentFileInfo fileInfo)
        {
            DateTime dt1 = fileInfo.Metadata.DateTime;
            // Truncates to the first of the month at midnight, keeping the date's Kind; a date on
            // the 17th at 14:30 becomes the 1st of that month at 00:00.
            DateTime dt2 = new DateTime(dt1.Year, dt1.Month, 1, 0, 0, 0, dt1.Kind);
            return dt2;
        }
    }
}
