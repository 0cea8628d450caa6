/*
 * Turns Saveable objects into two strings and back. The hierarchical part is XML written by each
 * Saveable's own Save method, optionally inside one wrapper element. While saving, the Saveables
 * register the objects they share in an id map, and that map's contents are then written as one
 * array by CleanXmlFormatter to form the graph part. DeserializePartially rebuilds only the graph
 * part and returns a reader over the hierarchical XML for the caller to walk. The caller must pass
 * the package to FinishDeserializationOf when done, so the ref-counting selector's counts are
 * decremented.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;
using System.Collections;
using System.IO;
using DalleZo.Utility.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using System.Runtime.Serialization.Formatters.Soap;
using DalleZo.Serialization.CleanXml;

namespace DalleZo.Avalanche.Utility
{
    /// <summary>
    /// The two parts only make sense together. DeserializePartially needs the graph part to rebuild
    /// the shared-object map that the XML was written against.
    /// </summary>
    [Serializable]
    public struct SerializedSaveable
    {
        public readonly string HierarchicalPart;
        public readonly string GraphPart;
        public SerializedSaveable(string hierarchicalPart, string graphPart)
        {
            HierarchicalPart = hierarchicalPart;
            GraphPart = graphPart;
        }
    }
    public class SaveableSerializer
    {
        /// <summary>
        /// The array overloads require a wrapper tag, so all saveables sit inside one element. The
        /// single-saveable overloads pass null, so that saveable's own output is the outermost XML.
        /// </summary>
        public static SerializedSaveable Serialize(Saveable[] saveables, string wrapperTagName, ObjectPathManager pathManager)
        {
        	{
        		DalleZo.Utility.Param.NotNull(wrapperTagName);
        	}
            return InternalSerialize(saveables, wrapperTagName, pathManager);
        }
        public static SerializedSaveable Serialize(Saveable[] saveables, string wrapperTagName)
        {
            // Each call gets a fresh ObjectPathManager, so no path state is shared between
            // serializations.
            return Serialize(saveables, wrapperTagName, new ObjectPathManager());
        }
        public static SerializedSaveable Serialize(Saveable saveable, ObjectPathManager pathManager)
        {
            return InternalSerialize(new Saveable[] { saveable }, null, pathManager);
        }
        public static SerializedSaveable Serialize(Saveable saveable)
        {
            return Serialize(saveable, new ObjectPathManager());
        }
        private static SerializedSaveable InternalSerialize(Saveable[] saveables, string wrapperTagName, ObjectPathManager pathManager)
        {
        	{
        		DalleZo.Utility.Param.ArrayNotNull(saveables);
        	}
            
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(stringWriter);

            // The Saveables fill this map while saving. Save must therefore finish before the map
            // is serialized below, or the graph part would miss objects.
            ObjectToIdAndBackMapImpl sharedObjects = new ObjectToIdAndBackMapImpl();
            
            if (wrapperTagName != null)
            {
                // Save runs inside the block so that all of its output lands within the wrapper
                // element.
                using (new XmlWriteBlock(writer, wrapperTagName))
                {
                    Save(saveables, writer, sharedObjects, pathManager);
                }
            }
            else
            {
                Save(saveables, writer, sharedObjects, pathManager);
            }
            using (MemoryStream memoryStream = new MemoryStream())
            {
                IFormatter graphFormatter = new CleanXmlFormatter();
                {
                    // The read side chains this same selector type under the ref-counted one, so
                    // both directions handle the graph the same way.
                    ISurrogateSelector selector = new NonSerializedEventsSurrogateSelector();    
                    graphFormatter.SurrogateSelector = selector;
                    {
                        IDictionary dict = new Hashtable();
                        // The path manager reaches the formatter through the streaming context
                        // under the key "PathManager". When reading, the context comes from the
                        // caller's dictionary instead.
                        dict["PathManager"] = pathManager;
                        graphFormatter.Context = new StreamingContext(StreamingContextStates.All, dict);
                        graphFormatter.Serialize(memoryStream, sharedObjects.ToArray());
                        {
                        	string hierarchicalPart = stringWriter.ToString();
                        	{
                        		// The bytes are decoded as UTF-8, and DeserializePartially
                        		// re-encodes the string as UTF-8 before reading, so the two sides
                        		// must keep using the same encoding.
                        		string graphPart = System.Text.Encoding.UTF8.GetString(memoryStream.ToArray());
                        		return new SerializedSaveable(hierarchicalPart, graphPart);
                        		}
                        }
                    }    
                }
            }
        }
        private static void Save(Saveable[] saveables, XmlTextWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
        {
            foreach (Saveable saveable in saveables)
            {
                saveable.Save(writer, sharedObjects, pathManager);
            }
        }
        public static DeserializationPackage DeserializePartially(SerializedSaveable data, IDictionary context)
        {
        	{
        		DalleZo.Utility.Param.NotNull(data);
        	}

            IFormatter graphFormatter; 
            // A graph part that was written by SoapFormatter is detected here and still read, with
            // SoapFormatter.
            if (!CleanXmlFormatter.IsSoap(data.GraphPart)) 
                graphFormatter = new CleanXmlFormatter(); 
            else
                graphFormatter = new SoapFormatter() ; 
            
            ISurrogateSelector nonSerializedEvents = new NonSerializedEventsSurrogateSelector();

            // chain selectors  
            RefCountedSurrogateSelector refCountedSelector = new RefCountedSurrogateSelector();
            // Types that the ref-counted selector does not handle fall through to the
            // non-serialized-events selector.
            refCountedSelector.ChainSelector(nonSerializedEvents);

            graphFormatter.SurrogateSelector = refCountedSelector;

            graphFormatter.Context = new StreamingContext(StreamingContextStates.All, context);
            
            XmlTextReader hierarchyPartReader = new XmlTextReader(new StringReader(data.HierarchicalPart));
            // With no resolver, external resources named in the XML are not fetched while reading.
            hierarchyPartReader.XmlResolver = null;
            // The cast relies on the graph being the object array that Serialize wrote from the
            // shared-object map.
            object[] flattenedGraph = (object[])graphFormatter.Deserialize(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data.GraphPart)));
            // The map is rebuilt from the array in the order Serialize wrote it.
            IdToObjectMap sharedObjects = new ObjectToIdAndBackMapImpl(flattenedGraph);
            
            // The reader has not been advanced yet. The caller walks it, then hands this package
            // to FinishDeserializationOf.
            return new DeserializationPackage(hierarchyPartReader, sharedObjects, refCountedSelector);
        }

        public static void FinishDeserializationOf(DeserializationPackage package)
        {
            package.RefCountedSurrogateSelector.DecrementAll();
        }

        /// <summary>
        /// The flag is passed straight to DecrementAll, which decides what it means for each count.
        /// </summary>
        public static void FinishDeserializationOf(DeserializationPackage package, bool onlyRefCountsGT1)
        {
            package.RefCountedSurrogateSelector.DecrementAll(onlyRefCountsGT1);
        }
    }

    /// <summary>
    /// Carries what the caller needs between DeserializePartially and FinishDeserializationOf. The
    /// same package must be passed back, so that the selector whose counts grew during reading is
    /// the one that gets decremented.
    /// </summary>
    public struct DeserializationPackage
    {
        public readonly XmlReader Reader;
        public readonly IdToObjectMap SharedObjects;
        public readonly RefCountedSurrogateSelector RefCountedSurrogateSelector;
        public DeserializationPackage(XmlReader reader, IdToObjectMap sharedObjects, RefCountedSurrogateSelector refCountedSurrogateSelector)
        {
            Reader = reader;
            SharedObjects = sharedObjects;
            RefCountedSurrogateSelector = refCountedSurrogateSelector;
        }
    }
}
