/*
 * Lists the type names of a symbol lookup handler as indexed lines for a value link.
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
    internal class TypeListValueLink : SymbolLookupValueLinkBase
    {
        #region Overrides for SymbolLookupValueLinkBase

        protected override string buildValue(BasicSymbolLookupHandler src)
        {
            StringBuilder sb = new StringBuilder();

            // A single index covers all groups named "Type". Three subgroups yield
            // "0|a\n1|b\n2|c\n", and numbering continues if a second "Type" group follows.
            int typeIdx = 0;
           foreach (SLGroup grp in src.Groups)
            {
                if (grp.Name == "Type")
                {
                    foreach (String str in grp.Subgroups)
                    {
                         sb.Append(typeIdx.ToString()).Append('|').Append(str).Append('\n');
                        ++typeIdx;
                    }
                }
            }

            // Returns an empty string when no group is named "Type".
            return sb.ToString();
        }
        #endregion
        #region Public interface

        public TypeListValueLink(String creationString, BasicSymbolLookupHandler slHandler, bool ownsHandler)
            : base(creationString, slHandler, ownsHandler)
        {
        }

        #endregion
    }
}
