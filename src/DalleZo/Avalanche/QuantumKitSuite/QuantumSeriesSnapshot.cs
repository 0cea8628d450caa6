using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Text;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// QuantumSeriesSnapshot is a utility class that encapsulates a single TSS snapshot and
	/// provides a very basic interface for monitoring download status and retrieving downloaded
	/// data as well as a set of aspect metadata.
	/// </summary>
	public class QuantumSeriesSnapshot : TimeSeriesSnapshot, IDisposable, StatusSource
	{
		/// <summary>
		/// Stays FAILURE with "Not initialized" until ComposeRequest moves it to IN_PROGRESS, so an
		/// unsent snapshot never reports success.
		/// </summary>
		StatusChanged myStatusChangedEvent = null;
		StatusCode myStatusCode = StatusCode.FAILURE;
		string myStatusErrorDescription = "Not initialized";
		DateTime myFromDateTime = DateTime.MinValue;
		DateTime myToDateTime = DateTime.MaxValue;
		/// <summary>
		/// By default a snapshot asks for the tail of the series; SetDateRange switches to a date
		/// range by clearing myIsMaxCount.
		/// </summary>
		int myMaxCount = int.MaxValue;
		bool myIsMaxCount = true;

		SymbolName mySymbolName;
		Aggregation myAggregation;
		/// <summary>
		/// Stays null until a reply parses completely, so Count reads zero while downloading or
		/// after a failure.
		/// </summary>
		ArrayList myData;
		FormatDefinition myFormatDefinition = null;
		TimeSpan myDownloadingTimeZoneOffset;

		internal QuantumSeriesSnapshot( SymbolName symbolName, Aggregation aggregation)
		{
			mySymbolName = symbolName;
			myAggregation = aggregation;
		}

		/// <summary>
		/// If the snapshot is downloaded sucessfully, Count property will hold the
		/// number of elements in the series. When the download fails or if it is
		/// the process of downloading, the Count property will be zero.
		/// </summary>
		/// <seealso cref="Count"> Count property </seealso>
		public int Count
		{
			get
			{
				if (myData == null)
					return 0;
				else
					return myData.Count;
			}
		}

		/// <summary>
		/// Reads a fields value for the element index in the series. The index is
		/// based on the Count property.
		/// </summary>
		/// <param name="index"> an index of a series element </param>
		/// <param name="field"> the field value for which to retrieve </param>
		/// <returns> the value for the field </returns>
		/// <seealso cref="Count"> Count property </seealso>
		/// <seealso cref="TimeSeriesField"> TimeSeriesField class </seealso>
		/// <seealso cref="Fields"> Fields property </seealso>
		public object ReadField(int index, TimeSeriesField field)
		{
			if (myData == null)
				return null;
			if (index < 0 || index >= myData.Count)
				return null;
			// Each element is a TCOHLCVOi, OHLCVOi, Tick or BATE, depending on the aggregation the
			// reply was parsed for.
			Object obj = myData[index];
			if (obj == null)
				return null;
			// TCOHLCVOi is tested before OHLCVOi; keep that order if one of these types derives
			// from the other.
			if (obj is TCOHLCVOi)
				return ReadTCOHLCVOiField((TCOHLCVOi) obj, field);
			if (obj is OHLCVOi)
				return ReadOHLCVOiField((OHLCVOi) obj, field);
			if (obj is Tick)
				return ReadTickField((Tick) obj, field);
			if (obj is BATE)
				return ReadBATEField((BATE) obj, field);
			return null;
		}

		/// <summary>
		/// Returns null for a field this record kind does not carry. TickValue and Size map onto
		/// close and volume so bar series can be read like ticks.
		/// </summary>
		private Object ReadOHLCVOiField(OHLCVOi rec, TimeSeriesField field)
		{
			if (IsEQ(field, StandardSnapshotFields.Date))
			{
				DateTime t = rec.GetDateTime();
				// Date drops the time of day: 2008-06-24 15:30 becomes 2008-06-24 00:00.
				return new DateTime(t.Year, t.Month, t.Day);
			}
			if (IsEQ(field, StandardSnapshotFields.Time))
				return rec.GetDateTime();
			if (IsEQ(field, StandardSnapshotFields.TickValue))
				return rec.GetClose();
			if (IsEQ(field, StandardSnapshotFields.Size))
				return rec.GetVolume();
			if (IsEQ(field, StandardSnapshotFields.Open))
				return rec.GetOpen();
			if (IsEQ(field, StandardSnapshotFields.High))
				return rec.GetHigh();
			if (IsEQ(field, StandardSnapshotFields.Low))
				return rec.GetLow();
			if (IsEQ(field, StandardSnapshotFields.Close))
				return rec.GetClose();
			if (IsEQ(field, StandardSnapshotFields.Volume))
				return rec.GetVolume();
			if (IsEQ(field, StandardSnapshotFields.OpenInt))
				return rec.GetOpenInterest();
			return null;
		}

		private Object ReadTCOHLCVOiField(TCOHLCVOi rec, TimeSeriesField field)
		{
			if (IsEQ(field, StandardSnapshotFields.Date))
			{
				DateTime t = rec.GetDateTime();
				return new DateTime(t.Year, t.Month, t.Day);
			}
			if (IsEQ(field, StandardSnapshotFields.Time))
				return rec.GetDateTime();
			if (IsEQ(field, StandardSnapshotFields.TickValue))
				return rec.GetClose();
			if (IsEQ(field, StandardSnapshotFields.Size))
				return rec.GetVolume();
			if (IsEQ(field, StandardSnapshotFields.TickCount))
				return rec.GetTickCount();
			if (IsEQ(field, StandardSnapshotFields.Open))
				return rec.GetOpen();
			if (IsEQ(field, StandardSnapshotFields.High))
				return rec.GetHigh();
			if (IsEQ(field, StandardSnapshotFields.Low))
				return rec.GetLow();
			if (IsEQ(field, StandardSnapshotFields.Close))
				return rec.GetClose();
			if (IsEQ(field, StandardSnapshotFields.Volume))
				return rec.GetVolume();
			if (IsEQ(field, StandardSnapshotFields.OpenInt))
				return rec.GetOpenInterest();
			return null;
		}

		private Object ReadTickField(Tick rec, TimeSeriesField field)
		{
			if (IsEQ(field, StandardSnapshotFields.Date))
			{
				DateTime t = rec.GetDateTime();
				return new DateTime(t.Year, t.Month, t.Day);
			}
			if (IsEQ(field, StandardSnapshotFields.Time))
				return rec.GetDateTime();
			if (IsEQ(field, StandardSnapshotFields.TickValue))
				return rec.GetPrice();
			if (IsEQ(field, StandardSnapshotFields.Size))
				return rec.GetVolume();
			return null;
		}

		/// <summary>
		/// Bid and ask records expose no fields, so every read of them returns null.
		/// </summary>
		private Object ReadBATEField(BATE rec, TimeSeriesField field)
		{
			return null;
		}

		/// <summary>
		/// Fields are matched by name rather than by reference.
		/// </summary>
		private bool IsEQ(TimeSeriesField fld1, TimeSeriesField fld2)
		{
			return fld1.Name == fld2.Name;
		}

		/// <summary>
		/// Gets an array of valid fields for the current aggregation. 
		/// </summary>
		/// <returns> an array of valid fields for the current aggregation </returns>
		/// <seealso cref="TimeSeriesField"> TimeSeriesField class </seealso>
		/// <seealso cref="StandardSnapshotFields"> Static fields used for decsribing a time
		/// series snapshot </seealso>
		public TimeSeriesField[] Fields
		{
			get
			{
				return StandardSnapshotFields.GetApplicableAspects(myAggregation.AggregationType);
			}
		}

		/// <summary>
		/// Gets an Aggregation object that the snapshot represents. The content of Aggregation
		/// depends on AggregationType. 
		/// </summary>
		/// <returns> an Aggregation object that the snapshot represents </returns>
		public Aggregation Aggregation
		{
			get
			{
				return myAggregation;
			}
		}

		/// <summary>
		/// Gets the symbol that the snapshot represents. 
		/// </summary>
		/// <returns> the symbol that the snapshot represents </returns>
		public SymbolName SymbolName
		{
			get
			{
				return mySymbolName;
			}
		}

		/// <summary>
		/// Gets the FormatDefinition. 
		/// </summary>
		/// <returns> the FormatDefinition </returns>
		public FormatDefinition FormatDefinition
		{
			get
			{
				return myFormatDefinition;
			}
		}

		/// <summary>
		/// Gets the offset (positive east) from UTC for this instrument at
		/// given time instant.
		/// </summary>
		public TimeSpan GetOffsetFromUTC(DateTime t)
		{
			// The offset comes from the last parsed reply and is the same for every instant; it is
			// zero before a reply arrives.
			return myDownloadingTimeZoneOffset;
		}

		/// <summary>
		/// This method must be called once it is no longer needed. 
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Gets the current download status in a displayable format.
		/// </summary>
		public StatusDescription StatusDescription
		{
			get
			{
				if (myStatusCode == StatusCode.OK)
					return new SimpleStatusDescription("Ok");
				if (myStatusCode == StatusCode.IN_PROGRESS)
					return new SimpleStatusDescription("Downloading");
				else
					return new SimpleStatusDescription(myStatusErrorDescription);
			}
		}

		/// <summary>
		/// Gets or sets an event to be sent when the download status changes. Multiple subscribers
		/// are supported.
		/// </summary>
		public event StatusChanged StatusChangedEvent
		{
			add
			{
				myStatusChangedEvent += value;
			}
			
			remove
			{
				myStatusChangedEvent -= value;
			}
			
		}
		/// <summary>
		/// Gets the current download status.
		/// </summary>
		public StatusCode StatusCode
		{
			get
			{
				return myStatusCode;
			}
			
		}

		/// <summary>
		/// Subscribers are called on the thread that changes the status, after both the code and
		/// the description are stored.
		/// </summary>
		private void SetStatus(StatusCode statusCode, String statusDescription)
		{
			myStatusCode = statusCode;
			myStatusErrorDescription = statusDescription;
			if (myStatusChangedEvent != null)
				myStatusChangedEvent(this);
		}

		private void SetError(String errorDescription)
		{
			SetStatus(StatusCode.FAILURE, errorDescription);
		}

		private void ComposeRequest(BinaryWriter outStream, int sequence)
		{
			String request = ComposeRequestString();
			CommandPackager.SendCommand(outStream, request, sequence);
			// Marked as in progress only after the command has been handed to the stream.
			SetStatus(StatusCode.IN_PROGRESS, null);
		}

		/// <summary>
		/// The reads below must follow the server's field order exactly; skipping any read shifts
		/// every later field. On any early return, myData and myFormatDefinition keep their
		/// previous values.
		/// </summary>
		private void ParseResponse(BinaryReader inStream)
		{
			// read version
			int protocolVersion = QuantumReader.ReadInt32(inStream);
			// Versions 1 to 3 are accepted. Only version 3 and later carry tick volume and ask
			// size.
			if (protocolVersion != 1 && protocolVersion != 2 && protocolVersion != 3)
			{
				SetError("Expecting version 3 protocol");
				return;
			}
			// read status and message
			String statusMessageType = QuantumReader.ReadString(inStream);
			String statusMessage = QuantumReader.ReadString(inStream);
			if (statusMessageType == "error")
			{
				SetError(statusMessage);
				return;
			}
			// read symbol full name
			String symbolFullName = QuantumReader.ReadString(inStream);
			// read symbol perspective
			int symbolPerspective = inStream.ReadInt32();
			// downloading time zone offset minutes
			myDownloadingTimeZoneOffset = new TimeSpan(0, QuantumReader.ReadInt32(inStream), 0);
			// read symbol extension
			String symbolExtension = QuantumReader.ReadString(inStream);

			// read numerator
			int priceNumerator = QuantumReader.ReadInt32(inStream);
			// read denominator
			int priceDenominator = QuantumReader.ReadInt32(inStream);
			// read priceExp
			int priceExp = QuantumReader.ReadInt32(inStream);
			// read priceByte
			int priceByte = QuantumReader.ReadInt32(inStream);
			// read priceMode
			int priceMode = QuantumReader.ReadInt32(inStream);
			// read priceDisplayHint
			int priceDisplayHint = QuantumReader.ReadInt32(inStream);

			// Fixup input
			if (priceExp > 0)
				priceExp = 0;
			// A numerator or denominator of zero or less is forced to 1, so the divisor below is
			// never zero.
			if (priceNumerator <= 0)
				priceNumerator = 1;
			if (priceDenominator <= 0)
				priceDenominator = 1;

			// Turns raw integer prices into real prices. Mode 0 with exponent -2, numerator 1 and
			// denominator 32 gives 0.01 / 32 = 0.0003125.
			double multiplier = double.NaN;
			PriceFormatType formatType = PriceFormatType.FRACTIONAL;
			switch (priceMode)
			{
				case 0:
					formatType = PriceFormatType.FRACTIONAL;
					multiplier = Math.Pow(10, priceExp) / (priceNumerator * priceDenominator);
					break;
				case 1:
					formatType = PriceFormatType.DECIMAL;
					multiplier = Math.Pow(10, priceExp) / (priceNumerator * priceDenominator);
					break;
				case 2:
					formatType = PriceFormatType.UIC_COUNTS;
					multiplier = Math.Pow(10, priceExp);
					break;
				default:
					SetError("QuantumSeries: Unknown price format type");
					return;
			}

			// bool tsPresent containing more than 1 decimal
			QuantumReader.ReadInt32(inStream);

			// The number of decimals is passed as a non-negative count: an exponent of -2 becomes
			// 2.
			FormatDefinition formatDefinition = FormatDefinition.Create(formatType, -priceExp, priceNumerator, priceDenominator, priceDisplayHint);

			SkipHeader(inStream);
			// number of OHLCVOi's coming
			int elementsInBlock = QuantumReader.ReadInt32(inStream);
			// Elements that parse to null are left out, so Count can be smaller than
			// elementsInBlock.
			ArrayList arrayList = new ArrayList();
			bool needsVOi = UsesVOI();
			for(int i = 0; i < elementsInBlock; ++i)
			{
				// read record timestamp
				DateTime dt = ParseDateTime(inStream);
				Object rec = ParseSeriesElement(protocolVersion, inStream, multiplier, dt, needsVOi);
				if (rec != null)
					arrayList.Add(rec);
			}

			// load number of fields
			QuantumReader.ReadInt32(inStream);
			// loadBoolean( session )
			QuantumReader.ReadBool(inStream);
			
			// Data and format are published together, just before status OK, so subscribers see
			// the complete result.
			myData = arrayList;
			myFormatDefinition = formatDefinition;

			SetStatus(StatusCode.OK, null);
		}

		private void ProcessParsingError(Exception e)
		{
			SetError(e.Message);
		}

		private DateTime ParseDateTime(BinaryReader inStream)
		{
			long l = QuantumReader.ReadInt64(inStream);
			// Seconds since 1970-01-01 are turned into 100 ns ticks: 86400 seconds gives
			// 1970-01-02.
			return new DateTime(1970, 1, 1) + new TimeSpan(l * 10000000);
		}

		private bool HasHeader()
		{
			switch (myAggregation.AggregationType)
			{
				case AggregationType.Tick:
					return false;
				case AggregationType.INTRADAY_MINUTE:
					return true;
				case AggregationType.Daily:
				case AggregationType.Weekly:
				case AggregationType.Monthly:
					return true;
				case AggregationType.NONE:
					return false;
				default:
					return false;
			}
		}

		/// <summary>
		/// Consumes the region and holiday block that precedes bar data; tick and NONE replies
		/// carry no such block.
		/// </summary>
		private void SkipHeader(BinaryReader inStream)
		{
			if (HasHeader())
			{
				int versionNumRgns = QuantumReader.ReadInt32(inStream);
				for (int i = 0; i < versionNumRgns; ++i)
				{
					inStream.ReadInt32();
					inStream.ReadInt32();
					inStream.ReadInt32();
				}
				new QuantumSeries.MyHolidays(inStream);
			}
		}

		private Object ParseSeriesElement(int protocolVersion,
			BinaryReader inStream, double multiplier, DateTime dt, bool needsVOi)
		{
			switch (myAggregation.AggregationType)
			{
				case AggregationType.Tick:
					return ParseSeriesElement_Tick(protocolVersion,
						inStream, multiplier, dt);
				case AggregationType.INTRADAY_MINUTE:
					return ParseSeriesElement_Intraday(protocolVersion,
						inStream, multiplier, dt);
				case AggregationType.Daily:
				case AggregationType.Weekly:
				case AggregationType.Monthly:
					return ParseSeriesElement_DMW(protocolVersion,
						inStream, multiplier, dt, needsVOi);
				case AggregationType.NONE:
					return ParseSeriesElement_BATE(protocolVersion,
						inStream, multiplier, dt);
				default:
					return null;
			}
		}

		private OHLCVOi ParseSeriesElement_DMW(int protocolVersion,
			BinaryReader inStream, double multiplier, DateTime dt, bool needsVOi)
		{
			// read open
			double open = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
			// read high
			double high = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
			// read low
			double low = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
			// read close
			double close = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
			// int.MinValue marks volume and open interest as absent when the reply does not carry
			// them.
			int volume = int.MinValue;
			int openInterest = int.MinValue;
			if (needsVOi)
			{
				// read volume
				volume = OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream));
				openInterest = OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream));
			}
			OHLCVOi rec = OHLCVOi.Create(dt, open, high, low, close, volume, openInterest);
			return rec;
		}

		private Tick ParseSeriesElement_Tick(int protocolVersion,
			BinaryReader inStream, double multiplier, DateTime dt)
		{
			// read price
			double price = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
			int volume = protocolVersion >= 3 ? OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream)) : int.MinValue;
			Tick rec = Tick.Create(dt, price, volume);
			return rec;
		}

		private BATE ParseSeriesElement_BATE(int protocolVersion,
			BinaryReader inStream, double multiplier, DateTime dt)
		{
			// read bid price
			double bidPrice = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
			// read bid size
			int bidSize = OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream));
			// read ask size
			int askSize = protocolVersion >= 3 ? OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream)) : int.MinValue;
			BATE rec = BATE.Create(dt, bidPrice, bidSize, askSize);
			return rec;
		}

		private TCOHLCVOi ParseSeriesElement_Intraday(int protocolVersion,
			BinaryReader inStream, double multiplier, DateTime dt)
		{
			// read open
			double open = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
			// read high
			double high = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
			// read low
			double low = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
			// read close
			double close = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
			// read tickCount
			int tickCount = OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream));
			// read volume
			int volume = OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream));
			// openInterest
			TCOHLCVOi rec = TCOHLCVOi.Create(dt, open, high, low, close, volume, int.MinValue, tickCount);
			return rec;
		}

		/// <summary>
		/// Ticks and minute bars carry no volume or open-interest pair in the daily, weekly or
		/// monthly layout; every other type does.
		/// </summary>
		private bool UsesVOI()
		{
			switch (myAggregation.AggregationType)
			{
				case AggregationType.Tick:
				case AggregationType.INTRADAY_MINUTE:
					return false;
				case AggregationType.INTRADAY_TICK:
				default:
					return true;
			}
		}

		private String ComposeRequestString()
		{
			// Reserved characters are escaped so the symbol cannot break the key=value request
			// syntax.
			String symb = CharEncoder.EncodeSpecialCharacters(mySymbolName.ToString());
			String altrantype;
			bool isIntraday = false;
			switch (myAggregation.AggregationType)
			{
				case AggregationType.Tick:
					altrantype = "t";
					isIntraday = true;
					break;
				case AggregationType.INTRADAY_MINUTE:
					altrantype = "i" + myAggregation.IntradayMinutes.ToString();
					isIntraday = true;
					break;
				case AggregationType.Daily:
					altrantype = "d";
					isIntraday = false;
					break;
				case AggregationType.Weekly:
					altrantype = "w";
					isIntraday = false;
					break;
				case AggregationType.Monthly:
					altrantype = "m";
					isIntraday = false;
					break;
				// Any other aggregation is requested as daily bars.
				default:
					altrantype = "d";
					isIntraday = false;
					break;
			}
			StringBuilder builder = new StringBuilder();
			// With 5-minute bars on a symbol named X, this yields "jmaf?s=X&a=i5".
			builder.Append("jmaf?s=" + symb + "&a=" + altrantype);
			if (myIsMaxCount)
				builder.Append("&t=" + myMaxCount.ToString());
			else
			{
				// Intraday requests send the time of day as well; all requests use the invariant
				// culture so the date format does not depend on the machine locale.
				String pattern = (isIntraday ? "M/d/yyyy:H:m:s" : "M/d/yyyy");
				builder.Append("&b=" + myFromDateTime.ToString(pattern, CultureInfo.InvariantCulture));
				builder.Append("&e=" + myToDateTime.ToString(pattern, CultureInfo.InvariantCulture));
			}
			String request = builder.ToString();
			return request;
		}

		/// <summary>
		/// Puts the snapshot into range mode, so the count limit is no longer sent.
		/// </summary>
		internal void SetDateRange(DateTime from, DateTime to)
		{
			myFromDateTime = from;
			myToDateTime = to;
			myIsMaxCount = false;
		}

		internal void SetMaxCount(int maxCount )
		{
			myMaxCount = maxCount;
			myIsMaxCount = true;
		}

		internal void SendRequest(ServerConnection serverConnection)
		{
			// Runs asynchronously: the status changes and the data appear later through the
			// delegates.
			serverConnection.Submit(new RequesterDelegate(ComposeRequest), new ResponseHandlerDelegate(ParseResponse), new ResponseErrorDelegate(ProcessParsingError));
		}
	}
}
