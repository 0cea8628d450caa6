/*
 * Formats one page of "SRCH" symbol lookup results, or its error text, for a value link.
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
	internal class SrchValueLink : SymbolLookupValueLinkBase
	{
        #region Overrides for SymbolLookupValueLinkBase

        /// <summary>
        /// An error value is a single line: "ERR|" followed by the handler's description.
        /// </summary>
        protected override string buildErrorDesc(BasicSymbolLookupHandler src)
        {
            return "ERR|" + src.ErrorDesc + '\n';
        }
        
        protected override string buildValue(BasicSymbolLookupHandler src)
        {
            StringBuilder sb = new StringBuilder();

            // Header lines appear only in the page whose request starts at 0. Later pages carry
            // only filter and result lines.
            if (src.RqStart == 0)
            {
                src.AddHeaderLines(sb); 
            }

            src.AddFilterLines(sb);

            src.AddResultLines(sb);

            // Only the last page gets the "*\n" terminator.
            if (src.IsEndOfData)
            {
                sb.Append("*\n");
            }

            return sb.ToString();
        }

        #endregion
        #region Public interface

        public SrchValueLink(String creationString, BasicSymbolLookupHandler slHandler, bool ownsHandler)
            : base(creationString, slHandler, ownsHandler)
		{
		}

        #endregion
    }
}
