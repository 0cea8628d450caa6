/*
 * Declares a lookup from an identifier string to the Expression it names.
 */
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	public interface IdentifierToExpressionMap
	{
		Expression Resolve(string identifier);
	}
}
