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
		/// Needs an exact match of full assembly name, version included, and type name among loaded
		/// assemblies; otherwise it returns null.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.FullName == assemblyName)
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
