/*
 * Builds reusable streaming time-series studies on top of VectorFunction, with NaN standing for an
 * undefined value: rolling sums and counts, simple, exponential, rolling, weighted and triangular
 * averages, rolling highs and lows, volatility and efficiency ratios, RSI, MACD, momentum, rate of
 * change, and bull or bear signals built from them. Each public factory scans the shared ArrayList
 * for a node of the same nested type whose ParameterEquals matches and returns it, so equal
 * sub-calculations share one node; otherwise it constructs a new one. Every constructor stores its
 * parameters, then gets its dependencies through these same factories, and only then sets
 * InputFunctions from GetInputFunctionsInternal, so field assignments must stay ahead of that last
 * call. SetInputRequirements tells each input how many steps back this node reads. ComputeNext
 * produces one value per step from inputs at offset 0 and older offsets and, in recursive nodes,
 * from the node's own value at offset 1.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	/// <summary>
	/// Holds the static helpers used by the nested nodes and the cache-or-create factories that
	/// wire those nodes together.
	/// </summary>
	public sealed class StandardStudyFunctions
	{

		/// <summary>
		/// Only NaN counts as undefined, so positive and negative infinity are treated as defined
		/// values.
		/// </summary>
		public static bool IsDefined(double value)
		{
			return !Double.IsNaN(value);
		}

		public static bool IsUndefined(double value)
		{
			return Double.IsNaN(value);
		}

		/// <summary>
		/// True only when neither argument is NaN; the recursive nodes use it before combining a
		/// current value with a previous one.
		/// </summary>
		public static bool BothDefined(double first,double second)
		{
			return IsDefined(first) && IsDefined(second);
		}

		/// <summary>
		/// Returns first unless it is NaN, in which case second is returned even if second is also
		/// NaN.
		/// </summary>
		public static double PickDefined(double first,double second)
		{
			return !IsDefined(first)?second:first;
		}

		/// <summary>
		/// Lets running sums treat a missing value as contributing nothing, and turns a node's
		/// first, still-undefined own value at offset 1 into a zero starting point.
		/// </summary>
		public static double UndefinedToZero(double value)
		{
			return !IsDefined(value)?0.0:value;
		}

		/// <summary>
		/// Turns a definedness test into 0 or 1 so it can be added into a running count.
		/// </summary>
		public static int ToInt(bool value)
		{
			return !value?0:1;
		}

		/// <summary>
		/// Returns the node that counts defined input values, reusing any IndexOfDefinedFunction in
		/// the list that has the same input reference.
		/// </summary>
		public static VectorFunction IndexOfDefined(ArrayList functions, VectorFunction input)
		{
			// Linear scan of the shared list; the "as" cast yields null for nodes of any other
			// type, so only nodes of the matching type are compared.
			for(int i=0; i<functions.Count; i++)
			{
				IndexOfDefinedFunction existing = functions[i] as IndexOfDefinedFunction;
				if(null != existing && existing.ParameterEquals(input))
					return existing;
			}
			// No match was found, so a new node is built with the same shared list, which its
			// constructor then uses to look up its own dependencies.
			return new IndexOfDefinedFunction(functions, input);
		}

		/// <summary>
		/// Exponential average; reuse is keyed on input reference and period, as with most
		/// factories below.
		/// </summary>
		public static VectorFunction EMA(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				EmaFunction existing = functions[i] as EmaFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new EmaFunction(functions, input, period);
		}

		/// <summary>
		/// Rolling average whose recursion gives each new value a weight of 1/period.
		/// </summary>
		public static VectorFunction RMA(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				RmaFunction existing = functions[i] as RmaFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new RmaFunction(functions, input, period);
		}

		/// <summary>
		/// Running count of steps within the last period on which the input equalled its rolling
		/// highest value.
		/// </summary>
		public static VectorFunction CountHeights(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				CountHeightsFunction existing = functions[i] as CountHeightsFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new CountHeightsFunction(functions, input, period);
		}

		/// <summary>
		/// Running count of steps within the last period on which the input equalled its rolling
		/// lowest value.
		/// </summary>
		public static VectorFunction CountLows(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				CountLowsFunction existing = functions[i] as CountLowsFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new CountLowsFunction(functions, input, period);
		}

		/// <summary>
		/// Number of defined input values in the last period steps.
		/// </summary>
		public static VectorFunction CountDefined(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				CountDefinedFunction existing = functions[i] as CountDefinedFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new CountDefinedFunction(functions, input, period);
		}

		/// <summary>
		/// Sum of the last period input values, with NaN counted as zero.
		/// </summary>
		public static VectorFunction SumDefined(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				SumDefinedFunction existing = functions[i] as SumDefinedFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new SumDefinedFunction(functions, input, period);
		}

		/// <summary>
		/// Simple average of the defined values in the window, computed as a rolling sum divided by
		/// a rolling count.
		/// </summary>
		public static VectorFunction MA(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				MaFunction existing = functions[i] as MaFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new MaFunction(functions, input, period);
		}

		/// <summary>
		/// Recursive linear weighting over offsets from through to - 1: the value at offset k gets
		/// weight (to - k), so the newest gets the largest weight, and NaN contributes zero. With
		/// from 0, to 3 and values 10, NaN, 4 at offsets 0, 1, 2, the sum is 10*3 + 0*2 + 4*1 = 34.
		/// Recursion depth equals to - from, and from &gt;= to gives 0.
		/// </summary>
		public static double WeightedSum(VectorFunction series,int from,int to)
		{
			return from >= to?0.0:UndefinedToZero(series[from]) * (to - from) + WeightedSum(series, from + 1, to);
		}

		/// <summary>
		/// Sums the same weights as WeightedSum but only at offsets holding a defined value, so the
		/// quotient of the two skips gaps. For values 10, NaN, 4 this gives 3 + 1 = 4, and 34 / 4 =
		/// 8.5. A window holding only NaN gives 0.
		/// </summary>
		public static double TotalWeight(VectorFunction series,int from,int to)
		{
			return from >= to?0.0:!IsDefined(series[from])?TotalWeight(series, from + 1, to):to - from + TotalWeight(series, from + 1, to);
		}

		/// <summary>
		/// Linearly weighted average over the last period steps, built from WeightedSum and
		/// TotalWeight.
		/// </summary>
		public static VectorFunction WMA(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				WmaFunction existing = functions[i] as WmaFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new WmaFunction(functions, input, period);
		}

		/// <summary>
		/// Rolling sum of squared input values over the window, with NaN counted as zero.
		/// </summary>
		public static VectorFunction SumDefinedSquares(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				SumDefinedSquaresFunction existing = functions[i] as SumDefinedSquaresFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new SumDefinedSquaresFunction(functions, input, period);
		}

		/// <summary>
		/// Rolling maximum over the window, updated step by step and rescanned only when the old
		/// maximum may have left it.
		/// </summary>
		public static VectorFunction Highest(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				HighestFunction existing = functions[i] as HighestFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new HighestFunction(functions, input, period);
		}

		/// <summary>
		/// Rolling minimum over the window, the mirror of Highest.
		/// </summary>
		public static VectorFunction Lowest(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				LowestFunction existing = functions[i] as LowestFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new LowestFunction(functions, input, period);
		}

		/// <summary>
		/// NaN-tolerant maximum: a defined value wins over NaN, two NaNs give NaN, and on a tie the
		/// second argument is returned. For example, Maxx(NaN, 5) is 5 and Maxx(7, 5) is 7.
		/// </summary>
		public static double Maxx(double first,double second)
		{
			return IsDefined(first)?!IsDefined(second)?first:first > second?first:second:second;
		}

		/// <summary>
		/// Scans offsets 0 through count - 1 by recursion, folding Maxx from the oldest offset
		/// toward offset 0. For count 3 this is Maxx(s[2], Maxx(s[1], s[0])). A count of 1 or less
		/// returns series[0] alone.
		/// </summary>
		public static double FindHighest(VectorFunction series,int count)
		{
			return count <= 1?series[0]:Maxx(series[count - 1], FindHighest(series, count - 1));
		}

		/// <summary>
		/// NaN-tolerant minimum with the same rules as Maxx.
		/// </summary>
		public static double Minn(double first,double second)
		{
			return IsDefined(first)?!IsDefined(second)?first:first < second?first:second:second;
		}

		/// <summary>
		/// Mirror of FindHighest; with count 0 or 1 it returns series[0].
		/// </summary>
		public static double FindLowest(VectorFunction series,int count)
		{
			return count <= 1?series[0]:Minn(series[count - 1], FindLowest(series, count - 1));
		}

		/// <summary>
		/// Selects a simple, rolling or exponential average by kind, and reuse also requires the
		/// same kind.
		/// </summary>
		public static VectorFunction VMA(ArrayList functions, StandardStudyFunctions_enums.MAType kind, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				VmaFunction existing = functions[i] as VmaFunction;
				if(null != existing && existing.ParameterEquals(kind, input, period))
					return existing;
			}
			return new VmaFunction(functions, kind, input, period);
		}

		/// <summary>
		/// Triangular average, a moving average of a moving average; reuse also requires the same
		/// direction value.
		/// </summary>
		public static VectorFunction TMA(ArrayList functions, StandardStudyFunctions_enums.RNType direction, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				TmaFunction existing = functions[i] as TmaFunction;
				if(null != existing && existing.ParameterEquals(direction, input, period))
					return existing;
			}
			return new TmaFunction(functions, direction, input, period);
		}

		/// <summary>
		/// Absolute change between offset index and index + 1, or 0 when either value is NaN.
		/// </summary>
		public static double DifUndefToZero(VectorFunction series,int index)
		{
			return !BothDefined(series[index], series[index + 1])?0.0:Math.Abs(series[index] - series[index + 1]);
		}

		/// <summary>
		/// Sum of the distances |input[0] - input[k]| for k from 1 to period, built as a chain of
		/// nodes with decreasing lag.
		/// </summary>
		public static VectorFunction VOLI(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				VoliFunction existing = functions[i] as VoliFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new VoliFunction(functions, input, period);
		}

		/// <summary>
		/// Rolling sum over the window of absolute one-step changes, with gaps counted as zero.
		/// </summary>
		public static VectorFunction VOLI2(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				Voli2Function existing = functions[i] as Voli2Function;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new Voli2Function(functions, input, period);
		}

		/// <summary>
		/// Net change of the input over period steps.
		/// </summary>
		public static VectorFunction DRCT(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				DrctFunction existing = functions[i] as DrctFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new DrctFunction(functions, input, period);
		}

		/// <summary>
		/// Smoothing constant 2/(period + 1); period 9 gives 0.2, the same factor EmaFunction
		/// writes out inline.
		/// </summary>
		public static double SMTH(int period)
		{
			return 2.0 / (period + 1);
		}

		/// <summary>
		/// Efficiency ratio that uses the rolling one-step volatility from VOLI2.
		/// </summary>
		public static VectorFunction ER(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				ErFunction existing = functions[i] as ErFunction;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new ErFunction(functions, input, period);
		}

		/// <summary>
		/// Efficiency ratio that uses the distance-from-current volatility from VOLI.
		/// </summary>
		public static VectorFunction ER2(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				Er2Function existing = functions[i] as Er2Function;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new Er2Function(functions, input, period);
		}

		/// <summary>
		/// Upward part of each one-step change, keyed only on the input reference.
		/// </summary>
		public static VectorFunction UpDiff2(ArrayList functions, VectorFunction input)
		{
			for(int i=0; i<functions.Count; i++)
			{
				UpDiff2Function existing = functions[i] as UpDiff2Function;
				if(null != existing && existing.ParameterEquals(input))
					return existing;
			}
			return new UpDiff2Function(functions, input);
		}

		/// <summary>
		/// Downward part of each one-step change, keyed only on the input reference.
		/// </summary>
		public static VectorFunction DownDiff2(ArrayList functions, VectorFunction input)
		{
			for(int i=0; i<functions.Count; i++)
			{
				DownDiff2Function existing = functions[i] as DownDiff2Function;
				if(null != existing && existing.ParameterEquals(input))
					return existing;
			}
			return new DownDiff2Function(functions, input);
		}

		/// <summary>
		/// Smoothed accumulation used by the RSI nodes, seeded with a simple average.
		/// </summary>
		public static VectorFunction ACC2(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				Acc2Function existing = functions[i] as Acc2Function;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new Acc2Function(functions, input, period);
		}

		/// <summary>
		/// RSI built from the accumulated up and down moves.
		/// </summary>
		public static VectorFunction RSI2(ArrayList functions, VectorFunction input, int period)
		{
			for(int i=0; i<functions.Count; i++)
			{
				Rsi2Function existing = functions[i] as Rsi2Function;
				if(null != existing && existing.ParameterEquals(input, period))
					return existing;
			}
			return new Rsi2Function(functions, input, period);
		}

		/// <summary>
		/// Node that computes MACD, momentum, RSI or rate of change, chosen by study; the key
		/// includes study.
		/// </summary>
		public static VectorFunction BBType(ArrayList functions, VectorFunction input, int period, StandardStudyFunctions_enums.BBe study)
		{
			for(int i=0; i<functions.Count; i++)
			{
				BBTypeFunction existing = functions[i] as BBTypeFunction;
				if(null != existing && existing.ParameterEquals(input, period, study))
					return existing;
			}
			return new BBTypeFunction(functions, input, period, study);
		}

		/// <summary>
		/// Bear signal comparing high counts of the input with those of the chosen study; the key
		/// includes study and strength.
		/// </summary>
		public static VectorFunction BEAR(ArrayList functions, VectorFunction input, int period, StandardStudyFunctions_enums.BBe study, int strength)
		{
			for(int i=0; i<functions.Count; i++)
			{
				BearFunction existing = functions[i] as BearFunction;
				if(null != existing && existing.ParameterEquals(input, period, study, strength))
					return existing;
			}
			return new BearFunction(functions, input, period, study, strength);
		}

		/// <summary>
		/// Bull signal comparing low counts of the input with those of the chosen study.
		/// </summary>
		public static VectorFunction BULL(ArrayList functions, VectorFunction input, int period, StandardStudyFunctions_enums.BBe study, int strength)
		{
			for(int i=0; i<functions.Count; i++)
			{
				BullFunction existing = functions[i] as BullFunction;
				if(null != existing && existing.ParameterEquals(input, period, study, strength))
					return existing;
			}
			return new BullFunction(functions, input, period, study, strength);
		}
		#region Nested type: Acc2Function

		/// <summary>
		/// Smoothed accumulator: until the input has more than period defined values it returns the
		/// simple average, and after that it moves 1/period of the way from its previous value
		/// toward the current input.
		/// </summary>
		private sealed class Acc2Function : VectorFunction
		{
			#region Instance Delegates

			/// <summary>
			/// Count of defined input values so far, used to decide when to switch from the seed to
			/// the recursion.
			/// </summary>
			private readonly VectorFunction indexOfDefined;

			/// <summary>
			/// Simple average over the window, used as the value before the recursion takes over.
			/// </summary>
			private readonly VectorFunction average;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			/// <summary>
			/// Dependencies come from the factories, so an accumulator over an input that already
			/// has an IndexOfDefined or MA node shares that node.
			/// </summary>
			public Acc2Function(ArrayList functions, VectorFunction source, int length)
				: base(functions, 2, length * 12)
			{
				input = source;
				period = length;
				indexOfDefined = IndexOfDefined(functions, input);
				average = MA(functions, input, period);
				// Set last because GetInputFunctionsInternal reads the dependency fields assigned
				// above.
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			/// <summary>
			/// Lists the input and the dependencies, with the input appearing several times and
			/// null ones left out; ToArray with a type gives a typed VectorFunction array.
			/// </summary>
			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (average != null)
				{
					list.Add(average);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (indexOfDefined != null)
				{
					list.Add(indexOfDefined);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				double current = input[0];
				double previous = this[1];
				// While fewer than period + 1 values are defined, the MA value is returned. After
				// that, with period 14, previous 2.8 and current 0, the result is 2.8 - 0.2 + 0 =
				// 2.6. A NaN current keeps the previous value, and a NaN previous restarts from
				// current/period.
				return indexOfDefined[0] < period + 1 ? average[0] : BothDefined(current, previous) ? previous - previous/period + current/period : IsDefined(previous) ? previous : current/period;
			}

			/// <summary>
			/// Every dependency is read only at offset 0.
			/// </summary>
			public override void SetInputRequirements()
			{
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (indexOfDefined != null)
				{
					indexOfDefined.RequreHistoryByCaller(0, this);
				}
				if (average != null)
				{
					average.RequreHistoryByCaller(0, this);
				}
			}

			#endregion

			/// <summary>
			/// Matches by input reference, not by the values the input holds.
			/// </summary>
			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			/// <summary>
			/// True only for another Acc2Function whose input, period and dependency references all
			/// match.
			/// </summary>
			public override bool StructuralEquals(object obj)
			{
				Acc2Function other = obj as Acc2Function;
				return other != null && input == other.input && period == other.period && average == other.average && period == other.period && period == other.period && input == other.input && input == other.input && indexOfDefined == other.indexOfDefined && period == other.period && period == other.period && input == other.input && period == other.period;
			}
		}
		#endregion
		#region Nested type: BBTypeFunction

		/// <summary>
		/// One node type for four studies chosen by study: MACD (EMA 12 minus EMA 26), momentum,
		/// RSI and rate of change. Any other study value yields 0.
		/// </summary>
		private sealed class BBTypeFunction : VectorFunction
		{
			#region Instance Delegates

			/// <summary>
			/// EMA with period 12 of the input; built only for MACD.
			/// </summary>
			private readonly VectorFunction fastAverage;

			/// <summary>
			/// EMA with period 26 of the input; built only for MACD.
			/// </summary>
			private readonly VectorFunction slowAverage;

			private readonly bool isMomentum;

			private readonly bool isRsi;

			private readonly bool isRateOfChange;

			/// <summary>
			/// For RSI, upward moves are accumulated by ACC2; the fields from here to
			/// indexOfDefined stay null for every other study.
			/// </summary>
			private readonly VectorFunction upDiff;

			private readonly VectorFunction upAccumulation;

			private readonly VectorFunction downDiff;

			private readonly VectorFunction downAccumulation;

			private readonly VectorFunction indexOfDefined;

			private readonly bool isMacd;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			public readonly StandardStudyFunctions_enums.BBe study;

			/// <summary>
			/// Each dependency is built only for the study that reads it, and the rest stay null so
			/// the null checks below skip them.
			/// </summary>
			public BBTypeFunction(ArrayList functions, VectorFunction source, int length, StandardStudyFunctions_enums.BBe kind)
				: base(functions, 6, length*24)
			{
				input = source;
				period = length;
				study = kind;
				isMacd = study == StandardStudyFunctions_enums.BBe.MACD;
				fastAverage = !isMacd?null:EMA(functions, input, 12);
				slowAverage = !isMacd?null:EMA(functions, input, 26);
				// isMomentum and isRsi must be assigned before the lines below read them; before
				// that they are still false.
				isMomentum = study == StandardStudyFunctions_enums.BBe.Momentum;
				isRsi = study == StandardStudyFunctions_enums.BBe.RSI;
				// Because study holds a single value, this condition reduces to isRsi being true.
				upDiff = !isRsi || isMomentum || isMacd?null:UpDiff2(functions, input);
				upAccumulation = !isRsi || isMomentum || isMacd?null:ACC2(functions, upDiff, period);
				downDiff = !isRsi || isMomentum || isMacd?null:DownDiff2(functions, input);
				downAccumulation = !isRsi || isMomentum || isMacd?null:ACC2(functions, downDiff, period);
				indexOfDefined = !isRsi || isMomentum || isMacd?null:IndexOfDefined(functions, input);
				// Read only in ComputeNext, so it can be set after the dependencies.
				isRateOfChange = study == StandardStudyFunctions_enums.BBe.RateOfChange;
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			/// <summary>
			/// Lists the input and whichever dependencies exist for this study, skipping the null
			/// ones.
			/// </summary>
			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (slowAverage != null)
				{
					list.Add(slowAverage);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (downDiff != null)
				{
					list.Add(downDiff);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (upAccumulation != null)
				{
					list.Add(upAccumulation);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (upDiff != null)
				{
					list.Add(upDiff);
				}
				if (indexOfDefined != null)
				{
					list.Add(indexOfDefined);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (fastAverage != null)
				{
					list.Add(fastAverage);
				}
				if (downAccumulation != null)
				{
					list.Add(downAccumulation);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			/// <summary>
			/// The flags are tested in the order MACD, momentum, RSI, rate of change, and the first
			/// true flag decides the result.
			/// </summary>
			public override double ComputeNext(bool isNew)
			{
				if (isMacd)
				{
					return fastAverage[0] - slowAverage[0];
				}
				if (isMomentum)
				{
					// Momentum is the plain difference from period steps back, and NaN at either
					// end gives NaN.
					return input[0] - input[period];
				}
				if (isRsi)
				{
					double up = upAccumulation[0];
					double down = downAccumulation[0];
					// NaN until the input has more than period defined values, and NaN when both
					// accumulations are zero. For example, up 3 and down 1 give 100*3/4 = 75.
					return indexOfDefined[0] < period + 1 ? double.NaN : up + down == 0.0 ? double.NaN : 100.0*up/(up + down);
				}
				// Percent change against offset period - 1: with period 10, a value of 110 against
				// 100 at offset 9 gives 10. A zero base yields infinity or NaN through double
				// division.
				return !isRateOfChange?0.0:(input[0] - input[period - 1])/input[period - 1]*100.0;
			}

			/// <summary>
			/// Asks the input for offsets period and period - 1 whatever the study, because input
			/// is never null here.
			/// </summary>
			public override void SetInputRequirements()
			{
				if (fastAverage != null)
				{
					fastAverage.RequreHistoryByCaller(0, this);
				}
				if (slowAverage != null)
				{
					slowAverage.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
				if (upAccumulation != null)
				{
					upAccumulation.RequreHistoryByCaller(0, this);
				}
				if (downAccumulation != null)
				{
					downAccumulation.RequreHistoryByCaller(0, this);
				}
				if (indexOfDefined != null)
				{
					indexOfDefined.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period - 1, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period - 1, this);
				}
			}

			#endregion

			/// <summary>
			/// Matches on input reference, period and study; the mode flags follow from study.
			/// </summary>
			public bool ParameterEquals(VectorFunction source, int length, StandardStudyFunctions_enums.BBe kind)
			{
				return input == source && period == length && study == kind;
			}

			/// <summary>
			/// True only when the parameters, mode flags and every dependency reference match.
			/// </summary>
			public override bool StructuralEquals(object obj)
			{
				BBTypeFunction other = obj as BBTypeFunction;
				return other != null && input == other.input && period == other.period && study == other.study && slowAverage == other.slowAverage && period == other.period && input == other.input && input == other.input && downDiff == other.downDiff && isMacd == other.isMacd && study == other.study && input == other.input && input == other.input && input == other.input && period == other.period && input == other.input && upAccumulation == other.upAccumulation && study == other.study && isMomentum == other.isMomentum && input == other.input && period == other.period && input == other.input && period == other.period && input == other.input && upDiff == other.upDiff && indexOfDefined == other.indexOfDefined && isRsi == other.isRsi && input == other.input && study == other.study && period == other.period && period == other.period && isRateOfChange == other.isRateOfChange && study == other.study && fastAverage == other.fastAverage && downAccumulation == other.downAccumulation;
			}
		}
		#endregion
		#region Nested type: BearFunction

		/// <summary>
		/// Outputs 1 when the input's count of new highs over the window exceeds that of the chosen
		/// study and the gap reaches strenght, and 0 otherwise.
		/// </summary>
		private sealed class BearFunction : VectorFunction
		{
			#region Instance Delegates

			/// <summary>
			/// Count of steps over the window on which the input stood at its rolling high.
			/// </summary>
			private readonly VectorFunction inputHeights;

			/// <summary>
			/// The BBType study computed over the same input and period.
			/// </summary>
			private readonly VectorFunction studyValues;

			/// <summary>
			/// Count of steps on which the study stood at its own rolling high.
			/// </summary>
			private readonly VectorFunction studyHeights;

			/// <summary>
			/// Obtained through the same factory call and arguments as inputHeights.
			/// </summary>
			private readonly VectorFunction inputHeights2;

			private readonly VectorFunction studyValues2;

			private readonly VectorFunction studyHeights2;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			public readonly StandardStudyFunctions_enums.BBe study;

			/// <summary>
			/// Minimum gap between the two high counts needed for a signal.
			/// </summary>
			public readonly int strenght;

			/// <summary>
			/// Builds the high counts of the input, the study values, and the high counts of those
			/// study values.
			/// </summary>
			public BearFunction(ArrayList functions, VectorFunction source, int length, StandardStudyFunctions_enums.BBe kind, int strength)
				: base(functions, 6, length*24)
			{
				input = source;
				period = length;
				study = kind;
				strenght = strength;
				inputHeights = CountHeights(functions, input, period);
				studyValues = BBType(functions, input, period, study);
				studyHeights = CountHeights(functions, studyValues, period);
				inputHeights2 = CountHeights(functions, input, period);
				studyValues2 = BBType(functions, input, period, study);
				studyHeights2 = CountHeights(functions, studyValues2, period);
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (studyHeights != null)
				{
					list.Add(studyHeights);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (inputHeights != null)
				{
					list.Add(inputHeights);
				}
				if (studyValues2 != null)
				{
					list.Add(studyValues2);
				}
				if (studyValues != null)
				{
					list.Add(studyValues);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (inputHeights2 != null)
				{
					list.Add(inputHeights2);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (studyHeights2 != null)
				{
					list.Add(studyHeights2);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// The second test means the gap must be at least strenght. With inputHeights 5,
				// studyHeights 2 and strenght 3, 3 > 2 gives 1; with strenght 4, 3 > 3 fails and
				// gives 0.
				return inputHeights[0] > studyHeights[0] && inputHeights2[0] - studyHeights2[0] > strenght - 1 ? 1 : 0;
			}

			/// <summary>
			/// Only the four count nodes are read, each at offset 0.
			/// </summary>
			public override void SetInputRequirements()
			{
				if (inputHeights != null)
				{
					inputHeights.RequreHistoryByCaller(0, this);
				}
				if (studyHeights != null)
				{
					studyHeights.RequreHistoryByCaller(0, this);
				}
				if (inputHeights2 != null)
				{
					inputHeights2.RequreHistoryByCaller(0, this);
				}
				if (studyHeights2 != null)
				{
					studyHeights2.RequreHistoryByCaller(0, this);
				}
			}

			#endregion

			/// <summary>
			/// Matches all four parameters, including strength, so signals with different strengths
			/// stay separate nodes.
			/// </summary>
			public bool ParameterEquals(VectorFunction source, int length, StandardStudyFunctions_enums.BBe kind, int strength)
			{
				return input == source && period == length && study == kind && strenght == strength;
			}

			public override bool StructuralEquals(object obj)
			{
				BearFunction other = obj as BearFunction;
				return other != null && input == other.input && period == other.period && study == other.study && strenght == other.strenght && studyHeights == other.studyHeights && input == other.input && study == other.study && period == other.period && inputHeights == other.inputHeights && period == other.period && studyValues2 == other.studyValues2 && studyValues == other.studyValues && period == other.period && study == other.study && input == other.input && period == other.period && period == other.period && strenght == other.strenght && inputHeights2 == other.inputHeights2 && input == other.input && input == other.input && period == other.period && studyHeights2 == other.studyHeights2;
			}
		}
		#endregion
		#region Nested type: BullFunction

		/// <summary>
		/// Mirror of BearFunction using counts of rolling lows: 1 when the input makes more new
		/// lows than the study by at least strenght.
		/// </summary>
		private sealed class BullFunction : VectorFunction
		{
			#region Instance Delegates

			/// <summary>
			/// Count of steps over the window on which the input stood at its rolling low.
			/// </summary>
			private readonly VectorFunction inputLows;

			private readonly VectorFunction studyValues;

			/// <summary>
			/// Count of steps on which the study values stood at their own rolling low.
			/// </summary>
			private readonly VectorFunction studyLows;

			private readonly VectorFunction inputLows2;

			private readonly VectorFunction studyValues2;

			private readonly VectorFunction studyLows2;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			public readonly StandardStudyFunctions_enums.BBe study;

			public readonly int strenght;

			/// <summary>
			/// Builds the low counts of the input, the study values, and the low counts of those
			/// study values.
			/// </summary>
			public BullFunction(ArrayList functions, VectorFunction source, int length, StandardStudyFunctions_enums.BBe kind, int strength)
				: base(functions, 6, length*24)
			{
				input = source;
				period = length;
				study = kind;
				strenght = strength;
				inputLows = CountLows(functions, input, period);
				studyValues = BBType(functions, input, period, study);
				studyLows = CountLows(functions, studyValues, period);
				inputLows2 = CountLows(functions, input, period);
				studyValues2 = BBType(functions, input, period, study);
				studyLows2 = CountLows(functions, studyValues2, period);
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (studyValues2 != null)
				{
					list.Add(studyValues2);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (inputLows2 != null)
				{
					list.Add(inputLows2);
				}
				if (studyLows != null)
				{
					list.Add(studyLows);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (studyValues != null)
				{
					list.Add(studyValues);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (studyLows2 != null)
				{
					list.Add(studyLows2);
				}
				if (inputLows != null)
				{
					list.Add(inputLows);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// Same test as the bear signal, applied to low counts: with inputLows 4, studyLows
				// 1 and strenght 2, it gives 1.
				return inputLows[0] > studyLows[0] && inputLows2[0] - studyLows2[0] > strenght - 1 ? 1 : 0;
			}

			public override void SetInputRequirements()
			{
				if (inputLows != null)
				{
					inputLows.RequreHistoryByCaller(0, this);
				}
				if (studyLows != null)
				{
					studyLows.RequreHistoryByCaller(0, this);
				}
				if (inputLows2 != null)
				{
					inputLows2.RequreHistoryByCaller(0, this);
				}
				if (studyLows2 != null)
				{
					studyLows2.RequreHistoryByCaller(0, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length, StandardStudyFunctions_enums.BBe kind, int strength)
			{
				return input == source && period == length && study == kind && strenght == strength;
			}

			public override bool StructuralEquals(object obj)
			{
				BullFunction other = obj as BullFunction;
				return other != null && input == other.input && period == other.period && study == other.study && strenght == other.strenght && study == other.study && studyValues2 == other.studyValues2 && period == other.period && input == other.input && inputLows2 == other.inputLows2 && studyLows == other.studyLows && input == other.input && period == other.period && study == other.study && input == other.input && strenght == other.strenght && studyValues == other.studyValues && period == other.period && period == other.period && input == other.input && period == other.period && period == other.period && studyLows2 == other.studyLows2 && inputLows == other.inputLows;
			}
		}
		#endregion

		#region Nested type: EmaFunction

		/// <summary>
		/// Exponential average: NaN until period input values are defined, seeded with the simple
		/// average on the step where exactly period are defined, and then updated with the factor
		/// 2/(period + 1).
		/// </summary>
		private sealed class EmaFunction : VectorFunction
		{
			#region Instance Delegates

			private readonly VectorFunction average;

			/// <summary>
			/// Count of defined input values so far.
			/// </summary>
			private readonly VectorFunction indexOfDefined;

			/// <summary>
			/// Obtained through the same factory call as indexOfDefined and read only in the
			/// exact-equality test.
			/// </summary>
			private readonly VectorFunction indexOfDefined2;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			/// <summary>
			/// Obtains its dependencies through the factories, so it shares any existing
			/// IndexOfDefined or MA node for this input.
			/// </summary>
			public EmaFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 2, length * 6)
			{
				input = source;
				period = length;
				indexOfDefined = IndexOfDefined(functions, input);
				indexOfDefined2 = IndexOfDefined(functions, input);
				average = MA(functions, input, period);
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (average != null)
				{
					list.Add(average);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (indexOfDefined != null)
				{
					list.Add(indexOfDefined);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (indexOfDefined2 != null)
				{
					list.Add(indexOfDefined2);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// offset 0 is the new input and offset 1 is this node's own previous output.
				double current = input[0];
				double previous = this[1];
				// With period 9 the factor is 0.2, so previous 10 and current 15 give 10 + 0.2*5 =
				// 11. If one of the two values is NaN, PickDefined carries on with current or else
				// previous. The seed branch runs only while the count equals period.
				return indexOfDefined[0] < period ? double.NaN : indexOfDefined2[0] != period ? BothDefined(current, previous) ? previous + 2.0/(period + 1)*(current - previous) : PickDefined(current, previous) : average[0];
			}

			/// <summary>
			/// Reads all its dependencies at offset 0.
			/// </summary>
			public override void SetInputRequirements()
			{
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (indexOfDefined != null)
				{
					indexOfDefined.RequreHistoryByCaller(0, this);
				}
				if (indexOfDefined2 != null)
				{
					indexOfDefined2.RequreHistoryByCaller(0, this);
				}
				if (average != null)
				{
					average.RequreHistoryByCaller(0, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			/// <summary>
			/// True only when parameters and dependency references match.
			/// </summary>
			public override bool StructuralEquals(object obj)
			{
				EmaFunction other = obj as EmaFunction;
				return other != null && input == other.input && period == other.period && average == other.average && input == other.input && period == other.period && indexOfDefined == other.indexOfDefined && period == other.period && period == other.period && period == other.period && input == other.input && input == other.input && input == other.input && indexOfDefined2 == other.indexOfDefined2;
			}
		}
		#endregion
		#region Nested type: ErFunction

		/// <summary>
		/// Efficiency ratio: net change over period divided by the rolling sum of one-step absolute
		/// changes. For moves 10, 12, 11, 13 with period 3, direction is 3 and volatility 2 + 1 + 2
		/// = 5, giving 0.6.
		/// </summary>
		private sealed class ErFunction : VectorFunction
		{
			#region Instance Delegates

			/// <summary>
			/// Net change over period steps from DRCT.
			/// </summary>
			private readonly VectorFunction direction;

			/// <summary>
			/// Rolling sum of absolute one-step changes from VOLI2.
			/// </summary>
			private readonly VectorFunction volatility;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			public ErFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				direction = DRCT(functions, input, period);
				volatility = VOLI2(functions, input, period);
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (direction != null)
				{
					list.Add(direction);
				}
				if (volatility != null)
				{
					list.Add(volatility);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// A zero volatility yields infinity or NaN through double division, and a NaN
				// direction gives NaN.
				return direction[0]/volatility[0];
			}

			public override void SetInputRequirements()
			{
				if (direction != null)
				{
					direction.RequreHistoryByCaller(0, this);
				}
				if (volatility != null)
				{
					volatility.RequreHistoryByCaller(0, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				ErFunction other = obj as ErFunction;
				return other != null && input == other.input && period == other.period && direction == other.direction && period == other.period && period == other.period && volatility == other.volatility && input == other.input && input == other.input;
			}
		}
		#endregion
		#region Nested type: Er2Function

		/// <summary>
		/// Same ratio as ErFunction, but the denominator comes from VOLI, the sum of distances from
		/// the current value to each of the last period values.
		/// </summary>
		private sealed class Er2Function : VectorFunction
		{
			#region Instance Delegates

			private readonly VectorFunction direction;

			private readonly VectorFunction volatility;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			public Er2Function(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				direction = DRCT(functions, input, period);
				// VOLI builds a chain of period + 1 nodes, one for each lag down to zero.
				volatility = VOLI(functions, input, period);
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (volatility != null)
				{
					list.Add(volatility);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (direction != null)
				{
					list.Add(direction);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// Division by a zero sum yields infinity or NaN, as with ErFunction.
				return direction[0]/volatility[0];
			}

			public override void SetInputRequirements()
			{
				if (direction != null)
				{
					direction.RequreHistoryByCaller(0, this);
				}
				if (volatility != null)
				{
					volatility.RequreHistoryByCaller(0, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				Er2Function other = obj as Er2Function;
				return other != null && input == other.input && period == other.period && volatility == other.volatility && input == other.input && period == other.period && direction == other.direction && input == other.input && period == other.period;
			}
		}
		#endregion

		#region Nested type: HighestFunction

		/// <summary>
		/// Rolling maximum of the last period values, updated from its own previous value and
		/// rescanned only when that maximum may just have left the window.
		/// </summary>
		private sealed class HighestFunction : VectorFunction
		{
			public readonly VectorFunction input;

			public readonly int period;

			public HighestFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// previous is this node's value at offset 1, and dropped is the input at offset
				// period, the value that has just left the window.
				double previous = this[1];
				double current = input[0];
				double dropped = input[period];
				// With no previous maximum, the current value is taken. A larger defined current
				// value replaces the maximum, and a NaN dropped value keeps it. If previous
				// exceeds dropped, the maximum did not leave and stays. Otherwise, when previous
				// <= dropped, FindHighest rescans offsets 0 through period - 1. For example,
				// previous 8 with dropped 3 keeps 8, but dropped 8 forces a rescan.
				return IsDefined(previous) ? IsDefined(current) && current > previous ? current : IsDefined(dropped) ? previous > dropped ? previous : FindHighest(input, period) : previous : current;
			}

			/// <summary>
			/// Asks for its own value one step back and for the input at offsets 0 and period,
			/// which covers every offset ComputeNext reads.
			/// </summary>
			public override void SetInputRequirements()
			{
				if (this != null)
				{
					RequreHistoryByCaller(1, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				HighestFunction other = obj as HighestFunction;
				return other != null && input == other.input && period == other.period && input == other.input && period == other.period && input == other.input && period == other.period && input == other.input;
			}
		}
		#endregion
		#region Nested type: IndexOfDefinedFunction

		/// <summary>
		/// Counts how many defined input values have been seen so far. A NaN input adds 0, and a
		/// NaN own previous value starts the count at zero.
		/// </summary>
		private sealed class IndexOfDefinedFunction : VectorFunction
		{
			public readonly VectorFunction input;

			public IndexOfDefinedFunction(ArrayList functions, VectorFunction source)
				: base(functions, 0, 0)
			{
				input = source;
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// Inputs NaN, 5, 6 give 0, 1, 2. The count is never reset by a window, so it stays
				// the same or grows.
				return ToInt(IsDefined(input[0])) + UndefinedToZero(this[1]);
			}

			public override void SetInputRequirements()
			{
				if (this != null)
				{
					RequreHistoryByCaller(1, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source)
			{
				return input == source;
			}

			public override bool StructuralEquals(object obj)
			{
				IndexOfDefinedFunction other = obj as IndexOfDefinedFunction;
				return other != null && input == other.input && input == other.input;
			}
		}
		#endregion
		#region Nested type: LowestFunction

		/// <summary>
		/// Rolling minimum, the mirror of HighestFunction.
		/// </summary>
		private sealed class LowestFunction : VectorFunction
		{
			public readonly VectorFunction input;

			public readonly int period;

			public LowestFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				double previous = this[1];
				double current = input[0];
				double dropped = input[period];
				// A smaller defined current value replaces the minimum. If the dropped value was
				// above the previous minimum, that minimum stays; otherwise FindLowest rescans
				// offsets 0 through period - 1.
				return IsDefined(previous) ? IsDefined(current) && current < previous ? current : IsDefined(dropped) ? previous < dropped ? previous : FindLowest(input, period) : previous : current;
			}

			public override void SetInputRequirements()
			{
				if (this != null)
				{
					RequreHistoryByCaller(1, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				LowestFunction other = obj as LowestFunction;
				return other != null && input == other.input && period == other.period && input == other.input && period == other.period && input == other.input && period == other.period && input == other.input;
			}
		}
		#endregion

		#region Nested type: MaFunction

		/// <summary>
		/// Simple average of the defined input values in the window, computed as SumDefined divided
		/// by CountDefined.
		/// </summary>
		private sealed class MaFunction : VectorFunction
		{
			#region Instance Delegates

			/// <summary>
			/// Rolling sum with NaN counted as zero, so gaps do not pull the average down.
			/// </summary>
			private readonly VectorFunction sum;

			/// <summary>
			/// Number of defined values in the window, the divisor.
			/// </summary>
			private readonly VectorFunction count;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			public MaFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				sum = SumDefined(functions, input, period);
				count = CountDefined(functions, input, period);
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (count != null)
				{
					list.Add(count);
				}
				if (sum != null)
				{
					list.Add(sum);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// Window 2, NaN, 4 gives 6 / 2 = 3, and a window with no defined value gives 0/0,
				// which is NaN.
				return sum[0]/count[0];
			}

			public override void SetInputRequirements()
			{
				if (sum != null)
				{
					sum.RequreHistoryByCaller(0, this);
				}
				if (count != null)
				{
					count.RequreHistoryByCaller(0, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				MaFunction other = obj as MaFunction;
				return other != null && input == other.input && period == other.period && input == other.input && input == other.input && period == other.period && count == other.count && sum == other.sum && period == other.period;
			}
		}
		#endregion
		#region Nested type: RmaFunction

		/// <summary>
		/// Rolling average: NaN until period input values are defined, the simple average at
		/// exactly period, and afterwards each new value weighted by 1/period.
		/// </summary>
		private sealed class RmaFunction : VectorFunction
		{
			#region Instance Delegates

			private readonly VectorFunction average;

			private readonly VectorFunction indexOfDefined;

			private readonly VectorFunction indexOfDefined2;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			public RmaFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 2, length * 8)
			{
				input = source;
				period = length;
				indexOfDefined = IndexOfDefined(functions, input);
				indexOfDefined2 = IndexOfDefined(functions, input);
				average = MA(functions, input, period);
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (average != null)
				{
					list.Add(average);
				}
				if (indexOfDefined2 != null)
				{
					list.Add(indexOfDefined2);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (indexOfDefined != null)
				{
					list.Add(indexOfDefined);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				double current = input[0];
				double previous = this[1];
				// With period 4, previous 10 and current 14, the result is (10*3 + 14)/4 = 11. If
				// one of the two is NaN, PickDefined keeps the defined one.
				return indexOfDefined[0] < period ? double.NaN : indexOfDefined2[0] != period ? BothDefined(current, previous) ? (previous*(period - 1) + current)/period : PickDefined(current, previous) : average[0];
			}

			public override void SetInputRequirements()
			{
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (indexOfDefined != null)
				{
					indexOfDefined.RequreHistoryByCaller(0, this);
				}
				if (indexOfDefined2 != null)
				{
					indexOfDefined2.RequreHistoryByCaller(0, this);
				}
				if (average != null)
				{
					average.RequreHistoryByCaller(0, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				RmaFunction other = obj as RmaFunction;
				return other != null && input == other.input && period == other.period && period == other.period && period == other.period && input == other.input && average == other.average && indexOfDefined2 == other.indexOfDefined2 && input == other.input && indexOfDefined == other.indexOfDefined && period == other.period && period == other.period && input == other.input && input == other.input && input == other.input;
			}
		}
		#endregion

		#region Nested type: CountDefinedFunction

		/// <summary>
		/// Number of defined input values among the last period steps, kept by adding the arriving
		/// value and removing the departing one.
		/// </summary>
		private sealed class CountDefinedFunction : VectorFunction
		{
			public readonly VectorFunction input;

			public readonly int period;

			public CountDefinedFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// With period 3, a previous count of 2, a defined new value and a NaN leaving
				// value, the result is 2 + 1 - 0 = 3. Math.Round keeps the result integral.
				return Math.Round(UndefinedToZero(this[1]) + ToInt(IsDefined(input[0])) - ToInt(IsDefined(input[period])));
			}

			/// <summary>
			/// Asks for its own previous value and for the input at offsets 0 and period.
			/// </summary>
			public override void SetInputRequirements()
			{
				if (this != null)
				{
					RequreHistoryByCaller(1, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				CountDefinedFunction other = obj as CountDefinedFunction;
				return other != null && input == other.input && period == other.period && input == other.input && period == other.period && input == other.input;
			}
		}
		/// <summary>
		/// Running count of steps within the last period on which the input equalled the rolling
		/// highest, adding the newest step and removing the one that leaves the window.
		/// </summary>
		private sealed class CountHeightsFunction : VectorFunction
		{
			#region Instance Delegates

			/// <summary>
			/// Rolling highest over the window, read at offset 0 for the newest step.
			/// </summary>
			private readonly VectorFunction highest;

			/// <summary>
			/// Rolling highest obtained with the same arguments, read at offset period to see the
			/// maximum as it stood when the departing step arrived.
			/// </summary>
			private readonly VectorFunction highest2;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			public CountHeightsFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				highest = Highest(functions, input, period);
				highest2 = Highest(functions, input, period);
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (highest != null)
				{
					list.Add(highest);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (highest2 != null)
				{
					list.Add(highest2);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// Adds 1 if input[0] equals the current highest, and subtracts 1 if input[period]
				// equalled highest2 as it stood at that offset. Each test counts only when both of
				// its input values are defined, so a reach of two periods is needed. A NaN own
				// previous value starts the count at zero.
				return (BothDefined(input[0], input[period])?input[0] == highest[0]?1:0:0) + UndefinedToZero(this[1]) - (BothDefined(input[period], input[period + period])?input[period] == highest2[period]?1:0:0);
			}

			/// <summary>
			/// Requests input history up to offset period + period and highest2 up to offset
			/// period, the furthest offsets ComputeNext reads.
			/// </summary>
			public override void SetInputRequirements()
			{
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (highest != null)
				{
					highest.RequreHistoryByCaller(0, this);
				}
				if (this != null)
				{
					RequreHistoryByCaller(1, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period + period, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
				if (highest2 != null)
				{
					highest2.RequreHistoryByCaller(period, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				CountHeightsFunction other = obj as CountHeightsFunction;
				return other != null && input == other.input && period == other.period && period == other.period && period == other.period && highest == other.highest && input == other.input && period == other.period && period == other.period && input == other.input && highest2 == other.highest2 && period == other.period && input == other.input && input == other.input && period == other.period && input == other.input && input == other.input && input == other.input && input == other.input && period == other.period && period == other.period;
			}
		}
		/// <summary>
		/// Running count of steps within the last period on which the input equalled the rolling
		/// lowest, the mirror of CountHeightsFunction.
		/// </summary>
		private sealed class CountLowsFunction : VectorFunction
		{
			#region Instance Delegates

			private readonly VectorFunction lowest;

			private readonly VectorFunction lowest2;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			public CountLowsFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				lowest = Lowest(functions, input, period);
				lowest2 = Lowest(functions, input, period);
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (lowest2 != null)
				{
					list.Add(lowest2);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (lowest != null)
				{
					list.Add(lowest);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// Adds the newest step when it is at the current low and removes the departing
				// step when it was at the low of its own time, read from lowest2 at offset period.
				return (BothDefined(input[0], input[period])?input[0] == lowest[0]?1:0:0) + UndefinedToZero(this[1]) - (BothDefined(input[period], input[period + period])?input[period] == lowest2[period]?1:0:0);
			}

			public override void SetInputRequirements()
			{
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (lowest != null)
				{
					lowest.RequreHistoryByCaller(0, this);
				}
				if (this != null)
				{
					RequreHistoryByCaller(1, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period + period, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
				if (lowest2 != null)
				{
					lowest2.RequreHistoryByCaller(period, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				CountLowsFunction other = obj as CountLowsFunction;
				return other != null && input == other.input && period == other.period && input == other.input && input == other.input && input == other.input && period == other.period && period == other.period && input == other.input && input == other.input && input == other.input && period == other.period && lowest2 == other.lowest2 && period == other.period && period == other.period && input == other.input && period == other.period && input == other.input && lowest == other.lowest && period == other.period && period == other.period;
			}
		}
		#endregion
		#region Nested type: SumDefinedFunction

		/// <summary>
		/// Rolling sum of the last period input values, with NaN counted as zero on both the
		/// entering and the leaving side.
		/// </summary>
		private sealed class SumDefinedFunction : VectorFunction
		{
			public readonly VectorFunction input;

			public readonly int period;

			public SumDefinedFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// With period 3, a previous sum of 12, new value 5 and leaving value 2, the result
				// is 12 + 5 - 2 = 15. A NaN own previous value starts the sum from zero.
				return UndefinedToZero(this[1]) + UndefinedToZero(input[0]) - UndefinedToZero(input[period]);
			}

			public override void SetInputRequirements()
			{
				if (this != null)
				{
					RequreHistoryByCaller(1, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				SumDefinedFunction other = obj as SumDefinedFunction;
				return other != null && input == other.input && period == other.period && period == other.period && input == other.input && input == other.input;
			}
		}
		#endregion

		#region Nested type: SumDefinedSquaresFunction

		/// <summary>
		/// Rolling sum of squares, kept the same way as SumDefinedFunction.
		/// </summary>
		private sealed class SumDefinedSquaresFunction : VectorFunction
		{
			public readonly VectorFunction input;

			public readonly int period;

			public SumDefinedSquaresFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// Previous 20, new 3 and leaving 2 give 20 + 9 - 4 = 25; NaN counts as 0 before
				// squaring.
				return UndefinedToZero(this[1]) + Math.Pow(UndefinedToZero(input[0]), 2) - Math.Pow(UndefinedToZero(input[period]), 2);
			}

			public override void SetInputRequirements()
			{
				if (this != null)
				{
					RequreHistoryByCaller(1, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				SumDefinedSquaresFunction other = obj as SumDefinedSquaresFunction;
				return other != null && input == other.input && period == other.period && input == other.input && input == other.input && period == other.period;
			}
		}
		#endregion

		#region Nested type: TmaFunction

		/// <summary>
		/// Triangular average: an MA of an MA of the input. The inner and outer lengths are both
		/// (period + 1)/2 in integer division, or one more when htr is Up and period is even.
		/// </summary>
		private sealed class TmaFunction : VectorFunction
		{
			/// <summary>
			/// Direction value; only RNType.Up with an even period selects the longer pair of
			/// averages.
			/// </summary>
			public readonly StandardStudyFunctions_enums.RNType htr;

			#region Instance Delegates

			/// <summary>
			/// Inner MA with the longer length; built only in the Up and even-period case.
			/// </summary>
			private readonly VectorFunction innerLong;

			private readonly VectorFunction outerLong;

			private readonly VectorFunction innerShort;

			/// <summary>
			/// Outer MA over innerShort; it exists in every case except Up with an even period.
			/// </summary>
			private readonly VectorFunction outerShort;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			/// <summary>
			/// Fractional part of (period + 1)/2: 0.5 for an even period and 0 for an odd one.
			/// </summary>
			private readonly double portion;

			public TmaFunction(ArrayList functions, StandardStudyFunctions_enums.RNType direction, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				htr = direction;
				input = source;
				period = length;
				// Period 10 gives 5.5 - 5 = 0.5, and period 9 gives 5.0 - 5 = 0.
				portion = (period + 1)/2.0 - (period + 1)/2;
				// For Up with period 10 both averages use length 6; with any other direction,
				// period 10 uses length 5 for both.
				innerLong = htr == StandardStudyFunctions_enums.RNType.Up && portion == 0.5?MA(functions, input, (period + 1)/2 + 1):null;
				// The outer average takes innerLong as its input, so innerLong must be assigned
				// first.
				outerLong = htr == StandardStudyFunctions_enums.RNType.Up && portion == 0.5?MA(functions, innerLong, (period + 1)/2 + 1):null;
				innerShort = htr != StandardStudyFunctions_enums.RNType.Up || portion != 0.5?MA(functions, input, (period + 1)/2):null;
				outerShort = htr != StandardStudyFunctions_enums.RNType.Up || portion != 0.5?MA(functions, innerShort, (period + 1)/2):null;
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (innerShort != null)
				{
					list.Add(innerShort);
				}
				if (outerLong != null)
				{
					list.Add(outerLong);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (innerLong != null)
				{
					list.Add(innerLong);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (outerShort != null)
				{
					list.Add(outerShort);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// Uses the same test as the constructor, so it reads whichever outer average was
				// built.
				return htr == StandardStudyFunctions_enums.RNType.Up && portion == 0.5?outerLong[0]:outerShort[0];
			}

			public override void SetInputRequirements()
			{
				if (outerLong != null)
				{
					outerLong.RequreHistoryByCaller(0, this);
				}
				if (outerShort != null)
				{
					outerShort.RequreHistoryByCaller(0, this);
				}
			}

			#endregion

			public bool ParameterEquals(StandardStudyFunctions_enums.RNType direction, VectorFunction source, int length)
			{
				return htr == direction && input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				TmaFunction other = obj as TmaFunction;
				return other != null && htr == other.htr && input == other.input && period == other.period && period == other.period && period == other.period && portion == other.portion && period == other.period && innerShort == other.innerShort && outerLong == other.outerLong && input == other.input && innerLong == other.innerLong && period == other.period && period == other.period && htr == other.htr && period == other.period && input == other.input && outerShort == other.outerShort && htr == other.htr && portion == other.portion;
			}
		}

		#endregion

		#region Nested type: UpDiff2Function

		/// <summary>
		/// Size of a one-step decline: previous - current when the input fell, 0 when it rose or
		/// stayed level, and NaN when either value is NaN.
		/// </summary>
		private sealed class DownDiff2Function : VectorFunction
		{
			public readonly VectorFunction input;

			public DownDiff2Function(ArrayList functions, VectorFunction source)
				: base(functions, 0, 0)
			{
				input = source;
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				double current = input[0];
				double previous = input[1];
				// Previous 10 and current 7 give 3, while previous 7 and current 10 give 0.
				return BothDefined(current, previous) ? previous > current ? previous - current : 0 : double.NaN;
			}

			/// <summary>
			/// Reads the input at offsets 0 and 1 only.
			/// </summary>
			public override void SetInputRequirements()
			{
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(1, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source)
			{
				return input == source;
			}

			public override bool StructuralEquals(object obj)
			{
				DownDiff2Function other = obj as DownDiff2Function;
				return other != null && input == other.input && input == other.input && input == other.input;
			}
		}
		/// <summary>
		/// Size of a one-step rise: current - previous when the input rose, 0 otherwise, and NaN
		/// when either value is NaN.
		/// </summary>
		private sealed class UpDiff2Function : VectorFunction
		{
			public readonly VectorFunction input;

			public UpDiff2Function(ArrayList functions, VectorFunction source)
				: base(functions, 0, 0)
			{
				input = source;
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				double current = input[0];
				double previous = input[1];
				// Previous 7 and current 10 give 3, while a fall gives 0.
				return BothDefined(current, previous) ? current > previous ? current - previous : 0 : double.NaN;
			}

			public override void SetInputRequirements()
			{
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(1, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source)
			{
				return input == source;
			}

			public override bool StructuralEquals(object obj)
			{
				UpDiff2Function other = obj as UpDiff2Function;
				return other != null && input == other.input && input == other.input && input == other.input;
			}
		}
		#endregion

		#region Nested type: VmaFunction

		/// <summary>
		/// Passes through one of three average nodes, chosen by kind.
		/// </summary>
		private sealed class VmaFunction : VectorFunction
		{
			public readonly StandardStudyFunctions_enums.MAType kind;

			#region Instance Delegates

			/// <summary>
			/// Set from kind; the flags choose both which dependency is built and which one
			/// ComputeNext reads.
			/// </summary>
			private readonly bool isSimple;

			private readonly VectorFunction simple;

			private readonly bool isRolling;

			private readonly VectorFunction rolling;

			private readonly bool isExponential;

			private readonly VectorFunction exponential;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			public VmaFunction(ArrayList functions, StandardStudyFunctions_enums.MAType type, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				kind = type;
				input = source;
				period = length;
				// Only one dependency is built, for Simple, Rolling or Exponential; for any other
				// kind none is built.
				isSimple = kind == StandardStudyFunctions_enums.MAType.Simple;
				simple = isSimple?MA(functions, input, period):null;
				isRolling = kind == StandardStudyFunctions_enums.MAType.Rolling;
				rolling = isRolling && !isSimple?RMA(functions, input, period):null;
				isExponential = kind == StandardStudyFunctions_enums.MAType.Exponential;
				// The guards against the earlier flags mean this dependency is built only when
				// kind is Exponential.
				exponential = isExponential && !isRolling && !isSimple?EMA(functions, input, period):null;
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (simple != null)
				{
					list.Add(simple);
				}
				if (exponential != null)
				{
					list.Add(exponential);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (rolling != null)
				{
					list.Add(rolling);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// Tests the flags in the same order the constructor built the nodes, so it reads
				// the one that exists, and returns NaN for other kinds.
				return isSimple?simple[0]:isRolling?rolling[0]:isExponential?exponential[0]:double.NaN;
			}

			public override void SetInputRequirements()
			{
				if (simple != null)
				{
					simple.RequreHistoryByCaller(0, this);
				}
				if (rolling != null)
				{
					rolling.RequreHistoryByCaller(0, this);
				}
				if (exponential != null)
				{
					exponential.RequreHistoryByCaller(0, this);
				}
			}

			#endregion

			public bool ParameterEquals(StandardStudyFunctions_enums.MAType type, VectorFunction source, int length)
			{
				return kind == type && input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				VmaFunction other = obj as VmaFunction;
				return other != null && kind == other.kind && input == other.input && period == other.period && period == other.period && isExponential == other.isExponential && period == other.period && input == other.input && period == other.period && input == other.input && simple == other.simple && exponential == other.exponential && isSimple == other.isSimple && input == other.input && kind == other.kind && isRolling == other.isRolling && kind == other.kind && rolling == other.rolling && kind == other.kind;
			}
		}
		#endregion

		#region Nested type: VoliFunction

		/// <summary>
		/// Sum of the distances from the current input to each of the last lag values, built
		/// recursively: VOLI(lag) = VOLI(lag - 1) + |x0 - x_lag|, with VOLI(0) = 0.
		/// </summary>
		private sealed class VoliFunction : VectorFunction
		{
			#region Instance Delegates

			/// <summary>
			/// The node for lag - 1, fetched or built through VOLI, so building one node creates or
			/// reuses the whole chain down to lag 0.
			/// </summary>
			private readonly VectorFunction shorter;

			/// <summary>
			/// The base case of the chain; only a lag that counts down to zero ends it, so lag is
			/// expected to be zero or positive.
			/// </summary>
			private readonly bool isZero;

			#endregion
			public readonly VectorFunction input;

			public readonly int lag;

			public VoliFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				lag = length;
				isZero = lag == 0;
				shorter = isZero?null:VOLI(functions, input, lag - 1);
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (shorter != null)
				{
					list.Add(shorter);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// shorter is read at offset 0, so every term is measured from the current value.
				// For lag 2 and values 5, 3, 8 this gives |5 - 3| + |5 - 8| = 5. A NaN anywhere in
				// range gives NaN.
				return !isZero?shorter[0] + Math.Abs(input[0] - input[lag]):0;
			}

			/// <summary>
			/// Reads shorter at offset 0 and the input at offsets 0 and lag.
			/// </summary>
			public override void SetInputRequirements()
			{
				if (shorter != null)
				{
					shorter.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(lag, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && lag == length;
			}

			public override bool StructuralEquals(object obj)
			{
				VoliFunction other = obj as VoliFunction;
				return other != null && input == other.input && lag == other.lag && lag == other.lag && input == other.input && shorter == other.shorter && isZero == other.isZero && input == other.input && input == other.input && lag == other.lag && lag == other.lag;
			}
		}
		#endregion
		#region Nested type: Voli2Function

		/// <summary>
		/// Rolling sum over the window of absolute one-step changes; a change counts only when both
		/// of its values are defined.
		/// </summary>
		private sealed class Voli2Function : VectorFunction
		{
			public readonly VectorFunction input;

			public readonly int period;

			public Voli2Function(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// Adds the newest change |x0 - x1| and removes the change leaving the window,
				// |x_period - x_period+1|. With a previous sum of 5, newest change 2 and leaving
				// change 1, the result is 6. A NaN own previous value starts the sum from zero.
				return UndefinedToZero(this[1]) + (BothDefined(input[0], input[1])?Math.Abs(input[0] - input[1]):0.0) - (BothDefined(input[period], input[period + 1])?Math.Abs(input[period] - input[period + 1]):0.0);
			}

			/// <summary>
			/// Requests the input at offsets up to period + 1, the oldest value ComputeNext reads.
			/// </summary>
			public override void SetInputRequirements()
			{
				if (this != null)
				{
					RequreHistoryByCaller(1, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(1, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(1, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period + 1, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period + 1, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				Voli2Function other = obj as Voli2Function;
				return other != null && input == other.input && period == other.period && input == other.input && input == other.input && period == other.period && input == other.input && period == other.period && period == other.period && period == other.period && input == other.input && input == other.input && input == other.input && input == other.input && input == other.input;
			}
		}
		#endregion
		#region Nested type: DrctFunction

		/// <summary>
		/// Net change over the window: input[0] - input[period]. For example, 13 now and 10 at
		/// offset period give 3, and NaN at either end gives NaN.
		/// </summary>
		private sealed class DrctFunction : VectorFunction
		{
			public readonly VectorFunction input;

			public readonly int period;

			public DrctFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				return input[0] - input[period];
			}

			public override void SetInputRequirements()
			{
				if (input != null)
				{
					input.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				DrctFunction other = obj as DrctFunction;
				return other != null && input == other.input && period == other.period && period == other.period && input == other.input && input == other.input;
			}
		}
		#endregion
		#region Nested type: Rsi2Function

		/// <summary>
		/// RSI: the share of accumulated upward moves in the total of accumulated up and down
		/// moves, scaled to 0 to 100.
		/// </summary>
		private sealed class Rsi2Function : VectorFunction
		{
			#region Instance Delegates

			/// <summary>
			/// One-step upward moves of the input, the source for upAccumulation.
			/// </summary>
			private readonly VectorFunction upDiff;

			/// <summary>
			/// ACC2 smoothing of the upward moves over period.
			/// </summary>
			private readonly VectorFunction upAccumulation;

			private readonly VectorFunction downDiff;

			private readonly VectorFunction downAccumulation;

			/// <summary>
			/// Count of defined input values, which keeps the result NaN until more than period
			/// have arrived.
			/// </summary>
			private readonly VectorFunction indexOfDefined;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			/// <summary>
			/// The accumulations are built over the diff nodes, so the diff nodes have to be
			/// assigned first.
			/// </summary>
			public Rsi2Function(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				upDiff = UpDiff2(functions, input);
				upAccumulation = ACC2(functions, upDiff, period);
				downDiff = DownDiff2(functions, input);
				downAccumulation = ACC2(functions, downDiff, period);
				indexOfDefined = IndexOfDefined(functions, input);
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (upAccumulation != null)
				{
					list.Add(upAccumulation);
				}
				if (downDiff != null)
				{
					list.Add(downDiff);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (downAccumulation != null)
				{
					list.Add(downAccumulation);
				}
				if (upDiff != null)
				{
					list.Add(upDiff);
				}
				if (indexOfDefined != null)
				{
					list.Add(indexOfDefined);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				double up = upAccumulation[0];
				double down = downAccumulation[0];
				// NaN before period + 1 defined values, and NaN when both accumulations are zero,
				// which happens on a flat series. Otherwise up 2 and down 2 give 50.
				return indexOfDefined[0] < period + 1 ? double.NaN : up + down == 0.0?double.NaN:100.0*up/(up + down);
			}

			public override void SetInputRequirements()
			{
				if (upAccumulation != null)
				{
					upAccumulation.RequreHistoryByCaller(0, this);
				}
				if (downAccumulation != null)
				{
					downAccumulation.RequreHistoryByCaller(0, this);
				}
				if (indexOfDefined != null)
				{
					indexOfDefined.RequreHistoryByCaller(0, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				Rsi2Function other = obj as Rsi2Function;
				return other != null && input == other.input && period == other.period && input == other.input && period == other.period && upAccumulation == other.upAccumulation && downDiff == other.downDiff && period == other.period && input == other.input && input == other.input && period == other.period && downAccumulation == other.downAccumulation && upDiff == other.upDiff && indexOfDefined == other.indexOfDefined;
			}
		}
		#endregion
		#region Nested type: WmaFunction

		/// <summary>
		/// Linearly weighted average of the last period values that skips NaN; it stays NaN until
		/// period input values are defined.
		/// </summary>
		private sealed class WmaFunction : VectorFunction
		{
			#region Instance Delegates

			private readonly VectorFunction indexOfDefined;

			#endregion
			public readonly VectorFunction input;

			public readonly int period;

			public WmaFunction(ArrayList functions, VectorFunction source, int length)
				: base(functions, 0, 0)
			{
				input = source;
				period = length;
				indexOfDefined = IndexOfDefined(functions, input);
				InputFunctions = GetInputFunctionsInternal();
			}

			#region VectorFunction Members

			public VectorFunction[] GetInputFunctionsInternal()
			{
				ArrayList list = new ArrayList();
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (input != null)
				{
					list.Add(input);
				}
				if (indexOfDefined != null)
				{
					list.Add(indexOfDefined);
				}
				if (input != null)
				{
					list.Add(input);
				}
				return list.ToArray(typeof (VectorFunction)) as VectorFunction[];
			}

			public override double ComputeNext(bool isNew)
			{
				// Values 10, NaN, 4 with period 3 give 34 / 4 = 8.5. If every value in the window
				// is NaN the result is 0/0, which is NaN. Both helpers recurse period levels deep.
				return indexOfDefined[0] < period ? double.NaN : WeightedSum(input, 0, period)/TotalWeight(input, 0, period);
			}

			/// <summary>
			/// Requests input history up to offset period.
			/// </summary>
			public override void SetInputRequirements()
			{
				if (indexOfDefined != null)
				{
					indexOfDefined.RequreHistoryByCaller(0, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
				if (input != null)
				{
					input.RequreHistoryByCaller(period, this);
				}
			}

			#endregion

			public bool ParameterEquals(VectorFunction source, int length)
			{
				return input == source && period == length;
			}

			public override bool StructuralEquals(object obj)
			{
				WmaFunction other = obj as WmaFunction;
				return other != null && input == other.input && period == other.period && input == other.input && input == other.input && period == other.period && indexOfDefined == other.indexOfDefined && period == other.period && period == other.period && period == other.period && input == other.input && period == other.period;
			}
		}
		#endregion
	}
}
