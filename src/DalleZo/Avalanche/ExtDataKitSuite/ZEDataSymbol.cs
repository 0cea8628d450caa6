/*
 * Describes an extended-data symbol made of attributes, a data source, a data report and
 * observation mappings, each kept in its own XML node as serialized text. Read parses those nodes,
 * splitting the attribute and mapping text on newlines, and Write joins them back with newlines,
 * so the two must stay in step. The display properties build user-facing text from the parsed
 * parts, and Clone builds new objects for each part.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    using DalleZo.Utility;

    public class ZEDataSymbol : ExtDataSymbolBase
    {
        public ZEDataSymbol(EasyXmlReader rd)
        {
            Read(rd);
        }
        /// <summary>
        /// Leaves every part null until it is assigned.
        /// </summary>
        public ZEDataSymbol()
        {
        }
        public List<ZEDataAttribute> Attributes { get; set; }
        public ZEDataSource DataSource { get; set; }
        public ZEDataReport DataReport { get; set; }
        public List<ZEObservationMapping> ObservationMapping
        {
            get { return myObservationMapping; } set { myObservationMapping = value; } 
        }
        private List<ZEObservationMapping> myObservationMapping;

        public override void Read(EasyXmlReader rd)
        {
            // Name is read with ReadNode, and the other nodes are read with an empty-string
            // default.
            Name = rd.ReadNode("Name");
            Category = rd.SafeReadNode("Category", string.Empty);
            Description = rd.SafeReadNode("Description", string.Empty);

            string attrString = rd.SafeReadNode("Attributes", string.Empty);
            string[] attrLines = attrString.Split('\n');
            if (attrLines.Length > 0)
            {
                // Each line is parsed separately, and lines for which Parse returns null are
                // dropped, unlike the mapping lines below.
                Attributes = attrLines.
                    Select(a => ZEDataAttribute.Parse(a)).
                    Where(a => a != null).
                    ToList();
            }
            else
            {
                Attributes = new List<ZEDataAttribute>();
            }

            string dataSourceString = rd.SafeReadNode("DataSource", string.Empty);
            DataSource = ZEDataSource.Parse(dataSourceString);

            string dataReportString = rd.SafeReadNode("DataReport", string.Empty);
            DataReport = ZEDataReport.Parse(dataReportString);


            string mappingString = rd.SafeReadNode("Mapping", string.Empty);
            string[] mappingLines = mappingString.Split('\n');
            // Every line, including the single empty line from empty text, becomes one entry
            // exactly as Parse returns it.
            ObservationMapping = mappingLines.Select(m => ZEObservationMapping.Parse(m)).ToList();
        }

        public override void Write(EasyXmlWriter wr)
        {
            wr.AddNode("Prefix", ZEPrefix);
            wr.AddNode("Name", Name);
            wr.AddNodeIfNotEmpty("Category", Category);
            wr.AddNodeIfNotEmpty("Description", Description);

            // Attributes are joined with newlines to match the split in Read. With none, an empty
            // string is written.
            string attributes = Attributes != null && Attributes.Count > 0 ?
                Attributes.Select(a => a.ToSerializationString()).Aggregate((a, b) => a + "\n" + b) : string.Empty;
            wr.AddNodeIfNotNull("Attributes", attributes);

            wr.AddNodeIfNotNull("DataSource", DataSource.ToSerializationString());
            wr.AddNodeIfNotNull("DataReport", DataReport.ToSerializationString());
            // ObservationMapping must be non-null and non-empty here, since Aggregate without a
            // seed throws on an empty sequence.
            wr.AddNodeIfNotNull("Mapping", ObservationMapping.Select(o => o.ToSerializationString()).Aggregate((a, b) => a + "\n" + b));
        }

        public override string DisplayName
        {
            // Prefixes the name with ZEPrefix, the same value Write stores in the Prefix node.
            get { return ZEPrefix + Name; }
        }
        public override string DisplayPath
        {
            // Both DataSource and DataReport must be set before this is read.
            get { return string.Format("Data Source: {0}, Data Report: {1}", DataSource.Name, DataReport.Name);  }
        }

        public override string DisplayAttributes
        {
            get
            {
                // Only attributes with at least one value are shown, each as name:first value
                // joined by commas. For example, two such attributes give "A:x, B:y". Attributes
                // must be non-null.
                IEnumerable<ZEDataAttribute> explicitValueAttributes = Attributes.Count > 0 ?
                    Attributes.Where(a => a.AttributeValues != null && a.AttributeValues.Count > 0) : new List<ZEDataAttribute>();

                if (explicitValueAttributes.Count() > 0)
                {
                    return explicitValueAttributes.Select(a => string.Format("{0}:{1}", a.Name, a.AttributeValues.First())).Aggregate((a, b) => a + ", " + b);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        // Creates deep copy
        public ZEDataSymbol Clone()
        {
            // Source and report are rebuilt from their label values, and each observation is
            // cloned into a new mapping, so the copy gets its own lists and part objects. All
            // parts must be non-null.
            return new ZEDataSymbol() 
            { 
                Attributes = Attributes.Select(a => a.Clone()).ToList(),
                Category = Category,
                DataReport = new ZEDataReport(DataReport.ToLabelValue()),
                DataSource = new ZEDataSource(DataSource.ToLabelValue()),
                Description = Description,
                Name = Name,
                ObservationMapping = ObservationMapping.Select(o => new ZEObservationMapping(o.Observation.Clone(), o.FieldName)).ToList(),
            };
        }
    }
}
