// Stand-in for Android's android.os.Looper and Handler (Xamarin.Android binding): a UI message queue that the host drives.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	/// <summary>
	/// The main (UI) loop: posted actions wait in a queue until the host calls <see cref="RunPending"/> on its UI
	/// thread; delayed ones wait until their time has come (or until <see cref="RunPending"/> is told to run all).
	/// The UI thread is the thread that first touched the main looper.
	/// </summary>
	public sealed class Looper : Java.Lang.Object
	{
		private static readonly Looper s_main = new Looper();
		private readonly List<KeyValuePair<DateTime, Action>> m_queue = new List<KeyValuePair<DateTime, Action>>();
		private Thread m_thread = Thread.CurrentThread;

		public static Looper MainLooper => s_main;

		public Thread Thread => m_thread;

		public static Looper MyLooper()
		{
			return Thread.CurrentThread == s_main.m_thread ? s_main : null;
		}

		/// <summary>Makes the calling thread the UI thread (the host calls this once at start).</summary>
		public static void Prepare()
		{
			s_main.m_thread = Thread.CurrentThread;
		}

		public bool IsCurrentThread => Thread.CurrentThread == m_thread;

		internal void Enqueue(Action action, long delayMillis)
		{
			lock (m_queue)
			{
				m_queue.Add(new KeyValuePair<DateTime, Action>(DateTime.UtcNow.AddMilliseconds(Math.Max(0, delayMillis)), action));
				Monitor.PulseAll(m_queue);
			}
		}

		internal void Remove(Action action)
		{
			lock (m_queue)
				m_queue.RemoveAll(p => p.Value == action);
		}

		public int PendingCount
		{
			get
			{
				lock (m_queue)
					return m_queue.Count;
			}
		}

		/// <summary>Runs the queued actions that are due (all of them with <paramref name="ignoreDelays"/>), in order, until none is left; returns how many ran.</summary>
		public int RunPending(bool ignoreDelays = false)
		{
			int count = 0;
			while (true)
			{
				Action next = null;
				lock (m_queue)
				{
					DateTime now = DateTime.UtcNow;
					int best = -1;
					for (int i = 0; i < m_queue.Count; i++)
					{
						if ((ignoreDelays || m_queue[i].Key <= now) && (best < 0 || m_queue[i].Key < m_queue[best].Key))
							best = i;
					}
					if (best >= 0)
					{
						next = m_queue[best].Value;
						m_queue.RemoveAt(best);
					}
				}
				if (next == null)
					return count;
				next();
				count++;
			}
		}
	}

	public class Handler : Java.Lang.Object
	{
		private readonly Looper m_looper;

		public Handler() : this(Looper.MainLooper)
		{
		}

		public Handler(Looper looper)
		{
			m_looper = looper ?? Looper.MainLooper;
		}

		public Looper Looper => m_looper;

		public bool Post(Action action)
		{
			m_looper.Enqueue(action, 0);
			return true;
		}

		public bool Post(Java.Lang.IRunnable runnable)
		{
			m_looper.Enqueue(runnable.Run, 0);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			m_looper.Enqueue(action, delayMillis);
			return true;
		}

		public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis)
		{
			m_looper.Enqueue(runnable.Run, delayMillis);
			return true;
		}

		public void RemoveCallbacks(Action action)
		{
			m_looper.Remove(action);
		}
	}

	/// <summary>Counts down on the UI loop: OnTick every interval, OnFinish at the end.</summary>
	public abstract class CountDownTimer : Java.Lang.Object
	{
		private readonly long m_millisInFuture;
		private readonly long m_interval;
		private DateTime m_end;
		private bool m_cancelled;

		protected CountDownTimer(long millisInFuture, long countDownInterval)
		{
			m_millisInFuture = millisInFuture;
			m_interval = countDownInterval;
		}

		protected CountDownTimer(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
		{
		}

		public abstract void OnTick(long millisUntilFinished);

		public abstract void OnFinish();

		public CountDownTimer Start()
		{
			m_cancelled = false;
			m_end = DateTime.UtcNow.AddMilliseconds(m_millisInFuture);
			Looper.MainLooper.Enqueue(Tick, 0);
			return this;
		}

		public void Cancel()
		{
			m_cancelled = true;
		}

		private void Tick()
		{
			if (m_cancelled)
				return;
			long left = (long)(m_end - DateTime.UtcNow).TotalMilliseconds;
			if (left <= 0)
			{
				OnFinish();
				return;
			}
			OnTick(left);
			Looper.MainLooper.Enqueue(Tick, Math.Min(m_interval, left));
		}
	}

	public interface IBinder
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}

	public enum BuildVersionCodes
	{
		Lollipop = 21,
		M = 23,
		N = 24,
		O = 26,
		P = 28,
		Q = 29,
		R = 30,
		S = 31,
		Tiramisu = 33,
		UpsideDownCake = 34
	}

	public static class Build
	{
		public static string Manufacturer => "AudioNote";

		public static string Model => "Host";

		public static class VERSION
		{
			/// <summary>The stand-in plays Android 14.</summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;

			public static string Release => "14";
		}
	}

	/// <summary>Shared folders, under the device's data folder.</summary>
	public static class Environment
	{
		public static string DirectoryPictures => "Pictures";

		public static string DirectoryDocuments => "Documents";

		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			string path = System.IO.Path.Combine(Android.App.Device.DataDir, "storage", type);
			System.IO.Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		public static Java.IO.File ExternalStorageDirectory => GetExternalStoragePublicDirectory("");
	}

	/// <summary>Free space of the drive that holds a path.</summary>
	public class StatFs : Java.Lang.Object
	{
		private readonly System.IO.DriveInfo m_drive;

		public StatFs(string path)
		{
			m_drive = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(path)));
		}

		public long BlockSizeLong => 4096;

		public long AvailableBlocksLong => m_drive.AvailableFreeSpace / BlockSizeLong;

		public long BlockCountLong => m_drive.TotalSize / BlockSizeLong;
	}
}

namespace Android.OS
{
	/// <summary>An open file, by path.</summary>
	public class ParcelFileDescriptor : Java.Lang.Object
	{
		public ParcelFileDescriptor(string path)
		{
			Path = path;
		}

		public string Path { get; }

		public void Close()
		{
		}
	}
}
