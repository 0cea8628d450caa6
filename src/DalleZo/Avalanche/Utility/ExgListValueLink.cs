/*
 * Builds an exchange list value for a symbol lookup link. buildValue uses buildExgList_3, which
 * walks the group, exchange and code tree held by SLExchangeManager.Instance. It writes one
 * pipe-separated line per node, keyed by a comma-joined index path. Two other formats sit
 * alongside it: a flat list of "Exchange" subgroup names, and a two-level form that joins the
 * codes onto the exchange line.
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
	internal class ExgListValueLink : SymbolLookupValueLinkBase
	{
		#region Private members

        /// <summary>
        /// Writes one name per line, taken from every group named "Exchange", with no index prefix.
        /// </summary>
        protected String buildExgList(BasicSymbolLookupHandler src)
        {
            StringBuilder sb = new StringBuilder();

            foreach (SLGroup grp in src.Groups)
            {
                if (grp.Name == "Exchange")
                {
                    foreach (String str in grp.Subgroups)
                    {
                        sb.Append(str).Append('\n');
                    }
                }
            }

            return sb.ToString();
        }

        protected String buildExgList_2(BasicSymbolLookupHandler src)
        {
            StringBuilder sb = new StringBuilder();

            // The group count is read again on each iteration. Groups produce lines such as
            // "0|Name", and exchanges produce lines such as "0,1|Name|C1,C2".
            for (int i = 0; i < SLExchangeManager.Instance.GetGroupCount(); ++i)
            {
                SLExchangeManager.SLExchangeGroup grp = SLExchangeManager.Instance.GetGroupAt(i);
                String grpIndexStr = i.ToString();

                String grpName = grp.Name;
                sb.Append(grpIndexStr).Append('|').Append(grpName).Append('\n');

                for (int j = 0; j < grp.GetExchangeCount(); ++j)
                {
                    SLExchangeManager.SLExchange ex = grp.GetExchangeAt(j);
                    String exgIndexStr = grpIndexStr + "," + j.ToString();
                    String exgName = ex.Name;

                    sb.Append(exgIndexStr).Append('|').Append(exgName).Append('|');

                    for (int k = 0; k < ex.GetCodeCount(); ++k)
                    {
                        // The comma is skipped before the first code. One code therefore yields no
                        // comma, and an exchange with no codes ends in "|".
                        if (k > 0)
                        {
                            sb.Append(',');
                        }
                        sb.Append(ex.GetCodeAt(k));
                    }
                    sb.Append('\n');
                }
            }

            return sb.ToString();
        }

        protected String buildExgList_3(BasicSymbolLookupHandler src)
        {
            StringBuilder sb = new StringBuilder();

            // Writes three line levels: a group as "i|name", an exchange as "i,j|name" and a code
            // as "i,j,k|code". For example, the second code of exchange 1 in group 0 is
            // "0,1,1|code".
            for (int i = 0; i < SLExchangeManager.Instance.GetGroupCount(); ++i)
            {
                SLExchangeManager.SLExchangeGroup grp = SLExchangeManager.Instance.GetGroupAt(i);
                String grpIndexStr = i.ToString();

                String grpName = grp.Name;
                sb.Append(grpIndexStr).Append('|').Append(grpName).Append('\n');

                for (int j = 0; j < grp.GetExchangeCount(); ++j)
                {
                    SLExchangeManager.SLExchange ex = grp.GetExchangeAt(j);
                    String exgIndexStr = grpIndexStr + "," + j.ToString();
                    String exgName = ex.Name;

                    sb.Append(exgIndexStr).Append('|').Append(exgName).Append('\n');

                    for (int k = 0; k < ex.GetCodeCount(); ++k)
                    {
                        String codeIndexStr = exgIndexStr + "," + k.ToString();
                        String codeStr = ex.GetCodeAt(k);
                        sb.Append(codeIndexStr).Append('|').Append(codeStr).Append('\n');
                    }
                }
            }

            return sb.ToString();
        }

		#endregion

		#region Overrides for SymbolLookupValueLinkBase

		/// <summary>
		/// The link's value is the three-level listing.
		/// </summary>
		protected override string buildValue(BasicSymbolLookupHandler src)
		{
            return buildExgList_3(src);
        }

		#endregion
		#region Public interface

		public ExgListValueLink(String creationString, BasicSymbolLookupHandler slHandler, bool ownsHandler)
			: base(creationString, slHandler, ownsHandler)
		{
		}

		#endregion
	}
}
