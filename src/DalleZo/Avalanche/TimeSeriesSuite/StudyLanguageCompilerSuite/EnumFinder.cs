using System;
using System.Collections;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite {
	/// <summary>
	/// Locate enum types by name and provided its type information.
	/// </summary>
	public class EnumFinder {

		/// <summary>
		/// Enum types are held by type; lookup uses the short Type.Name, so the namespace is
		/// ignored.
		/// </summary>
		private ArrayList myEnums = new ArrayList();

		/// <summary>
		/// Add the specified type to the searchable space. This
		/// type should be an enum and is required if an expression
		/// such as "PriceStyle.Close" is to be accepted by the
		/// compiler.
		/// </summary>
		/// <param name="t"></param>
		public void Add(Type t) {
			myEnums.Add(t);
		}

		/// <summary>
		/// Returns the single enum whose short name matches. It throws if none match, or if two
		/// added types share a short name.
		/// </summary>
		public Type Find(string enumName, SourceLocation loc) {
			Type found = null;
			foreach (Type t in myEnums) {
				if (t.Name == enumName) {
					if (found == null)
						found = t;
					else
						throw new CompileException("More than one matching enum found.", loc);
				}
			}

			if (found != null)
				return found;
			throw new CompileException("No matching enum found", loc);
		}
	}
}
