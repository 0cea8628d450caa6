/*
 * Maps between Type objects and "assembly:type" name strings for the serializer, caching both
 * directions in two static Hashtables. The static constructor seeds short names with no assembly
 * part for built-in types, so int maps to ":int32". GetNames derives a name for an uncached type
 * from its FullName and assembly simple name. GetType resolves a name through the cache and then
 * by loading, and caches any type it finds.
 */
using System;
using System.Collections;
using System.Reflection;

namespace DalleZo.Utility.Serialization {
	internal class TypeInfoCache {

		static Hashtable ourTypeToNameMap;
		static Hashtable ourNameToTypeMap;

		/// <summary>
		/// The type-to-name map keeps the first name added for a type, so these short names win
		/// over full names for the seeded types.
		/// </summary>
		static TypeInfoCache() {

			ourTypeToNameMap = new Hashtable();
			ourNameToTypeMap = new Hashtable();

            Add(typeof(object), null, "object");
			Add(typeof(bool), null, "bool");
			Add(typeof(char), null, "char");
			Add(typeof(string), null, "string");
			Add(typeof(byte), null, "byte");
			Add(typeof(sbyte), null, "sbyte");
			Add(typeof(short), null, "int16");
			Add(typeof(int), null, "int32");	// int is mapped to System.Int32
			Add(typeof(long), null, "int64");
            Add(typeof(ushort), null, "uint16");
            Add(typeof(uint), null, "uint32");
            Add(typeof(ulong), null, "uint64");
			Add(typeof(decimal), null, "decimal");
			Add(typeof(float), null, "float");
			Add(typeof(double), null, "double");
            Add(typeof(DateTime), null, "DateTime");
            Add(typeof(TimeSpan), null, "TimeSpan");            
		}

		public static Type GetType(string asmName, string typeName) {
			Param.NotNull(typeName);

			// A failed lookup is not cached, so every call for an unknown name repeats the full
			// search in LoadType.
			Type t = Find(asmName, typeName);
			if (t != null) {
				return t;
			}
			t = LoadType(asmName, typeName);
			if (t != null)
				Add(t, asmName, typeName);
			return t;
		}

		public static bool GetNames(Type t, out string asmName, out string typeName) {
            Param.NotNull(t);
            if (t == null) {
                asmName = null;
                typeName = null;
                return false;
            }

            if (Find(t, out asmName, out typeName)) {
				return true;
			}
			typeName = t.FullName;
			asmName = t.Assembly.GetName().Name;
			// Types from mscorlib get a null assembly part, giving names such as ":System.Guid".
			if (asmName == "mscorlib") {
				// in version 2.0 assembly name is not included anymore
				asmName = null;
			}
			Add(t, asmName, typeName);
			return true;
		}

		public static bool HasType(Type t) {
			Param.NotNull(t);
			return ourTypeToNameMap.Contains(t);
		}

		public static bool HasNames(string asmName, string typeName) {
			return ourNameToTypeMap.Contains(JoinNames(asmName, typeName));
		}

		private static string JoinNames(string asmName, string typeName) {
			// An assembly of null or "" yields the same key. For example, (null, "int32") gives
			// ":int32", and ("Lib", "N.T") gives "Lib:N.T".
			return asmName == null ? ":"+typeName : asmName + ":" + typeName;
		}

		private static bool SplitNames(string fullName, out string asmName, out string typeName) {
			int cix = fullName.IndexOf(':');
			if (cix < 0) {
				asmName = null;
				typeName = null;
				return false;
			}
			// A leading colon yields a null assembly name, so a name joined from "" splits back as
			// null.
			if (cix == 0) {
				asmName = null;
				typeName = fullName.Substring(1);
				return true;
			}
			asmName = fullName.Substring(0, cix);
			typeName = fullName.Substring(cix + 1);
			return true;
		}

		private static void Add(Type t, string asmName, string typeName) {
			string fullName = JoinNames(asmName, typeName);

			if (! ourTypeToNameMap.Contains(t)) {
				ourTypeToNameMap.Add(t, fullName);
			}
			// Hashtable.Add throws ArgumentException if the joined name is already a key, so each
			// name can map to only one type.
			ourNameToTypeMap.Add(fullName, t);
		}

		private static bool Find(Type t, out string asmName, out string typeName) {
			object fullNameO = ourTypeToNameMap[t];
			if (fullNameO == null) {
				asmName = null;
				typeName = null;
				return false;
			}
			return SplitNames((string)fullNameO, out asmName, out typeName);
		}

		private static Type Find(string asmName, string typeName) {
			object tO = ourNameToTypeMap[JoinNames(asmName, typeName)];
			if (tO == null) {
				return null;
			}
			return (Type)tO;
		}

		/// <summary>
		/// First tries Type.GetType on the bare name, which finds only types in the calling
		/// assembly or mscorlib. Next it checks the loaded assembly whose simple name matches, then
		/// Assembly.LoadWithPartialName, swallowing any load exception. An empty assembly name
		/// skips the last two steps.
		/// </summary>
		private static Type LoadType(string asmName, string typeName) {

			if (typeName == null) {
				return null;
			}

			// try to load type by its name
			Type res = Type.GetType(typeName);
			if (res != null) {
				return res;
			}

			// now look through loaded assemblies
			if (asmName != null && asmName.Length > 0) {
				AppDomain currDomain = AppDomain.CurrentDomain;
				Assembly[] asmArray = currDomain.GetAssemblies();
				foreach( Assembly a in asmArray) {
					string asmNameOfAsm = a.GetName().Name;
					if (asmNameOfAsm == asmName) { // found
						// Returns the first matching assembly's result even when that is null,
						// without falling through to the partial-name load.
						return a.GetType(typeName);
					} // else - continue
				}

				// now try to load from file or gac
				Assembly newAsm = null;
				try {
					newAsm = Assembly.LoadWithPartialName(asmName);
				}
				catch {
					newAsm = null;
				}
				if (newAsm != null) {
					return newAsm.GetType(typeName);
				}
			}
			return null;
		}
	}
}
