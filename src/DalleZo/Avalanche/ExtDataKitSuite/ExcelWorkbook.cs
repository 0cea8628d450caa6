namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// The worksheets read from one Excel file.
	/// </summary>
	public class ExcelWorkbook
	{
		public ExcelWorkbook(string filePath, ExcelWorksheet[] worksheets)
		{
			myFilePath = filePath;
			myWorksheets = worksheets;
		}

		public string FilePath { get { return myFilePath; } }
		public ExcelWorksheet[] Worksheets { get { return myWorksheets; } }

		private string myFilePath;
		private ExcelWorksheet[] myWorksheets;
	}
}
