/*
 * Derives the midpoint field of a record as the mean of its high and low prices, so high 12 and
 * low 8 give 10.
 */
namespace DalleZo.Avalanche.RecordSuite {
	class CalcMidpoint : RecordFieldCalculator {
		public CalcMidpoint() : base(
			StandardRecordFields.MIDPOINT,
			StandardRecordFields.HIGH, StandardRecordFields.LOW) {
		}

		public override object Calculate(Record rec) {
			Price Price1 = ReadAsPrice(rec, StandardRecordFields.HIGH);
			Price Price2 = ReadAsPrice(rec, StandardRecordFields.LOW);

			return new Price((Price1.AsDouble + Price2.AsDouble)/2);
		}
	}
}
