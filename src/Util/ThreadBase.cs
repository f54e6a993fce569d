using System.Threading;

namespace AudioNote.Util
{
	/// <summary>
	/// Runs work on a background thread.
	/// </summary>
	internal class ThreadBase
	{
		Thread m_thread;

		ThreadBase(ThreadStart threadMain)
		{
			m_thread = new Thread(threadMain);
			m_thread.IsBackground = true;
		}

		/// <summary>
		/// Creates a background thread that will run <paramref name="threadMain"/> once started.
		/// </summary>
		/// <param name="threadMain">The thread's work.</param>
		public static ThreadBase Create(ThreadStart threadMain)
		{
			return new ThreadBase(threadMain);
		}

		/// <summary>
		/// Queues work to run on a thread pool thread.
		/// </summary>
		/// <param name="callback">The work; it is passed null.</param>
		public static void QueueThreadPoolWorkItem(WaitCallback callback)
		{
			ThreadPool.QueueUserWorkItem(callback);
		}

		/// <summary>
		/// Starts the thread.
		/// </summary>
		public void Start()
		{
			m_thread.Start();
		}
	}
}
