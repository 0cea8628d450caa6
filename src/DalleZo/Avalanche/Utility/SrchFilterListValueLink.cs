/*
 * A value link whose text is the initial filter lines written by a symbol lookup handler.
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
    internal class SrchFilterListValueLink : SymbolLookupValueLinkBase
    {
        #region Overrides for SymbolLookupValueLinkBase

        protected override string buildValue(BasicSymbolLookupHandler src)
        {
            // SymbolLookupValueLinkSource builds these links over its shared handler, which has an
            // empty query and filter and a zero offset and count. The link does not own that
            // handler.
            StringBuilder sb = new StringBuilder();

            src.AddInitialFilterLines(sb);

            return sb.ToString();
        }
        #endregion
        #region Public interface

        public SrchFilterListValueLink(String creationString, BasicSymbolLookupHandler slHandler, bool ownsHandler)
            : base(creationString, slHandler, ownsHandler)
        {
        }

        #endregion
    }
}
