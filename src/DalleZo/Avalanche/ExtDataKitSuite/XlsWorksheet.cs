using System.Text;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// A worksheet of the workbook as its BOUNDSHEET record gives it.
	/// </summary>
	internal class XlsWorksheet
	{
		private int myIndex;
		private XlsBiffBoundSheet mySheet;

		public XlsWorksheet(int index, XlsBiffBoundSheet sheet)
		{
			myIndex = index;
			mySheet = sheet;
		}

		public int Index { get { return myIndex; } }
		public string Name { get { return mySheet.SheetName; } }

		/// <summary>Stream position of the worksheet's BOF record.</summary>
		public uint DataOffset { get { return mySheet.StartOffset; } }

		public bool IsV8 { get { return mySheet.IsV8; } }
		public Encoding UseEncoding { get { return mySheet.UseEncoding; } }

		public XlsBiffDimensions Dimensions;
	}
}
