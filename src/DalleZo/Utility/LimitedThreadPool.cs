using System.Collections.Generic;
using System.Threading;

namespace DalleZo.Utility
{
	/// <summary>
	/// Runs queued work items on at most MaxThreads pool threads at a time; the others wait in
	/// order.
	/// </summary>
	public class LimitedThreadPool
	{
		public const int MaxThreads = 4;

		private static readonly LimitedThreadPool ourInstance = new LimitedThreadPool();

		private readonly Queue<WaitCallback> myQueue = new Queue<WaitCallback>();
		private int myRunning;

		public static LimitedThreadPool Instance
		{
			get { return ourInstance; }
		}

		private LimitedThreadPool()
		{
		}

		/// <summary>
		/// Queues the callback; false when no thread could be started for it.
		/// </summary>
		public bool QueueUserWorkItem(WaitCallback callback)
		{
			Param.NotNull(callback);
			lock (myQueue)
			{
				myQueue.Enqueue(callback);
				if (myRunning >= MaxThreads)
					return true;
				++myRunning;
			}
			if (ThreadPool.QueueUserWorkItem(new WaitCallback(Work)))
				return true;
			lock (myQueue)
			{
				--myRunning;
				// The item stays only if a running worker will still reach it.
				if (myRunning == 0)
				{
					myQueue.Clear();
					return false;
				}
			}
			return true;
		}

		private void Work(object state)
		{
			while (true)
			{
				WaitCallback callback;
				lock (myQueue)
				{
					if (myQueue.Count == 0)
					{
						--myRunning;
						return;
					}
					callback = myQueue.Dequeue();
				}
				callback(null);
			}
		}
	}
}
