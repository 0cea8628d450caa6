/*
 * A lazily created singleton that registers itself with ValueLinkSource and answers RTD requests
 * for the "AS" function. Each "AS" request gets its own handler, owned by the returned
 * ASValueLink. Type-list links share one handler that is created on first use and that the links
 * do not own. Plain link strings are not claimed: the prefix test returns false and GetLink
 * returns null.
 */
#region Using directives

using System;
using DalleZo.Avalanche.ESignalKitSuite;

#endregion

namespace DalleZo.Avalanche.Utility
{
    internal class AutoSuggestValueLinkSource : IValueLinkSource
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
            if (rtdFunction == "AS")
            {
                return true;
            }

            return false;
        }

        public IValueLink GetRtdLink(String linkStr, String rtdFunction, String[] rtdParams)
        {
            if (rtdFunction == "AS")
            {
                return GetASRtdLink(linkStr, rtdParams);
            }

            return null;
        }
        
        #endregion
        #region Public methods

        public IValueLink GetAutoSuggestTypeListLink(String linkStr)
        {
            return new SrchASTypeListValueLink(linkStr, getCommonASHandler(), false);
        }
        
        public IValueLink GetASRtdLink(String linkStr, String[] rtdParams)
        {
            // Missing parameters default to empty. For example, params {"abc"} give the query
            // "abc" and the type name "" before SearchTypeByName maps the type name.
            String qry = rtdParams.Length > 0 ? rtdParams[0] : String.Empty;
            String typeName = rtdParams.Length > 1 ? rtdParams[1] : String.Empty;

            int srchType = BasicAutoSuggestHandler.SearchTypeByName(typeName);

            return GetASLink(linkStr, qry, srchType);
        }

        public IValueLink GetASLink(String linkStr, String strQry, int srchType)
        {
            BasicAutoSuggestHandler asHandler = new BasicAutoSuggestHandler(strQry, srchType);
            // Passing true hands ownership to the link, so disposing the link disposes this
            // handler.
            return new ASValueLink(linkStr, asHandler, true);
        }
        
        #endregion

        #region Private members

        BasicAutoSuggestHandler getCommonASHandler()
        {
            if (myCommonASHandler == null)
            {
                // Created with an empty query and search type -1; every type-list link reuses this
                // instance.
                myCommonASHandler = new BasicAutoSuggestHandler(String.Empty, -1);
            }
            return myCommonASHandler;
        }
        BasicAutoSuggestHandler myCommonASHandler = null;

		#endregion
        #region Public interface

        public static AutoSuggestValueLinkSource Instance
        {
            get
            {
                if (ourInstance == null)
                {
                    ourInstance = new AutoSuggestValueLinkSource();
                    // Registration happens once, on the first access, right after construction.
                    ValueLinkSource.RegisterUserDefinedSource(ourInstance);
                }
                return ourInstance;
            }
        }
        static AutoSuggestValueLinkSource ourInstance = null;
        
        public static bool RegisterIfNeeded()
        {
            // Touching Instance is what registers the source, and the result is always true.
            return (Instance != null);
        }

		#endregion
	}
}
