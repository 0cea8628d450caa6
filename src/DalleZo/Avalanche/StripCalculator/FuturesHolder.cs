/*
 * Wraps one futures contract's Instrument together with its position in the strip and its contract
 * year and month. It exposes status and display strings taken from the instrument. Instrument
 * status changes are forwarded as StatusChanged. A fields change that includes LAST raises
 * LastChanged and then passes the new last price to a FlashItem, whose flash start and end come
 * back out as FlashingChanged. Dispose unsubscribes from both sources and disposes the instrument,
 * after which the instrument-based properties can no longer be read.
 */
using System;

using DalleZo.Windows.Forms;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.RecordSuite;


namespace DalleZo.Avalanche.StripCalculator
{
	internal delegate void FuturesHolderEvent(FuturesHolder source);

	internal class FuturesHolder : IDisposable
	{
		/// <summary>
		/// index drives FormattedStrip. month is 1-based, as GetAbbreviatedMonthName expects.
		/// </summary>
		public FuturesHolder(int index, int year, int month, Instrument instrument)
		{
			myIndex = index;
			myYear = year;
			myMonth = month;
			myInstrument = instrument;
            myFlashItem = new FlashItem();

			myInstrument.StatusChangedEvent += new StatusChanged(myInstrument_StatusChangedEvent);
			myInstrument.FieldsChangedEvent += new FieldsChangedDelegate(myInstrument_FieldsChangedEvent);

			myFlashItem.FlashingEvent += new FlashItemEvent(myFlashItem_FlashingEvent);
		}

		#region IDisposable Members

		public void Dispose()
		{
			if(myFlashItem != null)
				myFlashItem.FlashingEvent -= new FlashItemEvent(myFlashItem_FlashingEvent);

			if(myInstrument != null)
			{
				myInstrument.StatusChangedEvent -= new StatusChanged(myInstrument_StatusChangedEvent);
				myInstrument.FieldsChangedEvent -= new FieldsChangedDelegate(myInstrument_FieldsChangedEvent);

				myInstrument.Dispose();
				myInstrument = null;
			}
		}
		#endregion
       
		public string Symbol
		{
            get { return myInstrument.Symbol; }
		}		

		public int Index
		{
			get { return myIndex; }
		}

		public event FuturesHolderEvent StatusChanged;

		public event FuturesHolderEvent LastChanged;

		public event FuturesHolderEvent FlashingChanged;

        public bool IsReady
        {
            get{ return myInstrument.StatusCode == StatusCode.Ready;}
        }

		public bool IsDownloading
		{
			get{ return myInstrument.StatusCode == StatusCode.Downloading;}
		}

        public bool IsError
        {
            get{ return myInstrument.StatusCode == StatusCode.Error;}
        }

        public string StatusText
        {
            get { return myInstrument.StatusDescription.ToString(); }
        }

		public bool IsLastDefined
		{
            get { return Value.IsDefined(LastAsPrice);}
		}

		public Price LastAsPrice
		{
			get { return (Price)myInstrument[StandardRecordFields.LAST];}
		}

		public double LastAsDouble
		{
			get{ return (double)LastAsPrice;}
		}

		public string FormattedLast
		{
            get { return myInstrument.ReadFormattedFieldValue(StandardRecordFields.LAST);}
		}

		public string FormattedChange
		{
			get { return myInstrument.ReadFormattedFieldValue(StandardRecordFields.NET_CHANGE);}
		}

		public Price ChangeAsPrice
		{
			get { return (Price)myInstrument.ReadFieldValue(StandardRecordFields.NET_CHANGE);}
		}

		public double ChangeAsDouble
		{
			get { return (double)ChangeAsPrice;}
		}

		/// <summary>
		/// Formats the 'MY' of the future as abbreviated month and two-digit year. I.e. the year-month combination the
		/// future covers
		/// </summary>
		public string FormattedMY
		{
			get 
			{
                // Month 3 with year 2024 gives "Mar 24". Year 2005 gives "05" because of the
                // padding.
                string month = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(myMonth);
                int lastTwo = myYear % 100;
                string year = lastTwo.ToString().PadLeft(2, '0');
                return month + " " + year;
			}
		}

		/// <summary>
		/// Formats the index+1 of this instance
		/// </summary>
		public string FormattedStrip
		{
			get
			{
				// Index 0 reads "1 Month", and index 2 reads "3 Months".
				int val = this.Index + 1;
				if(val == 1)
					return "1 Month";
				return val.ToString() + " Months";
			}
		}

		public string FormatDoubleAsPrice(double val)
		{
			// Wraps the raw number in a Price so it is formatted the way the instrument formats
			// its own fields.
			Price p = new Price(val);
			return myInstrument.FormatFieldValue(p);
		}

		public bool IsFlashing
		{
			get{ return myFlashItem.IsFlashing; }
		}

		public int FlashingDirection
		{
			get{ return myFlashItem.FlashingDirection; }
		}

		private void FireStatusChanged()
		{
			if(StatusChanged != null)
				StatusChanged(this);
		}

		private void FireLastChanged()
		{
			// LastChanged listeners run before the flash state is updated, so during that call
			// IsFlashing and FlashingDirection still reflect the previous price.
			if(LastChanged != null)
				LastChanged(this);
			myFlashItem.Update(LastAsDouble);
		}

		private void myInstrument_StatusChangedEvent(StatusSource source)
		{
			FireStatusChanged();
		}

		private void myInstrument_FieldsChangedEvent(Record record, RecordField[] changedFields)
		{
			foreach(RecordField f in changedFields)
			{
				// The break means LastChanged is raised at most once per batch of changed fields.
				if(f.Equals(StandardRecordFields.LAST))
				{
					FireLastChanged();
					break;
				}
			}
		}

		private void myFlashItem_FlashingEvent(FlashItem source)
		{
			if(FlashingChanged != null)
				FlashingChanged(this);
		}

		private int myIndex;
		private int myYear;
		private int myMonth;
		private Instrument myInstrument;
		private FlashItem myFlashItem;
	}
}
