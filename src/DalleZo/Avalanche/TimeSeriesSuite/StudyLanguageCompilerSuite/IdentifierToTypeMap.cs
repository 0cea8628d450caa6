/*
 * Declares a lookup that gives the System.Type bound to an identifier string.
 */
using System;

using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	public interface IdentifierToTypeMap 
	{ 
	    Type TypeOf(string identifier);
	}
}
