using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Diagnostics;

using DalleZo.Utility.UnitTests;


namespace DalleZo.Utility.Serialization
{
	/// <summary>
	/// This is a marker attribute for classes and fields.
	/// <para>
	///		Apply to any class and field that should be serialized as an IList.
	/// </para>
	/// </summary>
	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Field)]
	public class SerializeAsIList : Attribute
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public SerializeAsIList()
		{
		}
	}

	/// <summary>
	/// This is a marker attribute for classes and fields.
	/// <para>
	///		Apply to any class and field that should be serialized as an IDictionary.
	/// </para>
	/// </summary>
	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Field)]
	public class SerializeAsIDictionary : Attribute
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public SerializeAsIDictionary()
		{
		}
	}

    /// <summary>
    /// Marker for an attribute meant to be read with an alternative name.
    /// </summary>
    [AttributeUsage (AttributeTargets.Field)]
    public class AlternativeNameAttribute : Attribute
    {
        private string myName;

        /// <summary>
        /// Constructor, accepting an alternative tag name.
        /// </summary>
        public AlternativeNameAttribute(string name)
        {
            myName = name;
        }

        /// <summary>
        /// The name.
        /// </summary>
        public string Name
        {
            get {return myName;}
        }
    }

	/// <summary>
	/// Class for conversion of strings into enums.
	/// </summary>
	public class StringToEnum
	{
		/// <summary>
		/// Given a valid string and an enum type, will convert and return an enum value of that type.
		/// <para>
		/// 	The string is assumed to represent one of the enum values valid for the enum type.
		/// </para>
		/// <para>
		/// 	The enum value can be a literal, or be identified with an alternative
		/// 	name attribute for the enum field.
		/// </para>
		/// <para>
		/// 	Fallback to using <see cref="Enum.Parse"/> as a further
		/// 	assist to convert the string.
		/// </para>
		/// </summary>
        /// <param name="s">string to convert to enum</param>
        /// <param name="t">type of the enum</param>
		/// <returns>enum value of given type matching the string, if the
		/// conversion succeeded.</returns>
		/// <exception cref="System.ArgumentException">thrown if conversion fails.</exception>
		public static object Convert(string s, Type t)
		{
			Param.NotNull(s, t);
			Param.Check(t.IsEnum);

			FieldInfo[] fields = t.GetFields(BindingFlags.Static | BindingFlags.Public);
			foreach (FieldInfo fld in fields)
			{
				// Enum members are the public static literal fields; the check skips any other
				// static field the reflection call might return.
				if (fld.IsLiteral)
				{
					//	Match against literal values
					if (fld.Name == s)
					{
						object o = fld.GetValue(null);
						return Enum.ToObject(t, o);
					}

					//	Match against string attributes
					object[] anas =
						fld.GetCustomAttributes(typeof (AlternativeNameAttribute), false);
					// Several alternative names may sit on one member; the first member in
					// reflection order that has a match is used.
					foreach (AlternativeNameAttribute ana in anas)
						if (ana.Name == s)
						{
							object o = fld.GetValue(null);
							return Enum.ToObject(t, o);
						}
				}
			}

			//	Fallback
			try
			{
				// Enum.Parse also accepts numeric text and comma-separated flag lists such as "A,
				// B", which the loops above do not match.
				return Enum.Parse(t, s);
			}
			catch
			{
			}

			//	Give up
			throw new ArgumentException("Unable to convert string '"
				+s+ "' into an enum of type " +t.FullName);
		}
	}

	#region NamedValue

	/// <summary>
	/// A data structure representing a named value.
	/// <para>
	/// 	This is typically thought of as a processed element of an XML node.
	/// </para>
	/// </summary>
	[Serializable]
	public sealed class NamedValue
	{
		/// <summary>
		/// The name of the named value.
		/// </summary>
		public string Name;

		/// <summary>
		/// The value of the named value.
		/// </summary>
		public object Value;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="val">value</param>
		public NamedValue(string name, object val)
		{
			this.Name = name;
			this.Value = val;
		}
	}

	#endregion

	#region NamedValues

	/// <summary>
	/// A data structure representing a set of named values.
	/// <para>
	/// 	This is typically thought of as an XML node and its
	/// 	processed child elements.
	/// </para>
	/// </summary>
	[Serializable]
	public sealed class NamedValues
	{
		/// <summary>
		/// The name of the named value.
		/// </summary>
		private string myName;

		/// <summary>
		/// Named values mapped by name.
		/// </summary>
		private Hashtable myMap;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">name for the set</param>
		public NamedValues(string name)
		{
			myName = name;
			myMap = new Hashtable();
		}

		/// <summary>
		/// Number of named values that it holds.
		/// </summary>
		public int Count
		{
			get
			{
				return myMap.Count;
			}
		}

		#region Mutating Methods

		/// <summary>
		/// Add a given named value
		/// </summary>
		/// <param name="namedVal">to add</param>
		public void Add(NamedValue namedVal)
		{
			Param.NotNull(namedVal);
			Add(namedVal.Name, namedVal.Value);
		}

		/// <summary>
		/// Add a given named values
		/// </summary>
		/// <param name="namedVals">to add</param>
		public void Add(NamedValues namedVals)
		{
			Param.NotNull(namedVals);
			// A nested set is stored under its own Name, so two nested sets with the same name
			// overwrite each other.
			Add(namedVals.Name, namedVals);
		}

		/// <summary>
		/// Add a given named value
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="val">value</param>
		public void Add(string name, object val)
		{
			Param.NotNull(name);
			// Indexer assignment replaces an existing entry, so adding a name twice keeps only the
			// last value. A null value is stored as is.
			myMap[name] = val;
		}

		/// <summary>
		/// Remove a given named value
		/// </summary>
		/// <param name="name">name</param>
		public void Remove(string name)
		{
			Param.NotNull(name);
			myMap.Remove(name);
		}

		#endregion

		#region Recognizers

		/// <summary>
		/// Check if it has a named value for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>True if it has a named value for this name.</returns>
		public bool Contains(string name)
		{
			Param.NotNull(name);
			return myMap.Contains(name);
		}

		#endregion

		#region Accessors

		/// <summary>
		/// Get value for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		public object Get(string name)
		{
			Param.NotNull(name);
			// A missing name gives null, not an exception, so the typed getters below throw
			// NullReferenceException on a missing name for value types, since unboxing null fails.
			// GetString returns null instead.
			return myMap[name];
		}

		/// <summary>
		/// Get boolean for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public bool GetBoolean(string name)
		{
			Param.NotNull(name);
			// Unboxing needs the exact stored type: a boxed int read through GetInt64 throws
			// InvalidCastException even though the value would fit.
			return (bool) Get(name);
		}

		/// <summary>
		/// Get byte for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public byte GetByte(string name)
		{
			Param.NotNull(name);
			return (byte) Get(name);
		}

		/// <summary>
		/// Get char for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public char GetChar(string name)
		{
			Param.NotNull(name);
			return (char) Get(name);
		}

		/// <summary>
		/// Get string for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public string GetString(string name)
		{
			Param.NotNull(name);
			return (string) Get(name);
		}

		/// <summary>
		/// Get date-time for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public DateTime GetDateTime(string name)
		{
			Param.NotNull(name);
			return (DateTime) Get(name);
		}

		/// <summary>
		/// Get decimal for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public decimal GetDecimal(string name)
		{
			Param.NotNull(name);
			return (decimal) Get(name);
		}

		/// <summary>
		/// Get float for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public float GetFloat(string name)
		{
			Param.NotNull(name);
			return (float) Get(name);
		}

		/// <summary>
		/// Get double for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public double GetDouble(string name)
		{
			Param.NotNull(name);
			return (double) Get(name);
		}

		/// <summary>
		/// Get 16-bit integer for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public short GetInt16(string name)
		{
			Param.NotNull(name);
			return (short) Get(name);
		}

		/// <summary>
		/// Get 32-bit integer for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public int GetInt32(string name)
		{
			Param.NotNull(name);
			return (int) Get(name);
		}

		/// <summary>
		/// Get 64-bit integer for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public long GetInt64(string name)
		{
			Param.NotNull(name);
			return (long) Get(name);
		}

		/// <summary>
		/// Get unsigned 16-bit integer for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public ushort GetUInt16(string name)
		{
			Param.NotNull(name);
			return (ushort) Get(name);
		}

		/// <summary>
		/// Get unsigned 32-bit integer for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public uint GetUInt32(string name)
		{
			Param.NotNull(name);
			return (uint) Get(name);
		}

		/// <summary>
		/// Get unsigned 64-bit integer for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public ulong GetUInt64(string name)
		{
			Param.NotNull(name);
			return (ulong) Get(name);
		}

		#endregion

		#region Experimental and End-User Methods

		/// <summary>
		/// Gets a named value for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Named value, or null if there is none for this name.</returns>
		public NamedValue GetNamedValue (string name)
		{
			Param.NotNull(name);
			// A name stored with a null value still counts as present, so this returns a
			// NamedValue whose Value is null.
			if (!Contains (name)) return null;
			return new NamedValue (name, Get (name));
		}

		/// <summary>
		/// Gets a named values for a given name.
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>Named values, or null if there are none for this name.</returns>
		public NamedValues GetNamedValues (string name)
		{
			Param.NotNull(name);
			if (!Contains (name)) return null;
			// A present value that is not a NamedValues also gives null, just as a missing name
			// does.
			return Get (name) as NamedValues;
		}

		/// <summary>
		/// Convenient indexer for getting and setting values.
		/// </summary>
		public object this [string name]
		{
			get
			{
				Param.NotNull(name);
				return Get(name);
			}
			set
			{
				Param.NotNull(name);
				Add(name, value);
			}
		}


		/// <summary>
		/// The name attribute
		/// </summary>
		public string Name
		{
			get {return myName;}
		}

		/// <summary>
		/// List of names of the NamedValues in this set.
		/// </summary>
		public string[] Names
		{
			get
			{
				// The order of names follows the hashtable and is not insertion order. Names and
				// Values are two separate copies, so their orders are not guaranteed to line up.
				string[] n = new string[myMap.Count];
				myMap.Keys.CopyTo(n, 0);
				return n;
			}
		}

		/// <summary>
		/// List of values of the NamedValues in this set.
		/// </summary>
		public object[] Values
		{
			get
			{
				object[] vs = new object[myMap.Count];
				myMap.Values.CopyTo(vs, 0);
				return vs;
			}
		}

		#endregion

		#region Experimental and Programmer Methods

		#region Conditional Add

		/// <summary>
		/// Add a given name-value pair if the condition is true.
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="val">value</param>
		/// <param name="condition">condition</param>
		public void AddIf(string name, object val, bool condition)
		{
			Param.NotNull(name);
			// When the condition is false an existing entry under this name is kept, not removed.
			if (condition)
				myMap[name] = val;
		}

		/// <summary>
		/// Add a given name-value pair if the value is not null.
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="val">value</param>
		public void AddIfNotNull(string name, object val)
		{
			Param.NotNull(name);
			// A null value leaves any earlier value for this name in place.
			if (val != null)
				myMap[name] = val;
		}

		#endregion

		#region Safe Access

		/// <summary>
		/// Get value for a given name, or use a default value if it does not exist.
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="defaultVal">value to use on failure</param>
		/// <returns>Value</returns>
		public object SafeGet(string name, object defaultVal)
		{
			Param.NotNull(name);
			object val = myMap[name];
			// A stored null counts as missing, so the default is also used for names added with a
			// null value.
			if (val == null)
				val = defaultVal;
			return val;
		}

		/// <summary>
		/// Get boolean for a given name, or use a default value if it does not exist.
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="defaultVal">value to use on failure</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public bool SafeGetBoolean(string name, bool defaultVal)
		{
			Param.NotNull(name);
			// The default is boxed as the requested type, but a stored value of another boxed type
			// still throws InvalidCastException.
			return (bool) SafeGet(name, defaultVal);
		}

		/// <summary>
		/// Get 32-bit integer for a given name, or use a default value if it does not exist.
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="defaultVal">value to use on failure</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public int SafeGetInt32(string name, int defaultVal)
		{
			Param.NotNull(name);
			return (int) SafeGet(name, defaultVal);
		}

		/// <summary>
		/// Get 64-bit integer for a given name, or use a default value if it does not exist.
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="defaultVal">value to use on failure</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public long SafeGetInt64(string name, long defaultVal)
		{
			Param.NotNull(name);
			return (long) SafeGet(name, defaultVal);
		}

		/// <summary>
		/// Get double for a given name, or use a default value if it does not exist.
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="defaultVal">value to use on failure</param>
		/// <returns>Value</returns>
		/// <exception cref="System.InvalidCastException">if value cannot be cast.</exception>
		public double SafeGetDouble(string name, double defaultVal)
		{
			Param.NotNull(name);
			return (double) SafeGet(name, defaultVal);
		}

		/// <summary>
		/// Get string for a given name, or use a default value if it does not exist.
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="defaultVal">value to use on failure</param>
		/// <returns>Value</returns>
		public string SafeGetString(string name, string defaultVal)
		{
			Param.NotNull(name);
			return (string) SafeGet(name, defaultVal);
		}

		#endregion

		#region XML formatting

		/// <summary>
		/// The serialized XML representative of this instance.
		/// </summary>
		public string AsXml
		{
			get
			{
				HierarchicalXmlFormatter fmt = new HierarchicalXmlFormatter();
				// A null RootName is set the same way for writing and reading, so text from this
				// getter can be read back by the setter.
				fmt.RootName = null;
				fmt.BeginWrite();
				fmt.Serialize(this);
				fmt.EndWrite();
				return fmt.ContentAsXml;
			}
			set
			{
				Param.NotNull(value);

				HierarchicalXmlFormatter fmt = new HierarchicalXmlFormatter();
				fmt.RootName = null;
				fmt.BeginRead(value);
				NamedValues nvs = fmt.Deserialize() as NamedValues;
				fmt.EndRead();

				// Both the name and the map are taken from the parsed XML, so the name given to
				// the constructor is replaced. If the XML does not yield a NamedValues, nvs is
				// null and this throws NullReferenceException.
				myName = nvs.Name;
				myMap = nvs.myMap;
			}
		}

		/// <summary>
		/// Create a new instance from a given XML.
		/// </summary>
		public static NamedValues CreateFrom (string xml)
		{
			Param.NotNull(xml);
			// The placeholder name never survives: setting AsXml replaces it with the name stored
			// in the XML.
			NamedValues nvs = new NamedValues("dummy");
			nvs.AsXml = xml;
			return nvs;
		}

		#endregion

		#endregion

		#region UnitTests

		[UnitTest]
		static private void Test1()
		{
		}

		#endregion
	}

	#endregion

	/// <summary>
	/// Utility class for representing a formatter and a stream as a unit.
	/// </summary>
	public class HierarchicalAdapter
	{
		/// <summary>
		/// The given formatter.
		/// </summary>
		private IFormatter myExternalFormatter;

		/// <summary>
		/// The given stream.
		/// </summary>
		private Stream myExternalStream;

		/// <summary>
		/// If necessary this will contain a XML formatter.
		/// </summary>
		private HierarchicalXmlFormatter myInternalFormatter;

		/// <summary>
		/// True if the external formatter is commpatible with HierarchicalXmlFormatter
		/// and should be used directly.
		/// </summary>
		private bool myIsFormatterCompatible;

		/// <summary>
		/// If formatter is commpatible with HierarchicalXmlFormatter, this will
		/// indicate if the streams also match up.
		/// </summary>
		private bool myIsStreamCompatible;

		/// <summary>
		/// Given a formatter and a stream that may or may not be compatible with
		/// the special functions of <see cref="HierarchicalXmlFormatter"/>
		/// this class will adapt the two and deal with things appropriately.
		/// </summary>
		/// <param name="formatter">formatter</param>
		/// <param name="stream">stream</param>
		public HierarchicalAdapter(IFormatter formatter, Stream stream)
		{
			myExternalFormatter = formatter;
			myExternalStream = stream;
			myInternalFormatter = null;
			myIsFormatterCompatible = myExternalFormatter is HierarchicalXmlFormatter;
			// The stream match is known only once a cycle starts and the formatter's streams can
			// be compared.
			myIsStreamCompatible = false;		//	Initialized appropriately in BeginRead/BeginWrite
		}

		/// <summary>
		/// Begin a read cycle.
		/// </summary>
		public void BeginRead()
		{
			if (myIsFormatterCompatible)
			{
				// A compatible formatter is used as is: no wrapper object is read, and nothing is
				// done to its streams here. The stream match is only recorded.
				myInternalFormatter = myExternalFormatter as HierarchicalXmlFormatter;
				myIsStreamCompatible = myInternalFormatter.ReadStream == myExternalStream;
				return;
			}

			// An incompatible formatter carries the XML formatter itself as a serialized object in
			// the stream; EndWrite writes it the same way, so reads and writes must pair the same
			// outer formatter type.
			myInternalFormatter = (HierarchicalXmlFormatter) myExternalFormatter.Deserialize(myExternalStream);
			// Context and binder are copied from the outer formatter, not taken from the
			// deserialized one, so the caller's settings win.
			myInternalFormatter.Context = myExternalFormatter.Context;
			myInternalFormatter.Binder = myExternalFormatter.Binder;

			myInternalFormatter.BeginRead();
		}

		/// <summary>
		/// End a read cycle.
		/// </summary>
		public void EndRead()
		{
			myInternalFormatter = null;
		}

		/// <summary>
		/// Begin a write cycle.
		/// </summary>
		public void BeginWrite()
		{
			if (myIsFormatterCompatible)
			{
				myInternalFormatter = myExternalFormatter as HierarchicalXmlFormatter;
				myIsStreamCompatible = myInternalFormatter.WriteStream == myExternalStream;
				return;
			}

			myInternalFormatter = new HierarchicalXmlFormatter();
			myInternalFormatter.Context = myExternalFormatter.Context;
			myInternalFormatter.Binder = myExternalFormatter.Binder;

			myInternalFormatter.BeginWrite();
		}

		/// <summary>
		/// End a write cycle.
		/// </summary>
		public void EndWrite()
		{
			// Only the wrapped case has anything to flush: the XML content is closed first and
			// then the whole inner formatter is written through the outer one. Reversing these two
			// steps would write unfinished content.
			if (! myIsFormatterCompatible)
			{
				myInternalFormatter.EndWrite();
				myExternalFormatter.Serialize(myExternalStream, myInternalFormatter);
			}

			// After the cycle ends, Formatter returns null until the next Begin call.
			myInternalFormatter = null;
		}

		/// <summary>
		/// The internal formatter.
		/// </summary>
		public HierarchicalXmlFormatter Formatter
		{
			get {return myInternalFormatter;}
		}

		/// <summary>
		/// The internal read stream.
		/// </summary>
		public Stream ReadStream
		{
			get
			{
				// When compatible, the caller's stream is reported even if it differs from the
				// formatter's own stream; myIsStreamCompatible holds whether they match.
				if (myIsFormatterCompatible)
					return myExternalStream;
				// In the wrapped case this needs a read or write cycle in progress, because
				// myInternalFormatter is null outside one.
				return myInternalFormatter.ReadStream;
			}
		}

		/// <summary>
		/// The internal write stream.
		/// </summary>
		public Stream WriteStream
		{
			get
			{
				if (myIsFormatterCompatible)
					return myExternalStream;
				return myInternalFormatter.WriteStream;
			}
		}
	}

	/// <summary>
	/// Utility class for for serializing to and from XML conveniently.
	/// </summary>
	public class HierarchicalWriteAdapter
	{
		private HierarchicalAdapter myAdapter;

		/// <summary>
		/// Given a formatter and a stream this initializes everything and
		/// begins a write (serialize) cycle.
		/// </summary>
		/// <param name="formatter">formatter</param>
		/// <param name="stream">stream</param>
		public HierarchicalWriteAdapter(IFormatter formatter, Stream stream)
		{
			myAdapter = new HierarchicalAdapter(formatter, stream);
			// The write cycle starts in the constructor; Flush must be called to end it, or
			// nothing reaches the stream in the wrapped case.
			myAdapter.BeginWrite();
		}

		/// <summary>
		/// Flushes current write cycle.
		/// </summary>
		public void Flush()
		{
			myAdapter.EndWrite();
		}

		/// <summary>
		/// The internal Formatter.
		/// </summary>
		public HierarchicalXmlFormatter Formatter
		{
			get {return myAdapter.Formatter;}
		}

		/// <summary>
		/// The internal WriteStream.
		/// </summary>
		public Stream WriteStream
		{
			get {return myAdapter.WriteStream;}
		}

		/// <summary>
		/// Delegates to underlying formatter.
		/// </summary>
		public void Serialize(object graph, string xmlTag)
		{
			Param.NotNull(graph, xmlTag);
			Formatter.Serialize(graph, xmlTag);
		}
	}

	/// <summary>
	/// Utility class for for serializing to and from XML conveniently.
	/// </summary>
	public class HierarchicalReadAdapter
	{
		private HierarchicalAdapter myAdapter;

		/// <summary>
		/// Given a formatter and a stream this initializes everything and
		/// begins a read (deserialize) cycle.
		/// </summary>
		/// <param name="formatter">formatter</param>
		/// <param name="stream">stream</param>
		public HierarchicalReadAdapter(IFormatter formatter, Stream stream)
		{
			myAdapter = new HierarchicalAdapter(formatter, stream);
			// Construction reads the wrapped formatter from the stream right away, so the stream
			// must be positioned at it.
			myAdapter.BeginRead();
		}

		/// <summary>
		/// Flushes current read cycle.
		/// </summary>
		public void Flush()
		{
			myAdapter.EndRead();
		}

		/// <summary>
		/// The internal Formatter.
		/// </summary>
		public HierarchicalXmlFormatter Formatter
		{
			get {return myAdapter.Formatter;}
		}

		/// <summary>
		/// The internal ReadStream.
		/// </summary>
		public Stream ReadStream
		{
			get {return myAdapter.ReadStream;}
		}

		/// <summary>
		/// Peek the name of the next node.
		/// </summary>
		/// <returns>Name of the next node.</returns>
		public string PeekNodeName()
		{
			return Formatter.PeekNodeName();
		}

		/// <summary>
		/// Deserialize the current node.
		/// </summary>
		/// <returns>The deserialized object.</returns>
		public object Deserialize()
		{
			return Formatter.Deserialize();
		}

		/// <summary>
		/// If the next node is a given node name, deserialize, otherwise
		/// return the given default value.
		/// </summary>
		/// <param name="nodeName">expected node name</param>
		/// <param name="defaultValue">value to use if the next node has another name</param>
		/// <returns>The deserialized object, or the default value.</returns>
		public object DeserializeIfNodeName(string nodeName, object defaultValue)
		{
			Param.NotNull(nodeName);
			// Peeking does not consume the node, so on a mismatch the next read still sees that
			// node.
			if (Formatter.PeekNodeName() == nodeName)
				return Deserialize();
			return defaultValue;
		}
	}
}
