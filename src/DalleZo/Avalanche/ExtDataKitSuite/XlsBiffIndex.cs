namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Follows a worksheet's BOF: the range of rows that exist and the stream positions of the
	/// DBCELL records of the row blocks. Excel 97 and later store the rows as 32-bit values.
	/// </summary>
	internal class XlsBiffIndex : XlsBiffRecord
	{
		internal XlsBiffIndex(byte[] bytes, int offset) : base(bytes, offset) { }

		public bool IsV8;

		public int FirstExistingRow { get { return IsV8 ? ReadInt32(4) : ReadUInt16(4); } }

		/// <summary>One past the last row that exists.</summary>
		public int LastExistingRow { get { return IsV8 ? ReadInt32(8) : ReadUInt16(6); } }

		public uint[] DbCellAddresses
		{
			get
			{
				int start = IsV8 ? 16 : 12;
				int count = (RecordSize - start) / 4;
				uint[] addresses = new uint[count < 0 ? 0 : count];
				for (int i = 0; i < addresses.Length; i++)
				{
					addresses[i] = ReadUInt32(start + i * 4);
				}
				return addresses;
			}
		}
	}
}
