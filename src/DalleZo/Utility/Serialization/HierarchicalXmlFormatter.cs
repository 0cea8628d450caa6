/*
 * Writes object graphs as XML and reads them back, walking fields by reflection unless a surrogate
 * or ISerializable takes over. Writing runs BeginWrite, any number of Serialize calls, then
 * EndWrite; when no stream is given, the bytes are kept for ContentAsXml and BeginRead(). Reading
 * runs BeginRead, then Deserialize or DeserializeNode calls, then EndRead. Each element carries
 * type and assembly attributes plus markers such as list, dictionary, namedList, innerBlock,
 * notNull and parentOffset that steer the reader. A parent stack used in both directions turns a
 * reference to an ancestor into a parentOffset, and innerBlock elements nest one formatter's
 * content inside another.
 */
#region namespaces

using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

#endregion

namespace DalleZo.Utility.Serialization
{
    /// <summary>
    /// This is an xml-based serialization library. It is a hacked version of Microsoft's Formatter class.
    /// Notes:
    /// * Objects are not asked to serialize themselves. This class, based on reflective depth of objects
    /// determines how the object should be serialized.
    /// * Primitive types are stored as <Type field="name">Value</Type>
    /// * Arrays are specially catered for since objects must specify their types
    /// * Other structures are represented much like the arrays, but no need to specify its type (for now base type only)
    /// * Nested objects are used for graph serialization, tree representation
    /// * Listings are XML-Element formatted and should be viewable/changeable from regular XML tools
    /// </summary>
    [Serializable()]
    public class HierarchicalXmlFormatter: Formatter, ISerializable
    {
        #region Private variables

        /// <summary>
        /// GetTypeAction picks one of these per type. Skip writes no element at all, Emit writes
        /// the value as text (or hands arrays to EmitArray), and WalkIn writes each field as a
        /// child element. EmitIList and EmitIDictionary are produced only by GetFieldAction.
        /// </summary>
        private enum ESerializationAction { Skip, Emit, WalkIn, EmitIList, EmitIDictionary };

        /// <summary>
        /// UTF-8 with no byte-order mark. The second argument makes the encoding throw on invalid
        /// bytes or characters instead of substituting them, so EncodeString, DecodeString and
        /// ContentAsXml fail on malformed data rather than altering it.
        /// </summary>
        private static readonly Encoding ourEncoding = new UTF8Encoding(false, true);
        /// <summary>
        /// With None, whitespace-only text between elements is dropped, so reader navigation sees
        /// only elements, text and end tags. DeserializeNode switches to All for a single Read so
        /// that a value made only of whitespace is not lost.
        /// </summary>
        private static readonly WhitespaceHandling ourWhitespaceHandling = WhitespaceHandling.None;
        /// <summary>
        /// Indented output with an indentation of zero puts each element on its own line without
        /// leading spaces.
        /// </summary>
        private static readonly Formatting ourXmlFormatting = Formatting.Indented;
        private static readonly int ourIndentation = 0;

        /// <summary>
        /// Objects currently being written or read, innermost last. The writer pushes every
        /// non-null graph before emitting it and pops it afterwards, so the stack always holds the
        /// current ancestry; the reader pushes structures, arrays and attribute-marked lists while
        /// reading their children so that parentOffset values resolve to the same positions.
        /// </summary>
        private ArrayList myParentStack = new ArrayList();
        /// <summary>
        /// Set only in EndWrite, from the internal stream's position just before the writer is
        /// closed.
        /// </summary>
        private long mySavedMemBufferLength = 0;
        /// <summary>
        /// Static, so it counts Serialize calls across every instance, and it is incremented
        /// without locking.
        /// </summary>
        private static long numSerializedObjects = 0;

        private SerializationBinder myBinder;
        private StreamingContext myContext;
        private ISurrogateSelector mySurrogateSelector;

        /// <summary>
        /// Non-null only between BeginWrite and EndWrite; every emit method writes through it.
        /// </summary>
        private XmlTextWriter myXmlWriter = null;
        /// <summary>
        /// True when BeginWrite() created the MemoryStream, which tells EndWrite to copy the bytes
        /// into mySavedMemBuffer.
        /// </summary>
        private bool myInternalWriteStream = false;
        /// <summary>
        /// Holds the output of the last internal write, or whatever ContentAsXml or the
        /// deserialization constructor stored; BeginRead() and GetObjectData read from it.
        /// </summary>
        private byte[] mySavedMemBuffer = null;

        /// <summary>
        /// Non-null only between BeginRead and EndRead; every read method works on it.
        /// </summary>
        private XmlTextReader myXmlReader = null;
        /// <summary>
        /// Kept so Deserialize(Stream) can tell whether it was handed the stream already being
        /// read, and exposed through ReadStream.
        /// </summary>
        private Stream myXmlReaderStream = null;

        /// <summary>
        /// When non-null, BeginWrite opens and EndWrite closes an element of this name around all
        /// output. Null writes bare items, which Serialize(Stream, object) relies on to emit
        /// exactly one top-level element per call.
        /// </summary>
        private string myRootElement;
        /// <summary>
        /// Element name given to values passed to Serialize(object) without a name, including list
        /// items and dictionary entries.
        /// </summary>
        private string myDefaultItemName;

        /// <summary>
        /// Depths of the blocks entered with BeginReadBlock, innermost on top; EndReadBlock pops
        /// them.
        /// </summary>
        private Stack myReadBlockStack = new Stack();

        /// <summary>
        /// Passed into every SerializationInfo built here, for surrogates and ISerializable types
        /// in both directions.
        /// </summary>
        private IFormatterConverter myFormatterConverter = new FormatterConverter();

        #endregion

        #region Class constructors

        /// <summary>
        /// Defaults are a root element named "root", items named "item" and a context with all
        /// states set.
        /// </summary>
        public HierarchicalXmlFormatter()
        {
            myRootElement = "root";
            myDefaultItemName = "item";
            myContext = new StreamingContext(StreamingContextStates.All);
        }

        /// <summary>
        /// Serialization constructor: it restores only the saved bytes stored under "XmlContent".
        /// Nothing is open afterwards, so a caller must still call BeginRead() to read the content.
        /// </summary>
        public HierarchicalXmlFormatter(SerializationInfo info, StreamingContext context) : this()
        {
            // Create a formatter from the saved XML content and insert its node at the formatter's current read location.

            ContentAsXml = (string)info.GetValue("XmlContent", typeof(string));
        }

        #endregion

        #region Test

        // Sample test:
        //<SerializableTest>
        //  <x type="Int32">2</x>
        //  <y type="Int32">3</y>
        //</SerializableTest>
        //<SerializableTest type="SerializableTest" parentOffset="1"/>
        //<SerializableTest>
        //  <x type="Int32">3</x>
        //  <y type="Int32">5</y>
        //</SerializableTest>

        [Serializable()]
        private class SerializableTest
        {
            public int x = 2;
            public int y = 3;
            public SerializableTest()
            {
            }
        }

        static void Test()
        {
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Stores the saved buffer as one string. Only completed internal writes or content set
        /// through ContentAsXml are included; output of a write session still open is not, and an
        /// empty buffer is stored as "".
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            Param.NotNull(info, context);

            // Save the XML content as a serializable member.

            info.AddValue("XmlContent", ContentAsXml, typeof(string));
        }

        #endregion

        #region Formatter abstract member implementations

        /// <summary>
        /// Consulted first by BindToType while reading; when null, or when it returns null,
        /// TypeInfoCache resolves the type.
        /// </summary>
        public override SerializationBinder Binder
        {
            get { return myBinder; }
            [ParametersChecked]
            set
            {   
                myBinder = value;
            }
        }

        /// <summary>
        /// Handed to surrogates, GetObjectData calls and serialization constructors in both
        /// directions.
        /// </summary>
        public override StreamingContext Context
        {
            get { return myContext; }
            set
            {
                myContext = value;
            }
        }

        /// <summary>
        /// When set and it returns a surrogate for a type, that surrogate writes and restores the
        /// type ahead of the ISerializable and reflection paths.
        /// </summary>
        public override ISurrogateSelector SurrogateSelector
        {
            get { return mySurrogateSelector; }
            [ParametersChecked]
            set
            {   mySurrogateSelector = value;   }
        }

        /// <summary>
        /// Read when BeginWrite opens and when EndWrite closes the wrapper element, so it should
        /// not change in between unless the change is intended, as in ExtractFormatter. When
        /// another formatter is serialized, its RootName becomes the element name.
        /// </summary>
        public string RootName
        {
            get { return myRootElement; }
            [ParametersChecked]
            set
            {   myRootElement = value;   }
        }

        public string DefaultItemName
        {
            get { return myDefaultItemName; }
            set { Param.NotNull(value); myDefaultItemName = value; }
        }

        #endregion

        #region Writing xml

        /// <summary>
        /// Writes into the caller's stream. EndWrite closes the XmlTextWriter, which also closes
        /// this stream, and keeps no copy of the bytes.
        /// </summary>
        public void BeginWrite(Stream serializationStream)
        {
            Param.NotNull(serializationStream);

            // Cleared so EndWrite does not treat the caller's stream as the internal MemoryStream.
            myInternalWriteStream = false;

            myXmlWriter = new XmlTextWriter(serializationStream, ourEncoding);

            myXmlWriter.Formatting = ourXmlFormatting;
            myXmlWriter.Indentation = ourIndentation;

            // No XML declaration is written, because only WriteStartElement is called and not
            // WriteStartDocument.
            if (myRootElement != null)
                myXmlWriter.WriteStartElement(myRootElement);
        }

        /// <summary>
        /// Writes into a new MemoryStream owned by this formatter; after EndWrite its bytes are in
        /// mySavedMemBuffer and can be read with BeginRead() or ContentAsXml.
        /// </summary>
        public void BeginWrite()
        {
            MemoryStream serializationStream = new MemoryStream();

            myInternalWriteStream = true;

            myXmlWriter = new XmlTextWriter(serializationStream, ourEncoding);

            myXmlWriter.Formatting = ourXmlFormatting;
            myXmlWriter.Indentation = ourIndentation;

            if (myRootElement != null)
                myXmlWriter.WriteStartElement(myRootElement);
        }

        public void BeginWrite(Stream serializationStream, String rootName)
        {
            Param.NotNull(serializationStream, rootName);
            // The root name stays set for later write sessions too.
            RootName = rootName;
            BeginWrite(serializationStream);
        }

        public void BeginWrite(String rootName)
        {
            Param.NotNull(rootName);
            // As with the stream overload, the root name persists after this session.
            RootName = rootName;
            BeginWrite();
        }

        /// <summary>
        /// Closes the wrapper element when one was opened and ends the session; it must follow a
        /// BeginWrite because myXmlWriter is used without a null check.
        /// </summary>
        public void EndWrite()
        {
            if (myRootElement != null)
                myXmlWriter.WriteEndElement();

            if (myInternalWriteStream)
            {
                // This form of writing to initial empty stream allows writing serialized data to a handle or other
                // device.
                MemoryStream serializationStream = myXmlWriter.BaseStream as MemoryStream;
                // Position must be read before Close, since a closed MemoryStream throws on
                // Position, while ToArray still works after closing.
                mySavedMemBufferLength = serializationStream.Position;
                myXmlWriter.Close();
                mySavedMemBuffer = serializationStream.ToArray();
                myInternalWriteStream = false;
            }
            else
            {
                myXmlWriter.Close();
            }

            // After this WriteStream returns null and any emit call fails until the next
            // BeginWrite.
            myXmlWriter = null;
        }

        // This stream allows the writer to write directly to the serialized data.
        // Good for diagnostics.
        public Stream WriteStream
        {
            // Returns the stream under the active writer, or null outside a write session.
            get
            {
                return (myXmlWriter != null) ? myXmlWriter.BaseStream : null;
            }
        }

        public Stream ReadStream
        {
            get
            {
                // Returns the stream given to BeginRead, or null after EndRead.
                return myXmlReaderStream;
            }
        }

        /// <summary>
        /// Throws on a string the strict UTF-8 encoding cannot encode.
        /// </summary>
        public static byte[] EncodeString(string s)
        {
            Param.NotNull(s);

            return ourEncoding.GetBytes(s);
        }

        /// <summary>
        /// Throws on bytes that are not valid UTF-8, because the encoding was built to throw.
        /// </summary>
        public static string DecodeString(byte[] buff)
        {
            Param.NotNull(buff);

            return ourEncoding.GetString(buff);
        }

        /// <summary>
        /// Appends one object to a stream in two ways. If the stream is the one the active writer
        /// uses, the object is serialized into the current session. Otherwise a temporary formatter
        /// with no root element writes the object, reads back its single element as text and writes
        /// that text as UTF-8, preceded by a newline whenever the stream is past position 0, so
        /// repeated calls produce newline-separated top-level elements for Deserialize(Stream) to
        /// read one at a time.
        /// </summary>
        public override void Serialize(Stream serializationStream, Object graph)
        {
            Param.NotNull(serializationStream);

            // Compared by reference: only the exact stream object behind the active writer counts.
            bool isSameStream = (myXmlWriter != null) && (myXmlWriter.BaseStream == serializationStream);

            if (isSameStream)
            {
                Serialize(graph);
                return;
            }

            HierarchicalXmlFormatter serializer = new HierarchicalXmlFormatter();
            // No wrapper, so the saved content is just the item element that is read back below.
            serializer.RootName = null;
            // The temporary formatter copies binder, context and surrogate selector so types are
            // named and handled the same way as here.
            serializer.Binder = Binder;
            serializer.Context = Context;
            serializer.SurrogateSelector = SurrogateSelector;

            serializer.BeginWrite();
            serializer.Serialize(graph);
            serializer.EndWrite();

            // BeginRead() lands on the item element, since every item has an attribute or is
            // empty, and CurrentNodeAsXml returns that element with its children.
            serializer.BeginRead();
            string contentAsXml = serializer.CurrentNodeAsXml;
            serializer.EndRead();

            if (serializationStream.Position > 0)
            {
                byte[] buff = EncodeString("\n");
                serializationStream.Write(buff, 0, buff.Length);
            }
            
            byte[] data = EncodeString(contentAsXml);
            serializationStream.Write(data, 0, data.Length);

            serializer = null;
        }

        /// <summary>
        /// Dispatches on the kind of value: a NamedValue is written under its own name and marked
        /// namedValue, NamedValues becomes a namedList element, another formatter becomes a block
        /// named after its RootName (or the default item name when that is null), and anything else
        /// is written under the default item name.
        /// </summary>
        [ParametersChecked]
        public void Serialize(Object graph)
        {
            if (graph is NamedValue)
            {
                SerializeNamedValue(graph as NamedValue);
                return;
            }

            if (graph is NamedValues)
            {
                SerializeNamedValues(graph as NamedValues);
                return;
            }

            if (graph is HierarchicalXmlFormatter)
            {
                HierarchicalXmlFormatter formatter = (HierarchicalXmlFormatter)graph;
                string rootName = (formatter.RootName != null) ? formatter.RootName : myDefaultItemName;
                Serialize(graph, rootName, false);
                return;
            }

            Serialize(graph, myDefaultItemName, false);
        }

        private void SerializeNamedValue(NamedValue nv)
        {
            // Passing true adds namedValue="true", which Deserialize checks to return a NamedValue
            // rather than the bare value.
            Serialize(nv.Value, nv.Name, true);
        }

        private void SerializeNamedValues(NamedValues nvs)
        {
            SerializeNamedValues(nvs, nvs.Name);
        }

        /// <summary>
        /// Writes an element with no type attribute and namedList="true", then one child per entry
        /// named by its key; keys therefore become element names. The reader rebuilds the
        /// collection from the child names and values in the same order.
        /// </summary>
        private void SerializeNamedValues(NamedValues nvs, string elementName)
        {
            string[] names = nvs.Names;
            WriteItemStart(elementName, false, null);
            myXmlWriter.WriteAttributeString("namedList", "true");
            foreach (string name in names)
            {
                Serialize(nvs[name], name);
            }

            WriteItemEnd();
        }

        private bool IsNamedValue()
        {
            // Only the attribute's presence counts; its value is not examined.
            return (myXmlReader.GetAttribute("namedValue") != null);
        }

        private bool IsNamedValues()
        {
            return (myXmlReader.GetAttribute("namedList") != null);
        }

        /// <summary>
        /// Returns null unless the current element carries namedValue. The element name becomes the
        /// NamedValue's name and the value is read by DeserializeNode from that same element, which
        /// also has its type attribute.
        /// </summary>
        private NamedValue DeserializeNamedValue()
        {
            if (IsNamedValue() == false)
                return null;

            object val;
            string name;
            Type valType;
            if (DeserializeNode(out val, out name, out valType) == false)
                return null;

            return new NamedValue(name, val);
        }

        /// <summary>
        /// Returns null unless the element is a namedList. An empty element gives an empty
        /// collection named after the element. Otherwise the block is entered, every child becomes
        /// one entry keyed by its element name, and EndReadBlock skips past the end tag even when a
        /// child failed, in which case null is returned.
        /// </summary>
        private NamedValues DeserializeNamedValues()
        {
            if (IsNamedValues() == false)
                return null;

            string name;

            // The reader is moved past the empty element here, because BeginReadBlock would not
            // step into it and no EndReadBlock follows.
            if (myXmlReader.IsEmptyElement)
            {
                name = myXmlReader.Name;
                myXmlReader.Read(); //	Advances to next node
                return new NamedValues(name);
            }

            int blockDepth;
            if (BeginReadBlock(out name, out blockDepth) == false)
                return null;

            NamedValues nvs;

            object[] vals;
            string[] names;
            Type[] types;
            if (DeserializeNodes(out vals, out names, out types) == false)
            {
                nvs = null;
            }
            else
            {
                nvs = new NamedValues(name);
                for (int i = 0; i < vals.Length; i++)
                {
                    nvs.Add(names[i], vals[i]);
                }
            }

            EndReadBlock(blockDepth);

            return nvs;
        }

        /// <summary>
        /// Writes the value under an explicit element name; a null graph becomes an empty untyped
        /// element.
        /// </summary>
        public void Serialize(Object graph, string name)
        {
            Param.NotNull(name);
            Serialize(graph, name, false);
        }

        /// <summary>
        /// Maps a name object pair onto the xml writer.
        /// </summary>
        /// <param name="graph">The object</param>
        /// <param name="name">The name corresponding to the object</param>
        /// <param name="isNamedValue">If true, the formatter needs to look inside for its name.</param>
        void Serialize(Object graph, string name, bool isNamedValue)
        {
            // The runtime type is used, so a value held in a base-typed field is written with its
            // concrete type and read back as that type.
            Type t = (graph == null) ? null : graph.GetType();
            Serialize(graph, name, isNamedValue, t);
        }

        /// <summary>
        /// Copies every top-level item of the other formatter's saved content into the current
        /// write session. The other formatter needs completed saved content, and its reader is
        /// opened and closed in the process.
        /// </summary>
        public void Append(HierarchicalXmlFormatter appendFrom)
        {
            Param.NotNull(appendFrom);
            AppendContentFrom(appendFrom);
        }

        #endregion

        #region Reading xml

        #region General reading methods

        /// <summary>
        /// Opens a reader and moves it to the first element that has attributes or is empty. The
        /// root wrapper, which has neither, is passed over, so the reader stops on the first item:
        /// for "&lt;root&gt;&lt;item type=...&gt;", it stops at item. If no such element exists,
        /// the reader ends at end of input.
        /// </summary>
        public void BeginRead(Stream serializationStream)
        {
            Param.NotNull(serializationStream);
            myXmlReaderStream = serializationStream;
            myXmlReader = new XmlTextReader(myXmlReaderStream);
            myXmlReader.WhitespaceHandling = ourWhitespaceHandling;

            while (true)
            {
                // Move forward until you reach a node with attributes
                if (myXmlReader.Read() == false)
                    return;

                if ((myXmlReader.NodeType == XmlNodeType.Element) && myXmlReader.HasAttributes)
                    break;

                if ((myXmlReader.NodeType == XmlNodeType.Element) && myXmlReader.IsEmptyElement)
                    break;
            }
        }

        /// <summary>
        /// Reads from wherever the stream currently is. Seeking back to the starting position and
        /// discarding the StreamReader's buffer make reading begin exactly there. Unlike BeginRead,
        /// it stops only on elements with attributes, not on empty ones.
        /// </summary>
        void BeginReadSegment(Stream serializationStream)
        {
            myXmlReaderStream = serializationStream;

            long streamStartPos = serializationStream.Position;
            StreamReader sr = new StreamReader(serializationStream);
            myXmlReader = new XmlTextReader(sr);
            myXmlReader.WhitespaceHandling = ourWhitespaceHandling;
            sr.BaseStream.Seek(streamStartPos, SeekOrigin.Begin);
            sr.DiscardBufferedData();

            while (true)
            {
                // Move forward until you reach a node with attributes
                if (myXmlReader.Read() == false)
                    return;

                if ((myXmlReader.NodeType == XmlNodeType.Element) && myXmlReader.HasAttributes)
                    break;
            }
        }

        public void BeginRead(string contentAsXml)
        {
            Param.NotNull(contentAsXml);
            // Replaces the saved buffer, so ContentAsXml and later BeginRead() calls see this
            // text.
            ContentAsXml = contentAsXml;
            BeginRead();
        }

        public void BeginRead()
        {
            // Needs saved content from an internal write, ContentAsXml or the deserialization
            // constructor; with nothing saved, the MemoryStream constructor throws.
            MemoryStream serializationStream = new MemoryStream(mySavedMemBuffer);
            BeginRead(serializationStream);
        }

        public void EndRead()
        {
            // Closing the XmlTextReader also closes the stream it reads from; a BeginRead must
            // precede this call.
            myXmlReader.Close();
            myXmlReader = null;
            myXmlReaderStream = null;
        }

        #endregion

        #region Deserialization/Extraction methods

        /// <summary>
        /// Counterpart of Serialize(Stream, object). When the stream is the one already being read,
        /// this continues from the current position. Otherwise XmlNodeExtractor extracts XML text
        /// from the stream, and a temporary formatter with the same binder, context and surrogate
        /// selector reads one value from it; no text gives null.
        /// </summary>
        public override object Deserialize(Stream serializationStream)
        {
            Param.NotNull(serializationStream);

            bool isSameStream = (myXmlReader != null) && (myXmlReaderStream == serializationStream);

            if (isSameStream)
            {
                return Deserialize();
            }

            string xmlContent = XmlNodeExtractor.ExtractXmlNodeAsString(serializationStream);

            if (xmlContent == null)
                return null;

            HierarchicalXmlFormatter deserializer = new HierarchicalXmlFormatter();
            deserializer.Binder = Binder;
            deserializer.Context = Context;
            deserializer.SurrogateSelector = SurrogateSelector;
            deserializer.BeginRead(xmlContent);
            object serializedObject = deserializer.Deserialize();
            deserializer.EndRead();

            return serializedObject;
        }

        /// <summary>
        /// Reads one value at the current element and leaves the reader after it. Clearing the
        /// parent stack first limits parentOffset references to ancestors within this value. The
        /// namedValue check comes before namedList, and both come before the general path, which
        /// returns only the value.
        /// </summary>
        public object Deserialize()
        {
            if ((myXmlReader.NodeType != XmlNodeType.Element))
                return null;

            myParentStack.Clear();

            if (IsNamedValue())
                return DeserializeNamedValue();

            if (IsNamedValues())
                return DeserializeNamedValues();

            object val;
            string name;
            Type t;
            if (DeserializeNode(out val, out name, out t) == false)
                return null;

            return val;
        }

        /// <summary>
        /// Reads the element under the reader into val, its element name and bound type, and
        /// normally leaves the reader just after the element. Checks run in a fixed order: named
        /// list, inner block, parentOffset reference, null, type binding, list, dictionary,
        /// delegate, empty element, array, text value and nested structure. A false return means
        /// this element failed, but the reader has moved past it on every path that skips it.
        /// </summary>
        public bool DeserializeNode(out object val, out string name, out Type t)
        {
            int nodeDepth = myXmlReader.Depth;

            val = null;
            name = null;
            t = null;

            // It is a special formatter-based structure. BeginReadBlock() will
            // check to make sure that we have an explcitly marked node.
            //
            if (IsInnerNamedValuesNode)
            {
                NamedValues nvs = DeserializeNamedValues();
                val = nvs;
                name = nvs.Name;
                t = nvs.GetType();
                return true;
            }

            if (IsInnerBlockNode)
            {
                // The type reported is this formatter's own type, since the value is a new
                // formatter.
                t = GetType(); // qua a formatter

                HierarchicalXmlFormatter f;
                ExtractFormatter(out f, out name);

                val = f;
                return true;
            }

            string typeName = myXmlReader.GetAttribute("type");
            string assemblyName = myXmlReader.GetAttribute("assembly");
            string parentOffset = myXmlReader.GetAttribute("parentOffset");
            string isNotNull = myXmlReader.GetAttribute("notNull");
            bool isList = myXmlReader.GetAttribute("list") != null;
            bool isDict = myXmlReader.GetAttribute("dictionary") != null;

            name = myXmlReader.Name;

            // Resolves a reference written by EmitParentReference. Both sides count from the top
            // of the stack: with [A, B] and offset 2, index 0 gives A. An object being read is
            // pushed before its fields are set, so the reference may point at an instance that is
            // still only partly populated.
            if (parentOffset != null)
            {
                // We are referring to an existing object (pointer to object)
                int offsetToParent = Int32.Parse(parentOffset, CultureInfo.InvariantCulture);
                int parentIndex = myParentStack.Count - offsetToParent;
                val = myParentStack[parentIndex];
                myXmlReader.Read(); //	Advances to next node
                return true;
            }

            // An untyped empty element is how EmitNullItem writes null; val stays null, name is
            // set and t stays null.
            if (typeName == null && myXmlReader.IsEmptyElement)
            {
                //  This means that the object is the null object
                SkipNodeWithDepth(nodeDepth);
                return true;
            }

            t = BindToType(assemblyName, typeName);

            // An unknown type makes the whole subtree be skipped and the element reported as
            // failed.
            if (t == null)
            {
                SkipNodeWithDepth(nodeDepth);
                return false;
            }

            if (isList)
            {
                val = DeserializeIList(t);
                return val != null;
            }

            if (isDict)
            {
                val = DeserializeIDictionary(t);
                return val != null;
            }

            // Delegates are not restored: the element is skipped and the value stays null, which
            // still counts as success.
            if (t.IsSubclassOf(typeof(Delegate)))
            {
                SkipNodeWithDepth(nodeDepth);
                return true;
            }

            // Typed empty elements come from values with nothing to write. notNull marks an empty
            // string, an ISerializable with no members and an empty array; without it the value
            // stays null.
            if (myXmlReader.IsEmptyElement)
            {
                //  This means that the object is from an external source and
                //  we weren't able to deserialize it
                if (isNotNull != null)
                {
                    if (t == typeof(string))
                    {
                        val = "";
                    }
                    else if (t.GetInterface("ISerializable") != null)
                    {
                        // The instance is created without running a constructor, then its
                        // serialization constructor runs with an empty SerializationInfo; if none
                        // is found the value becomes null.
                        val = CreateEmptyInstanceOf(t);

                        if (PopulateFields(val, t, new object[] { }, new string[] { }, new Type[] { }) == false)
                        {
                            val = null;
                        }
                    }
                    else if (t.IsArray)
                    {
                        // DeserializeArray reads the bounds and moves past the empty element
                        // itself, so no further Read is needed here.
                        return DeserializeArray(out val, t);
                    }
                }

                myXmlReader.Read();
                return true;
            }

            // Array contents are read item by item in index order by DeserializeArray.
            if (t.IsArray)
            {
                return DeserializeArray(out val, t);
            }
            else
            {
                object[] fldVals;
                string[] fldNames;
                Type[] fldTypes;

                // Whitespace handling is raised only for this one Read so that a value made only
                // of spaces arrives as a Whitespace node instead of vanishing; it is restored at
                // once so formatting between child elements stays invisible.
                myXmlReader.WhitespaceHandling = WhitespaceHandling.All;
                myXmlReader.Read();
                myXmlReader.WhitespaceHandling = ourWhitespaceHandling;

                // If we have a space, set the val to it (once).  If the next token is the end element,
                // then we already have set the value.  Otherwise set it as a space

                string valStr;

                // A whitespace node counts as the value only if the end tag follows; for example,
                // a string of three spaces reads back as three spaces. If an element follows
                // instead, the whitespace was line formatting and is ignored.
                if (myXmlReader.NodeType == XmlNodeType.Whitespace)
                {
                    valStr = myXmlReader.Value;
                    myXmlReader.Read();
                }
                else
                {
                    valStr = "";
                }

                // move the reader to next and check that this is an end element
                if (myXmlReader.NodeType == XmlNodeType.EndElement)
                {
                    string valString = valStr;

                    val = Parse(t, valString);
                    myXmlReader.Read();
                    return true;
                }
                else if (myXmlReader.NodeType == XmlNodeType.Text)
                {
                    string valString = myXmlReader.Value;

                    val = Parse(t, valString);
                    myXmlReader.Read();
                    myXmlReader.Read();
                    return true;
                }
                else if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    // It is not a primitive type, so we create it and treat as structure
                    val = CreateEmptyInstanceOf(t);

                    if (val == null)
                    {
                        Debug.Assert(false, "Cannot create and empty instance of : " + t.FullName);
                        SkipNodeWithDepth(nodeDepth);
                        return false;
                    }

                    myParentStack.Add(val);
                    bool successfulRead = DeserializeNodes(out fldVals, out fldNames, out fldTypes);
                    myParentStack.RemoveAt(myParentStack.Count - 1);

                    SkipNodeWithDepth(nodeDepth);

                    if (successfulRead == false)
                    {
                        Debug.Assert(false, "Failed read.  Unable to deserialize structure.");
                        return false;
                    }

                    if (PopulateFields(val, t, fldVals, fldNames, fldTypes) == false)
                    {
                        Debug.Assert(false, "Failed populate fields");
                        return false;
                    }

                    // The callback fires as soon as this object's fields are set, before its
                    // parent is finished, and receives this formatter as sender.
                    IDeserializationCallback deserializationCallback = val as IDeserializationCallback;
                    if (deserializationCallback != null)
                        deserializationCallback.OnDeserialization(this);

                    return true;
                }
                else
                {
                    Debug.Assert(false);
                    return false;
                }
            }
        }

        /// <summary>
        /// Skips the element under the reader together with its subtree.
        /// </summary>
        public void SkipNode()
        {
            SkipNodeWithDepth(myXmlReader.Depth);
        }

        /// <summary>
        /// Moves the reader past the element at nodeDepth. Example: on a start tag at depth 1 with
        /// children, the first Read enters depth 2, the loop runs until the reader is back at depth
        /// 1 on the end tag, and the final Read passes it. For an empty element only the first Read
        /// is needed; a reader already on the end tag uses only the last step.
        /// </summary>
        private void SkipNodeWithDepth(int nodeDepth)
        {
            if (myXmlReader.Depth == nodeDepth && myXmlReader.NodeType == XmlNodeType.Element)
                myXmlReader.Read();

            while (myXmlReader.Depth > nodeDepth)
                myXmlReader.Read();

            if (myXmlReader.Depth == nodeDepth && myXmlReader.NodeType == XmlNodeType.EndElement)
                myXmlReader.Read();
        }

        /// <summary>
        /// Returns only the values; whether every child succeeded is not reported.
        /// </summary>
        public object[] DeserializeNodes()
        {
            object[] vals;
            string[] names;
            Type[] types;

            DeserializeNodes(out vals, out names, out types);

            return vals;
        }

        /// <summary>
        /// Reads consecutive sibling elements until the reader stops on an element, that is, at the
        /// parent's end tag or end of input. A failed child still adds an entry with its null value
        /// so the three arrays stay the same length and keep positions aligned; any failure makes
        /// the result false.
        /// </summary>
        public bool DeserializeNodes(out object[] vals, out string[] names, out Type[] types)
        {
            // All nodes MUST successfully deserialize

            bool successfulRead = true;

            vals = null;
            names = null;
            types = null;

            ArrayList valList = new ArrayList();
            ArrayList nameList = new ArrayList();
            ArrayList typeList = new ArrayList();

            while (myXmlReader.NodeType == XmlNodeType.Element)
            {
                object val;
                string name;
                Type t;
                if (DeserializeNode(out val, out name, out t) == false)
                    successfulRead = false;

                valList.Add(val);
                nameList.Add(name);
                typeList.Add(t);
            }

            vals = valList.ToArray();
            names = (string[])nameList.ToArray(typeof(string));
            types = (Type[])typeList.ToArray(typeof(Type));

            return successfulRead;
        }

        #endregion Deserialization/Extraction methods

        #region Content Extraction

        /// <summary>
        /// Works only on an innerBlock or namedList element. The block's inner XML is copied raw
        /// into a new formatter inside its default root element, and setting RootName after
        /// BeginWrite keeps the block name for re-serialization while EndWrite still closes the
        /// element it opened.
        /// </summary>
        public bool ExtractFormatter(out HierarchicalXmlFormatter formatter, out string name)
        {
            if (IsInnerBlockNode == false)
            {
                formatter = null;
                name = null;
                return false;
            }

            name = myXmlReader.Name;

            formatter = new HierarchicalXmlFormatter();
            formatter.BeginWrite();
            // ReadInnerXml consumes the whole block, so this reader ends up on the node after the
            // block's end tag.
            formatter.myXmlWriter.WriteRaw(CurrentBlockAsXml);
            formatter.RootName = name;
            formatter.EndWrite();

            return true;
        }

        /// <summary>
        /// Returns null when the reader is not on a block; the name is discarded.
        /// </summary>
        public HierarchicalXmlFormatter ExtractFormatter()
        {
            HierarchicalXmlFormatter formatter;
            string name;
            
            ExtractFormatter(out formatter, out name);
            return formatter;
        }

        public string CurrentNodeAsXml
        {
            get
            {
                // Reading the outer XML moves the reader past the element, so a second call
                // returns the next one.
                return myXmlReader.ReadOuterXml();
            }
        }

        public string CurrentBlockAsXml
        {
            get
            {
                // Returns only the element's children as text, and also moves the reader past the
                // element.
                return myXmlReader.ReadInnerXml();
            }
        }

        public string ContentAsXml
        {
            get
            {
                // Empty string when nothing has been saved.
                return (mySavedMemBuffer == null) ? "" : DecodeString(mySavedMemBuffer);
            }
            set
            {
                Param.NotNull(value);
                mySavedMemBuffer = EncodeString(value);
            }
        }

        public string PeekNodeName()
        {
            // Looks at the name without moving the reader; null means the reader is on an end tag
            // or past the last item.
            return IsElementNode ? myXmlReader.Name : null;
        }

        [ParametersChecked]
        public bool IsNextNodeName(string nodeName)
        {
            return PeekNodeName() == nodeName;
        }

        /// <summary>
        /// WriteNode copies the current element with its subtree and moves the source reader past
        /// it, so repeated calls walk sibling items until the source reaches the wrapper's end tag.
        /// </summary>
        private bool AppendCurrentNodeFrom(HierarchicalXmlFormatter appendFrom)
        {
            if (appendFrom.IsElementNode == false)
                return false;

            myXmlWriter.WriteNode(appendFrom.myXmlReader, true);
            return true;
        }

        private void AppendContentFrom(HierarchicalXmlFormatter appendFrom)
        {
            // BeginRead skips the source's root wrapper, so only its items are copied, never the
            // wrapper itself.
            appendFrom.BeginRead();

            while (AppendCurrentNodeFrom(appendFrom))
                ;

            appendFrom.EndRead();
        }

        #endregion

        #region Block handling actions

        /// <summary>
        /// Opens an element marked innerBlock. It must be paired with EndWriteBlock, and the
        /// content written in between can be read back with BeginReadBlock or pulled out whole with
        /// ExtractFormatter.
        /// </summary>
        public void BeginWriteBlock(string blockName)
        {
            Param.NotNull(blockName);
            myXmlWriter.WriteStartElement(blockName);
            myXmlWriter.WriteAttributeString("innerBlock", "true");
        }

        public void EndWriteBlock()
        {
            myXmlWriter.WriteEndElement();
        }

        int PeekCurrentReadBlockDepth()
        {
            // -1 means no block is open, which EndReadBlock treats as nothing to close.
            if (myReadBlockStack.Count == 0)
                return -1;

            return (int)myReadBlockStack.Peek();
        }

        /// <summary>
        /// Causes the reader to enter a block, returning the name of the object in the block and its depth.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        public bool BeginReadBlock(out string name, out int depth)
        {
            // Only innerBlock or namedList elements count as blocks. The depth is recorded before
            // stepping inside, and an empty block is not entered, so EndReadBlock's skip later
            // moves past the empty element itself.
            if (IsInnerBlockNode == false)
            {
                name = null;
                depth = -1;
                return false;
            }

            name = myXmlReader.Name;
            depth = myXmlReader.Depth;
            myReadBlockStack.Push(depth);

            if (myXmlReader.IsEmptyElement == false)
                myXmlReader.Read();

            return true;
        }

        public int BeginReadBlock()
        {
            string name;
            int depth;
            // Returns the block's depth, or -1 when the reader is not on a block.
            return BeginReadBlock(out name, out depth) ? depth : -1;
        }

        /// <summary>
        /// Skips whatever is left of the innermost block, including its end tag, and pops it.
        /// Example: a block at depth 1 whose reader sits on an unread child at depth 2 is read
        /// forward to the end tag at depth 1, which is then passed.
        /// </summary>
        public bool EndReadBlock()
        {
            int blockDepth = PeekCurrentReadBlockDepth();

            if (blockDepth >= 0)
            {
                SkipNodeWithDepth(blockDepth);
                myReadBlockStack.Pop();
                return true;
            }

            return false;
        }

        public void EndReadBlock(int depth)
        {
            // Closes every open block at or below the given depth, innermost first: with blocks at
            // depths 1 and 3 open, a call with 1 closes 3 and then 1.
            while (PeekCurrentReadBlockDepth() >= depth)
                EndReadBlock();
        }

        /// <summary>
        /// Wraps the other formatter's items in an innerBlock element, which a reader later turns
        /// back into a formatter.
        /// </summary>
        private void InsertContentFrom(HierarchicalXmlFormatter appendFrom, string name)
        {
            BeginWriteBlock(name);
            AppendContentFrom(appendFrom);
            EndWriteBlock();
        }

        private bool IsElementNode
        {
            get
            {
                return myXmlReader.NodeType == XmlNodeType.Element;
            }
        }

        /// <summary>
        /// namedList elements count as blocks too, so BeginReadBlock and ExtractFormatter accept
        /// NamedValues; DeserializeNode tests for namedList first so these are read as NamedValues
        /// rather than formatters.
        /// </summary>
        private bool IsInnerBlockNode
        {
            get
            {
                if (!IsElementNode)
                    return false;

                string isInnerBlock = myXmlReader.GetAttribute("innerBlock");
                bool innerBlock = (isInnerBlock != null);

                string isNamedList = myXmlReader.GetAttribute("namedList");
                bool namedList = (isNamedList != null);

                return innerBlock || namedList;
            }
        }

        private bool IsInnerNamedValuesNode
        {
            get
            {
                if (!IsElementNode)
                    return false;

                string isNamedList = myXmlReader.GetAttribute("namedList");
                bool namedList = (isNamedList != null);

                return namedList;
            }
        }

        #endregion Block handling actions

        #endregion Reading xml

        #region Private helper methods

        #region Writing methods

        /// <summary>
        /// Rejects null, empty and space-containing names; other characters are not checked.
        /// </summary>
        private bool checkItemName(string name)
        {
            if (name == null) return false;
            if (name.Length == 0) return false;
            if (name.IndexOf(' ') >= 0) return false;
            return true;
        }

        /// <summary>
        /// Maps a name object pair onto the xml writer.
        /// </summary>
        /// <param name="graph">The object</param>
        /// <param name="name">The name corresponding to the object</param>
        /// <param name="isNamedValue">If true, the formatter needs to look inside for its name.</param>
        /// <param name="t">The type of the object as specified in the assembly</param>
        private void Serialize(Object graph, string name, bool isNamedValue, Type t)
        {
            // Shared static counter, incremented once per call, including nested calls for fields
            // and items.
            numSerializedObjects++;

            if (graph == null)
            {
                EmitNullItem(name, isNamedValue);
            }
            else if (myParentStack.Contains(graph))
            {
                int parentIndex = myParentStack.IndexOf(graph);
                int offsetToParent = myParentStack.Count - parentIndex;

                EmitParentReference(name, isNamedValue, offsetToParent);
            }
            else
            {
                // Pushed before any child is written. Dispatch order: NamedValues, another
                // formatter, delegates (written as null), types carrying SerializeAsIList, then
                // SerializeAsIDictionary, then a surrogate, then ISerializable, and finally the
                // type action. The attribute checks therefore take precedence over surrogates, and
                // surrogates over ISerializable.
                myParentStack.Add(graph);

                if (t == typeof(NamedValues))
                {
                    SerializeNamedValues(graph as NamedValues, name);
                }
                else if (t == this.GetType())
                {
                    InsertContentFrom(graph as HierarchicalXmlFormatter, name);
                }
                else if (t.IsSubclassOf(typeof(Delegate)))
                {
                    // Delegates become untyped empty elements, which read back as null.
                    EmitNullItem(name, isNamedValue);
                }
                else if (TypeHasAttribute(t, typeof(SerializeAsIList)))
                {
                    IList list = graph as IList;
                    EmitIList(list, name, isNamedValue, t);
                }
                else if (TypeHasAttribute(t, typeof(SerializeAsIDictionary)))
                {
                    IDictionary dict = graph as IDictionary;
                    EmitIDictionary(dict, name, isNamedValue, t);
                }
                else if (HasSurrogate(t))
                {
                    EmitItemUsingSurrogate(graph, name, isNamedValue, t);
                }
                else if (graph is ISerializable)
                {
                    EmitISerializable(graph, name, isNamedValue, t);
                }
                else
                {
                    ESerializationAction action = GetTypeAction(t);

                    switch (action)
                    {
                        // Skip writes no element at all, so on reading the field is absent and
                        // keeps the zeroed default of an uninitialized object.
                        case ESerializationAction.Skip: break;
                        case ESerializationAction.Emit: EmitItem(graph, name, isNamedValue, t); break;
                        case ESerializationAction.WalkIn: EmitWalkIntoItem(graph, name, isNamedValue, t); break;
                        default: break;
                    }
                }

                // Popping after each value keeps the stack to the current ancestry, so objects
                // shared between siblings are written in full each time rather than as references.
                myParentStack.RemoveAt(myParentStack.Count - 1);
            }
        }

        /// <summary>
        /// An empty element with no type attribute, the form DeserializeNode reads as null.
        /// </summary>
        private void EmitNullItem(string name, bool isNamedValue)
        {
            WriteItemStart(name, isNamedValue, null);
            WriteItemEnd();
        }

        /// <summary>
        /// The offset counts back from the top of the parent stack; the element has no type
        /// attribute.
        /// </summary>
        private void EmitParentReference(string name, bool isNamedValue, int offsetToParent)
        {
            WriteItemStart(name, isNamedValue, null);
            myXmlWriter.WriteAttributeString("parentOffset", offsetToParent.ToString());
            WriteItemEnd();
        }

        private void EmitSerializationInfo(SerializationInfo info)
        {
            // With no members, notNull is written so the reader still creates the instance instead
            // of reading the empty element as null.
            if (info.MemberCount == 0)
            {
                myXmlWriter.WriteAttributeString("notNull", "true");
                return;
            }

            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            enumerator.Reset();
            // Each entry becomes a child element named after the entry and goes through full
            // dispatch with its runtime type, so entry names must be usable as element names.
            while (enumerator.MoveNext())
            {
                SerializationEntry entry = enumerator.Current;
                Serialize(entry.Value, entry.Name);
            }
        }

        /// <summary>
        /// The surrogate fills a SerializationInfo whose entries become child elements. On reading,
        /// PopulateFields hands the same names and values back to the surrogate's SetObjectData.
        /// </summary>
        private void EmitItemUsingSurrogate(object item, string name, bool isNamedValue, Type t)
        {
            WriteItemStart(name, isNamedValue, t);

            ISurrogateSelector selector;
            ISerializationSurrogate surrogate;

            // Surrogate
            if (GetSurrogate(t, out selector, out surrogate))
            {
                SerializationInfo info = new SerializationInfo(t, myFormatterConverter);
                surrogate.GetObjectData(item, info, myContext);
                EmitSerializationInfo(info);
            }

            WriteItemEnd();
        }

        /// <summary>
        /// The object's own GetObjectData supplies the entries. On reading, the serialization
        /// constructor found on the type or one of its bases rebuilds the object from them.
        /// </summary>
        private void EmitISerializable(object item, string name, bool isNamedValue, Type t)
        {
            WriteItemStart(name, isNamedValue, t);

            ISerializable serializable = item as ISerializable;
            SerializationInfo info = new SerializationInfo(t, myFormatterConverter);
            serializable.GetObjectData(info, myContext);
            EmitSerializationInfo(info);

            WriteItemEnd();
        }

        /// <summary>
        /// Marks the element with list="true" and writes each item under the default item name, or
        /// under its own name for a NamedValue. Item element names are ignored on reading; only
        /// their order matters.
        /// </summary>
        private void EmitIList(IList list, string name, bool isNamedValue, Type t)
        {
            WriteItemStart(name, isNamedValue, t);
            myXmlWriter.WriteAttributeString("list", "true");

            foreach (object o in list)
            {
                Serialize(o);
            }

            WriteItemEnd();
        }

        /// <summary>
        /// An empty element means no items and is simply passed. Otherwise all children are read
        /// and added through a public Add(object) on the list's own type, falling back to
        /// IList.Add; failed children are added as null. The final Read passes the list's end tag.
        /// </summary>
        void PopulateIList(IList list)
        {
            if (myXmlReader.IsEmptyElement)
            {
                myXmlReader.Read();
                return;
            }

            myXmlReader.Read();

            object[] items = DeserializeNodes();

            Type t = list.GetType();
            // Only a public Add taking exactly object matches; for a list with another element
            // type the IList.Add interface method is used instead.
            MethodInfo addMethod = t.GetMethod("Add", new Type[] { typeof(object) });
            if (addMethod == null)
                addMethod = typeof(IList).GetMethod("Add");

            if (addMethod != null)
            {
                foreach (object o in items)
                {
                    addMethod.Invoke(list, new object[] { o });
                }
            }

            myXmlReader.Read();
        }

        /// <summary>
        /// Needs a public parameterless constructor. The list is pushed onto the parent stack only
        /// when its type carries SerializeAsIList, matching the writer, which pushes lists reached
        /// through Serialize but not fields written directly by EmitWalkIntoItem.
        /// </summary>
        IList DeserializeIList(Type t)
        {
            ConstructorInfo constructor = t.GetConstructor(Type.EmptyTypes);
            object instance = constructor.Invoke(null);
            IList list = instance as IList;
            bool isOnParentStack = TypeHasAttribute(t, typeof(SerializeAsIList));
            if (isOnParentStack)
                myParentStack.Add(list);
            PopulateIList(list);
            if (isOnParentStack)
                myParentStack.RemoveAt(myParentStack.Count - 1);
            return list;
        }

        /// <summary>
        /// Marks the element with dictionary="true"; each entry is written as a DictionaryEntry, so
        /// its Key and Value are walked as fields under the default item name.
        /// </summary>
        private void EmitIDictionary(IDictionary dict, string name, bool isNamedValue, Type t)
        {
            WriteItemStart(name, isNamedValue, t);
            myXmlWriter.WriteAttributeString("dictionary", "true");

            foreach (DictionaryEntry kvPair in dict)
            {
                Serialize(kvPair);
            }

            WriteItemEnd();
        }

        /// <summary>
        /// Each child must read back as a DictionaryEntry and is added through a public Add(object,
        /// object), falling back to IDictionary.Add. The final Read passes the dictionary's end
        /// tag.
        /// </summary>
        void PopulateIDictionary(IDictionary dict)
        {
            if (myXmlReader.IsEmptyElement)
            {
                myXmlReader.Read();
                return;
            }

            myXmlReader.Read();

            object[] items = DeserializeNodes();

            Type t = dict.GetType();
            MethodInfo addMethod = t.GetMethod("Add", new Type[] { typeof(object), typeof(object) });
            if (addMethod == null)
                addMethod = typeof(IDictionary).GetMethod("Add");

            if (addMethod != null)
            {
                foreach (object o in items)
                {
                    DictionaryEntry kvPair = (DictionaryEntry)o;
                    addMethod.Invoke(dict, new object[] { kvPair.Key, kvPair.Value });
                }
            }

            myXmlReader.Read();
        }

        /// <summary>
        /// Needs a public parameterless constructor; unlike lists, the dictionary is not put on the
        /// parent stack.
        /// </summary>
        IDictionary DeserializeIDictionary(Type t)
        {
            ConstructorInfo constructor = t.GetConstructor(Type.EmptyTypes);
            object instance = constructor.Invoke(null);
            IDictionary dict = instance as IDictionary;
            PopulateIDictionary(dict);
            return dict;
        }

        private void EmitItem(object item, string name, bool isNamedValue, Type t)
        {
            // Arrays are written item by item by EmitArray.
            if (t != null && t.IsArray)
            {
                EmitArray(item, name, isNamedValue, t);
                return;
            }

            // A Color is stored as its ARGB value in hex: opaque red has ToArgb -65536, written
            // "ffff0000", and Parse reads it back with HexNumber as the same negative int.
            if (t == typeof(Color))
            {
                WriteItemStart(name, isNamedValue, t);
                WriteItemValue(((Color)item).ToArgb().
                    ToString("x", CultureInfo.InvariantCulture));
                WriteItemEnd();
                return;
            }

            WriteItemStart(name, isNamedValue, t);

            // IFormattable values are written with the invariant culture so numbers read back the
            // same on any machine; enums format to their names. Text that formats to "" is written
            // as notNull instead.
            if (item != null)
            {
                if (item is IFormattable)
                {
                    WriteItemValue(((IFormattable)item).ToString(null, CultureInfo.InvariantCulture));
                }
                else
                {
                    WriteItemValue(item.ToString());
                }
            }

            WriteItemEnd();
        }

        /// <summary>
        /// Returns false when any dimension is empty, for example lower bound 0 and upper bound -1.
        /// The lower bounds are cloned so advancing the index never changes them.
        /// </summary>
        private bool getFirstIndexArray(int[] lowerBound, int[] upperBound,
            out int[] indexArray)
        {
            for (int i = 0; i < lowerBound.Length; i++)
            {
                if (lowerBound[i] > upperBound[i])
                {
                    indexArray = null;
                    return false;
                }
            }

            indexArray = (int[])lowerBound.Clone();
            return true;
        }

        /// <summary>
        /// Modifies indecArray to have the value of the next array index.<br />
        /// If it returns true, then indexArray is valid.
        /// </summary>
        /// <param name="lowerBound"></param>
        /// <param name="upperBound"></param>
        /// <param name="indexArray"></param>
        /// <returns></returns> 
        private bool getNextIndexArray(int[] lowerBound, int[] upperBound,
            ref int[] indexArray)
        {
            // Advances like an odometer, last dimension fastest. With bounds [0..1, 0..2] it goes
            // (0,0), (0,1), (0,2), (1,0) and onward, and after (1,2) every position wraps and
            // false is returned. Writer and reader both use this order, so item positions are
            // implied by order.
            for (int i = lowerBound.Length - 1; i >= 0; i--)
            {
                indexArray[i]++;

                if (indexArray[i] <= upperBound[i])
                    return true;

                indexArray[i] = lowerBound[i];
            }

            return false;
        }

        /// <summary>
        /// Writes rank only when it is not 1, and for each dimension an ub attribute plus an lb
        /// attribute when the lower bound is not zero; with several dimensions these get suffixes.
        /// Example: int[2,3] gives rank="2", ub_0="1" and ub_1="2", and items named item_0_0 to
        /// item_1_2.
        /// </summary>
        private void EmitArray(object item, string name, bool isNamedValue, Type t)
        {
            WriteItemStart(name, isNamedValue, t);

            Array ary = item as Array;

            if (ary.Rank != 1)
            {
                myXmlWriter.WriteAttributeString("rank", ary.Rank.ToString());
            }

            int[] lowerBound = new int[ary.Rank];
            int[] upperBound = new int[ary.Rank];

            for (int i = 0; i < ary.Rank; i++)
            {
                lowerBound[i] = ary.GetLowerBound(i);
                upperBound[i] = ary.GetUpperBound(i);

                string sfx = (ary.Rank == 1) ? "" : "_" + i;

                if (lowerBound[i] != 0)
                    myXmlWriter.WriteAttributeString("lb" + sfx, lowerBound[i].ToString(CultureInfo.InvariantCulture));

                myXmlWriter.WriteAttributeString("ub" + sfx, upperBound[i].ToString(CultureInfo.InvariantCulture));
            }

            Type subType = t.GetElementType();

            int[] idx;

            bool emittedAtLeastOne = false;

            bool isValid = getFirstIndexArray(lowerBound, upperBound, out idx);

            while (isValid)
            {
                string itemName = "item";

                foreach (int index in idx)
                    itemName += "_" + index;

                object objValue = ary.GetValue(idx);

                // Each item uses its own runtime type, so an array of a base type can hold mixed
                // subclasses.
                Type objValueType =
                    (objValue == null) ? subType : objValue.GetType();

                Serialize(objValue, itemName, false, objValueType);

                emittedAtLeastOne = true;
                isValid = getNextIndexArray(lowerBound, upperBound, ref idx);
            }

            // An empty array would otherwise be an empty typed element without notNull, which
            // DeserializeNode reads as null instead of a zero-length array.
            if (!emittedAtLeastOne)
            {
                myXmlWriter.WriteAttributeString("notNull", "true");
            }

            WriteItemEnd();
        }

        private bool shouldSkipField(FieldInfo fld)
        {
            // Excludes [NonSerialized] fields and constants; static fields never reach here
            // because GetSerializableFields asks only for instance fields.
            return fld.IsNotSerialized || fld.IsLiteral;
        }

        /// <summary>
        /// Recurses to the topmost base first, so base fields are written before derived ones, and
        /// prefixes each name with one "base." per level. For C : B : A, a field f declared in A is
        /// written as base.base.f and a field g in B as base.g; PopulateField strips the prefixes
        /// to find them again.
        /// </summary>
        private void EmitBaseFields(Object item, Type t, int baseLevel)
        {
            // Pass the base calls up first so that deserializing
            // from the root down is possible.
            Type baseType = t.BaseType;

            if (baseType == null)
            {
                return;
            }

            EmitBaseFields(item, baseType, baseLevel + 1);

            FieldInfo[] fields = GetSerializableFields(baseType);

            if (fields.Length > 0)
            {
                string baseString = "";

                // Decrementing the parameter here is safe because the recursive call above has
                // already received its own value.
                while (baseLevel-- > 0)
                    baseString += "base.";

                foreach (FieldInfo baseField in fields)
                {
                    if (shouldSkipField(baseField)) continue;

                    object fieldVal = baseField.GetValue(item);
                    string fieldName = baseString + baseField.Name;

                    Type fieldValType =
                        (fieldVal == null) ? baseField.FieldType : fieldVal.GetType();

                    Serialize(fieldVal, fieldName, false, fieldValType);
                }
            }
        }

        /// <summary>
        /// Writes the type attribute, then inherited fields, then fields the type declares itself.
        /// A non-null field marked SerializeAsIList or SerializeAsIDictionary goes straight to the
        /// list or dictionary writer, bypassing Serialize, so it is neither pushed onto the parent
        /// stack nor checked for references.
        /// </summary>
        private void EmitWalkIntoItem(Object item, string name, bool isNamedValue, Type t)
        {
            WriteItemStart(name, isNamedValue, t);

            if (item != null)
            {
                EmitBaseFields(item, t, 1);

                FieldInfo[] fields = GetSerializableFields(t);
                foreach (FieldInfo field in fields)
                {
                    if (shouldSkipField(field)) continue;

                    object fieldVal = field.GetValue(item);
                    string fieldName = field.Name;
                    // The runtime type is used when the value is set; for null the declared type
                    // is passed, though a null still becomes an untyped element.
                    Type fieldValType =
                        (fieldVal == null) ? field.FieldType : fieldVal.GetType();

                    if (fieldVal != null && FieldHasAttribute(field, typeof(SerializeAsIList)))
                    {
                        IList list = fieldVal as IList;
                        EmitIList(list, fieldName, false, fieldValType);
                    }
                    else if (fieldVal != null && FieldHasAttribute(field, typeof(SerializeAsIDictionary)))
                    {
                        IDictionary dict = fieldVal as IDictionary;
                        EmitIDictionary(dict, fieldName, false, fieldValType);
                    }
                    else
                    {
                        Serialize(fieldVal, fieldName, false, fieldValType);
                    }
                }
            }

            WriteItemEnd();
        }

        #endregion Writing methods

        #region Reading methods

        /// <summary>
        /// Rank defaults to 1 and a missing lower bound to 0, while the upper bound is required;
        /// each length is ub - lb + 1, so ub="4" gives five items. Items are read in the same
        /// odometer order the writer used, and the Read after the loop passes the array's end tag.
        /// </summary>
        private bool DeserializeArray(out object val, Type t)
        {
            int nodeDepth = myXmlReader.Depth;

            string rankStr = myXmlReader.GetAttribute("rank");
            int rank = (rankStr != null) ? Int32.Parse(rankStr, CultureInfo.InvariantCulture) : 1;

            int[] lowerBound = new int[rank];
            int[] upperBound = new int[rank];
            int[] length = new int[rank];

            for (int i = 0; i < rank; i++)
            {
                string sfx = (rank == 1) ? "" : "_" + i;
                string rankLB = "lb" + sfx;
                string rankUB = "ub" + sfx;

                // lb is optional.
                string lbAttr = myXmlReader.GetAttribute(rankLB);
                lowerBound[i] = (lbAttr != null) ? Int32.Parse(lbAttr, CultureInfo.InvariantCulture) : 0;

                string ubAttr = myXmlReader.GetAttribute(rankUB);
                // A missing ub attribute makes Int32.Parse throw, so every array element must
                // carry one per dimension.
                upperBound[i] = Int32.Parse(ubAttr, CultureInfo.InvariantCulture);

                length[i] = upperBound[i] - lowerBound[i] + 1;
            }

            // Steps into the first item, or past the element itself when it is empty.
            myXmlReader.Read();

            Type subtype = t.GetElementType();
            Array ary = Array.CreateInstance(subtype, length, lowerBound);

            // Allow empty arrays.

            if (ary.Length == 0)
            {
                // Reached for empty arrays, where the Read above has already moved past the empty
                // element.
                val = ary;
                return true;
            }

            // Add the array to the parent stack for "parentOffset" processing.

            myParentStack.Add(ary);

            int[] idx;

            bool isValid = getFirstIndexArray(lowerBound, upperBound, out idx);

            while (isValid)
            {
                object itemVal;
                string itemName;
                Type itemType;

                // Sanity check, but if an element fails something is probably wrong
                
                if (DeserializeNode(out itemVal, out itemName, out itemType) == false)
                {
                    // On a failed item the array is popped and the rest of the array element
                    // skipped so the caller continues after it.
                    myParentStack.RemoveAt(myParentStack.Count - 1);
                    val = null;
                    SkipNodeWithDepth(nodeDepth);
                    return false;
                }

                ary.SetValue(itemVal, idx);

                isValid = getNextIndexArray(lowerBound, upperBound, ref idx);
            }

            myParentStack.RemoveAt(myParentStack.Count - 1);

            myXmlReader.Read();
            val = ary;
            return true;
        }

        /// <summary>
        /// Entries keep the order and names read from the XML; a repeated name makes AddValue
        /// throw.
        /// </summary>
        private SerializationInfo CreateSerializationInfo(Type t,
            object[] fldVals, string[] fldNames)
        {
            SerializationInfo info = new SerializationInfo(t, myFormatterConverter);

            for (int i = 0; i < fldVals.Length; i++)
            {
                info.AddValue(fldNames[i], fldVals[i]);
            }
            return info;
        }

        /// <summary>
        /// Names and values are parallel arrays in the order FormatterServices returns the members.
        /// </summary>
        private bool GetMembers(object item, Type itemType,
            out string[] names, out object[] values)
        {
            MemberInfo[] members =
                FormatterServices.GetSerializableMembers(itemType);

            values = FormatterServices.GetObjectData(item, members);

            ArrayList nameList = new ArrayList();

            foreach (MemberInfo memberInfo in members)
            {
                nameList.Add(memberInfo.Name);
            }

            names = (string[])nameList.ToArray(typeof(string));

            return true;
        }

        private bool PopulateMembers(object item, Type itemType,
            string[] names, string[] values)
        {
            ArrayList membersList = new ArrayList();

            foreach (String name in names)
            {
                // GetMember without flags finds only public members, and one name can match
                // several members or none.
                MemberInfo[] members = itemType.GetMember(name);
                membersList.AddRange(members);
            }

            MemberInfo[] membersAry = (MemberInfo[])membersList.
                ToArray(typeof(MemberInfo));

            object success = FormatterServices.
                PopulateObjectMembers(item, membersAry, values);

            // PopulateObjectMembers returns the object, so a non-null result is taken as success.
            return success != null;
        }

        private bool PopulateMembers(object item, Type itemType,
            object[] fldVals, string[] fldNames, Type[] fldTypes)
        {
            ArrayList membersList = new ArrayList();

            foreach (String name in fldNames)
            {
                MemberInfo[] members = itemType.GetMember(name);
                membersList.AddRange(members);
            }

            MemberInfo[] membersAry = (MemberInfo[])membersList.
                ToArray(typeof(MemberInfo));

            object success = FormatterServices.
                PopulateObjectMembers(item, membersAry, fldVals);

            return success != null;
        }

        private bool PopulateField(object item, Type itemType,
            object fldValue, string fldName)
        {
            // Each "base." prefix moves the lookup one type up: with base.g on C, the search moves
            // to B and looks for g.
            while (fldName.StartsWith("base."))
            {
                fldName = fldName.Substring(5);
                itemType = itemType.BaseType;
            }

            // Prevent the issue of the private name mangling problem in .NET.
            const BindingFlags flags =
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            // DeclaredOnly looks only at the type reached after the prefixes, including private
            // fields; a missing field makes the whole populate fail.
            FieldInfo fldInfo = itemType.GetField(fldName, flags);

            if (fldInfo == null)
                return false;

            // The value is assigned as read, so its type must already fit the field.
            fldInfo.SetValue(item, fldValue);
            return true;
        }

        /// <summary>
        /// Looks for a constructor taking SerializationInfo and StreamingContext at any visibility,
        /// walking up the base types; null when none exists.
        /// </summary>
        private ConstructorInfo GetISerializableConstructor(Type t)
        {
            const BindingFlags flags =
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            ConstructorInfo[] constructors = t.IsSubclassOf(typeof(Delegate)) ?
                t.GetConstructors(flags | BindingFlags.Static) :
                t.GetConstructors(flags);

            foreach (ConstructorInfo constructor in constructors)
            {
                ParameterInfo[] args = constructor.GetParameters();

                if (args.Length == 2 &&
                    (args[0].ParameterType == typeof(SerializationInfo)) &&
                    (args[1].ParameterType == typeof(StreamingContext)))
                {
                    return constructor;
                }
            }

            Type baseType = t.BaseType;

            if (baseType != null)
            {
                return GetISerializableConstructor(baseType);
            }

            return null;
        }

        /// <summary>
        /// Restores fields in one of three ways, chosen in the same order as writing: a surrogate's
        /// SetObjectData, the serialization constructor for ISerializable objects, or setting
        /// fields one by one, stopping at the first unknown name.
        /// </summary>
        private bool PopulateFields(object item, Type itemType,
            object[] fldVals, string[] fldNames, Type[] fldTypes)
        {
            if (HasSurrogate(itemType))
            {
                ISurrogateSelector selector;
                ISerializationSurrogate surrogate;

                // Set the surrogate object with the values we de-serialized earlier.
                if (GetSurrogate(itemType, out selector, out surrogate) == false)
                    return false;

                SerializationInfo info = CreateSerializationInfo(itemType, fldVals, fldNames);
                // The object SetObjectData returns is not used; the instance created before stays
                // the value.
                surrogate.SetObjectData(item, info, myContext, selector);
            }
            else if (item is ISerializable)
            {
                // If it is a serializable object, we need to use a special invoke to create the object.
                ConstructorInfo ciConstructor = GetISerializableConstructor(item.GetType());

                if (ciConstructor == null)
                    return false;

                SerializationInfo info = CreateSerializationInfo(itemType, fldVals, fldNames);
                object[] args = new object[] { info, myContext };

                // Invoking a constructor on an existing object runs it on that uninitialized
                // instance rather than creating a new one.
                ciConstructor.Invoke(item, args);
            }
            else
            {
                for (int i = 0; i < fldVals.Length; i++)
                {
                    if (PopulateField(item, itemType, fldVals[i], fldNames[i]) == false)
                        return false;
                }
            }

            return true;
        }

        private Type BindToType(string assemblyName, string typeName)
        {
            if (myBinder != null && typeName != null)
            {
                // The binder receives "" when no assembly attribute was written.
                string assNameStr = (assemblyName == null) ? "" : assemblyName;
                Type bound = myBinder.BindToType(assNameStr, typeName);
                if (bound != null)
                    return bound;
            }

            return TypeInfoCache.GetType(assemblyName, typeName);
        }

        private object CreateEmptyInstanceOf(Type t)
        {
            // No constructor or field initializer runs, so every field starts zeroed or null;
            // fields missing from the XML keep those values, not the initializer values.
            return FormatterServices.GetUninitializedObject(t);
        }

        #endregion Reading methods

        #region Serialization helper methods

        private bool HasSurrogate(Type t)
        {
            ISurrogateSelector ss;
            ISerializationSurrogate s;
            // Used to decide which path a type takes; the selector and surrogate are looked up
            // again when they are needed.
            return GetSurrogate(t, out ss, out s);
        }

        private bool GetSurrogate(Type t, out ISurrogateSelector selector, out ISerializationSurrogate surrogate)
        {
            // Without a selector no type has a surrogate.
            if (mySurrogateSelector != null)
            {
                surrogate = mySurrogateSelector.GetSurrogate(t, myContext, out selector);
                return surrogate != null;
            }

            selector = null;
            surrogate = null;
            return false;
        }

        private void WriteItemStart(string name, bool isNamedValue, Type t)
        {
            string typeName = null;
            string assemblyName = null;

            // With a null type no type or assembly attribute is written, which readers treat as
            // null when the element is empty.
            if (t != null)
                TypeInfoCache.GetNames(t, out assemblyName, out typeName);

            WriteItemStart(name, isNamedValue, typeName, assemblyName);
        }

        /// <summary>
        /// Writes the head of an element.  If typeName and assemblyName are null,
        /// then they will not be emitted.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="typeName"></param>
        /// <param name="assemblyName"></param>
        private void WriteItemStart(string name, bool isNamedValue, string typeName, string assemblyName)
        {
            // Attributes can only be added until content is written, so every caller writes its
            // own attributes before calling WriteItemValue or writing children.
            myXmlWriter.WriteStartElement(name);

            if (isNamedValue)
            {
                myXmlWriter.WriteAttributeString("namedValue", "true");
            }

            if (typeName != null)
            {
                myXmlWriter.WriteAttributeString("type", typeName);
            }

            if (assemblyName != null)
            {
                myXmlWriter.WriteAttributeString("assembly", assemblyName);
            }
        }

        /// <summary>
        /// Null writes nothing. An empty string becomes notNull="true" instead of empty text, so
        /// the reader can tell "" from null: "" gives an empty element with notNull.
        /// </summary>
        private void WriteItemValue(string valueString)
        {
            if (valueString != null)
            {
                if (valueString.Length == 0)
                {
                    myXmlWriter.WriteAttributeString("notNull", "true");
                }
                else
                {
                    myXmlWriter.WriteString(valueString);
                }
            }
        }

        private void WriteItemEnd()
        {
            myXmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes a primitive of the given type into the xml stream.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="valueString"></param>
        /// <param name="typeName"></param>
        /// <param name="assemblyName"></param>
        private void WriteLeafItem(string name, string valueString, string typeName, string assemblyName)
        {
            // Used by the Write overrides: the element gets a type attribute but no assembly
            // attribute.
            WriteItemStart(name, false, typeName, assemblyName);
            WriteItemValue(valueString);
            WriteItemEnd();
        }

        /// <summary>
        /// Writes a primitive of the given type into the xml stream.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="valueString"></param>
        /// <param name="typeName"></param>
        private void WriteInternalTypeItem(string name, string valueString, string typeName)
        {
            WriteLeafItem(name, valueString, typeName, null);
        }

        /// <summary>
        /// Turns element text back into a value of type t. Strings come back unchanged, whitespace
        /// included; empty text gives a zeroed instance; Colors are read as hex ARGB; enums go
        /// through StringToEnum; doubles that fail to parse become NaN instead of an error.
        /// Anything else needs a static Parse taking a string and an IFormatProvider (used with the
        /// invariant culture), or a string alone, otherwise an ArgumentException is thrown.
        /// </summary>
        private object Parse(Type t, string s)
        {
            if (t == typeof(string))
                return s;

            if (s == null || s.Length == 0)
                return CreateEmptyInstanceOf(t);

            if (t == typeof(Color))
            {
                return Color.FromArgb(int.Parse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            }

            if (t.IsEnum)
            {
                return StringToEnum.Convert(s, t);
            }

            if (t == typeof(double))
            {
                double result;
                if (!double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                    result = double.NaN;
                return result;
            }

            MethodInfo minfo =  t.GetMethod("Parse", new Type[] {typeof(string), typeof(IFormatProvider)});

            // Exceptions thrown by the type's Parse reach the caller wrapped in
            // TargetInvocationException.
            if (minfo != null)
                return minfo.Invoke(null, new object[] {s, CultureInfo.InvariantCulture});

            minfo = t.GetMethod("Parse", new Type[] {typeof(string)});

            if (minfo != null)
                return minfo.Invoke(null, new object[] {s});

            throw new ArgumentException("Cannot parse value of type " + t.FullName);
        }

        /// <summary>
        /// Instance fields of any visibility declared on this type only; inherited fields are
        /// handled by EmitBaseFields, which calls this for each base type.
        /// </summary>
        private FieldInfo[] GetSerializableFields(Type t)
        {
            const BindingFlags flags =
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            return t.GetFields(flags);
        }

        #endregion Serialization helper methods

        #region Write Overrides

        /// <summary>
        /// The Formatter write overrides each produce an element named after the member, with the
        /// short type name as the type attribute and the value formatted with the invariant
        /// culture.
        /// </summary>
        protected override void WriteBoolean(bool val, string name)
        {
            Param.NotNull(name);

            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(bool).Name);
        }

        protected override void WriteByte(byte val, string name)
        {
            Param.NotNull(name);

            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(byte).Name);
        }

        protected override void WriteChar(char val, string name)
        {
            Param.NotNull(name);

            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(char).Name);
        }

        protected override void WriteDateTime(DateTime val, string name)
        {
            Param.NotNull(name);

            // Uses the invariant general date and time format, so the text does not depend on the
            // machine's culture.
            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(DateTime).Name);
        }

        protected override void WriteDecimal(decimal val, string name)
        {
            Param.NotNull(name);

            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(decimal).Name);
        }

        protected override void WriteDouble(double val, string name)
        {
            Param.NotNull(name);

            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(double).Name);
        }

        protected override void WriteInt16(Int16 val, string name)
        {
            Param.NotNull(name);

            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(Int16).Name);
        }

        protected override void WriteInt32(Int32 val, string name)
        {
            Param.NotNull(name);

            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(Int32).Name);
        }

        protected override void WriteInt64(Int64 val, string name)
        {
            Param.NotNull(name);

            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(Int64).Name);
        }

        protected override void WriteUInt16(UInt16 val, string name)
        {
            Param.NotNull(name);

            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(UInt16).Name);
        }

        protected override void WriteUInt32(UInt32 val, string name)
        {
            Param.NotNull(name);

            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(UInt32).Name);
        }

        protected override void WriteUInt64(UInt64 val, string name)
        {
            Param.NotNull(name);

            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(UInt64).Name);
        }

        protected override void WriteSByte(SByte val, string name)
        {
            Param.NotNull(name);

            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(SByte).Name);
        }

        protected override void WriteSingle(Single val, string name)
        {
            Param.NotNull(name);

            WriteInternalTypeItem(name, val.ToString(CultureInfo.InvariantCulture), typeof(Single).Name);
        }

        protected override void WriteTimeSpan(TimeSpan val, string name)
        {
            Param.NotNull(name);

            // TimeSpan is formatted without a culture argument, since its default format does not
            // vary by culture.
            WriteInternalTypeItem(name, val.ToString(), typeof(TimeSpan).Name);
        }

        [ParametersChecked]
        protected override void WriteArray(Object obj, string name, Type memberType)
        {
            // Unreachable code
        }

        [ParametersChecked]
        protected override void WriteValueType(Object obj, string name, Type memberType)
        {
            // Unreachable code
        }

        [ParametersChecked]
        protected override void WriteObjectRef(Object obj, string name, Type memberType)
        {
            // Unreachable code
        }

        [ParametersChecked]
        protected override void WriteMember(string memberName, Object data)
        {
            // Unreachable code
        }

        #endregion Write Overrides

        #region Type Util methods

        private bool TypeHasAttribute(Type t, Type attrType)
        {
            // Inherited attributes are ignored, so a subclass of a marked type must carry the
            // attribute itself to be treated as a list or dictionary.
            return t.GetCustomAttributes(attrType, false).Length > 0;
        }

        private bool FieldHasAttribute(FieldInfo fieldInfo, Type attrType)
        {
            // Only attributes applied directly to the field count.
            return fieldInfo.GetCustomAttributes(attrType, false).Length > 0;
        }

        /// <summary>
        /// Untyped (object) instances and COM objects are skipped; primitives, strings, Colors,
        /// arrays and enums are emitted as values; every other class, struct or interface type is
        /// walked field by field.
        /// </summary>
        private ESerializationAction GetTypeAction(Type t)
        {
            if (t == null) return ESerializationAction.Skip;

            if (t == typeof(object)) return ESerializationAction.Skip;
            if (t.IsCOMObject) return ESerializationAction.Skip;

            if (t.IsPrimitive) return ESerializationAction.Emit;
            if (t == typeof(string)) return ESerializationAction.Emit;
            if (t == typeof(Color)) return ESerializationAction.Emit;

            if (t.IsArray) return ESerializationAction.Emit;
            if (t.IsEnum) return ESerializationAction.Emit;

            // Anything else, if it is a class or struct or interface, walk into it.

            return ESerializationAction.WalkIn;
        }

        /// <summary>
        /// Field-level markers take precedence over the field's declared type, and [NonSerialized]
        /// over both.
        /// </summary>
        private ESerializationAction GetFieldAction(FieldInfo fieldInfo)
        {
            if (fieldInfo.IsNotSerialized)
                return ESerializationAction.Skip;

            if (FieldHasAttribute(fieldInfo, typeof(SerializeAsIList)))
                return ESerializationAction.EmitIList;

            if (FieldHasAttribute(fieldInfo, typeof(SerializeAsIDictionary)))
                return ESerializationAction.EmitIDictionary;

            return GetTypeAction(fieldInfo.FieldType);
        }

        #endregion Type Util methods

        #region Raw access methods

        public void EmitRawXml(string xml)
        {
            Param.NotNull(xml);
            // The text goes into the output unescaped and unchecked, so it must be well-formed at
            // that position.
            myXmlWriter.WriteRaw(xml);
        }

        public string ReadRawXml()
        {
            // Returns the current element with its subtree and moves the reader past it.
            return myXmlReader.ReadOuterXml();
        }

        #endregion Raw access methods

        /// <summary>
        /// Drops everything before the first '&lt;', whitespace or not: "  xy&lt;a/&gt;" becomes
        /// "&lt;a/&gt;", and a string with no '&lt;' becomes "".
        /// </summary>
        private static string FixedXml(string xmlContent)
        {
            Param.NotNull(xmlContent);
            
            string xml = xmlContent;

            if (xml != null && xml.Length > 0)
            {
                int counter = 0;

                while (xml.Length > counter)
                {
                    char c = xml[counter];

                    if (char.IsWhiteSpace(c))
                    {
                        counter++;
                        continue;
                    }

                    if (c == '<')
                        break;

                    counter++;
                }

                return xml.Substring(counter);
            }
            return xml;
        }

        /// <summary>
        /// True for null, empty or all-whitespace input, or when the first non-whitespace character
        /// is '&lt;': "  &lt;a/&gt;" passes and "x&lt;a/&gt;" does not.
        /// </summary>
        private static bool QuickXmlCheck(string xmlContent)
        {
            string xml = xmlContent;

            if (xml != null && xml.Length > 0)
            {
                int counter = 0;

                char c;
                for (; ; )
                {
                    if (counter >= xml.Length)
                        return true;

                    c = xml[counter];

                    if (char.IsWhiteSpace(c))
                    {
                        counter++;
                        continue;
                    }

                    break;
                }

                if (c != '<')
                    return false;
            }
            return true;
        }

        static HierarchicalXmlFormatter()
        {
            // Runs once, before the first instance is created or any static member is used.
            Test();
        }

        #endregion Private helper methods
    }
}
