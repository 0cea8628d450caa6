/*
 * Draws, hit-tests and snaps to price bars of a time series that must carry High and Low fields,
 * leaving the bar shape to subclasses through callback interfaces. Each walk over the series
 * follows one pattern: take the last item at or before the start time, step forward once if that
 * item is at the head or earlier than the start, then visit items up to and including the end
 * time. Drawing converts open, high, low and close to screen y, using NaN for open or close when
 * the field is absent, and hands each bar to the callback, optionally with a flag for alternating
 * bands. The value-scale ornament built in both constructors pulls its data back through
 * GetOrnamentData.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts
{
	[System.Serializable]
	public abstract class HighAndLowBasedPlot : SimplePlotBase, IDeserializationCallback, Snappable
	{
		#region Constructor

		/// <summary>
		/// Requires a non-null owner and colour array, stores them with the priority, then binds
		/// event handlers before building the ornament whose data provider delegate points at
		/// GetOrnamentData.
		/// </summary>
		public HighAndLowBasedPlot(ChartDataSource dataSource, LayerObject owner, Color[] colorWithAlternate, VisualObjectPriority priority)
			: base(dataSource)
		{
			Param.NotNull(owner, colorWithAlternate);

			myOwner = owner;
			SetColorWithAlternate(colorWithAlternate);
			myPriority = priority;

			BindEventHandlers();
			myOrnament = new UniversalValueScaleOrnament( new OrnamentDataProvider(GetOrnamentData) );
		}

		/// <summary>
		/// Takes no colour array and does not call SetColorWithAlternate; the reader and
		/// shared-object map go to the base constructor instead, and only the owner is checked for
		/// null.
		/// </summary>
		protected HighAndLowBasedPlot(ChartDataSource dataSource, LayerObject owner, VisualObjectPriority priority, XmlReader reader, IdToObjectMap sharedObjects)
			: base(dataSource, reader, sharedObjects)
		{
			Param.NotNull(owner);

			myOwner = owner;
			myPriority = priority;

			BindEventHandlers();
			myOrnament = new UniversalValueScaleOrnament( new OrnamentDataProvider(GetOrnamentData) );
		}

		/// <summary>
		/// Explicit interface implementation that forwards the serialization callback to
		/// OnDeserialization.
		/// </summary>
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			OnDeserialization();
		}

		#endregion		

		#region Abstract

		// IVisualObject interface
		//


		public override Layer Layer { get { return myLayer; } }

		#endregion

		#region IVisualObject Overrides

		/// <summary>
		/// Changes to any of these six fields count as relevant to this plot; Last is included even
		/// though none of the drawing here reads it.
		/// </summary>
		protected override bool IsRelevantField(TimeSeriesField field)
		{
			return field == StandardFields.Open || field == StandardFields.High || field == StandardFields.Low || field == StandardFields.Close || field == StandardFields.MidPoint || field == StandardFields.Last;
		}

		/// <summary>
		/// Returns a NaN range when High or Low is missing or when no item falls at or after from.
		/// Otherwise both high and low feed the minimum and the maximum, so a bar whose low exceeds
		/// its high still widens the range correctly.
		/// </summary>
		public override DoubleRange GetVisibleDataRange(Graphics g, RenderingContext context, DateTime from, DateTime to)
		{
			TimeSeriesField[] fields = myTimeSeries.Fields;

			if (Array.IndexOf(fields, StandardFields.High) == -1 || Array.IndexOf(fields, StandardFields.Low) == -1)
				return new DoubleRange(double.NaN, double.NaN);

			double min = double.NaN;
			double max = double.NaN;

			TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator(from);

			// Both checks run in turn: a head iterator is advanced first, and the item it lands on
			// is then advanced again if it is still earlier than from.
			if (it.IsAtHead())
				if (!it.Increment())
					return new DoubleRange(double.NaN, double.NaN);
			
			if (it.Time < from)
				if (!it.Increment())
					return new DoubleRange(double.NaN, double.NaN);
			
			do
			{
				// Items stamped exactly at to are included; the check also runs on the first item,
				// so a first item past to yields the NaN range.
				if (to < it.Time)
					break;

				double high = it.ReadDoubleField(StandardFields.High);
				double low = it.ReadDoubleField(StandardFields.Low);

				min = Value.Min(low, min);
				min = Value.Min(high, min);
				max = Value.Max(high, max);
				max = Value.Max(low, max);
			}
			while (it.Increment());

			return new DoubleRange(min, max);
		}

		/// <summary>
		/// Widens the cursor x by the tolerance on each side to get a time window, then tests each
		/// bar in it. For example, a bar centred at x 100 with width 7 and a tolerance of 3 accepts
		/// x from 94 to 106, since 7 / 2 is 3 in integer division.
		/// </summary>
		public override bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context)
		{
			if (!DoesTimeSeriesHaveHighAndLow())
				return false;

			int halfToleranceX = DrawingTweaks.HitTestingToleranceX;
			int halfToleranceY = DrawingTweaks.HitTestingToleranceY;

			DateTime from = context.XTODateTime(x - halfToleranceX);
			DateTime to = context.XTODateTime(x + halfToleranceX);

			TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator(from);

			if (it.IsAtHead() || it.Time < from)
				if (!it.Increment())
					return false;

			while (it.Time <= to)
			{
				DateTime t = it.Time;

				int xT = context.DateTimeToXMid(t);
				int barWidth = context.GetBarWidthForPainting(t);				
				
				if (xT - barWidth / 2 - halfToleranceX <= x && x <= xT + barWidth / 2 + halfToleranceX)
				{
					double high = it.ReadDoubleField(StandardFields.High);
					double low = it.ReadDoubleField(StandardFields.Low);

					float yHigh = context.ValueToY(high);
					float yLow = context.ValueToY(low);

					// The vertical test assumes the high maps to a smaller y than the low, that
					// is, screen y grows downward, and pads both ends by the tolerance.
					if (yHigh - halfToleranceY < y && y < yLow + halfToleranceY)
						return true;
				}

				if (!it.Increment())
					break;
			}

			return false;
		}

		private bool DoesTimeSeriesHaveHighAndLow()
		{
			TimeSeriesField[] fields = myTimeSeries.Fields;

			return Array.IndexOf(fields, StandardFields.High) != -1 && Array.IndexOf(fields, StandardFields.Low) != -1;
		}

		#endregion

		#region AlternateDraw

		/// <summary>
		/// Callback for the alternating drawings; it receives screen y values, the bar's centre x,
		/// its painting width, and whether the bar lies in an alternate band.
		/// </summary>
		protected interface AlternateDrawBarFunction
		{
			void AlternateDrawBar(Graphics g, float open, float high, float low, float close, int x, int barWidth, bool isAlternate);
		}

		/// <summary>
		/// Unlike the other drawing methods, the time range comes from the graphics clip bounds,
		/// extended one pixel past the right edge, rather than from the client width. Close falls
		/// back to MidPoint, and each bar's band comes from the calendar rule in IsAlternate.
		/// </summary>
		protected void AlternateDraw(Graphics g, LayerRenderingContext context, AlternateDrawBarFunction alternateDrawBar)
		{
			Param.NotNull(g, context);

			TimeSeriesField[] fields = myTimeSeries.Fields;

			if (Array.IndexOf(fields, StandardFields.High) == -1 || Array.IndexOf(fields, StandardFields.Low) == -1)
				return;

			TimeSeriesField openField = TimeSeriesField.None;
			if (Array.IndexOf(fields, StandardFields.Open) != -1)
				openField = StandardFields.Open;

			TimeSeriesField closeField = TimeSeriesField.None;
			if (Array.IndexOf(fields, StandardFields.Close) != -1)
				closeField = StandardFields.Close;
			else if (Array.IndexOf(fields, StandardFields.MidPoint) != -1)
				closeField = StandardFields.MidPoint;

			DateTime from = context.XTODateTime((int)g.VisibleClipBounds.Left);
			DateTime to = context.XTODateTime((int)g.VisibleClipBounds.Right + 1);

			TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator(from);

			if (it.IsAtHead() || it.Time < from)
				if (!it.Increment())
					return;

			while (it.Time <= to)
			{
				int barWidth = context.GetBarWidthForPainting(it.Time);
				double open = openField != TimeSeriesField.None ? it.ReadDoubleField(openField) : double.NaN;
				double high = it.ReadDoubleField(StandardFields.High);
				double low = it.ReadDoubleField(StandardFields.Low);
				double close = closeField != TimeSeriesField.None ? it.ReadDoubleField(closeField) : double.NaN;

				float yOpen = context.ValueToY(open);
				float yHigh = context.ValueToY(high);
				float yLow = context.ValueToY(low);
				float yClose = context.ValueToY(close);
				int x = context.DateTimeToXMid(it.Time);

				alternateDrawBar.AlternateDrawBar(g, yOpen, yHigh, yLow, yClose, x, barWidth, IsAlternate(it.Time));

				if (!it.Increment())
					break;
			}
		}

		/// <summary>
		/// Day 7 of January in year 1 is a Sunday, because DateTime counts from a Monday; week
		/// counts taken from this anchor therefore roll over at Sunday midnight.
		/// </summary>
		private static DateTime ourSundayLongAgo = new DateTime(1, 1, 7);

		/// <summary>
		/// Picks the band from the calendar: daily bars alternate by month, so a bar in March
		/// (month 3) is alternate; weekly and monthly bars alternate by year. Intraday bars
		/// alternate by session, and tick and quote series never alternate.
		/// </summary>
		private bool IsAlternate(DateTime t)
		{
			Aggregation aggregation = myTimeSeries.GetAggregation();

			switch (aggregation.AggregationType)
			{
				case AggregationType.BidsAsksAndTrades:
					return false;
				case AggregationType.Tick:
					return false;
				case AggregationType.Intraday:
					return IsIntradayAlternate(t);
				case AggregationType.Daily:
					return t.Month % 2 == 1;
				case AggregationType.Weekly:
					return t.Year % 2 == 1;
				case AggregationType.Monthly:
					return t.Year % 2 == 1;
				default:
					return false;
			}
		}

		/// <summary>
		/// Alternates in blocks of numBars bars instead of calendar units. offset counts positions
		/// modulo 2*numBars, and offsets at or above numBars are alternate. For example, with
		/// numBars 5, offsets 0 to 4 draw normally and 5 to 9 draw alternate, and then the count
		/// wraps to 0. The range covers the whole client width.
		/// </summary>
		protected void AlternateDraw(Graphics g, LayerRenderingContext context, AlternateDrawBarFunction alternateDrawBar, int numBars)
		{
			Param.NotNull(g, context);

			TimeSeriesField[] fields = myTimeSeries.Fields;

			if (Array.IndexOf(fields, StandardFields.High) == -1 || Array.IndexOf(fields, StandardFields.Low) == -1)
				return;

			TimeSeriesField openField = TimeSeriesField.None;
			if (Array.IndexOf(fields, StandardFields.Open) != -1)
				openField = StandardFields.Open;

			TimeSeriesField closeField = TimeSeriesField.None;
			if (Array.IndexOf(fields, StandardFields.Close) != -1)
				closeField = StandardFields.Close;
			else if (Array.IndexOf(fields, StandardFields.MidPoint) != -1)
				closeField = StandardFields.MidPoint;

			DateTime from = context.XTODateTime(0);
			DateTime to = context.XTODateTime(context.ClientSize.Width);
			
			// In order to correctly mark the beginning of each cycle
			// we need to start not from time t_from, but from
			// previous time t' so that p(t') != p(t)
			//
			// Messy code follows, though I tried my best
			//
			TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator(from);
			// The second iterator walks the series' times separately, and every step it takes
			// between two drawn items advances offset by one.
			TimeIterator prevTimeIt = myTimeSeries.GetSmallerOrEqualTimeIterator(from);

			if (it.IsAtHead() || it.Time < from)
				if (!it.Increment())
					return;

			// Brings the time iterator up to the first drawn item so that later counting starts
			// from the same point.
			while (prevTimeIt.Time < it.Time)
				prevTimeIt.Increment();
			
			// Again, events are first processed along the second iterator
			// so that, at the beginning of spin, we will have an offset
			// corresponding to the very first Item in our time series:
			//
			int offset = -1;
			
			// prevT starts at the first item, but the offset of -1 still forces GetOffset on the
			// first bar.
			DateTime prevT = it.Time;
			while (it.Time <= to)
			{
				int barWidth = context.GetBarWidthForPainting(it.Time);
				double open = openField != TimeSeriesField.None ? it.ReadDoubleField(openField) : double.NaN;
				double high = it.ReadDoubleField(StandardFields.High);
				double low = it.ReadDoubleField(StandardFields.Low);
				double close = closeField != TimeSeriesField.None ? it.ReadDoubleField(closeField) : double.NaN;

				float yOpen = context.ValueToY(open);
				float yHigh = context.ValueToY(high);
				float yLow = context.ValueToY(low);
				float yClose = context.ValueToY(close);
				int x = context.DateTimeToXMid(it.Time);

				// The offset is rebuilt from an absolute position on the first bar and whenever a
				// cycle boundary is crossed (a new session for intraday, a new year for daily), so
				// the blocks restart at each boundary instead of carrying on from the previous
				// count.
				if (offset == -1 || ShouldGetOffset(it.Time, prevT, numBars))
					offset = GetOffset(it.Time, numBars);
				
				alternateDrawBar.AlternateDrawBar(g, yOpen, yHigh, yLow, yClose, x, barWidth, (offset >= numBars) /* isAlternate */);
				
				prevT = it.Time;

				if (!it.Increment())
					break;

				// The wrap keeps offset within 0 to 2*numBars - 1 however many time steps separate
				// two items.
				for (; prevTimeIt.Time < it.Time; prevTimeIt.Increment())
				{
					++offset;
					if (offset >= 2*numBars)
						offset = 0;
				}
			}
		}
		
		
		/// <summary>
		/// Only intraday bars, on a session change, and daily bars, on a year change, trigger a
		/// recount. Weekly and monthly bars keep the running count after the first bar.
		/// </summary>
		private bool ShouldGetOffset(DateTime t, DateTime prevT, int numBars)
		{
			Aggregation aggregation = myTimeSeries.GetAggregation();

			switch (aggregation.AggregationType)
			{
				case AggregationType.BidsAsksAndTrades:
					return false;
				case AggregationType.Tick:
					return false;
				case AggregationType.Intraday:
					CanonicalSession[] sessions = myTimeSeries.GetSessions();

					IntradayTraverser traverser = new IntradayTraverser(aggregation.IntradayMinutes, sessions, null /*session filter*/, myTimeZoneOffset.GetOffsetFromUTC(t));

					DateTime sessionStart = traverser.GetBeginningOfSession(t);
					DateTime prevSessionStart = traverser.GetBeginningOfSession(prevT);

					return sessionStart != prevSessionStart;
				case AggregationType.Daily:
					return t.Year != prevT.Year;
				case AggregationType.Weekly:
					return false;
				case AggregationType.Monthly:
					return false;
				default:
					return false;
			}
		}

		/// <summary>
		/// Gives a bar's position within the 2*numBars cycle. Intraday counts time steps from the
		/// session start, and daily counts them from January 1. Weekly uses whole weeks since the
		/// Sunday anchor, and monthly uses 12*year+month. For example, with numBars 3, month 4 of
		/// year 10 gives 124 % 6 = 4, which is alternate because 4 &gt;= 3.
		/// </summary>
		private int GetOffset(DateTime t, int numBars)
		{
			Aggregation aggregation = myTimeSeries.GetAggregation();

			switch (aggregation.AggregationType)
			{
				case AggregationType.BidsAsksAndTrades:
					return 0;
				case AggregationType.Tick:
					return 0;
				case AggregationType.Intraday:
					CanonicalSession[] sessions = myTimeSeries.GetSessions();

					IntradayTraverser traverser = new IntradayTraverser(aggregation.IntradayMinutes, sessions, null /*session filter*/, myTimeZoneOffset.GetOffsetFromUTC(t));

					DateTime sessionStart = traverser.GetBeginningOfSession(t);
					
					// Starts from the last time at or before the session start and counts one step
					// per time strictly before t, wrapping at prod.
					TimeIterator timeIt = myTimeSeries.GetSmallerOrEqualTimeIterator(sessionStart);

					int prod = 2*numBars;

					int result = 0;
					while (timeIt.Time < t)
					{
						++result;
						if (result >= prod)
							result = 0;
						timeIt.Increment();
					}

					return result;
				case AggregationType.Daily:
					// The same counting as for intraday, with the start of t's calendar year as
					// the anchor.
					DateTime yearStart = new DateTime(t.Year, 1, 1);
					TimeIterator timeIt2 = myTimeSeries.GetSmallerOrEqualTimeIterator(yearStart);

					int prod2 = 2*numBars;

					int result2 = 0;
					while (timeIt2.Time < t)
					{
						++result2;
						if (result2 >= prod2)
							result2 = 0;
						timeIt2.Increment();
					}

					return result2;
				case AggregationType.Weekly:
					// Whole days since the anchor divided by 7, so a time 15 days after it lands
					// in week 2.
					long numWeeksSinceSundayLongAgo = (t - ourSundayLongAgo).Ticks / TimeSpan.TicksPerDay / 7L;

					return (int)(numWeeksSinceSundayLongAgo % (2*numBars));
				case AggregationType.Monthly:
					return (12*t.Year+t.Month) % (2*numBars);
				default:
					return 0;
			}
		}

		/// <summary>
		/// Alternates by the parity of the session index. With an odd number of sessions per week,
		/// the last session of one week and the first of the next would share parity, so every odd
		/// week adds the session count to the index. For example, with 5 sessions, index 0 becomes
		/// 5 in odd weeks and reads as alternate.
		/// </summary>
		private bool IsIntradayAlternate(DateTime t)
		{
			CanonicalSession[] sessions = myTimeSeries.GetSessions();

			int session = TimeToSession.GetSessionToWhichTimeBelongs(t, myTimeZoneOffset.GetOffsetFromUTC(t), sessions);
		
			// Handle the case where we have an odd number of sessions
			if ((sessions.Length & 1) != 0)
			{
				long ticksSinceSundayLongAgo = (t - ourSundayLongAgo).Ticks;
				// Shifts the week count so that weeks begin at the first session's starting minute
				// of the week rather than at Sunday midnight.
				long offsetSinceBeginningOfSunday = ticksSinceSundayLongAgo - TimeSpan.TicksPerMinute*sessions[0].StartingMinuteOfWeek;

				long numWeeksSinceSundayLongAgo = offsetSinceBeginningOfSunday / TimeSpan.TicksPerDay / 7L;

				// this is going to break if the first two sessions of the week are rotten..
				if ((numWeeksSinceSundayLongAgo & 1) != 0)
					session += sessions.Length;
			}
			
			return session % 2 == 0;
		}

		// More general visualization for time series with OHLC data. Passes back to the given DrawBarFunction callback the non-NaN coordinates of
		// open time series, if open time series are present, else NaN
		// of high, low and close time series are in the time series then they are passed to the callback as well, passing NaN for all those
		// time series that are not present in the time series
		protected interface DrawBarFunction
		{
			void DrawBar(Graphics g, float open, float high, float low, float close, int x, int barWidth);
		}
		
		/// <summary>
		/// Same walk as AlternateDraw but without band flags; the range runs from x 0 to the client
		/// width.
		/// </summary>
		protected void Draw(Graphics g, LayerRenderingContext context, DrawBarFunction drawBar)
		{
			Param.NotNull(g, context);

			TimeSeriesField[] fields = myTimeSeries.Fields;

			// High and low are required.
			if (Array.IndexOf(fields, StandardFields.High) == -1 || Array.IndexOf(fields, StandardFields.Low) == -1)
				return;

			TimeSeriesField openField = TimeSeriesField.None;
			if (Array.IndexOf(fields, StandardFields.Open) != -1)
				openField = StandardFields.Open;

			TimeSeriesField closeField = TimeSeriesField.None;
			if (Array.IndexOf(fields, StandardFields.Close) != -1)
				closeField = StandardFields.Close;
			else if (Array.IndexOf(fields, StandardFields.MidPoint) != -1)
				closeField = StandardFields.MidPoint;

			DateTime from = context.XTODateTime(0);
			DateTime to = context.XTODateTime(context.ClientSize.Width);

			TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator(from);

			if (it.IsAtHead() || it.Time < from)
				if (!it.Increment())
					return;

			while (it.Time <= to)
			{
				int barWidth = context.GetBarWidthForPainting(it.Time);
				double open = openField != TimeSeriesField.None ? it.ReadDoubleField(openField) : double.NaN;
				double high = it.ReadDoubleField(StandardFields.High);
				double low = it.ReadDoubleField(StandardFields.Low);
				double close = closeField != TimeSeriesField.None ? it.ReadDoubleField(closeField) : double.NaN;
				
				float yOpen = context.ValueToY(open);
				float yHigh = context.ValueToY(high);
				float yLow = context.ValueToY(low);
				float yClose = context.ValueToY(close);
				int x = context.DateTimeToXMid(it.Time);

				drawBar.DrawBar(g, yOpen, yHigh, yLow, yClose, x, barWidth);

				if (!it.Increment())
					break;
			}
		}

		#endregion

		#region Queries

		/// <summary>
		/// The ornament type decides the output. A value ornament carries formatted text, while an
		/// arrow carries only the value, and the two pass the background and plot colours in
		/// opposite order. Any other type yields an empty ornament with NaN and empty colours.
		/// </summary>
		public OrnamentData GetOrnamentData(ValueScale scale, Graphics g, RenderingContext context, ValueScaleRenderingContext context2)
		{
			switch( GetOrnamentType() )
			{
				case OrnamentType.Value:
				{
					double value = GetOrnamentValue();
					string formattedValue = myFormatDef.FormatDef.Format(value);
					return new OrnamentData(OrnamentType.Value, formattedValue, value, myLayer.ChartColors.Background, Color);
				}
				case OrnamentType.Arrow:
				{
					double value = GetOrnamentValue();
					return new OrnamentData( OrnamentType.Arrow, null, value, Color, myLayer.ChartColors.Background );
				}
				default:
					return new OrnamentData( OrnamentType.None, null, double.NaN, Color.Empty, Color.Empty );
			}
		}

		/// <summary>
		/// Reads close, or MidPoint when close is absent, from the last item at or before the time
		/// scale's reference time. It yields NaN when neither field exists or no such item is
		/// found.
		/// </summary>
		private double GetOrnamentValue()
		{
			TimeSeriesField[] fields = myTimeSeries.Fields;
			
			TimeSeriesField readField = TimeSeriesField.None;
			if ( Array.IndexOf(fields, StandardFields.Close) != -1 )
				readField = StandardFields.Close;
			else if ( Array.IndexOf(fields, StandardFields.MidPoint) != -1 )
				readField = StandardFields.MidPoint;

			if ( readField != TimeSeriesField.None )
			{
				TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator( myLayer.TimeScale.ReferenceTime );

				if ( !it.IsAtHead() )
				{
					return it.ReadDoubleField(readField);
				}
				else
					return double.NaN;
			}
			else
				return double.NaN;
		}
		
		
		#endregion


		#region Utilities

		/// <summary>
		/// Only the vertical gap counts; the x arguments do not affect the result, so snap
		/// candidates are ranked purely by their distance in y.
		/// </summary>
		private static double GetDistance(double x1, double y1, double x2, double y2)
		{
			return Math.Abs(y1 - y2);
		}

		#endregion

		#region ISnapCandidate

		/// <summary>
		/// Resets the snap to SnapData.Zero, then snaps only when an item sits exactly at the time
		/// under x and x lies inside that bar's span. Candidates are tried in the order high, low,
		/// open, close, and each replaces the current snap only when it is strictly closer than the
		/// current score. The snapped X is the bar's right edge. For example, with a score of 15, a
		/// cursor at y 100, a high at y 90 and a close at y 95, the snap goes first to the high
		/// (distance 10) and then to the close (distance 5).
		/// </summary>
		public virtual void GetSnapPointAt(int x, int y, Graphics g, LayerRenderingContext context, ref SnapData snapPoint)
		{
			snapPoint = SnapData.Zero;

			if (!DoesTimeSeriesHaveHighAndLow())
				return;

			TimeSeriesField closeField = TimeSeriesField.None;
			if (Array.IndexOf(myTimeSeries.Fields, StandardFields.Close) != -1)
				closeField = StandardFields.Close;
			else if (Array.IndexOf(myTimeSeries.Fields, StandardFields.MidPoint) != -1)
				closeField = StandardFields.MidPoint;

			bool hasOpen = Array.IndexOf(myTimeSeries.Fields, StandardFields.Open) != -1;

			int tolX = DrawingTweaks.HitTestingToleranceX;
			// The snapping tolerance is five times the hit-testing tolerance and serves as the
			// starting score.
			int tolY = DrawingTweaks.HitTestingToleranceY*5;

			DateTime t = context.XTODateTime(x);

			TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator(t);

			if (it.IsAtHead() || it.Time != t)
				return;

			double score = tolY;

			// process time
			int xT = context.DateTimeToX(t);
			// Uses the bar's left x and full width here, not the centre and painting width used
			// for drawing, so the bar covers x from xT up to but not including xT + barWidth.
			int barWidth = context.GetBarWidth(t);
			int xT_left = xT;
			int xT_right = xT + barWidth;

			if (xT <= x && x < xT + barWidth)
			{
				double high = it.ReadDoubleField(StandardFields.High);
				float yHigh = context.ValueToY(high);

				double low = it.ReadDoubleField(StandardFields.Low);
				float yLow = context.ValueToY(low);

				// A cursor above the high or below the low by more than the current score still
				// snaps to that extreme, and the method returns at once in that case.
				bool isHighAbove = y < yHigh && GetDistance(xT_left, yHigh, x, y) > score;
				bool isLowBelow = y > yLow && GetDistance(xT_left, yLow, x, y) > score;

				// try to update high
				if (GetDistance(xT_left, yHigh, x, y) < score || isHighAbove)
				{
					snapPoint.DTime = t;
					snapPoint.Value = high;

					snapPoint.X = xT_right;
					snapPoint.Y = yHigh;

					score = GetDistance(xT_left, yHigh, x, y);

					if (isHighAbove)
						return;
				}

				// try to update low
				if (GetDistance(xT_left, yLow, x, y) < score || isLowBelow)
				{
					snapPoint.DTime = t;
					snapPoint.Value = low;

					snapPoint.X = xT_right;
					snapPoint.Y = yLow;

					score = GetDistance(xT_left, yLow, x, y);

					if (isLowBelow)
						return;
				}

				// try to update open
				if (hasOpen)
				{
					double open = it.ReadDoubleField(StandardFields.Open);

					if (Value.IsDefined(open))
					{
						float yOpen = context.ValueToY(open);

						if (GetDistance(xT_left, yOpen, x, y) < score)
						{
							snapPoint.DTime = t;
							snapPoint.Value = open;

							snapPoint.X = xT_right;
							snapPoint.Y = yOpen;

							score = GetDistance(xT_left, yOpen, x, y);
						}
					}
				}

				// try to update close
				if (closeField != TimeSeriesField.None)
				{
					double close = it.ReadDoubleField(closeField);

					if (Value.IsDefined(close))
					{
						float yClose = context.ValueToY(close);

						if (GetDistance(xT_left, yClose, x, y) < score)
						{
							snapPoint.DTime = t;
							snapPoint.Value = close;

							snapPoint.X = xT_right;
							snapPoint.Y = yClose;

							if (Math.Abs(yClose - y) < score)
								score = GetDistance(xT_left, yClose, x, y);
						}
					}
				}
			}
		}

		#endregion
	}
}
