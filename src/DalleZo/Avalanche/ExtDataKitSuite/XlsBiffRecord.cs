using System;
using System.Text;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// One BIFF record of the workbook stream. The Read methods take offsets into the record's
	/// data, which follows the 4-byte id and length.
	/// </summary>
	internal class XlsBiffRecord
	{
		protected byte[] myBytes;
		protected int myOffset;

		protected XlsBiffRecord(byte[] bytes, int offset)
		{
			myBytes = bytes;
			myOffset = offset;
		}

		/// <summary>
		/// The record starting at the offset, as the class that reads its id; null when the stream
		/// holds no whole record there.
		/// </summary>
		public static XlsBiffRecord GetRecord(byte[] bytes, int offset)
		{
			if (offset < 0 || offset + 4 > bytes.Length)
			{
				return null;
			}
			int length = BitConverter.ToUInt16(bytes, offset + 2);
			if (offset + 4 + length > bytes.Length)
			{
				return null;
			}
			switch ((BIFFRECORDTYPE)BitConverter.ToUInt16(bytes, offset))
			{
				case BIFFRECORDTYPE.BOF:
				case BIFFRECORDTYPE.BOF_V2:
				case BIFFRECORDTYPE.BOF_V3:
				case BIFFRECORDTYPE.BOF_V4:
					return new XlsBiffBOF(bytes, offset);
				case BIFFRECORDTYPE.EOF:
					return new XlsBiffEOF(bytes, offset);
				case BIFFRECORDTYPE.INTERFACEHDR:
					return new XlsBiffInterfaceHdr(bytes, offset);
				case BIFFRECORDTYPE.BOUNDSHEET:
					return new XlsBiffBoundSheet(bytes, offset);
				case BIFFRECORDTYPE.CODEPAGE:
					return new XlsBiffSimpleValueRecord(bytes, offset);
				case BIFFRECORDTYPE.SST:
					return new XlsBiffSST(bytes, offset);
				case BIFFRECORDTYPE.CONTINUE:
					return new XlsBiffContinue(bytes, offset);
				case BIFFRECORDTYPE.INDEX:
					return new XlsBiffIndex(bytes, offset);
				case BIFFRECORDTYPE.DIMENSIONS:
					return new XlsBiffDimensions(bytes, offset);
				case BIFFRECORDTYPE.DBCELL:
					return new XlsBiffDbCell(bytes, offset);
				case BIFFRECORDTYPE.ROW:
					return new XlsBiffRow(bytes, offset);
				case BIFFRECORDTYPE.BLANK:
					return new XlsBiffBlankCell(bytes, offset);
				case BIFFRECORDTYPE.INTEGER:
				case BIFFRECORDTYPE.INTEGER_OLD:
					return new XlsBiffIntegerCell(bytes, offset);
				case BIFFRECORDTYPE.NUMBER:
				case BIFFRECORDTYPE.NUMBER_OLD:
					return new XlsBiffNumberCell(bytes, offset);
				case BIFFRECORDTYPE.LABEL:
				case BIFFRECORDTYPE.LABEL_OLD:
				case BIFFRECORDTYPE.RSTRING:
					return new XlsBiffLabelCell(bytes, offset);
				case BIFFRECORDTYPE.LABELSST:
					return new XlsBiffLabelSSTCell(bytes, offset);
				case BIFFRECORDTYPE.RK:
					return new XlsBiffRKCell(bytes, offset);
				case BIFFRECORDTYPE.MULRK:
					return new XlsBiffMulRKCell(bytes, offset);
				case BIFFRECORDTYPE.FORMULA:
				case BIFFRECORDTYPE.FORMULA_OLD:
					return new XlsBiffFormulaCell(bytes, offset);
				default:
					return new XlsBiffRecord(bytes, offset);
			}
		}

		public BIFFRECORDTYPE ID { get { return (BIFFRECORDTYPE)BitConverter.ToUInt16(myBytes, myOffset); } }

		/// <summary>Length of the record's data.</summary>
		public int RecordSize { get { return BitConverter.ToUInt16(myBytes, myOffset + 2); } }

		/// <summary>Length of the whole record, id and length included.</summary>
		public int Size { get { return 4 + RecordSize; } }

		/// <summary>Position of the record in the workbook stream.</summary>
		public int Offset { get { return myOffset; } }

		public byte ReadByte(int offset) { return myBytes[myOffset + 4 + offset]; }
		public ushort ReadUInt16(int offset) { return BitConverter.ToUInt16(myBytes, myOffset + 4 + offset); }
		public short ReadInt16(int offset) { return BitConverter.ToInt16(myBytes, myOffset + 4 + offset); }
		public uint ReadUInt32(int offset) { return BitConverter.ToUInt32(myBytes, myOffset + 4 + offset); }
		public int ReadInt32(int offset) { return BitConverter.ToInt32(myBytes, myOffset + 4 + offset); }
		public double ReadDouble(int offset) { return BitConverter.ToDouble(myBytes, myOffset + 4 + offset); }

		public byte[] ReadArray(int offset, int size)
		{
			byte[] bytes = new byte[size];
			Buffer.BlockCopy(myBytes, myOffset + 4 + offset, bytes, 0, size);
			return bytes;
		}

		/// <summary>
		/// Reads characters that are either two bytes each or, when compressed, one byte each (the
		/// low byte of the character).
		/// </summary>
		protected string ReadChars(int offset, int count, bool twoBytes)
		{
			if (twoBytes)
			{
				return Encoding.Unicode.GetString(myBytes, myOffset + 4 + offset, count * 2);
			}
			char[] chars = new char[count];
			for (int i = 0; i < count; i++)
			{
				chars[i] = (char)ReadByte(offset + i);
			}
			return new string(chars);
		}

		/// <summary>
		/// Reads 8-bit text of the file versions before Excel 97 in the workbook's code page; a
		/// two-byte encoding given before the code page is known reads the bytes as Latin-1.
		/// </summary>
		protected string ReadBytesAsText(int offset, int count, Encoding encoding)
		{
			if (encoding == null || encoding is UnicodeEncoding)
			{
				return ReadChars(offset, count, false);
			}
			return encoding.GetString(myBytes, myOffset + 4 + offset, count);
		}
	}
}
