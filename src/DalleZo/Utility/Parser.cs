using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DalleZo.Utility
{
    /// <summary>
    /// Reads tokens from a string or stream (an IParserBuffer) at a current position.
    /// Conventions of all members:
    /// - skipBlanks: white space before the item is passed over first.
    /// - ignoreCase: letters are compared without regard to case.
    /// - IsNext*, Peek* and IsPrev* never move the position.
    /// - Get*, Skip* move past what they read; when the item is not there they return null or
    ///   false and leave the position where it was, blanks included.
    /// - At the end of the text the character read is the buffer's EosChar.
    /// </summary>
    public class Parser
    {
        private IParserBuffer myBuffer;
        private string myStringToParse;

        #region Construction

        public Parser() : this((string)null)
        {
        }

        public Parser(string str)
        {
            StringToParse = str;
        }

        public Parser(IParserBuffer buffer)
        {
            Param.NotNull(buffer);
            myBuffer = buffer;
        }

        /// <summary>
        /// The string read; setting it starts reading it from its beginning.
        /// </summary>
        public string StringToParse
        {
            get { return myStringToParse; }
            set
            {
                myStringToParse = value;
                myBuffer = new StringParserBuffer(value);
            }
        }

        #endregion

        #region Position

        public int GetPos()
        {
            return myBuffer.GetPos();
        }

        public void SetPos(int pos)
        {
            myBuffer.SetPos(pos);
        }

        public bool IsBOS()
        {
            checkOK();
            return myBuffer.IsBOS();
        }

        public bool IsEOS()
        {
            checkOK();
            return myBuffer.IsEOS() || myBuffer.PeekChar() == myBuffer.EosChar;
        }

        /// <summary>
        /// True when nothing but blanks (with skipBlanks) is left.
        /// </summary>
        public bool IsEOS(bool skipBlanks)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            bool result = IsEOS();
            SetPos(pos);
            return result;
        }

        #endregion

        #region Characters

        public char PeekChar()
        {
            return IsEOS() ? myBuffer.EosChar : myBuffer.PeekChar();
        }

        public char PeekChar(bool skipBlanks)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            char ch = PeekChar();
            SetPos(pos);
            return ch;
        }

        /// <summary>
        /// The next character; EosChar, without moving, at the end.
        /// </summary>
        public char GetChar()
        {
            return IsEOS() ? myBuffer.EosChar : myBuffer.GetChar();
        }

        public char GetChar(bool skipBlanks)
        {
            optSkipBlanks(skipBlanks);
            return GetChar();
        }

        public bool SkipChar(char ch)
        {
            return SkipChar(ch, false, false);
        }

        public bool SkipChar(char ch, bool ignoreCase, bool skipBlanks)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            if (!IsEOS() && sameChar(PeekChar(), ch, ignoreCase))
            {
                GetChar();
                return true;
            }
            SetPos(pos);
            return false;
        }

        public bool IsNextChar(char ch)
        {
            return IsNextChar(ch, false, false);
        }

        public bool IsNextChar(char ch, bool ignoreCase, bool skipBlanks)
        {
            return !IsEOS(skipBlanks) && sameChar(PeekChar(skipBlanks), ch, ignoreCase);
        }

        public bool IsNextCharFromSet(CharacterSet set)
        {
            return IsNextCharFromSet(set, false);
        }

        public bool IsNextCharFromSet(CharacterSet set, bool skipBlanks)
        {
            Param.NotNull(set);
            return !IsEOS(skipBlanks) && set.Contains(PeekChar(skipBlanks));
        }

        public bool IsNextAlpha()
        {
            return IsNextAlpha(false);
        }

        public bool IsNextAlpha(bool skipBlanks)
        {
            return !IsEOS(skipBlanks) && Char.IsLetter(PeekChar(skipBlanks));
        }

        public bool IsNextDigit()
        {
            return IsNextDigit(false);
        }

        public bool IsNextDigit(bool skipBlanks)
        {
            return !IsEOS(skipBlanks) && isDigit(PeekChar(skipBlanks));
        }

        /// <summary>
        /// True when a letter, digit or '_' follows.
        /// </summary>
        public bool IsNextCSym()
        {
            return IsNextCSym(false);
        }

        public bool IsNextCSym(bool skipBlanks)
        {
            return !IsEOS(skipBlanks) && isCSym(PeekChar(skipBlanks));
        }

        public bool IsNextBlank()
        {
            return !IsEOS() && Char.IsWhiteSpace(PeekChar());
        }

        /// <summary>
        /// Passes over white space and tells how many characters it passed.
        /// </summary>
        public int SkipBlanks()
        {
            int count = 0;
            while (IsNextBlank())
            {
                GetChar();
                ++count;
            }
            return count;
        }

        #endregion

        #region Reading backwards

        public bool SkipBackChar()
        {
            return myBuffer.SkipBackChar();
        }

        /// <summary>
        /// Moves back over the previous character when it is ch.
        /// </summary>
        public bool SkipBackChar(char ch)
        {
            if (IsBOS() || myBuffer.PeekBackChar() != ch)
                return false;
            return myBuffer.SkipBackChar();
        }

        /// <summary>
        /// Moves back over white space and tells how many characters it passed.
        /// </summary>
        public int SkipBackBlanks()
        {
            int count = 0;
            while (!IsBOS() && Char.IsWhiteSpace(myBuffer.PeekBackChar()))
            {
                myBuffer.SkipBackChar();
                ++count;
            }
            return count;
        }

        public bool IsPrevDigit()
        {
            return IsPrevDigit(false);
        }

        /// <summary>
        /// True when the character before the position (before the blanks, with skipBlanks) is a
        /// digit.
        /// </summary>
        public bool IsPrevDigit(bool skipBlanks)
        {
            int pos = GetPos();
            if (skipBlanks)
                SkipBackBlanks();
            bool result = !IsBOS() && isDigit(myBuffer.PeekBackChar());
            SetPos(pos);
            return result;
        }

        #endregion

        #region Tokens

        public string GetNameToken()
        {
            return GetNameToken(false);
        }

        /// <summary>
        /// A letter or '_' followed by letters, digits or '_'; null when none follows.
        /// </summary>
        public string GetNameToken(bool skipBlanks)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            if (IsEOS() || !(Char.IsLetter(PeekChar()) || PeekChar() == '_'))
            {
                SetPos(pos);
                return null;
            }
            return readWhile(isCSym);
        }

        /// <summary>
        /// Letters, digits or '_'; null when none follows.
        /// </summary>
        public string GetCSymToken(bool skipBlanks)
        {
            return getToken(skipBlanks, isCSym);
        }

        /// <summary>
        /// Same as GetCSymToken.
        /// </summary>
        public string GetToken(bool skipBlanks)
        {
            return GetCSymToken(skipBlanks);
        }

        public string GetNumToken()
        {
            return GetNumToken(false);
        }

        /// <summary>
        /// An unsigned number: digits, with a fraction when '.' and a digit follow them; null
        /// when no digit follows.
        /// </summary>
        public string GetNumToken(bool skipBlanks)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            string digits = getToken(false, isDigit);
            if (digits == null)
            {
                SetPos(pos);
                return null;
            }
            return digits + getFraction();
        }

        public bool SkipNumToken()
        {
            return GetNumToken(false) != null;
        }

        /// <summary>
        /// An integer with an optional sign, as text; null when none follows.
        /// </summary>
        public string GetInt(bool skipBlanks)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            string sign = "";
            if (IsNextChar('-') || IsNextChar('+'))
                sign = GetChar().ToString();
            string digits = getToken(false, isDigit);
            if (digits == null)
            {
                SetPos(pos);
                return null;
            }
            return sign + digits;
        }

        public bool SkipInt(bool skipBlanks)
        {
            return GetInt(skipBlanks) != null;
        }

        /// <summary>
        /// An unsigned decimal number with optional fraction and exponent, as text, e.g. "1.5",
        /// ".5" or "2e-3"; null when none follows.
        /// </summary>
        public string GetFloat(bool skipBlanks)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            string number = getToken(false, isDigit);
            string fraction = getFraction();
            if (number == null && fraction.Length == 0)
            {
                SetPos(pos);
                return null;
            }
            number = (number ?? "") + fraction;
            if (IsNextChar('e', true, false))
            {
                int expPos = GetPos();
                string exp = GetChar().ToString();
                if (IsNextChar('-') || IsNextChar('+'))
                    exp += GetChar();
                string expDigits = getToken(false, isDigit);
                if (expDigits == null)
                    SetPos(expPos);
                else
                    number += exp + expDigits;
            }
            return number;
        }

        #endregion

        #region Literals

        /// <summary>
        /// The next count characters; null when fewer are left.
        /// </summary>
        public string GetLiteral(int count, bool skipBlanks)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            StringBuilder sb = new StringBuilder();
            while (sb.Length < count && !IsEOS())
                sb.Append(GetChar());
            if (sb.Length < count)
            {
                SetPos(pos);
                return null;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Up to maxLength of the next characters, without moving; null at the end.
        /// </summary>
        public string PeekLiteral(int maxLength, bool skipBlanks)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            StringBuilder sb = new StringBuilder();
            while (sb.Length < maxLength && !IsEOS())
                sb.Append(GetChar());
            SetPos(pos);
            return sb.Length == 0 ? null : sb.ToString();
        }

        public bool IsNextLiteral(string literal, bool ignoreCase, bool skipBlanks)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            bool result = matchLiteral(literal, ignoreCase);
            SetPos(pos);
            return result;
        }

        public bool SkipLiteral(string literal, bool ignoreCase, bool skipBlanks)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            if (matchLiteral(literal, ignoreCase))
                return true;
            SetPos(pos);
            return false;
        }

        public bool IsNextLiteralFromSet(LiteralSet set)
        {
            return IsNextLiteralFromSet(set, false);
        }

        public bool IsNextLiteralFromSet(LiteralSet set, bool skipBlanks)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            bool result = matchLiteralFromSet(set) != null;
            SetPos(pos);
            return result;
        }

        public string GetLiteralFromSet(LiteralSet set)
        {
            return GetLiteralFromSet(set, false);
        }

        /// <summary>
        /// The longest literal of the set that follows, as it stands in the text; null when none.
        /// </summary>
        public string GetLiteralFromSet(LiteralSet set, bool skipBlanks)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            int start = GetPos();
            string literal = matchLiteralFromSet(set);
            if (literal == null)
            {
                SetPos(pos);
                return null;
            }
            SetPos(start);
            return GetLiteral(literal.Length, false);
        }

        #endregion

        #region Reading up to a delimiter

        /// <summary>
        /// The text before the next delimiter, which is passed over; null when no delimiter
        /// follows.
        /// </summary>
        public string GetUpToDelimiter(char delimiter, bool skipBlanks)
        {
            char found;
            return GetUpToDelimiterFromSet(new CharacterSet(new char[] { delimiter }), skipBlanks, out found);
        }

        /// <summary>
        /// The text before the next character of the set, which is passed over and given in
        /// delimiter; null, with delimiter EosChar, when none follows.
        /// </summary>
        public string GetUpToDelimiterFromSet(CharacterSet set, bool skipBlanks, out char delimiter)
        {
            Param.NotNull(set);
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            StringBuilder sb = new StringBuilder();
            while (!IsEOS())
            {
                char ch = GetChar();
                if (set.Contains(ch))
                {
                    delimiter = ch;
                    return sb.ToString();
                }
                sb.Append(ch);
            }
            SetPos(pos);
            delimiter = myBuffer.EosChar;
            return null;
        }

        /// <summary>
        /// The text before the next occurrence of the literal, which is passed over; null when it
        /// doesn't occur.
        /// </summary>
        public string GetUpToLiteral(string literal, bool ignoreCase, bool skipBlanks)
        {
            Param.NotEmpty(literal);
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            StringBuilder sb = new StringBuilder();
            while (!IsEOS())
            {
                if (matchLiteral(literal, ignoreCase))
                    return sb.ToString();
                sb.Append(GetChar());
            }
            SetPos(pos);
            return null;
        }

        public bool SkipUpToLiteral(string literal, bool ignoreCase, bool skipBlanks)
        {
            return GetUpToLiteral(literal, ignoreCase, skipBlanks) != null;
        }

        /// <summary>
        /// Passes over the text up to and including the first literal of the set that occurs,
        /// given in literal; false, with literal null, when none occurs.
        /// </summary>
        public bool SkipUpToLiteralFromSet(LiteralSet set, out string literal, bool skipBlanks)
        {
            Param.NotNull(set);
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            while (!IsEOS())
            {
                literal = matchLiteralFromSet(set);
                if (literal != null)
                    return true;
                GetChar();
            }
            SetPos(pos);
            literal = null;
            return false;
        }

        /// <summary>
        /// All the text that is left; empty at the end.
        /// </summary>
        public string GetRemainingContent(bool skipBlanks)
        {
            optSkipBlanks(skipBlanks);
            StringBuilder sb = new StringBuilder();
            while (!IsEOS())
                sb.Append(GetChar());
            return sb.ToString();
        }

        /// <summary>
        /// The text that is left, split at each delimiter; no parts when no text is left.
        /// </summary>
        public string[] Tokenize(char delimiter)
        {
            string rest = GetRemainingContent(false);
            if (rest.Length == 0)
                return new string[0];
            return rest.Split(delimiter);
        }

        #endregion

        #region Helpers

        private void checkOK()
        {
            if (myBuffer == null || !myBuffer.IsOK())
                throw new NotInitializedException();
        }

        private void optSkipBlanks(bool skipBlanks)
        {
            if (skipBlanks)
                SkipBlanks();
        }

        private static bool isDigit(char ch)
        {
            return ch >= '0' && ch <= '9';
        }

        private static bool isCSym(char ch)
        {
            return Char.IsLetterOrDigit(ch) || ch == '_';
        }

        private static bool sameChar(char a, char b, bool ignoreCase)
        {
            if (ignoreCase)
                return Char.ToUpper(a, CultureInfo.InvariantCulture) == Char.ToUpper(b, CultureInfo.InvariantCulture);
            return a == b;
        }

        private string readWhile(Predicate<char> accept)
        {
            StringBuilder sb = new StringBuilder();
            while (!IsEOS() && accept(PeekChar()))
                sb.Append(GetChar());
            return sb.ToString();
        }

        private string getToken(bool skipBlanks, Predicate<char> accept)
        {
            int pos = GetPos();
            optSkipBlanks(skipBlanks);
            string token = readWhile(accept);
            if (token.Length == 0)
            {
                SetPos(pos);
                return null;
            }
            return token;
        }

        /// <summary>
        /// '.' and the digits after it, when a digit follows the '.'; else nothing.
        /// </summary>
        private string getFraction()
        {
            int pos = GetPos();
            if (SkipChar('.'))
            {
                string digits = getToken(false, isDigit);
                if (digits != null)
                    return "." + digits;
            }
            SetPos(pos);
            return "";
        }

        /// <summary>
        /// Passes over the literal when it follows; else stays.
        /// </summary>
        private bool matchLiteral(string literal, bool ignoreCase)
        {
            Param.NotNull(literal);
            int pos = GetPos();
            foreach (char ch in literal)
            {
                if (IsEOS() || !sameChar(GetChar(), ch, ignoreCase))
                {
                    SetPos(pos);
                    return false;
                }
            }
            return true;
        }

        private string matchLiteralFromSet(LiteralSet set)
        {
            Param.NotNull(set);
            foreach (string literal in set.Literals)
            {
                if (matchLiteral(literal, set.IgnoreCase))
                    return literal;
            }
            return null;
        }

        #endregion
    }
}
