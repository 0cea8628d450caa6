/*
 * Makes two operand expressions agree in type: an int side is wrapped in IntToDouble when the
 * other side is double, and any remaining mismatch is rejected.
 */
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite {
	/// <summary>
	/// Allows int to double automatic type conversions, if possible.
	/// </summary>
	public class AutomaticTypePromotionSupport {
    
		public static void CheckAndPromoteTypes (
        ref Expression e1, 
        ref Expression e2,
        ExpressionTypeMap typeMap,
        string errorMsg,
        SourceLocation loc) 
		{
			System.Type t1 = typeMap[e1];
			System.Type t2 = typeMap[e2];

			if (t1 == typeof(int) && t2 == typeof(double))
				e1 = new IntToDouble(e1);
			else if (t1 == typeof(double) && t2 == typeof(int))
				e2 = new IntToDouble(e2);

			// Wrapped operands read as double through the map's IntToDouble case, so only true
			// mismatches throw.
			if (typeMap[e1] != typeMap[e2])
				throw new CompileException(errorMsg, loc);
		}
	}
}
