/*
 * Checks symbols against one pattern: an optional leading % or @, a letter, then any letters,
 * digits or the characters ; ! : _.
 */
using System.Text.RegularExpressions;
using DalleZo.Utility;


namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Summary description for QuantumSymbolValidityChecker.
	/// </summary>
	internal class QuantumSymbolValidityChecker : SymbolValidityChecker
	{
		private const string regex ="^(|%|@)[a-zA-Z]+[a-zA-Z0-9;!\\:_]*$";

		public bool IsValidSymbol(string s)
		{
			bool isValid = Regex.IsMatch(s,regex);
			return isValid;
		}
		/// <summary>
		/// Also accepts the partial inputs "", "%" and "@", which the full pattern rejects; for
		/// example "A1" passes but "1A" does not.
		/// </summary>
		public bool IsValidSymbolBeginning(string s)
		{
			if (s=="") return true; //Special case to account for the char by char validation of input on live feed page
			if (s=="%" || s=="@") return true; //Special case also
			bool isValid = Regex.IsMatch(s,regex);
			return isValid;
		}
	}
}
