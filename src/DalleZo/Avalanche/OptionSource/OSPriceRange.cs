/*
 * Describes chart axis ranges for prices, dates, volatilities and currency amounts as begin, end
 * and step values, and expands each into an array of axis points. Each range struct saves to and
 * loads from a NamedValues group under the keys Begin, End and Step. When a key is absent it falls
 * back to undefined ends and a step of 1. CreateRange walks from Begin by Step and then appends
 * End as the last point. OSMixedValue holds any of these X values, or a string, as a plain object.
 */
using System.Collections;
using System.Linq;
using DalleZo.Utility.Serialization;
using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// For chart's X axis.
	/// </summary>
	public struct OSPriceRange
	{
		public Price Begin;

		public Price End;

		public double Step;


		public OSPriceRange(double begin, double end, double step)
		{
			Begin = new Price(begin);
			End = new Price(end);
			Step = step;
		}

		public NamedValues GetValues(string nvsName)
		{
			NamedValues nvs = new NamedValues(nvsName);

			nvs["Begin"] = Begin;
			nvs["End"] = End;
			nvs["Step"] = Step;

			return nvs;
		}

		public void SetValues(NamedValues nvs)
		{
			// A null group is swapped for an empty one, so every field takes its fallback value.
			if (nvs == null)
				nvs = new NamedValues("dummy");

			Begin = (Price)nvs.SafeGet("Begin", Price.UNDEFINED);
			End = (Price)nvs.SafeGet("End", Price.UNDEFINED);
			Step = nvs.SafeGetDouble("Step", 1);
		}

		public Price[] CreateRange()
		{
			// The loop stops Step/10 short of End, so a value that lands just below End through
			// repeated addition is not emitted next to End itself. For example, Begin 600, End
			// 1400 and Step 400 give 600 and 1000 from the loop (1400 is not below 1360), then
			// End, for 600, 1000, 1400.
			ArrayList list = new ArrayList();
			//Step/10 - Process floating point error case.
			for (double val = Begin.AsDouble; val < End.AsDouble - Step/10; val += Step)
			{
				list.Add(new Price(val));
			}
			// End is appended whether or not it falls on a step, so the last gap can be shorter
			// than Step.
			list.Add(End);
			return (Price[])list.ToArray(typeof(Price));
		}
	}

	public struct OSDateRange
	{
		public Date Begin;

		public Date End;

		public int Step;


		public OSDateRange(Date begin, Date end, int step)
		{
			Begin = begin;
			End = end;
			Step = step;
		}

		public NamedValues GetValues(string nvsName)
		{
			NamedValues nvs = new NamedValues(nvsName);

			nvs["Begin"] = Begin;
			nvs["End"] = End;
			nvs["Step"] = Step;

			return nvs;
		}

		public void SetValues(NamedValues nvs)
		{
			Begin = (Date)nvs.SafeGet("Begin", Value.UndefinedDate);
			End = (Date)nvs.SafeGet("End", Value.UndefinedDate);
			Step = nvs.SafeGetInt32("Step", 1);
		}

		public Date[] CreateRange()
		{
			ArrayList list = new ArrayList();
			// Step/10 is integer division, so steps below 10 give 0 and the loop runs while date
			// is before End. For example, Begin today, End today+61 and Step 15 yield today, +15,
			// +30, +45, then End.
			for (Date date = Begin; date < End - Step/10; date += Step)
			{
				list.Add(date);
			}
			list.Add(End);
			return (Date[])list.ToArray(typeof(Date));
		}
	}

	public struct OSVolatilityRange
	{
		public TVolatility Begin;

		public TVolatility End;

		public double Step;


		public OSVolatilityRange(double begin, double end, double step)
		{
			Begin = new TVolatility(begin);
			End = new TVolatility(end);
			Step = step;
		}

		public NamedValues GetValues(string nvsName)
		{
			NamedValues nvs = new NamedValues(nvsName);

			nvs["Begin"] = Begin;
			nvs["End"] = End;
			nvs["Step"] = Step;

			return nvs;
		}

		public void SetValues(NamedValues nvs)
		{
			Begin = (TVolatility)nvs.SafeGet("Begin", TVolatility.UNDEFINED);
			End = (TVolatility)nvs.SafeGet("End", TVolatility.UNDEFINED);
			Step = nvs.SafeGetDouble("Step", 1);
		}

		public TVolatility[] CreateRange()
		{
			// Uses the same Step/10 margin as the price range, applied to the volatility's double
			// value.
			ArrayList list = new ArrayList();
			//Step/10 - Process floating point error case.
			for (double val = Begin.DoubleValue; val < End.DoubleValue - Step/10; val += Step)
			{
				list.Add(new TVolatility(val));
			}
			list.Add(End);
			return (TVolatility[])list.ToArray(typeof(TVolatility));
		}
	}


	public struct OSCurrencyRange
	{
		public TCurrency Begin;

		public TCurrency End;

		public double Step;


		public OSCurrencyRange(double begin, double end, double step)
		{
			Begin = new TCurrency(begin);
			End = new TCurrency(end);
			Step = step;
		}

		public NamedValues GetValues(string nvsName)
		{
			NamedValues nvs = new NamedValues(nvsName);

			nvs["Begin"] = Begin;
			nvs["End"] = End;
			nvs["Step"] = Step;

			return nvs;
		}

		public void SetValues(NamedValues nvs)
		{
			Begin = (TCurrency)nvs.SafeGet("Begin", TCurrency.UNDEFINED);
			End = (TCurrency)nvs.SafeGet("End", TCurrency.UNDEFINED);
			Step = nvs.SafeGetDouble("Step", 1);
		}

		public TCurrency[] CreateRange()
		{
			// Uses the same Step/10 margin, applied to the currency's double value.
			ArrayList list = new ArrayList();
			//Step/10 - Process floating point error case.
			for (double val = Begin.DoubleValue; val < End.DoubleValue - Step/10; val += Step)
			{
				list.Add(new TCurrency(val));
			}
			list.Add(End);
			return (TCurrency[])list.ToArray(typeof(TCurrency));
		}
	}


	//It is useful when i can't guess X range is Price, Date or OSVolatilityRange.
	//It doesn't have strong types being treaded well by .NET COM/OLE.
	//It assists the COM/OLE problem - solve it with a heavy garbage as object. --;
	public struct OSMixedValue
	{
		/// <summary>
		/// Holds the X value boxed. Each As property casts it, so reading it as a type other than
		/// the one stored fails at the cast.
		/// </summary>
		public object AsObject;

		public Price AsPrice
		{
			get { return (Price)AsObject; }
			set { AsObject = value; }
		}

		public Date AsDate
		{
			get { return (Date)AsObject; }
			set { AsObject = value; }
		}

		public TVolatility AsVolatility
		{
			get { return (TVolatility)AsObject; }
			set { AsObject = value; }
		}

		public TCurrency AsCurrency
		{
			get { return (TCurrency)AsObject; }
			set { AsObject = value; }
		}

		public string AsString
		{
			get { return (string)AsObject; }
			set { AsObject = value; }
		}

		public bool IsNull
		{
			get { return (AsObject == null); }
		}

		public bool IsString
		{
			get
			{
				if (IsNull)
					return false;
				return (AsObject is string);
			}
		}
	}
}
