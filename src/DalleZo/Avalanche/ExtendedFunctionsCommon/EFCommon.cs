using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using DalleZo.Utility;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Expressions;

namespace DalleZo.Avalanche.ExtendedFunctionsCommon
{
	public class EFCommon
	{
		// ???????????????????????????????????????????????????????????????????????????????????????
		//    Here are a bunch of subroutines used for validating symbol and parameters
		//    for some of the expression functions.
		// ???????????????????????????????????????????????????????????????????????????????????????

		// IsValidMY -
		//
		//  This subroutine tests if an input string fits an expected format of a
		//  Month Year combination.  Besides an active month form (N!), we support
		//  two general forms:
		//		XY - where X is a month letter and Y is a one or two digit number
		//		YX - where Y is a one or two number and X is a month letter
		//
		private static bool IsValidMY(string s)
		{
			return (Regex.IsMatch(s, @"^%?[1-9][0-9]?!$")		// active month
				|| Regex.IsMatch(s, @"^[FGHJKMNQUVXZ][0-9][0-9]?$")
				|| Regex.IsMatch(s, @"^[0-9][0-9]?[FGHJKMNQUVXZ]$"));
		}
		// function
		//	IsValidSymbol
		//
		// Check if the string "s" is a valid symbol
		// This now supports quoted symbols
		private static bool IsValidSymbol(string s, SymbolValidityChecker checker)
		{	
			// A symbol also passes if it only validates once wrapped in single quotes, so symbols
			// containing spaces can be typed without quotes.
			return checker.IsValidSymbol(s) || checker.IsValidSymbol("'" + s + "'");
		}

		// ???????????????????????????????????????????????????????????????????????????????????????
		//    This is the biggest routine in the funtions expression file and it is what
		//    is used to pull out the parameters from the string that the expression editor
		//    gives us.  The string comes in as a simple long string, based on what was typed
		//    into the edit window.  We use the comma as a seprater for the parameters and
		//    we also make sure that we have valid contract specifications or symbols, based
		//    on what function we are running.
		// ???????????????????????????????????????????????????????????????????????????????????????

		// enum EERFParamTypes
		//
		// This simple enum lets us select what general parameter types the different
		// function chooses.
		//
		public enum EERFParamTypes
		{
			EERFPTMYOPTMY,
			EERFPTSYMSYM,
			EERFPTSYMSYMSYM,
			EERFPTSYMList,
			EERFPTROOTMYList
		};

		// ParseRawString
		//
		// Splits the raw parameters on the commas outside quotes, upper-cases
		// each parameter and validates them according to paramTypes.
		//
		// return list
		//
		public static string[] ParseRawString(
			string rawParameters,
			InputPosition pos,
			SymbolValidityChecker checker,
			EERFParamTypes paramTypes)
		{
			if (rawParameters == null)
			{
				throw new ExpressionException("Invalid parameters", pos);
			}

			// We are going to put all our info in a string builder that is a
			// cleaned upversion of the info that we have been sent from the
			// expression editor.  We know that it goes some sort of structure
			// individual parameters that are seperated by commas, so we are
			// going to make sure that the commas are real commas and not a 
			// comma that are part of some symbol string and we are going to
			// replace the actual commas with a #comma# string that means
			// comma.  This will allow us to split up string into parameters.
			StringReader rdr = new StringReader(rawParameters.Trim());

			StringBuilder sbuild = new StringBuilder();
			bool instr = false;
			bool indstr = false;
			int c = rdr.Read();
			char ch;

			// just step throught the character by character string of characters
			// and make our substitutions.
			while (c != -1)
			{
				ch = Convert.ToChar(c);
				// Single and double quotes switch independently, so a comma inside either kind of
				// quote stays part of the parameter. An unbalanced quote makes every later comma
				// literal.
				if (ch == '\'')
				{
					instr = (!instr);
				}
				if (ch == '\"')
				{
					indstr = (!indstr);
				}
				if (ch == ',' && (!instr) && (!indstr))
				{
					// The marker stands for a real separator; input that itself contains "#comma#"
					// would also be split there.
					sbuild.Append("#comma#");
				}
				else
				{
					sbuild.Append(ch);
				}

				c = rdr.Read();
			}

			// split it
			string[] slist = sbuild.ToString().Split(new string[]{"#comma#"}, StringSplitOptions.None);
			int i;

			// toupper the rest
			for (i = 0; i < slist.Length; i++)
				slist[i] = slist[i].ToUpperInvariant().Trim();
			switch (paramTypes)
			{
				//  EERFPTMYOPTMY
				//  Function accepts two Month/Year Contract Codes
				//
				case EERFParamTypes.EERFPTMYOPTMY:
					{
						// Split always returns at least one element, so this check never fires;
						// empty input gives one empty string that fails the month-year test
						// instead.
						if (slist.Length < 1)
						{
							throw new ExpressionException("Missing MonthYear Parameter", pos);
						}
						if (slist.Length > 2)
						{
							throw new ExpressionException("Too Many Parameters", pos);
						}
						if (!IsValidMY(slist[0]))
						{
							throw new ExpressionException("First parameter is not a valid MonthYear", pos);
						}
						if (slist.Length == 2 && !IsValidMY(slist[1]))
						{
							throw new ExpressionException("Second parameter is not a valid MonthYear", pos);
						}
						break;
					}
				//  EERFPTSYMSYM
				//  Function accepts two Symbol Parameters
				//
				case EERFParamTypes.EERFPTSYMSYM:
					{
						if (slist.Length < 2)
						{
							throw new ExpressionException("Missing Symbol Parameter" + 
								((slist.Length == 0) ? "s" : ""), pos);
						}
						if (slist.Length > 2)
						{
							throw new ExpressionException("Too Many Parameters", pos);
						}

						// one way to give error message at design time..cant be done otherwise
						if (checker != null)
						{
							if (!IsValidSymbol(slist[0], checker))
							{
								throw new ExpressionException("First parameter is not a valid Symbol", pos);
							}
							if (!IsValidSymbol(slist[1], checker))
							{
								throw new ExpressionException("Second parameter is not a valid Symbol", pos);
							}
						}
						break;
					}
				case EERFParamTypes.EERFPTSYMSYMSYM:
					{
						if (slist.Length < 3)
						{
							throw new ExpressionException("Missing Symbol Parameter" + 
								((slist.Length < 2) ? "s" : ""), pos);
						}
						if (slist.Length > 3)
						{
							throw new ExpressionException("Too Many Parameters", pos);
						}

						// one way to give error message at design time..cant be done otherwise
						if (checker != null)
						{
							if (!IsValidSymbol(slist[0], checker))
							{
								throw new ExpressionException("First parameter is not a valid Symbol", pos);
							}
							if (!IsValidSymbol(slist[1], checker))
							{
								throw new ExpressionException("Second parameter is not a valid Symbol", pos);
							}
							if (!IsValidSymbol(slist[2], checker))
							{
								throw new ExpressionException("Third parameter is not a valid Symbol", pos);
							}
						}
						break;
					}

				//  EERFPTROOTMYList
				//  Function accepts one Root Parameter and a list of Month Year
				//  parameters
				//
				case EERFParamTypes.EERFPTROOTMYList:
					{
						if (slist.Length < 1)
						{
							throw new ExpressionException("Missing Root Parameter", pos);
						}
						if (slist.Length < 2)
						{
							throw new ExpressionException("Missing MonthYear Parameter", pos);
						}

						// one way to give error message at design time..cant be done otherwise
						if (checker != null)
						{
							// The root is checked without the quoted retry, and the month codes
							// are only checked when a checker is given.
							if (!checker.IsValidSymbol(slist[0]))
							{
								throw new ExpressionException("First parameter is not a valid Root", pos);
							}
							for (i = 1; i < slist.Length; i++)
							{
								if (!IsValidMY(slist[i]))
								{
									throw new ExpressionException("Parameter #" + (i + 1).ToString() + " is not a valid MonthYear", pos);
								}
							}
						}
						break;
					}

				//  EERFPTSYMList
				//  Function accepts a list of symbols
				//
				case EERFParamTypes.EERFPTSYMList:
					{
						if (slist.Length < 1)
						{
							throw new ExpressionException("Missing Symbol Parameter", pos);
						}

						// one way to give error message at design time..cant be done otherwise
						if (checker != null)
						{
							// Starts at index 0, so every symbol is checked against the
							// checker.
							for (i = 0; i < slist.Length; i++)
							{
								if (!IsValidSymbol(slist[i], checker))
								{
									throw new ExpressionException("Parameter #" + (i + 1).ToString() + " is not a valid Symbol", pos);
								}
							}
						}

						break;
					}
			}
			return slist;
		}
	}
}
