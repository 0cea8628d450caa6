// Stand-in for the version 2 API of the Excel data reader library: only the members the program calls.
using System.IO;

namespace Excel
{
	public static class ExcelReaderFactory
	{
		/// <summary>
		/// A reader of an Office Open XML workbook (.xlsx) held in the stream.
		/// </summary>
		public static IExcelDataReader CreateOpenXmlReader(Stream fileStream)
		{
			return new ExcelOpenXmlReader(ExcelDataReader.ExcelReaderFactory.CreateOpenXmlReader(fileStream));
		}
	}
}
