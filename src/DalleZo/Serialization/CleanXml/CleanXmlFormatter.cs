/*
 * Serializes an object graph to XML and reads it back, implementing IFormatter. Writing takes two
 * passes: a breadth-first walk counts how often each object is reached and registers every type it
 * meets. Then the writer emits a TypeMap of assemblies and short type names, a ForwardRef for each
 * object reached more than once (the root first), and an Object element for each such object, with
 * its members inlined or pointing to shared objects by id. Reading mirrors this: it builds a
 * name-to-type lookup, pre-creates every forward-referenced instance so Ref elements can resolve,
 * fills each Object, then runs deserialization callbacks. The surrogate selector, binder and
 * streaming context are instance state shared by both directions.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Globalization;

namespace DalleZo.Serialization.CleanXml
{
	public class CleanXmlFormatter : IFormatter
	{
		/// <summary>
		/// Resolves the short type names written in the TypeMap back to Type objects during
		/// deserialization.
		/// </summary>
		private class TypeLookup 
		{
			private Hashtable myData = new Hashtable();

			public void Add(string s, Type t)
			{
				myData.Add (s, t);
			}

			/// <summary>
			/// A name with no '[' is looked up directly, and an unknown one yields null. An array
			/// name such as "Version#1[]" looks up "Version#1" and then asks that type's assembly
			/// for its FullName followed by "[]".
			/// </summary>
			public Type this[string name]
			{
				get
				{
					int index = name.IndexOf('[');
					if (index == -1) 
					{
						return (Type) myData[name];
					}
					else
					{
						Type t = (Type) myData[name.Substring(0, index)];
						string fullName = t.FullName + name.Substring(index);
						return t.Assembly.GetType(fullName);
					}
				}
			}
		}

		/// <summary>
		/// With a binder set, the binder alone decides the type. Otherwise the assembly is loaded
		/// by name, and GetType is called with throwOnError false and ignoreCase true, so an
		/// unmatched name returns null.
		/// </summary>
		private Type ResolveType(string typeName, string assemblyName)
		{
			if (myBinder != null)
			{
				return (myBinder.BindToType (assemblyName, typeName));
			}
			else
			{
				Assembly assem = Assembly.LoadWithPartialName(assemblyName);
				return (assem.GetType(typeName,false,true));
			}
		}

		/// <summary>
		/// Hashtable only needs to know whether two keys are equal, so this comparer returns 0 for
		/// the identical reference and 1 otherwise. Distinct objects that override Equals therefore
		/// stay separate keys.
		/// </summary>
		private class ObjectComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return (x==y)?0:1;
			}
		}

		/// <summary>
		/// Called by VisitAllStartingWith. It builds the parent counts that decide which objects
		/// become top-level elements with ForwardRef/Ref, and it registers every type reached.
		/// </summary>
		private class CountObjectParentsVisitor : Visitor
		{
			private readonly IntArray myParentCount;
			private readonly Hashtable myTopObjects;
			private readonly TypeRegistry myTypeReg;
			private readonly Hashtable myTopObjectTypes;

			public CountObjectParentsVisitor(IntArray parentCount, Hashtable topObjects, TypeRegistry typeReg, Hashtable topObjectTypes)
			{
				myParentCount = parentCount;
				myTopObjects = topObjects;
				myTypeReg = typeReg;
				myTopObjectTypes = topObjectTypes;
			}

			public void Visit(object o, Type t, long id)
			{
				// Appending works as indexing by id because ObjectIDGenerator hands out ids 1, 2,
				// 3… in first-seen order, Visit runs right after each new id, and slot 0 is
				// pre-filled by Serialize.
				myParentCount.Add(1);
				myTypeReg.Register(t);
				// Records the type that ReadObjectData reports, which for ISerializable or
				// surrogate data is the type named in the SerializationInfo, so the ForwardRef
				// names that type.
				myTopObjectTypes[o] = t;
			}

			public void VisitAgain(object o, long id)
			{
				if (o is string)
				{
					return; // string constants are not part of the reference counting
				}
				int count = myParentCount[id]+1;
				myParentCount[id] = count;
				// Only the transition from 1 to 2 adds the object, so a third or later sighting
				// never adds a duplicate key.
				if (count == 2)
				{
					myTopObjects.Add(o,o);
				}
			}

			public void VisitEnumType(Type t)
			{
				myTypeReg.Register(t);
			}
		}

		/// <summary>
		/// Assigns every type a short, unique name for the TypeMap. myHash maps assembly to (type →
		/// short name). myNameMap maps a simple name to the types sharing it, in registration
		/// order. The first type named Version gets "Version", the second distinct one "Version#1",
		/// the third "Version#2".
		/// </summary>
		private class TypeRegistry
		{
			private Hashtable myHash = new Hashtable();
			private Hashtable myNameMap = new Hashtable();

			/// <summary>
			/// Built-in types are registered first, so they always appear in the TypeMap and get
			/// the bare name ahead of any same-named user type.
			/// </summary>
			public TypeRegistry()
			{
				Register(typeof(bool));
				Register(typeof(byte));
				Register(typeof(sbyte));
				Register(typeof(short));
				Register(typeof(ushort));
				Register(typeof(int));
				Register(typeof(uint));
				Register(typeof(long));
				Register(typeof(ulong));
				Register(typeof(char));
				Register(typeof(double));
				Register(typeof(float));
				Register(typeof(string));
				Register(typeof(object));
			}

			public void Register(Type t)
			{
				// handle arrays
				// we are not interested in the number of dimensions -
				// they affect the way Type is expressed
				while (t.IsArray)
				{
					// Array layers are stripped here and put back as "[]" suffixes by Map, so only
					// element types are ever stored.
					t = t.GetElementType();
				}

				// check whether the type has been registered already

				Hashtable names = (Hashtable) myHash[t.Assembly];

				if (names == null)
				{
					// new assembly, no types yet
					names = new Hashtable();
					myHash.Add(t.Assembly, names);
				}

				// An already registered type is left alone, so calling Register repeatedly for the
				// same type is harmless.
				if (names[t] == null)
				{
					// new type name
					// some types have the same name but different namespaces, so we need to register
					// all names with '#' suffixes. 
					// In the end the result is something like: Version, Version#2, Version#3

					ListDictionary map = (ListDictionary) myNameMap[t.Name];
					if (map == null)
					{
						// this is the first time we come across the type name
						map = new ListDictionary();
						myNameMap.Add(t.Name, map);
					}
					// register the name
					names[t] = (map.Count == 0)? t.Name: t.Name + '#' + map.Count;
					map[t] = map.Count;
				}
			}

			/// <summary>
			/// Counts the array layers, looks up the element type's short name and appends one "[]"
			/// per layer; Version[][] becomes "Version[][]". The element type must already have
			/// been registered.
			/// </summary>
			public string Map(Type t)
			{
				int arrayCount = 0;
				while (t.IsArray)
				{
					t = t.GetElementType();
					arrayCount++;
				}

				
				Hashtable names = (Hashtable) myHash[t.Assembly];


				string result = (string) names[t];
				if (arrayCount > 0)
				{
					for (int i=0; i<arrayCount; i++)
					{
						result += "[]";
					}
				}
				return result;
			}

			/// <summary>
			/// Serialize iterates this assembly → names table directly to write the TypeMap.
			/// </summary>
			public IDictionary AssemblyMap
			{
				get
				{
					return myHash;
				}
			}

		}

		/// <summary>
		/// The member sequence to write for an object, paired with the type that is recorded for
		/// it.
		/// </summary>
		private class IEnumerableTypePair
		{
			public readonly IEnumerable IEnumerable;
			public readonly Type Type;

			public IEnumerableTypePair (IEnumerable en, Type t)
			{
				IEnumerable = en;
				Type = t;
			}
		}

		/// <summary>
		/// The callbacks VisitAllStartingWith makes during its breadth-first walk of the graph.
		/// </summary>
		private interface Visitor
		{
			void Visit (object o, Type t, long id);
			void VisitAgain (object o, long id);
			void VisitEnumType (Type t);
		}

		/// <summary>
		/// One member to write. Save chooses among Data, an inline Object or a Ref by DeclaredType
		/// and by whether Value is a top-level object.
		/// </summary>
		private struct NameTypeValue
		{
			public string Name;
			public Type DeclaredType;
			public object Value;
		}

		/// <summary>
		/// Presents array elements as NameTypeValue entries, with the element type as the declared
		/// type and the position as the name.
		/// </summary>
		private class ArrayEnumerable : IEnumerable
		{
			private readonly IEnumerable myArray;

			public ArrayEnumerable(IEnumerable array)
			{
				myArray = array;
			}

			public IEnumerator GetEnumerator()
			{
				return new MyEnumerator(myArray.GetEnumerator(), myArray.GetType().GetElementType());
			}

			private class MyEnumerator : IEnumerator
			{
				private readonly IEnumerator myArray;
				private readonly Type myElementType;
				private int myPos = -1;

				public MyEnumerator(IEnumerator array, Type elementType)
				{
					myArray = array;
					myElementType = elementType;
				}

				public void Reset()
				{
					myArray.Reset();
					myPos = -1;
				}

				public object Current
				{
					get
					{
						// myPos is incremented in MoveNext before the first Current, so the first
						// element is named "0".
						return new NameTypeValue{DeclaredType = myElementType, Value = myArray.Current, Name = myPos.ToString(ourProvider)};
					}
				}

				public bool MoveNext()
				{
					if (myArray.MoveNext())
					{
						myPos++;
						return true;
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Presents the entries of a SerializationInfo as NameTypeValue, using each entry's
		/// recorded ObjectType as the declared type.
		/// </summary>
		private class SerializationInfoEnumerable : IEnumerable
		{
			private readonly SerializationInfo myInfo;

			public SerializationInfoEnumerable(SerializationInfo info)
			{
				myInfo = info;
			}

			public IEnumerator GetEnumerator()
			{
				return new MyEnumerator(myInfo.GetEnumerator());
			}

			private class MyEnumerator : IEnumerator
			{
				private readonly SerializationInfoEnumerator myEnumerator;

				public MyEnumerator(SerializationInfoEnumerator enu)
				{
					myEnumerator = enu;
				}

				public void Reset()
				{
					myEnumerator.Reset();
				}

				public object Current
				{
					get
					{
						return new NameTypeValue{Value = myEnumerator.Value, DeclaredType = myEnumerator.ObjectType, Name = myEnumerator.Name};
					}
				}

				public bool MoveNext()
				{
					return myEnumerator.MoveNext();
				}
			}
		}

		private IntArray myObjectParentCount;
		private Hashtable myTopObjects;
		private TypeRegistry myTypeReg;

		private ISurrogateSelector mySurrogateSelector;
		private SerializationBinder myBinder;


		/// <summary>
		/// TrimStart with an empty array strips leading whitespace, and only the first 200
		/// characters are examined.
		/// </summary>
		public static bool IsSoap (string text)
		{
			string prefix = text.Substring(0, Math.Min(text.Length, 200)).TrimStart(new char[0]);
			return prefix.StartsWith("<SOAP-ENV:Envelope");
		}

		public object Deserialize(Stream stream)
		{
			XmlTextReader reader = new XmlTextReader (stream);
			// DTD processing is prohibited and no resolver is set, so the document cannot pull in
			// external entities.
			reader.DtdProcessing = DtdProcessing.Prohibit;
			reader.XmlResolver = null;
			return Deserialize (reader);
			
		}

		/// <summary>
		/// Expects &lt;TypeMap&gt;&lt;Assembly name="…"&gt;&lt;Type name="…"
		/// type="…"/&gt;…&lt;/Assembly&gt;…&lt;/TypeMap&gt;. It relies on the caller having turned
		/// off whitespace nodes so the NodeType checks land on elements.
		/// </summary>
		private TypeLookup ReadTypeMap(XmlTextReader reader)
		{
			TypeLookup lookup = new TypeLookup();
			reader.ReadStartElement ("TypeMap");
			while (reader.NodeType == XmlNodeType.Element && reader.Name == "Assembly")
			{
				string assemblyName = reader.GetAttribute ("name");
				if (assemblyName == null)
				{
					throw new XmlException ("Tag <Assembly> doesn't contain the name attribute.", null, reader.LineNumber, reader.LinePosition);
				}
				reader.ReadStartElement ("Assembly");
				while (reader.NodeType == XmlNodeType.Element && reader.Name == "Type")
				{
					string name = reader.GetAttribute ("name");
					string typeName = reader.GetAttribute ("type");
					if (name == null || typeName == null)
					{
						throw new XmlException ("<Type> tag does not contain name and type attributes.", null, reader.LineNumber, reader.LinePosition);
					}
					// Read steps past the empty <Type/> element after its attributes are taken.
					reader.Read();
					Type t = ResolveType (typeName, assemblyName);
					lookup.Add (name, t);
				}
				reader.ReadEndElement(); // end Assembly
			}
			reader.ReadEndElement(); // end TypeMap
			return lookup;
		}

		public object Deserialize(XmlTextReader reader)
		{
			// Whitespace nodes are hidden for the whole read, because every loop tests NodeType ==
			// Element. The original setting is restored in finally, even when reading fails.
			WhitespaceHandling oldHandling = reader.WhitespaceHandling;
			reader.WhitespaceHandling = WhitespaceHandling.None;
			try
			{
				reader.ReadStartElement ("ObjectGraph");
				// top-level objects indexed by their id
				Hashtable topObjects = new Hashtable();
				TypeLookup typeLookup = ReadTypeMap (reader);
				object root = null;

				// create all top-level objects first so that references can be resolved
				while (reader.Name == "ForwardRef" && reader.NodeType == XmlNodeType.Element)
				{
					// Ids start at 1, matching ObjectIDGenerator on the writing side. Arrays are
					// allocated from "len", strings take their full text, and other types are
					// created without running a constructor.
					long id = long.Parse (reader.GetAttribute ("ref"), ourProvider);
					Type type = typeLookup[reader.GetAttribute ("type")];
					if (id < 1 || type == null)
					{
						throw new XmlException ("ForwardRef does not contain id and type");
					}

					object obj;
					if (type.IsArray)
					{
						long len = long.Parse (reader.GetAttribute ("len"), ourProvider);
						obj = Array.CreateInstance (type.GetElementType(), new long[] { len });
					}
					else if (type == typeof(string))
					{
						reader.ReadStartElement ("ForwardRef");
						obj = reader.ReadString();
					}
					else
					{
						obj = FormatterServices.GetSafeUninitializedObject (type);
					}
					// Registering every shared instance before any Object is read lets a Ref
					// resolve to it even when its data comes later in the document.
					topObjects.Add (id, obj);
					if (root == null)
					{
						// the first forward reference is the root of the graph
						root = obj;
					}
					// For a string this consumes the ForwardRef end tag left after ReadString; for
					// other types it steps past the empty element.
					reader.Read();
				}

				ArrayList callbacks = new ArrayList();
				while (reader.Name == "Object")
				{
					long id = long.Parse (reader.GetAttribute ("ref"), ourProvider);
					object obj = topObjects[id];
					// Each top-level Object is filled in place into the instance created from its
					// ForwardRef.
					object result = ReadObject (reader, obj.GetType(), obj, typeLookup, topObjects, callbacks);
					if (result != obj)
					{
						// the object was replaced by an object reference
						topObjects[id] = result;
						if (root == obj)
						{
							root = result;
						}
					}
				}
				reader.ReadEndElement();

				// Callbacks run only after the whole graph is populated, so every referenced
				// object has its data by then.
				foreach (IDeserializationCallback callback in callbacks)
				{
					callback.OnDeserialization (null);
				}
				return root;
			}
			finally
			{
				reader.WhitespaceHandling = oldHandling;
			}
		}

		/// <summary>
		/// Only array elements may omit the name, and they fall back to their position.
		/// </summary>
		private string ReadName(XmlTextReader reader, Type type, int count)
		{
			string name = reader.GetAttribute ("name");
			if (name == null)
			{
				if (!type.IsArray)
				{
					throw new XmlException ("Name attribute not found.", null, reader.LineNumber, reader.LinePosition);
				}
				name = count.ToString();
			}
			return name;
		}

		private object ReadObject(XmlTextReader reader, Type type, object obj, TypeLookup typeReg, Hashtable topObjects, ArrayList deserializationCallbacks)
		{
			// Nested objects are called with a null type and take it from their own "type"
			// attribute through the TypeMap lookup.
			if (type == null)
			{
				type = typeReg[reader.GetAttribute ("type")];
			}

			// A top-level string already got its text from its ForwardRef, so its Object element
			// is only consumed. An empty element stands for string.Empty, and ReadStartElement
			// consumes it whole, leaving no end tag.
			if (type == typeof(string))
			{
				bool isEmptyString = reader.IsEmptyElement;
				reader.ReadStartElement ("Object");
				if (obj != null)
				{
					// the string has been read as a forward reference
					return obj;
				}
				if (isEmptyString)
				{
					return string.Empty;
				}
				string text = reader.ReadString();
				reader.ReadEndElement();
				return text;
			}

			if (obj == null)
			{
				// Top-level objects arrive pre-created; nested ones are allocated here from "len"
				// or without a constructor.
				if (type.IsArray)
				{
					int len = int.Parse (reader.GetAttribute ("len"), ourProvider);
					obj = Array.CreateInstance (type.GetElementType(), len);
				}
				else
				{
					obj = FormatterServices.GetSafeUninitializedObject (type);
				}
			}

			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement ("Object");
			// Every child goes into this SerializationInfo: Data as a string, Object as a
			// recursively read instance, Ref as the shared instance by id. Conversion to field
			// types happens later in GetValue through ourFormatterConverter.
			SerializationInfo serInfo = new SerializationInfo (type, ourFormatterConverter);
			if (!isEmpty)
			{
				int count = 0;
				while (reader.NodeType == XmlNodeType.Element)
				{
					string element = reader.Name;
					if (element == "Data")
					{
						string name = type.IsArray ? count.ToString (ourProvider) : ReadName (reader, type, count);
						bool isNull = reader.GetAttribute ("null") != null;
						string value = null;
						if (isNull)
						{
							reader.Read();
						}
						else
						{
							bool isEmptyData = reader.IsEmptyElement;
							reader.ReadStartElement ("Data");
							// An empty <Data/> gives "", while a "null" attribute gives a null
							// value.
							value = isEmptyData ? "" : reader.ReadString();
							if (!isEmptyData)
							{
								reader.ReadEndElement();
							}
						}
						serInfo.AddValue (name, value);
					}
					else if (element == "Object")
					{
						string name = type.IsArray ? count.ToString (ourProvider) : reader.GetAttribute ("name");
						bool isNull = reader.GetAttribute ("null") != null;
						if (isNull)
						{
							serInfo.AddValue (name, null);
							reader.Read();
						}
						else
						{
							serInfo.AddValue (name, ReadObject (reader, null, null, typeReg, topObjects, deserializationCallbacks));
						}
					}
					else if (element == "Ref")
					{
						string name = type.IsArray ? count.ToString (ourProvider) : ReadName (reader, type, count);
						long id = long.Parse (reader.GetAttribute ("ref"), ourProvider);
						// The shared instance may not be filled yet. Only its reference is needed
						// here, and it is populated when its own Object element is read.
						serInfo.AddValue (name, topObjects[id]);
						reader.Read();
					}
					else
					{
						throw new XmlException ("Unrecognized element: " + element + '.', null, reader.LineNumber, reader.LinePosition);
					}
					count++;
				}
				reader.ReadEndElement();
			}

			ISurrogateSelector selector = null;
			// Population goes to the surrogate if one is selected, then to an ISerializable
			// constructor, then to array elements, and otherwise to the reflected fields.
			ISerializationSurrogate surrogate = mySurrogateSelector != null? mySurrogateSelector.GetSurrogate(obj.GetType(), myContext, out selector): null;

			if (surrogate != null)
			{
				surrogate.SetObjectData (obj, serInfo, myContext, selector);
			}
			else if (obj is ISerializable)
			{
				ConstructorInfo ctor = type.GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(SerializationInfo), typeof(StreamingContext) }, null);
				if (ctor == null)
				{
					throw new ArgumentException ("ISerializable type " + type.FullName + " does not have a proper deserialization constructor.");
				}
				// Invoking the constructor on the existing instance runs it over the uninitialized
				// object, so references already handed out stay valid.
				ctor.Invoke (obj, new object[] { serInfo, myContext });
			}
			else if (type.IsArray)
			{
				Array array = (Array) obj;
				int len = array.Length;
				for (int i=0; i<len; i++)
				{
					// Array data is keyed by position. For an int[] the stored string "5" under
					// "0" is converted to 5 and placed at index 0.
					array.SetValue (serInfo.GetValue (i.ToString (ourProvider), type.GetElementType()), i);
				}
			}
			else
			{
				MemberInfo[] members = GetSerializableFields (obj.GetType());
				ArrayList values = new ArrayList();
				List<MemberInfo> populated = new List<MemberInfo>();
				for (int i=0; i<members.Length; i++)
				{
					string fieldName;
					Type fieldType;
					// Names are derived exactly as when writing, so a shadowed field such as "x#2"
					// matches its stored entry.
					MapMemberToNameAndType (members[i], members, out fieldName, out fieldType);
					if (Attribute.IsDefined (members[i], typeof(OptionalFieldAttribute)))
					{
						// optional fields may be missing in the data
						try
						{
							// A missing optional field makes GetValue throw. The exception is
							// swallowed, and the field is left out of populated, keeping its
							// default. A missing required field lets the exception propagate.
							object value = serInfo.GetValue (fieldName, fieldType);
							values.Add (value);
							populated.Add (members[i]);
						}
						catch
						{
						}
					}
					else
					{
						values.Add (serInfo.GetValue (fieldName, fieldType));
						populated.Add (members[i]);
					}
				}
				FormatterServices.PopulateObjectMembers (obj, populated.ToArray(), values.ToArray());
			}

			if (obj is IObjectReference)
			{
				IObjectReference reference = (IObjectReference) obj;
				// The object is replaced by the one GetRealObject returns, and Deserialize swaps
				// it into topObjects and root.
				obj = reference.GetRealObject (myContext);
			}

			if (obj is IDeserializationCallback)
			{
				deserializationCallbacks.Add (obj);
			}
			return obj;
		}

		private static readonly MyFormatterConverter ourFormatterConverter = new MyFormatterConverter();

		private static readonly CultureInfo ourProvider = CultureInfo.InvariantCulture;

		/// <summary>
		/// Enum values are written by name (IFormattable with a null format), so they are parsed
		/// back with Enum.Parse. Listing IFormatterConverter again makes interface calls such as
		/// those from SerializationInfo reach this Convert rather than the base one.
		/// </summary>
		private class MyFormatterConverter : FormatterConverter, IFormatterConverter
		{


			public new object Convert(object obj, Type type)
			{
				if (type.IsEnum)
				{
					return Enum.Parse (type, obj.ToString());
				}
				return base.Convert (obj, type);
			}
		}

		private static Type ExtractType(SerializationInfo serInfo)
		{
			// Uses the assembly and type names stored in the SerializationInfo, so a GetObjectData
			// that redirects them changes the type written.
			Assembly assem = AppDomain.CurrentDomain.Load (serInfo.AssemblyName);
			return assem.GetType (serInfo.FullTypeName);
		}

		// maps object name to the collection of it's fields together with their types
		private Hashtable mySerializableFieldsMap = new Hashtable();

		/// <summary>
		/// Chooses the member source for an object: array elements, a surrogate's data,
		/// ISerializable data, or otherwise the reflected fields. It returns the type to record
		/// alongside them.
		/// </summary>
		private IEnumerableTypePair ReadObjectData(object o, StreamingContext context)
		{
			if (o.GetType().IsArray)
			{
				return new IEnumerableTypePair(new ArrayEnumerable((IEnumerable)o), o.GetType());
			}

			ISurrogateSelector surSel;
			ISerializationSurrogate surrogate = mySurrogateSelector != null? mySurrogateSelector.GetSurrogate(o.GetType(), myContext, out surSel): null;

			if (surrogate != null)
			{
				SerializationInfo serInfo = new SerializationInfo(o.GetType(), ourFormatterConverter);
				surrogate.GetObjectData(o, serInfo, myContext);
				return new IEnumerableTypePair (new SerializationInfoEnumerable(serInfo), ExtractType(serInfo));
			}

			if (o is ISerializable)
			{
				ISerializable ser = (ISerializable) o;
				SerializationInfo serInfo = new SerializationInfo(o.GetType(), ourFormatterConverter);
				ser.GetObjectData(serInfo, myContext);
				return new IEnumerableTypePair(new SerializationInfoEnumerable(serInfo), ExtractType(serInfo));
			}
				

			MemberInfo[] members = GetSerializableFields(o.GetType());
			// GetObjectData returns values in the same order as members, so index i pairs a field
			// with its value.
			object[] values = FormatterServices.GetObjectData (o, members);
			NameTypeValue[] result = new NameTypeValue[values.Length];
			for (int i=0; i<values.Length; i++)
			{
				string s;
				Type t;
				MapMemberToNameAndType(members[i], members, out s, out t);
				result[i].Name = s;
				result[i].DeclaredType = t;
				result[i].Value = values[i];
			}

			return new IEnumerableTypePair (result, o.GetType());
		}

		// returns all fileds that need to be serialized
		private MemberInfo[] GetSerializableFields(Type t)
		{
			// Results are cached per type, so reflection runs once per type for the formatter's
			// lifetime.
			MemberInfo[] members = (MemberInfo[]) mySerializableFieldsMap[t];
			if (members == null)
			{
				// haven't reflected this type yet
				ArrayList collected = new ArrayList();
				Type search = t;


				do
				{
					// DeclaredOnly on each level of the base-type walk lists every field once,
					// with the most derived type's fields first and inherited private fields
					// included.
					foreach (FieldInfo f in search.GetFields(BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
					{
						if ((f.Attributes & FieldAttributes.NotSerialized) == FieldAttributes.NotSerialized)
						{
							// a field marked as NotSerialized is still included
							// if it carries the CleanXmlSerializable attribute
							if (f.GetCustomAttributes(typeof(CleanXmlSerializableAttribute),false).Length > 0)
							{
								collected.Add(f);
							}

							// otherwise ignore it
							continue;
						}

						collected.Add(f);
					}
					search = search.BaseType;
				} while (search != null);

				members = (MemberInfo[]) collected.ToArray(typeof (MemberInfo));
				mySerializableFieldsMap.Add(t, members); // cache the data for further use
			}

			return members;
		}

		// from the member's info creates a serializable pair name-type.
		// the name consists of object name (name of the field) and optionally '#' 
		// and a number. This is to handle the case when there are multiple
		// fields e.g. in classes and derived classes with the same name
		private void MapMemberToNameAndType(MemberInfo member, MemberInfo[] allMembers, out string name, out Type t)
		{
			t = ((FieldInfo) member).FieldType;

			// count is 1 plus the number of other same-named fields declared in this member's
			// declaring type or one of its bases. With Base.x and Derived.x, Derived.x counts
			// Base.x and becomes "x#2", while Base.x stays "x", because Derived is not assignable
			// from Base.
			int count = 1;
			for (int i=0; i<allMembers.Length; i++)
			{
				if (allMembers[i]==member)
				{
					continue;
				}

				if (allMembers[i].Name == member.Name
					&& allMembers[i].DeclaringType.IsAssignableFrom(member.DeclaringType))
				{
					count++;
				}
			}

			if (count == 1)
			{
				name = member.Name;
			}
			else
			{
				name = member.Name + '#' + count;
			}
		}

		public void Serialize(TextWriter textWriter, object graph)
		{
			// Closing the XmlTextWriter here also closes the TextWriter it wraps.
			XmlTextWriter xmlTextWriter = new XmlTextWriter (textWriter);
			try
			{
				Serialize (xmlTextWriter, graph);
			}
			finally
			{
				xmlTextWriter.Close();
			}
		}

		public void Serialize(Stream stream, object graph)
		{
			// This overload only flushes, leaving the caller's stream open.
			XmlTextWriter xmlTextWriter = new XmlTextWriter (stream, null);
			try
			{
				Serialize (xmlTextWriter, graph);
			}
			finally
			{
				xmlTextWriter.Flush();
			}
		}

		/// <summary>
		/// Walks the graph first so all types and top-level objects are known before any XML is
		/// written, then writes the TypeMap, the forward references and the object bodies.
		/// </summary>
		public void Serialize(XmlTextWriter writer, object graph)
		{
			writer.WriteStartElement ("ObjectGraph");
			// IntArray data is indexed by the id of an object;
			// ids start with 1, so slot 0 is a placeholder
			IntArray parentCount = new IntArray();
			parentCount.Add(0);

			ObjectIDGenerator generator = new ObjectIDGenerator();
			
			// hashtable stores objects themselves. This is 
			// to avoid generation of multiple references
			// for the same object that happen to be hashed
			// in the same bucket
			Hashtable topObjects = new Hashtable(null, new ObjectComparer());
			TypeRegistry typeReg = new TypeRegistry();
			Hashtable topObjectTypes = new Hashtable();
			// After the walk, the generator holds an id for every object reached, and the later
			// HasId calls return those same ids.
			VisitAllStartingWith (graph, myContext, new CountObjectParentsVisitor(parentCount, topObjects, typeReg, topObjectTypes), generator);

			bool firstTime;

			if (!topObjects.Contains(graph))
			{
				// root object can have 0 references if only visited once
				topObjects.Add (graph, graph);
				// GetId returns the root's existing id. Setting the count to 2 keeps the root
				// consistent with the rule that top-level objects were reached at least twice.
				parentCount [generator.GetId(graph, out firstTime)] = 2; // save extra refs to root object
			}

			writer.WriteStartElement ("TypeMap");
			IDictionaryEnumerator enu = typeReg.AssemblyMap.GetEnumerator();
			while (enu.MoveNext())
			{
				Assembly assem = (Assembly) enu.Key;
				writer.WriteStartElement ("Assembly");
				writer.WriteAttributeString ("name", assem.FullName);
				IDictionary dict = (IDictionary) enu.Value;
				foreach (Type t in dict.Keys)
				{
					string n = (string) dict[t];
					writer.WriteStartElement ("Type");
					writer.WriteAttributeString ("name", n);
					writer.WriteAttributeString ("type", t.FullName);
					writer.WriteEndElement();
				}
				writer.WriteEndElement(); // end Assembly
			}
			writer.WriteEndElement();	// end TypeMap

			// The root's ForwardRef is written first because Deserialize treats the first
			// ForwardRef as the root. The rest follow in Hashtable order, since they are found by
			// id.
			WriteForwardRef (graph, writer, typeReg, generator, (Type) topObjectTypes[graph]);
			foreach (object o in topObjects.Keys)
			{
				if (o == graph) 
				{
					continue;
				}
				WriteForwardRef(o, writer, typeReg, generator, (Type)topObjectTypes[o]);
			}

			Save (writer, graph, generator, parentCount, myContext, topObjects, typeReg, null);
			foreach (object top in topObjects.Keys)
			{
				if (top == graph)
				{
					continue;
				}
				Save (writer, top, generator, parentCount, myContext, topObjects, typeReg, null);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// The type comes from the type recorded during the walk, mapped to its short name. Arrays
		/// carry "len" so the reader can allocate them before their data, and strings carry their
		/// text.
		/// </summary>
		private void WriteForwardRef (object obj, XmlTextWriter writer, TypeRegistry typeReg, ObjectIDGenerator idGen, Type type)
		{
			writer.WriteStartElement ("ForwardRef");
			writer.WriteAttributeString ("type", typeReg.Map(type));
			// write array length
			if (obj.GetType().IsArray)
			{
				writer.WriteAttributeString ("len", ((Array)obj).Length.ToString(ourProvider));
			}
			bool firstTime;
			long id = idGen.HasId(obj, out firstTime);
			writer.WriteAttributeString ("ref", id.ToString(ourProvider));

			// strings carry their value in the forward reference
			if (obj.GetType() == typeof(string))
			{
				writer.WriteString(obj.ToString());
			}
			writer.WriteEndElement();
		}


		/// <summary>
		/// Writes one Object element. A top-level object gets only its "ref" id because its type
		/// was already given by its ForwardRef; any other object gets "type", plus "len" for an
		/// array.
		/// </summary>
		private void Save (XmlTextWriter writer, object obj, ObjectIDGenerator idGen, IntArray parentCount, StreamingContext context, Hashtable topObjects, TypeRegistry typeReg, string name)
		{
			// save the current object
			writer.WriteStartElement ("Object");

			bool isArray = obj.GetType().IsArray;
			bool isTopObject = topObjects.Contains(obj);
			 
			IEnumerableTypePair typePair = null;
			Type t = null;
			if (obj.GetType() != typeof(string))
			{
				typePair = ReadObjectData (obj, context);
				t = typePair.Type;
			}
			else
			{
				t = typeof(string);
			}

			bool firstTime;

			if (isTopObject)
			{
				// write reference
				long id = idGen.HasId(obj, out firstTime);
				if (!firstTime)
				{
					writer.WriteAttributeString ("ref", id.ToString(ourProvider));
				}
			}
			else
			{
				writer.WriteAttributeString ("type", typeReg.Map(t));
			}

			if (isArray && !isTopObject)
			{
				writer.WriteAttributeString ("len", ((Array)obj).Length.ToString(ourProvider));
			}

			if (name != null)
			{
				// some nodes do not need the name - array elements 
				// and top-level objects
				writer.WriteAttributeString ("name", name);
			}

			if (obj.GetType() == typeof(string))
			{
				if (!isTopObject)
				{
					// nobody had visited the string before
					writer.WriteString (obj.ToString());
				}
			}
			else
			{
				IEnumerable props = typePair.IEnumerable;
				foreach (NameTypeValue prop in props)
				{
					// Primitives, enums and strings are written as text with the invariant
					// culture, so the output does not depend on the current locale.
					if (prop.DeclaredType.IsPrimitive
						|| prop.DeclaredType.IsEnum
						|| prop.DeclaredType == typeof(string))
					{
						writer.WriteStartElement ("Data");
						if (!isArray)
						{
							writer.WriteAttributeString ("name", prop.Name);
						}
						if (prop.Value != null)
						{
							if (prop.Value is IFormattable)
							{
								IFormattable fm = (IFormattable) prop.Value;
								writer.WriteString (fm.ToString (null, ourProvider));
							}
							else
							{
								writer.WriteString (prop.Value.ToString());
							}
						}
						else
						{
							writer.WriteAttributeString ("null", "true");
						}
						writer.WriteEndElement();
					}
					else if (prop.DeclaredType.IsValueType || prop.Value == null || !topObjects.Contains (prop.Value))
					{
						// the object has not been visited yet, add a local copy of it
						if (prop.Value != null)
						{
							Save (writer, prop.Value, idGen, parentCount, context, topObjects, typeReg, isArray? null: prop.Name);
						}
						else
						{
							writer.WriteStartElement ("Object");
							writer.WriteAttributeString ("null", "true");
							if (!isArray)
							{
								writer.WriteAttributeString ("name", prop.Name);
							}
							writer.WriteEndElement();
						}
					}
					else
					{
						// the object has been visited and saved as a top-level element, save a reference
						bool second;
						// The id already exists from the walk, so HasId returns it unchanged.
						long id = idGen.HasId (prop.Value, out second);
						writer.WriteStartElement ("Ref");
						if (!isArray)
						{
							writer.WriteAttributeString ("name", prop.Name);
						}
						writer.WriteAttributeString ("ref", id.ToString(ourProvider));
						
						writer.WriteEndElement();
					}
				}
			}
			writer.WriteEndElement();
		}


		public CleanXmlFormatter()
		{
		}

		public CleanXmlFormatter(ISurrogateSelector selector, StreamingContext context)
		{
			mySurrogateSelector = selector;
			myContext = context;
		}

		public ISurrogateSelector SurrogateSelector
		{
			get
			{
				return mySurrogateSelector;
			}
			set
			{
				mySurrogateSelector = value;
			}
		}

		/// <summary>
		/// The default context carries all states and is used for both writing and reading unless
		/// replaced.
		/// </summary>
		private StreamingContext myContext = new StreamingContext(StreamingContextStates.All);

		public StreamingContext Context
		{
			get
			{
				return myContext;
			}
			set
			{
				myContext = value;
			}
		}

		public SerializationBinder Binder
		{
			get
			{
				return myBinder;
			}
			set
			{
				myBinder = value;
			}
		}

		// by visiting I mean scanning the structure of the object graph
		private void VisitAllStartingWith (object o, StreamingContext context, Visitor visitor, ObjectIDGenerator idGen)
		{
			if (o == null)
			{
				return;
			}

			ArrayList q = new ArrayList();
			q.Add(o);

			while (q.Count != 0)
			{
				object current = q[0];
				q.RemoveAt(0);
				bool firstTime;
				long id = idGen.GetId (current, out firstTime);
				if (firstTime)
				{
					IEnumerableTypePair pair = ReadObjectData (current, context);
					IEnumerable props = pair.IEnumerable;
					visitor.Visit (current, pair.Type, id);
					foreach (NameTypeValue prop in props)
					{
						if (prop.DeclaredType.IsEnum)
						{
							// enum types are registered so that their
							// values can be resolved on deserialization
							visitor.VisitEnumType(prop.DeclaredType);

							// do not follow the value
							continue;
						}

						if (prop.DeclaredType.IsPrimitive
							|| prop.DeclaredType == typeof(string)
							|| prop.Value == null)
						{
							// primitive types and strings are skipped
							continue;
						}

						// complex type
						q.Add (prop.Value); 
					}
				}
				else
				{
					visitor.VisitAgain (current, id);
				}
			}
		}

		/// <summary>
		/// A growable int list indexed by long, used for per-id parent counts. Capacity starts at
		/// 100 and doubles when full, and an index outside 0..Count-1 throws ArgumentException.
		/// </summary>
		private class IntArray
		{
			public void Add(int i)
			{
				if (myCount == myData.Length)
				{
					int[] newData = new int[myData.Length * 2];
					myData.CopyTo (newData, 0);
					myData = newData;
				}
				myData[myCount++] = i;
			}

			public int this[long index]
			{
				get
				{
					CheckIndex(index);
					return myData[index];
				}
				set
				{
					CheckIndex(index);
					myData[index] = value;
				}
			}

			private void CheckIndex (long index)
			{
				if (index >= myCount || index < 0)
				{
					throw new ArgumentException ("Index out of range");
				}
			}

			public long Count
			{
				get
				{
					return myCount;
				}
			}

			private long myCount = 0;
			private int[] myData = new int[100];
		}
	}
}
