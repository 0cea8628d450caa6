/*
 * Converts between a list of external data symbols and XML text, using the same ExtData and Symbol
 * node layout as the repository file. Each static entry point builds a private instance to serve
 * as the EasyXml target. GetSymbols reads the nodes into a fresh list through Read. GetXml fills
 * the list and drives Write, which stores the writer's text in myXML for return.
 */
using System.Collections.Generic;
using System.Linq;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public class ExternalDataSymbolSerializer : IEasyXmlTarget
    {
        private string myXML;

        private List<ExtDataSymbolBase> mySymbols;

        private ExternalDataSymbolSerializer()
        {

        }

        public static string GetXml(IEnumerable<ExtDataSymbolBase> mySymbols)
        {
            var edss = new ExternalDataSymbolSerializer();
            edss.mySymbols = mySymbols.ToList();
            var xw = new EasyXmlWriter();
            xw.EasyWriteNode("ExtData", edss);
            return edss.myXML;
        }

        public static List<ExtDataSymbolBase> GetSymbols(string xml)
        {
            var edss = new ExternalDataSymbolSerializer();
            var xr = EasyXmlReader.FromXml(xml);
            xr.EasyReadNode("ExtData", edss);
            return edss.mySymbols;
        }

        public void Read(EasyXmlReader rd)
        {
            // An ExtData node with no Symbol children yields an empty list.
            mySymbols = new List<ExtDataSymbolBase>();
            if (rd.BeginReadNode("Symbol"))
            {
                do
                {
                    var es = ExtDataSymbolBase.Create(rd);
                    mySymbols.Add(es);
                }
                while (rd.NextNode("Symbol"));
                rd.EndReadNode();
            }
        }

        public void Write(EasyXmlWriter wr)
        {
            foreach (var es in mySymbols)
            {
                wr.EasyWriteNode("Symbol", es);
            }
            // GetXml returns this text captured inside Write, not xw.Xml read after EasyWriteNode
            // returns.
            myXML = wr.Xml;
        }
    }
}
