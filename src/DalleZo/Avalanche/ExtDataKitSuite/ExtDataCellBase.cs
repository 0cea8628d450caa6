namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Common part of the cells read from an external data source: the cell's row and column.
	/// </summary>
	public abstract class ExtDataCellBase : IExtDataCell
	{
		protected ExtDataCellBase(ushort rowIndex, ushort colIndex)
		{
			myRowIndex = rowIndex;
			myColIndex = colIndex;
		}

		public ushort RowIndex { get { return myRowIndex; } }
		public ushort ColIndex { get { return myColIndex; } }

		public abstract object ObjValue { get; }

		private ushort myRowIndex;
		private ushort myColIndex;
	}
}
