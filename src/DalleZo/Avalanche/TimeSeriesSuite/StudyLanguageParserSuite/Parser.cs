/*
 * Declares the study language's token kinds and a delegate type that reads a SourceLocation from a
 * TextReader.
 */
using System;
using System.IO;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite
{
	public enum TokenType
	{
		Identifier, 
		Char, 
		Integer, 
		Double, 
        If,
        Then,
        Else,
        With,
        Do,
		And,
		Or,
		Not,
		EOF,
		This,
		String,
		Enum
	}
	public delegate SourceLocation SourceLocationExtractor(TextReader sourceCode);
}
