/*
 * Gives typed reads from the one record set through BaseRecord. Each method casts the raw
 * ReadField value directly, so BaseRecord must be set first and the field's stored type must match
 * the method used.
 */
namespace DalleZo.Avalanche.RecordSuite {
	public class RecordReader {
		
		private Record myRecord;

		public RecordReader() {
		}
		
		public Record BaseRecord {
			get { return myRecord; }
			set { myRecord = value; }
		}
		
		public Price ReadPrice(RecordField fld) {
			return (Price) myRecord.ReadField(fld);
		}
		
		public double ReadDouble(RecordField fld) {
			return (double) myRecord.ReadField(fld);
		}
		
		public int ReadInt(RecordField fld) {
			return (int) myRecord.ReadField(fld);
		}
		
		public bool ReadBool(RecordField fld) {
			return (bool) myRecord.ReadField(fld);
		}
		
		public string ReadString(RecordField fld) {
			return (string) myRecord.ReadField(fld);
		}
	}
}
