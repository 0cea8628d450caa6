/*
 * Turns server responses and live updates into the bars a QuantumSeries holds, with one
 * aggregation strategy per bar kind: ticks, bid/ask/trade records (BATE), intraday, daily, weekly
 * and monthly bars. A strategy builds the history request and sends it through the kit's server
 * connection. The response handler has the strategy parse the binary stream into QueryTask
 * objects, which QueryResults runs in order, prepending older bars and applying names, time zone,
 * price format, sessions and holidays. Live updates and corrections go to the same strategy, which
 * edits its collection and raises the series notifications. Readers see a combined timeline,
 * walked by SeriesIterator and IntradayTimeIterator, in which the strategy's instrument-based bars
 * replace the last stored bar.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Text;
using System.IO;
using System.Windows.Forms;

using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	internal partial class QuantumSeries : RefCountedStatusSource,
		TimeSeries, FieldCollection
	{
		/// <summary>
		/// Holds one request string so its Execute can be handed to the server connection as a
		/// requester delegate; the sequence number goes to CommandPackager unchanged.
		/// </summary>
		private class TimeSeriesRequester
		{
			private string myCommand;

			public TimeSeriesRequester(string command)
			{
				myCommand = command;
			}

			public void Execute(BinaryWriter outStream, int sequence)
			{
				CommandPackager.SendCommand(outStream, myCommand, sequence);
			}
		}

		/// <summary>
		/// Binary-search probe over the combined timeline (stored bars plus instrument-based bars),
		/// used by QuantumSeries.FindBarPositionSmallerThanOrEqualTo. SetTarget must be called
		/// before each Find, so the comparison uses the current target and the same additional-bar
		/// array the caller will then iterate.
		/// </summary>
		private class Finder: FindSmallerOrEqual 
		{
			private DateTime myTarget;
			private SeriesElement[] myAdditionalBars;
			private QuantumSeries mySeries;

			public	Finder(QuantumSeries series)
			{
				mySeries = series;
			}

			/// <summary>
			/// Left means the element lies before the target, Right after it, and Exact means equal
			/// times. FindSmallerOrEqual uses this to find the last element that is not later than
			/// the target.
			/// </summary>
			protected override ComparisonResult CompareElementAt(int pos)
			{
				// Positions are on the combined timeline, so the additional bars passed to
				// SetTarget decide the tail that is searched.
				DateTime d = mySeries.myStrategy.GetDateTimeFor(pos, myAdditionalBars);
				if (d < myTarget)
					return ComparisonResult.Left;
				if (d > myTarget)
					return ComparisonResult.Right;

				return ComparisonResult.Exact;
			}

			public void SetTarget(DateTime target, SeriesElement[] additionalBars)
			{
				myTarget = target;
				myAdditionalBars = additionalBars;
			}
		}
		/// <summary>
		/// Holiday calendar with one bitmask per year and month, where bit d of a month's value
		/// marks day d as a holiday. Years are stored as offsets: 2000 and later minus 2000,
		/// earlier years minus 1900. So 2005 and 1905 both map to 5, and a lookup checks every
		/// entry with that offset.
		/// </summary>
		internal class MyHolidays : HolidayChecker
		{
			private int[] myYears;
			private long[,] myHolidays;
	
			/// <summary>
			/// Empty calendar: with no years, IsHoliday returns false for every date.
			/// </summary>
			public	MyHolidays()
			{
				myYears = new int[0];
				myHolidays = new long[0,0];
			}

			/// <summary>
			/// Reads the calendar in stream order: a year count, then for each year the year
			/// offset, a 12-bit set-month mask and a 12-bit clear-month mask, followed by one int
			/// per flagged month. A set month's int is a day number, and the month's mask becomes
			/// that single bit. A clear month that is not also a set month takes the int as its
			/// mask, with bit 0 cleared. The reads must stay in this order or every later field is
			/// misaligned.
			/// </summary>
			public	MyHolidays(BinaryReader inStream)
			{
				int yearsNumber = QuantumReader.ReadInt32(inStream);

				myHolidays = new long[yearsNumber, 12];
				myYears = new int[yearsNumber];
				for(int y = 0; y < yearsNumber; y++)
				{
					myYears[y] = QuantumReader.ReadInt32(inStream);
					int toSet = QuantumReader.ReadInt32(inStream);
					int toClear = QuantumReader.ReadInt32(inStream);
			
					// Months named in neither mask read no value and stay 0, meaning no holidays.
					for(int m = 0; m < 12; m++)
						myHolidays[y,m] = 0;

					// Set months are visited in ascending month order, the order their values
					// appear in the stream.
					int pos = NextPos(toSet, -1);
					while(pos >= 0)
					{
						// Example: a read value of 25 gives a mask with only bit 25 set, so day 25
						// is that month's single holiday.
						myHolidays[y,pos] = (1 << QuantumReader.ReadInt32(inStream));
						pos = NextPos(toSet, pos);
					}

					// A month present in both masks was already read in the set pass, so it is
					// excluded here and consumes no second value.
					pos = NextPos(toClear & ~toSet, -1);
					while(pos >= 0)
					{
						myHolidays[y,pos] = QuantumReader.ReadInt32(inStream);
						// IsHoliday tests 1 << Day with Day from 1, so bit 0 matches no day and is
						// cleared here.
						myHolidays[y,pos] &= 0xFFFFFFFE;
						pos = NextPos(toClear & ~toSet, pos);
					}
				}
			}

			public	MyHolidays(MyHolidays other)
			{
				SetTo(other);
			}

			/// <summary>
			/// Takes over the other calendar's arrays without copying, so both instances share
			/// storage and RemoveHoliday on either one changes both.
			/// </summary>
			public void SetTo(MyHolidays other)
			{
				myYears = other.myYears;
				myHolidays = other.myHolidays;
			}

			/// <summary>
			/// A constant hash keeps instances that compare equal in the same bucket, whatever
			/// their contents.
			/// </summary>
			public override int GetHashCode()
			{
				return 0;
			}

			/// <summary>
			/// Equal when the year lists match element by element and the month tables are the same
			/// array object. HolidaysQueryTask uses this to decide whether a downloaded calendar
			/// replaces the current one.
			/// </summary>
			public override bool Equals(object o)
			{
				if (o == null || !(o is MyHolidays))
					return false;

				MyHolidays oh = (MyHolidays)o;
				if (myYears.Length != oh.myYears.Length)
					return false;
			
				for (int i = 0; i < myYears.Length; ++i)
					if (myYears[i] != oh.myYears[i])
						return false;
	
				return myHolidays == oh.myHolidays;
			}
	
			/// <summary>
			/// Example: the 14th of March 2005 gives year 5, month index 2 and day 14. The result
			/// is true when any entry for year 5 has bit 14 set in its month-2 mask. Dates in years
			/// that are not listed are never holidays.
			/// </summary>
			public bool IsHoliday(DalleZo.Utility.Date date)
			{
				int year = date.Year;
				if (year >= 2000)
					year -= 2000;
				else
					year -= 1900;

				int month = date.Month - 1;
				int day = date.Day;
				for(int z = 0; z < myYears.Length; z++)
				{
					if(myYears[z] == year && (myHolidays[z, month] & (1 << day)) != 0)
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Clears the day's bit only in the first entry for the date's year; a year absent from
			/// the calendar leaves everything unchanged. Because SetTo shares arrays, the change
			/// shows through every calendar that shares this table.
			/// </summary>
			public void RemoveHoliday(DalleZo.Utility.Date date)
			{
				int year = date.Year;
				if (year >= 2000)
					year -= 2000;
				else
					year -= 1900;

				int month = date.Month - 1;
				int day = date.Day;
				for(int z = 0; z < myYears.Length; z++)
				{
					if(myYears[z] == year)
					{
						myHolidays[z, month] &= ~(1 << day);
						return;
					}
				}
			}

			/// <summary>
			/// Returns the index of the next set bit after begin among the low 12 bits (months 0 to
			/// 11), or -1 when none is left; a negative begin starts the scan at month 0. Example:
			/// for a mask of 5 (bits 0 and 2), successive calls from -1 return 0, then 2, then -1.
			/// </summary>
			private int NextPos(int monthmap, int begin)
			{
				monthmap &= 0XFFF;//12 bits only please
				if(begin < 0)
					begin = -1;
				for(int i = begin + 1; i < 12; i++)
				{
					if((monthmap & (1 << i)) != 0)
						return i;
				}
				return -1;
			}

			/// <summary>
			/// Lists every holiday from the start of 1990 through today by testing each day in
			/// turn, so the cost grows with the number of days in that span, not with the number of
			/// holidays.
			/// </summary>
			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("{ ");
				for(Date d = new DalleZo.Utility.Date(1990,1,1); d <= DalleZo.Utility.Date.Today; d += 1)
				{
					if (IsHoliday(d))
					{
						sb.Append(d.ToString());
						sb.Append(", ");
					}
				}
				sb.Append(" }");
				return sb.ToString();
			}
		}
		/// <summary>
		/// Contract between QuantumSeries and a per-bar-kind strategy: requesting and parsing
		/// history, applying live updates, corrections and daily updates, reacting to time-zone
		/// changes, and giving positional access to the bars. In GetDateTimeFor(pos,
		/// additionalElements), positions address the combined timeline in which
		/// GetInstrumentBasedBars replaces the last stored bar.
		/// </summary>
		internal interface AggregationStrategy: IDisposable
		{
			TimeIterator NewTimeIterator(DateTime dt);
			void GetMoreData(bool initialRequest, int numBars);
			CanonicalSession[] GetSessions();
			void OnUpdate(IDictionary update, bool isRefresh);
			void OnCorrection(QuantumCorrection correction);
			void OnDailyUpdate(DateTime day, int open, int high, int low, int close, int volume, int openInterest);
			void OnTimeSeriesCropped();
			void OnTimeZoneOffsetChanged(TimeSpan prev, TimeSpan nw);
			void Unsubscribe();
			DateTime GetLastDateTime();
			DateTime GetDateTimeFor(int pos);
			DateTime GetDateTimeFor(int pos, SeriesElement[] additionalElements);
			void ClearBars();
			int BarsCount
			{
				get;
			}
			QuantumSeriesCollection SeriesCollection
			{
				get;
			}
			SeriesElement LastElement();
			DateTime FirstElementDateTime();
			DateTime LastElementDateTime();
			int FindBarPositionSmallerThanOrEqualToInMyBars(DateTime t);
			void InsertBarsFront(ArrayList bars);
			void RemoveBarsRange(int start, int count);
			SeriesElement[] GetInstrumentBasedBars();
			void OnNewDataStreamTime(DateTime t);
		}

		/// <summary>
		/// Shared base holding the request, response-parsing and task-creation steps; subclasses
		/// supply bar storage, the request URL and element parsing. needsHMS marks strategies whose
		/// bar times carry hours, minutes and seconds; these get a time-zone shift and a time
		/// suffix on request dates. needsVOi makes the default element parser read volume and open
		/// interest.
		/// </summary>
		private abstract class AggregationStrategyImpl : AggregationStrategy
		{
			private bool needsHMS;
			private bool needsVOi;

			protected readonly QuantumSeries mySeries;

			protected AggregationStrategyImpl(QuantumSeries series, bool usesHours, bool usesVOI)
			{
				mySeries = series;
				needsHMS = usesHours;
				needsVOi = usesVOI;
			}

			/// <summary>
			/// Only the intraday strategy keeps state tied to the oldest bar; the others ignore
			/// cropping.
			/// </summary>
			public virtual void OnTimeSeriesCropped()
			{
			}

			/// <summary>
			/// Lets a strategy be passed wherever its owning QuantumSeries is expected.
			/// </summary>
			public static implicit operator QuantumSeries(AggregationStrategyImpl a)
			{
				return a.mySeries;
			}

			/// <summary>
			/// Only the intraday strategy uses the data stream time; the others ignore it.
			/// </summary>
			public virtual void OnNewDataStreamTime(DateTime t)
			{

			}

			/// <summary>
			/// Tick and BATE strategies report no sessions; the bar strategies override this.
			/// </summary>
			public virtual CanonicalSession[] GetSessions()
			{
				return null;
			}

			/// <summary>
			/// Bound to one request. It remembers whether that request was the initial one, so the
			/// same parsing code either replaces or extends the stored bars.
			/// </summary>
			private class TimeSeriesResponseHandler
			{
				private QuantumSeries mySeries;
				private bool isInitialRequest;
				private AggregationStrategyImpl myOuter;

				public TimeSeriesResponseHandler(AggregationStrategyImpl outer, QuantumSeries series, bool initialRequest)
				{
					mySeries = series;
					isInitialRequest = initialRequest;
					myOuter = outer;
				}

				/// <summary>
				/// Parses the response into tasks and runs them only when parsing succeeds; an
				/// error response has already set the error status and returns false. Any exception
				/// sets the series error status first. A ServerErrorMessage is then only traced,
				/// while every other exception is rethrown to the caller of the handler.
				/// </summary>
				public void Execute(BinaryReader inStream)
				{
					try 
					{
						QueryTasksCollection tasks = new QueryTasksCollection();

						if (myOuter.ParseInputStream(inStream, tasks, isInitialRequest))
						{
							new QueryResults(mySeries, tasks.GetTasks()).Run();
						}
					}
					catch (Exception e)
					{
						myOuter.mySeries.SetErrorStatus(e);
						if (e is ServerErrorMessage)
						{
							Trace.WriteLine(e);
						}
						else
						{
							throw;
						}
					}
				}
			}

			protected virtual void AdjustTimeSeriesDataAfterTimeZoneChange(TimeSpan prev, TimeSpan nw)
			{
			}

			/// <summary>
			/// The shift applies only to strategies with needsHMS (tick, BATE and intraday);
			/// daily-like bars keep their dates.
			/// </summary>
			public virtual void OnTimeZoneOffsetChanged(TimeSpan prev, TimeSpan nw)
			{
				if(needsHMS)
					AdjustTimeSeriesDataAfterTimeZoneChange(prev, nw);
				//no notification here, it is done by parent series, daily time series do not need anything
			}

			/// <summary>
			/// Marks the series Pending before submitting, which makes QuantumSeries.Expand skip
			/// further requests until the response sets Ok or Error. The requester sends this
			/// strategy's URL and the handler parses the reply. Transport errors go to
			/// OnQueryResultsError, which also marks the data source exhausted.
			/// </summary>
			public void GetMoreData(bool initialRequest, int numBars)
			{
				mySeries.SetStatus(StatusCode.Pending, 
					new SimpleStatusDescription("Downloading"));

				mySeries.myTracker.Kit.GetServerConnection().Submit(
					new RequesterDelegate(new TimeSeriesRequester(GetRequestURL(initialRequest, numBars)).Execute),
					new ResponseHandlerDelegate(new TimeSeriesResponseHandler(this, mySeries, initialRequest).Execute), 
					new ResponseErrorDelegate(mySeries.OnQueryResultsError) 
					);
			}

			/// <summary>
			/// The newest time is that of the last instrument-based bar. With no bars at all it
			/// falls back to the series' last day time.
			/// </summary>
			public virtual DateTime GetLastDateTime()
			{
				SeriesElement[] additionalBars = GetInstrumentBasedBars();
				if (additionalBars.Length > 0)
				{
					return additionalBars[additionalBars.Length - 1].GetDateTime();
				}
				else
				{
					return mySeries.myLastDayTime;
				}
			}

			/// <summary>
			/// By default the only instrument-based bar is the last stored bar itself, so the
			/// combined timeline equals the stored bars; an empty collection gives an empty array.
			/// </summary>
			public virtual SeriesElement[] GetInstrumentBasedBars()
			{
				if(BarsCount == 0)
					return new SeriesElement[0];
				return new SeriesElement[] { LastElement() };
			}

			/// <summary>
			/// Hook for strategies whose response header carries sessions and holidays; the default
			/// reads nothing and reports no sessions.
			/// </summary>
			protected virtual CanonicalSession[] ParseHeader(int protocolVersion, BinaryReader inStream, QueryTasksCollection tasks, TimeSpan timeZoneOffset)
			{
				return null;
			}

			/// <summary>
			/// Reads and discards the one int the default layout has here, and reports no historic
			/// date.
			/// </summary>
			protected virtual Date ParseLastHistoricBar(int protocolVersion, BinaryReader inStream)
			{
				QuantumReader.ReadInt32(inStream);
				return Value.UndefinedDate;
			}

			/// <summary>
			/// The default reads nothing and yields an undefined bar; only daily-like strategies
			/// override it.
			/// </summary>
			protected virtual OHLCVOi ParseLastBarInformation(int protocolVersion, BinaryReader inStream, double multiplier, CanonicalSession[] tradingSessions, TimeSpan newTimeZoneOffset)
			{
				return OHLCVOi.CreateUndefined();
			}

			protected virtual void ParsePrevDailyBarInfo(int protocolVersion, BinaryReader inStream)
			{
			}

			/// <summary>
			/// Reads a whole history response in a fixed order: protocol version, names, flags,
			/// time-zone offset in minutes, price-scaling fields, the strategy-specific header,
			/// then the element count and elements. The last historic bar, a more-data flag with
			/// the last bar and, for version 2, the previous daily bar follow. Each hook must
			/// consume exactly its part, because every later field is read from where the previous
			/// one stopped.
			/// </summary>
			protected virtual bool ParseInputStream(BinaryReader inStream, QueryTasksCollection tasks, bool initialRequest)
			{
				int protocolVersion = QuantumReader.ReadInt32(inStream);

				if(protocolVersion != 1 && protocolVersion != 2 && protocolVersion != 3)
					throw new ServerProblemException("Expecting version 3 protocol");

				string name = QuantumReader.ReadString(inStream);
				string shortName = QuantumReader.ReadString(inStream);

				// A response named error carries the server's message in the short-name slot and
				// ends parsing; no tasks run.
				if (name == "error")
				{
					mySeries.SetErrorStatus(new ServerErrorMessage(shortName));
					return false;
				}

				// Only the initial response registers the qualified name, which also installs the
				// update and correction handlers under it.
				if(initialRequest)
					mySeries.SetQualifiedName(name);

				string longName = QuantumReader.ReadString(inStream);
				int flags = inStream.ReadInt32();
				// The offset arrives in minutes; for example, 300 becomes a five-hour TimeSpan.
				TimeSpan timeZoneOffset = new TimeSpan(0, QuantumReader.ReadInt32(inStream), 0);
				QuantumReader.ReadString(inStream); //expiration date
				int numeratorPrice = QuantumReader.ReadInt32(inStream);
				int denominatorPrice = QuantumReader.ReadInt32(inStream);
				int exp = QuantumReader.ReadInt32(inStream);
				QuantumReader.ReadInt32(inStream); //originalExp
				int formatType = QuantumReader.ReadInt32(inStream);
				int tickDec = QuantumReader.ReadInt32(inStream);

				//Temporarily disable support of order books with of exp > 0.
				if(exp > 0)
					exp = 0;
				// Non-positive fraction parts are treated as 1, so the multiplier division below
				// never divides by zero or flips sign.
				if(numeratorPrice <= 0)
					numeratorPrice = 1;
				if(denominatorPrice <= 0)
					denominatorPrice = 1;

				// multiplier converts raw integer prices to doubles. Example for format 0 with exp
				// -2, numerator 1 and denominator 4: multiplier = 10^-2 / (1 * 4) = 0.0025. Format
				// 2 ignores the fraction parts and uses 10^exp alone; an unknown format stops the
				// parse with a server problem.
				double multiplier = double.NaN;
				PriceFormatType type = PriceFormatType.DECIMAL;
				switch(formatType)
				{
					case 0://No conversion
						type = PriceFormatType.DECIMAL;
						multiplier = System.Math.Pow(10, exp)/(numeratorPrice * denominatorPrice);
						break;
					case 1:
						type = PriceFormatType.HEXATHESIMAL;
						multiplier = System.Math.Pow(10, exp)/(numeratorPrice * denominatorPrice);
						break;
					case 2:
						type = PriceFormatType.POWER;
						multiplier = System.Math.Pow(10, exp);
						break;
					default:
	   						throw new ServerProblemException("QuantumSeries: Unknown price format type");
				}
				// One more int follows the format fields; it is read and discarded to keep the
				// stream aligned.
				QuantumReader.ReadInt32(inStream);

				// exp was clamped to at most 0 above, so -exp gives the formatter a count of zero
				// or more.
				FormatDefinition f = FormatDefinition.Create(type, -exp, numeratorPrice, denominatorPrice, tickDec);
				// Must run before the elements are read, because intraday element parsing depends
				// on the sessions and holidays this header records.
				CanonicalSession[] tradingSessions = ParseHeader(protocolVersion, inStream, tasks, timeZoneOffset);

				int cnt = QuantumReader.ReadInt32(inStream);
				ArrayList ret = new ArrayList();
				for(int i = 0; i < cnt; i++)
				{
					DateTime dt = ParseDateTime(inStream);
					// An element the strategy rejects comes back null and is skipped, so the list
					// may be shorter than cnt.
					object obj = ParseSeriesElement(protocolVersion, inStream, multiplier, dt);
					if(obj != null)
						ret.Add(obj);	//This object will be either BATE, Tick or OHLCVOi
				}
				
				Date lastHistoricDbDate = ParseLastHistoricBar(protocolVersion, inStream);
				bool hasMoreBarData = QuantumReader.ReadBool(inStream);

				OHLCVOi lastBar = hasMoreBarData ? ParseLastBarInformation(protocolVersion, inStream, multiplier, tradingSessions, timeZoneOffset)
					: OHLCVOi.CreateUndefined();

				// A defined last bar must sit exactly at midnight; any other time makes the whole
				// response fail.
				if(lastBar.IsDefined())
				{
					DateTime lastBarDT = lastBar.GetDateTime();
					if(lastBarDT.Hour != 0 || lastBarDT.Minute != 0 || lastBarDT.Second != 0 || lastBarDT.Millisecond != 0)
						throw new ServerProblemException("Date of the last bar sent by MDS doesn't have 0:00:00.0 for h:m:s:ms.");
				}

				CheckTimeSeriesData(ret);
				// Only protocol version 2 carries the previous daily bar block, and only when more
				// bar data was flagged.
				if(protocolVersion == 2)
				{
					if(hasMoreBarData)
						ParsePrevDailyBarInfo(protocolVersion, inStream);
				}
				
				AddDataBarsAndSecondaryDataTask(tasks, ret, timeZoneOffset, shortName, longName, f, initialRequest, multiplier, lastHistoricDbDate, lastBar);
				return true;
			}

			protected virtual void CheckTimeSeriesData(ArrayList bars)
			{
			}

			/// <summary>
			/// Rejects the chunk unless its times strictly increase, then queues the task that
			/// merges the bars and applies names, format and time zone. Subclasses override this to
			/// choose the task type and whether equal times are allowed.
			/// </summary>
			protected virtual void AddDataBarsAndSecondaryDataTask(QueryTasksCollection tasks, ArrayList newBars, TimeSpan newTimeZoneOffset,  string newShortName, string newLongName, FormatDefinition newFormatDef, bool initialRequest, double multiplier, Date lastHistoricDbDate, OHLCVOi lastBar)
			{
				DateTime[] outOfOrderPair = QuantumSeries.IsAscending(newBars, true);
				if(outOfOrderPair != null)
					throw new	ServerProblemException("series not in ascending order: " + outOfOrderPair[0] + " >= " + outOfOrderPair[1]);				

				tasks.AddTask(new	DataBarsAndSecondaryDataTask(
					mySeries, 
					newBars,
					newTimeZoneOffset, 
					newShortName,
					newLongName,
					newFormatDef,
					initialRequest,
					multiplier,
					lastHistoricDbDate,
					lastBar)
					);
			}

			/// <summary>
			/// Builds a dated query. With 'e' the given time is the end and t carries the bar
			/// count. With any other letter the time is the beginning and a fixed end date is
			/// added, with a zero hour-minute-second suffix for needsHMS strategies. numBars is
			/// formatted with the invariant culture, so the digits do not vary by locale.
			/// </summary>
			protected virtual String ComposeRequest(String symbol, String aggregation, String time, char beginOrEnd, int numBars)
			{
				string url = "jmaf?s=" + symbol +"&a="+ aggregation +"&"+ beginOrEnd + "=" + time;

				if (beginOrEnd == 'e')
				{
					url += "&t=" + numBars.ToString(System.Globalization.CultureInfo.InvariantCulture); 
				}
				else
				{
					url += "&e=1/1/2030";
					if(needsHMS)
						url += ":0:0:0";
				}

				return url;
			}

			/// <summary>
			/// Undated form, used when no bars are stored: only symbol, aggregation and bar count.
			/// </summary>
			protected virtual String ComposeRequest(String symbol, String aggregation, int numBars)
			{
				return "jmaf?s=" + symbol +"&a="+ aggregation +"&t="+ numBars.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}

			protected abstract string GetRequestURL(bool initialRequest, int numBars);

			
			/// <summary>
			/// Reads a 64-bit count of seconds since the Unix epoch and converts it at 10,000,000
			/// ticks per second; for example, 86400 gives the following midnight.
			/// </summary>
			protected virtual DateTime ParseDateTime(BinaryReader inStream)
			{
				long sec = QuantumReader.ReadInt64(inStream);
				return (new DateTime(1970,1,1) + new TimeSpan(sec * 10000000));
			}

			/// <summary>
			/// Default bar layout: four scaled prices in open, high, low, close order, then volume
			/// and open interest for needsVOi strategies only; otherwise both stay Int32.MinValue.
			/// </summary>
			protected virtual Object ParseSeriesElement(int protocolVersion, BinaryReader inStream, double multiplier, DateTime dt)
			{
				double open = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
				double high = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
				double low = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
				double close = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
				int volume = Int32.MinValue, openInt = Int32.MinValue;
				if(needsVOi)
				{
					volume = OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream));
					openInt = OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream));
				}
				OHLCVOi bar = OHLCVOi.Create(dt, open, high, low, close, volume, openInt);
				return bar;
			}

			public virtual void Dispose()
			{
			}

			public abstract void OnUpdate(IDictionary update, bool isRefresh);
			public abstract void OnCorrection(QuantumCorrection correction);
			public abstract void OnDailyUpdate(DateTime day, int open, int high, int low, int close, int volume, int openInterest);
			public abstract void Unsubscribe();
			public abstract TimeIterator NewTimeIterator(DateTime dt);
			public abstract int BarsCount {get;}
			public abstract void ClearBars();
			public abstract QuantumSeriesCollection SeriesCollection{get;}
			public abstract DateTime GetDateTimeFor(int pos);
			public abstract DateTime GetDateTimeFor(int pos, SeriesElement[] additionalElements);
			public abstract DateTime FirstElementDateTime();
			public abstract DateTime LastElementDateTime();
			public abstract SeriesElement LastElement();
			public abstract int FindBarPositionSmallerThanOrEqualToInMyBars(DateTime t);
			public abstract void	InsertBarsFront(ArrayList bars);
			public abstract void	RemoveBarsRange(int start, int count);
		}

		private interface QueryTask
		{
			QueryTaskResult DoTask();
		}

		/// <summary>
		/// Keeps tasks in the order parsing created them; QueryResults runs them in that same
		/// order.
		/// </summary>
		private	class QueryTasksCollection
		{
			private System.Collections.ArrayList myTasks = new System.Collections.ArrayList();

			public void AddTask(QueryTask task)
			{
				myTasks.Add(task);
			}

			public QueryTask[] GetTasks()
			{
				return (QueryTask[])myTasks.ToArray(typeof(QueryTask));
			}
		}

		/// <summary>
		/// Immutable pair of flags saying whether a task changed the timeline (bar times) or the
		/// series values.
		/// </summary>
		private	class QueryTaskResult
		{
			private bool myTimelineChanged;
			private bool myTimeSeriesChanged;

			public QueryTaskResult()
			{
				myTimelineChanged = false;
				myTimeSeriesChanged = false;
			}

			public	QueryTaskResult(bool timelineChanged, bool timeSeriesChanged)
			{
				myTimelineChanged = timelineChanged;
				myTimeSeriesChanged = timeSeriesChanged;
			}

			public bool HasTimelineChanged()
			{
				return myTimelineChanged;
			}

			public bool HasTimeSeriesChanged()
			{
				return myTimeSeriesChanged;
			}

			/// <summary>
			/// Combines by OR, so a change reported by any one task makes the whole batch notify.
			/// </summary>
			public QueryTaskResult MergeWith(QueryTaskResult other)
			{
				return new QueryTaskResult(myTimelineChanged | other.HasTimelineChanged(),
					myTimeSeriesChanged | other.HasTimeSeriesChanged());
			}
		}

		/// <summary>
		/// Applies a parsed response to the series: runs the tasks, then raises at most one
		/// timeline notice, one values notice and one last-time notice for the whole batch.
		/// </summary>
		private class QueryResults
		{
			private QueryTask[] myTasks;
			private QuantumSeries mySeries;

			public QueryResults(QuantumSeries series, QueryTask[] tasks)
			{
				Param.NotNull(series);
				Param.ArrayNotNull(tasks);

				mySeries = series;
				myTasks = tasks;
			}

			public void Run()
			{
				// A reference count of zero means the series was disposed while the request was in
				// flight, so nothing is applied.
				if (mySeries.GetRefCount() ==  0)
				{
					//We are alredy disposed.
					return;
				}
				QueryTaskResult result = new QueryTaskResult();

				try
				{
					// Captured before the tasks run, so a change of the last time can be detected
					// afterwards.
					DateTime dt = mySeries.myStrategy.GetLastDateTime();
					for (int i = 0; i < myTasks.Length; ++i)
					{
						QueryTaskResult result1 = myTasks[i].DoTask();
						Param.NotNull(result);
						result = result.MergeWith(result1);
					}

					if (result.HasTimelineChanged())
						mySeries.NotifyObserversOfTimelineChange();
					if (result.HasTimeSeriesChanged())
						mySeries.NotifyObservers();

					if (dt != mySeries.myStrategy.GetLastDateTime())
					{
						mySeries.NotifyObserversOfLastTimeChange();
					}

					// Ok status and the satisfied flag are set only after every task succeeded;
					// from then on live updates are applied and Expand may ask for more history.
					mySeries.SetStatus(StatusCode.Ok, new SimpleStatusDescription("OK"));
					mySeries.myInitialQuerySatisfied = true;
				}
				catch (Exception e)
				{
					// A task failure sets Error with the formatted exception and is rethrown to
					// the response handler, which decides whether to swallow it.
					mySeries.SetStatus(StatusCode.Error, new SimpleStatusDescription(ExceptionFormatter.Format(e)));
					throw;
				}
			}
		}
	
		/// <summary>
		/// Carries everything parsed from one response and applies it: bars first, then names, time
		/// zone, price format, multiplier and, on the initial request, the current daily bar and
		/// last historic day. The flags it sets become its QueryTaskResult.
		/// </summary>
		private class DataBarsAndSecondaryDataTask : QueryTask
		{
			protected ArrayList myNewBars; 
			protected TimeSpan myNewTimeZoneOffset;
			protected string myNewShortName; 
			protected string myNewLongName;
			protected FormatDefinition myNewFormatDef;
			protected bool myTimeSeriesChanged;
			protected bool myTimelineChanged;
			protected bool myIsInitialRequest;
			protected double myNewMultiplier = double.NaN;
			protected Date mylastHistoricDbDate;
			protected OHLCVOi myLastBar = OHLCVOi.CreateUndefined();//OHLCVOi bar used to for real-time updates

			protected QuantumSeries mySeries;

			public	DataBarsAndSecondaryDataTask(QuantumSeries series, ArrayList bars, TimeSpan TZOffset, string shortName, string longName, FormatDefinition formatDef, bool initialRequest, double multiplier, Date lastHistoricDbDate, OHLCVOi lastBar)
			{
				Param.Check(bars != null);
				Param.Check(shortName != null);
				Param.Check(longName != null);

				mySeries = series;
				myNewBars = bars; 
				myNewTimeZoneOffset = TZOffset;
				myNewShortName = shortName;
				myNewLongName = longName;
				myNewFormatDef = formatDef;
				myNewMultiplier = multiplier;
				mylastHistoricDbDate = lastHistoricDbDate;
				myLastBar = lastBar;
				myIsInitialRequest = initialRequest;
			}

			public QueryTaskResult DoTask()
			{
				ConsumeTimeSeriesData();

				ConsumeNonTimeSeriesData();

				return GetResult();
			}

			protected QueryTaskResult GetResult()
			{
				return new QueryTaskResult(myTimelineChanged, myTimeSeriesChanged);
			}

			protected virtual void ConsumeTimeSeriesData()
			{
				//for the Date series we do not care if this is initial request,
				//we just earse the series if this is an initial request and call the Merge()
				MergeTimeSeriesData();
			}

			//The assumption is that mySeries is already created.
			protected virtual void MergeTimeSeriesData()
			{
				// An empty chunk means the server has no older data. The flag stops further Expand
				// requests until a crop or a reconnect clears it.
				if (myNewBars.Count == 0)
				{
					Trace.WriteLine("No bars received, assuming data source exhausted.");

					mySeries.isMyDataSourceExhausted = true;
					return;
				}

				// An initial response replaces everything stored.
				if (myIsInitialRequest)
				{
					mySeries.myStrategy.ClearBars();
				}

				// New bars go in front, so the chunk's last bar must be strictly earlier than the
				// oldest stored bar; an overlap is treated as a server problem.
				if(mySeries.myStrategy.BarsCount != 0)
				{
					DateTime currEnd = ((SeriesElement)myNewBars[myNewBars.Count - 1]).GetDateTime();
					DateTime oldStart = mySeries.myStrategy.FirstElementDateTime();
					if(oldStart <= currEnd)
						throw new ServerProblemException("Chunk of data returned by the server has a bad date range.");
				}

				//performance critical - O(n)
				mySeries.ShiftTouchedIndices(myNewBars.Count);
				// Touched indices are shifted first, so the cleanup timer still refers to the same
				// bars after the prepend. Example: with 50 new bars, a touched index of 120
				// becomes 170.
				mySeries.myStrategy.InsertBarsFront(myNewBars);

				// The list is replaced, so the bars just handed to the collection are not touched
				// again by this task.
				myNewBars = new ArrayList();
				myTimeSeriesChanged = true;
			}

			/// <summary>
			/// Applies descriptive data only where it differs, so the tracker hears of a new name,
			/// offset or format only on change. The offset is compared with the tracker's offset at
			/// the present moment.
			/// </summary>
			protected virtual void ConsumeNonTimeSeriesData()
			{
				if (mySeries.myLongName != myNewLongName || mySeries.myShortName != myNewShortName)
				{
					mySeries.myShortName = myNewShortName;
					mySeries.myLongName = myNewLongName;
					mySeries.myTracker.SetErgonomicName(mySeries.myShortName, mySeries.myLongName);
				}

				if (myNewTimeZoneOffset != mySeries.myTracker.GetTimeZoneOffset().GetOffsetFromUTC(DateTime.Now))
				{
					mySeries.myTracker.SetTimeZoneOffset(myNewTimeZoneOffset);
				}

				if (mySeries.myTracker.GetFormatDef().FormatDef != myNewFormatDef)
				{
					mySeries.myTracker.SetFormatDef(myNewFormatDef);
				}

				// The multiplier is always replaced; live prices are scaled with it from now on.
				mySeries.myMultiplier = myNewMultiplier;
				// Only an initial response resets the daily bars: current comes from the
				// response's last bar, previous is cleared, and the last historic day comes from
				// the response.
				if(myIsInitialRequest)
				{
					mySeries.myCurrentDailyBar = myLastBar;
					mySeries.myPreviousDailyBar = OHLCVOi.CreateUndefined();
					mySeries.myLastHistoricDbDay = mylastHistoricDbDate;
				}
			}
		}

		/// <summary>
		/// Merges an older chunk of ticks. Ticks that share a second differ only by added
		/// 100-nanosecond offsets, so the overlapping second is removed from storage and taken
		/// again from the new chunk.
		/// </summary>
		private class	TickDataBarsAndSecondaryDataTask: DataBarsAndSecondaryDataTask
		{
			public	TickDataBarsAndSecondaryDataTask(QuantumSeries series, ArrayList bars, TimeSpan TZOffset, string shortName, string longName, FormatDefinition formatDef, bool initialRequest, double multiplier, Date lastHistoricDbDate, OHLCVOi lastBar)
				: base(series, bars, TZOffset, shortName, longName, formatDef, initialRequest, multiplier, lastHistoricDbDate, lastBar)
			{
			}

			/// <summary>
			/// Initial responses only have their same-second ticks spread apart, then replace the
			/// stored ticks. A later chunk may end in the same second as the oldest stored tick but
			/// no later. Stored ticks in the chunk's last second are removed before the chunk is
			/// prepended.
			/// </summary>
			protected override void ConsumeTimeSeriesData()
			{
				if(myIsInitialRequest)
				{
					AddFakeMilliseconds(myNewBars);
					MergeTimeSeriesData();
					myTimelineChanged = true;
					return;
				}

				int oldBarsLen = mySeries.myStrategy.BarsCount;
				myTimelineChanged = (myNewBars.Count != 0);

				if (myNewBars.Count != 0 && mySeries.myStrategy.BarsCount != 0)
				{
					DateTime currEnd = ((SeriesElement)myNewBars[myNewBars.Count - 1]).GetDateTime();
					//Remove all duplicating ticks from the existent ts.
					DateTime oldStart = mySeries.myStrategy.FirstElementDateTime();
					DateTime from = oldStart;
					// from is the start of the second after the oldest stored tick. Example: an
					// oldest tick at 10:00:05 plus 300 ns gives from = 10:00:06, so a chunk ending
					// at 10:00:05 passes and one ending at 10:00:06 is rejected.
					from -= new TimeSpan(from.Ticks % TimeSpan.TicksPerSecond);
					from += new TimeSpan(0, 0, 1);

					if (from <= currEnd)
						throw new ServerProblemException("Chunk of data returned by the server has a bad date range.");
		
					DateTime to = currEnd;
					// Removal covers [to, to + 1 s). For a chunk ending at 10:00:05, stored ticks
					// from 10:00:05 up to but not including 10:00:06 are dropped from the front
					// one at a time, stopping at the first tick outside that window.
					DateTime toEx = new DateTime(to.Ticks + TimeSpan.TicksPerSecond);
					while (true)
					{
						if (mySeries.myStrategy.BarsCount == 0)
							break;

						DateTime oldStart1= mySeries.myStrategy.FirstElementDateTime();
						if (!(to <= oldStart1 && oldStart1 < toEx))
							break;

						mySeries.myStrategy.RemoveBarsRange(0, 1);
					}
				}

				AddFakeMilliseconds(myNewBars);
				// Equal counts mean the chunk added no more ticks than it displaced. The source is
				// then marked exhausted, so Expand stops asking for the same range.
				if(oldBarsLen == mySeries.myStrategy.BarsCount + myNewBars.Count)
					mySeries.isMyDataSourceExhausted = true;
				MergeTimeSeriesData();
				myTimelineChanged = true;
			}

			/// <summary>
			/// Gives ticks that share a whole second distinct, increasing times: each such tick
			/// becomes the previous tick's time plus 100 ns. Example: three ticks at 10:00:05
			/// become 10:00:05, +100 ns and +200 ns, since each compares with the already adjusted
			/// previous tick. The list is refilled from the array only when something changed.
			/// </summary>
			private void AddFakeMilliseconds(ArrayList bars)
			{
				bool madeChanges = false;

				Tick[] ticks = (Tick[])bars.ToArray(typeof(Tick)); 
				for(int i = 1; i < ticks.Length; i++)
				{
					Tick prev = ticks[i - 1];
					DateTime prevDt = prev.GetDateTime();
					if(prevDt.Ticks / TimeSpan.TicksPerSecond == ticks[i].GetDateTime().Ticks / TimeSpan.TicksPerSecond)
					{
					 	ticks[i].SetDateTime(new DateTime(prev.GetDateTime().Ticks + 1));
						madeChanges = true;
					}
				}

				if(madeChanges)
				{
					bars.Clear();
					bars.AddRange(ticks);
				}
			}
		}

		/// <summary>
		/// Same merge rules as the tick task, applied to bid/ask/trade records.
		/// </summary>
		private class	BateDataBarsAndSecondaryDataTask: DataBarsAndSecondaryDataTask
		{
			public	BateDataBarsAndSecondaryDataTask(QuantumSeries series, ArrayList bars, TimeSpan TZOffset, string shortName, string longName, FormatDefinition formatDef, bool initialRequest, double multiplier, Date lastHistoricDbDate, OHLCVOi lastBar)
				: base(series, bars, TZOffset, shortName, longName, formatDef, initialRequest, multiplier, lastHistoricDbDate, lastBar)
			{
			}

			/// <summary>
			/// Initial responses replace the stored records. Later chunks drop the stored records
			/// in the chunk's last second before prepending, and mark the source exhausted when
			/// nothing beyond those records was added.
			/// </summary>
			protected override void ConsumeTimeSeriesData()
			{
				if(myIsInitialRequest)
				{
					AddFakeMilliseconds(myNewBars);
					MergeTimeSeriesData();
					myTimelineChanged = true;
					return;
				}

				int oldBarsLen = mySeries.myStrategy.BarsCount;
				myTimelineChanged = (myNewBars.Count != 0);

				if (myNewBars.Count != 0 && mySeries.myStrategy.BarsCount != 0)
				{
					DateTime currEnd = ((SeriesElement)myNewBars[myNewBars.Count - 1]).GetDateTime();
					//Remove all duplicating ticks from the existent ts.
					DateTime oldStart = mySeries.myStrategy.FirstElementDateTime();
					DateTime from = oldStart;
					from -= new TimeSpan(from.Ticks % TimeSpan.TicksPerSecond);
					from += new TimeSpan(0, 0, 1);

					if (from <= currEnd)
						throw new ServerProblemException("Chunk of data returned by the server has a bad date range.");
		
					DateTime to = currEnd;
					DateTime toEx = new DateTime(to.Ticks + TimeSpan.TicksPerSecond);
					while (true)
					{
						if (mySeries.myStrategy.BarsCount == 0)
							break;

						DateTime oldStart1= mySeries.myStrategy.FirstElementDateTime();
						if (!(to <= oldStart1 && oldStart1 < toEx))
							break;

						mySeries.myStrategy.RemoveBarsRange(0, 1);
					}
				}

				AddFakeMilliseconds(myNewBars);
				if(oldBarsLen == mySeries.myStrategy.BarsCount + myNewBars.Count)
					mySeries.isMyDataSourceExhausted = true;
				MergeTimeSeriesData();
				myTimelineChanged = true;
			}

			/// <summary>
			/// Same spreading as for ticks: records within one second are placed 100 ns apart,
			/// which keeps the strictly ascending order the finder relies on.
			/// </summary>
			private void AddFakeMilliseconds(ArrayList bars)
			{
				bool madeChanges = false;
				BATE[] bates = (BATE[])bars.ToArray(typeof(BATE)); 
				for(int i = 1; i < bates.Length; i++)
				{
					BATE prev = bates[i - 1];
					DateTime prevDt = prev.GetDateTime();
					if(prevDt.Ticks / TimeSpan.TicksPerSecond == bates[i].GetDateTime().Ticks / TimeSpan.TicksPerSecond)
					{
						bates[i].SetDateTime(new DateTime(prev.GetDateTime().Ticks + 1));
						madeChanges = true;
					}
				}

				if(madeChanges)
				{
					bars.Clear();
					bars.AddRange(bates);
				}
			}
		}

		/// <summary>
		/// An intraday chunk may end exactly on the oldest stored bar's time; that one duplicate is
		/// dropped from the chunk, while any later end is a server problem.
		/// </summary>
		private class	IntradayDataBarsAndSecondaryDataTask: DataBarsAndSecondaryDataTask
		{
			public	IntradayDataBarsAndSecondaryDataTask(QuantumSeries series, ArrayList bars, TimeSpan TZOffset, string shortName, string longName, FormatDefinition formatDef, bool initialRequest, double multiplier, Date lastHistoricDbDate, OHLCVOi lastBar)
				: base(series, bars, TZOffset, shortName, longName, formatDef, initialRequest, multiplier, lastHistoricDbDate, lastBar)
			{
			}

			protected override void ConsumeTimeSeriesData()
			{
				if(myIsInitialRequest)
				{
					MergeTimeSeriesData();
					myTimelineChanged = true;
					return;
				}

				if(myNewBars.Count != 0 && mySeries.myStrategy.BarsCount != 0)
				{
					DateTime currEnd = ((SeriesElement)myNewBars[myNewBars.Count - 1]).GetDateTime();
					DateTime oldStart = mySeries.myStrategy.FirstElementDateTime();
					if(oldStart < currEnd)
						throw new ServerProblemException("Chunk of data returned by the server has a bad date range.");
					if(oldStart == currEnd)
						myNewBars.RemoveAt(myNewBars.Count - 1);
				}

				MergeTimeSeriesData();
			}
		}

		/// <summary>
		/// Stores trades as ticks with a price and an optional size. Server times are whole
		/// seconds, and ties are broken with 100-nanosecond offsets, so the collection stays
		/// strictly ascending. It uses hours for time-zone shifts and request dates, and reads no
		/// volume or open interest by default.
		/// </summary>
		private class TickAggregationStrategy : AggregationStrategyImpl, TickTraverserDataSupplier
		{
			private MyBarsFinder myBarsFinder;
			private TickCollection myTicks = new TickCollection(256);

			public TickAggregationStrategy(QuantumSeries series)
				: base(series, true, false)
			{
				myBarsFinder = new MyBarsFinder(this);
			}

			public TickCollection Ticks
			{
				get
				{
					return myTicks;
				}
			}

			public override int BarsCount
			{
				get
				{
					return myTicks.Length;
				}
			}

			public override void ClearBars()
			{
				myTicks.Clear();
			}

			public override QuantumSeriesCollection SeriesCollection
			{
				get
				{
					return myTicks;
				}
			}

			public override DateTime FirstElementDateTime()
			{
				return myTicks.GetTimeFor(0);
			}

			public override DateTime LastElementDateTime()
			{
				return myTicks.GetTimeFor(myTicks.Length - 1);
			}

			public override SeriesElement LastElement()
			{
				return myTicks[myTicks.Length - 1];
			}

			public override DateTime GetDateTimeFor(int pos)
			{
				return myTicks.GetTimeFor(pos);
			}

			/// <summary>
			/// Addresses the combined timeline: positions before the last stored tick come from
			/// storage, the rest from additionalElements. Example with 5 stored ticks and 1
			/// additional element: positions 0 to 3 are stored, and position 4 is
			/// additionalElements[0]. With nothing stored, pos indexes additionalElements directly.
			/// </summary>
			public override DateTime GetDateTimeFor(int pos, SeriesElement[] additionalElements)
			{
				if(myTicks.Length == 0)
				{
					return additionalElements[pos].GetDateTime();
				}
				else
				{
					if(pos < myTicks.Length - 1)
						return myTicks.GetTimeFor(pos);
					else
						return additionalElements[pos - (myTicks.Length - 1)].GetDateTime();
				}
			}

			/// <summary>
			/// Same position split as GetDateTimeFor, returning the price; the additional elements
			/// must be Tick objects.
			/// </summary>
			public double GetPriceFor(int pos, SeriesElement[] additionalElements)
			{
				if(myTicks.Length == 0)
				{
					return ((Tick)additionalElements[pos]).GetPrice();
				}
				else
				{
					if(pos < myTicks.Length - 1)
						return myTicks.GetPriceFor(pos);
					else
						return ((Tick)additionalElements[pos - (myTicks.Length - 1)]).GetPrice();
				}
			}

			public int GetVolumeFor(int pos, SeriesElement[] additionalElements)
			{
				if(myTicks.Length == 0)
				{
					return ((Tick)additionalElements[pos]).GetVolume();
				}
				else
				{
					if(pos < myTicks.Length - 1)
						return myTicks.GetVolumeFor(pos);
					else
						return ((Tick)additionalElements[pos - (myTicks.Length - 1)]).GetVolume();
				}
			}

			public override void InsertBarsFront(ArrayList bars)
			{
				myTicks.InsertTicksFront((Tick[])bars.ToArray(typeof(Tick)));
			}

			public override void RemoveBarsRange(int start, int count)
			{
				myTicks.RemoveTicksRange(start, count);
			}

			/// <summary>
			/// Tick time iteration walks the stored ticks through TickTraverser and carries the
			/// series' iterator version.
			/// </summary>
			public override TimeIterator NewTimeIterator(DateTime dt)
			{
				return new SimulatedTimeIterator(dt, new TickTraverser(this), mySeries.myIteratorVersion);
			}

			public int GetBarCount()
			{
				return myTicks.Length;
			}

			public DateTime GetDateTimeOf(int bar)
			{
				return myTicks[bar].GetDateTime();
			}

			/// <summary>
			/// Bar 0 is reported as 1, because QuantumSeries.Touch treats a stored index of 0 as
			/// nothing touched yet.
			/// </summary>
			public void Touch(int bar)
			{
				mySeries.Touch(bar == 0 ? 1 : bar);
			}

			/// <summary>
			/// Only new trades with both a price and a time produce a tick. Refreshes and undefined
			/// prices are ignored, and a missing size becomes Int32.MinValue.
			/// </summary>
			public override void OnUpdate(IDictionary update, bool isRefresh)
			{
				if (isRefresh)
					return;

				if (!update.Contains(StandardRecordFields.LAST) || !update.Contains(StandardRecordFields.LAST_TIME))
					return;

				double last = (double)(Price)update[StandardRecordFields.LAST];
				DateTime time = (DateTime)update[StandardRecordFields.LAST_TIME];
				if(Value.IsUndefined(last))
					return;

				int tickSize = (!update.Contains(StandardRecordFields.TRADE_SIZE)) ? int.MinValue 
					: (int)update[StandardRecordFields.TRADE_SIZE];
				OnChartTick(time, last, tickSize);
			}

			/// <summary>
			/// Shifts every stored time by prev - nw. Example: a move from an offset of +1 h to +2
			/// h puts each tick one hour earlier.
			/// </summary>
			protected override void AdjustTimeSeriesDataAfterTimeZoneChange(TimeSpan prev, TimeSpan nw)
			{
				for(int i = 0; i < myTicks.Length; i++)
					myTicks.OffsetTimeFor(i, prev - nw);
			}

			/// <summary>
			/// Binary search over the stored ticks only. It returns -1 when every tick is later
			/// than d, which OnCorrection relies on.
			/// </summary>
			public override int FindBarPositionSmallerThanOrEqualToInMyBars(DateTime d)
			{
				myBarsFinder.SetTarget(d);
				return myBarsFinder.Find(0, myTicks.Length - 1);
			}

			/// <summary>
			/// Corrections earlier than every stored tick are ignored. When a stored tick lies
			/// exactly at the correction time, all ticks in that second are deleted and the trades
			/// take their place; otherwise the trades go right after the last earlier tick. Trades
			/// are spaced 100 ns apart from the correction time and carry no size.
			/// </summary>
			public override void OnCorrection(QuantumCorrection correction)
			{
				DateTime time = correction.GetTime();
				int pos = FindBarPositionSmallerThanOrEqualToInMyBars(time);
				if (pos == -1)
					return;

				// An exact hit replaces the stored ticks of that second; otherwise pos++ inserts
				// right after the last earlier tick.
				if (GetTickAt(pos).GetDateTime() == time)
					DeleteAllTicksWithinASecond(time, pos);
				else
					pos++;

				int[] trades = correction.GetTrades();
				for (int i = 0; i < trades.Length; i++)
				{
					DateTime tickTime = time + new TimeSpan(i);
					double price = OHLCVOi.ConvertMDSPrice(trades[i], mySeries.myMultiplier);
					int volume = Int32.MinValue;
					myTicks.InsertTick(pos + i, Tick.Create(tickTime, price, volume));
				}

				// Observers redraw a four-minute window around the correction; the last-time
				// notice follows because the tail may have changed.
				mySeries.NotifyObserversOfTimelineChange(time - TimeSpan.FromMinutes(2), time + TimeSpan.FromMinutes(2));
				mySeries.NotifyObserversOfLastTimeChange();
			}

			/// <summary>
			/// Sends this aggregation's unsubscribe notice through the tracker.
			/// </summary>
			public override void Unsubscribe()
			{
				mySeries.myTracker.Notify("&u=n&a=t");
			}

			public override void OnDailyUpdate(DateTime day, int open, int high, int low, int close, int volume, int openInterest)
			{
			}

			private Tick GetTickAt(int pos)
			{
				return myTicks[pos];
			}

			/// <summary>
			/// Appends a live trade, whose time must be a whole second. A trade from a second
			/// earlier than the last stored tick's second is traced and dropped; one in the same
			/// second goes 100 ns after the last tick. The timeline notice starts at the previous
			/// tick, or two minutes before the first tick.
			/// </summary>
			private void OnChartTick(DateTime time, double val, int volume)
			{
				if (time.Millisecond != 0)
					throw new ServerProblemException("Received tick does not fall on a second boundary.");

				DateTime tickTime = time;
				if (myTicks.Length != 0)
				{
					Tick last = myTicks[myTicks.Length - 1];
					DateTime lastSecond = last.GetDateTime();
					lastSecond -= new TimeSpan(lastSecond.Ticks % TimeSpan.TicksPerSecond);
					if (lastSecond > tickTime)
					{
						Trace.WriteLine("Wrong tick time: " + lastSecond + " > " + tickTime + " for " + mySeries.myTracker.GetSymbolName().ToString());
						return;
					}
					if (lastSecond == tickTime)
					{
						// Same-second trades are chained, each placed 100 ns after the previous
						// stored tick rather than after the second boundary.
						tickTime = last.GetDateTime();
						tickTime += new TimeSpan(1);
					}
				}

				myTicks.AppendTick(Tick.Create(tickTime, val, volume));
				if (myTicks.Length >= 2)
				{
					DateTime prevTime = myTicks[myTicks.Length - 2].GetDateTime();
					mySeries.NotifyObserversOfTimelineChange(prevTime, DateTime.MaxValue);
				}
				else
				{
					mySeries.NotifyObserversOfTimelineChange(tickTime - TimeSpan.FromMinutes(2), DateTime.MaxValue);
				}
				mySeries.NotifyObserversOfLastTimeChange();
			}

			/// <summary>
			/// Ticks may still share times here, so the order check is non-strict; the task spreads
			/// them apart later.
			/// </summary>
			protected override void AddDataBarsAndSecondaryDataTask(QueryTasksCollection tasks, ArrayList newBars, TimeSpan newTimeZoneOffset,  string newShortName, string newLongName, FormatDefinition newFormatDef, bool initialRequest, double multiplier, Date lastHistoricDbDate, OHLCVOi lastBar)
			{
				DateTime[] outOfOrderPair = QuantumSeries.IsAscending(newBars, false);
				if(outOfOrderPair != null)
					throw new	ServerProblemException("The following ticks are not in ascending order: " + outOfOrderPair[0] + " >= " + outOfOrderPair[1]);

				tasks.AddTask(new	TickDataBarsAndSecondaryDataTask(
					mySeries, 
					newBars,
					newTimeZoneOffset, 
					newShortName,
					newLongName,
					newFormatDef,
					initialRequest,
					multiplier,
					lastHistoricDbDate,
					lastBar)
					);
			}

			/// <summary>
			/// With no stored ticks it asks for the latest numBars ticks. Otherwise the request is
			/// dated by the oldest stored tick, as M/D/Y:h:m:s without zero padding. An initial
			/// request begins there; a follow-up asks for numBars ticks ending there, which the
			/// task then merges in front.
			/// </summary>
			protected override String GetRequestURL(bool initialRequest, int numBars)
			{
				String symbol = mySeries.myTracker.GetSymbolName().ToString();
				String encoded = CharEncoder.EncodeSpecialCharacters(symbol);

				if (myTicks.Length == 0) //The initial request. 
				{
					return ComposeRequest(encoded, "t&o=d", numBars);
				}

				DateTime date = myTicks[0].GetDateTime();
				String d = date.Month.ToString() + '/' + date.Day.ToString() 
					+ '/' + date.Year.ToString() + ':' + date.Hour
					+ ':' + date.Minute + ":" + date.Second;
				if (initialRequest) 
				{
					return ComposeRequest(encoded, "t", d + "&o=d", 'b', numBars); 
				}
				else
				{
					return ComposeRequest(encoded, "t", d, 'e', numBars); 
				}
			}

			protected override void CheckTimeSeriesData(ArrayList bars)
			{
			}

			/// <summary>
			/// Tick layout: one scaled price, plus a size from protocol version 3 on; earlier
			/// versions leave the size undefined.
			/// </summary>
			protected override object ParseSeriesElement(int protocolVersion, BinaryReader inStream, double multiplier, DateTime dt)
			{
				double price = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
				int volume = protocolVersion >= 3 ? OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream)) : Int32.MinValue;
				return Tick.Create(dt, price, volume);
			}

			/// <summary>
			/// Removes ticks from pos onward while they lie in [time, time + 1 s); pos stays fixed
			/// because each removal shifts the next tick into it.
			/// </summary>
			private void DeleteAllTicksWithinASecond(DateTime time, int pos)
			{
				DateTime end = time + TimeSpan.FromSeconds(1);
				while (pos < myTicks.Length)
				{
					DateTime t = myTicks[pos].GetDateTime();
					if (!(time <= t && t < end))
						break;

					myTicks.RemoveTick(pos);
				}
			}

			/// <summary>
			/// Probe for FindSmallerOrEqual over the stored ticks alone, without additional
			/// elements.
			/// </summary>
			private class MyBarsFinder: FindSmallerOrEqual
			{
				private DateTime myTarget;
				private TickAggregationStrategy myStrategy;

				public	MyBarsFinder(TickAggregationStrategy strategy)
				{
					myStrategy = strategy;
				}

				protected override ComparisonResult CompareElementAt(int pos)
				{
					DateTime d = myStrategy.Ticks[pos].GetDateTime();
					if (d < myTarget)
						return ComparisonResult.Left;
					if (d > myTarget)
						return ComparisonResult.Right;

					return ComparisonResult.Exact;
				}

				public void SetTarget(DateTime target)
				{
					myTarget = target;
				}
			}
		}

		/// <summary>
		/// Stores bid, ask and trade records (BATE) with a value, flags and size, using the tick
		/// strategy's whole-second and 100-nanosecond tie rules so the records stay strictly
		/// ascending.
		/// </summary>
		private class BateAggregationStrategy : AggregationStrategyImpl, TickTraverserDataSupplier
		{
			private MyBarsFinder myBarsFinder;
			private BateCollection myBates = new BateCollection(256);

			public BateAggregationStrategy(QuantumSeries series)
				: base(series, true, false)
			{
				myBarsFinder = new MyBarsFinder(this);
			}

			public BateCollection Bates
			{
				get
				{
					return myBates;
				}
			}

			public override int BarsCount
			{
				get
				{
					return myBates.Length;
				}
			}

			public override void ClearBars()
			{
				myBates.Clear();
			}

			public override QuantumSeriesCollection SeriesCollection
			{
				get
				{
					return myBates;
				}
			}

			public override DateTime FirstElementDateTime()
			{
				return myBates.GetTimeFor(0);
			}

			public override DateTime LastElementDateTime()
			{
				return myBates.GetTimeFor(myBates.Length - 1);
			}

			public override SeriesElement LastElement()
			{
				return myBates[myBates.Length - 1];
			}

			public override DateTime GetDateTimeFor(int pos)
			{
				return myBates.GetTimeFor(pos);
			}

			public override DateTime GetDateTimeFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBates.Length == 0)
				{
					return additionalElements[pos].GetDateTime();
				}
				else
				{
					if(pos < myBates.Length - 1)
						return myBates.GetTimeFor(pos);
					else
						return additionalElements[pos - (myBates.Length - 1)].GetDateTime();
				}
			}

			/// <summary>
			/// Same combined-timeline split as GetDateTimeFor, returning the record kind; the
			/// additional elements must be BATE objects.
			/// </summary>
			public BidAskSettleOrTrade GetBidAskOrTradeFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBates.Length == 0)
				{
					return ((BATE)additionalElements[pos]).GetBidAskOrTrade();
				}
				else
				{
					if(pos < myBates.Length - 1)
						return myBates.GetBidAskOrTradeFor(pos);
					else
						return ((BATE)additionalElements[pos - (myBates.Length - 1)]).GetBidAskOrTrade();
				}
			}

			public BidAskSettleOrTradeFlags GetFlagsFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBates.Length == 0)
				{
					return ((BATE)additionalElements[pos]).GetFlags();
				}
				else
				{
					if(pos < myBates.Length - 1)
						return myBates.GetFlagsFor(pos);
					else
						return ((BATE)additionalElements[pos - (myBates.Length - 1)]).GetFlags();
				}
			}

			public double GetValueFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBates.Length == 0)
				{
					return ((BATE)additionalElements[pos]).GetValue();
				}
				else
				{
					if(pos < myBates.Length - 1)
						return myBates.GetValueFor(pos);
					else
						return ((BATE)additionalElements[pos - (myBates.Length - 1)]).GetValue();
				}
			}

			public int GetVolumeFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBates.Length == 0)
				{
					return ((BATE)additionalElements[pos]).GetVolume();
				}
				else
				{
					if(pos < myBates.Length - 1)
						return myBates.GetVolumeFor(pos);
					else
						return ((BATE)additionalElements[pos - (myBates.Length - 1)]).GetVolume();
				}
			}

			public override void InsertBarsFront(ArrayList bars)
			{
				myBates.InsertBatesFront((BATE[])bars.ToArray(typeof(BATE)));
			}

			public override void RemoveBarsRange(int start, int count)
			{
				myBates.RemoveBatesRange(start, count);
			}

			public override TimeIterator NewTimeIterator(DateTime dt)
			{
				return new SimulatedTimeIterator(dt, new TickTraverser(this), mySeries.myIteratorVersion);
			}

			public int GetBarCount()
			{
				return myBates.Length;
			}

			public DateTime GetDateTimeOf(int bar)
			{
				return myBates[bar].GetDateTime();
			}

			public void Touch(int bar)
			{
				mySeries.Touch(bar == 0 ? 1 : bar);
			}

			protected override void AdjustTimeSeriesDataAfterTimeZoneChange(TimeSpan prev, TimeSpan nw)
			{
				for(int i = 0; i < myBates.Length; i++)
					myBates.OffsetTimeFor(i, prev - nw);
			}

			/// <summary>
			/// One update can append up to three records, in the order bid, ask, trade. Bid and ask
			/// use the data stream time and get flags 2 and 4. The trade uses the last-trade time
			/// and gets 1, or 8 when bit 1 of the condition field is set. Bit 0 of the condition
			/// adds 512 to every record's flags. Refreshes are ignored.
			/// </summary>
			public override void OnUpdate(IDictionary update, bool isRefresh)
			{
				if (isRefresh)
					return;

				int condition = update.Contains(StandardRecordFields.CONDITION_FLAG) ? (int)update[StandardRecordFields.CONDITION_FLAG] : 0;
				int extraFlags = (condition & 1) != 0 ? 512 : 0;
				int tickSize = update.Contains(StandardRecordFields.TRADE_SIZE) ? (int)update[StandardRecordFields.TRADE_SIZE] : int.MinValue;

				if (update.Contains(StandardRecordFields.BID) && update.Contains(StandardRecordFields.DATA_STREAM_TIME))
				{
					double bid = (double)(Price)update[StandardRecordFields.BID];
					DateTime time = (DateTime)update[StandardRecordFields.DATA_STREAM_TIME];
					OnNewTick(time, bid, 2 | extraFlags, tickSize);
				}

				if (update.Contains(StandardRecordFields.ASK) && update.Contains(StandardRecordFields.DATA_STREAM_TIME))
				{
					double ask = (double)(Price)update[StandardRecordFields.ASK];
					DateTime time = (DateTime)update[StandardRecordFields.DATA_STREAM_TIME];
					OnNewTick(time, ask, 4 | extraFlags, tickSize);
				}

				if (update.Contains(StandardRecordFields.LAST) && update.Contains(StandardRecordFields.LAST_TIME))
				{
					double last = (double)(Price)update[StandardRecordFields.LAST];
					DateTime time = (DateTime)update[StandardRecordFields.LAST_TIME];
					int kind = (condition & 2) == 0 ? 1 : 8;
					OnNewTick(time, last, kind | extraFlags, tickSize);
				}
			}

			/// <summary>
			/// Undefined values or times are skipped, and the time must be a whole second. A record
			/// from a second earlier than the last one's is traced and dropped; one in the same
			/// second goes 100 ns after the last record. Each append announces a timeline change
			/// starting two minutes before the record.
			/// </summary>
			private void OnNewTick(DateTime time, double val, int flags, int volume)
			{
				if (Value.IsUndefined(val) || Value.IsUndefined(time))
					return;

				if (time.Millisecond != 0)
					throw new ServerProblemException("Received tick does not fall on a second boundary.");

				DateTime tickTime = time;
				if (myBates.Length != 0)
				{
					DateTime lastSecond = LastElementDateTime();
					lastSecond -= new TimeSpan(lastSecond.Ticks % TimeSpan.TicksPerSecond);
					if (lastSecond > tickTime)
					{
						Trace.WriteLine("Wrong BATE tick time: " + lastSecond + " > " + tickTime + " for " + mySeries.myTracker.GetSymbolName().ToString());
						return;
					}
					if (lastSecond == tickTime)
					{
						tickTime = LastElementDateTime();
						tickTime += new TimeSpan(1);
					}
				}

				myBates.AppendBate(BATE.Create(tickTime, val, flags, volume));
				mySeries.NotifyObserversOfTimelineChange(tickTime - TimeSpan.FromMinutes(2), DateTime.MaxValue);
				mySeries.NotifyObserversOfLastTimeChange();
			}

			public override int FindBarPositionSmallerThanOrEqualToInMyBars(DateTime d)
			{
				myBarsFinder.SetTarget(d);
				return myBarsFinder.Find(0, myBates.Length - 1);
			}

			/// <summary>
			/// Works like the tick correction, but each record takes its own flags from the
			/// correction; records are spaced 100 ns apart from the correction time and carry no
			/// size.
			/// </summary>
			public override void OnCorrection(QuantumCorrection correction)
			{
				DateTime time = correction.GetTime();
				int pos = FindBarPositionSmallerThanOrEqualToInMyBars(time);
				if (pos == -1)
					return;

				if (GetBateAt(pos).GetDateTime() == time)
					DeleteAllTicksWithinASecond(time, pos);
				else
					pos++;

				QuantumCorrection.Tick[] ticks = correction.Ticks();
				for (int i = 0; i < ticks.Length; i++)
				{
					DateTime tickTime = time + new TimeSpan(i);
					double price = OHLCVOi.ConvertMDSPrice(ticks[i].Price, mySeries.myMultiplier);
					int flags = ticks[i].Flags;
					int volume = Int32.MinValue;
					myBates.InsertBate(pos + i, BATE.Create(tickTime, price, flags, volume));
				}

				mySeries.NotifyObserversOfTimelineChange(time - TimeSpan.FromMinutes(2), time + TimeSpan.FromMinutes(2));
				mySeries.NotifyObserversOfLastTimeChange();
			}

			public override void Unsubscribe()
			{
				mySeries.myTracker.Notify("&u=n&a=b");
			}

			public override void OnDailyUpdate(DateTime day, int open, int high, int low, int close, int volume, int openInterest)
			{
			}

			private BATE GetBateAt(int pos)
			{
				return myBates[pos];
			}

			protected override void AddDataBarsAndSecondaryDataTask(QueryTasksCollection tasks, ArrayList newBars, TimeSpan newTimeZoneOffset,  string newShortName, string newLongName, FormatDefinition newFormatDef, bool initialRequest, double multiplier, Date lastHistoricDbDate, OHLCVOi lastBar)
			{
				DateTime[] outOfOrderPair = QuantumSeries.IsAscending(newBars, false);
				if(outOfOrderPair != null)
					throw new	ServerProblemException("The following BATEs are not in ascending order: " + outOfOrderPair[0] + " >= " + outOfOrderPair[1]);

				tasks.AddTask(new	BateDataBarsAndSecondaryDataTask(
					mySeries, 
					newBars,
					newTimeZoneOffset, 
					newShortName,
					newLongName,
					newFormatDef,
					initialRequest,
					multiplier,
					lastHistoricDbDate,
					lastBar)
					);
			}

			/// <summary>
			/// Same request scheme as the tick strategy, with b as the aggregation code.
			/// </summary>
			protected override String GetRequestURL(bool initialRequest, int numBars)
			{
				String symbol = mySeries.myTracker.GetSymbolName().ToString();
				String encoded = CharEncoder.EncodeSpecialCharacters(symbol);

				if (myBates.Length == 0) //The initial request. 
				{
					return ComposeRequest(encoded, "b&o=d", numBars);
				}

				DateTime date = myBates[0].GetDateTime();
				String d = date.Month.ToString() + '/' + date.Day.ToString() 
					+ '/' + date.Year.ToString() + ':' + date.Hour
					+ ':' + date.Minute + ":" + date.Second;
				if (initialRequest) 
				{
					return ComposeRequest(encoded, "b", d + "&o=d", 'b', numBars); 
				}
				else
				{
					return ComposeRequest(encoded, "b", d, 'e', numBars); 
				}
			}

			protected override void CheckTimeSeriesData(ArrayList bars)
			{
			}

			/// <summary>
			/// Record layout: scaled value, flags, and a size from protocol version 3 on.
			/// </summary>
			protected override object ParseSeriesElement(int protocolVersion, BinaryReader inStream, double multiplier, DateTime dt)
			{
				double price = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
				int flags = OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream));
				int volume = protocolVersion >= 3 ? OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream)) : Int32.MinValue;
				return BATE.Create(dt, price, flags, volume);
			}

			private void DeleteAllTicksWithinASecond(DateTime time, int pos)
			{
				DateTime end = time + TimeSpan.FromSeconds(1);
				while (pos < myBates.Length)
				{
					DateTime t = myBates[pos].GetDateTime();
					if (!(time <= t && t < end))
						break;

					myBates.RemoveBate(pos);
				}
			}

			private class MyBarsFinder: FindSmallerOrEqual
			{
				private DateTime myTarget;
				private BateAggregationStrategy myStrategy;

				public	MyBarsFinder(BateAggregationStrategy strategy)
				{
					myStrategy = strategy;
				}

				protected override ComparisonResult CompareElementAt(int pos)
				{
					DateTime d = myStrategy.Bates[pos].GetDateTime();
					if (d < myTarget)
						return ComparisonResult.Left;
					if (d > myTarget)
						return ComparisonResult.Right;

					return ComparisonResult.Exact;
				}

				public void SetTarget(DateTime target)
				{
					myTarget = target;
				}
			}
		}

		/// <summary>
		/// Applies a downloaded calendar to the strategy's calendar object in place, so traversers
		/// built from that object see the new holidays. A difference is reported as a timeline
		/// change only.
		/// </summary>
		private class HolidaysQueryTask : QueryTask
		{
			private MyHolidays myHolidays;
			private MyHolidays myDownloadedHolidays;

			public HolidaysQueryTask(MyHolidays holidays, MyHolidays downloadedHolidays)
			{
				myHolidays = holidays;
				myDownloadedHolidays = downloadedHolidays;
			}

			public QueryTaskResult DoTask()
			{
				if (!myHolidays.Equals(myDownloadedHolidays))
				{
					myHolidays.SetTo(myDownloadedHolidays);
					return new QueryTaskResult(true, false);
				}
				return new QueryTaskResult(false, false);
			}
		}

		/// <summary>
		/// Common storage and update logic for bars of a day or longer. Stored bars come from
		/// history; today's and the previous day's live bars live on the series as
		/// myCurrentDailyBar and myPreviousDailyBar. Each subclass's GetInstrumentBasedBars folds
		/// them into the combined timeline, and subclasses decide which bar a day belongs to and
		/// how a finished day is merged.
		/// </summary>
		private abstract class DailyWeeklyMonthlyAggregationStrategyBase: AggregationStrategyImpl
		{
			protected abstract void MergeDailyUpdate(OHLCVOi day);
			protected abstract bool DoesDaymapChangeMatter();
			protected abstract DateTime GetBarToWhichDayBelongs(DateTime day);

			/// <summary>
			/// Reads and discards the four ints of the previous daily bar block.
			/// </summary>
			protected override void ParsePrevDailyBarInfo(int protocolVersion, BinaryReader inStream)
			{
				for(int i = 0; i < 4; i++)
					QuantumReader.ReadInt32(inStream);
			}

			protected OHLCVOiCollection myBars = new OHLCVOiCollection(256);

			public OHLCVOiCollection Bars
			{
				get
				{
					return myBars;
				}
			}

			private MyHolidays	myHolidays = new MyHolidays();
			private DalleZo.Avalanche.TimeSeriesSuite.CanonicalSession[] myTradingSessions = DEFAULT_TRADING_SESSIONS;
			/// <summary>
			/// Starts as Monday to Friday and is replaced by the day map derived from the first
			/// response's last session.
			/// </summary>
			private int myDayMap = DayMap.GetDaysAsBits(System.DayOfWeek.Monday, System.DayOfWeek.Friday);

			protected DailyWeeklyMonthlyAggregationStrategyBase(QuantumSeries series)
				: base(series, false, true)
			{
				myBarsFinder = new MyBarsFinder(this);
			}
		
			/// <summary>
			/// Applies a new day map when it differs; it reports a timeline change only when the
			/// subclass says the day map affects its bars.
			/// </summary>
			private class DayMapSettingTask : QueryTask
			{
				private DailyWeeklyMonthlyAggregationStrategyBase outer;
				private int newDayMap;

				public DayMapSettingTask(DailyWeeklyMonthlyAggregationStrategyBase outer, int newDayMap)
				{
					this.outer =  outer;
					this.newDayMap = newDayMap;
				}

				public QueryTaskResult DoTask()
				{
					if (outer.myDayMap != newDayMap)
					{
						outer.myDayMap = newDayMap;
						return new QueryTaskResult(outer.DoesDaymapChangeMatter(), false);
					}
					return new QueryTaskResult(false, false);
				}
			}

			/// <summary>
			/// Installs the parsed sessions and always reports a timeline change.
			/// </summary>
			private class TradingSessionsSettingTask : QueryTask
			{
				private CanonicalSession[] canonicalSessions;
				private DailyWeeklyMonthlyAggregationStrategyBase myOuter;

				public TradingSessionsSettingTask(DailyWeeklyMonthlyAggregationStrategyBase outer, DalleZo.Avalanche.TimeSeriesSuite.CanonicalSession[] cs)
				{
					myOuter = outer;
					canonicalSessions = cs;
				}

				public QueryTaskResult DoTask()
				{
					myOuter.myTradingSessions = canonicalSessions;
					return new QueryTaskResult(true, false);
				}
			}

			/// <summary>
			/// Sessions are parsed only while DEFAULT_TRADING_SESSIONS is still installed, compared
			/// by reference. Once TradingSessionsSettingTask has replaced it, later responses have
			/// their session triples read and discarded. Holidays are read every time.
			/// </summary>
			protected override CanonicalSession[] ParseHeader(int protocolVersion, BinaryReader inStream, QueryTasksCollection tasks, TimeSpan timeZoneOffset)
			{
				if (myTradingSessions == DEFAULT_TRADING_SESSIONS)
				{
					int cnt = QuantumReader.ReadInt32(inStream);
					DalleZo.Avalanche.TimeSeriesSuite.TradingSession[] sessions = new DalleZo.Avalanche.TimeSeriesSuite.TradingSession[cnt];
					for (int i = 0; i < cnt; ++i)
					{
						int days = QuantumReader.ReadInt32(inStream);
						int open = QuantumReader.ReadInt32(inStream);
						int close = QuantumReader.ReadInt32(inStream);
						sessions[i] = new DalleZo.Avalanche.TimeSeriesSuite.TradingSession(days, open, close);
						// A session that closes earlier than it opens, other than at 0, ends on
						// the next day, so its day bits shift up by one, with bit 7 wrapping to
						// bit 0. Example: days with only bit 6 set becomes 0x80, which wraps to
						// 0x01.
						if (close < open && close != 0)
						{
							days <<= 1;
							if ((days & 0x80) != 0)
							{
								days = (days & 0x7F) | 0x1;
							}
						}

						if(i == cnt - 1)//Last session - we need to determine the DayMap from it.
						{
							// Only the last session's shifted day bits become the day map, and the
							// task applies it when the results run.
							int newDayMap = days;
							tasks.AddTask(new	DayMapSettingTask(this, newDayMap));
						}
					}
					DalleZo.Avalanche.TimeSeriesSuite.CanonicalSession[] cs;
					try 
					{
						// BreakDown reports overlapping sessions with ArgumentException, which
						// becomes a server problem so the whole response fails.
						cs = DalleZo.Avalanche.TimeSeriesSuite.CanonicalSession.BreakDown(sessions, timeZoneOffset);
					}
					catch (ArgumentException)
					{
						throw new ServerProblemException("Trading sessions overlap");
					}

					tasks.AddTask(new TradingSessionsSettingTask(this, cs));

					ReadHolidays(inStream, tasks);
					return cs;
				}

				// Later responses still carry the session list; its triples are skipped to reach
				// the holidays.
				int m = QuantumReader.ReadInt32(inStream);
				for(int i = 0; i < m; ++i)
				{
					inStream.ReadInt32();
					inStream.ReadInt32();
					inStream.ReadInt32();
				}
				ReadHolidays(inStream, tasks);
				return myTradingSessions;
			}

			/// <summary>
			/// The downloaded calendar is applied through a task, so it takes effect only when
			/// QueryResults runs the batch.
			/// </summary>
			private void ReadHolidays(BinaryReader inStream, QueryTasksCollection tasks)
			{
				MyHolidays downloadedHolidays = new MyHolidays(inStream);
				tasks.AddTask(new HolidaysQueryTask(myHolidays, downloadedHolidays));
			}

			protected MyHolidays GetHolidays()
			{
				return myHolidays;
			}

			protected int GetDayMap()
			{
				return myDayMap;
			}

			/// <summary>
			/// Returns DEFAULT_TRADING_SESSIONS until the first response's sessions are installed.
			/// </summary>
			public override CanonicalSession[] GetSessions()
			{
				return myTradingSessions;
			}

			public override int BarsCount
			{
				get
				{
					return myBars.Length;
				}
			}

			public override void ClearBars()
			{
				myBars.Clear();
			}

			public override QuantumSeriesCollection SeriesCollection
			{
				get
				{
					return myBars;
				}
			}

			public override DateTime FirstElementDateTime()
			{
				return myBars.GetTimeFor(0);
			}

			public override DateTime LastElementDateTime()
			{
				return myBars.GetTimeFor(myBars.Length - 1);
			}

			public override SeriesElement LastElement()
			{
				return myBars[myBars.Length - 1];
			}

			public override DateTime GetDateTimeFor(int pos)
			{
				return myBars.GetTimeFor(pos);
			}

			public override DateTime GetDateTimeFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return additionalElements[pos].GetDateTime();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetTimeFor(pos);
					else
						return additionalElements[pos - (myBars.Length - 1)].GetDateTime();
				}
			}

			/// <summary>
			/// This and the value accessors below use the same combined-timeline split as
			/// GetDateTimeFor; the additional elements must be OHLCVOi.
			/// </summary>
			public double GetOpenFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((OHLCVOi)additionalElements[pos]).GetOpen();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetOpenFor(pos);
					else
						return ((OHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetOpen();
				}
			}

			public double GetHighFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((OHLCVOi)additionalElements[pos]).GetHigh();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetHighFor(pos);
					else
						return ((OHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetHigh();
				}
			}

			public double GetLowFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((OHLCVOi)additionalElements[pos]).GetLow();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetLowFor(pos);
					else
						return ((OHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetLow();
				}
			}

			public double GetCloseFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((OHLCVOi)additionalElements[pos]).GetClose();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetCloseFor(pos);
					else
						return ((OHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetClose();
				}
			}

			public double GetHLCAvgFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((OHLCVOi)additionalElements[pos]).GetHLCAvg();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetHLCAvgFor(pos);
					else
						return ((OHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetHLCAvg();
				}
			}

			public int GetVolumeFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((OHLCVOi)additionalElements[pos]).GetVolume();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetVolumeFor(pos);
					else
						return ((OHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetVolume();
				}
			}

			public int GetOpenInterestFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((OHLCVOi)additionalElements[pos]).GetOpenInterest();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetOpenInterestFor(pos);
					else
						return ((OHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetOpenInterest();
				}
			}

			/// <summary>
			/// Folds a live update into the series' current daily bar. The last trade time, or else
			/// the data stream time, is mapped to a trading date with a one-day grace period;
			/// unmapped times and dates before the last historic day are ignored. A last price sets
			/// the close and widens high and low, while explicit high, low and open fields
			/// overwrite. Observers hear about the bar that contains the day, and about the last
			/// time only when it moved.
			/// </summary>
			public override void OnUpdate(IDictionary update, bool isRefresh)
			{
				if (update.Contains(StandardRecordFields.LAST) ||
					update.Contains(StandardRecordFields.HIGH) ||
					update.Contains(StandardRecordFields.LOW) ||
					update.Contains(StandardRecordFields.OPEN))
				{
					if (!update.Contains(StandardRecordFields.LAST_TIME) &&
						!update.Contains(StandardRecordFields.DATA_STREAM_TIME))
					{
						Trace.WriteLine("Quantum Kit: We received an update that has either open, high, low or close but no last time or data stream time. We are ignoring this update.");
						return;
					}

					DateTime t = (update.Contains(StandardRecordFields.LAST_TIME))
						? (DateTime)update[StandardRecordFields.LAST_TIME]
						: (DateTime)update[StandardRecordFields.DATA_STREAM_TIME];
					Date d = GetDateToWhichTickBelongs(t);
					if(d == Value.UndefinedDate)
						return;
					//We don't want to add ticks that tells us about the days that we already know about from the database.
					if(mySeries.myLastHistoricDbDay != Value.UndefinedDate && d < mySeries.myLastHistoricDbDay)
						return;
					DateTime nameDt = GetLastDateTime();

					// Copies taken before any change, so barsChanged can compare the old and new
					// daily bars by value.
					OHLCVOi oldPrev = mySeries.myPreviousDailyBar.IsDefined() ? OHLCVOi.CreateFrom(mySeries.myPreviousDailyBar) : OHLCVOi.CreateUndefined();
					OHLCVOi oldCur = mySeries.myCurrentDailyBar.IsDefined() ? OHLCVOi.CreateFrom(mySeries.myCurrentDailyBar) : OHLCVOi.CreateUndefined();
				
					// A defined current bar from another date becomes the previous bar, and a new
					// bar with every value undefined starts for the new date.
					if(mySeries.myCurrentDailyBar.IsDefined() && mySeries.myCurrentDailyBar.GetDateTime() != Value.ToDateTime(d))
					{
						mySeries.myPreviousDailyBar = mySeries.myCurrentDailyBar;
						mySeries.myCurrentDailyBar = OHLCVOi.Create(Value.ToDateTime(d), double.NaN, double.NaN, double.NaN, double.NaN, Int32.MinValue, Int32.MinValue);
					}
					else if(!mySeries.myCurrentDailyBar.IsDefined())
					{
						mySeries.myCurrentDailyBar = OHLCVOi.Create(Value.ToDateTime(d), double.NaN, double.NaN, double.NaN, double.NaN, Int32.MinValue, Int32.MinValue);
					}

					if (update.Contains(StandardRecordFields.LAST))
					{
						double newlast = (double)(Price)update[StandardRecordFields.LAST];
						mySeries.myCurrentDailyBar.SetClose(newlast);
						mySeries.myCurrentDailyBar.SetLow(Value.Min(newlast, mySeries.myCurrentDailyBar.GetLow()));
						mySeries.myCurrentDailyBar.SetHigh(Value.Max(newlast, mySeries.myCurrentDailyBar.GetHigh()));
					}
					if (update.Contains(StandardRecordFields.HIGH))
					{
						mySeries.myCurrentDailyBar.SetHigh((double)(Price)update[StandardRecordFields.HIGH]);
					}
					if (update.Contains(StandardRecordFields.LOW))
					{
						mySeries.myCurrentDailyBar.SetLow((double)(Price)update[StandardRecordFields.LOW]);
					}
					if (update.Contains(StandardRecordFields.OPEN))
					{
						mySeries.myCurrentDailyBar.SetOpen((double)(Price)update[StandardRecordFields.OPEN]);
					}
					// A change counts when either bar became defined or undefined, or a defined
					// bar's values differ.
					bool barsChanged = (mySeries.myCurrentDailyBar.IsDefined() != oldCur.IsDefined()) 
						|| (mySeries.myCurrentDailyBar.IsDefined() && !mySeries.myCurrentDailyBar.Equals(oldCur))
						|| (mySeries.myPreviousDailyBar.IsDefined() != oldPrev.IsDefined())
						|| (oldPrev.IsDefined() && !mySeries.myPreviousDailyBar.Equals(oldPrev));
							
					if(barsChanged)
					{
						DateTime dt = GetBarToWhichDayBelongs(Value.ToDateTime(d));
						mySeries.NotifyObservers(dt, dt);
						if(nameDt != GetLastDateTime())
						{
							mySeries.NotifyObserversOfLastTimeChange();
						}
					}
				}
			}	

			public override void OnCorrection(QuantumCorrection correction)
			{
				OnBarCorrectionImpl(correction);
			}

			public override int FindBarPositionSmallerThanOrEqualToInMyBars(DateTime d)
			{
				myBarsFinder.SetTarget(d);
				return myBarsFinder.Find(0, myBars.Length - 1);
			}

			private class MyBarsFinder: FindSmallerOrEqual
			{
				private DateTime myTarget;
				private DailyWeeklyMonthlyAggregationStrategyBase myStrategy;

				public	MyBarsFinder(DailyWeeklyMonthlyAggregationStrategyBase strategy)
				{
					myStrategy = strategy;
				}

				protected override ComparisonResult CompareElementAt(int pos)
				{
					DateTime d = myStrategy.GetDateTimeFor(pos);
					if (d < myTarget)
						return ComparisonResult.Left;
					if (d > myTarget)
						return ComparisonResult.Right;

					return ComparisonResult.Exact;
				}

				public void SetTarget(DateTime target)
				{
					myTarget = target;
				}
			}

			private readonly MyBarsFinder myBarsFinder;

			/// <summary>
			/// Corrections earlier than every stored bar are ignored. With no bar at the exact
			/// time, a non-cancelling correction inserts a new bar after the last earlier bar. With
			/// an exact match, type 0 removes the bar, and any other type overwrites only the
			/// fields the correction defines.
			/// </summary>
			private void OnBarCorrectionImpl(QuantumCorrection correction)
			{
				int pos = FindBarPositionSmallerThanOrEqualToInMyBars(correction.GetTime());
				if (pos == -1)
					return;

				OHLCVOi bar = myBars[pos];
				// No exact match: the correction time lies after myBars[pos] and before the next
				// stored bar, so the new bar goes at pos + 1.
				if (bar.GetDateTime() != correction.GetTime())
				{
					//Insert correction bar after the bar but only in the case that it is not
					//a canceling correction.
					if (correction.GetCorrectionType() != 0)
					{
						OHLCVOi newbar = 
							OHLCVOi.Create(correction.GetTime(), 
							OHLCVOi.ConvertMDSPrice(correction.Open(), mySeries.myMultiplier),
							OHLCVOi.ConvertMDSPrice(correction.High(), mySeries.myMultiplier),
							OHLCVOi.ConvertMDSPrice(correction.Low(), mySeries.myMultiplier),
							OHLCVOi.ConvertMDSPrice(correction.Close(), mySeries.myMultiplier),
							OHLCVOi.ConvertMDSInt(correction.Volume()),
							OHLCVOi.ConvertMDSInt(correction.OpenInt())
							);
	
						myBars.InsertOHLCVOi(pos + 1, newbar);
						mySeries.NotifyObservers(correction.GetTime(), DateTime.MaxValue);
						mySeries.NotifyObserversOfLastTimeChange();
					}
				}
				else
				{
					if (correction.GetCorrectionType() != 0)
					{
						//Change fields of the existing bar.
						double open = OHLCVOi.ConvertMDSPrice(correction.Open(), mySeries.myMultiplier);
						if(Value.IsDefined(open))	bar.SetOpen(open);
						double high = OHLCVOi.ConvertMDSPrice(correction.High(), mySeries.myMultiplier);
						if(Value.IsDefined(high))	bar.SetHigh(high);
						double low = OHLCVOi.ConvertMDSPrice(correction.Low(), mySeries.myMultiplier);
						if(Value.IsDefined(low))	bar.SetLow(low);
						double close = OHLCVOi.ConvertMDSPrice(correction.Close(), mySeries.myMultiplier);
						if(Value.IsDefined(close))	bar.SetClose(close);
						int volume = OHLCVOi.ConvertMDSInt(correction.Volume());
						if (Value.IsDefined(volume))	bar.SetVolume(volume);
						int oi = OHLCVOi.ConvertMDSInt(correction.OpenInt());
						if (Value.IsDefined(oi))	bar.SetOpenInterest(oi);

						myBars.ReplaceOHLCVOi(pos, bar);
					}
					else
					{
						//Remove the existing bar.
						myBars.RemoveOHLCVOi(pos);
					}

					mySeries.NotifyObservers(correction.GetTime(), correction.GetTime());
					mySeries.NotifyObserversOfLastTimeChange();
				}
			}

			/// <summary>
			/// Merges a completed day from the server and moves the last historic day to it. Live
			/// daily bars older than that day are cleared, so they no longer appear after the
			/// merged history.
			/// </summary>
			public override void OnDailyUpdate(DateTime d, int open, int high, int low, int close, int volume, int openInterest)
			{
				OHLCVOi bar = OHLCVOi.Create(d, 
							OHLCVOi.ConvertMDSPrice(open, mySeries.myMultiplier),
							OHLCVOi.ConvertMDSPrice(high, mySeries.myMultiplier),
							OHLCVOi.ConvertMDSPrice(low, mySeries.myMultiplier),
							OHLCVOi.ConvertMDSPrice(close, mySeries.myMultiplier),
							OHLCVOi.ConvertMDSInt(volume),
							OHLCVOi.ConvertMDSInt(openInterest)
							);
				MergeDailyUpdate(bar);
				mySeries.myLastHistoricDbDay = Value.ToDate(bar.GetDateTime());
				if(mySeries.myPreviousDailyBar.IsDefined() && mySeries.myPreviousDailyBar.GetDateTime() < Value.ToDateTime(mySeries.myLastHistoricDbDay))
					mySeries.myPreviousDailyBar = OHLCVOi.CreateUndefined();
				if(mySeries.myCurrentDailyBar.IsDefined() && mySeries.myCurrentDailyBar.GetDateTime() < Value.ToDateTime(mySeries.myLastHistoricDbDay))
					mySeries.myCurrentDailyBar = OHLCVOi.CreateUndefined();
				
				// Observers redraw only the bar containing the day: the day itself for daily bars,
				// its Friday for weekly bars, and the first of its month for monthly bars.
				DateTime dtestart = GetBarToWhichDayBelongs(d); 
				mySeries.NotifyObservers(dtestart, dtestart);
				mySeries.NotifyObserversOfLastTimeChange();
			}

			/// <summary>
			/// A flag says whether a date follows; without it the last historic day is undefined.
			/// </summary>
			protected override Date ParseLastHistoricBar(int protocolVersion, BinaryReader inStream)
			{
				if(QuantumReader.ReadBool(inStream))
				{
					DateTime dt = ParseDateTime(inStream);
					return Value.ToDate(dt);
				}
				return Value.UndefinedDate;
			}

			/// <summary>
			/// The bar's time is moved to the trading date its time maps to. The element is parsed
			/// even when no date is found, which keeps the stream aligned, and an undefined bar is
			/// returned in that case.
			/// </summary>
			protected override OHLCVOi ParseLastBarInformation(int protocolVersion, BinaryReader inStream, double multiplier, CanonicalSession[] tradingSessions, TimeSpan newTimeZoneOffset)
			{
				DateTime dt = ParseDateTime(inStream);
				Date correctdt = QuantumSeries.GetDateToWhichTickBelongs(dt, newTimeZoneOffset, tradingSessions, TimeSpan.FromDays(1));
				if(correctdt != Value.UndefinedDate)
					dt = Value.ToDateTime(correctdt);
				OHLCVOi lbar = (OHLCVOi)ParseSeriesElement(protocolVersion, inStream, multiplier, dt);
				return (correctdt != Value.UndefinedDate) ? lbar : OHLCVOi.CreateUndefined();
			}

			/// <summary>
			/// Maps a live tick time to its trading date using the tracker's current offset and the
			/// installed sessions, with one day of grace.
			/// </summary>
			protected Date GetDateToWhichTickBelongs(DateTime tickTime)
			{
				return QuantumSeries.GetDateToWhichTickBelongs(tickTime, mySeries.myTracker.GetTimeZoneOffset().GetOffsetFromUTC(DateTime.Now), myTradingSessions, TimeSpan.FromDays(1));
			}

			public override void InsertBarsFront(ArrayList bars)
			{
				myBars.InsertOHLCVOisFront((OHLCVOi[])bars.ToArray(typeof(OHLCVOi)));
			}
			public override void	RemoveBarsRange(int start, int count)
			{
				myBars.RemoveOHLCVOisRange(start, count);
			}

			/// <summary>
			/// Merges a later period into an earlier one: open, volume and open interest come from
			/// e1, close from e2, and high and low are the extremes of both. Example: e1 (open 10,
			/// high 12, low 9, close 11) and e2 (high 13, low 10, close 12) give open 10, high 13,
			/// low 9, close 12.
			/// </summary>
			protected OHLCVOi MergeBars(OHLCVOi e1, OHLCVOi e2)
			{
				return	OHLCVOi.Create(e1.GetDateTime(),
										e1.GetOpen(),
										Value.Max(e1.GetHigh(), e2.GetHigh()),
										Value.Min(e1.GetLow(), e2.GetLow()),
										e2.GetClose(),
										e1.GetVolume(),
										e1.GetOpenInterest()
										);
				}
		}

		/// <summary>
		/// Daily bars are dated by the day itself, so a live daily bar either has the last stored
		/// bar's date or a later one.
		/// </summary>
		private class DailyAggregationStrategy: DailyWeeklyMonthlyAggregationStrategyBase
		{
			public	DailyAggregationStrategy(QuantumSeries series)
				: base(series)
			{
			}

			/// <summary>
			/// Builds up to three bars. First comes the last stored bar, or the current daily bar
			/// in its place when it has the same date and a defined close. Then come the previous
			/// and current daily bars when they are newer than the last stored bar. Example: stored
			/// bars ending Monday, previous Tuesday and current Wednesday give [Monday, Tuesday,
			/// Wednesday].
			/// </summary>
			public override SeriesElement[] GetInstrumentBasedBars()
			{
				int numElements = 0;
				// With no stored bars the cutoff is DateTime.MinValue, so any defined daily bar
				// counts as newer.
				DateTime lastHistDBTime = myBars.Length > 0 ? LastElementDateTime() : DateTime.MinValue;
				if(myBars.Length != 0) numElements++;
				if(mySeries.myPreviousDailyBar.IsDefined() && lastHistDBTime < mySeries.myPreviousDailyBar.GetDateTime()) numElements++;
				if(mySeries.myCurrentDailyBar.IsDefined() && lastHistDBTime < mySeries.myCurrentDailyBar.GetDateTime()) numElements++;

				SeriesElement[] ret = new SeriesElement[numElements];
				int pos = 0;
				if(myBars.Length != 0)
				{
					if(mySeries.myCurrentDailyBar.IsDefined() && lastHistDBTime == mySeries.myCurrentDailyBar.GetDateTime()
						&& Value.IsDefined(mySeries.myCurrentDailyBar.GetClose()))
					{
						ret[pos++] = mySeries.myCurrentDailyBar;
					}
					else
					{
						ret[pos++] = LastElement();
					}
				}
				if(mySeries.myPreviousDailyBar.IsDefined() && lastHistDBTime < mySeries.myPreviousDailyBar.GetDateTime())
				{
					ret[pos++] = mySeries.myPreviousDailyBar;
				}
				if(mySeries.myCurrentDailyBar.IsDefined() && lastHistDBTime < mySeries.myCurrentDailyBar.GetDateTime())
				{
					ret[pos] = mySeries.myCurrentDailyBar;
				}
				return ret;
			}

			public override void Unsubscribe()
			{
				mySeries.myTracker.Notify("&u=n&a=d");
			}

			/// <summary>
			/// A daily update must fall strictly after the last stored day; it is appended as one
			/// bar.
			/// </summary>
			protected override void MergeDailyUpdate(OHLCVOi day)
			{
				if(myBars.Length != 0 && LastElementDateTime() >= day.GetDateTime())
					throw new ServerProblemException("Bad daily update time");
				myBars.AppendOHLCVOi(day);
			}

			/// <summary>
			/// A follow-up request ends on the day before the oldest stored bar, written M/D/Y, so
			/// only older bars come back. Initial and follow-up requests differ in the o option
			/// (shd versus sh).
			/// </summary>
			protected override string GetRequestURL(bool initialRequest, int numBars)
			{
				String symbol = mySeries.myTracker.GetSymbolName().ToString();

				String encoded = CharEncoder.EncodeSpecialCharacters(symbol);

				if (myBars.Length == 0) //The initial request. 
				{
					return ComposeRequest(encoded, "d&o=shd&l=y", numBars);
				}
				else
				{
					DateTime date = FirstElementDateTime();
					date -= new TimeSpan(1,0,0,0);
					String d = date.Month.ToString() + '/' + date.Day.ToString() + '/' + date.Year.ToString();

					if (initialRequest) 
					{
						return ComposeRequest(encoded, "d", d + "&o=shd&l=y", 'b', numBars); 
					}
					else
					{
						return ComposeRequest(encoded, "d", d + "&o=sh&l=y", 'e', numBars); 
					}
				}	
			}

			/// <summary>
			/// Day map changes alter which days appear, so daily bars report a timeline change.
			/// </summary>
			protected override bool DoesDaymapChangeMatter()
			{
				return true;
			}

			/// <summary>
			/// The daily timeline follows the day map and the holidays, not the stored bars.
			/// </summary>
			public override TimeIterator NewTimeIterator(DateTime dt)
			{
				return new SimulatedTimeIterator(dt, new DayTraverser(GetDayMap(), GetHolidays()), mySeries.myIteratorVersion);
			}

			protected override DateTime GetBarToWhichDayBelongs(DateTime day)
			{
				return day;
			}
		}

		/// <summary>
		/// Weekly and monthly bars are built from days. GetBarToWhichDayBelongs puts a day in a
		/// bucket, and the day is merged into the last bar when the buckets match.
		/// </summary>
		private abstract class WeeklyMonthlyAggregationStrategyBase: DailyWeeklyMonthlyAggregationStrategyBase
		{
			public  WeeklyMonthlyAggregationStrategyBase(QuantumSeries series)
				: base(series)
			{

			}

			/// <summary>
			/// A day in an earlier bucket than the last bar fails, and a later bucket starts a new
			/// bar dated at that bucket. The same bucket widens high and low, takes the day's
			/// close, and adds the day's volume and open interest.
			/// </summary>
			protected override void MergeDailyUpdate(OHLCVOi day)
			{
				DateTime dt = GetBarToWhichDayBelongs(day.GetDateTime());
				if(myBars.Length != 0 && LastElementDateTime() > dt)
					throw new ServerProblemException("Bad daily update time");
				if(myBars.Length == 0 || LastElementDateTime() < dt)
				{
					myBars.AppendOHLCVOi(OHLCVOi.Create(dt, day.GetOpen(), day.GetHigh(), day.GetLow(), day.GetClose(), day.GetVolume(), day.GetOpenInterest()));
				}
				else
				{
					OHLCVOi oldBar = myBars[myBars.Length - 1];
					myBars.SetLastBarHigh(Value.Max(oldBar.GetHigh(), day.GetHigh()));
					myBars.SetLastBarLow(Value.Min(oldBar.GetLow(), day.GetLow()));
					myBars.SetLastBarClose(day.GetClose());
					myBars.SetLastBarVolume(Value.Add(oldBar.GetVolume(), day.GetVolume()));
					myBars.SetLastBarOpenInterest(Value.Add(oldBar.GetOpenInterest(), day.GetOpenInterest()));
				}
			}

			/// <summary>
			/// Starts from the last stored bar, then folds in the previous and current daily bars,
			/// in that order.
			/// </summary>
			public override SeriesElement[] GetInstrumentBasedBars()
			{
				System.Collections.ArrayList ret = new System.Collections.ArrayList();
				if(myBars.Length != 0)
					ret.Add(LastElement());
				AddDayToCollection(ret, mySeries.myPreviousDailyBar);
				AddDayToCollection(ret, mySeries.myCurrentDailyBar);
				SeriesElement[] se = (SeriesElement[])ret.ToArray(typeof(SeriesElement));
				return se;
			}

			//The order of bars in this array is of the greatest importance - we will be using it all over the
			//code without changing the order.
			private void AddDayToCollection(System.Collections.ArrayList ret, OHLCVOi day)
			{
				// A day in the last stored bar's bucket replaces the last entry with the stored
				// bar merged with this day; otherwise it is added as its own bar dated at the
				// bucket start. The entry to replace always exists, since the stored bar was added
				// first.
				if(day.IsDefined())
				{
					DateTime dt = GetBarToWhichDayBelongs(day.GetDateTime());
					if(myBars.Length != 0 && LastElementDateTime() == dt)
					{
						ret[ret.Count - 1] = MergeBars(myBars[myBars.Length - 1], day);
					}
					else
					{
						ret.Add(OHLCVOi.Create(dt, day.GetOpen(), day.GetHigh(), day.GetLow(), day.GetClose(), day.GetVolume(), day.GetOpenInterest()));
					}
				}
			}
		}

		private class WeeklyAggregationStrategy: WeeklyMonthlyAggregationStrategyBase
		{
			public	WeeklyAggregationStrategy(QuantumSeries series)
				: base(series)
			{
			}

			/// <summary>
			/// Moves the day to the Friday ending its Saturday-to-Friday week. Example: for
			/// Wednesday (3), 3 - 5 = -2 days are subtracted, landing two days later; Saturday (6)
			/// moves back one day, and Sunday (0) moves forward five.
			/// </summary>
			protected override DateTime GetBarToWhichDayBelongs(DateTime day)
			{
				DateTime dt = day;
				dt -= new TimeSpan((int)dt.DayOfWeek - (int)System.DayOfWeek.Friday, 0, 0, 0);
				return dt;
			}

			public override SeriesElement[] GetInstrumentBasedBars()
			{
				SeriesElement[] weekBars = base.GetInstrumentBasedBars();
				return weekBars;
			}

			public override void Unsubscribe()
			{
				mySeries.myTracker.Notify("&u=n&a=w");
			}

			/// <summary>
			/// A follow-up request ends one week before the oldest stored weekly bar; an initial
			/// request begins at that bar.
			/// </summary>
			protected override String GetRequestURL(bool initialRequest, int numBars)
			{
				String symbol = mySeries.myTracker.GetSymbolName().ToString();
				String encoded = CharEncoder.EncodeSpecialCharacters(symbol);

				if (myBars.Length == 0) //The initial request. 
				{
					return ComposeRequest(encoded, "w&o=shd&l=y", numBars);
				}
				else
				{
					DateTime date = FirstElementDateTime();
					if(!initialRequest)
						date -= new TimeSpan(7, 0,0,0);
					String d = date.Month.ToString() + '/' + date.Day.ToString() + '/' + date.Year.ToString();
					if (initialRequest) 
					{
						return ComposeRequest(encoded, "w", d + "&o=shd&l=y", 'b', numBars);
					}
					else
					{
						return ComposeRequest(encoded, "w", d + "&o=sh&l=y", 'e', numBars);
					}
				}	
			}

			/// <summary>
			/// Weekly bars are dated by Friday whatever the day map, so a day map change is not
			/// reported.
			/// </summary>
			protected override bool DoesDaymapChangeMatter()
			{
				return false;
			}

			public override TimeIterator NewTimeIterator(DateTime dt)
			{
				// Weekly time steps run from Friday to Friday.
				return new SimulatedTimeIterator(dt, new DayTraverser(System.DayOfWeek.Friday, System.DayOfWeek.Friday), mySeries.myIteratorVersion);
			}
		}

		private class MonthlyAggregationStrategy: WeeklyMonthlyAggregationStrategyBase
		{
			public	MonthlyAggregationStrategy(QuantumSeries series)
				: base(series)
			{
			}

			public override void Unsubscribe()
			{
				mySeries.myTracker.Notify("&u=n&a=m");
			}

			/// <summary>
			/// Moves the day to the first of its month; for example, the 17th moves back 16 days.
			/// </summary>
			protected override DateTime GetBarToWhichDayBelongs(DateTime day)
			{
				DateTime dt = day;
				dt -= new TimeSpan(dt.Day - 1, 0, 0, 0);
				return dt;
			}

			/// <summary>
			/// A follow-up request ends on the first of the month before the oldest stored bar: one
			/// day back lands in the previous month, then it moves to that month's first day.
			/// </summary>
			protected override string GetRequestURL(bool initialRequest, int numBars)
			{
				String symbol = mySeries.myTracker.GetSymbolName().ToString();
				String encoded = CharEncoder.EncodeSpecialCharacters(symbol);

				if (myBars.Length == 0) //The initial request. 
				{
					return ComposeRequest(encoded, "m&o=shd&l=y", numBars);
				}
				else
				{
					DateTime date = FirstElementDateTime();
					if(!initialRequest)
					{
						date -= new TimeSpan(1, 0, 0, 0);
						date -= new TimeSpan(date.Day - 1, 0, 0, 0);
					}
					String d = date.Month.ToString() + '/' + date.Day.ToString() + '/' + date.Year.ToString();
					if (initialRequest) 
					{
						return ComposeRequest(encoded, "m", d + "&o=shd&l=y", 'b', numBars);
					}
					else
					{
						return ComposeRequest(encoded, "m", d + "&o=sh&l=y", 'e', numBars);
					}
				}	
			}

			protected override bool DoesDaymapChangeMatter()
			{
				return false;
			}

			public override TimeIterator NewTimeIterator(DateTime dt)
			{
				return new SimulatedTimeIterator(dt, new MonthTraverser(), mySeries.myIteratorVersion);
			}
		}

		/// <summary>
		/// Iterator over the combined timeline, with the additionalElements array fixed when it was
		/// created; position -1 is the head before the first element. Reaching position 1 or less
		/// asks the series for more history. Each move records a position with Touch, so the
		/// cleanup timer keeps bars near it.
		/// </summary>
		private class SeriesIterator : MarshalByRefObject, TimeSeriesIterator
		{
			private int myPos;
			private SeriesElement[] myAdditionalElements;
			private QuantumSeries myQuantumSeries;
			private SeriesElement myCachedSeriesElement;

			public	SeriesIterator(QuantumSeries series, int pos, SeriesElement[] additionalElements)
			{
				myQuantumSeries = series;
				myAdditionalElements = additionalElements;
				myPos = pos;

				// Creating an iterator near the oldest element already asks for more history.
				if (myPos <= 1)
				{
					myQuantumSeries.Expand();
				}
			}

			/// <summary>
			/// Returning null gives this remoting object an unlimited lifetime lease.
			/// </summary>
			public override object InitializeLifetimeService()
			{
				return null;
			}

			/// <summary>
			/// Touches the position being left, then steps forward; it stops at the last position
			/// of the combined count.
			/// </summary>
			public bool Increment()
			{
				if (myPos < GetElementCount() - 1)
				{
					myQuantumSeries.Touch(myPos);
					myPos++;
					myCachedSeriesElement = null;
					return true;
				}
				return false;
			}

			/// <summary>
			/// Steps back as far as the head at -1, asking for more history when the new position
			/// is 1 or less.
			/// </summary>
			public bool Decrement()
			{
				if (myPos != -1)
				{
					myPos--;

					if (myPos <= 1)
					{
						myQuantumSeries.Expand();
					}

					myQuantumSeries.Touch(myPos);
					myCachedSeriesElement = null;
					return true;
				}
				return false;
			}

			public DateTime Time
			{
				get
				{
					if ( myPos != -1)
					{
						// The head has no element and reads as DateTime.MinValue.
						return myQuantumSeries.myStrategy.GetDateTimeFor(myPos, myAdditionalElements);
					}
					else
					{
						return DateTime.MinValue;
					}
				}
			}

			public bool IsAtHead()
			{
				return myPos == -1;
			}

			/// <summary>
			/// Dispatches by field type: int and long go to ReadIntField, double to
			/// ReadDoubleField, and the two BATE enum fields are read directly for BATE series.
			/// Unstored time and text fields read as undefined; anything else fails Param.Check.
			/// </summary>
			public Object ReadField(TimeSeriesField field)
			{
				Param.Check(!IsAtHead());

				Type type = field.FieldType;
				AggregationType atype = myQuantumSeries.myAggregation.AggregationType;
				if (type == typeof(int) || type == typeof(long))
				{
					return ReadIntField(field);
				}
				else
				if (type == typeof(double))
				{
					return ReadDoubleField(field);
				}
				else
				if(atype == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.BATE)
				{
					QuantumSeries.BateAggregationStrategy parxy = myQuantumSeries.myStrategy as QuantumSeries.BateAggregationStrategy;
					if(field == StandardFields.BidAskSettleOrTrade)
					{
						return parxy.GetBidAskOrTradeFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.BidAskSettleOrTradeFlags)
					{
						return parxy.GetFlagsFor(myPos, myAdditionalElements);
					}
				}
				// A time or text this aggregation does not store (the exchange time, the qualifiers)
				// reads as undefined, as an unstored price reads as NaN.
				if (type == typeof(DateTime) || type == typeof(string))
					return Value.GetUndefinedFor(type);

				Param.Check(false);
				return null;
			}

			public long ReadLongField(TimeSeriesField field)
			{
				// No long field (a sequence number) is stored: it reads as undefined.
				if (field.FieldType == typeof(long))
					return Value.UndefinedLong;
				return ReadIntField(field);
			}

			/// <summary>
			/// Picks the accessor by aggregation type; a field the aggregation does not store fails
			/// Param.Check and returns Int32.MinValue.
			/// </summary>
			public int ReadIntField(TimeSeriesField field)
			{
				Param.Check(!IsAtHead());

				AggregationType atype = myQuantumSeries.myAggregation.AggregationType;
				if (atype == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Tick)
				{
					QuantumSeries.TickAggregationStrategy parxy = myQuantumSeries.myStrategy as QuantumSeries.TickAggregationStrategy;
					if(field == StandardFields.Size)
					{
						return parxy.GetVolumeFor(myPos, myAdditionalElements);
					}
				}
				else if(atype == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.BATE)
				{
					QuantumSeries.BateAggregationStrategy parxy = myQuantumSeries.myStrategy as QuantumSeries.BateAggregationStrategy;
					if(field == StandardFields.BidAskSettleOrTrade)
					{
						return (int)parxy.GetBidAskOrTradeFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.BidAskSettleOrTradeFlags)
					{
						return (int)parxy.GetFlagsFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.Size)
					{
						return parxy.GetVolumeFor(myPos, myAdditionalElements);
					}
				}
				else if(atype == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Intraday)
				{
					QuantumSeries.IntradayAggregationStrategy parxy = myQuantumSeries.myStrategy as QuantumSeries.IntradayAggregationStrategy;
					if(field == StandardFields.Volume)
					{
						return parxy.GetVolumeFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.OpenInterest)
					{
						return parxy.GetOpenInterestFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.TickCount)
					{
						return parxy.GetTickCountFor(myPos, myAdditionalElements);
					}
				}
				else
				{
					QuantumSeries.DailyWeeklyMonthlyAggregationStrategyBase parxy = myQuantumSeries.myStrategy as QuantumSeries.DailyWeeklyMonthlyAggregationStrategyBase;
					if(field == StandardFields.Volume)
					{
						return parxy.GetVolumeFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.OpenInterest)
					{
						return parxy.GetOpenInterestFor(myPos, myAdditionalElements);
					}
				}

				Param.Check(false);
				return Int32.MinValue;
			}

			/// <summary>
			/// Int fields are read as ints and converted. For daily-like series with IsPlatts set,
			/// an undefined close reads as the midpoint of high and low; for example, high 12 and
			/// low 10 give 11. Fields the aggregation does not store read as NaN.
			/// </summary>
			public double ReadDoubleField(TimeSeriesField field)
			{
				if(field.FieldType == typeof(int))
				{
					return Value.ToDouble(ReadIntField(field));
				}

				Param.Check(!IsAtHead());

				AggregationType atype = myQuantumSeries.myAggregation.AggregationType;
				if (atype == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Intraday)
				{
					QuantumSeries.IntradayAggregationStrategy parxy = myQuantumSeries.myStrategy as QuantumSeries.IntradayAggregationStrategy;

					if (myQuantumSeries.IsPlatts && field == StandardFields.Close && atype != DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Intraday)
					{
						if (Value.IsUndefined(parxy.GetCloseFor(myPos, myAdditionalElements)))
							return (parxy.GetHighFor(myPos, myAdditionalElements) + parxy.GetLowFor(myPos, myAdditionalElements)) / 2;
					}

					if(field == StandardFields.Close)
					{
						return  parxy.GetCloseFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.Open)
					{
						return  parxy.GetOpenFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.High)
					{
						return  parxy.GetHighFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.Low)
					{
						return  parxy.GetLowFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.HLCAvg)
					{
						return  parxy.GetHLCAvgFor(myPos, myAdditionalElements);
					}
				}
				else if(atype != DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Tick && atype != DalleZo.Avalanche.TimeSeriesSuite.AggregationType.BATE)
				{
					QuantumSeries.DailyWeeklyMonthlyAggregationStrategyBase parxy = myQuantumSeries.myStrategy as QuantumSeries.DailyWeeklyMonthlyAggregationStrategyBase;
					
					if (myQuantumSeries.IsPlatts && field == StandardFields.Close && atype != DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Intraday)
					{
						if (Value.IsUndefined(parxy.GetCloseFor(myPos, myAdditionalElements)))
							return (parxy.GetHighFor(myPos, myAdditionalElements) + parxy.GetLowFor(myPos, myAdditionalElements)) / 2;
					}

					if(field == StandardFields.Close)
					{
						return parxy.GetCloseFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.Open)
					{
						return parxy.GetOpenFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.High)
					{
						return parxy.GetHighFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.Low)
					{
						return parxy.GetLowFor(myPos, myAdditionalElements);
					}
					else
					if(field == StandardFields.HLCAvg)
					{
						return parxy.GetHLCAvgFor(myPos, myAdditionalElements);
					}
				}
				else
				if(atype == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Tick)
				{
					QuantumSeries.TickAggregationStrategy parxy = myQuantumSeries.myStrategy as QuantumSeries.TickAggregationStrategy;
					if(field == StandardFields.Price)
					{
						return parxy.GetPriceFor(myPos, myAdditionalElements);
					}
				}
				else
				if(atype == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.BATE)
				{
					QuantumSeries.BateAggregationStrategy parxy = myQuantumSeries.myStrategy as QuantumSeries.BateAggregationStrategy;
					if((field == StandardFields.Price))
					{
						return parxy.GetValueFor(myPos, myAdditionalElements);
					}
				}

				return double.NaN;
			}

			/// <summary>
			/// The copy shares the additional-element array, so both iterators see the same tail;
			/// the copy may call Expand again when at position 1 or less.
			/// </summary>
			public TimeSeriesIterator MakeCopy()
			{
				return new SeriesIterator(myQuantumSeries, myPos, myAdditionalElements);
			}

			private int GetElementCount()
			{
				return myQuantumSeries.GetElementCount(myAdditionalElements);
			}
		}

		/// <summary>
		/// Intraday bars of myMinutes minutes, with tick counts. Bar boundaries come from an
		/// IntradayTraverser built from sessions, holidays and the current offset, and downloaded
		/// bars outside sessions or on holidays are dropped during parsing. Older history is
		/// requested by myExpandPoint, the earliest time seen in responses; initial requests reset
		/// it and cropping moves it.
		/// </summary>
		private class IntradayAggregationStrategy : AggregationStrategyImpl
		{
			private	MyHolidays	myHolidays = new MyHolidays();
			private TCOHLCVOiCollection myBars = new TCOHLCVOiCollection(256);
			private	int myMinutes;
			private CanonicalSession[] myTradingSessions = DEFAULT_TRADING_SESSIONS;
			/// <summary>
			/// Record for the symbol, read for its DELAY field; its reference is released in
			/// Dispose.
			/// </summary>
			private DalleZo.Avalanche.RecordSuite.Record myTuple;
			/// <summary>
			/// Data stream time rounded down to the minute and moved back by the delay; it serves
			/// as the last time when later than the last bar.
			/// </summary>
			private DateTime myLastIntradayTime = Value.UndefinedDateTime;
			private bool myGapless;
			/// <summary>
			/// Header values of the response being parsed. Element parsing needs them before the
			/// tasks install the sessions and holidays on the strategy.
			/// </summary>
			private System.TimeSpan myDownloadingTimeZoneOffset;
			private MyHolidays myDownloadingHolidays;
			private CanonicalSession[] myDownloadingSessions;
			/// <summary>
			/// Earliest bar time seen in the current run of downloads; follow-up requests end here.
			/// </summary>
			private System.DateTime myExpandPoint = System.DateTime.MaxValue;

			private class MyBarsFinder: FindSmallerOrEqual
			{
				private DateTime myTarget;
				private IntradayAggregationStrategy myStrategy;

				public	MyBarsFinder(IntradayAggregationStrategy strategy)
				{
					myStrategy = strategy;
				}

				protected override ComparisonResult CompareElementAt(int pos)
				{
					DateTime d = myStrategy.GetDateTimeFor(pos);
					if (d < myTarget)
						return ComparisonResult.Left;
					if (d > myTarget)
						return ComparisonResult.Right;

					return ComparisonResult.Exact;
				}

				public void SetTarget(DateTime target)
				{
					myTarget = target;
				}
			}

			private readonly MyBarsFinder myBarsFinder;

			public IntradayAggregationStrategy(QuantumSeries series, int minutes, bool gapless)
				: base(series, true, false)
			{
				myMinutes = minutes;
				myGapless = gapless;
				myTuple = mySeries.myTracker.Kit.GetRecordFor(mySeries.myTracker.GetSymbolName() );
				myBarsFinder = new MyBarsFinder(this);

				// A data stream time the kit already knows is applied at once.
				if(Value.IsDefined(mySeries.myTracker.Kit.DataStreamTime))
					OnNewDataStreamTime(mySeries.myTracker.Kit.DataStreamTime);
			}

			public bool Gapless
			{
				get
				{
					return myGapless;
				}
				set
				{
					myGapless = value;
				}
			}

			public override int BarsCount
			{
				get
				{
					return myBars.Length;
				}
			}

			public override void ClearBars()
			{
				myBars.Clear();
			}

			public override QuantumSeriesCollection SeriesCollection
			{
				get
				{
					return myBars;
				}
			}

			public override DateTime FirstElementDateTime()
			{
				return myBars.GetTimeFor(0);
			}

			public override DateTime LastElementDateTime()
			{
				return myBars.GetTimeFor(myBars.Length - 1);
			}

			public override SeriesElement LastElement()
			{
				return myBars[myBars.Length - 1];
			}

			public override DateTime GetDateTimeFor(int pos)
			{
				return myBars.GetTimeFor(pos);
			}

			public override DateTime GetDateTimeFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return additionalElements[pos].GetDateTime();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetTimeFor(pos);
					else
						return additionalElements[pos - (myBars.Length - 1)].GetDateTime();
				}
			}

			public double GetOpenFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((TCOHLCVOi)additionalElements[pos]).GetOpen();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetOpenFor(pos);
					else
						return ((TCOHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetOpen();
				}
				
			}

			public double GetHighFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((TCOHLCVOi)additionalElements[pos]).GetHigh();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetHighFor(pos);
					else
						return ((TCOHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetHigh();
				}
			}

			public double GetLowFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((TCOHLCVOi)additionalElements[pos]).GetLow();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetLowFor(pos);
					else
						return ((TCOHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetLow();
				}
			}

			public double GetCloseFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((TCOHLCVOi)additionalElements[pos]).GetClose();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetCloseFor(pos);
					else
						return ((TCOHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetClose();
				}
			}

			public double GetHLCAvgFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((TCOHLCVOi)additionalElements[pos]).GetHLCAvg();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetHLCAvgFor(pos);
					else
						return ((TCOHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetHLCAvg();
				}
			}

			public int GetVolumeFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((TCOHLCVOi)additionalElements[pos]).GetVolume();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetVolumeFor(pos);
					else
						return ((TCOHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetVolume();
				}
			}

			public int GetOpenInterestFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((TCOHLCVOi)additionalElements[pos]).GetOpenInterest();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetOpenInterestFor(pos);
					else
						return ((TCOHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetOpenInterest();
				}
			}

			public int GetTickCountFor(int pos, SeriesElement[] additionalElements)
			{
				if(myBars.Length == 0)
				{
					return ((TCOHLCVOi)additionalElements[pos]).GetTickCount();
				}
				else
				{
					if(pos < myBars.Length - 1)
						return myBars.GetTickCountFor(pos);
					else
						return ((TCOHLCVOi)additionalElements[pos - (myBars.Length - 1)]).GetTickCount();
				}
			}

			public override void InsertBarsFront(ArrayList bars)
			{
				myBars.InsertTCOHLCVOisFront((TCOHLCVOi[])bars.ToArray(typeof(TCOHLCVOi)));
			}

			public override void RemoveBarsRange(int start, int count)
			{
				myBars.RemoveTCOHLCVOisRange(start, count);
			}

			/// <summary>
			/// An initial response starts from a fresh expand point, which element parsing then
			/// lowers to the earliest bar read.
			/// </summary>
			protected override bool ParseInputStream(BinaryReader inStream, QueryTasksCollection tasks, bool initialRequest)
			{
				if (initialRequest)
				{
					myExpandPoint = System.DateTime.MaxValue;
				}
				return base.ParseInputStream(inStream, tasks, initialRequest);
			}

			public override void Dispose()
			{
				myTuple.DecrementRefCount();
			}

			public override CanonicalSession[] GetSessions()
			{
				return myTradingSessions;
			}

			/// <summary>
			/// After the cleanup timer removes old bars, the next follow-up request must end at the
			/// oldest remaining bar rather than at a point already discarded.
			/// </summary>
			public override void OnTimeSeriesCropped()
			{
				if(myBars.Length != 0)
					myExpandPoint = myBars[0].GetDateTime();
				else
					myExpandPoint = System.DateTime.MaxValue;
			}

			/// <summary>
			/// Like the tick strategy, only new trades with a defined price and time are used; a
			/// missing size becomes Int32.MinValue.
			/// </summary>
			public override void OnUpdate(IDictionary update, bool isRefresh)
			{
				if (isRefresh)
					return;

				if (!update.Contains(StandardRecordFields.LAST) || !update.Contains(StandardRecordFields.LAST_TIME))
					return;

				double last = (double)(Price)update[StandardRecordFields.LAST];
				DateTime time = (DateTime)update[StandardRecordFields.LAST_TIME];
				if(Value.IsUndefined(last) || Value.IsUndefined(time))
					return;
	
				int tickSize = (!update.Contains(StandardRecordFields.TRADE_SIZE)) ? int.MinValue 
					: (int)update[StandardRecordFields.TRADE_SIZE];
				OnChartTick(time, last, tickSize);
			}

			public override void OnCorrection(QuantumCorrection correction)
			{
				OnBarCorrectionImpl(correction);
			}

			protected override void AdjustTimeSeriesDataAfterTimeZoneChange(TimeSpan prev, TimeSpan nw)
			{
				for(int i = 0; i < myBars.Length; i++)
					myBars.OffsetTimeFor(i, prev - nw);
			}

			public override int FindBarPositionSmallerThanOrEqualToInMyBars(DateTime d)
			{
				myBarsFinder.SetTarget(d);
				return myBarsFinder.Find(0, myBars.Length - 1);
			}

			private void OnBarCorrectionImpl(QuantumCorrection correction)
			{
				int pos = FindBarPositionSmallerThanOrEqualToInMyBars(correction.GetTime());
				if (pos == -1)
					return;

				TCOHLCVOi bar = myBars[pos];
				if (bar.GetDateTime() != correction.GetTime())
				{
					//Insert correction bar after the bar but only in the case that it is not
					//a canceling correction.
					if (correction.GetCorrectionType() != 0)
					{
						TCOHLCVOi newbar = 
							TCOHLCVOi.Create(correction.GetTime(), 
							OHLCVOi.ConvertMDSPrice(correction.Open(), mySeries.myMultiplier),
							OHLCVOi.ConvertMDSPrice(correction.High(), mySeries.myMultiplier),
							OHLCVOi.ConvertMDSPrice(correction.Low(), mySeries.myMultiplier),
							OHLCVOi.ConvertMDSPrice(correction.Close(), mySeries.myMultiplier),
							OHLCVOi.ConvertMDSInt(correction.Volume()),
							OHLCVOi.ConvertMDSInt(correction.OpenInt()),
							OHLCVOi.ConvertMDSInt(correction.TickCount())
							);
	
						myBars.InsertTCOHLCVOi(pos + 1, newbar);
						mySeries.NotifyObservers(correction.GetTime(), DateTime.MaxValue);
						mySeries.NotifyObserversOfLastTimeChange();
					}
				}
				else
				{
					if (correction.GetCorrectionType() != 0)
					{
						//Change fields of the existing bar.
						double open = OHLCVOi.ConvertMDSPrice(correction.Open(), mySeries.myMultiplier);
						if(Value.IsDefined(open))	bar.SetOpen(open);
						double high = OHLCVOi.ConvertMDSPrice(correction.High(), mySeries.myMultiplier);
						if(Value.IsDefined(high))	bar.SetHigh(high);
						double low = OHLCVOi.ConvertMDSPrice(correction.Low(), mySeries.myMultiplier);
						if(Value.IsDefined(low))	bar.SetLow(low);
						double close = OHLCVOi.ConvertMDSPrice(correction.Close(), mySeries.myMultiplier);
						if(Value.IsDefined(close))	bar.SetClose(close);
						int volume = OHLCVOi.ConvertMDSInt(correction.Volume());
						if (Value.IsDefined(volume))	bar.SetVolume(volume);
						int oi = OHLCVOi.ConvertMDSInt(correction.OpenInt());
						if (Value.IsDefined(oi))	bar.SetOpenInterest(oi);
						int tickCount = OHLCVOi.ConvertMDSInt(correction.TickCount());
						if (Value.IsDefined(tickCount))	bar.SetTickCount(tickCount);

						myBars.ReplaceTCOHLCVOi(pos, bar);
					}
					else
					{
						//Remove the existing bar.
						myBars.RemoveTCOHLCVOi(pos);
					}

					mySeries.NotifyObservers(correction.GetTime(), correction.GetTime());
					mySeries.NotifyObserversOfLastTimeChange();
				}
			}

			/// <summary>
			/// Adds a live trade to the bar that contains it; times that are not whole seconds are
			/// traced and ignored. Trades an hour or more past their session's end are dropped: a
			/// session starting 9:00 with 390 minutes ends 15:30, so trades from 16:30 on are
			/// dropped. A trade in the last bar's slot updates that bar, a later slot opens a new
			/// bar, and an earlier slot fails.
			/// </summary>
			public void OnChartTick(DateTime time, double val, int tickSize)
			{
				if(time.Millisecond != 0)
				{
					Trace.WriteLine("QuantumKit: We just received a tick from the server whose time does not fall on a round second. The tick will be ignored.");
					return;
				}

				// A new traverser per trade uses the current sessions, holidays and today's
				// offset, so sessions installed by a response apply from the next trade.
				IntradayTraverser it = new IntradayTraverser(mySeries.myAggregation.IntradayMinutes, myTradingSessions, myHolidays, mySeries.myTracker.GetTimeZoneOffset().GetOffsetFromUTC(DateTime.Now));
				DateTime doBeginning;
				// doBeginning is the start of the bar slot that contains the trade.
				it.SetToSmallerOrEqualTime(out doBeginning, time);
				DateTime doBelongsTo = it.GetBeginningOfSession(time);
				int doSessionLength = it.GetSessionLength(time);
				if(time >= doBelongsTo + TimeSpan.FromMinutes(doSessionLength) + TimeSpan.FromHours(1))
					return;
				bool tickCntUpdateOnly = false;
				bool isNewBar = false;

				if (myBars.Length != 0)
				{
					TCOHLCVOi bar = myBars[myBars.Length - 1];

					if (bar.GetDateTime() == doBeginning)
					{
						bar.SetClose(val);
						if (Value.IsUndefined(bar.GetHigh()))
							bar.SetHigh(val);
						else if (bar.GetHigh() < val)
							bar.SetHigh(val);
						if (Value.IsUndefined(bar.GetLow()))
							bar.SetLow(val);
						else if (val < bar.GetLow())
							bar.SetLow(val);

						// Volume stays a running sum only while both the bar's volume and the
						// trade size are defined; once undefined, it stays undefined for that bar.
						int volume = bar.GetVolume();
						if(Value.IsDefined(volume) && Value.IsDefined(tickSize))
							bar.SetVolume(volume + tickSize);
						else
							bar.SetVolume(Int32.MinValue);

						tickCntUpdateOnly = myBars[myBars.Length - 1].EqualsNoTickCount(bar);

						// An undefined tick count restarts at 1.
						int tickCount = bar.GetTickCount();
						if(Value.IsDefined(tickCount))
							bar.SetTickCount(tickCount + 1);
						else
							bar.SetTickCount(1);

						myBars.ReplaceTCOHLCVOi(myBars.Length - 1, bar);
					}
					else if(bar.GetDateTime() < doBeginning)
					{	
						AddBar(doBeginning, val, tickSize);
						isNewBar = true;
					}
					else
					{
						throw new ServerProblemException("Update time " + time + " comes before the last bar time " + bar.GetDateTime());
					}
				}
				else
				{
					AddBar(doBeginning, val, tickSize);
					isNewBar = true;
				}

				// When only the tick count changed, observers are told about that field alone; a
				// new bar also moves the last time.
				mySeries.NotifyObservers(doBeginning, doBeginning, tickCntUpdateOnly ? StandardFields.TickCount : StandardFields.All);
				if(isNewBar)
					mySeries.NotifyObserversOfLastTimeChange();
			}

			/// <summary>
			/// The last intraday time shifts by the same prev - nw amount as the stored bars.
			/// </summary>
			public override void OnTimeZoneOffsetChanged(TimeSpan prev, TimeSpan nw)
			{
				if(Value.IsDefined(myLastIntradayTime))
					myLastIntradayTime = myLastIntradayTime + prev - nw;

				base.OnTimeZoneOffsetChanged(prev, nw);
			}

			public override void Unsubscribe()
			{
				// The notice carries the intraday minutes, matching the aggregation code sent in
				// requests.
				mySeries.myTracker.Notify("&u=n&a=i" + myMinutes);
			}

			/// <summary>
			/// Returns the later of the last bar time and the delayed data stream time, falling
			/// back to whichever exists, or to the series' last day time when neither does.
			/// </summary>
			public override DateTime GetLastDateTime()
			{
				if(myLastIntradayTime != Value.UndefinedDateTime)
				{
					if(myBars.Length != 0)
					{
						DateTime t = LastElementDateTime();
						if(t < myLastIntradayTime)
							return myLastIntradayTime;
						return t;
					}
					else
						return myLastIntradayTime;
				}
				else
				{
					if(myBars.Length != 0)
					{
						return LastElementDateTime();
					}
					else
						return mySeries.myLastDayTime;
				}
			}

			public override void OnDailyUpdate(DateTime day, int open, int high, int low, int close, int volume, int openInterest)
			{
			}

			/// <summary>
			/// Example: a data stream time of 10:37:42 with a delay of 15 gives 10:22. Observers
			/// hear of it only when the reported last time actually moves.
			/// </summary>
			public override void OnNewDataStreamTime(DateTime time)
			{
				int delay = (int)myTuple.ReadField(StandardRecordFields.DELAY);

				if(Value.IsUndefined(delay))
					return;

				DateTime adjusted = time - new TimeSpan(time.Ticks % TimeSpan.TicksPerMinute);
				adjusted -= new TimeSpan(delay * TimeSpan.TicksPerMinute);
				if (myLastIntradayTime == Value.UndefinedDateTime || myLastIntradayTime != adjusted)
				{
					DateTime d = GetLastDateTime();
					myLastIntradayTime = adjusted;
					if (d != GetLastDateTime())
					{
						mySeries.NotifyObserversOfLastTimeChange();
					}
				}
			}
	
			/// <summary>
			/// A bar opened by one trade has all four prices equal to that trade, undefined open
			/// interest and a tick count of 1.
			/// </summary>
			private void AddBar(DateTime t, double val, int volume)
			{
				TCOHLCVOi newBar = TCOHLCVOi.Create(t, val, val, val, val, volume, Int32.MinValue, 1);
				myBars.AppendTCOHLCVOi(newBar);
			}

			/// <summary>
			/// Intraday bars must strictly increase in time.
			/// </summary>
			protected override void AddDataBarsAndSecondaryDataTask(QueryTasksCollection tasks, ArrayList newBars, TimeSpan newTimeZoneOffset,  string newShortName, string newLongName, FormatDefinition newFormatDef, bool initialRequest, double multiplier, Date lastHistoricDbDate, OHLCVOi lastBar)
			{
				DateTime[] outOfOrderPair = QuantumSeries.IsAscending(newBars, true);
				if(outOfOrderPair != null)
					throw new	ServerProblemException("intraday series not in ascending order: " + outOfOrderPair[0] + " >= " + outOfOrderPair[1]);				

				tasks.AddTask(new	IntradayDataBarsAndSecondaryDataTask(
					mySeries, 
					newBars,
					newTimeZoneOffset, 
					newShortName,
					newLongName,
					newFormatDef,
					initialRequest,
					multiplier,
					lastHistoricDbDate,
					lastBar)
					);
			}

			/// <summary>
			/// Follow-up requests are dated by myExpandPoint rather than by the first stored bar,
			/// written M/D/Y:h:m:0.
			/// </summary>
			protected override String GetRequestURL(bool initialRequest, int numBars)
			{
				String symbol = mySeries.myTracker.GetSymbolName().ToString();
				String encoded = CharEncoder.EncodeSpecialCharacters(symbol);

				if (myBars.Length == 0) //The initial request. 
				{
					// An initial request with no stored bars also resets the expand point, so the
					// first response sets it from scratch.
					myExpandPoint = System.DateTime.MaxValue;
					return ComposeRequest(encoded, "i" + myMinutes + "&o=shd", numBars);
				}
				else
				{
					System.DateTime epoint = myExpandPoint;
					String d = epoint.Month.ToString() + '/' + epoint.Day.ToString() 
						+ '/' + epoint.Year.ToString() + ':' + epoint.Hour
						+ ':' + epoint.Minute + ":0";
					if (initialRequest) 
					{
						return ComposeRequest(encoded, "i" + myMinutes + "&o=shd", d, 'b', numBars); 
					}
					else
					{
						return ComposeRequest(encoded, "i" + myMinutes + "&o=sh", d, 'e', numBars); 
					}
				}	
			}

			/// <summary>
			/// Intraday times must fall on a whole minute; otherwise the response fails.
			/// </summary>
			protected override DateTime ParseDateTime(BinaryReader inStream)
			{
				DateTime ret = base.ParseDateTime(inStream);
				if(ret.Millisecond != 0 || ret.Second != 0)
  					throw new ServerProblemException("Intraday time received from the server does not fall on a whole minute.");
				return ret;
			}

			protected override void CheckTimeSeriesData(ArrayList bars)
			{
			}

			/// <summary>
			/// Records the response's offset for element parsing, then parses sessions only while
			/// the defaults are still installed, as the daily header does but without a day map.
			/// The downloading sessions are set in both branches, so ParseSeriesElement always has
			/// sessions to map against.
			/// </summary>
			protected override CanonicalSession[] ParseHeader(int protocolVersion, BinaryReader inStream, QueryTasksCollection tasks, TimeSpan timeZoneOffset)
			{
				myDownloadingTimeZoneOffset = timeZoneOffset;
				if(myTradingSessions == DEFAULT_TRADING_SESSIONS)
				{
					int cnt = QuantumReader.ReadInt32(inStream);
					TradingSession[] session = new TradingSession[cnt];
					for(int i = 0; i < cnt; i++)
					{
						int days = QuantumReader.ReadInt32(inStream);
						int open = QuantumReader.ReadInt32(inStream);
						int close = QuantumReader.ReadInt32(inStream);

						session[i] = new TradingSession(days, open, close);
						Trace.WriteLine("session: " + session[i]);
					}
					CanonicalSession[] canonicalSessions;
					try
					{
						 canonicalSessions = DalleZo.Avalanche.TimeSeriesSuite.CanonicalSession.BreakDown(session, timeZoneOffset);
					}
					catch(System.ArgumentException)
					{
						throw new ServerProblemException("Trading sessions overlap");
					}
					
					myDownloadingSessions = canonicalSessions;

					tasks.AddTask(new TradingSessionsSettingTask(this, canonicalSessions)); 
					ReadHolidays(inStream, tasks);
					return canonicalSessions;
				}
				int m = QuantumReader.ReadInt32(inStream);
				for(int i = 0; i < m; ++i)
				{
					QuantumReader.ReadInt32(inStream);
					QuantumReader.ReadInt32(inStream);
					QuantumReader.ReadInt32(inStream);
				}
				myDownloadingSessions = myTradingSessions;
				ReadHolidays(inStream, tasks);
				return myTradingSessions;
			}

			/// <summary>
			/// Keeps the calendar for parsing this response's elements and queues it for
			/// installation on the strategy.
			/// </summary>
			private void ReadHolidays(BinaryReader inStream, QueryTasksCollection tasks)
			{
				MyHolidays holidaysObject = new MyHolidays(inStream);
				myDownloadingHolidays = holidaysObject;
				tasks.AddTask(new HolidaysQueryTask(myHolidays, holidaysObject));
			}

			private class TradingSessionsSettingTask : QueryTask
			{
				private CanonicalSession[] canonicalSessions;
				private IntradayAggregationStrategy myOuter;

				public TradingSessionsSettingTask(IntradayAggregationStrategy outer, DalleZo.Avalanche.TimeSeriesSuite.CanonicalSession[] cs)
				{
					myOuter = outer;
					canonicalSessions = cs;
				}

				public QueryTaskResult DoTask()
				{
					myOuter.myTradingSessions = canonicalSessions;
					
					return new QueryTaskResult(true, false);
				}
			}

			/// <summary>
			/// Intraday layout: four scaled prices, then tick count, then volume. The expand point
			/// is lowered before filtering, so dropped bars still move it. A bar whose time maps to
			/// no trading date within a 60-minute grace period, or to a holiday, returns null and
			/// ParseInputStream skips it.
			/// </summary>
			protected override object ParseSeriesElement(int protocolVersion, BinaryReader inStream, double multiplier, DateTime dt)
			{
				double open = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
				double high = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
				double low = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
				double close = OHLCVOi.ConvertMDSPrice(QuantumReader.ReadInt32(inStream), multiplier);
				int tickCount = OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream));
				int volume = OHLCVOi.ConvertMDSInt(QuantumReader.ReadInt32(inStream));
				
				if(dt < myExpandPoint)
					myExpandPoint = dt;

				Date date = TickTimeToDate.GetDateToWhichTickBelongs(dt, myDownloadingTimeZoneOffset, myDownloadingSessions, TimeSpan.FromMinutes(60));
				if(date == Value.UndefinedDate)
				{
					return null;
				}

				bool isHoliday = myDownloadingHolidays.IsHoliday(date);
				if(isHoliday)
				{
					return null;
				}

				return TCOHLCVOi.Create(dt, open, high, low, close, volume, Int32.MinValue, tickCount);
			}

			/// <summary>
			/// Iteration uses the series' intraday minutes and the current offset; the gapless
			/// setting is read again on every step.
			/// </summary>
			public override TimeIterator NewTimeIterator(DateTime dt)
			{
				return new IntradayTimeIterator(dt, this, new IntradayTraverser(mySeries.myAggregation.IntradayMinutes, myTradingSessions, myHolidays, mySeries.myTracker.GetTimeZoneOffset().GetOffsetFromUTC(DateTime.Now)), mySeries.myIteratorVersion);
			}
		}

		/// <summary>
		/// Walks intraday bar times. In gapless mode and inside the stored range it moves between
		/// stored bar times found by binary search, so empty slots are skipped. Elsewhere, or when
		/// not gapless, it steps the traverser's calendar, with myCookie carrying the traverser's
		/// position.
		/// </summary>
		private class IntradayTimeIterator : TimeIterator
		{
			private DateTime myCurrentTime;
			private IntradayAggregationStrategy myStrategy;
			private TimeTraverser myTimeTraverser;
			private int myCookie;
			private int myBarPosition = -1;

			private IteratorVersion myOutsideIteratorVersion;
			private int myIteratorVersion;

			public	IntradayTimeIterator(DateTime dt, IntradayAggregationStrategy strategy, TimeTraverser t, IteratorVersion ver)
			{
				myStrategy = strategy;
				myTimeTraverser = t;

				ImbueVersion(ver);

				// Outside gapless mode, with no bars, or outside the stored range, the traverser
				// picks the slot at or before dt. Otherwise the stored bar at or before dt is
				// used, so a dt inside a gap snaps to the last bar before it.
				if(!myStrategy.Gapless
					|| myStrategy.BarsCount == 0
					|| dt < myStrategy.FirstElementDateTime()
					|| dt > myStrategy.LastElementDateTime())
				{
					myCookie = myTimeTraverser.SetToSmallerOrEqualTime(out myCurrentTime, dt);
				}
				else
				{
					int pos = myStrategy.FindBarPositionSmallerThanOrEqualToInMyBars(dt);
					myCurrentTime = myStrategy.GetDateTimeFor(pos);
				}
			}

			/// <summary>
			/// Copy constructor that takes the position and cookie as they are; MakeCopy adds the
			/// version.
			/// </summary>
			private IntradayTimeIterator(DateTime dt, IntradayAggregationStrategy strategy, TimeTraverser t, int cookie)
			{
				myStrategy = strategy;
				myTimeTraverser = t;
				myCurrentTime = dt;
				myCookie = cookie;
			}

			public void Increment()
			{
				DbgCheckVersion();

				if(!myStrategy.Gapless
					|| myStrategy.BarsCount == 0
					|| myCurrentTime < myStrategy.FirstElementDateTime()
					|| myCurrentTime > myStrategy.LastElementDateTime())
				{
					myTimeTraverser.Increment(ref myCurrentTime, ref myCookie);
				}
				else
				{
					// At the last stored bar the traverser is placed on the current time and
					// stepped, leaving the stored range.
					if(myCurrentTime == myStrategy.LastElementDateTime())
					{
						myCookie = myTimeTraverser.SetToSmallerOrEqualTime(out myCurrentTime, myCurrentTime);
						myTimeTraverser.Increment(ref myCurrentTime, ref  myCookie);
					}
					else
					{
						int pos = myStrategy.FindBarPositionSmallerThanOrEqualToInMyBars(myCurrentTime);
						myCurrentTime = myStrategy.GetDateTimeFor(pos + 1);
					}
				}
			}

			public void Decrement()
			{
				DbgCheckVersion();

				if(!myStrategy.Gapless
					|| myStrategy.BarsCount == 0
					|| myCurrentTime < myStrategy.FirstElementDateTime()
					|| myCurrentTime > myStrategy.LastElementDateTime())
				{
					myTimeTraverser.Decrement(ref myCurrentTime, ref myCookie);
				}
				else
				{
					// Mirror of Increment: at the first stored bar the traverser steps backward
					// out of the stored range.
					if(myCurrentTime == myStrategy.FirstElementDateTime())
					{
						myCookie = myTimeTraverser.SetToSmallerOrEqualTime(out myCurrentTime, myCurrentTime);
						myTimeTraverser.Decrement(ref myCurrentTime, ref myCookie);
					}
					else
					{
						int pos = myStrategy.FindBarPositionSmallerThanOrEqualToInMyBars(myCurrentTime);
						myCurrentTime = myStrategy.GetDateTimeFor(pos - 1);
					}
				}			
			}

			public DateTime Time
			{
				get
				{
					DbgCheckVersion();
					return myCurrentTime;
				}
			}

			public TimeIterator MakeCopy()
			{
				DbgCheckVersion();
				IntradayTimeIterator it = new IntradayTimeIterator(myCurrentTime, myStrategy, myTimeTraverser, myCookie);
				// The copy gets the same version object, when there is one, together with its
				// current value.
				if(myOutsideIteratorVersion != null)
					it.ImbueVersion(myOutsideIteratorVersion);
				return it;
			}

			public void ImbueVersion(IteratorVersion ver)
			{
				Param.check(ver != null);
				myOutsideIteratorVersion = ver;
				myIteratorVersion = ver.GetIteratorVersion();
			}

			private void DbgCheckVersion()
			{
			}
		}
	}

}
