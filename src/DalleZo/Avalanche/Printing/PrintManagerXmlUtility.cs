/*
 * Saves a PageSettings object's color, orientation, paper size and margins to an XML config file,
 * and loads them back. SavePageSettings builds the tree with EasyXmlWriter, puts paper-size and
 * margin nodes inside a PageSettings node, and passes the text to TextConfigRW. LoadPageSettings
 * does the reverse. Each Read method uses the same node names and order as its Write counterpart,
 * and returns null when its node is absent.
 */
using System;
using System.Drawing.Printing;
using System.Drawing;
using DalleZo.Utility;
using System.Reflection;

namespace DalleZo.Avalanche.Printing
{
    /// <summary>
    /// Namespace-scoped class holding methods that convert page settings
    /// to and from XML
    /// </summary>
    internal class PrintManagerXmlUtility
    {

        /// <summary>
        /// System.Drawing Margins are in hundredths of an inch, so a one-inch margin is stored as
        /// the integer 100.
        /// </summary>
        private static void WriteMargins(EasyXmlWriter wr, string nodeName, Margins margins)
        {
            int left = margins.Left;
            int right = margins.Right;
            int top = margins.Top;
            int bottom = margins.Bottom;
            using (wr.AutoWriteNode(nodeName)) {
                EasyXmlUtil.WriteInt(wr, "left", left);
                EasyXmlUtil.WriteInt(wr, "right", right);
                EasyXmlUtil.WriteInt(wr, "top", top);
                EasyXmlUtil.WriteInt(wr, "bottom", bottom);
            }
        }

        private static Margins ReadMargins(EasyXmlReader rd, string nodeName)
        {
            using (IDisposable dgn = rd.AutoReadNode(nodeName)) {
                // AutoReadNode gives null when the named node is missing, so callers get null
                // margins instead of an exception.
                if (dgn == null)
                {
                    return null;
                }
                int left   = EasyXmlUtil.ReadInt(rd, "left");
                int right  = EasyXmlUtil.ReadInt(rd, "right");
                int top    = EasyXmlUtil.ReadInt(rd, "top");
                int bottom = EasyXmlUtil.ReadInt(rd, "bottom");
                // The arguments follow the Margins constructor order (left, right, top, bottom),
                // which is also the order they were written in.
                return new Margins(left,right,top,bottom);
            }
        }

        private static void WritePaperSize(EasyXmlWriter wr, string nodeName, PaperSize paperSize)
        {
            int width = paperSize.Width;
            int height = paperSize.Height;
            PaperKind kind = paperSize.Kind;
            string paperName = paperSize.PaperName;
            using (wr.AutoWriteNode(nodeName)) {
                EasyXmlUtil.WriteInt(wr, "width", width);
                EasyXmlUtil.WriteInt(wr, "height", height);
                EasyXmlUtil.WriteString(wr, "paperName", paperName);
                // Kind is stored alongside name and size because a PaperSize built from name,
                // width and height alone does not carry it.
                EasyXmlUtil.WriteEnum(wr, "kind", kind);
            }
        }

        private static PaperSize ReadPaperSize(EasyXmlReader rd, string nodeName) {
            using (IDisposable dgn = rd.AutoReadNode(nodeName))
            {
                if (dgn == null)
                {
                    return null;
                }
                int width = EasyXmlUtil.ReadInt(rd, "width");
                int height = EasyXmlUtil.ReadInt(rd, "height");
                string paperName = EasyXmlUtil.ReadString(rd, "paperName");
                // A file that has no kind node falls back to PaperKind.Custom.
                PaperKind kind = rd.ContainsNode("kind") ? (PaperKind) EasyXmlUtil.ReadEnum(rd, "kind", typeof(PaperKind)) : PaperKind.Custom;
                var result = new PaperSize(paperName, width, height);
                // PaperSize has no public setter for Kind, so the rebuilt object gets its stored
                // kind through setPaperKind.
                setPaperKind(result, kind);
                return result;
            }
        }

        /// <summary>
        /// Sets the kind on an existing PaperSize by writing its non-public instance field named
        /// "kind" through reflection.
        /// </summary>
        private static void setPaperKind(PaperSize ps, PaperKind pk)
        {
            var mytype = typeof(PaperSize);
            var myfield = mytype.GetField("kind", BindingFlags.NonPublic | BindingFlags.Instance);
            myfield.SetValue(ps, pk);
        }

        private static void WritePageSettings(EasyXmlWriter wr, string nodeName, PageSettings ps)
        {
            PaperSize paperSize = ps.PaperSize;
            bool color = ps.Color;
            bool landscape = ps.Landscape;
            Margins margins = ps.Margins;
            using (wr.AutoWriteNode(nodeName)) {
                EasyXmlUtil.WriteBool(wr, "color", color);
                EasyXmlUtil.WriteBool(wr, "landscape", landscape);
                WritePaperSize(wr,"paperSize", paperSize);
                WriteMargins(wr,"margins", margins);
            }
        }

        private static PageSettings ReadPageSettings(EasyXmlReader rd, string nodeName)
        {
            using (IDisposable dgn = rd.AutoReadNode(nodeName))
            {
                if (dgn == null)
                {
                    return null;
                }
                // Values are read in the order WritePageSettings writes them: color, landscape,
                // paper size, then margins.
                bool color = EasyXmlUtil.ReadBool(rd, "color");
                bool landscape = EasyXmlUtil.ReadBool(rd, "landscape");
                var paperSize = ReadPaperSize(rd,"paperSize");
                var margins = ReadMargins(rd, "margins");
                // The object initializer runs after the parameterless constructor has filled in
                // defaults, so the stored values replace those defaults.
                var pageSettings = new PageSettings() {
                    PaperSize = paperSize,
                    Color = color,
                    Landscape = landscape,
                    Margins = margins
                };
                return pageSettings;
            }
        }

        public static void SavePageSettings(PageSettings ps)
        {
            var wr = new EasyXmlWriter();
            WritePageSettings(wr, "PageSettings", ps);
            // LoadPageSettings reads the same file name, so the two names must stay the same.
            TextConfigRW.Save(wr.Xml, "PageSettings.xml");
        }

        public static PageSettings LoadPageSettings()
        {
            string xml = TextConfigRW.Load("PageSettings.xml");
            // With no saved file, a default PageSettings is returned instead of null.
            if (xml == null) {
                return new PageSettings();
            }
            EasyXmlReader rd = EasyXmlReader.FromXml(xml);
            // If the XML exists but has no PageSettings root node, ReadPageSettings returns null
            // here.
            return ReadPageSettings(rd, "PageSettings");
        }

    }
}
