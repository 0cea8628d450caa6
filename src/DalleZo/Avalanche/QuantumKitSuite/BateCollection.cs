/*
 * Keeps BATE entries in one growable array, where Length counts the live entries at the front and
 * the array may be larger. Appends and front inserts double the capacity until the new entries
 * fit, copying the old entries across. Removing a range can halve the capacity again, but never
 * below the size given at construction. The per-index getters and time setters act on the entry at
 * that slot without checking it against Length, so callers must keep indexes below Length.
 */
using DalleZo.Avalanche.QuantumKitSuite;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.QuantumKitSuite
{
    internal class BateCollection : QuantumSeriesCollection
    {
        /// <summary>
        /// Number of live entries. Slots from this index to the end of myArray are not part of the
        /// collection.
        /// </summary>
        private int myArrayLength;
        /// <summary>
        /// Capacity. Every method that replaces myArray sets this to the new array's length first,
        /// so the two stay equal.
        /// </summary>
        private int myArraySize;
        private BATE[] myArray;
        /// <summary>
        /// Lower bound for shrinking in RemoveBatesRange, and the capacity Clear returns to.
        /// </summary>
        private int myInitialSize;

        public BateCollection(int initialSize)
        {
            myInitialSize = initialSize;
            myArraySize = initialSize;
            myArray = new BATE[initialSize];
        }

        private BateCollection()
        {
        }

        public int Length
        {
            get { return myArrayLength; }
        }

        public BATE this[int index]
        {
            get { return myArray[index]; }
        }

        public System.DateTime GetTimeFor(int index)
        {
            return myArray[index].GetDateTime();
        }

        public void SetTimeFor(int index, System.DateTime t)
        {
            myArray[index].SetDateTime(t);
        }

        public void OffsetTimeFor(int index, System.TimeSpan t)
        {
            // Adds the span to the stored time, so a negative span moves the entry earlier.
            myArray[index].SetDateTime(myArray[index].GetDateTime() + t);
        }

        public double GetValueFor(int index)
        {
            return myArray[index].GetValue();
        }

        public BidAskSettleOrTrade GetBidAskOrTradeFor(int index)
        {
            return myArray[index].GetBidAskOrTrade();
        }

        public BidAskSettleOrTradeFlags GetFlagsFor(int index)
        {
            return myArray[index].GetFlags();
        }

        public int GetVolumeFor(int index)
        {
            return myArray[index].GetVolume();
        }

        public bool GetIsCorrectionFor(int index)
        {
            return myArray[index].IsCorrection();
        }

        public void AppendBate(BATE bate)
        {
            // When full, the capacity doubles and the old entries are copied over. With initial
            // size 4, the fifth append grows the array to 8.
            if (myArrayLength == myArraySize)
            {
                myArraySize = myArraySize*2;
                BATE[] newArray = new BATE[myArraySize];
                myArray.CopyTo(newArray, 0);
                myArray = newArray;
            }
            myArray[myArrayLength] = bate;
            myArrayLength++;
        }

        public void AppendBates(BATE[] bates)
        {
            int newSize = myArraySize;
            // Doubles until every new entry fits. For example, capacity 4 holding 3 entries plus 6
            // new ones needs 9 slots, giving 8 and then 16. The array is replaced only if the
            // capacity changed.
            while (myArrayLength + bates.Length > newSize)
            {
                newSize = newSize*2;
            }
            if (myArraySize != newSize)
            {
                myArraySize = newSize;
                BATE[] newArray = new BATE[myArraySize];
                myArray.CopyTo(newArray, 0);
                myArray = newArray;
            }
            bates.CopyTo(myArray, myArrayLength);
            myArrayLength += bates.Length;
        }

        public void InsertBate(int pos, BATE bate)
        {
            // A new array is built on every insert, and the capacity doubles only when full.
            // Entries before pos keep their index and those from pos onward move up one. pos may
            // equal Length, which inserts at the end.
            if (myArrayLength == myArraySize)
            {
                myArraySize = myArraySize*2;
            }
            BATE[] newArray = new BATE[myArraySize];
            System.Array.Copy(myArray, 0, newArray, 0, pos);
            System.Array.Copy(myArray, pos, newArray, pos + 1, myArrayLength - pos);
            newArray[pos] = bate;
            myArray = newArray;
            myArrayLength++;
        }

        public void InsertBatesFront(BATE[] bates)
        {
            // The new entries take indexes 0 to bates.Length-1, and the existing entries follow in
            // their old order.
            while (myArrayLength + bates.Length > myArraySize)
            {
                myArraySize = myArraySize*2;
            }
            BATE[] newArray = new BATE[myArraySize];
            bates.CopyTo(newArray, 0);
            System.Array.Copy(myArray, 0, newArray, bates.Length, myArrayLength);
            myArray = newArray;
            myArrayLength += bates.Length;
        }

        public void RemoveBate(int pos)
        {
            // Shifts the later entries down one slot. Unlike RemoveBatesRange, this keeps the
            // capacity unchanged.
            System.Array.Copy(myArray, pos + 1, myArray, pos, myArrayLength - pos - 1);
            myArrayLength--;
        }

        /// <summary>
        /// When the removed range ends exactly at Length, the last events are trimmed. For example,
        /// length 10 with start 7 and count 3 leaves 7 events.
        /// </summary>
        public void RemoveBatesRange(int start, int count)
        {
            if (count == 0)
            {
                return;
            }
            System.Array.Copy(myArray, start + count, myArray, start, myArrayLength - start - count);
            myArrayLength -= count;
            
            int newSize = myArraySize;
            // Halves while the collection is less than half full and still above the initial size.
            // Example: initial 4, capacity 16, length 5 after the removal; 5 < 8 gives 8, then 5 <
            // 4 fails, so the capacity becomes 8 and the 5 entries are copied.
            while (myArrayLength < newSize/2 && newSize > myInitialSize)
            {
                newSize = newSize/2;
            }
            if (newSize != myArraySize)
            {
                myArraySize = newSize;
                BATE[] newArray = new BATE[myArraySize];
                System.Array.Copy(myArray, 0, newArray, 0, myArrayLength);
                myArray = newArray;
            }
        }

        public void Clear()
        {
            // Drops all entries by allocating a fresh array at the initial size.
            myArray = new BATE[myInitialSize];
            myArrayLength = 0;
            myArraySize = myInitialSize;
        }
    }
}
