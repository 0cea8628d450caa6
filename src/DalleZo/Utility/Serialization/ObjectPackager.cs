/*
 * Packs an object graph into a byte array with a BinaryFormatter and unpacks it again. Both
 * directions build the formatter the same way, so a surrogate selector and context dictionary
 * given for serializing should be given again for deserializing. The packed result also records
 * the graph's runtime type.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace DalleZo.Utility.Serialization
{
	/// <summary>
	/// Turns object graphs into PackagedObjects and back through binary serialization, with an
	/// optional surrogate selector and a context dictionary that the serialized objects read as
	/// StreamingContext.Context.
	/// </summary>
	public class ObjectPackager
	{
		/// <summary>
		/// Only static members exist, so instances are never created.
		/// </summary>
		private ObjectPackager()
		{
		}

		public static PackagedObjects Serialize(object graph, IDictionary context)
		{
			return Serialize(graph, null, context);
		}

		public static PackagedObjects Serialize(object graph, ISurrogateSelector selector, IDictionary context)
		{
			BinaryFormatter formatter = CreateFormatter(selector, context);
			using (MemoryStream stream = new MemoryStream())
			{
				formatter.Serialize(stream, graph);
				// A null graph is still serialized, and its recorded type is null.
				return new PackagedObjects(stream.ToArray(), graph == null ? null : graph.GetType());
			}
		}

		public static object Deserialize(PackagedObjects package, ISurrogateSelector selector, IDictionary context)
		{
			// The package is checked with Param.NotNull before its data is read.
			Param.NotNull(package);
			BinaryFormatter formatter = CreateFormatter(selector, context);
			using (MemoryStream stream = new MemoryStream(package.GetData()))
			{
				return formatter.Deserialize(stream);
			}
		}

		private static BinaryFormatter CreateFormatter(ISurrogateSelector selector, IDictionary context)
		{
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.SurrogateSelector = selector;
			// StreamingContextStates.All with the dictionary as Context lets ISerializable
			// constructors and surrogates read the caller's dictionary from their
			// StreamingContext.
			formatter.Context = new StreamingContext(StreamingContextStates.All, context);
			return formatter;
		}
	}
}
