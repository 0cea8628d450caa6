/*
 * Describes where external data is read from: either a delimited text file with a separator
 * character, or a worksheet in a workbook file with an optional key or specification string.
 * Equality and hashing both use the same four values (path, separator, sheet and key), so two
 * links built from the same inputs compare equal. CheckValidity opens the source through the
 * reader that matches the link kind.
 */
#region DalleZoUtility
using DalleZoUtility = DalleZo.Utility;
#endregion

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public partial class ExtDataLink
	{
		public ExtDataLink(string filePath, char separator)
		{
			myFilePath = filePath;
			mySeparator = separator;
			mySheetName = null;
			myKeyOrSpecification = null;
		}

		/// <summary>
		/// Sheet-based links fix the separator at tab, and Equals also compares Separator. Two
		/// sheet links therefore match only if the separator is the same on both.
		/// </summary>
		public ExtDataLink(string filePath, string sheetName)
		{
			myFilePath = filePath;
			mySeparator = '\t';
			mySheetName = sheetName;
			myKeyOrSpecification = null;
		}

		public ExtDataLink(string filePath, string sheetName, string keyOrSpecification)
		{
			myFilePath = filePath;
			mySeparator = '\t';
			mySheetName = sheetName;
			myKeyOrSpecification = keyOrSpecification;
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}

			if (!(obj is ExtDataLink))
			{
				return false;
			}

			ExtDataLink that = (ExtDataLink) obj;

			// Strings compare by value here, and null equals null, so links without a sheet or key
			// still match each other.
			return
				this.FilePath == that.FilePath &&
				this.SheetName == that.SheetName &&
				this.Separator == that.Separator && 
				this.KeyOrSpecification == that.KeyOrSpecification;
		}

		public override int GetHashCode()
		{
			// Built from the same four fields that Equals compares, so links that are equal also
			// get the same hash.
			return HashUtil.Hash(myFilePath, mySeparator, mySheetName, myKeyOrSpecification);
		}

		private string myFilePath;
		public string FilePath {
			get {
				return myFilePath;
			}
			set {
				myFilePath = value;
			}
		}

		private char mySeparator;
		public char Separator {
			get {
				return mySeparator;
			}
			set {
				mySeparator = value;
			}
		}

		private string mySheetName;
		public string SheetName {
			get {
				return mySheetName;
			}
			set {
				mySheetName = value;
			}
		}

		private string myKeyOrSpecification;
		public string KeyOrSpecification {
			get {
				return myKeyOrSpecification;
			}
			set {
				myKeyOrSpecification = value;
			}
		}

		public void CheckValidity()
		{
			// Only opening the source is exercised: the worksheet table fetched with argument 1 is
			// discarded, and the text reader is closed right after it is built.
			if(IsExcelWorksheetLink)
			{
				ExcelFileReader excelReader = new ExcelFileReader(FilePath);
				excelReader.GetWorksheetDataTable(SheetName, 1);
				excelReader.Close();
			}
			else
			{
				TextFileReader textReader = new TextFileReader(FilePath, Separator, ExtDataColumn.Empty);
				textReader.Close();
			}
		}
	}
}
