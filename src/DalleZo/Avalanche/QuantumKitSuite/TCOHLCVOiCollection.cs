using System;
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	//////////////////////////////////////////////////////////////////////////
	/// \addtogroup NGTquantumGroup
	/// @{

	//////////////////////////////////////////////////////////////////////////
	/// \brief Extended OHLC series collection
	///
	/// The OHLCVOiCollection class plays a special internal role in the generation of the OHLCVOi data.
	/// It functions as a resizable Quantum-derived bar collection to aggregate OHLCVOi data for on-going OHLCVOi streams.
	/// These bars are aggregated from the VTFT contained by the GClockTick data.
	/// The class could also be used for external computation of custom bars or analytics. As such, take careful note
	/// that it is not thread-safe. Almost all the methods insert, replace and remove bars from the underlying collection.
	/// \note This class is used to build OHLCVOi bars in a collection.
	/// The class offers resizing capability which is otherwise unavailable in a Series.
	internal class TCOHLCVOiCollection: QuantumSeriesCollection
	{		
		//Private members
		private TCOHLCVOi[] myArray;

		/// <summary>
		/// Number of slots in myArray that hold bars. Slots from this index up to myArraySize are
		/// spare capacity.
		/// </summary>
		private int myArrayLength;

		/// <summary>
		/// Capacity, kept equal to myArray.Length. Growth doubles it and range removal halves it.
		/// </summary>
		private int myArraySize;

		/// <summary>
		/// Capacity restored by Clear, and the floor for shrinking in range removal.
		/// </summary>
		private int myInitialSize;

		//-------------------------------------------------------------------
		/// \brief Constructor
		/// \param initialSize A size that specifies the initial size of the collection
		public TCOHLCVOiCollection(int initialSize)
		{
			myInitialSize = initialSize;
			myArraySize = initialSize;
			this.myArray = new TCOHLCVOi[initialSize];
		}


		//-------------------------------------------------------------------
		/// \brief Returns the length of the collection.
		/// \return The length of the collection
		public int Length
		{
			get { return myArrayLength; }
		}

		
		//-------------------------------------------------------------------
		/// \brief Returns the OHLCOi value at the specified index from the collection.
		/// \param index for which the set of values is required.
		/// \return The OHLCOi bar at that index.
		public TCOHLCVOi this[int index]
		{
			get
			{
				// Checks only the array bounds, not Length. Indices between Length and capacity
				// return leftover or default slots.
				return this.myArray[index];
			}
		}

		//-------------------------------------------------------------------
		/// \brief Time for the value at the specified index from the series collection
		/// \details This function retrieves the Time at that index from the underlying collection.
		/// \param index for which the Time is required
		/// \return Date and Time at that value
		public DateTime GetTimeFor(int index)
		{
			return (this.myArray[index].GetDateTime());
		}

		//-------------------------------------------------------------------
		/// \brief Sets the date and time at the specified index from the series collection
		/// \details This function sets the date and time at that index from the underlying collection.
		/// \param index for which the Time is required
		/// \param t Date and Time to be set to
		/// \return None
		public void SetTimeFor(int index, DateTime t)
		{
			this.myArray[index].SetDateTime(t);
		}

		//-------------------------------------------------------------------
		/// \brief Alter the time by a TimeSpan at the specified index in a collection.
		/// \param index for which the Time is required
		/// \param t TimeSpan to be added to the current time
		/// \return None
		public void OffsetTimeFor(int index, TimeSpan t)
		{
			// Reads and writes the same element, so the shift lands on the stored bar.
			this.myArray[index].SetDateTime(this.myArray[index].GetDateTime() + t);
		}

		public double GetOpenFor(int index)
		{
			return (this.myArray[index].GetOpen());
		}


		public double GetHighFor(int index)
		{
			return (this.myArray[index].GetHigh());
		}

		

		public double GetLowFor(int index)
		{
			return (this.myArray[index].GetLow());
		}

		public double GetCloseFor(int index)
		{
			return (this.myArray[index].GetClose());
		}


		public double GetHLCAvgFor(int index)
		{
			return (this.myArray[index].GetHLCAvg());
		}


		public Int32 GetVolumeFor(int index)
		{
			return (this.myArray[index].GetVolume());
		}


		public Int32 GetOpenInterestFor(int index)
		{
			return (this.myArray[index].GetOpenInterest());
		}

		/// <summary>
		/// Tick count is the one field this collection carries beyond the plain bar collection.
		/// </summary>
		public Int32 GetTickCountFor(int index)
		{
			return (this.myArray[index].GetTickCount());
		}
		
		//-------------------------------------------------------------------
		/// \brief Appends a OHLCVOi value at the end of the collection.
		/// \details This function appends an OHLCOi value to the end of the collection.
		/// 
		/// The function will also control the resizing operation in case the size of the array is
		/// reached.
		/// \param ohlcvoi a OHLCVOi value to be added at the end of the collection
		/// \return None.
		public void AppendTCOHLCVOi(TCOHLCVOi tcohlcvoi)
		{
			// Doubles a full array before writing. Example: capacity 4 holding 4 bars becomes 8 on
			// the next append.
			if (myArrayLength == myArraySize)
			{
				myArraySize *= 2;
				TCOHLCVOi[] tempArray = new TCOHLCVOi[myArraySize];
				myArray.CopyTo(tempArray, 0);
				myArray = tempArray;
			}
			myArray[myArrayLength] = tcohlcvoi;
			myArrayLength++;
		}

		//-------------------------------------------------------------------
		/// \brief Appends an array of OHLCVOis to the end of the collection.
		/// \details This function appends an array of OHLCVOis to the end of the collection
		/// 
		/// The function will also control the resizing operation in case the size of the array is
		/// reached.
		/// \param ohlcvois a set of OHLCVOi values to be added in to the collection
		/// \return None
		public void AppendTCOHLCVOis(TCOHLCVOi[] tcohlcvois)
		{
			// The final capacity is found first, so a batch reallocates at most once. Example:
			// capacity 4, length 3, adding 6 needs 9, giving 16.
			int preSize = myArraySize;

			while (myArrayLength + tcohlcvois.Length > preSize)
			{
				preSize *= 2;
			}

			if (myArraySize != preSize)
			{
				myArraySize = preSize;
				TCOHLCVOi[] tempArray = new TCOHLCVOi[myArraySize];
				myArray.CopyTo(tempArray, 0);
				myArray = tempArray;
			}
			// Runs after growth so the batch fits at the current end.
			tcohlcvois.CopyTo(myArray, myArrayLength);
			myArrayLength += tcohlcvois.Length;
		}

		//-------------------------------------------------------------------
		/// \brief Inserts an OHLCVOi at the specified position in the collection.
		/// \details This function inserts an OHLCOi value at the specified position in the collection.
		/// 
		/// The function will also control the resizing operation in case the size of the array is
		/// reached.
		/// \param pos a positive value that specifies the position in the collection where the value is to be inserted 
		/// \param ohlcvoi the OHLCVOi value to be simultaneously inserted at the specified location in the collection
		/// \return None
		public void InsertTCOHLCVOi(int pos, TCOHLCVOi tcohlcvoi)
		{
			// Doubles only when full, yet a new array is built on every insert, leaving a gap at
			// pos.
			if (myArrayLength == myArraySize)
			{
				myArraySize *= 2;
			}
			TCOHLCVOi[] tempArray = new TCOHLCVOi[myArraySize];

			// Copies the prefix unchanged and moves the remainder up one slot. pos equal to Length
			// appends. A pos outside 0..Length makes Array.Copy throw before state changes.
			Array.Copy(myArray, 0, tempArray, 0, pos);
			Array.Copy(myArray, pos, tempArray, pos + 1, myArrayLength - pos);

			tempArray[pos] = tcohlcvoi;
			
			myArray = tempArray;

			// Length changes only after the swap, so a failed copy leaves the collection as it
			// was.
			myArrayLength++;
		}

		//-------------------------------------------------------------------
		/// \brief Inserts an set of OHLCVOi services at the front of the collection.
		/// \details This function inserts a set of OHLCOi value at the from of the collection.
		/// 
		/// The function will also control the resizing operation in case the size of the array is
		/// reached.
		/// \param ohlcvois A set of OHLCVOis to be inserted in the collection
		/// \return None.
		public void InsertTCOHLCVOisFront(TCOHLCVOi[] tcohlcvois)
		{
			// Capacity is doubled in place until existing plus new bars fit. Example: capacity 4,
			// length 3, inserting 2 gives 8.
			while (myArrayLength  + tcohlcvois.Length > myArraySize)
			{
				myArraySize *= 2;
			}

			TCOHLCVOi[] tempArray = new TCOHLCVOi[myArraySize];

			// New bars occupy the first indices and existing bars follow in order, so each
			// existing index moves up by the batch length.
			tcohlcvois.CopyTo(tempArray, 0);
			Array.Copy(myArray, 0, tempArray, tcohlcvois.Length, myArrayLength);



			myArray = tempArray;

			myArrayLength += tcohlcvois.Length;
		}
		
		//-------------------------------------------------------------------
		/// \brief Removes a OHLCVOi value at the specified position from the collection.
		/// \details This function removes an OHLCOi value at the specified position from the collection.
		/// \param pos a positive value that specifies the position in the collection where the value is to be removed 
		/// \return None
		public void RemoveTCOHLCVOi(int pos)
		{
			// Shifts later bars down one place. The old last slot keeps a leftover copy beyond
			// Length, and capacity is not reduced.
			Array.Copy(myArray, pos + 1, myArray, pos, myArrayLength - pos - 1);
			myArrayLength--;
		}
		
		
		//-------------------------------------------------------------------
		/// \brief Removes a sequential set of indices from the collection
		/// \details This function removes a sequential set of items from the collection. It started removing from the index supplied,
		/// and count is the number of elements to be removed.
		///
		/// This function will also control the memory size of the collection.
		/// \param start a positive value that specifies the position in the collection from where removal is to be started.
		/// \param count a positive value that specifies the count of the values to be removed from the collection
		/// \return None.
		public void RemoveTCOHLCVOisRange(int start, int count)
		{
			// A zero count returns without changing the collection.
			if (count == 0)
			{
				return;
			}

			// Closes the gap by moving the tail to start. Slots past the new Length keep leftover
			// bars until overwritten or the array shrinks.
			Array.Copy(myArray, start + count, myArray, start, myArrayLength - start - count);
			myArrayLength -= count;

			int preSize = myArraySize;

			// Halves while under half full, never below the initial size. Example: capacity 32,
			// initial 4, length 5 gives 16, then 8.
			while (myArrayLength < preSize / 2 && preSize > myInitialSize)
			{
				preSize /= 2;
			}

			if (preSize != myArraySize)
			{
				myArraySize = preSize;
				TCOHLCVOi[] tempArray = new TCOHLCVOi[myArraySize];
				// Copies only live bars into the smaller array.
				Array.Copy(myArray, 0, tempArray, 0, myArrayLength);
				myArray = tempArray;
			}
		}

			
		
		//-------------------------------------------------------------------
		/// \brief Replaces an OHLCVOi at a specified index from the collection
		/// \details This function replaces a value in the collection.
		/// \param pos a positive value that is the index at which the replacement is needed.
		/// \param ohlcvoi that is the OHLCVOi value to be replaced at the specified position in the collection
		/// \return None.
		public void ReplaceTCOHLCVOi(int pos, TCOHLCVOi tcohlcvoi)
		{
			myArray[pos] = tcohlcvoi;
		}


		//-------------------------------------------------------------------
		/// \brief Clears the entire Collection
		/// \detail This function clears the entire collection, initializes it and allocates it in memory
		/// \return None.
		public void Clear()
		{
			// A fresh array at the initial size releases grown capacity and old references.
			myArray = new TCOHLCVOi[myInitialSize];
			myArrayLength = 0;
			myArraySize = myInitialSize;

		}
	} // End of class

	/// @}
}
