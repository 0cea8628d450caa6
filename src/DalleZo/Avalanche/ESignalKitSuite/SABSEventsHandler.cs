/*
 * Connects a native SafeAccessBarSet pointer to backfill and backfill-complete notifications. Each
 * request runs at once when already on the posting thread, otherwise it is queued there. Requests
 * after Dispose clears the pointer are dropped.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	internal partial class SABSEventsHandler : IDisposable
	{
		public unsafe SABSEventsHandler( SafeAccessBarSet* parent )
		{
			myParent = parent;
		}
		public unsafe virtual void Dispose()
		{
			myParent = null;
		}

		public unsafe void PostDelayedBackfill()
		{
			if ( myParent != null )
			{
				// Calling inline on the posting thread avoids an extra trip through the queue.
				if ( MessageQueuePoster.IsPostingThread )
					DelayedPostBackfill();
				else
					MessageQueuePoster.Post( new VoidFunction( DelayedPostBackfill ) );
			}
		}

		public unsafe void PostDelayedBackfillComplete()
		{
			if ( myParent != null )
			{
				if ( MessageQueuePoster.IsPostingThread )
					DelayedPostBackfillComplete();
				else
					MessageQueuePoster.Post( new VoidFunction( DelayedPostBackfillComplete ) );
			}
		}

		unsafe SafeAccessBarSet* myParent;
	}
}
