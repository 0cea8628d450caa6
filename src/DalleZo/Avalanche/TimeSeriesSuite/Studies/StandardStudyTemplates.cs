/*
 * Reads a study template collection from Studies.xml in the directory of the assembly that
 * declares this class, and upper-cases every plot name before returning it. Each property read
 * opens and deserializes the file again, so each caller gets its own collection.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    public class StandardStudyTemplates
    {
        /// <summary>
        /// Load the standard study templates
        /// </summary>
        public static StudyTemplateCollection StudyTemplates
        {
            get
            {
                string path = typeof(StandardStudyTemplates).Assembly.Location;
                // For an assembly at bin/x.dll, this resolves to bin/Studies.xml.
                string path2 = Path.Combine(Path.GetDirectoryName(path), "Studies.xml");
                using (Stream stream = File.OpenRead(path2))
                {
                    XmlSerializer reader = new XmlSerializer(typeof(StudyTemplateCollection));
                    StudyTemplateCollection res = (StudyTemplateCollection)reader.Deserialize(stream);
                    // Tidy up plot names
                    foreach (StudyTemplate5 st in res)
                        foreach (PlotDefinition pd in st.Plots)
                            pd.Name = pd.Name.ToUpper();
                    // Returning inside the using block still closes the stream, after the names
                    // have been changed.
                    return res;
                }
            }
        }
    }
}
