using System;
using System.IO;

namespace AudioNote.IO
{
	/// <summary>
	/// The size and modification time of a file when it was saved or read, to tell whether something else has
	/// changed it since.
	/// </summary>
	internal class SavedFileInfo
	{
		bool m_exists;
		long m_length;
		DateTime m_lastWriteTimeUtc;

		/// <summary>
		/// Records the current state of the file at <paramref name="filePath"/>.
		/// </summary>
		public SavedFileInfo(string filePath)
		{
			FileInfo info = new FileInfo(filePath);
			m_exists = info.Exists;
			// For a missing file, length and time keep their defaults. This is why HasChanged
			// returns null rather than comparing them.
			if (m_exists)
			{
				m_length = info.Length;
				m_lastWriteTimeUtc = info.LastWriteTimeUtc;
			}
		}

		/// <summary>
		/// Compares this record with a newer one of the same file.
		/// </summary>
		/// <returns><c>true</c> if the file has changed, <c>false</c> if not, <c>null</c> if it can't be told
		/// because the file is missing in either record.</returns>
		public bool? HasChanged(SavedFileInfo newInfo)
		{
			if (!m_exists || !newInfo.m_exists)
			{
				return null;
			}

			// A change in either size or write time counts as a change.
			return m_length != newInfo.m_length || m_lastWriteTimeUtc != newInfo.m_lastWriteTimeUtc;
		}
	}
}
