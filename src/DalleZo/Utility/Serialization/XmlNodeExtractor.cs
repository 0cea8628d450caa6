using System.IO;

using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip;

namespace DalleZo.Utility.Serialization
{
	/// <summary>
	/// Finds the byte range of one XML element that starts at the stream's current position,
	/// allowing leading white space. Nested elements with the same name are balanced.
	/// </summary>
	internal class XmlNodeExtractor {			
		internal static string ExtractXmlNodeAsString(Stream s) {
			byte[] xmlPart = ExtractXmlNodeAsBuffer(s);
			return (xmlPart == null) ? null : HierarchicalXmlFormatter.DecodeString(xmlPart);
		}

		internal static byte[] ExtractXmlNodeAsBuffer(Stream s) {
			long xmlFrom, xmlTo;
			bool ok = BracketXmlNodeInStream(s, out xmlFrom, out xmlTo);
			if (!ok) {
				return null;
			}
			// Rewind to the element start, since bracketing leaves the stream after the element's
			// end.
			s.Position = xmlFrom;
			// The element is read into one array, so its length must fit in an int.
			int len = (int)(xmlTo - xmlFrom);
			byte[] res = new byte[len];
			// A short read gives null, not a partial buffer.
			long readCnt = s.Read(res, 0, len);
			if (readCnt != len) { // something went wrong
				return null;
			}
			return res;
		}

		// return true and set fromPos and toPos if OK, 
		// OR false otherwise;
		// N.B. The only stream position could be changed during parsing.
		//      If xml node is detected, toPos is positioned at the end of it;
		//      otherwise toPos is restored to the initial position.
		internal static bool BracketXmlNodeInStream(Stream s, out long fromPos, 
			                                        out long toPos) {
			// On any failure both out values hold the starting position.
			fromPos = toPos = s.Position;		
			
			StreamParserBuffer buffer = new StreamParserBuffer(s);
			Parser parser = new Parser(buffer);
			
			// specification dictates that there may be white-spaces before '<'
			if (!parser.SkipChar('<', false, true)) {
				return false;
			}
			// node name follows '<'
			string nodeName = parser.GetNameToken(false);
			if (nodeName == null) {
				return false;
			}
			string tok;

			// Which terminator ends the opening tag decides whether a closing tag must be searched
			// for.
			LiteralSet openClosLS = new LiteralSet("/>", ">"); 
			if (! parser.SkipUpToLiteralFromSet(openClosLS, out tok, true)) {
				return false;
			}
			if (tok == "/>") { 
				// open and close in one
				toPos = s.Position;
				return true;
			}               

			// Suppose, tok == ">"
			// Looking for closing part. Open and close parts of the same 
			// node can be nested. Nested open part cannot be open-close, bat 
			// anyway ...

			string nested = "<" + nodeName;
			string closer = "</" + nodeName;
			LiteralSet nested_closer = new LiteralSet(nested, closer);
			// Starts at 1 for the outer opening tag. For "<a><a/><a></a></a>" the self-closing
			// inner tag is not counted, so the count goes 1, 2, 1, 0.
			int nestedCnt = 1;
			while (parser.SkipUpToLiteralFromSet(nested_closer, out tok, true)) {			
				if (tok == nested) {
					// skip chars until '>' (comments are not supported)
					if (! parser.SkipUpToLiteralFromSet(openClosLS, out tok, true)) {
						return false;
					}
					if (tok != "/>") { // not only open part, but open-closed one
						nestedCnt++;
					}
				}
				else if (tok == closer) {
					// just decrease counter; if it becomes 0 => found
					if ((-- nestedCnt) == 0) {
						// OK. skip '>' only
						if (!parser.SkipChar('>', false, false)) {
							return false;
						}
						// success!
						toPos = s.Position;
						// This is the position after '>', so the range includes the whole closing
						// tag.
						return true;
					}
				}
				else { // impossible
					return false;
				}
			} // end - while

			// no closing part found
			return false;						
		}


	} // end of class XmlNodeExtractor
} // end of namespace DalleZo.Utility.Serialization
