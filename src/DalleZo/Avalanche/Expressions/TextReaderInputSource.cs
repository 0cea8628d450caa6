/*
 * Feeds a TextReader's characters one per ReadNext. At end of input Read returns -1, which sets
 * the end flag while the char carried is (char)-1.
 */
using System.IO;

namespace DalleZo.Avalanche.Expressions
{
	public class TextReaderInputSource : InputSource
	{
		private TextReader myTextReader;

		public TextReaderInputSource(TextReader textReader)
		{
			myTextReader = textReader;
		}
	
		#region ImplementInputSource
		public ReadResult ReadNext()
		{
			int c = myTextReader.Read();
			return new ReadResult((char)c, c == -1);
		}
		#endregion
	}
}
