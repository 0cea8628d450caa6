/*
 * Tracks the direction of the last price change and keeps a short timer-driven flash running after
 * each change. Update compares the new last price with the previous one. Update either restarts
 * the timer or stops it, and then raises FlashingEvent. When the timer ticks it stops itself and
 * raises the event again, which ends the flash.
 */
using System;

using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.StripCalculator
{
	internal delegate void FlashItemEvent(FlashItem source);

	internal class FlashItem : IDisposable
	{
		public FlashItem()
		{
			// The timer only starts in Update. IsFlashing stays true from a flashing Update until
			// the next tick, or until an Update that turns flashing off.
			myFlashTimer = new CommonTimer(250, new EventHandler(OnFlashTimerTick));
		}

		#region IDisposable Members

		public void Dispose()
		{
			if(myFlashTimer != null)
			{
				myFlashTimer.Dispose();
				myFlashTimer = null;
			}
		}

		#endregion

		public void Update(double last)
		{
			bool oldFlashing = myFlashTimer.Enabled;
			// A flash needs two known prices in a row. The first Update after construction does
			// not start one, and neither does any update to or from NaN.
			bool newFlashing = !double.IsNaN(last) && !double.IsNaN(myPrevLast);
			bool anyFlashing = oldFlashing || newFlashing;

			// Use compare sign of new last to prev last, to determine what direction item should be colored
			myFlashingDirection = newFlashing ? Math.Sign(last - myPrevLast) : 0;
			myPrevLast = last;

			// The event fires only when flashing starts, restarts or is cut short. An update that
			// leaves a stopped item stopped raises nothing.
			if(anyFlashing)
			{
				if(newFlashing)
					myFlashTimer.Restart();
				else
					myFlashTimer.Stop();

				FireFlashingEvent();
			}
		}

		public event FlashItemEvent FlashingEvent;
	
		public bool IsFlashing
		{
			get{ return myFlashTimer.Enabled; }
		}

		public int FlashingDirection
		{
			get { return myFlashingDirection; }
		}

		private void FireFlashingEvent()
		{
			if(FlashingEvent != null)
				FlashingEvent(this);
		}

		private void OnFlashTimerTick(object sender, EventArgs e)
		{
			// Dispose nulls the timer, so a tick that arrives after disposal does nothing.
			if(myFlashTimer != null)
			{
				myFlashTimer.Stop();
				FireFlashingEvent();
			}
		}

		private double myPrevLast = double.NaN;		
		private int myFlashingDirection;
		private CommonTimer myFlashTimer;
	}
}
