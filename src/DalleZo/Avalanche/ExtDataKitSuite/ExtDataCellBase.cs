namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Common part of the cells read from an external data source: the cell's row and column.
	/// </summary>
	public abstract class ExtDataCellBase : IExtDataCell
	{
		protected ExtDataCellBase(int rowIndex, ushort colIndex)
		{
			myRowIndex = rowIndex;
			myColIndex = colIndex;
		}

		public int RowIndex { get { return myRowIndex; } }
		public ushort ColIndex { get { return myColIndex; } }

		public abstract object ObjValue { get; }

		private int myRowIndex;
		private ushort myColIndex;
	}
}
