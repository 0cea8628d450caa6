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
	internal class OHLCVOiCollection: QuantumSeriesCollection
	{		
		//Private members
		private OHLCVOi[] myArray;

		/// <summary>
		/// Number of slots in myArray that hold bars. Slots from this index up to myArraySize are
		/// spare capacity, so every valid index is below this count.
		/// </summary>
		private int myArrayLength;

		/// <summary>
		/// Capacity, kept equal to myArray.Length. Growth doubles it and range removal halves it.
		/// </summary>
		private int myArraySize;

		/// <summary>
		/// Capacity to return to on Clear, and the lower bound below which range removal never
		/// shrinks the array.
		/// </summary>
		private int myInitialSize;

		//-------------------------------------------------------------------
		/// \brief Constructor
		/// \param initialSize A size that specifies the initial size of the collection
		public OHLCVOiCollection(int initialSize)
		{
			myInitialSize = initialSize;
			myArraySize = initialSize;
			this.myArray = new OHLCVOi[initialSize];
		}

		//-------------------------------------------------------------------
		/// \brief Default constructor
		private OHLCVOiCollection()
		{}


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
		public OHLCVOi this[int index]
		{
			get
			{
				// Only the array bounds are checked here, not Length. An index between Length and
				// capacity returns a leftover or default slot instead of throwing.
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
			// Reads and writes the same element, so the shift is applied to the stored bar itself.
			this.myArray[index].SetDateTime(this.myArray[index].GetDateTime() + t);
		}

		//-------------------------------------------------------------------
		/// \brief Appends a OHLCVOi value at the end of the collection.
		/// \details This function appends an OHLCOi value to the end of the collection.
		/// 
		/// The function will also control the resizing operation in case the size of the array is
		/// reached.
		/// \param ohlcvoi a OHLCVOi value to be added at the end of the collection
		/// \return None.
		public void AppendOHLCVOi(OHLCVOi ohlcvoi)
		{
			// A full array doubles before the write, so many appends copy the bars only a
			// logarithmic number of times. Example: capacity 4 holding 4 bars grows to 8 on the
			// fifth append.
			if (myArrayLength == myArraySize)
			{
				myArraySize *= 2;
				OHLCVOi[] tempArray = new OHLCVOi[myArraySize];
				myArray.CopyTo(tempArray, 0);
				myArray = tempArray;
			}
			myArray[myArrayLength] = ohlcvoi;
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
		public void AppendOHLCVOis(OHLCVOi[] ohlcvois)
		{
			// The target capacity is worked out first so that a large batch causes one
			// reallocation, not one per doubling. Example: capacity 4, length 3, adding 6 needs 9,
			// so 4 becomes 8 and then 16.
			int preSize = myArraySize;

			while (myArrayLength + ohlcvois.Length > preSize)
			{
				preSize *= 2;
			}

			if (myArraySize != preSize)
			{
				myArraySize = preSize;
				OHLCVOi[] tempArray = new OHLCVOi[myArraySize];
				myArray.CopyTo(tempArray, 0);
				myArray = tempArray;
			}
			// Runs after any growth so the destination has room for the whole batch at the current
			// end.
			ohlcvois.CopyTo(myArray, myArrayLength);
			myArrayLength += ohlcvois.Length;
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
		public void InsertOHLCVOi(int pos, OHLCVOi ohlcvoi)
		{
			// Capacity doubles only when full, but a new array is allocated on every insert. Bars
			// are rebuilt around the gap rather than shifted in place.
			if (myArrayLength == myArraySize)
			{
				myArraySize *= 2;
			}
			OHLCVOi[] tempArray = new OHLCVOi[myArraySize];

			// The prefix before pos stays put, and the rest moves up one slot, leaving pos free.
			// Passing pos equal to Length appends. A pos outside 0..Length makes Array.Copy throw
			// before any state changes.
			Array.Copy(myArray, 0, tempArray, 0, pos);
			Array.Copy(myArray, pos, tempArray, pos + 1, myArrayLength - pos);

			tempArray[pos] = ohlcvoi;
			
			myArray = tempArray;

			// Length is raised only after the new array is in place, so a failed copy leaves the
			// old collection intact.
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
		public void InsertOHLCVOisFront(OHLCVOi[] ohlcvois)
		{
			// Capacity is doubled in place until the combined count fits. Example: capacity 4,
			// length 3, inserting 2 gives 8.
			while (myArrayLength  + ohlcvois.Length > myArraySize)
			{
				myArraySize *= 2;
			}

			OHLCVOi[] tempArray = new OHLCVOi[myArraySize];

			// New bars take indices 0..n-1 and existing bars follow in their old order, so every
			// existing index moves up by the batch length.
			ohlcvois.CopyTo(tempArray, 0);
			Array.Copy(myArray, 0, tempArray, ohlcvois.Length, myArrayLength);



			myArray = tempArray;

			myArrayLength += ohlcvois.Length;
		}
		
		//-------------------------------------------------------------------
		/// \brief Removes a OHLCVOi value at the specified position from the collection.
		/// \details This function removes an OHLCOi value at the specified position from the collection.
		/// \param pos a positive value that specifies the position in the collection where the value is to be removed 
		/// \return None
		public void RemoveOHLCVOi(int pos)
		{
			// Shifts everything after pos down one place. The old last slot keeps a leftover copy
			// beyond Length. Capacity is never reduced here, unlike range removal.
			Array.Copy(myArray, pos + 1, myArray, pos, myArrayLength - pos - 1);
			myArrayLength--;
		}
		
		
		//-------------------------------------------------------------------
		/// \brief Removes a sequential set of indices from the collection
		/// \details This function removes a sequential set of items from the collection. It started removing from the index supplied,
		/// and count is the number of elements to be removed.
		///
		/// 
		/// This function will also control the memory size of the collection.
		/// \param start a positive value that specifies the position in the collection from where removal is to be started.
		/// \param count a positive value that specifies the count of the values to be removed from the collection
		/// \return None.
		public void RemoveOHLCVOisRange(int start, int count)
		{
			// A zero count returns without changing the collection.
			if (count == 0)
			{
				return;
			}

			// Moves the tail after the range down to start. Slots past the new Length keep
			// leftover bars until they are overwritten or the array shrinks.
			Array.Copy(myArray, start + count, myArray, start, myArrayLength - start - count);
			myArrayLength -= count;

			int preSize = myArraySize;

			// Capacity halves while fewer than half the slots are used, but never below the
			// initial size. Example: capacity 32, initial 4, length 5 gives 16, then 8, and stops
			// because 5 is not below 4.
			while (myArrayLength < preSize / 2&& preSize > myInitialSize)
			{
				preSize /= 2;
			}
			if (preSize != myArraySize)
			{
				myArraySize = preSize;
				OHLCVOi[] tempArray = new OHLCVOi[myArraySize];
				// Only the live bars are copied, so the new array holds no leftover slots.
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
		public void ReplaceOHLCVOi(int pos, OHLCVOi ohlcvoi)
		{
			myArray[pos] = ohlcvoi;
		}


		//-------------------------------------------------------------------
		/// \brief Clears the entire Collection
		/// \detail This function clears the entire collection, initializes it and allocates it in memory
		/// \return None.
		public void Clear()
		{
			// Allocates a fresh array at the initial size, releasing any grown capacity and old
			// references instead of just resetting the count.
			myArray = new OHLCVOi[myInitialSize];
			myArrayLength = 0;
			myArraySize = myInitialSize;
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
		/// These setters change the bar at Length - 1, the one still being built. On an empty
		/// collection the index is -1 and the array access throws.
		/// </summary>
		public void SetLastBarHigh(double high)
		{
			this.myArray[myArrayLength - 1].SetHigh(high);
		}

		public void SetLastBarLow(double low)
		{
			this.myArray[myArrayLength - 1].SetLow(low);
		}

		public void SetLastBarClose(double close)
		{
			this.myArray[myArrayLength - 1].SetClose(close);
		}

		public void SetLastBarVolume(int volume)
		{
			this.myArray[myArrayLength - 1].SetVolume(volume);
		}
		
		public void SetLastBarOpenInterest(int openInterest)
		{
			this.myArray[myArrayLength - 1].SetOpenInterest(openInterest);
		}
		
	} // End of class

	/// @}
}
