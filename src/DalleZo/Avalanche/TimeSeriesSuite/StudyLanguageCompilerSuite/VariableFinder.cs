using System;
using System.Collections;
using System.Reflection;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite {
	/// <summary>
	/// Used by the compiler to locate fields inside build-in types.
	/// </summary>
	public class VariableFinder {
		/// <summary>
		/// A list, not a dictionary, so that duplicate names are kept and reported as ambiguous in
		/// Find.
		/// </summary>
		private ArrayList myFields = new ArrayList();

		/// <summary>
		/// Gets every public static field out of the type and add it to the
		/// search space.
		/// </summary>
		/// <param name="t"></param>
		public void Add(Type t) {
			FieldInfo[] fields = t.GetFields(BindingFlags.Static | BindingFlags.Public);
			foreach (FieldInfo fld in fields) {
				// The CLR field name becomes the study identifier. Fields from different types
				// that share a name make Find throw.
				Add(fld, fld.Name, fld.FieldType);
			}
		}

		/// <summary>
		/// Adds a manually defined field to the search space.
		/// </summary>
		/// <param name="field"></param>
		/// <param name="name"></param>
		/// <param name="fieldType"></param>
		public void Add(FieldInfo field, string name, Type fieldType) {
			myFields.Add(new FieldDescriptor(field, name, fieldType));
		}

		/// <summary>
		/// Locate a manually defined variable given its name. Returns
		/// a description of that variable. If more than one variable
		/// of a given name is found, or no variables found,
		/// a CompileException is thrown.
		/// </summary>
		/// <param name="fieldName"></param>
		/// <param name="loc"></param>
		/// <returns></returns>
		public FieldDescriptor Find(string fieldName, SourceLocation loc) {
			// The scan always runs over every entry, so a duplicate is caught even after the first
			// match.
			FieldDescriptor found = null;
			foreach (FieldDescriptor fd in myFields) {
				if (fd.Name == fieldName) {
					if (found == null)
						found = fd;
					else
						throw new CompileException("More than one matching variable found for identifier " + fieldName, loc);
				}
			}

			if (found != null)
				return found;
			throw new CompileException("No matching variables found for identifier " + fieldName, loc);
		}
	}
}
