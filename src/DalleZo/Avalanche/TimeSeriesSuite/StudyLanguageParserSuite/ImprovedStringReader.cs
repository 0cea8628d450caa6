/*
 * A TextReader over an in-memory string that exposes its current character offset, so source
 * locations can be stamped during parsing. ExtractLocation pairs that offset with an optional
 * caller-supplied cookie. Every read advances a single position index. Close and Dispose drop the
 * string, after which the reading members throw ObjectDisposedException.
 */
using System;
using System.IO;

using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite
{
	public class ImprovedStringReader : TextReader
	{
		private int _length;
		private int _pos;
		private string	_s;
		private object myLocationCookie = null;

		/// <summary>
		/// The reader passed in must be an ImprovedStringReader, since it is cast directly; the
		/// location records the offset of the next unread character.
		/// </summary>
		public static SourceLocation ExtractLocation(System.IO.TextReader sourceCode)
		{
			ImprovedStringReader isr = (ImprovedStringReader)sourceCode;
			return new ImprovedStringReaderPosition(isr.Position, isr.myLocationCookie);
		}

		public ImprovedStringReader(string s) : this(s, null)
		{}

		public ImprovedStringReader(string s, object locationCookie)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}
			_s = s;
			_length = s.Length;
			_pos = 0;
			myLocationCookie = locationCookie;
		}

		public override void Close() 
		{
			Dispose(true);
		}

		protected override void Dispose(bool disposing)
		{
			_s = null;
			_pos = 0; 
			_length = 0;
			base.Dispose(disposing);
		}

		public override int Peek()
		{
			if (_s == null)
			{
				throw new ObjectDisposedException("MyStringReader");
			}
			if (_pos == _length)
			{
				return -1;
			}
			return _s[_pos];
		}

		public override int Read()
		{
			if (_s == null)
			{
				throw new ObjectDisposedException("MyStringReader");
			}
			if (_pos == _length)
			{
				return -1;
			}
			return _s[_pos++];
		}

		/// <summary>
		/// Copies at most count characters from the current position and returns how many it
		/// copied, which is 0 at the end of the text; with 10 characters left and count 4, it
		/// copies 4.
		/// </summary>
		public override int Read(char[] buffer, int index, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			if (index < 0)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count");
			}
			if ((buffer.Length - index) < count)
			{
				throw new ArgumentException();
			}
			if (_s == null)
			{
				throw new ObjectDisposedException("MyStringReader");
			}
			int num = _length - _pos;
			if (num > 0)
			{
				if (num > count)
				{
					num = count;
				}
				_s.CopyTo(_pos, buffer, index, num);
				_pos += num;
			}
			return num;
		}

		/// <summary>
		/// A line ends at \r, at \n or at the pair \r\n, which is consumed as one break; "a\r\nb"
		/// yields "a", then "b", then null. Two adjacent breaks yield an empty string.
		/// </summary>
		public override string ReadLine()
		{
			if (_s == null)
			{
				throw new ObjectDisposedException("MyStringReader");
			}
			int pos = _pos;
			while (pos < _length)
			{
				char ch = _s[pos];
				if ((ch == '\r') || (ch == '\n'))
				{
					string ret = _s.Substring(_pos, pos - _pos);
					_pos = pos + 1;
					if ((ch == '\r') && ((_pos < _length) && (_s[_pos] == '\n')))
					{
						_pos++;
					}
					return ret;
				}
				pos++;
			}
			if (pos > _pos)
			{
				string ret = _s.Substring(_pos, pos - _pos);
				_pos = pos;
				return ret;
			}
			return null;
		}
		public override string ReadToEnd()
		{
			if (_s == null)
			{
				throw new ObjectDisposedException("MyStringReader");
			}
			// When nothing has been read yet, the whole string is returned without a substring
			// copy.
			string ret = ((_pos == 0) ? _s : _s.Substring(_pos, _length - _pos));
			_pos = _length;
			return ret;
		}
		/// <summary>
		/// The zero-based index of the next character to read; it reads 0 after disposal.
		/// </summary>
		public int Position
		{
			get
			{
				return _pos;
			}
		}
	}

	[Serializable]
	public class ImprovedStringReaderPosition : SourceLocation
	{
		public readonly int Position;
		public readonly object LocationCookie;

		public ImprovedStringReaderPosition(int pos, object locationCookie)
		{
			this.Position = pos;
			this.LocationCookie = locationCookie;
		}
	}
}
