/*
 * Declares an Exception subclass whose constructors forward a message, and optionally an inner
 * exception, unchanged to the base.
 */
using System;

namespace DalleZo.Utility
{
	public class CommandLineParserException : Exception
	{
		public CommandLineParserException(string s) : base(s)
		{
		}

		public CommandLineParserException(string s, Exception inner) : base(s, inner)
		{
		}
	}
}
