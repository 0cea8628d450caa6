/*
 * Records a type by its assembly's full name, the type's full name and, when the assembly is not
 * built in memory, its code base, so the type can be found again later. The container passes such
 * a record by reference across application domains, and returning null from
 * InitializeLifetimeService gives it an unlimited remoting lease.
 */
using System;

using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	[Serializable]
	public class DynamicTypeIdentifier
	{
		private readonly string	AssemblyName;
		private readonly string AssemblyCodeBase;
		private readonly string TypeName;

		public DynamicTypeIdentifier(Type t)
		{
			AssemblyName = t.Assembly.FullName;
			if (!(t.Assembly is System.Reflection.Emit.AssemblyBuilder) && t.Assembly.GetType().FullName != "System.Reflection.Emit.InternalAssemblyBuilder")
			{
				AssemblyCodeBase = t.Assembly.CodeBase;
			}
			TypeName = t.FullName;
		}

		/// <summary>
		/// Prefers an already loaded assembly with the same full name, and only otherwise loads one
		/// from the saved code base, which is null for in-memory assemblies. GetType with true
		/// throws when the type is missing.
		/// </summary>
		public Type ExtractType()
		{
			System.Reflection.Assembly[] l = System.AppDomain.CurrentDomain.GetAssemblies();


			foreach(System.Reflection.Assembly o in l)
			{
				if (o.FullName == AssemblyName)
				{
					return o.GetType(TypeName, true);
				}
			}

			System.Reflection.Assembly a = System.Reflection.Assembly.LoadFrom(AssemblyCodeBase);
			return a.GetType(TypeName, true);
		}
	}

	public class DynamicTypeIdentifierContainer : MarshalByRefObject
	{
		private DynamicTypeIdentifier myId;

		public DynamicTypeIdentifierContainer()
		{ }

		public DynamicTypeIdentifierContainer(DynamicTypeIdentifier id)
		{
			myId = id;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public DynamicTypeIdentifier DynamicTypeIdentifier
		{
			get
			{
				return myId;
			}
			set
			{
				myId = value;
			}
		}
	}
}
