using System;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite {
	/// <summary>
	/// Provides the type translation that takes parse time "BoundVector"
	/// to runtime VectorFunction.
	/// </summary>
	public class BoundVectorTypeTranslator {
		/// <summary>
		/// Used when a field must hold a parse-time value: BoundVector fields are declared as
		/// VectorFunction, and every other type passes through unchanged.
		/// </summary>
		public static Type Translate(System.Type t) {
			if (t == typeof(BoundVector))
				return typeof(VectorFunction);
			return t;
		}
    }
}
