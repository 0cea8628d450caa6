using System;
using System.Collections.Generic;
using System.IO;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// The 512-byte header of a compound document (the container of .xls files) and the sector
	/// allocation table it leads to. Sector n starts at byte (n + 1) * SectorSize of the file.
	/// </summary>
	internal class XlsHeader
	{
		public const uint FREESECT = 0xFFFFFFFF;
		public const uint ENDOFCHAIN = 0xFFFFFFFE;

		private static readonly byte[] ourSignature = new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

		private Stream myFile;
		private byte[] myBytes;
		private uint[] myFat;

		private XlsHeader(Stream file, byte[] bytes)
		{
			myFile = file;
			myBytes = bytes;
		}

		/// <summary>
		/// Reads the header from the start of the stream; throws when the signature is not that
		/// of a compound document.
		/// </summary>
		public static XlsHeader ReadHeader(Stream file)
		{
			byte[] bytes = new byte[512];
			file.Seek(0, SeekOrigin.Begin);
			if (file.Read(bytes, 0, bytes.Length) != bytes.Length)
			{
				throw new InvalidDataException("File too short for an Excel workbook");
			}
			for (int i = 0; i < ourSignature.Length; i++)
			{
				if (bytes[i] != ourSignature[i])
				{
					throw new InvalidDataException("Not an Excel 97-2003 workbook");
				}
			}
			return new XlsHeader(file, bytes);
		}

		public Stream FileStream { get { return myFile; } }

		public int SectorSize { get { return 1 << BitConverter.ToUInt16(myBytes, 0x1E); } }

		public int FatSectorCount { get { return BitConverter.ToInt32(myBytes, 0x2C); } }

		public uint RootDirectoryEntryStart { get { return BitConverter.ToUInt32(myBytes, 0x30); } }

		public uint DifatFirstSector { get { return BitConverter.ToUInt32(myBytes, 0x44); } }

		/// <summary>
		/// The sector allocation table: entry n holds the sector that follows sector n in its
		/// chain. Its sectors are listed by the 109 entries in the header and then by the DIFAT
		/// sectors, whose last entry links to the next DIFAT sector.
		/// </summary>
		public uint[] Fat
		{
			get
			{
				if (myFat == null)
				{
					List<uint> fatSectors = new List<uint>();
					for (int i = 0; i < 109 && fatSectors.Count < FatSectorCount; i++)
					{
						fatSectors.Add(BitConverter.ToUInt32(myBytes, 0x4C + i * 4));
					}
					uint difat = DifatFirstSector;
					int perSector = SectorSize / 4 - 1;
					while (fatSectors.Count < FatSectorCount && difat != ENDOFCHAIN && difat != FREESECT)
					{
						byte[] sector = ReadSector(difat);
						for (int i = 0; i < perSector && fatSectors.Count < FatSectorCount; i++)
						{
							fatSectors.Add(BitConverter.ToUInt32(sector, i * 4));
						}
						difat = BitConverter.ToUInt32(sector, perSector * 4);
					}

					List<uint> fat = new List<uint>();
					foreach (uint s in fatSectors)
					{
						byte[] sector = ReadSector(s);
						for (int i = 0; i + 4 <= sector.Length; i += 4)
						{
							fat.Add(BitConverter.ToUInt32(sector, i));
						}
					}
					myFat = fat.ToArray();
				}
				return myFat;
			}
		}

		public byte[] ReadSector(uint sector)
		{
			int size = SectorSize;
			byte[] bytes = new byte[size];
			myFile.Seek((sector + 1) * size, SeekOrigin.Begin);
			int read = 0;
			while (read < size)
			{
				int n = myFile.Read(bytes, read, size - read);
				if (n <= 0)
				{
					throw new InvalidDataException("Sector " + sector + " lies beyond the end of the file");
				}
				read += n;
			}
			return bytes;
		}
	}
}
