/*
 * Builds, once per process, an in-memory tree of exchange groups, exchanges and their codes, and
 * answers lookups against it. The constructor first tries blocks cut out of misc.tab, in the
 * directory given by winros.ini, wrapped into one exchanges document. If that yields nothing, it
 * falls back to the embedded exchanges.xml resource. ParseExgGroupOrSet walks that XML
 * recursively, filling the group tree and two code indexes. It marks as entitled the codes for
 * which EnablementsHandler.Instance.IsCodeEnabled returns true, and the exchanges and groups that
 * hold them. GetGroupsForExchangeCodes later copies the branches that match a list of codes,
 * summing their counts into ResCount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace DalleZo.Avalanche.MivoLinSuite {

    /// <summary>
    /// All lists and indexes are filled only by the constructor; afterwards only ResCount on the
    /// shared SLExchange objects changes.
    /// </summary>
    public class SLExchangeManager {

        /// <summary>
        /// Codes holds the exchange's distinct codes in first-seen order; EntitledCodes is the
        /// subset that passed the enablement check while parsing.
        /// </summary>
        public class SLExchange {

            /// <summary>
            /// Set by GetGroupForExchangeCodes. Exchange objects are reused rather than copied, so
            /// each call overwrites the value seen by earlier results.
            /// </summary>
            public int ResCount;

            public readonly string Name;
            public readonly List<string> Codes;
            public readonly List<string> EntitledCodes;

            public SLExchange(string name) {
                Name = name;
                Codes = new List<string>();
                EntitledCodes = new List<string>();
            }

            public void AddCode(string code) {
                if (!Codes.Contains(code))
                    Codes.Add(code);
            }

            public void AddEntitledCode(string code) {
                if (!EntitledCodes.Contains(code))
                    EntitledCodes.Add(code);
            }

            public int GetCodeCount() {
                return Codes.Count;
            }

            public string GetCodeAt(int index) {
                return Codes[index];
            }
        }

        /// <summary>
        /// Entitled lists hold the subset of child groups and exchanges with at least one entitled
        /// code somewhere beneath them.
        /// </summary>
        public class SLExchangeGroup {

            public int ResCount;

            public readonly string Name;
            public readonly List<SLExchangeGroup> ExchangeGroups;
            public readonly List<SLExchangeGroup> EntitledExchangeGroups;
            public readonly List<SLExchange> Exchanges;
            public readonly List<SLExchange> EntitledExchanges;
            /// <summary>
            /// AddExchange keeps this in step with Exchanges. Names can repeat, because duplicates
            /// are detected by reference and not by name.
            /// </summary>
            public readonly List<string> ExchangeNames;

            public SLExchangeGroup(string name) {
                Name = name;
                ExchangeGroups = new List<SLExchangeGroup>();
                EntitledExchangeGroups = new List<SLExchangeGroup>();
                Exchanges = new List<SLExchange>();
                EntitledExchanges = new List<SLExchange>();
                ExchangeNames = new List<string>();
            }

            public void AddExchangeGroup(SLExchangeGroup exchangeGroup) {
                if (!ExchangeGroups.Contains(exchangeGroup))
                    ExchangeGroups.Add(exchangeGroup);
            }

            public void AddEntitledExchangeGroup(SLExchangeGroup exchangeGroup) {
                if (!EntitledExchangeGroups.Contains(exchangeGroup))
                    EntitledExchangeGroups.Add(exchangeGroup);
            }

            public void AddExchange(SLExchange exchange) {
                if (!Exchanges.Contains(exchange)) {
                    Exchanges.Add(exchange);
                    ExchangeNames.Add(exchange.Name);
                }
            }

            public void AddEntitledExchange(SLExchange exchange) {
                if (!EntitledExchanges.Contains(exchange))
                    EntitledExchanges.Add(exchange);
            }

            public bool ContainsExchangeNamed(string name) {
                return ExchangeNames.Contains(name);
            }

            /// <summary>
            /// Depth-first search through ExchangeGroups, so exchanges in unentitled subgroups are
            /// found as well.
            /// </summary>
            public bool ContainsExchangeNamedWithSubs(string name) {
                if (ExchangeNames.Contains(name))
                    return true;
                for (int i = 0; i < ExchangeGroups.Count; i++) {
                    if (ExchangeGroups[i].ContainsExchangeNamedWithSubs(name))
                        return true;
                }
                return false;
            }

            public int GetExchangeCount() {
                return Exchanges.Count;
            }

            public SLExchange GetExchangeAt(int index) {
                return Exchanges[index];
            }
        }

        private static SLExchangeManager ourManager;
        /// <summary>
        /// The first access runs the constructor, which reads files and parses XML.
        /// </summary>
        public static SLExchangeManager Instance {
            get {
                if (ourManager == null) {
                    ourManager = new SLExchangeManager();
                }

                return ourManager;
            }
        }

        public static void Init() {
            // The result is discarded; touching Instance only forces the loading to happen now
            // rather than at the first lookup.
            Instance.GetType();
        }

        private List<SLExchangeGroup> myExchangeGroups = new List<SLExchangeGroup>();
        /// <summary>
        /// Maps a code to each group that directly holds an exchange with that code. There is no
        /// duplicate check, so a group repeats when several of its exchanges share the code.
        /// </summary>
        private Dictionary<string, List<SLExchangeGroup>> myCodeToExchangeGroups = new Dictionary<string, List<SLExchangeGroup>>();
        private Dictionary<string, List<SLExchange>> myCodeToExchanges = new Dictionary<string, List<SLExchange>>();

        /// <summary>
        /// Returns null on a missing file, a failed read, no captured block, a block left open, or
        /// XML that fails to parse. Every exception is swallowed.
        /// </summary>
        private XmlDocument BuildExchangesXML() {
            try {
                FileInfo fileInfo = new FileInfo(Path.Combine(WinrosIniReader.FilePath, "misc.tab"));
                if (!fileInfo.Exists)
                    return null;

                string text = null;
                StreamReader reader = null;
                try {
                    reader = new StreamReader(fileInfo.FullName);
                    text = reader.ReadToEnd();
                } catch { } finally {
                    if (reader != null)
                        reader.Close();
                }
                if (text == null)
                    return null;

                StringReader stringReader = new StringReader(text);
                string line = stringReader.ReadLine();
                StringBuilder parsedData = new StringBuilder();
                // condition is true while inside a captured block; numCond counts the blocks
                // opened so far.
                bool condition = false;
                int numCond = 0;
                while (line != null) {
                    if (!condition) {
                        // Matches only a whole trimmed line, ignoring case, so a tag that shares
                        // its line with other text is not recognised.
                        if (line.Trim().ToLower() == "<exchangegroups>" ||
                            line.Trim().ToLower() == "<ws_exchangegroups>" ||
                            line.Trim().ToLower() == "<ws_exchangegroupsext>" || 
                            line.Trim().ToLower() == "</ws_exchangegroups>") {
                            // A closing ws_exchangegroups line found here is rewritten into an
                            // opening tag and starts a block.
                            if (line.Trim().StartsWith("</")) {
                                line = line.Replace("</", "<");
                            }
                            parsedData.Append(line);
                            condition = true;
                            numCond++;
                        }
                    }
                    else {
                        // The file holds raw ampersands that XmlDocument would reject; they are
                        // escaped only inside captured blocks. An entity already written as &amp;
                        // would become double-escaped.
                        parsedData.Append(line.Replace("&", "&amp;"));
                        // This runs after the append, so the closing-tag line is part of the
                        // captured block.
                        if (line.Trim().ToLower() == "</exchangegroups>" || 
                            line.Trim().ToLower() == "</ws_exchangegroups>" || 
                            line.Trim().ToLower() == "</ws_exchangegroupsext>") {
                            condition = false;
                            // Scanning stops once the third opened block closes; later content in
                            // the file is not read.
                            if (numCond == 3) {
                                break;
                            }
                        }
                    }
                    line = stringReader.ReadLine();
                }
                stringReader.Close();
                // condition still true means the file ended inside a block, which would leave the
                // XML unclosed.
                if (parsedData.Length == 0 || condition)
                    return null;

                // Several top-level blocks need a single root element before LoadXml accepts them.
                parsedData.Insert(0, "<exchanges>");
                parsedData.Append("</exchanges>");
                XmlDocument exchangesXML = new XmlDocument();
                exchangesXML.XmlResolver = null;
                exchangesXML.LoadXml(parsedData.ToString());
                return exchangesXML;
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Returns true for an exchanges list, whose exchanges are added to xchggrp, or for a named
        /// exchangegroup, which becomes a child of xchggrp. It returns false for anything else,
        /// such as the name node, and callers use that result to decide whether to attach.
        /// </summary>
        private bool ParseExgGroupOrSet(XmlNode eggrouporset, SLExchangeGroup xchggrp) {
            // Container names are compared ignoring case, but exch, name and code are compared
            // case-sensitively.
            if (eggrouporset.Name.ToLower() == "exchanges") {
                foreach (XmlNode exchange in eggrouporset.ChildNodes) {
                    if (exchange.Name != "exch")
                        continue;

                    string name = null;
                    string coderaw = null;
                    // If an exch has several name or code children, the last one wins.
                    foreach (XmlNode datanode in exchange.ChildNodes) {
                        if (datanode.Name == "name")
                            name = datanode.InnerText;

                        if (datanode.Name == "code")
                            coderaw = datanode.InnerText;
                    }
                    if (name == null || coderaw == null || name.Trim() == "" || coderaw.Trim() == "")
                        continue;

                    // A code element such as "AB, CD,,EF" yields AB, CD and EF; empty pieces are
                    // skipped.
                    string[] codes = coderaw.Split(',');

                    // Each exch element gets its own object, so the same exchange listed in two
                    // groups becomes two objects.
                    SLExchange xchg = new SLExchange(name.Trim());

                    foreach (string code in codes) {
                        string codetrim = code.Trim();
                        if (codetrim == "")
                            continue;

                        xchg.AddCode(codetrim);

                        if (EnablementsHandler.Instance.IsCodeEnabled(codetrim))
                            xchg.AddEntitledCode(codetrim);

                        if (!myCodeToExchangeGroups.ContainsKey(codetrim)) {
                            myCodeToExchangeGroups.Add(codetrim, new List<SLExchangeGroup>());
                        }
                        myCodeToExchangeGroups[codetrim].Add(xchggrp);

                        if (!myCodeToExchanges.ContainsKey(codetrim)) {
                            myCodeToExchanges.Add(codetrim, new List<SLExchange>());
                        }
                        myCodeToExchanges[codetrim].Add(xchg);
                    }

                    // The exchange is attached even when none of its codes is entitled; it joins
                    // EntitledExchanges only if one is.
                    xchggrp.AddExchange(xchg);

                    if (xchg.EntitledCodes.Count > 0)
                        xchggrp.AddEntitledExchange(xchg);
                }
                return true;
            }

            if (eggrouporset.Name.ToLower() != "exchangegroup")
                return false;

            // The group's name must be its first child; otherwise the whole group is dropped.
            XmlNode namenode = eggrouporset.FirstChild;
            if (namenode.Name != "name")
                return false;

            SLExchangeGroup xchggrp2 = new SLExchangeGroup(namenode.InnerText);
            // The attach runs after each successful child but is deduplicated by reference.
            // Repeating the entitlement check means the group counts as entitled once any parsed
            // child makes it so. A group with only a name is never attached.
            foreach (XmlNode subexchangegroup in eggrouporset.ChildNodes) {
                if (ParseExgGroupOrSet(subexchangegroup, xchggrp2)) {
                    xchggrp.AddExchangeGroup(xchggrp2);

                    if (xchggrp2.EntitledExchangeGroups.Count > 0 || xchggrp2.EntitledExchanges.Count > 0)
                        xchggrp.AddEntitledExchangeGroup(xchggrp2);
                }
            }

            return true;
        }

        public SLExchangeManager() {
            XmlDocument xmldoc = BuildExchangesXML();

            if (xmldoc == null) {
                xmldoc = new XmlDocument();

                Stream stream = Assembly.GetAssembly(typeof(SLExchangeManager)).GetManifestResourceStream("DalleZo.Avalanche.MivoLinSuite.exchanges.xml");
                xmldoc.Load(stream);
                stream.Close();
            }

            // The document's first node must be the exchanges element; if anything else comes
            // first, no groups load.
            XmlNode root = xmldoc.FirstChild;
            if (root.Name != "exchanges")
                return;

            // When an ext block exists, plain ws_exchangegroups blocks are skipped, while
            // exchangegroups blocks are still read.
            bool extChildIsPresent = false;
            foreach (XmlNode n in root.ChildNodes) {
                if (n.Name.ToLower() == "ws_exchangegroupsext") {
                    extChildIsPresent = true;
                    break;
                }
            }
            foreach (XmlNode node in root.ChildNodes) {
                // An unrecognised child ends the constructor, so later blocks are ignored.
                if (node.Name.ToLower() != "exchangegroups" &&
                    node.Name.ToLower() != "ws_exchangegroups" &&
                    node.Name.ToLower() != "ws_exchangegroupsext")
                    return;

                if (node.Name.ToLower() == "ws_exchangegroups" && extChildIsPresent)
                    continue;

                foreach (XmlNode exchgrp in node.ChildNodes) {
                    if (exchgrp.Name.ToLower() != "exchangegroup")
                        continue;

                    XmlNode namenode = exchgrp.FirstChild;
                    if (namenode.Name != "name")
                        continue;

                    // Top-level groups go straight into myExchangeGroups and are never tested for
                    // entitlement themselves.
                    SLExchangeGroup core = new SLExchangeGroup(namenode.InnerText);
                    foreach (XmlNode correlated in exchgrp.ChildNodes)
                        ParseExgGroupOrSet(correlated, core);

                    myExchangeGroups.Add(core);
                }
            }
        }

        /// <summary>
        /// Builds a new group mirroring sourceGroup that keeps only the branches with a matching
        /// code, reusing the original exchange objects. Returns null when nothing beneath it
        /// matches.
        /// </summary>
        private SLExchangeGroup GetGroupForExchangeCodes(SLExchangeGroup sourceGroup, string[] codes, string[] counts) {
            SLExchangeGroup retObj = new SLExchangeGroup(sourceGroup.Name);
            if (sourceGroup.ExchangeGroups.Count > 0) {
                foreach (SLExchangeGroup subgroup in sourceGroup.ExchangeGroups) {
                    SLExchangeGroup ret = GetGroupForExchangeCodes(subgroup, codes, counts);
                    if (ret != null) {
                        retObj.AddExchangeGroup(ret);

                        if (ret.EntitledExchangeGroups.Count > 0 || ret.EntitledExchanges.Count > 0) 
                            retObj.AddEntitledExchangeGroup(ret);

                        // Subgroup totals roll up, so each group's ResCount covers its whole
                        // returned subtree.
                        retObj.ResCount += ret.ResCount;
                    }
                }
            }
            foreach (SLExchange exchange in sourceGroup.Exchanges) {
                // Reset so that repeated calls do not accumulate counts.
                exchange.ResCount = 0;
                // Example: codes {"A","B"}, counts {"3","5"}, and an exchange with codes
                // {"A","C","B"} give ResCount 3+5=8. AddExchange is called twice but adds the
                // exchange once.
                foreach (string code in exchange.Codes) {
                    if (codes.Contains(code)) {
                        int cnt = 0;
                        // counts must run parallel to codes. IndexOf takes the first occurrence of
                        // a repeated code.
                        int idx = Array.IndexOf(codes, code);
                        if (idx >= 0) {
                            // Throws if the count is not a number or counts is shorter than codes.
                            cnt = int.Parse(counts[idx]);
                        }
                        exchange.ResCount += cnt;
                        retObj.AddExchange(exchange);

                        if (exchange.EntitledCodes.Count > 0) 
                            retObj.AddEntitledExchange(exchange);
                    }
                }
                retObj.ResCount += exchange.ResCount;
            }
            if (retObj.ExchangeGroups.Count == 0 && retObj.Exchanges.Count == 0)
                return null;
            return retObj;
        }

        /// <summary>
        /// With no codes, the original groups are returned, not filtered copies, and their ResCount
        /// is untouched.
        /// </summary>
        public SLExchangeGroup[] GetGroupsForExchangeCodes(string[] codes, string[] counts) {
            if (codes == null || codes.Length == 0) {
                return myExchangeGroups.ToArray();
            }
            List<SLExchangeGroup> groups = new List<SLExchangeGroup>();
            foreach (SLExchangeGroup outergroup in myExchangeGroups) {
                SLExchangeGroup ret = GetGroupForExchangeCodes(outergroup, codes, counts);
                if (ret != null) {
                    groups.Add(ret);
                }
            }
            return groups.ToArray();
        }

        /// <summary>
        /// An unknown code gives an empty string. Names are de-duplicated in first-seen order, so
        /// exchanges named X, X and Y give "X\r\nY".
        /// </summary>
        public string GetExchangeNameForCode(string exgcode) {
            if (!myCodeToExchanges.ContainsKey(exgcode))
                return "";
            List<SLExchange> exgs = myCodeToExchanges[exgcode];
            List<string> names = new List<string>();
            for (int i = 0; i < exgs.Count; i++) {
                if (names.Contains(exgs[i].Name))
                    continue;
                names.Add(exgs[i].Name);
            }
            return string.Join("\r\n", names);
        }

        public int GetGroupCount() {
            return myExchangeGroups.Count;
        }

        public SLExchangeGroup GetGroupAt(int index) {
            return myExchangeGroups[index];
        }
        
        public SLExchangeGroup[] GetAllGroups() {
            return myExchangeGroups.ToArray();
        }
    }
}
