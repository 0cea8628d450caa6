/*
 * Keeps Tick entries in one growable array, whose Length counts the live entries at the front
 * while the capacity may be larger. Growth doubles the capacity until the new entries fit, and
 * removing a range can halve it again, down to no less than the constructor's size. Entries can
 * also be replaced in place or have their times changed. Index arguments are never checked against
 * Length, so callers keep them below it.
 */
using DalleZo.Avalanche.QuantumKitSuite;

namespace DalleZo.Avalanche.QuantumKitSuite
{
    internal class TickCollection : QuantumSeriesCollection
    {
        /// <summary>
        /// Count of live entries. Slots past it do not belong to the collection.
        /// </summary>
        private int myArrayLength;
        /// <summary>
        /// Capacity, reassigned together with myArray wherever the array is replaced.
        /// </summary>
        private int myArraySize;
        private Tick[] myArray;
        /// <summary>
        /// Capacity restored by Clear, and the floor that RemoveTicksRange will not shrink below.
        /// </summary>
        private int myInitialSize;

        public TickCollection(int initialSize)
        {
            myInitialSize = initialSize;
            myArraySize = initialSize;
            myArray = new Tick[initialSize];
        }

        private TickCollection()
        {
        }

        public int Length
        {
            get { return myArrayLength; }
        }

        public Tick this[int index]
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
            // Shifts the stored time by the span. A negative span moves the tick earlier.
            myArray[index].SetDateTime(myArray[index].GetDateTime() + t);
        }

        public double GetPriceFor(int index)
        {
            return myArray[index].GetPrice();
        }

        public int GetVolumeFor(int index)
        {
            return myArray[index].GetVolume();
        }

        public void AppendTick(Tick tick)
        {
            // When full, the capacity doubles. With initial size 8, the ninth append grows the
            // array to 16 and copies the eight existing ticks.
            if (myArrayLength == myArraySize)
            {
                myArraySize = myArraySize*2;
                Tick[] newArray = new Tick[myArraySize];
                myArray.CopyTo(newArray, 0);
                myArray = newArray;
            }
            myArray[myArrayLength] = tick;
            myArrayLength++;
        }

        public void AppendTicks(Tick[] ticks)
        {
            int newSize = myArraySize;
            // Doubles until the combined count fits. For example, capacity 2 holding 2 ticks plus
            // 5 new ones needs 7 slots, giving 4 and then 8. The array is reallocated only when
            // the capacity changed.
            while (myArrayLength + ticks.Length > newSize)
            {
                newSize = newSize*2;
            }
            if (myArraySize != newSize)
            {
                myArraySize = newSize;
                Tick[] newArray = new Tick[myArraySize];
                myArray.CopyTo(newArray, 0);
                myArray = newArray;
            }
            ticks.CopyTo(myArray, myArrayLength);
            myArrayLength += ticks.Length;
        }

        public void InsertTick(int pos, Tick tick)
        {
            // Every insert allocates a fresh array, and the capacity doubles only when full. Ticks
            // from pos onward shift up one index; pos equal to Length inserts at the end.
            if (myArrayLength == myArraySize)
            {
                myArraySize = myArraySize*2;
            }
            Tick[] newArray = new Tick[myArraySize];
            System.Array.Copy(myArray, 0, newArray, 0, pos);
            System.Array.Copy(myArray, pos, newArray, pos + 1, myArrayLength - pos);
            newArray[pos] = tick;
            myArray = newArray;
            myArrayLength++;
        }

        public void InsertTicksFront(Tick[] ticks)
        {
            // The given ticks occupy the lowest indexes, and the existing ticks follow them in
            // order.
            while (myArrayLength + ticks.Length > myArraySize)
            {
                myArraySize = myArraySize*2;
            }
            Tick[] newArray = new Tick[myArraySize];
            ticks.CopyTo(newArray, 0);
            System.Array.Copy(myArray, 0, newArray, ticks.Length, myArrayLength);
            myArray = newArray;
            myArrayLength += ticks.Length;
        }

        public void RemoveTick(int pos)
        {
            // Closes the gap by copying the later ticks down one. The capacity is not reduced.
            System.Array.Copy(myArray, pos + 1, myArray, pos, myArrayLength - pos - 1);
            myArrayLength--;
        }

        /// <summary>
        /// Returns early, with nothing removed, when count is 0. For example, length 10 with
        /// start 7 and count 3 leaves length 7.
        /// </summary>
        public void RemoveTicksRange(int start, int count)
        {
            if (count == 0)
            {
                return;
            }
            System.Array.Copy(myArray, start + count, myArray, start, myArrayLength - start - count);
            myArrayLength -= count;
            
            int newSize = myArraySize;
            // Shrinks while less than half full and still above the initial size. Example: initial
            // 2, capacity 8, length 3 left; 3 < 4 halves to 4, then 3 < 2 fails, so 3 ticks are
            // copied into a 4-slot array.
            while (myArrayLength < newSize/2 && newSize > myInitialSize)
            {
                newSize = newSize/2;
            }
            if (newSize != myArraySize)
            {
                myArraySize = newSize;
                Tick[] newArray = new Tick[myArraySize];
                System.Array.Copy(myArray, 0, newArray, 0, myArrayLength);
                myArray = newArray;
            }
        }

        public void ReplaceTick(int pos, Tick tick)
        {
            // Overwrites the slot without changing Length or shifting other ticks.
            myArray[pos] = tick;
        }

        public void Clear()
        {
            // Resets to an empty collection with a fresh array at the initial size.
            myArray = new Tick[myInitialSize];
            myArrayLength = 0;
            myArraySize = myInitialSize;
        }
    }
}
