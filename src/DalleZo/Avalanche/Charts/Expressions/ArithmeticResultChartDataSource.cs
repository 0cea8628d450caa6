/*
 * Defines the shared base for chart data sources whose values come from an arithmetic expression.
 * Subclasses supply the names, time series, format and fields, and this base maps each name kind
 * onto them. It also gives a fixed default field, a hook run after deserialization, helpers for
 * releasing several ref-counted inputs, and a level-by-level walk through nested expressions that
 * collects the symbol names they use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using DalleZo.Utility;

using DalleZo.Avalanche;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts.Expressions
{
	/// <summary>
	/// After the object graph is deserialized, the runtime calls the explicit
	/// IDeserializationCallback method, which passes control to the protected virtual hook.
	/// </summary>
	[Serializable]
	public abstract class ArithmeticResultChartDataSource : RefCountedImpl, ChartDataSource, IDeserializationCallback
	{
		#region ---------- abstractmethods -------------------------------------------

		public abstract String GetNameAsEntered();
		public abstract String GetCommonName();
		public abstract String GetIndividualName();

		public abstract Boolean IsAggregationSpecific();
		public abstract Boolean IsWithDefaultField();

		public abstract ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d);
		public abstract ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2);
		public abstract Boolean TimeSeriesHasFirstTime { get; }
		public abstract TimeZoneOffset GetTimeZoneOffset();
		public abstract LiveFormatDef GetFormatDef();
		public abstract TimeSeries GetTimeSeries();
		public abstract ErgonomicName GetErgonomicName();
		#endregion

		#region ---------- IAvalancheReferenceable ---------------------------------

		/// <summary>
		/// Unlisted kinds give an empty string, not null.
		/// </summary>
		public string GetName(KindOfName kind)
		{
			switch (kind)
			{
				case KindOfName.ShortAsEntered:
				case KindOfName.ShortAsDisplayed:
				case KindOfName.LongAsDisplayed:
					return GetNameAsEntered();
				case KindOfName.LongAsEntered:
					// Only the long entered form carries a leading "="; for example, an entered
					// name "a+b" gives "=a+b".
					return "=" + GetNameAsEntered();
				case KindOfName.Common:
					return GetCommonName();
				case KindOfName.Individual:
					return GetIndividualName();
				default:
					return "";
			}
		}

		/// <summary>
		/// Only identity counts here; subclasses are not looked through.
		/// </summary>
		public bool DependsOn(ChartDataSource chartDataSource)
		{
			return (this == chartDataSource);
		}
		#endregion

		#region ---------- AvalancheClipboardProvider --------------------------------

		public TimeSeriesField DefaultField
		{
			// Gives the same standard field whatever Fields a subclass reports.
			get { return StandardFields.DefaultDoubleField; }
		}

		public abstract TimeSeriesField[] Fields
		{
			get;
		}
		#endregion

		#region ---------- (new) constructors ----------------------------------------

		public ArithmeticResultChartDataSource()
		{ }


		/// <summary>
		/// The count is passed to the base class unchanged.
		/// </summary>
		protected ArithmeticResultChartDataSource(int forcedRefCount)
			: base(forcedRefCount)
		{ }

		#endregion

		#region ---------- overrides -------------------------------------------------

		/// <summary>
		/// Nothing is released here, because the base keeps no references of its own; subclasses
		/// with inputs release them in their own dispose.
		/// </summary>
		protected override void dispose()
		{
		}

		#endregion

		#region ---------- on(post)deserialize ---------------------------------------

		void IDeserializationCallback.OnDeserialization(object sender)
		{
			this.OnDeserialization();
		}

		/// <summary>
		/// Subclasses override this to rebuild state after deserialization; the base does nothing.
		/// </summary>
		protected virtual void OnDeserialization() { }
		#endregion

		#region ---------- ref counted utility functions ------------------------------

		/// <summary>
		/// Decrements in argument order; a null argument throws before the ones after it are
		/// decremented.
		/// </summary>
		protected static void DecrementRefCounts(RefCounted c1, RefCounted c2)
		{
			c1.DecrementRefCount();
			c2.DecrementRefCount();
		}

		protected static void DecrementRefCounts(RefCounted c1, RefCounted c2, RefCounted c3)
		{
			c1.DecrementRefCount();
			c2.DecrementRefCount();
			c3.DecrementRefCount();
		}

		protected static void DecrementRefCounts(RefCounted c1, RefCounted c2, RefCounted c3, RefCounted c4)
		{
			c1.DecrementRefCount();
			c2.DecrementRefCount();
			c3.DecrementRefCount();
			c4.DecrementRefCount();
		}
		#endregion

		protected Boolean IsDataSourceLinear(ChartDataSource ds)
		{
			// Sources that do not implement QuestionablyLinear are counted as linear.
			return !(ds is QuestionablyLinear) || (ds as QuestionablyLinear).IsLinear;
		}

		/// <summary>
		/// The base has no inputs, so GetSymbolDependencies gives an empty array unless a subclass
		/// overrides this.
		/// </summary>
		public virtual ChartDataSource[] DependingOn
		{
			get
			{
				return new ChartDataSource[] { };
			}
		}

		/// <summary>
		/// The symbols that this expression depends on.
		/// </summary>
		public String[] GetSymbolDependencies()
		{
			// The list constructor copies DependingOn, so adding to this list never changes the
			// array the subclass returned.
			var sourcesToExamine = new List<ChartDataSource>(this.DependingOn);
			var symbols = new List<String>();

			while (true)
			{
				// The walk stops once a level adds no further sources; sources that are neither
				// symbol nor arithmetic add nothing.
				if (sourcesToExamine.Count <= 0)
				{
					break;
				}

				List<ChartDataSource> newSourcesToExamine = sourcesToExamine;
				sourcesToExamine = new List<ChartDataSource>();
				// Symbol sources are leaves; only arithmetic sources are expanded into the next
				// level.
				foreach (ChartDataSource ds in newSourcesToExamine)
				{
					if (ds is SymbolChartDataSource)
					{
						var sym = ((SymbolChartDataSource)ds).SymbolName.Decoded;
						// Each symbol is kept once, at the position where it is first reached; for
						// example, a*b+a gives {a, b}.
						if (!symbols.Contains(sym))
						{
							symbols.Add(sym);
						}
						continue;
					}

					if (ds is ArithmeticResultChartDataSource)
					{
						// Only the direct inputs of a nested expression are queued; they are
						// examined on the next pass of the outer loop.
						sourcesToExamine.AddRange(((ArithmeticResultChartDataSource)ds).DependingOn);
					}
				}
			}

			// Symbols come out in breadth-first order, so those used directly by this expression
			// come before those found deeper in the nesting.
			return symbols.ToArray();
		}
	}
}
