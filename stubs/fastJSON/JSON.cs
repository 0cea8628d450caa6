// Stand-in for the fastJSON library's JSON class: Parse turns JSON text into plain objects. The
// parsing is handed on to Newtonsoft.Json.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace fastJSON
{
	public class JSON
	{
		private static readonly JSON ourInstance = new JSON();

		public static JSON Instance
		{
			get { return ourInstance; }
		}

		/// <summary>
		/// An object becomes Dictionary&lt;string, object&gt;, an array ArrayList, a string string,
		/// an integer long, a fraction double, true/false bool, null null. Text that is not JSON
		/// throws.
		/// </summary>
		public object Parse(string json)
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
			{
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				JToken token = JToken.ReadFrom(reader);
				if (reader.Read())
					throw new JsonReaderException("Additional text after the JSON value");
				return ToPlain(token);
			}
		}

		private static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JProperty property in ((JObject)token).Properties())
						dict[property.Name] = ToPlain(property.Value);
					return dict;
				case JTokenType.Array:
					ArrayList list = new ArrayList();
					foreach (JToken item in (JArray)token)
						list.Add(ToPlain(item));
					return list;
				case JTokenType.Null:
					return null;
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
