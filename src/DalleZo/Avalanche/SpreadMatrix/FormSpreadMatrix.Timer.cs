using System;

namespace DalleZo.Avalanche.SpreadMatrix
{
    /// <summary>
    /// Stores the information needed to manage an item in the flash list
    /// </summary>
    internal class FlashItem : IDisposable
    {
        /// <summary>
        /// Event that gets fired when the item either starts or stops flashing.
        /// </summary>
        public event FlashItemEvent FlashingEvent;
        /// <summary>
        /// Direction of the last price change (-1, 0 or 1)
        /// </summary>
        private int myFlashingDirection;
        /// <summary>
        /// Flash timer.
        /// </summary>
        private Windows.Forms.Utility.CommonTimer myFlashTimer;
        /// <summary>
        /// Previous last price. Used to control flashing.
        /// </summary>
        private double myPrevLast = double.NaN;
        /// <summary>
        /// Stores the information needed to manage an item in the flash list
        /// </summary>
        public FlashItem()
        {
            // The timer runs one flash period, with 250 as its interval, and the tick handler
            // stops it again.
            myFlashTimer = new Windows.Forms.Utility.CommonTimer(250, OnFlashTimerTick);
        }
        /// <summary>
        /// Dispose of resources
        /// </summary>
        public void Dispose()
        {
            if (myFlashTimer != null)
            {
                myFlashTimer.Dispose();
                myFlashTimer = null;
            }
        }
        /// <summary>
        /// Update display using the instrument's last price
        /// </summary>
        /// <param name="last">last price</param>
        public void Update(double last)
        {
            // Read before any change, so an update that ends a running flash still raises an
            // event.
            bool flashing = myFlashTimer.Enabled;
            // A flash needs two consecutive valid prices. The first price, or any NaN, never
            // starts one.
            bool fire = !double.IsNaN(last) && 
                        !double.IsNaN(myPrevLast);
            bool doWork = flashing || fire;
            // For example, 101.00 followed by 101.25 gives 1, 101.25 followed by 101.00 gives -1,
            // and an equal price gives 0 but still restarts the flash.
            myFlashingDirection = fire ? Math.Sign(last - myPrevLast) : 0;
            // Stored even when NaN, so the price after a NaN cannot flash.
            myPrevLast = last;
            // Nothing is fired when the item was idle and no flash starts, which avoids repainting
            // every update.
            if (doWork)
            {
                if (fire)
                {
                    myFlashTimer.Restart();
                }
                else
                {
                    // A NaN arriving mid-flash ends the flash at once, with direction reset to 0.
                    myFlashTimer.Stop();
                }
                // One event covers both a start and a stop. Listeners read IsFlashing and
                // FlashingDirection to tell which.
                FireFlashingEvent();
            }
        }
        /// <summary>
        /// True if this item is currently flashing after an update of price change
        /// </summary>
        public bool IsFlashing
        {
            get { return myFlashTimer.Enabled; }
        }
        /// <summary>
        /// Direction of the price change that caused flashing (-1 down, 0 none, 1 up).
        /// </summary>
        public int FlashingDirection
        {
            get { return myFlashingDirection; }
        }
        /// <summary>
        /// Fire the flashing event
        /// </summary>
        private void FireFlashingEvent()
        {
            if (FlashingEvent != null)
            {
                FlashingEvent(this);
            }
        }
        /// <summary>
        /// Handle timer expired.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void OnFlashTimerTick(object sender, EventArgs e)
        {
            // Guards against a tick arriving after Dispose has released the timer.
            if (myFlashTimer != null)
            {
                // Stopping before firing makes IsFlashing false when the listener handles the
                // event.
                myFlashTimer.Stop();
                FireFlashingEvent();
            }
        }
    }
}
