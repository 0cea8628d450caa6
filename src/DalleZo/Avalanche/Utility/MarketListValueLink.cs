/*
 * Lists the market names of a symbol lookup handler as indexed lines for a value link.
 */
#region Using directives

using System;
using System.Text;

using DalleZo.Avalanche;
using DalleZo.Avalanche.ESignalKitSuite;
using DalleZo.Avalanche.MivoLinSuite;

#endregion

namespace DalleZo.Avalanche.Utility
{
    internal class MarketListValueLink : SymbolLookupValueLinkBase
    {
        #region Overrides for SymbolLookupValueLinkBase

        protected override string buildValue(BasicSymbolLookupHandler src)
        {
            StringBuilder sb = new StringBuilder();

            // One counter spans all groups named "Market", giving "index|name\n" lines such as
            // "0|first" then "1|second". With no such group the value is an empty string.
            int mktIdx = 0;
            foreach (SLGroup grp in src.Groups)
            {
                if (grp.Name == "Market")
                {
                    foreach (String str in grp.Subgroups)
                    {
                        // The index comes before the name, and each line ends in a newline with no
                        // trailing separator.
                        sb.Append(mktIdx.ToString()).Append('|').Append(str).Append('\n');
                        ++mktIdx;
                    }
                }
            }

            return sb.ToString();
        }
        #endregion
        #region Public interface

        public MarketListValueLink(String creationString, BasicSymbolLookupHandler slHandler, bool ownsHandler)
            : base(creationString, slHandler, ownsHandler)
        {
        }

        #endregion
    }
}
