using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace AudioNote.Platform.Droid.Util
{
	/// <summary>
	/// A dispatcher of activity results based on request IDs
	/// </summary>
	internal class ActivityRequestResponseDispatcher
	{
		public delegate void ActivityResultHandlerDelegate(Intent data);

		/// <summary>
		/// A handler stays registered after it is invoked, so the same request ID dispatches again
		/// until RemoveRequestHandler is called.
		/// </summary>
		private Dictionary<int, ActivityResultHandlerDelegate> m_handlerMap;
		private int m_nextFreeRequestID;

		/// <summary>
		/// IDs are handed out from startingRequestID upward: starting at 100, the first two
		/// handlers get 100 and 101.
		/// </summary>
		public ActivityRequestResponseDispatcher(int startingRequestID = 0)
		{
			m_handlerMap = new Dictionary<int, ActivityResultHandlerDelegate>();
			m_nextFreeRequestID = startingRequestID;
		}

		/// <summary>
		/// Handles the activity result based on its request ID
		/// </summary>
		/// <param name="requestID">ID of original Activity Start</param>
		/// <param name="data">Response data from the activity</param>
		/// <returns>True if the response was handled by any delegate, false if no registered handlers for the response existed</returns>
		public virtual bool OnActivityResult(int requestID, Intent data)
		{
			if (m_handlerMap.ContainsKey(requestID) == true)
			{
				// Invoke the stored delegate
				m_handlerMap[requestID](data);
				return true;
			}
			else
			{
				// No matching delegate found
				return false;
			}
		}

		/// <summary>
		/// Adds a handler for an Activity Request
		/// </summary>
		/// <param name="handler">Delegate to call upon response</param>
		/// <returns>Request ID assigned to the handler</returns>
		public int AddRequestHandler(ActivityResultHandlerDelegate handler)
		{
			int reqID = NextRequestID();
			// Dictionary.Add throws if this ID is already registered, which could only happen once
			// the counter wraps past int.MaxValue.
			m_handlerMap.Add(reqID, handler);

			return reqID;
        }

		/// <summary>
		/// Removes a previous handler for an Activity Request
		/// </summary>
		/// <param name="handlerID">ID returned by AddRequestHandler</param>
		/// <returns>True if a handler was removed</returns>
		public bool RemoveRequestHandler(int handlerID)
		{
			// No need to check the ContainsKey because the Remove method checks for us
			return m_handlerMap.Remove(handlerID);
		}

		/// <summary>
		/// Returns the next Request ID and increments the internal counter ensuring no ID conflicts
		/// </summary>
		/// <returns>Next request ID</returns>
		private int NextRequestID()
		{
			// This will ensure we never get the same request ID back and handler called by mistake
			return m_nextFreeRequestID++;
		}
	}
}
