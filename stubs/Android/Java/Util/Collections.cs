// Stand-in for Java's java.util.ArrayDeque, java.util.concurrent executors and java.interop attributes (Xamarin.Android binding).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Java.Util
{
	/// <summary>A double-ended queue used as a stack.</summary>
	public class ArrayDeque : Java.Lang.Object
	{
		private readonly LinkedList<Java.Lang.Object> m_items = new LinkedList<Java.Lang.Object>();

		public int Size()
		{
			return m_items.Count;
		}

		public bool Contains(Java.Lang.Object item)
		{
			return m_items.Contains(item);
		}

		public Java.Lang.Object PeekFirst()
		{
			return m_items.First?.Value;
		}

		public Java.Lang.Object Pop()
		{
			// An empty deque throws InvalidOperationException here, where Java's ArrayDeque throws
			// NoSuchElementException.
			if (m_items.Count == 0)
				throw new InvalidOperationException("NoSuchElementException");
			Java.Lang.Object item = m_items.First.Value;
			m_items.RemoveFirst();
			return item;
		}

		public void Push(Java.Lang.Object item)
		{
			m_items.AddFirst(item);
		}
	}
}

namespace Java.Util.Concurrent
{
	public enum TimeUnit
	{
		Nanoseconds,
		Microseconds,
		Milliseconds,
		Seconds,
		Minutes,
		Hours,
		Days
	}

	public interface IScheduledFuture
	{
		bool Cancel(bool mayInterruptIfRunning);
	}

	/// <summary>Runs tasks on pool threads at a fixed delay.</summary>
	public class ScheduledThreadPoolExecutor : Java.Lang.Object
	{
		private readonly List<Future> m_tasks = new List<Future>();

		public ScheduledThreadPoolExecutor(int corePoolSize)
		{
		}

		private sealed class Future : Java.Lang.Object, IScheduledFuture
		{
			public Timer Timer;

			public bool Cancel(bool mayInterruptIfRunning)
			{
				Timer.Dispose();
				return true;
			}
		}

		public IScheduledFuture ScheduleWithFixedDelay(Java.Lang.IRunnable command, long initialDelay, long delay, TimeUnit unit)
		{
			// Only Seconds and Minutes are scaled; every other unit is taken as milliseconds,
			// unlike Java, which converts each unit.
			long scale = unit == TimeUnit.Seconds ? TimeSpan.MillisecondsPerSecond : unit == TimeUnit.Minutes ? TimeSpan.MillisecondsPerMinute : 1;
			Future future = new Future();
			// A Timer period does not wait for the previous run to end, so runs can overlap,
			// unlike Java's fixed delay.
			future.Timer = new Timer(_ => command.Run(), null, initialDelay * scale, delay * scale);
			lock (m_tasks)
				m_tasks.Add(future);
			return future;
		}

		public IList<Java.Lang.IRunnable> ShutdownNow()
		{
			lock (m_tasks)
			{
				foreach (Future f in m_tasks)
					f.Cancel(true);
				m_tasks.Clear();
			}
			return new List<Java.Lang.IRunnable>();
		}
	}
}

namespace Java.Interop
{
	/// <summary>Marks the static method that gives a parcelable's CREATOR.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field)]
	public sealed class ExportFieldAttribute : Attribute
	{
		public ExportFieldAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute()
		{
		}

		public ExportAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
