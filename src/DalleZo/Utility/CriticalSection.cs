using System.Threading;

namespace DalleZo.Utility
{
	/// <summary>
	/// A lock that one thread holds at a time and may take again while it holds it; each Lock or
	/// successful TryLock is matched by one Unlock.
	/// </summary>
	public class CriticalSection
	{
		private readonly object myLock = new object();

		public void Lock()
		{
			Monitor.Enter(myLock);
		}

		/// <summary>
		/// Takes the lock unless another thread holds it for longer than timeoutMs.
		/// </summary>
		public bool TryLock(int timeoutMs)
		{
			return Monitor.TryEnter(myLock, timeoutMs);
		}

		public void Unlock()
		{
			Monitor.Exit(myLock);
		}
	}
}
