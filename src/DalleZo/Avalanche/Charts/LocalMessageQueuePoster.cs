using System;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Calls one delegate later on the UI thread, at most once per interval: a Post while a call
	/// is pending adds nothing, so a burst of changes collapses into one call. Disposing drops a
	/// pending call.
	/// </summary>
	public class LocalMessageQueuePoster : IDisposable
	{
		private readonly Delegate myMethod;
		private Timer myTimer;

		/// <param name="method">a delegate without parameters</param>
		/// <param name="milliseconds">how long the call waits after the first Post</param>
		public LocalMessageQueuePoster(Delegate method, int milliseconds)
		{
			myMethod = method;
			myTimer = new Timer();
			myTimer.Interval = Math.Max(1, milliseconds);
			myTimer.Tick += OnTick;
		}

		/// <summary>
		/// Asks for the call; returns at once.
		/// </summary>
		public void Post()
		{
			if (myTimer != null && !myTimer.Enabled)
			{
				myTimer.Start();
			}
		}

		public bool IsPending
		{
			get { return myTimer != null && myTimer.Enabled; }
		}

		private void OnTick(object sender, EventArgs args)
		{
			myTimer.Stop();
			myMethod.DynamicInvoke(null);
		}

		public void Dispose()
		{
			if (myTimer != null)
			{
				myTimer.Stop();
				myTimer.Tick -= OnTick;
				myTimer.Dispose();
				myTimer = null;
			}
		}
	}
}
