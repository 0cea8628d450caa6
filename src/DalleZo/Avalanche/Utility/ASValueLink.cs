/*
 * Produces the text value of an "AS" RTD link. When the base class sees a ready handler, it calls
 * buildValue here, which joins the handler's header lines and result lines.
 */
#region Using directives

using System;
using System.Text;

using DalleZo.Avalanche;
using DalleZo.Avalanche.ESignalKitSuite;

#endregion

namespace DalleZo.Avalanche.Utility
{
    internal class ASValueLink : AutoSuggestValueLinkBase 
    {
        #region Overrides for AutoSuggestValueLinkBase

        protected override String buildValue(BasicAutoSuggestHandler src)
        {
            StringBuilder sb = new StringBuilder();

            src.AddHeaderLines(sb);

            src.AddResultLines(sb);

            // Every value this link builds ends with a final "*\n" line.
            sb.Append("*\n");

            return sb.ToString();
        }
        #endregion

        #region Public interface

        public ASValueLink(String creationString, BasicAutoSuggestHandler asHandler, bool ownsHandler)
            : base(creationString, asHandler, ownsHandler)
		{
		}

        #endregion
    }
}
