using System;
using System.Drawing;
using System.Xml;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// The layer object of a symbol entered into a chart: the series of one symbol, drawn as a bar
	/// plot when it has Open, High, Low and Close and as a line otherwise. A symbol whose identity
	/// was pointed at a placeholder source (in a template, say) counts as a placeholder.
	/// </summary>
	[Serializable]
	public class Symbol : ChartDataSourceLayerObject
	{
		/// <summary>
		/// A symbol of the kit, with the chart's time series properties.
		/// </summary>
		/// <param name="isStretched">whether the chart's time scale stretches its bars over the
		/// width; the time scale does the stretching, so the symbol draws the same either way</param>
		public Symbol(bool isStretched, RenderingContext renderingContext, Kit kit, SymbolName symbol,
		              TimeSeriesProperties timeSeriesProperties, Color[] colorWithAlternate,
		              PlotStyleAdditionalSettings additionalCreationSettings)
			: base(renderingContext, new SymbolChartDataSource(symbol, timeSeriesProperties, kit),
			       StandardFields.DefaultDoubleField, colorWithAlternate, symbol.ToString(), additionalCreationSettings)
		{
			ReleaseCreationReference();
		}

		/// <summary>
		/// Reads what ChartDataSourceLayerObject.Save writes.
		/// </summary>
		public Symbol(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties,
		              XmlReader reader, IdToObjectMap sharedObjects, ObjectPathManager pathManager)
			: base(renderingContext, kit, timeSeriesProperties, reader, sharedObjects, pathManager)
		{
		}

		/// <summary>
		/// The base took its own reference on the source created for it; the one of the creation
		/// is released here.
		/// </summary>
		private void ReleaseCreationReference()
		{
			ChartDataSource dataSource = GetChartDataSource();
			dataSource.DecrementRefCount();
			dataSource.DecrementRefCount();
		}

		/// <summary>
		/// True while no symbol has been entered.
		/// </summary>
		public bool IsPlaceholder
		{
			get
			{
				ChartDataSource dataSource = GetChartDataSource();
				bool isPlaceholder = dataSource is PlaceholderChartDataSource;
				dataSource.DecrementRefCount();
				return isPlaceholder;
			}
		}

		/// <summary>
		/// The symbol drawn; the empty name for a placeholder.
		/// </summary>
		public SymbolName SymbolName
		{
			get
			{
				ChartDataSource dataSource = GetChartDataSource();
				SymbolChartDataSource symbolDataSource = dataSource as SymbolChartDataSource;
				dataSource.DecrementRefCount();
				return symbolDataSource != null ? symbolDataSource.SymbolName : new SymbolName();
			}
		}
	}
}
