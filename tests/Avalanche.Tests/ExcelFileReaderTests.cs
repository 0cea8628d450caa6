/*
 * Builds an Excel 97 workbook in memory, writes it to a temporary file, and reads it with
 * ExcelFileReader. workbookStream assembles the BIFF records of the workbook globals and of one
 * sheet. It works out the absolute offsets that the sheet's index records point to. workbook wraps
 * that stream in a compound document with a header, an allocation table and a directory. The test
 * checks the worksheet names, the string cells (one of them split across two records), a
 * date-formatted number, a number stored in compact form, and an unknown sheet name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DalleZo.Avalanche.ExtDataKitSuite;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class ExcelFileReaderTests
	{
		[Fact]
		public void ReaderReadsWorksheetOfExcel97Workbook()
		{
			// A GUID in the name keeps parallel runs apart, and the finally block deletes the
			// file.
			string path = Path.Combine(Path.GetTempPath(), "ExcelFileReaderTests-" + Guid.NewGuid().ToString("N") + ".xls");
			File.WriteAllBytes(path, workbook());
			try
			{
				using (ExcelFileReader reader = new ExcelFileReader(path))
				{
					// The only name comes from the single boundSheet record.
					Assert.Equal(new[] { "Prices" }, reader.WorksheetNames);
					ExtDataRow[] rows = reader.ReadWorksheetRows("Prices");
					Assert.Equal(2, rows.Length);
					// The second text goes on in a CONTINUE record in two-byte characters.
					Assert.Equal(new[] { "Date", "Close" }, rows[0].ReadAsStringArray());
					// A number in a date format reads as the date; a plain one as a decimal.
					Assert.Equal(new[] { new DateTime(2020, 1, 2).ToShortDateString(), "10.5" }, rows[1].ReadAsStringArray());
					// An unknown sheet name gives null rather than an exception.
					Assert.Null(reader.ReadWorksheetRows("Other"));
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// Each record is a two-byte id and a two-byte payload length followed by the payload, all
		/// little-endian as BitConverter writes them on the usual platforms.
		/// </summary>
		private static byte[] record(ushort id, params byte[][] parts)
		{
			MemoryStream data = new MemoryStream();
			foreach (byte[] p in parts) data.Write(p, 0, p.Length);
			MemoryStream ms = new MemoryStream();
			ms.Write(BitConverter.GetBytes(id), 0, 2);
			// The length is cast to ushort, so a payload longer than 65535 bytes would wrap. The
			// payloads here are at most 20 bytes.
			ms.Write(BitConverter.GetBytes((ushort)data.Length), 0, 2);
			data.WriteTo(ms);
			return ms.ToArray();
		}

		private static byte[] u16(int v) { return BitConverter.GetBytes((ushort)v); }
		private static byte[] u32(uint v) { return BitConverter.GetBytes(v); }
		private static byte[] bytes(params byte[] b) { return b; }

		/// <summary>The workbook stream: globals, then one sheet of two rows in one block.</summary>
		private static byte[] workbookStream()
		{
			byte[] bof = record(0x809, u16(0x600), u16(0x5), new byte[12]);
			byte[] xfGeneral = record(0xE0, u16(0), u16(0), new byte[16]);
			byte[] xfDate = record(0xE0, u16(0), u16(14), new byte[16]);
			// boundSheet takes the sheet's absolute offset. The offset is a fixed four bytes, so
			// the record length is the same for any value.
			Func<uint, byte[]> boundSheet = pos => record(0x85, u32(pos), bytes(0, 0, 6, 0), Encoding.ASCII.GetBytes("Prices"));
			// Two strings are stored. "Date" is 4 characters. The second is declared as 5
			// characters, but only "Cl" is in this record.
			byte[] sst = record(0xFC, u32(2), u32(2), u16(4), bytes(0), Encoding.ASCII.GetBytes("Date"), u16(5), bytes(0), Encoding.ASCII.GetBytes("Cl"));
			// The CONTINUE record supplies the remaining 3 characters, "ose". Its leading byte 1
			// marks them as UTF-16, which is what Encoding.Unicode writes.
			byte[] cont = record(0x3C, bytes(1), Encoding.Unicode.GetBytes("ose"));
			byte[] eof = record(0x0A);
			// boundSheet(0) is used only for its length, since the sheet offset isn't known yet.
			// The globals total 20+24+24+18+24+11+4 = 125 bytes, so the sheet starts at byte 125.
			int globalsLength = bof.Length + xfGeneral.Length + xfDate.Length + boundSheet(0).Length + sst.Length + cont.Length + eof.Length;
			uint sheetStart = (uint)globalsLength;

			byte[] sheetBof = record(0x809, u16(0x600), u16(0x10), new byte[12]);
			// index takes the absolute offset of the dbcell record. Its length does not depend on
			// that offset, so index(0) can be measured before the offset is known.
			Func<uint, byte[]> index = dbcell => record(0x20B, u32(0), u32(0), u32(2), u32(0), u32(dbcell));
			byte[] dims = record(0x200, u32(0), u32(2), u16(0), u16(2), u16(0));
			byte[] row0 = record(0x208, u16(0), u16(0), u16(2), u16(255), u16(0), u16(0), u32(0));
			byte[] row1 = record(0x208, u16(1), u16(0), u16(2), u16(255), u16(0), u16(0), u32(0));
			// The last cell stores (1050 << 2) | 3 = 4203. Decoded as the existing comment
			// describes, this is 1050 / 100 = 10.5, the "10.5" the test expects.
			byte[] cells = concat(
				record(0xFD, u16(0), u16(0), u16(0), u32(0)),
				record(0xFD, u16(0), u16(1), u16(0), u32(1)),
				record(0x203, u16(1), u16(0), u16(1), BitConverter.GetBytes(43832.0)),
				// RK: 1050 as an integer (bit 1), divided by 100 (bit 0).
				record(0x27E, u16(1), u16(1), u16(0), u32((1050u << 2) | 3)));
			// The first row comes after sheetBof (20), index (24) and dims (18): 125 + 62 = 187.
			uint firstRow = sheetStart + (uint)(sheetBof.Length + index(0).Length + dims.Length);
			uint dbcellPos = firstRow + (uint)(row0.Length + row1.Length + cells.Length);
			// The dbcell sits after two 20-byte rows and 60 bytes of cells, at 287. It stores the
			// distance back to the first row: 287 - 187 = 100.
			byte[] dbcell = record(0xD7, u32(dbcellPos - firstRow), u16(0), u16(0));

			return concat(bof, xfGeneral, xfDate, boundSheet(sheetStart), sst, cont, eof,
				sheetBof, index(dbcellPos), dims, row0, row1, cells, dbcell, record(0x0A));
		}

		/// <summary>
		/// A compound document of 512-byte sectors: the allocation table in sector 0, the
		/// directory in sector 1 and the workbook stream, padded to 4096 bytes, in sectors 2 to 9.
		/// </summary>
		private static byte[] workbook()
		{
			byte[] stream = workbookStream();
			// The stream is 303 bytes, well inside the eight 512-byte sectors it is padded to.
			Assert.True(stream.Length <= 4096);
			Array.Resize(ref stream, 4096);

			byte[] header = new byte[512];
			new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }.CopyTo(header, 0);
			put(header, 0x18, u16(0x3E)); put(header, 0x1A, u16(3)); put(header, 0x1C, u16(0xFFFE));
			put(header, 0x1E, u16(9)); put(header, 0x20, u16(6));
			put(header, 0x2C, u32(1)); put(header, 0x30, u32(1)); put(header, 0x38, u32(4096));
			put(header, 0x3C, u32(0xFFFFFFFE)); put(header, 0x44, u32(0xFFFFFFFE));
			put(header, 0x4C, u32(0));
			// Of the 109 four-byte slots from 0x4C, the first holds 0, the allocation table's
			// sector, and the other 108 are set to 0xFFFFFFFF.
			for (int i = 1; i < 109; i++) put(header, 0x4C + 4 * i, u32(0xFFFFFFFF));

			byte[] fat = new byte[512];
			// All 128 entries of the table start as 0xFFFFFFFF. Entries 0 and 1 are then set for
			// the table and the directory.
			for (int i = 0; i < 128; i++) put(fat, 4 * i, u32(0xFFFFFFFF));
			put(fat, 0, u32(0xFFFFFFFD));
			put(fat, 4, u32(0xFFFFFFFE));
			// Entries 2 to 8 each point to the next sector, so the workbook stream runs through
			// sectors 2, 3, ... 9.
			for (uint s = 2; s < 9; s++) put(fat, 4 * (int)s, u32(s + 1));
			// Byte 36 is entry 9, the stream's last sector. It gets the same value as entry 1, the
			// directory's only sector.
			put(fat, 36, u32(0xFFFFFFFE));

			byte[] dir = new byte[512];
			// The root entry's child is 1, the Workbook entry. The Workbook entry starts at sector
			// 2 and is 4096 bytes long, the padded size.
			entry(dir, 0, "Root Entry", 5, 1, 0xFFFFFFFE, 0);
			entry(dir, 1, "Workbook", 2, 0xFFFFFFFF, 2, 4096);
			return concat(header, fat, dir, stream);
		}

		/// <summary>
		/// Writes directory entry n into the directory sector. Entries are 128 bytes each, so four
		/// fit in 512.
		/// </summary>
		private static void entry(byte[] dir, int n, string name, byte type, uint child, uint start, uint size)
		{
			int o = n * 128;
			put(dir, o, Encoding.Unicode.GetBytes(name));
			// The name length is counted in bytes including a two-byte terminator, so "Workbook"
			// gives (8 + 1) * 2 = 18.
			put(dir, o + 64, u16((name.Length + 1) * 2));
			dir[o + 66] = type;
			put(dir, o + 68, u32(0xFFFFFFFF));
			put(dir, o + 72, u32(0xFFFFFFFF));
			put(dir, o + 76, u32(child));
			put(dir, o + 116, u32(start));
			put(dir, o + 120, u32(size));
		}

		private static void put(byte[] target, int offset, byte[] value)
		{
			value.CopyTo(target, offset);
		}

		private static byte[] concat(params byte[][] parts)
		{
			List<byte> all = new List<byte>();
			foreach (byte[] p in parts) all.AddRange(p);
			return all.ToArray();
		}
	}
}
