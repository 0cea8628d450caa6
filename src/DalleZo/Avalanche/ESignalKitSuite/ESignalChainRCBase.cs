/*
 * Exposes one chain request as a ref-counted status source. The constructor gets a chain view from
 * the ESignalChainCache singleton, which must already be initialized, and maps the view's state
 * onto a status code whenever the view reports a status change. CancelSearch, also reached through
 * dispose, releases the view and leaves the status at error.
 */
using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite {
	//
	//
	//	Chain RC Base
	//
	//
	public class ESignalChainRCBase : RefCountedStatusSource
	{
		private IESignalChainInternal myInternalChain;

        public unsafe ESignalChainRCBase(EManager* eManager, int chainType, String root, String underlyingFilter, String optionSymbolFilter)
		{
			myInternalChain = ESignalChainCache.Instance.GetChainFor(chainType, root, underlyingFilter, optionSymbolFilter);
			myInternalChain.ChainStatusChanged += new EventHandler(OnInternalStatusChanged);

			updateStatus();
		}

        /// <summary>
        /// Disposes the view once and reports the resulting error status; later calls find null and
        /// do nothing.
        /// </summary>
        public virtual void CancelSearch()
		{
            if (myInternalChain != null)
            {
                myInternalChain.Dispose();
                myInternalChain = null;
                updateStatus();
            }
		}

		protected override void dispose()
		{
			CancelSearch();
		}

		protected IESignalChainInternal InnerChain
		{
			get { return myInternalChain; }
		}

		private void OnInternalStatusChanged(object src, EventArgs eArgs)
		{
			updateStatus();
		}

		/// <summary>
		/// Error is checked before ready, so a chain reporting both counts as an error; once the
		/// view is released it reads as "Not Initialized".
		/// </summary>
		private void updateStatus()
		{
			if (myInternalChain == null)
			{
				// "Not initialized" still means an error, as the chain is unusable at this point
				SetStatus(StatusCode.Error, new SimpleStatusDescription("Not Initialized"));
			}
			else if (myInternalChain.IsError)
			{
				SetStatus(StatusCode.Error, new SimpleStatusDescription(myInternalChain.ErrorMessage));
			}
			else if (myInternalChain.IsReady)
			{
				SetStatus(StatusCode.NoError, new SimpleStatusDescription(StatusCode.NoError));
			}
			else
			{
				SetStatus(StatusCode.Pending, new SimpleStatusDescription(StatusCode.Pending));
			}
		}

	} // class RCBase
}
