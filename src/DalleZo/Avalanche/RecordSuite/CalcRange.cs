/*
 * Derives the range field of a record as high minus low price, so high 12 and low 8 give 4.
 */
namespace DalleZo.Avalanche.RecordSuite {
	class CalcRange : RecordFieldCalculator {
		public CalcRange() : base(
			StandardRecordFields.RANGE,
			StandardRecordFields.HIGH, StandardRecordFields.LOW) {
		}

		public override object Calculate(Record rec) {
			Price Price1 = ReadAsPrice(rec, StandardRecordFields.HIGH);
			Price Price2 = ReadAsPrice(rec, StandardRecordFields.LOW);

			return new Price(Price1.AsDouble - Price2.AsDouble);
		}
	}
}
