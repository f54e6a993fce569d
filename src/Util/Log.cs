using System;
using System.IO;

namespace AudioNote.Util
{
	/// <summary>
	/// The application log: a plain text file in the "Logs" folder of <see cref="UserData.DataDirectory"/>.
	/// When the file grows past a limit it is moved to "log.1.txt" (older ones shift up), so
	/// <see cref="GetLogFilePath"/>(0) is the newest file.
	/// </summary>
	internal class Log
	{
		#region Public types

		/// <summary>
		/// Severity of a logged problem (the audio library passes these values too).
		/// </summary>
		public enum Severity
		{
			WARNING,
			ERROR
		}

		#endregion

		#region Data members

		const long MaxLogFileSize = 256 * 1024;
		const int MaxOldLogFiles = 3;

		static readonly Log s_sharedInstance = new Log();

		readonly object m_lock = new object();

		#endregion

		#region Properties

		/// <summary>
		/// Gets the shared instance.
		/// </summary>
		public static Log SharedInstance
		{
			get { return s_sharedInstance; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Gets the path of a log file.
		/// </summary>
		/// <returns>The log file path (the file may not exist).</returns>
		/// <param name="index">0 for the current file, 1 for the one before it, and so on.</param>
		public string GetLogFilePath(int index)
		{
			string fileName = index == 0 ? "log.txt" : String.Format("log.{0}.txt", index);
			return Path.Combine(UserData.DataDirectory, "Logs", fileName);
		}

		/// <summary>
		/// Logs an exception.
		/// </summary>
		/// <param name="severity">Severity.</param>
		/// <param name="ex">The exception.</param>
		/// <param name="message">What was being done (optional).</param>
		public void LogException(Severity severity, Exception ex, string message = null)
		{
			string text = message == null ? ex.ToString() : message + ": " + ex.ToString();
			Write(severity.ToString(), text);
		}

		/// <summary>
		/// Logs a user action or an event of note.
		/// </summary>
		/// <param name="action">Action.</param>
		public void LogAction(string action)
		{
			Write("ACTION", action);
		}

		/// <summary>
		/// Logs an error code reported by the native audio library.
		/// </summary>
		/// <param name="severity">Severity.</param>
		/// <param name="fileName">Source file that reported it.</param>
		/// <param name="line">Source line.</param>
		/// <param name="errorCode">Error code.</param>
		/// <param name="message">Message.</param>
		public void LogErrorCode(Severity severity, string fileName, int line, int errorCode, string message)
		{
			Write(severity.ToString(), String.Format("{0}:{1}: error {2}: {3}", fileName, line, errorCode, message));
		}

		#endregion

		#region Private methods

		void Write(string kind, string text)
		{
			string entry = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, kind, text, Environment.NewLine);

			// Logging must never make the caller fail
			try
			{
				lock (m_lock)
				{
					string path = GetLogFilePath(0);
					Directory.CreateDirectory(Path.GetDirectoryName(path));

					FileInfo info = new FileInfo(path);
					if (info.Exists && info.Length > MaxLogFileSize)
						RotateLogFiles();

					File.AppendAllText(path, entry);
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}

		void RotateLogFiles()
		{
			File.Delete(GetLogFilePath(MaxOldLogFiles));
			for (int i = MaxOldLogFiles - 1; i >= 0; i--)
			{
				string path = GetLogFilePath(i);
				if (File.Exists(path))
					File.Move(path, GetLogFilePath(i + 1));
			}
		}

		#endregion
	}
}
