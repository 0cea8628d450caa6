/*
 * Formats the class names of a symbol lookup handler as indexed lines for a value link.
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
    internal class ClassListValueLink : SymbolLookupValueLinkBase
    {
        #region Overrides for SymbolLookupValueLinkBase

        protected override string buildValue(BasicSymbolLookupHandler src)
        {
            StringBuilder sb = new StringBuilder();

            int clsIdx = 0;
            foreach (SLGroup grp in src.Groups)
            {
                if (grp.Name == "Class")
                {
                    foreach (String str in grp.Subgroups)
                    {
                        sb.Append(clsIdx.ToString()).Append('|').Append(str).Append('\n');
                        ++clsIdx;
                    }
                }
            }
            // The result is an empty string when no "Class" group exists.
            return sb.ToString();
        }
        #endregion
        #region Public interface

        public ClassListValueLink(String creationString, BasicSymbolLookupHandler slHandler, bool ownsHandler)
            : base(creationString, slHandler, ownsHandler)
        {
        }

        #endregion
    }
}
