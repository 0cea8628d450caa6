/*
 * Serves the field values of a spread record, replacing the previous settle, new settle and settle
 * change with values derived from the two leg records once all three records have status Ok. Until
 * the spread record is ready, every read returns the undefined value for the field's type. Each
 * settle figure is the first leg minus the second, or the reverse when the info record sets
 * IsSettleInverted. Assigning a record through the Spread, Fut1 or Fut2 properties moves a
 * reference count from the old record to the new one.
 */
using System;

using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.SpreadMatrixUtil {
    /// <summary>
    /// Builds spread field values from the spread record and, once both leg records are ready, derives
    /// settle values from the two legs.
    /// </summary>
    internal class SpreadCalc {
        public Record Spread {
            get { return mySpread; }
            // Setting the same instance again is a no-op; otherwise the old record is decremented
            // before the new one is incremented, and null is allowed on either side.
            set { setInnerRecord(value, ref mySpread); }
        }

        public Record Fut1 {
            get { return myFut1; }
            set { setInnerRecord(value, ref myFut1); }
        }

        public Record Fut2 {
            get { return myFut2; }
            set { setInnerRecord(value, ref myFut2); }
        }

        public SMSpreadInfoRecord Info {
            get { return myInfo; }
            set { myInfo = value; }
        }

        public Object ReadField(RecordField fld) {
            // Without a ready spread record, nothing is read from any record, not even the legs.
            if (!isReady(mySpread)) return Value.GetUndefinedFor(fld.FieldType);

            // For "legs"
            if (isReady(myFut1) && isReady(myFut2)) {
                // The leg-derived values replace the spread's own settle fields only while both
                // legs are Ok; otherwise those fields fall through to the spread record below.
                if (fld == StandardRecordFields.PREV_SETTLE) return PrevSettle;
                if (fld == StandardRecordFields.NEW_SETTLE) return NewSettle;
                if (fld == StandardRecordFields.SETTLE_CHANGE) return SettleChange;
            }

            return mySpread.ReadField(fld);
        }

        private Price PrevSettle {
            get { return settleDiff(StandardRecordFields.PREV_SETTLE); }
        }

        private Price NewSettle {
            get { return settleDiff(StandardRecordFields.NEW_SETTLE); }
        }

        private Price SettleChange {
            // Both operands are already leg differences, so with legs at 80.5/79.0 new and
            // 80.0/79.0 previous, the result is 1.5 - 1.0 = 0.5; inversion flips the sign of all
            // three values.
            get { return priceDiff(NewSettle, PrevSettle); }
        }

        private Price settleDiff(RecordField fld) {
            // A null info record means the legs are not inverted.
            bool invertLegs = (myInfo != null ? myInfo.IsSettleInverted : false);

            return priceDiff(fld, invertLegs);
        }

        private Price priceDiff(RecordField fld, Boolean invertLegs) {
            Price p1 = (Price)myFut1.ReadField(fld);
            Price p2 = (Price)myFut2.ReadField(fld);

            if (!invertLegs) return priceDiff(p1, p2);

            return priceDiff(p2, p1);
        }       

        private Price priceDiff(Price p1, Price p2) {
            // One undefined operand makes the whole result undefined, rather than treating it as
            // zero.
            if (p1.IsUndefined() || p2.IsUndefined()) return Price.UNDEFINED;

            return new Price(p1.AsDouble - p2.AsDouble);
        }

        private static void setInnerRecord(Record value, 
                                    ref Record valueHolder) 
        {
            if (Object.ReferenceEquals(value, valueHolder)) return;

            if (valueHolder != null) valueHolder.DecrementRefCount();
            if (value != null) value.IncrementRefCount();

            valueHolder = value;
        }

        private static Boolean isReady(Record r) {
            if (r == null) return false;

            return (r.StatusCode == StatusCode.Ok);
        }

        private Record mySpread;
        private Record myFut1;
        private Record myFut2;

        private SMSpreadInfoRecord myInfo;
    }
}
