using System;
using System.IO;

namespace DalleZo.Utility
{
    /// <summary>
    /// Inside this namespace the name resolves to this type and not System.IO.EndOfStreamException,
    /// so catch this one.
    /// </summary>
    public class EndOfStreamException : ApplicationException
    {
        public EndOfStreamException() : base() { }
        public EndOfStreamException(string msg) : base(msg) { }
    }

    /// <summary>
    /// Thrown if Parser state is incorrect
    /// </summary>
    public class NotInitializedException : ApplicationException
    {
        public NotInitializedException() : base() { }
    }

    /// <summary>
    /// Thrown if a position outside the buffer is requested
    /// </summary>
    public class InvalidBookmarkException : ApplicationException
    {
        public InvalidBookmarkException() : base() { }
    }


    /// <summary>
    /// Position runs from 0 to Length+1. Reading at Length returns EosChar once, and IsEOS then
    /// becomes true.
    /// </summary>
    public class StringParserBuffer : IParserBuffer
    {
        private string myString;
        private int myPos;

        public StringParserBuffer(string str)
        {
            myString = str;
            myPos = 0;
        }

        /// <summary>
        /// A "\0" inside the string looks the same as the end to SkipChar.
        /// </summary>
        public char EosChar { get { return (char)0; } }

        /// <summary>
        /// Determines whether the parser is in a valid state.
        /// </summary>
        /// <returns>true if parser is initialized with a valid string</returns>
        public bool IsOK() { return myString != null; }

        /// <summary>
        /// Determines whether the current position is at the beginning of stream.
        /// </summary>
        /// <returns>true if the current position is at the beginning of stream</returns>
        public bool IsBOS() { return myPos == 0; }

        /// <summary>
        /// Determines whether the current character is past the end of stream (string terminator is encountered).
        /// IsEOS() becomes true after the GetChar/SkipChar call of a character equal to EosChar.
		/// FALSE after PeekChar
        /// </summary>
        /// <returns>true if the current character is at or past the end of stream</returns>
        public bool IsEOS() { return myPos > myString.Length; }

        /// <summary>
        /// Reads the next character in the buffer. Moves the input position.
        /// </summary>
        /// <returns>Character at current position</returns>
        public char GetChar()
        {
            chkEOS();
            // For example, "AB" yields 'A', 'B', then EosChar. The next call throws
            // EndOfStreamException.
            char ch = myPos == myString.Length ? EosChar : myString[myPos];
            myPos++;
            return ch;
        }

        /// <summary>
        /// Peeks the current character in the buffer. Does not change the input position.
        /// </summary>
        /// <returns>Character at current position</returns>
        public char PeekChar()
        {
            chkEOS();
            return myPos == myString.Length ? EosChar : myString[myPos];
        }

        /// <summary>
        /// Advances to the next character in the buffer.
        /// </summary>
        /// <returns>TRUE if successful, FALSE if the new character is EOS</returns>
        public bool SkipChar()
        {
            // SkipChar advances even when it returns false.
            return GetChar() != EosChar;
        }

        /// <summary>
        /// Reads the previous character in the buffer. Moves the input position back.
        /// </summary>
        /// <returns>Character preceding the current position</returns>
        public char GetBackChar()
        {
            chkBOS();
            return myPos > 0 ? myString[--myPos] : EosChar;
        }

        /// <summary>
        /// Peeks the previous character in the buffer. Does not change the input position.
        /// </summary>
        /// <returns>Character preceding the current position</returns>
        public char PeekBackChar()
        {
            chkBOS();
            return myPos > 0 ? myString[myPos - 1] : EosChar;
        }

        /// <summary>
        /// Moves the input position back
        /// </summary>
        /// <returns>TRUE if successful, FALSE if the current position is BOS</returns>
        public bool SkipBackChar()
        {
            chkOK();
            if (myPos <= 0)
                return false;
            myPos--;
            return true;
        }

        /// <summary>
        /// Reads back the current position in the buffer.
        /// </summary>
        /// <returns>Input position in the buffer</returns>
        public int GetPos()
        {
            chkOK();
            return myPos;
        }

        /// <summary>
        /// Moves to an arbitrary position in the buffer.
        /// </summary>
        public void SetPos(int pos)
        {
            // Accepts 0 to Length. The past-end position Length+1 is reachable only by reading.
            chkBookmark(pos);
            myPos = pos;
        }

        private void chkOK()
        {
            if (!IsOK())
                throw new NotInitializedException();
        }

        private void chkBOS()
        {
            chkOK();
            if (IsBOS())
                throw new EndOfStreamException();
        }

        private void chkEOS()
        {
            chkOK();
            if (IsEOS())
                throw new EndOfStreamException();
        }

        private void chkBookmark(int pos)
        {
            chkOK();
            if (pos < 0 || pos > myString.Length)
                throw new InvalidBookmarkException();
        }
    }	// class StringParserBuffer


    /// <summary>
    /// Reads one byte per character, so no multi-byte text decoding happens. Position, Length and
    /// Seek require a seekable stream.
    /// </summary>
    public class StreamParserBuffer : IParserBuffer
    {
        Stream myStream;

		public StreamParserBuffer(Stream stream) {
			myStream = stream; 
		}
		 
        public char EosChar		{ get { return (char)0; } }

        /// <summary>
        /// Determines whether the parser is in a valid state.
        /// </summary>
        /// <returns>true if parser is initialized with a valid stream</returns>
        public bool IsOK()		{ return myStream != null; }

        /// <summary>
        /// Determines whether the current position is at the beginning of stream.
        /// </summary>
        /// <returns>true if the current position is at the beginning of stream</returns>
        public bool IsBOS()		{ return myStream.Position == 0; }

        /// <summary>
        /// Determines whether the current position is at or past the end of stream.
        /// </summary>
        /// <returns>true if the current position is at or past the end of stream</returns>
        public bool IsEOS()		{ return myStream.Position >= myStream.Length; }

        /// <summary>
        /// Reads the next character in the buffer. Moves the input position.
        /// </summary>
        /// <returns>Character at current position</returns>
        public char GetChar() {
            // IsEOS is true at Length, so reading at the end throws instead of returning EosChar,
            // unlike StringParserBuffer.
            chkEOS();
			int i = myStream.ReadByte();
			if (i == -1)
				return EosChar;
			else
				 return (char)i;
        }

        /// <summary>
        /// Peeks the current character in the buffer. Does not change the input position.
        /// </summary>
        /// <returns>Character at current position</returns>
        public char PeekChar() {
            chkEOS();
			// Reads, then seeks back one byte, so the position is unchanged.
			char ch = GetChar();
			myStream.Seek(-1, SeekOrigin.Current);
            return ch;
        }

        /// <summary>
        /// Advances to the next character in the buffer.
        /// </summary>
        /// <returns>TRUE if successful, FALSE if the new character is EOS</returns>
        public bool SkipChar() { return GetChar() != EosChar; }

        /// <summary>
        /// Reads the previous character in the buffer. Moves the input position back.
        /// </summary>
        /// <returns>Character preceding the current position</returns>
        public char GetBackChar() {
            chkBOS();
			// Steps back, then peeks, so the position ends one byte earlier.
			return SkipBackChar() ? PeekChar() : EosChar;
        }

        /// <summary>
        /// Peeks the previous character in the buffer. Does not change the input position.
        /// </summary>
        /// <returns>Character preceding the current position</returns>
        public char PeekBackChar() {
            chkBOS();
			// Steps back, then reads, so the position returns to where it started.
			return SkipBackChar() ? GetChar() : EosChar;
        }

        /// <summary>
        /// Moves the input position back
        /// </summary>
        /// <returns>TRUE if successful, FALSE if the current position is BOS</returns>
        public bool SkipBackChar() {
            chkOK();
            int pos = GetPos();
			if (pos <= 0)
				return false;
			SetPos(pos-1);
			return true;
        }

        /// <summary>
        /// Reads back the current position in the buffer.
        /// </summary>
        /// <returns>Input position in the buffer</returns>
        public int GetPos() {
            chkOK();
			// Positions are cast to int, so only the first 2 GB of a stream are addressable.
			return (int)myStream.Position;
        }

        /// <summary>
        /// Moves to an arbitrary position in the buffer.
        /// </summary>
        public void SetPos(int pos) {
            chkBookmark(pos);
			myStream.Seek(pos,  SeekOrigin.Begin);
        }

        private void chkOK() {
            if (!IsOK())
                throw new NotInitializedException();
        }

        private void chkBOS() {
            chkOK();
            if (IsBOS())
                throw new EndOfStreamException();
        }

        private void chkEOS() {
            chkOK();
            if (IsEOS())
                throw new EndOfStreamException();
        }

        private void chkBookmark(int pos) {
            chkOK();
            // A bookmark may equal Length, which is the end position.
            if (pos < 0 || pos > myStream.Length)
				throw new InvalidBookmarkException();
		}
    }	// class StreamParserBuffer 
}	// namespace
