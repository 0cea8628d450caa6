using System.IO;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Opens a delimited text file for reading, so that a missing or locked file shows up as an
	/// exception when a link is checked.
	/// </summary>
	public class TextFileReader
	{
		/// <param name="column">The column the fields are read into before names are given.</param>
		public TextFileReader(string filePath, char separator, ExtDataColumn column)
		{
			// Opened the way ExtDataReader_Text opens it, so another writer may keep the file open.
			FileStream s = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			myReader = new StreamReader(s);
		}

		public void Close()
		{
			if (myReader != null)
			{
				myReader.Close();
				myReader = null;
			}
		}

		private StreamReader myReader;
	}
}
