/*
 * Turns a formatter's output into a string by decoding its bytes as UTF-8, and reverses this by
 * re-encoding the string; a round trip needs output that is valid UTF-8 text.
 */
using System.Runtime.Serialization;
using System.IO;
using System.Text;

namespace DalleZo.Utility.Serialization
{
	/// <summary>
	/// Summary description for StringSerializer.
	/// </summary>
	public class StringSerializer
	{
		public static string SerializeToString(IFormatter formatter, object graph)
		{
			MemoryStream m = new MemoryStream();
			formatter.Serialize(m, graph);
			return UTF8Encoding.UTF8.GetString(m.ToArray());
		}

		public static object DeserializeFromString(IFormatter formatter, string s)
		{
			MemoryStream m = new MemoryStream(UTF8Encoding.UTF8.GetBytes(s));
			return formatter.Deserialize(m);
		}
	}
}
