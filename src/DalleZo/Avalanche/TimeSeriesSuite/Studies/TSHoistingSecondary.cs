namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	using System;
	using TimeSeriesSuite;
	
	/// <summary>
	/// Pairs a saved time with a way to get an inner iterator at any time. A caller can rebuild an
	/// iterator by passing GetIteratorSaveTime's result to GetInnerIterator.
	/// </summary>
	internal interface RebaseIteratorsDataSource
	{
		TimeSeriesIterator GetInnerIterator(DateTime t);
		DateTime GetIteratorSaveTime();
	}
	
	/// <summary>
	/// This is the enum describing possible types of plots. For more details see <see cref="T:StudyTemplatePart"/>.
	/// </summary>
	[Serializable]
	public enum PlotType
	{
		/// <summary>
		/// Line plot.
		/// </summary>
		Line,
		/// <summary>
		/// Area plot.
		/// </summary>
		Area,
		/// <summary>
		/// Histogram plot.
		/// </summary>
		Histogram,
		/// <summary>
		/// Dot plot.
		/// </summary>
		Dot,
		/// <summary>
		/// Level plot.
		/// </summary>
		Level,
		/// <summary>
		/// Band plot.
		/// </summary>
		Band
	}
	
	/// <summary>
	/// The StudyPlacement defines types of placement of the study on the timeseries. For the easy example, RSI is usually set to
	/// plot in its own separate pane located right below the main timeseries pane. On the other hand, moving averages are usually
	/// placed on top of the time series rather than in a separate pane, and they are usually also put on a higher layer of data than
	/// e.g. volume, which is usually put on the lowest data layer.
	/// </summary>
	public enum StudyPlacement 
	{ 
		/// <summary>
		/// This means that study will be put on its own separate pane below main time series pane, with its own scale and size independent of the main time series.
		/// </summary>
		SeparatePane = 0, 
		/// <summary>
		/// This means that this study will be added to the pane of the main time series and will natively interoperate with it.
		/// </summary>
		Overlay = 1, 
		/// <summary>
		/// UNSUPPORTED. This means that this study will be added to the pane of the main time series but on a separate layer viewed over the first one.
		/// </summary>
		OverlayNewLayer = 2 
	}

	/// <summary>
	/// Checks whether a study template collection contains a template with the given identifier.
	/// </summary>
	public delegate bool StudyTemplateCollectionContainsGuid(Guid guid);
	
	/// <summary>
	/// This is the interface to get study related data for studies. Provides field and function, time series, formula studies
	/// sources, information about validity, etc.
	/// </summary>
	public interface StudyTimeSeriesDataSource
	{
		/// <summary>
		/// Returns the the fields and functions that the study calculates, and the functions (as part of returned structures)
		/// that it passes into the formula.
		/// </summary>
		/// <param name="iterator"></param>
		/// <returns></returns>
		FieldAndFunctionPair[] GetFieldAndFunctionPairs(TimeSeriesIterator iterator);

		/// <summary>
		/// The study call this function to periodically check if its inputs are valid. If the return value of this function is <see langword="false"/>, the
		/// study output value is undefined and expression waits for the inputs to become valid.
		/// </summary>
		/// <returns></returns>
		bool AreInputsValid();

		/// <summary>
		/// Returns the application domain of the iterator the study is created on. Placeholder studies do not have one,
		/// but studies that are constructed by inlining expressions do.
		/// </summary>
		/// <returns></returns>
		AppDomain GetIteratorAppDomain();
		
		/// <summary>
		/// Studies may want to exclude inputs that are not, for example, selected by the user in the study properties
		/// (a "time series field selector"). This method is used by "Data Inspection" feature to only establish identities for fields that
		/// are a part of the unseparable calculations of the study in its current configuration.
		/// </summary>
		bool IsRelevantInputField(TimeSeriesField field);
	}
	
	/// <summary>
	/// Internal, so only this assembly implements it. GetCacheFor takes a time, so one source may
	/// hand out different caches for different times.
	/// </summary>
	internal interface CachingTimeSeriesIteratorSource
	{
		// for placeholder studies this will return the enclosed study's cache,
		// for wrapping studies this will return self.
		TimeSeriesCache GetCacheFor(DateTime t);
		
		// there can be outstanding requests for the clones as well. For this reason
		// it needs to know the current state.
		// placeholder studies will forward this to the original cache source
		// wrapping studies such as expressions and other custom wrappers will override this
		// method.
		StudyIterator RecreateStudyIterator(TimeSeriesIterator inner);
	}
}
