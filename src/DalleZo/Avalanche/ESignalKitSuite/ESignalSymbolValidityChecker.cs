/*
 * Checks eSignal symbol syntax by character class. The first character may be a letter, a digit,
 * '$', '~' or '%'; inner characters may be a letter, a digit or one of the listed punctuation
 * marks, including space; the last may be a letter, a digit, '!' or '+'. IsValidSymbolBeginning
 * checks a prefix typed so far, with the looser rule that its last character may be any inner
 * character.
 */
using System;
using System.Runtime.InteropServices;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	/// <summary>
	/// Description of ESignalSymbolValidityChecker.
	/// </summary>
	public class ESignalSymbolValidityChecker : SymbolValidityChecker
	{

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsValidSymbol(string s) 
		{
			// Empty is rejected here but accepted as a beginning.
			if (s.Length == 0)
			{
				return false;
			}
			char[] chrArray = s.ToCharArray();
			int length = chrArray.Length - 1;
			char chr1 = chrArray[0];
			if (!(char.IsLetterOrDigit(chr1) || chr1 == '$' || chr1 == '~' || chr1 == '%'))
			{
				return false;
			}
			for (int i = 1; i < length; i++)
			{
				char chr = chrArray[i];
				if (!(char.IsLetterOrDigit(chr) || " .:-=#!;$@/_+".IndexOf(chr) >= 0))
				{
					return false;
				}
			}
			// For a one-character symbol the loop is skipped and the same character is tested
			// here, so it must pass both the first and last rules: 'A' passes, '$' fails.
			char last = chrArray[length];
			return char.IsLetterOrDigit(last) || last == '!' || last == '+';
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsValidSymbolBeginning(string s) 
		{
			if (s.Length == 0)
			{
				return true;
			}
			char[] chrArray = s.ToCharArray();
			int length = chrArray.Length - 1;
			char chr2 = chrArray[0];
			if (!(char.IsLetterOrDigit(chr2) || chr2 == '$' || chr2 == '~' || chr2 == '%'))
			{
				return false;
			}
			// A single character needs only the first-character test, so '$' is a valid beginning
			// though not a valid symbol.
			if (length > 0)
			{
				for (int i = 1; i < length; i++)
				{
					char chr1 = chrArray[i];
					if (!(char.IsLetterOrDigit(chr1) || " .:-=#!;$@/_+".IndexOf(chr1) >= 0))
					{
						return false;
					}
				}
				char chr = chrArray[length];
				if (!(char.IsLetterOrDigit(chr) || " .:-=#!;$@/_+".IndexOf(chr) >= 0))
				{
					if (!(chr == '!' || chr == '+'))
					{
						return false;
					}
				}
			}
			return true;
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		private bool IsValidFirstChar([MarshalAs(UnmanagedType.U2)] char ch) 
		{
			return char.IsLetterOrDigit(ch) || ch == '$' || ch == '~' || ch == '%';
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		private bool IsValidMidChar([MarshalAs(UnmanagedType.U2)] char ch) 
		{
			return char.IsLetterOrDigit(ch) || " .:-=#!;$@/_+".IndexOf(ch) >= 0;
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		private bool IsValidLastChar([MarshalAs(UnmanagedType.U2)] char ch) 
		{
			return char.IsLetterOrDigit(ch) || ch == '!' || ch == '+';
		}

	}
}
