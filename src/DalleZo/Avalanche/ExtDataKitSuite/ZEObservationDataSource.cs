/*
 * Builds an observation data source from an XML node, taking the ID from an IdNumber child and the
 * name from an Observation child.
 */
using System.Xml;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public class ZEObservationDataSource : IZEDataSource
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Value is not set here.
        /// </summary>
        internal static ZEObservationDataSource Deserialize(XmlNode dsNode)
        {
            var newDs = new ZEObservationDataSource();
            int tmpInt;

            // Children with other names are ignored, and a repeated name keeps the last one. An
            // IdNumber that does not parse leaves ID at 0.
            foreach (XmlNode node in dsNode.ChildNodes)
            {
                if (node.Name == "IdNumber")
                {
                    if (int.TryParse(node.InnerXml, out tmpInt))
                    {
                        newDs.ID = tmpInt; 
                    }
                }
                else if (node.Name == "Observation")
                {
                    // InnerXml keeps markup and escaped entities as written instead of decoding
                    // them to text.
                    newDs.Name = node.InnerXml;
                }
            }

            return newDs;
        }
    }
}
