/*
 * Compresses and decompresses data as a zip archive with a single entry, using SharpZipLib. The
 * stream overloads copy byte by byte through the zip streams. The byte-array overloads wrap those
 * in MemoryStreams and return the output buffer. The string helpers add UTF-8 encoding plus
 * shortcuts for null and empty input.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace DalleZo.Utility {
	public class Compression {

		public static void Compress(Stream inStream, Stream outStream) {
			Param.NotNull(inStream, outStream);

			ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipOS =
				new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(outStream);
			// Compression level on SharpZipLib's 0 to 9 scale.
			zipOS.SetLevel(5);

			ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry =
				new ICSharpCode.SharpZipLib.Zip.ZipEntry("e");
			// Decompress reads back only the first entry, so the entry name is never looked at
			// when reading.
			zipOS.PutNextEntry(zipEntry);
		
			int bInt;
			while ((bInt = inStream.ReadByte()) != -1) {
				zipOS.WriteByte((byte)bInt);
			}
			zipOS.Flush();
			// Finish writes the archive's closing records; without it the output could not be read
			// back as a zip.
			zipOS.Finish();
		}

		public static void Decompress(Stream inStream, Stream outStream) {
			Param.NotNull(inStream, outStream);

			ICSharpCode.SharpZipLib.Zip.ZipInputStream zipIS = 
				new ICSharpCode.SharpZipLib.Zip.ZipInputStream(inStream);
			zipIS.GetNextEntry();
			
			int bInt;
			while ((bInt = zipIS.ReadByte()) != -1) {
				outStream.WriteByte((byte)bInt);
			}
		}
 
		public static byte[] Compress(byte[] inByteArray) {
			Param.NotNull(inByteArray);

			MemoryStream inStream = new MemoryStream(inByteArray);
			MemoryStream outStream = new MemoryStream();
			Compress(inStream, outStream);
			byte[] result = outStream.ToArray();
			inStream.Close();
			outStream.Close();
			return result;
		}

		public static byte[] Decompress(byte[] inByteArray) {
			Param.NotNull(inByteArray);

			MemoryStream inStream = new MemoryStream(inByteArray);
			MemoryStream outStream = new MemoryStream();
			Decompress(inStream, outStream);
			byte[] result = outStream.ToArray();
			inStream.Close();
			outStream.Close();
			return result;
		}

		[ParametersChecked]
		public static byte[] CompressString(string s) {
			// trivial cases
			if (s == null) {
				return null;
			}
			// Empty input maps to an empty array with no zip wrapper. This is why DecompressString
			// checks for an empty buffer before calling Decompress.
			if (s.Length == 0) {
				return new byte[0];
			}

			// convert string to UTF-8 byte array
			byte[] bArray = Encoding.UTF8.GetBytes(s);
			return Compress(bArray);
		}

		[ParametersChecked]
		public static string DecompressString(byte[] buff) {
			if (buff == null) {
				return null;
			}
			if (buff.Length == 0) {
				return "";
			}

			byte[] ds = Decompress(buff);
			return Encoding.UTF8.GetString(ds);
		}
	}
}
