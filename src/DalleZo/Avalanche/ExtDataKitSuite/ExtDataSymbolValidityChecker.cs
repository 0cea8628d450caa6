/*
 * Checks whether a string is a valid symbol, or could still grow into one, by testing each
 * character against the rule for its position: one set of characters for the first, one for the
 * middle and one for the last. The partial check lets the final character be a middle or a last
 * character, since more characters may follow.
 */
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
  public class ExtDataSymbolValidityChecker : SymbolValidityChecker
  {
    public static ExtDataSymbolValidityChecker Instance = new ExtDataSymbolValidityChecker();

    /// <summary>
    /// Empty input passes here, unlike in IsValidSymbol. For "A-", the '-' passes as a middle
    /// character, although a complete symbol could not end with it.
    /// </summary>
    public bool IsValidSymbolBeginning(string s)
    {
      if (s.Length == 0)
        return true;
      int lastIndex = s.Length - 1;
      if (!this.IsValidFirstChar(s[0]))
        return false;
      for (int i = 1; i < lastIndex; ++i)
      {
        if (!this.IsValidMidChar(s[i]))
          return false;
      }
      // The lastIndex > 0 guard means a one-character string gets only the first-character test.
      if (lastIndex > 0 && !this.IsValidMidChar(s[lastIndex]) && !this.IsValidLastChar(s[lastIndex]))
        return false;
      return true;
    }

    /// <summary>
    /// A single-character string must pass both the first-character and last-character checks,
    /// because s[0] is also s[lastIndex].
    /// </summary>
    public bool IsValidSymbol(string s)
    {
      if (s.Length == 0)
        return false;
      int lastIndex = s.Length - 1;
      if (!this.IsValidFirstChar(s[0]))
        return false;
      for (int i = 1; i < lastIndex; ++i)
      {
        if (!this.IsValidMidChar(s[i]))
          return false;
      }
      if (!this.IsValidLastChar(s[lastIndex]))
        return false;
      return true;
    }

    private bool IsValidFirstChar(char ch)
    {
      if (!char.IsLetterOrDigit(ch) && ch != '$' && (ch != '~' && ch != '%'))
        return false;
      return true;
    }

    private bool IsValidMidChar(char ch)
    {
      // Letters and digits pass, and so do the listed punctuation characters, including the space.
      if (!char.IsLetterOrDigit(ch))
        return " .:-=#!;$@/_+".IndexOf(ch) >= 0;
      return true;
    }

    private bool IsValidLastChar(char ch)
    {
      if (!char.IsLetterOrDigit(ch) && ch != '!')
        return ch == '+';
      return true;
    }
  }
}
