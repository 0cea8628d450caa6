using System;
using System.Reflection;

using System.Web.Services.Protocols;
using System.Xml.Serialization;

using DalleZo.Utility;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;

namespace DalleZo.Utility.Serialization
{
	/// <summary>
	/// This SerializeationBinder shim allows type mismtaches between assemblies (version mismatch, be it 
	/// dld or hand built, should be allowed.
	/// </summary>
	public class MySerializationBinder : SerializationBinder
	{
		public MySerializationBinder() : base() {}

		/// <summary>
		/// Needs a match of the simple assembly name, version ignored, and type name among loaded
		/// assemblies; otherwise it returns null.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.GetName().Name == assemblyName.Split(',')[0].Trim())
				{
					foreach(Type t in a.GetTypes())
					{
						if (t.FullName == typeName)
						{
							return t;
						}
					}
				}
			}
			return null;
		}
	}
}
