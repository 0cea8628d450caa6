/*
 * Adapts a TextReader to the expression lexer's input one character per ReadNext; the -1 that Read
 * returns at end of input sets the end flag.
 */
using System.IO ;

using DalleZo.Avalanche.Expressions ;

namespace DalleZo.Avalanche.Utility.News {
	public class TextReaderInputSource : InputSource {

		private TextReader myTextReader;
		
		public TextReaderInputSource(System.IO.TextReader textReader) {
			myTextReader = textReader;
		}

		public DalleZo.Avalanche.Expressions.ReadResult ReadNext() {
			int i = myTextReader.Read();
            return new ReadResult((char)i, i == -1);
		}
	}
}
