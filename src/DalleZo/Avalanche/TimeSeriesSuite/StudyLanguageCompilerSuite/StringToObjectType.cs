using System;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite {

	/// <summary>
	/// Given a string, such as "int", look up the corresponding
	/// .Net Type object. Acceptable strings include the four basic
	/// scalar types, the "vector" string which represents
	/// the built-in vector type, and any enums that were found
	/// by the given EnumFinder.
	/// </summary>
	public class StringToObjectType {

		/// <summary>
		/// Built-in names are checked first, so an enum named "int" or "vector" can never be
		/// reached. Any other name that is not a known enum throws.
		/// </summary>
		public static Type Resolve(string ty, EnumFinder enumFinder) {
			if (ty == "int")
				return typeof(int);
			if (ty == "long")
				return typeof(long);
			if (ty == "double")
				return typeof(double);
			if (ty == "bool")
				return typeof(bool);
			if (ty == "vector")
				return typeof(VectorFunction);
			// There is no source position here, so an error reports a dummy location.
			return enumFinder.Find(ty, new DummySourceLocation());
		}
	}
}
