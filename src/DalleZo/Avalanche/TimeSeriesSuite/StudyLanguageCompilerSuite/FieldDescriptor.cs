using System;
using System.Reflection;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite {
	/// <summary>
	/// Provides a method call descriptor for a manually defined
	/// variable. Contains the .Net field info, the name of
	/// the variable, and its type.
	/// </summary>
	public class FieldDescriptor {
		/// <summary>
		/// Name may differ from FieldInfo.Name when the field was added manually under another
		/// identifier.
		/// </summary>
		public readonly FieldInfo FieldInfo;
		public readonly string Name;
		public readonly Type FieldType;

		/// <summary>
		/// Fields are readonly, so a descriptor never changes after it is built.
		/// </summary>
		public FieldDescriptor(FieldInfo fi, string name, Type type) {
			FieldInfo = fi; Name = name; FieldType = type;
		}
	}
}
