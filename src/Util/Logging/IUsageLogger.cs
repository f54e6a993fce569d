using System;
using System.Collections.Generic;
using System.Linq;

namespace AudioNote.Util.Logging
{
	/// <summary>
	/// Stores usage events until they are uploaded and tracks them by app session ID. DeleteLogData
	/// removes data up to a given session, ResetLogDataUploadFlag acts on the given session and
	/// later ones, and LogAppEnd takes the current session's ID. LogAppStart returns a log ID,
	/// which is not an app session ID, so the two must not be mixed.
	/// </summary>
	internal interface IUsageLogger
	{
		// log event
		void LogEvent(LogData data);

		// fetch yet-to-be-uploaded log events, oldest events first
		IList<LogData> GetEvents();

		// fetch yet-to-be-uploaded log events, oldest events first
		IList<AppSession> GetAppSessionsToUpload(long currentAppSessionId);
		/// <summary>
		/// Overload of GetEvents scoped by the current app session ID.
		/// </summary>
		IList<LogData> GetEvents(long currentAppSessionId);

		/// <summary>
		/// Deletes log data that belongs to previous sessions and have the
		/// include UploadFlag set to true.
		/// </summary>
		/// <param name="uploadAppSessionId">Latest app session ID the can be
		/// deleted.</param>
		/// <remarks>
		/// Deletes any log data that have flag set.
		/// </remarks>
		void DeleteLogData(long uploadAppSessionId);

		/// <summary>
		/// Resets log <c>UploadFlag</c> for any logs in this session, or any sessions
		/// in the future, which might have been uploaded to the log server
		/// </summary>
		/// <param name="appSessionId">Current app session ID.</param>
		/// <remarks>
		/// This is used to replace delta changes. Individual property changes are
		/// logged, but uploaded as a delta at the end of a run (could be hours and save
		/// hundreds of MB of traffic).
		/// 
		/// The way we re-log these cutesy little things is by removing the flag
		/// that says this event had been uploaded already at some point.
		/// 
		/// Note that logs will never be modified from a previous run (user has to already
		/// have uploaded the data for modification). We need to change this at some point.
		/// </remarks>
		void ResetLogDataUploadFlag(long appSessionId);

		/// <summary>
		/// Gets the stored Unique App ID, or empty string if none exists.
		/// </summary>
		/// <returns></returns>
		string GetUniqueAppId();

		/// <summary>
		/// Sets a new Unique App ID in the prefs.
		/// </summary>
		/// <param name="appId">The GUID for this device that uniquely identifies it.</param>
		void SetUniqueAppId(string appId);

		/// <summary>
		/// Resets the unique app id in the prefs, so a new ID will be automatically generated when logged.
		/// </summary>
		void ClearUniqueAppId();

		/// <summary>
		/// Gets the size of the log data file.
		/// </summary>
		/// <returns>The log size in bytes.</returns>
		long GetLogSize();

		/// <summary>
		/// Deletes any log data that isn't from today (from a previous session).
		/// </summary>
		/// <remarks>
		/// Previously-uploaded logs are deleted first. If there are no previously-uploaded logs,
		/// then any logs from previous sessions are deleted (so that limited space on the user's
		/// device isn't used up if the log server is unavailable for a prolonged period of time).
		/// </remarks>
		void DeleteOldLogData();

		/// <summary>
		/// Logs the app starting up.
		/// </summary>
		/// <param name="startDate">Date and time that the app was started.</param>
		/// <param name="versionNumber">The app version number.</param>
		/// <returns>
		/// <para>Returns the log ID for the app start (NOT an AppSessionId).</para>
		/// </returns>
		long LogAppStart(DateTime startDate, string versionNumber);

		/// <summary>
		/// Logs the app stopped.
		/// </summary>
		/// <param name="appSessionId">App Session ID (used to update the app start log). Must be from the current session.</param>
		/// <param name="endDate">Date and time that the app was stopped.</param>
		void LogAppEnd(long appSessionId, DateTime endDate);
	}
}
