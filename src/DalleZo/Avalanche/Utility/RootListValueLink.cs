/*
 * Lists the root names of a symbol lookup handler, one indexed line each, for a value link.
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
    internal class RootListValueLink : SymbolLookupValueLinkBase
    {
        #region Overrides for SymbolLookupValueLinkBase

        protected override string buildValue(BasicSymbolLookupHandler src)
        {
            StringBuilder sb = new StringBuilder();

            // The counter is not reset between groups, so the subgroups of every "Root" group are
            // numbered 0, 1, 2 and so on in the order of enumeration, each line being
            // "index|name\n".
            int rootIdx = 0;
            foreach (SLGroup grp in src.Groups)
            {
                if (grp.Name == "Root")
                {
                    foreach (String str in grp.Subgroups)
                    {
                        sb.Append(rootIdx.ToString()).Append('|').Append(str).Append('\n');
                        ++rootIdx;
                    }
                }
            }

            // Yields an empty string when the handler has no group named "Root".
            return sb.ToString();
        }
        #endregion
        #region Public interface

        public RootListValueLink(String creationString, BasicSymbolLookupHandler slHandler, bool ownsHandler)
            : base(creationString, slHandler, ownsHandler)
        {
        }

        #endregion
    }
}
