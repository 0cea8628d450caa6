/*
 * A lazily created singleton that registers with ValueLinkSource and serves the "SRCH" RTD
 * function plus several list links. Each search request builds a new BasicSymbolLookupHandler,
 * owned by its SrchValueLink. The exchange, root, type, market, class and filter list links all
 * share one handler, created on first use, which they do not own. Plain link strings are never
 * claimed.
 */
#region Using directives

using System;
using DalleZo.Avalanche.MivoLinSuite;

#endregion

namespace DalleZo.Avalanche.Utility
{
    internal class SymbolLookupValueLinkSource : IValueLinkSource
    {
        #region IValueLinkSource methods
        
        public bool IsValueLinkPrefix(String linkStr)
        {
            return false;
        }

        public IValueLink GetLink(String linkStr)
        {
            return null;
        }

        public bool IsRtdFunction(String rtdFunction)
        {
            if (rtdFunction == "SRCH")
            {
                return true;
            }

            return false;
        }

        public IValueLink GetRtdLink(String linkStr, String rtdFunction, String[] rtdParams)
        {
            if (rtdFunction == "SRCH")
            {
                return GetSrchRtdLink(linkStr, rtdParams);
            }

            return null;
        }
        
        #endregion
        #region Public methods

        /// <summary>
        /// Every list getter below passes ownsHandler false, so disposing one list link leaves the
        /// shared handler in place for the others.
        /// </summary>
        public IValueLink GetExgListLink(String linkStr)
        {
            return new ExgListValueLink(linkStr, getCommonSLHandler(), false);
        }

        public IValueLink GetRootListLink(String linkStr)
        {
            return new RootListValueLink(linkStr, getCommonSLHandler(), false);
        }

        public IValueLink GetTypeListLink(String linkStr)
        {
            return new TypeListValueLink(linkStr, getCommonSLHandler(), false);
        }

        public IValueLink GetMarketListLink(String linkStr)
        {
            return new MarketListValueLink(linkStr, getCommonSLHandler(), false);
        }

        public IValueLink GetClassListLink(String linkStr)
        {
            return new ClassListValueLink(linkStr, getCommonSLHandler(), false);
        }

        public IValueLink GetSrchFilterListLink(String linkStr)
        {
            return new SrchFilterListValueLink(linkStr, getCommonSLHandler(), false);
        }


        public IValueLink GetSrchRtdLink(String linkStr, String[] rtdParams)
        {
            // The parameters are positional: query, filter, offset and count. Any missing
            // parameter takes the default shown.
            String qry = rtdParams.Length > 0 ? rtdParams[0] : String.Empty;
            String filt = rtdParams.Length > 1 ? rtdParams[1] : String.Empty;
            String offStr = rtdParams.Length > 2 ? rtdParams[2] : "0";
            String cntStr = rtdParams.Length > 3 ? rtdParams[3] : "100";
            int off;
            // A missing or non-numeric offset ends up as 0.
            if (!Int32.TryParse(offStr, out off))
            {
                off = 0;
            }
            int cnt;
            // A non-numeric count such as "ten" falls back to 100 rather than the 0 that TryParse
            // leaves in cnt. For example, {"ibm", "", "x"} gives offset 0 and count 100.
            if (!Int32.TryParse(cntStr, out cnt))
            {
                cnt = 100;
            }

            return GetSrchLink(linkStr, qry, filt, off, cnt);
        }

        public IValueLink GetSrchLink(String linkStr, String strQry, String strFilt, int iOff, int iCnt)
        {
            BasicSymbolLookupHandler slHandler = new BasicSymbolLookupHandler(strQry, strFilt, iOff, iCnt);
            // Passing true makes the link the owner, so disposing the link disposes this handler.
            return new SrchValueLink(linkStr, slHandler, true);
        }

        #endregion

        #region Private members

        BasicSymbolLookupHandler getCommonSLHandler()
        {
            if (myCommonSLHandler == null)
            {
                // Created with an empty query and filter and a zero offset and count; later list
                // links reuse this instance.
                myCommonSLHandler = new BasicSymbolLookupHandler(String.Empty, String.Empty, 0, 0);
            }
            return myCommonSLHandler;
        }
        BasicSymbolLookupHandler myCommonSLHandler = null;

		#endregion
        #region Public interface

        public static SymbolLookupValueLinkSource Instance
        {
            get
            {
                if (ourInstance == null)
                {
                    ourInstance = new SymbolLookupValueLinkSource();
                    // Registration runs once, on the access that creates the instance.
                    ValueLinkSource.RegisterUserDefinedSource(ourInstance);
                }
                return ourInstance;
            }
        }
        static SymbolLookupValueLinkSource ourInstance = null;
        
        public static bool RegisterIfNeeded()
        {
            // Calling this forces Instance, and with it registration, so it always returns true.
            return (Instance != null);
        }

		#endregion
	}
}
