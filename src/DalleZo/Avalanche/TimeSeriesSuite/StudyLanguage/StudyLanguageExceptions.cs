using System;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{
	/// <summary>
	/// Summary description for StudyLanguageException.
	/// </summary>
	public class StudyLanguageException : Exception
	{
		/// <summary>
		/// Constructs a new instance of that Exception with the specified parameters.
		/// </summary>
		/// <param name="message">The throwing instance will supply a message.</param>
		/// <param name="location">The location in source code.</param>
		public StudyLanguageException(string message, SourceLocation location)
			: base(message)
		{
			// The location is kept so callers can point to the failing place in the study's
			// source.
			myLocation = location;
		}


		/// <summary>
		/// The location of the error in the source file
		/// </summary>
		public SourceLocation Location 
		{
			get 
			{ 
				return myLocation; 
			}
		}


		private SourceLocation myLocation;
	}


	/// <summary>
	/// Summary description for ParseException.
	/// </summary>
	public class ParseException : StudyLanguageException
	{
        /// <summary>
        /// Constructs a new instance of that Exception with the specified parameters.
        /// </summary>
        /// <param name="message">The throwing instance will supply a message.</param>
        /// <param name="location">The location in source code.</param>
		public ParseException(string message, SourceLocation location)
			: base(message, location)
		{
		}
	}


	/// <summary>
	/// Summary description for CompileException.
	/// </summary>
	public class CompileException : StudyLanguageException
	{
        /// <summary>
        /// Constructs a new instance of that Exception with the specified parameters.
        /// </summary>
        /// <param name="message">The throwing instance will supply a message.</param>
        /// <param name="location">The location in source code.</param>
		public CompileException(string message, SourceLocation location)
			: base(message, location)
		{
		}
	}
}
