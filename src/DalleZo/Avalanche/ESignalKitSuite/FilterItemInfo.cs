/*
 * Represents one node in a tree of filter entries. Each node keeps a link to its parent, a dotted
 * key, a name, an arbitrary tag and a hit-count text. The depth is derived from the key, and the
 * full dotted name is built by walking the parent links. A static helper turns a facet name into
 * its plural display label.
 */
using System;
using System.Collections.Generic;

namespace DalleZo.Avalanche.ESignalKitSuite
{
    class FilterItemInfo
    {
        public FilterItemInfo Parent;

        public string Key;
        public string Name;
        public object Tag;
        public string Hits;

        public int Level;

        static Dictionary<string, string> ourFacetNameMap;

        /// <summary>
        /// Level counts the dots in the key, minus one more when the key starts with "X". For
        /// example, "a.b.c" gives 2 and "X.a.b" gives 1.
        /// </summary>
        public FilterItemInfo(FilterItemInfo parent, string key, string name, object tag, string hits = "") { Parent = parent; Key = key; Name = name; Tag = tag; Level = key.Split('.').Length - 1 - ((key.StartsWith("X")) ? 1 : 0 ); Hits = hits; }

        /// <summary>
        /// The copy shares Parent and Tag with the original, and its Level is recomputed from Key.
        /// </summary>
        public FilterItemInfo Clone() { return new FilterItemInfo(Parent, Key, Name, Tag, Hits); }


        /// <summary>
        /// Hits "12" on name "Gold" shows as "Gold (12)". An empty Hits shows the name alone.
        /// </summary>
        public string DisplayName { get { return Name + (Hits == "" ? "" : " (" + Hits + ")"); } }
        public string FullName
        {
            get
            {
                // The loop prepends each ancestor's name, so the result reads from the topmost
                // ancestor down to this node.
                FilterItemInfo p = Parent;
                string nm = Name;
                while(p != null)
                {
                    nm = p.Name + "." + nm;
                    p = p.Parent;
                }
                return nm;
            }
        }

        public static string DisplayNameForFacet(string facet) {
            // The map is built on the first call. Lookups lowercase the facet, so "Exchange" and
            // "EXCHANGE" both give "Exchanges".
            if( ourFacetNameMap == null )
            {
                ourFacetNameMap = new Dictionary<string, string>();
                ourFacetNameMap.Add("exchange", "Exchanges");
                ourFacetNameMap.Add("type", "Types");
                ourFacetNameMap.Add("classification", "Classifications");
                ourFacetNameMap.Add("root", "Roots");
                ourFacetNameMap.Add("market", "Markets");
                ourFacetNameMap.Add("year", "Years");
                ourFacetNameMap.Add("month", "Months");
                ourFacetNameMap.Add("parent", "Parents");
                ourFacetNameMap.Add("optiontype", "Option Types");
                ourFacetNameMap.Add("session", "Sessions");
                ourFacetNameMap.Add("location", "Locations");
                ourFacetNameMap.Add("state", "States");
                ourFacetNameMap.Add("country", "Countries");
                ourFacetNameMap.Add("supplier", "Suppliers");
            }
            if(ourFacetNameMap.ContainsKey(facet.ToLowerInvariant()))
                return ourFacetNameMap[facet.ToLowerInvariant()];

            // An unknown facet is capitalized, so "SECTOR" gives "Sector". An empty facet throws
            // at facet[0].
            return facet[0].ToString().ToUpperInvariant() + facet.Substring(1).ToLowerInvariant();
        }
    }
}
