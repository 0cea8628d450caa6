/*
 * A value link whose text is the search-type lines that a BasicAutoSuggestHandler writes through
 * AddSearchTypesLines.
 */
#region Using directives

using System;
using System.Text;

using DalleZo.Avalanche;
using DalleZo.Avalanche.ESignalKitSuite;

#endregion

namespace DalleZo.Avalanche.Utility
{
    internal class SrchASTypeListValueLink : AutoSuggestValueLinkBase
    {
        #region Overrides for AutoSuggestValueLinkBase

        protected override String buildValue(BasicAutoSuggestHandler src)
        {
            // AutoSuggestValueLinkSource creates these links over one shared handler with
            // ownsHandler false, so disposing a link leaves that handler alive.
            StringBuilder sb = new StringBuilder();
            
            src.AddSearchTypesLines(sb);

            return sb.ToString();
        }
        #endregion

        #region Public interface

        public SrchASTypeListValueLink(String creationString, BasicAutoSuggestHandler asHandler, bool ownsHandler)
            : base(creationString, asHandler, ownsHandler)
        {
        }

        #endregion
    }
}
