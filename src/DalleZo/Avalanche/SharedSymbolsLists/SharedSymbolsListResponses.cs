/*
 * Turns XML replies into objects: a status element becomes an SSLStatusResponse with an Ok or
 * Error code and error texts, and a portfolios or portfolio element becomes an
 * SSLPortfoliosResponse holding SharedSymbolsList objects. Portfolio parsing reads each position's
 * id and symbol and wraps them in SSLSymbol. It sorts them by position id with SSLSymbolsComparer
 * and keeps only the symbol texts. SharedSymbolsList records the name and the symbol array held
 * before the first assignment after construction as baselines. It reports IsDirty while the
 * current values differ from those baselines, until SetClean or SetNameClean drops them.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

namespace DalleZo.Avalanche.SharedSymbolsLists
{
    /// <summary>
    /// Type lets a holder tell the concrete reply class apart before casting.
    /// </summary>
    public interface SharedSymbolsListResponse
    {
        ESSLRType Type { get; }
    }

    public class SSLStatusResponse : SharedSymbolsListResponse
    {
        /// <summary>
        /// Starts as Error and is switched to Ok only when the return code reads success, so any
        /// other text leaves it Error.
        /// </summary>
        private StatusCode myStatusCode = StatusCode.Error;
        /// <summary>
        /// Empty rather than null, so Errors can be iterated on success or when no errors element
        /// follows.
        /// </summary>
        private string[] myErrors = new string[0];

        public SSLStatusResponse(XmlNode statusNode)
        {
            // Assumes the status element has at least one child; its text is lowercased before
            // comparing, so Success or SUCCESS also count as Ok.
            XmlNode retcode = statusNode.FirstChild;
            if (retcode.InnerText.ToLower() == "success")
            {
                myStatusCode = StatusCode.Ok;
            }
            else
            {
                // Only the sibling right after the return code is checked, and only if it is named
                // errors in any case. Each of its children adds its full text, so an errors
                // element with two children yields two strings.
                XmlNode errorsNode = retcode.NextSibling;
                ArrayList errorlist = new ArrayList();
                if (errorsNode != null && errorsNode.Name.ToLower() == "errors")
                {
                    foreach (XmlNode errorNode in errorsNode.ChildNodes)
                    {
                        errorlist.Add(errorNode.InnerText);
                    }
                    myErrors = (string[])errorlist.ToArray(typeof(string));
                }
            }
        }

        public ESSLRType Type
        {
            get { return ESSLRType.ESSLRstatus; }
        }

        public StatusCode StatusCode
        {
            get { return myStatusCode; }
        }

        public string[] Errors
        {
            get { return myErrors; }
        }
    }
    /*
    <?xml version="1.0" encoding="UTF-8" standalone="yes"?>
<portfolios>
    <portfolio id="0F15A02B-D2FC-C541-A49E-DB1DBCCE6902">
        <name><![CDATA[Portfolio 1]]></name>
        <positions>
            <position id="0cb54f8b-a016-4769-8592-5c5ad42460d7" type="EXCHANGE_TRADED_PRODUCT">
                <symbol><![CDATA[ CL ]]></symbol>
            </position>
            <position id="557f41e0-6e4a-4b62-bd08-f0baa470750f" type="EXCHANGE_TRADED_PRODUCT">
                <symbol><![CDATA[ ES ]]></symbol>
            </position>
        </positions>
    </portfolio>
    <portfolio id="0ED83250-684F-E041-94B5-72EF32A76853">
        <name><![CDATA[Portfolio 2]]></name>
        <positions>
            <position id="581faa57-ef19-4e9d-8390-b02cdc7a32f0" type="EXCHANGE_TRADED_PRODUCT">
                <symbol><![CDATA[ CL ]]></symbol>
            </position>
            <position id="c4e37a9d-952c-45b1-a80b-fa7d85f1ac64" type="EXCHANGE_TRADED_PRODUCT">
                <symbol><![CDATA[ ES ]]></symbol>
            </position>
        </positions>
    </portfolio>
    <portfolio id="0ED83250-684F-E041-94B5-72EF32A76999">
        <name><![CDATA[Portfolio 3-Test]]></name>
        <positions>
            <position id="c4e37a9d-952c-45b1-a80b-fa7d85f1ac64" type="EXCHANGE_TRADED_PRODUCT">
                <symbol><![CDATA[ ES ]]></symbol>
            </position>
        </positions>
    </portfolio>
</portfolios>    
    */
    public class SharedSymbolsList
    {
        private string myId;
        private string myName;
        private string myOriginalName;
        private string[] mySymbols;
        private string[] myOriginalSymbols;
        private bool myIsDirty = false;

        /// <summary>
        /// Symbols stays null until assigned, so RealSymbolCount needs a Symbols assignment first.
        /// </summary>
        public SharedSymbolsList(string id, string name)
        {
            myId = id;
            myName = name;
        }

        public string Id
        {
            get { return myId; }
            set { myId = value; }
        }

        public string Name
        {
            get { return myName; }
            set
            {
                // The first assignment saves the current name as the baseline and later ones keep
                // it, so renaming A to B and back to A clears the name part of the dirty check.
                if (myOriginalName == null) myOriginalName = myName;
                myName = value;
                RecalcDirty();
            }
        }

        public string[] Symbols
        {
            get { return mySymbols; }
            set
            {
                // The baseline is the array held before the first assignment. For a list built by
                // the parser that is null, so the parser's own assignment sets no baseline and the
                // list starts clean. Tracking begins with the next assignment.
                if (myOriginalSymbols == null) myOriginalSymbols = mySymbols;
                mySymbols = value;
                RecalcDirty();
            }
        }

        /// <summary>
        /// Counts only non-null slots, so an array of three with one null gives 2.
        /// </summary>
        public int RealSymbolCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < mySymbols.Length; i++)
                {
                    if (mySymbols[i] != null)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public bool IsDirty
        {
            get { return myIsDirty; }
        }

        /// <summary>
        /// Drops both baselines, so the next Name or Symbols assignment becomes the new reference
        /// point.
        /// </summary>
        public void SetClean()
        {
            myOriginalName = null;
            myOriginalSymbols = null;
            myIsDirty = false;
        }

        /// <summary>
        /// Drops only the name baseline and recomputes, so symbol changes still keep the list
        /// dirty.
        /// </summary>
        public void SetNameClean()
        {
            myOriginalName = null;
            RecalcDirty();
        }

        /// <summary>
        /// A changed name alone makes the list dirty. Otherwise symbols are compared only once a
        /// symbol baseline exists: nulls are dropped from the current array and the rest is
        /// compared in order. A baseline of CL, ES against CL, null, ES is clean, while ES, CL is
        /// dirty.
        /// </summary>
        private void RecalcDirty()
        {
            if (myOriginalName != null && myOriginalName != myName)
            {
                myIsDirty = true; return;
            }
            if (myOriginalSymbols == null)
            {
                myIsDirty = false; return;
            }
            List<string> symbolslist = new List<string>();
            for (int i = 0; i < mySymbols.Length; i++)
            {
                if (mySymbols[i] != null)
                {
                    symbolslist.Add(mySymbols[i]);
                }
            }
            if (myOriginalSymbols.Length != symbolslist.Count)
            {
                myIsDirty = true; return;
            }
            for (int i = 0; i < myOriginalSymbols.Length; i++)
            {
                if (myOriginalSymbols[i] != symbolslist[i])
                {
                    myIsDirty = true; return;
                }
            }
            myIsDirty = false;
        }
    }

    /// <summary>
    /// Pairs a symbol text with its position id, so positions can be sorted by id and then reduced
    /// to their texts through ToString.
    /// </summary>
    internal class SSLSymbol
    {
        private string mySymbol;
        private string myId;

        public SSLSymbol(string symbol, string id)
        {
            mySymbol = symbol;
            myId = id;
        }

        public string Symbols
        { get { return mySymbol; } }

        public string Id
        { get { return myId; } }

        public override string ToString()
        {
            return mySymbol;
        }
    }

    internal class SSLSymbolsComparer : IComparer
    {
        #region IComparer Members

        /// <summary>
        /// Orders by Id with string.Compare, which is culture-aware. A null or non-SSLSymbol
        /// argument sorts before any symbol, and two such arguments compare equal; Ids a1 and b2
        /// give a negative result.
        /// </summary>
        public int Compare(object x, object y)
        {
            SSLSymbol sym1 = x as SSLSymbol;
            SSLSymbol sym2 = y as SSLSymbol;
            if (sym1 == null)
            {
                if (sym2 != null)
                {
                    return -1;
                }
                return 0;
            }
            if (sym2 == null)
            {
                return 1;
            }
            return string.Compare(sym1.Id, sym2.Id);
        }

        #endregion
    }

    public class SSLPortfoliosResponse : SharedSymbolsListResponse
    {
        private SharedSymbolsList[] myLists;

        public ESSLRType Type
        {
            get { return ESSLRType.ESSLRPortfolios; }
        }

        /// <summary>
        /// Returns null, and the caller skips the node, unless it is a portfolio element with an id
        /// attribute whose first child is name and whose next child is positions. Positions without
        /// an id attribute, or whose first child is not symbol, are skipped.
        /// </summary>
        private SharedSymbolsList ProcessPortfolioNode(XmlNode pnode)
        {
            if (pnode.Name.ToLower() == "portfolio")
            {
                XmlNode idnode = pnode.Attributes.GetNamedItem("id");
                if (idnode == null) return null;
                XmlNode nameNode = pnode.FirstChild;
                if (nameNode.Name.ToLower() != "name") return null;
                XmlNode posNode = nameNode.NextSibling;
                if (posNode.Name.ToLower() != "positions") return null;
                SharedSymbolsList list = new SharedSymbolsList(idnode.Value, nameNode.InnerText);
                ArrayList symlist = new ArrayList();
                foreach (XmlNode node in posNode)
                {
                    idnode = node.Attributes.GetNamedItem("id");
                    if (idnode == null) continue;
                    XmlNode symnode = node.FirstChild;
                    if (symnode.Name.ToLower() != "symbol") continue;
                    symlist.Add(new SSLSymbol(symnode.InnerText, idnode.Value));
                }
                // Symbols end up ordered by position id, not by symbol text, and keep their text
                // exactly as stored, including surrounding spaces.
                symlist.Sort(new SSLSymbolsComparer());
                string[] symbols = new string[symlist.Count];
                for (int i = 0; i < symlist.Count; i++)
                {
                    symbols[i] = symlist[i].ToString();
                }
                list.Symbols = symbols;
                return list;
            }
            return null;
        }

        /// <summary>
        /// Accepts either a portfolios root, parsing each child, or a single portfolio element. Any
        /// other root gives an empty Lists array rather than null.
        /// </summary>
        public SSLPortfoliosResponse(XmlNode portfolios)
        {
            ArrayList lists = new ArrayList();
            if (portfolios.Name.ToLower() == "portfolios")
            {
                foreach (XmlNode pnode in portfolios)
                {
                    SharedSymbolsList list = ProcessPortfolioNode(pnode);
                    if (list != null)
                    {
                        lists.Add(list);
                    }
                }
            }
            else if (portfolios.Name.ToLower() == "portfolio")
            {
                SharedSymbolsList list = ProcessPortfolioNode(portfolios);
                if (list != null)
                {
                    lists.Add(list);
                }
            }

            myLists = (SharedSymbolsList[])lists.ToArray(typeof(SharedSymbolsList));
        }

        public SharedSymbolsList[] Lists
        {
            get { return myLists; }
        }

    }
}
