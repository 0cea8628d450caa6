/*
 * Turns a named extended function and its already-split parameters into one expression string
 * built from quoted symbols and arithmetic. The constructor does all the work: it branches on the
 * upper-cased function name, builds each leg's symbol text, and records the parameters it used.
 * After that the object only reports Expression, DisplayName and InputParameters. Month-year codes
 * pass through GetMY or GetYM, depending on which order a given leg's root expects. An
 * unrecognised name leaves Expression and DisplayName null and InputParameters empty.
 */
using System;
using System.Collections.Generic;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Expressions;

namespace DalleZo.Avalanche.ExtendedFunctionsCommon
{
	//  ===================================================================
	//  A Class which generates an expression for the more complex expression
	//  functions.  This could be easily extended to generate more and more
	//  complicated functions that will continue to be recorded correctly.
	//  ===================================================================
	//
	internal class ExtendedExpressionGenerator
	{
		/// <summary>
		/// Set once by the constructor. Arb and crack branches store the raw text including any
		/// leading %, while the two- and three-symbol branches store SymbolName.Decoded forms.
		/// </summary>
		private string[] myInputParameters;
		private string myExpression;
		private string myDisplayName;


		// ================================================================
		public ExtendedExpressionGenerator(string name, string[] parameters, bool recordExpression)
		// ================================================================
		{
			// e stays null unless a branch assigns it, so an unknown function name yields a null
			// Expression.
			string e = null;
			List<string> inputParameters = new List<string>();
			string s = "";

			int i;

			// Upper-casing makes the match ignore case; each branch then sets its own mixed-case
			// display name.
			switch (name.ToUpperInvariant())
			{
				// SugarArb uses a raw/white sugar spread and converts the results
				//  into dollars per ton
				//
				case "SUGARARB": 
					{
						myDisplayName = "SugarArb";

						string lo = "";
						string l = parameters[0];
						inputParameters.Add(l);
						// A leading % is removed before the month is normalised and then put back
						// inside the quote ahead of the root, so "%H7" produces a leg beginning
						// '%W H7-ENC'.
						if (l.StartsWith("%"))
						{
							l = l.Substring(1);
							lo = "%";
						}

						string st = "";
						if (parameters.Length > 1)
						{
							string p = parameters[1];
							inputParameters.Add(p);
							string s1 = p;
							if (s1.StartsWith("%"))
							{
								s1 = s1.Substring(1);
								st = "%";
							}
							// With two parameters, each leg takes its month and its % prefix from
							// its own parameter, so the legs can name different contracts.
							e = "'" + lo + "W " + GetMY(l) + "-ENC'" + s + " - '" + st + "SB " + GetMY(s1) + "'" + s +
								" * 22.0462";
						}
						else
						{	
							// With one parameter, both legs use the first parameter's month and
							// its % prefix.
							e = "'" + lo + "W " + GetMY(l) + "-ENC'" + s + " - '" + lo + "SB " + GetMY(l) + "'" + s +
								" * 22.0462";
						}	
						break;
					}

				// CoffeeArb uses a raw coffee and coffee spread and converts the results
				//  into cents per pound
				//
				case "COFFEEARB":
					{
						myDisplayName = "CoffeeArb";
						string lo = "";
						string l = parameters[0];
						inputParameters.Add(l);
						if (l.StartsWith("%"))
						{
							l = l.Substring(1);
							lo = "%";
						}

						string st = "";
						if (parameters.Length > 1)
						{
							string p = parameters[1];
							inputParameters.Add(p);
							string s1 = p;
							if (s1.StartsWith("%"))
							{
								s1 = s1.Substring(1);
								st = "%";
							}
							e = "'" + lo + "RC " + GetMY(l) + "-ENC'" + s + " / 22.0462 - '" + st + "KC " +
								GetMY(s1) + "'" + s;
						}
						else
						{	
							e = "'" + lo + "RC " + GetMY(l) + "-ENC'" + s + " / 22.0462 - '" + lo + "KC " +
								GetMY(l) + "'" + s;
						}	

						break;
					}
				// CocoaArb uses a nation cocoa spread and converts the results
				//   into dollar per ton with a pounds sterling currency.
				//
				case "COCOAARB":
					{
						myDisplayName = "CocoaArb";
						string lo = "";
						string l = parameters[0];
						inputParameters.Add(l);
						if (l.StartsWith("%"))
						{
							l = l.Substring(1);
							lo = "%";
						}

						string st = "";
						if (parameters.Length > 1)
						{
							string p = parameters[1];
							inputParameters.Add(p);
							string s1 = p;
							if (s1.StartsWith("%"))
							{
								s1 = s1.Substring(1);
								st = "%";
							}
							// Unlike the other arbs, the second parameter's month feeds the first
							// (CC) leg, and the first parameter's month feeds the subtracted C
							// leg.
							e = "'" + st + "CC " + GetMY(s1) + "'" + s + " * 'GBP A0-FX' - '" + lo + "C " +
								GetMY(l) + "-ENC'" + s;
						}
						else
						{	
							e = "'" + lo + "CC " + GetMY(l) + "'" + s + " * 'GBP A0-FX' - '" + lo + "C " +
								GetMY(l) + "-ENC'" + s;
						}	
						break;
					}
				// HeatCrack gives the difference between heating oil and crude oil
				//
				case "HEATCRACK":
					{
						myDisplayName = "HeatCrack";
						string lo = "";
						string l = parameters[0];
						inputParameters.Add(l);
						if (l.StartsWith("%"))
						{
							l = l.Substring(1);
							lo = "%";
						}
						string st = "";
						if (parameters.Length > 1)
						{
							string p = parameters[1];
							inputParameters.Add(p);
							string s1 = p;
							if (s1.StartsWith("%"))
							{
								s1 = s1.Substring(1);
								st = "%";
							}
							// Both crack legs use GetMY letter-first order; the HO leg is scaled
							// before CL is subtracted.
							e = "'" + lo + "HO " + GetMY(l) + "'" + s + " * 42 - '" + st + "CL " + GetMY(s1) + "'" +
								s;
						}
						else
						{	
							e = "'" + lo + "HO " + GetMY(l) + "'" + s + " * 42 - '" + lo + "CL " + GetMY(l) + "'" +
								s;
						}
						break;
					}
				// GasCrack gives the difference between gasoline and crude oil
				//
				case "GASCRACK":
					{
						myDisplayName = "GasCrack";
						string lo = "";
						string l = parameters[0];
						inputParameters.Add(l);
						if (l.StartsWith("%"))
						{
							l = l.Substring(1);
							lo = "%";
						}
						string st = "";
						if (parameters.Length > 1)
						{
							string p = parameters[1];
							inputParameters.Add(p);
							string s1 = p;
							if (s1.StartsWith("%"))
							{
								s1 = s1.Substring(1);
								st = "%";
							}
							e = "'" + lo + "XRB " + GetMY(l) + "'" + s + " * 42 - '" + st + "CL " + GetMY(s1) + "'" +
								s;
						}
						else
						{	
							e = "'" + lo + "XRB " + GetMY(l) + "'" + s + " * 42 - '" + lo + "CL " + GetMY(l) + "'" +
								s;
						}
						break;
					}
				// GasoilCrack gives the gasoil- brent crack implied in ICE calendar
				//
				case "GASOILCRACK":
					{
						myDisplayName = "GasoilCrack";
						string lo = "";
						string l = parameters[0];
						inputParameters.Add(l);
						if (l.StartsWith("%"))
						{
							l = l.Substring(1);
							lo = "%";
						}
						string st = "";
						if (parameters.Length > 1)
						{
							string p = parameters[1];
							inputParameters.Add(p);
							string s1 = p;
							if (s1.StartsWith("%"))
							{
								s1 = s1.Substring(1);
								st = "%";
							}
							// Both legs use GetYM here, so a letter-first code such as "H7"
							// becomes "7H" inside the ICE symbols.
							e = "'" + lo + "GAS " + GetYM(l) + "-ICE'" + s + " / 7.45 - '" + st + "BRN " +
								GetYM(s1) + "-ICE'" + s;
						}
						else
						{	
							e = "'" + lo + "GAS " + GetYM(l) + "-ICE'" + s + " / 7.45 - '" + lo + "BRN " +
								GetYM(l) + "-ICE'" + s;
						}
						break;
					}
				// HOGO calculates the economic arb of heating oil and gasoil in ICE new york calendar
				//
				case "HOGO":
					{
						myDisplayName = "HOGO";
						string lo = "";
						string l = parameters[0];
						inputParameters.Add(l);
						if (l.StartsWith("%"))
						{
							l = l.Substring(1);
							lo = "%";
						}
						string st = "";
						if (parameters.Length > 1)
						{
							string p = parameters[1];
							inputParameters.Add(p);
							string s1 = p;
							if (s1.StartsWith("%"))
							{
								s1 = s1.Substring(1);
								st = "%";
							}
							// The HO leg uses letter-first order from GetMY while the GAS leg uses
							// digit-first order from GetYM, so the single code "H7" yields HO H7
							// and GAS 7H-ICE.
							e = "'" + lo + "HO " + GetMY(l) + "'" + s + " - '" + st + "GAS " + GetYM(s1) + "-ICE'" +
								s + " / 313";
						}
						else
						{	
							e = "'" + lo + "HO " + GetMY(l) + "'" + s + " - '" + lo + "GAS " + GetYM(l) + "-ICE'" + s +
								" / 313";
						}
						break;
					}
				// BRENTWTI take difference between brent and wti crude contracts
				//
				case "BRENTWTI":
					{
						myDisplayName = "BRENTWTI";
						string lo = "";
						string l = parameters[0];
						inputParameters.Add(l);
						if (l.StartsWith("%"))
						{
							l = l.Substring(1);
							lo = "%";
						}
						string st = "";
						if (parameters.Length > 1)
						{
							string p = parameters[1];
							inputParameters.Add(p);
							string s1 = p;
							if (s1.StartsWith("%"))
							{
								s1 = s1.Substring(1);
								st = "%";
							}
							// BRN takes digit-first order with the -ICE suffix, while CL takes
							// letter-first order, mirroring the HOGO mix of calendars.
							e = "'" + lo + "BRN " + GetYM(l) + "-ICE'" + s + " - '" + st + "CL " + GetMY(s1) + "'" +
								s;
						}
						else
						{	
							e = "'" + lo + "BRN " + GetYM(l) + "-ICE'" + s + " - '" + lo + "CL " + GetMY(l) + "'" +
								s;
						}
						break;
					}

				// simple additive function to calculate averages
				//
				case "AVG":
					{
						myDisplayName = "AVG";
						// Each parameter becomes one term. With three parameters A, B and C the
						// result is "(A + B + C) / 3"; a single parameter is left undivided, and
						// zero parameters leave e null.
						int count = parameters.Length;
						for (i = 0; i < count; i++)
						{
							string p = parameters[i];
							inputParameters.Add(p);
							e = e + (i == 0 ? "" : " + ") + new SymbolName(p).Encoded + s;
						}
						if (count > 1)
							e = "(" + e + ") / " + count.ToString();

						break;
					}

				case "SPREAD":
					{
						myDisplayName = "Spread";
						// Needs at least two parameters; fewer makes this index throw
						// IndexOutOfRangeException.
						SymbolName sym1 = new SymbolName(parameters[0]);
						SymbolName sym2 = new SymbolName(parameters[1]);
						inputParameters.Add(sym1.Decoded);
						inputParameters.Add(sym2.Decoded);
						e = sym1.Encoded + s + " - " + sym2.Encoded + s;
						break;
					}
					
				case "RATIO":
					{
						myDisplayName = "Ratio";
						SymbolName sym1 = new SymbolName(parameters[0]);
						SymbolName sym2 = new SymbolName(parameters[1]);
						inputParameters.Add(sym1.Decoded);
						inputParameters.Add(sym2.Decoded);
						e = sym1.Encoded + s + " / " + sym2.Encoded + s;
						break;
					}
					
				case "OILSHARE":
					{
						myDisplayName = "OilShare";
						SymbolName sym1 = new SymbolName(parameters[0]);
						SymbolName sym2 = new SymbolName(parameters[1]);
						inputParameters.Add(sym1.Decoded);
						inputParameters.Add(sym2.Decoded);
						// sym1 appears in both the numerator and the denominator, each time
						// multiplied by 11.
						e = "100 * " + sym1.Encoded + s + 
							" * 11 / (" + sym1.Encoded + s + " * 11 + " + sym2.Encoded + s + " * 2.2)";
						break;
					}
				
				case "SOYCRUSH":
					{
						myDisplayName = "SoyCrush";
						SymbolName sym1 = new SymbolName(parameters[0]);
						SymbolName sym2 = new SymbolName(parameters[1]);
						// SoyCrush needs a third parameter; sym3 is subtracted from the weighted
						// sum of the first two.
						SymbolName sym3 = new SymbolName(parameters[2]);
						inputParameters.Add(sym1.Decoded);
						inputParameters.Add(sym2.Decoded);
						inputParameters.Add(sym3.Decoded);
						e = sym1.Encoded + s + " * 2.2 + " + sym2.Encoded + s + " * 11 - " + sym3.Encoded + s;
						break;
					}
				
				case "CORNCRUSH":
					{
						myDisplayName = "CornCrush";
						SymbolName sym1 = new SymbolName(parameters[0]);
						SymbolName sym2 = new SymbolName(parameters[1]);
						inputParameters.Add(sym1.Decoded);
						inputParameters.Add(sym2.Decoded);
						e = sym1.Encoded + s + " * 280 - " + sym2.Encoded + s;
						break;
					}

				case "STRIP":
					{
						myDisplayName = "Strip";
						// The first parameter is the series root and every remaining one is a
						// month, so count is the number of months being averaged.
						int count = parameters.Length - 1;
						string seriestype = parameters[0];
						inputParameters.Add(seriestype);
						string ch = "";
						if (seriestype.StartsWith("%"))
						{
							ch = "%";
							seriestype = seriestype.Substring(1);
						}

						string sixth = "";
						// A dash after the first character splits off a suffix that is appended to
						// every month. For example, "%CL-ENC" with months H7 and M7 gives "%CL
						// H7-ENC" and "%CL M7-ENC", averaged over 2. A dash at index 0 is not
						// split.
						if (seriestype.IndexOf("-") > 0)
						{
							int ixx = seriestype.IndexOf("-");
							sixth = seriestype.Substring(ixx);
							seriestype = seriestype.Substring(0, ixx);
						}

						// At least one month is required; with only the root parameter this index
						// throws.
						string p = parameters[1];
						inputParameters.Add(p);
						e = new SymbolName(ch + seriestype + " " + p+ sixth).Encoded + s;
						// Loop index i reads parameters[i + 1] because index 0 holds the root, so
						// the loop covers months two through count.
						for (i = 1; i < count; i++)
						{
							p = parameters[i + 1];
							string expr = ch + seriestype + " " + p+ sixth;
							inputParameters.Add(p);
							e = e + " + " + new SymbolName(expr).Encoded + s;
						}
						if (count > 1)
							e = "(" + e + ") / " + count.ToString();

						break;
					}	 
				case "BTUSPREAD":
					{
						myDisplayName = "BTUSpread";
						SymbolName sym1 = new SymbolName(parameters[0]);
						SymbolName sym2 = new SymbolName(parameters[1]);
						inputParameters.Add(sym1.Decoded);
						inputParameters.Add(sym2.Decoded);
						e = sym1.Encoded + s + " - " + sym2.Encoded + s + " / 25";
						break;
					}
			}

			// The fields are assigned only here, so all three properties are fixed once
			// construction returns.
			myExpression = e;
			myInputParameters = inputParameters.ToArray();
		}

		// ================================================================
		public string Expression
		// ================================================================
		{
			get
			{
				return myExpression;
			}
		}

		// ================================================================
		public string DisplayName
		// ================================================================
		{
			get
			{
				return myDisplayName;
			}
		}

		// ================================================================
		public string[] InputParameters
		// ================================================================
		{
			// Returns the stored array itself, so a caller that changes an element changes what
			// later callers see.
			get
			{
				return myInputParameters;
			}
		}

		// ================================================================
		private string GetMY(string param)
		// ================================================================
		{
			// Puts a two-character month-year code into letter-first order: "7H" becomes "H7" and
			// "H7" is unchanged. Active-month forms containing ! and codes of other lengths, such
			// as "H12", come back only upper-cased and trimmed.
			param = param.ToUpperInvariant().Trim();
			if (param.IndexOf("!") >= 0)
				return param;

			if (param.Length != 2)
				return param;

			if (Char.IsLetter(param[0]) && Char.IsDigit(param[1]))
				return param;

			if (Char.IsLetter(param[1]) && Char.IsDigit(param[0]))
				return param[1].ToString() + param[0];

			return param;
		}

		// ================================================================
		private string GetYM(string param)
		// ================================================================
		{
			// Mirror of GetMY that produces digit-first order: "H7" becomes "7H" and "7H" is
			// unchanged. Forms containing ! and codes that are not two characters long pass
			// through upper-cased and trimmed.
			param = param.ToUpperInvariant().Trim();
			if (param.IndexOf("!") >= 0)
				return param;

			if (param.Length != 2)
				return param;

			if (Char.IsLetter(param[1]) && Char.IsDigit(param[0]))
				return param;

			if (Char.IsLetter(param[0]) && Char.IsDigit(param[1]))
				return param[1].ToString() + param[0];

			return param;
		}

	}
}
