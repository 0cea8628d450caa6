using System.Collections.Generic;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// The timers registered with the CommonTimerTicker, each at most once, in registration order.
	/// </summary>
	public class CommonTimerCollection
	{
		private List<CommonTimer> myTimers = new List<CommonTimer>();

		/// <summary>
		/// Returns false when the timer was already in.
		/// </summary>
		public bool Add(CommonTimer timer)
		{
			if (myTimers.Contains(timer))
			{
				return false;
			}
			myTimers.Add(timer);
			return true;
		}

		/// <summary>
		/// Returns false when the timer was not in.
		/// </summary>
		public bool Remove(CommonTimer timer)
		{
			return myTimers.Remove(timer);
		}

		public bool Contains(CommonTimer timer)
		{
			return myTimers.Contains(timer);
		}

		public int Count
		{
			get { return myTimers.Count; }
		}

		public CommonTimer[] ToArray()
		{
			return myTimers.ToArray();
		}
	}
}
