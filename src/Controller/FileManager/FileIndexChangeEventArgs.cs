/*
 * Event data for one change to a grouped file index. It holds the kind of change and the group
 * index and in-group index it applies to, all set once in the constructor and read-only after
 * that.
 */
using System;
using Newtonsoft.Json;

using AudioNote.Util;
using AudioNote.IO;

namespace AudioNote.Controller.FileManager
{
	internal class FileIndexChangeEventArgs : EventArgs
	{
		public enum ChangeTypes
		{
			FileAdded,
			FileRemoved,
			GroupAdded,
			GroupRemoved,
			MassUpdate
		}

		public ChangeTypes ChangeType { get; private set; }
		public int GroupIndex { get; private set; }
		public int IndexInGroup { get; private set; }
		
		public FileIndexChangeEventArgs(ChangeTypes changeType, int groupIndex, int indexInGroup)
		{
			ChangeType = changeType;
			GroupIndex = groupIndex;
			IndexInGroup = indexInGroup;
		}
	}
}
