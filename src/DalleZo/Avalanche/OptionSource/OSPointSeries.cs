/*
 * Aggregates values for option charts and keeps a chart series' number format matched to an option
 * record set. TDoubleAgg and TImpVolAgg average their inputs and skip NaN values; TImpVolAgg keeps
 * put and call sums apart. OSYValue bundles the Y values of one point, and OSPoint pairs them with
 * a loosely typed X. OSPointSeries subscribes to the record set's DataChanged and StructureChanged
 * events. On each event it re-derives the format definition and raises FormatDefChanged when that
 * changes, and Dispose detaches both handlers.
 */
using System;

using DalleZo.Utility;

using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Running sum and count whose average stays NaN until a non-NaN value arrives. A NaN sum also
	/// counts as empty, which is the state Clear leaves behind.
	/// </summary>
	public struct TDoubleAgg
	{
		private double mySum;
		private int myCount;

		public double Avg
		{
			get
			{
				if (myCount <= 0)
					return double.NaN;
				return mySum / myCount;
			}
		}

		public bool IsEmpty
		{
			get { return (myCount == 0 || double.IsNaN(mySum)); }
		}

		public void Clear()
		{
			mySum = double.NaN;
			myCount = 0;
		}

		public void Set(double d)
		{
			mySum = d;
			// A NaN value leaves the count at zero, so the aggregate stays empty.
			myCount = double.IsNaN(d) ? 0 : 1;
		}

		public void Add(double d)
		{
			// Routing the first value through Set replaces the NaN sum left by Clear; adding to
			// that sum would keep it NaN for good.
			if (IsEmpty)
			{
				Set(d);
				return;
			}

			if (!double.IsNaN(d))
			{
				mySum += d;
				++myCount;
			}
		}

		/// <summary>
		/// Lets an aggregate stand wherever a double is expected; for example, adding 2 and 4 gives
		/// 3.
		/// </summary>
		public static implicit operator double(TDoubleAgg dAgg)
		{
			return dAgg.Avg;
		}
	}

	/// <summary>
	/// Keeps separate put and call averages. Both is their midpoint, or whichever side exists: puts
	/// 0.20 and 0.24 average 0.22, calls at 0.30 give Both 0.26.
	/// </summary>
	public struct TImpVolAgg
	{
		private double myPutSum;
		private double myCallSum;
		private int myPutCount;
		private int myCallCount;

		public bool HasPut
		{
			get { return (myPutCount > 0); }
		}

		public bool HasCall
		{
			get { return (myCallCount > 0); }
		}

		public bool HasAny
		{
			get { return (HasPut || HasCall); }
		}

		public double Put
		{
			get { return calcAvg(myPutSum, myPutCount); }
		}

		public double Call
		{
			get { return calcAvg(myCallSum, myCallCount); }
		}

		public double Both
		{
			get { return calcMid(Put, Call); }
		}

		public void Clear()
		{
			myPutSum = myCallSum = double.NaN;
			myPutCount = myCallCount = 0;
		}

		public void Add(double d, bool isPutOption)
		{
			if (isPutOption)
			{
				add(ref myPutSum, ref myPutCount, d);
				return;
			}
			add(ref myCallSum, ref myCallCount, d);
		}

		private void add(ref double sum, ref int cnt, double val)
		{
			if (double.IsNaN(val))
				return;

			// The first value overwrites the sum instead of adding to it, because Clear leaves the
			// sum NaN.
			if (cnt == 0)
			{
				cnt = 1;
				sum = val;
				return;
			}

			++cnt;
			sum += val;
		}

		private static double calcAvg(double sum, int cnt)
		{
			if (cnt <= 0)
				return double.NaN;
			return sum / cnt;
		}

		/// <summary>
		/// NaN marks a side with no data, so the other side is returned alone; when both are NaN
		/// the result is NaN.
		/// </summary>
		private static double calcMid(double d1, double d2)
		{
			if (double.IsNaN(d1))
				return d2;
			if (double.IsNaN(d2))
				return d1;
			return (d1 + d2) / 2;
		}
	}

	public struct OSYValue
	{
		public Price TheoreticalPrice;
		public double Profit;
		public TGreek Delta;
		public TGreek Gamma;
		public TGreek Theta;
		public TGreek Vega;
		public TCurrency USD_TheoreticalPrice;
		public TCurrency USD_Profit;
		public TCurrency USD_Theta;
		public TCurrency USD_Vega;
		public TImpVolAgg ImpVol;
		public double History;


		public void Clear()
		{
			TheoreticalPrice = Price.UNDEFINED;
			Profit = double.NaN;
			Delta = TGreek.UNDEFINED;
			Gamma = TGreek.UNDEFINED;
			Theta = TGreek.UNDEFINED;
			Vega = TGreek.UNDEFINED;
			USD_TheoreticalPrice = TCurrency.UNDEFINED;
			USD_Profit = TCurrency.UNDEFINED;
			USD_Theta = TCurrency.UNDEFINED;
			USD_Vega = TCurrency.UNDEFINED;
			ImpVol.Clear();
			History = double.NaN;
		}

		/// <summary>
		/// Only History is set; the other fields keep the struct's default values, because Clear is
		/// not called.
		/// </summary>
		public static OSYValue SetHistory(double val)
		{
			OSYValue y = new OSYValue();
			y.History = val;
			return y;
		}
	}

	public struct OSPoint
	{
		public OSMixedValue X;
		public OSYValue Y;


		/// <summary>
		/// Stores x through OSMixedValue, so the X can be a price, date, volatility, currency or
		/// string.
		/// </summary>
		public OSPoint(object x, OSYValue y)
		{
			X.AsObject = x;
			Y = y;
		}
	}

	/// <summary>
	/// Points wraper --
	/// 1. Assist easy connecting a chart series and an option record set structure.
	///    It holds not only point array, but also a full option series.
	/// 2. Event FormatDefChanged will saves the problem check option record when option record's status is UpdatedNotFound.
	/// </summary>
	public class OSPointSeries : IDisposable
	{
		public OSMixedValue Contour;

		public OSPoint[] Points;


		private IOSRecordSet myRecordSet;

		private FormatDefinition myFormatDef;


		public OSPointSeries(IOSRecordSet recordSet)
		{
			myRecordSet = recordSet;
			if (myRecordSet != null)
			{
				myRecordSet.DataChanged += new OSRecordSetEventHandler(recordSet_DataChanged);
				myRecordSet.StructureChanged += new OSRecordSetEventHandler(recordSet_StructureChanged);
			}
			// Runs even for a null record set, which falls through to the default format. No
			// handler can be attached to FormatDefChanged yet at this point.
			setFormatDefinition(myRecordSet);
		}

		public void Dispose()
		{
			if (myRecordSet != null)
			{
				// Removing a new delegate for the same instance method detaches the handler added
				// in the constructor.
				myRecordSet.DataChanged -= new OSRecordSetEventHandler(recordSet_DataChanged);
				myRecordSet.StructureChanged -= new OSRecordSetEventHandler(recordSet_StructureChanged);
				myRecordSet = null;
				myFormatDef = null;
			}
		}

		public FormatDefinition FormatDef
		{
			get { return myFormatDef; }
		}

		public event OSPointSeriesEventHandler FormatDefChanged;


		/// <summary>
		/// Chooses the format in priority order: first the first underlier's instrument, then the
		/// first OSOptionRecord found in Records, and otherwise a newly created default format.
		/// </summary>
		internal void setFormatDefinition(IOSRecordSet recordSet)
		{
			if (recordSet != null)
			{
				if (recordSet.FirstUnderlier != null)
				{
					setFormatDefinition(recordSet.FirstUnderlier.InnerInstrument.FormatDefinition);
					return;
				}

				if (recordSet.Records != null)
				{
					foreach (IOSRecord rec in recordSet.Records)
					{
						if(rec is OSOptionRecord)
						{
							setFormatDefinition(rec.InnerInstrument.FormatDefinition);
							return;
						}
					}
				}
			}

			{
				//DrawChartDefaultFormat
				FormatDefinition fmtdef = FormatDefinition.Create(2, 1, 1);
				setFormatDefinition(fmtdef);
			}
		}

		internal void setFormatDefinition(FormatDefinition value)
		{
			// A value equal to the current one returns early, so FormatDefChanged fires only on a
			// change.
			if (myFormatDef == value)
				return;

			myFormatDef = value;
			// A null format is replaced by the default, so FormatDef is never null after this
			// call.
			if (myFormatDef == null)
			{
				//DrawChartDefaultFormat
				myFormatDef = FormatDefinition.Create(2, 1, 1);
			}

			if (FormatDefChanged != null)
				FormatDefChanged(this);
		}

		/// <summary>
		/// Both events rerun the same selection, since either one can change which record supplies
		/// the format.
		/// </summary>
		private void recordSet_DataChanged(IOSRecordSet source)
		{
			setFormatDefinition(myRecordSet);
		}

		private void recordSet_StructureChanged(IOSRecordSet source)
		{
			setFormatDefinition(myRecordSet);
		}
	}
}
