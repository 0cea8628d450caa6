using System.IO;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// A stream of a compound document read by following its chain of sectors.
	/// </summary>
	internal class XlsStream
	{
		private XlsHeader myHeader;
		private uint myStartSector;

		public XlsStream(XlsHeader hdr, uint startSector)
		{
			myHeader = hdr;
			myStartSector = startSector;
		}

		/// <summary>
		/// All sectors of the chain in order; a chain that loops or leaves the table is an error.
		/// </summary>
		public byte[] ReadStream()
		{
			uint[] fat = myHeader.Fat;
			MemoryStream ms = new MemoryStream();
			uint sector = myStartSector;
			int count = 0;
			while (sector != XlsHeader.ENDOFCHAIN && sector != XlsHeader.FREESECT)
			{
				if (sector >= fat.Length || ++count > fat.Length)
				{
					throw new InvalidDataException("Broken sector chain in Excel workbook");
				}
				byte[] bytes = myHeader.ReadSector(sector);
				ms.Write(bytes, 0, bytes.Length);
				sector = fat[sector];
			}
			return ms.ToArray();
		}
	}
}
