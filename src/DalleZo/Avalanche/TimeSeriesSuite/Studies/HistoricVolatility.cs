/*
 * Defines a Historic Volatility chart study whose data source carries a "TP" property that is kept
 * in step with the series' aggregation and trading sessions. Whenever a study or its data source
 * is built, an HVCorrector is attached to that data source. The corrector listens for property and
 * timeline changes and posts UpdateTP to the message queue, which writes the new TP and calls
 * InputsChanged. When the data source is disposed, the corrector unsubscribes, releases its time
 * series and drops out of the static ourCorrectors list. The properties dialog turns edits to
 * Period, colour and the static defaults into undoable actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{/// <summary>
/// Historic Volatility study
/// </summary>	
	public class HistoricVolatility : Study, ObjectWithAPropertiesDialog
	{
		/// <summary>
		/// One list shared by all studies. A corrector stays in it until OnCDS_Disposed removes it
		/// when its data source is disposed.
		/// </summary>
		private static List<HVCorrector>	ourCorrectors = new List<HVCorrector>();
		private static Color				ourDefaultColor = Color.Blue;
		private static int					ourDefaultBarCount = 20;
    #region correction

		/// <summary>
		/// Recomputes "TP" on one data source whenever the aggregation, or for intraday bars the
		/// timeline, changes. It holds the data source, its series and the properties it reads
		/// aggregation from.
		/// </summary>
		private class HVCorrector
		{
			private			TimeSeries		myTimeSeries;
			private			TimeSeriesProperties		myTimeSeriesProperties;
			private			StudyChartDataSource	myChartDataSource;


			public HVCorrector(StudyChartDataSource cds, TimeSeriesProperties timeSeriesProperties)
			{
				myChartDataSource = cds;
				myTimeSeriesProperties = timeSeriesProperties;
				myChartDataSource.Disposed += this.OnCDS_Disposed;
				// The series obtained here is released with DecrementRefCount in OnCDS_Disposed,
				// paired with this call.
				myTimeSeries = myChartDataSource.GetTimeSeries();
				myTimeSeries.TimelineChanged += OnTimelineChanged;
				myTimeSeries.TimelineIdentityChanged += OnTimelineIdentityChanged;
				timeSeriesProperties.TimeSeriesPropertiesChangedEvent += OnTimeSeriesPropertiesChanged;
				// A proxy with no inner series yet has no sessions to read, so the first update is
				// skipped. TP then keeps its current value until an event posts UpdateTP.
				if (!(myTimeSeries is TimeSeriesProxy) || ((TimeSeriesProxy)myTimeSeries).PeekInnerSeries() != null)
				{
					UpdateTP();
				}
			}

			/// <summary>
			/// Setting myChartDataSource to null makes any UpdateTP already posted but not yet run
			/// return at its guard instead of touching the disposed source.
			/// </summary>
			private void OnCDS_Disposed(RefCounted obj)
			{
				myChartDataSource = null;
				myTimeSeriesProperties.TimeSeriesPropertiesChangedEvent -= OnTimeSeriesPropertiesChanged;
				myTimeSeries.TimelineChanged -= OnTimelineChanged;
				myTimeSeries.TimelineIdentityChanged -= OnTimelineIdentityChanged;
				myTimeSeries.DecrementRefCount();
				myTimeSeries = null;
				ourCorrectors.Remove(this);
			}

			/// <summary>
			/// Tick, TickBar and any unlisted type give 1. Daily gives 262, Weekly 52 and Monthly
			/// 12. Only Intraday depends on the sessions.
			/// </summary>
			private static int ComputeTP(Aggregation ag, CanonicalSession[] sessions)
			{
				switch (ag.AggregationType)
				{
					case AggregationType.Tick:
						return 1;
					case AggregationType.TickBar:
						return 1;
					case AggregationType.Intraday:
						return ComputeIntradayTP(ag.IntradayMinutes, sessions);
					case AggregationType.Daily:
					{
						return 262;
					}
					case AggregationType.Weekly:
					{
						return 52;
					}
					case AggregationType.Monthly:
						return 12;
					default:
						return 1;
				}
			}

			/// <summary>
			/// Each session is split into bars by ceiling division, so a partial last bar still
			/// counts. Example: one session of Length 390 with IntradayMinutes 60 gives (390+59)/60
			/// = 7 bars, and 7*262/5 = 1834/5 = 366 after integer truncation. An IntradayMinutes of
			/// 0 throws DivideByZeroException.
			/// </summary>
			private static int ComputeIntradayTP(int intradayAggregation, CanonicalSession[] sessions)
			{
				int total = 0;
				for (int i = 0; i < sessions.Length; ++i)
				{
					total += (sessions[i].Length + intradayAggregation - 1) / intradayAggregation;
				}
				return total * 262 / 5;
			}

			/// <summary>
			/// The recomputation is posted to the message queue rather than run inside the event
			/// handler.
			/// </summary>
			private void OnTimeSeriesPropertiesChanged(TimeSeriesProperties prop)
			{
				MessageQueuePoster.Post(new VoidFunction(UpdateTP));
			}

			/// <summary>
			/// Sessions only affect the intraday result, so timeline changes under any other
			/// aggregation are ignored.
			/// </summary>
			private void OnTimelineChanged(Timeline source, DateTime from, DateTime to)
			{
				if (myTimeSeriesProperties.Aggregation.AggregationType == AggregationType.Intraday)
				{
					MessageQueuePoster.Post(new VoidFunction(UpdateTP));
				}
			}

			private void OnTimelineIdentityChanged(Timeline source)
			{
				if (myTimeSeriesProperties.Aggregation.AggregationType == AggregationType.Intraday)
				{
					MessageQueuePoster.Post(new VoidFunction(UpdateTP));
				}
			}

			private void UpdateTP()
			{
				if (myChartDataSource == null) return;
				UpdateTP(myTimeSeriesProperties.Aggregation, myTimeSeries.GetSessions());
			}

			/// <summary>
			/// Writing "TP" and then calling InputsChanged makes the data source recompute with the
			/// new value. CreateErgonomicName also reads this property.
			/// </summary>
			private void UpdateTP(Aggregation ag, CanonicalSession[] sessions)
			{
				myChartDataSource.GetProperties()["TP"] = ComputeTP(ag, sessions);
				InputsChanged();
			}
			protected void InputsChanged()
			{
				myChartDataSource.InputsChanged();
			}
		}

		[Serializable]
		private class HistoricVolatilityChartDataSource : StudyChartDataSource
		{
			public HistoricVolatilityChartDataSource(StudyTemplate5 template, System.Collections.IDictionary parameters, Kit kit, TimeSeriesProperties timeSeriesProperties)
				: base(template, parameters, kit, timeSeriesProperties)
			{
			}

			/// <summary>
			/// .Net serialization support
			/// </summary>
			public HistoricVolatilityChartDataSource(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				// With no streaming context no corrector is attached, so TP keeps whatever value
				// was deserialized.
				if (context.Context == null)
				{
					return;
				}

				// Get the correction parameter from the context
				// and add to the event the correction delegate

				if (context.Context is ListDictionary)
				{
					ListDictionary lstDic = context.Context as ListDictionary;
					// Unlike the study constructors, this path does not add the corrector to
					// ourCorrectors. It is referenced only through the event subscriptions made in
					// its constructor.
					new HVCorrector(this, lstDic["TimeSeriesProperties"] as TimeSeriesProperties);
					return;
				}
				
				if (context.Context is Hashtable)
				{
					Hashtable ht = context.Context as Hashtable;
					new HVCorrector(this, ht["TimeSeriesProperties"] as TimeSeriesProperties);
					return;
				}
			}


			/// <summary>
			/// Builds the name as short/long name, input name, Period and TP. For example, Period
			/// 20 and TP 262 end the name with ", 20, 262)". Both properties must already be
			/// present as ints or the casts throw.
			/// </summary>
			protected override ErgonomicName CreateErgonomicName(StudyTemplate5 template, System.Collections.IDictionary dataSources)
			{
				CompoundErgonomicName compoundName = new CompoundErgonomicName();
				compoundName.Append(template.ShortName + " (", template.LongName + " (");
				ChartDataSource cds = (ChartDataSource)dataSources["Input"];
				ErgonomicName innerName = cds.GetErgonomicName();
				compoundName.Append(innerName);
				// The reference returned by GetErgonomicName is released once it has been
				// appended.
				innerName.DecrementRefCount();
				compoundName.Append(", ");
				
				int period = (int)GetProperties()["Period"];
				compoundName.Append(period.ToString());
				compoundName.Append(", ");
				int numTimePeriods = (int)GetProperties()["TP"];
				compoundName.Append(numTimePeriods.ToString());
				compoundName.Append(")");
				return compoundName;
			}
		}
    #endregion correction
	
		/// <summary>
		/// Chains through CreateDataSource and then the constructor below. Each of them creates and
		/// registers a corrector, so this path attaches two correctors to the same data source.
		/// </summary>
		public HistoricVolatility(RenderingContext renderingContext,
			IDictionary parameters,
			Kit kit,
			TimeSeriesProperties timeSeriesProperties)
			: this(renderingContext, CreateDataSource(parameters, kit, timeSeriesProperties), kit, timeSeriesProperties)
		{
		}

		public HistoricVolatility(RenderingContext renderingContext,
			StudyChartDataSource studyDataSource,
			Kit kit,
			TimeSeriesProperties timeSeriesProperties)
			: base(renderingContext, studyDataSource, kit, timeSeriesProperties)
		{
			HVCorrector corr = new HVCorrector(studyDataSource, timeSeriesProperties);
            ourCorrectors.Add(corr);

			// The first visual object must implement Colored, otherwise the cast throws. New
			// studies start with the current default colour.
			Colored coloredObject = (Colored)GetVisualObjects()[0];
			coloredObject.Color = ourDefaultColor;
		}

		public HistoricVolatility(RenderingContext renderingContext,
			Kit kit,
			TimeSeriesProperties timeSeriesProperties,
			XmlReader reader,
			IdToObjectMap sharedObjects,
			ObjectPathManager pathManager)
			: base(renderingContext, kit, timeSeriesProperties, reader, sharedObjects, pathManager)
		{
			// The data source reference obtained here is released with DecrementRefCount at the
			// end of the constructor, after the corrector has been built from it.
			StudyChartDataSource cds = GetStudyChartDataSource();
			HVCorrector corr = new HVCorrector(cds, timeSeriesProperties);
			ourCorrectors.Add(corr);
			cds.DecrementRefCount();
		}

		public static StudyChartDataSource CreateDataSource(IDictionary parameters, Kit kit, TimeSeriesProperties timeSeriesProperties)
		{
			// TP is seeded with 1 before the data source is built, so the property exists before
			// any corrector update.
			parameters["TP"] = 1;
			HistoricVolatilityChartDataSource cds = new HistoricVolatilityChartDataSource(GetStudyTemplate(), parameters, kit, timeSeriesProperties);
            HVCorrector corr = new HVCorrector(cds, timeSeriesProperties);
            ourCorrectors.Add(corr);
			return cds;
		}

		public static StudyTemplate5 GetStudyTemplate()
		{
			// Deserializes the embedded template on every call and returns a fresh StudyTemplate5
			// filled through SetTo.
			using (Stream stream = typeof(HistoricVolatility).Assembly.GetManifestResourceStream(typeof(HistoricVolatility), "HistoricVolatilityTemplate.xml"))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(StudyTemplate5));
				StudyTemplate5 foo = (StudyTemplate5)serializer.Deserialize(stream);
				StudyTemplate5 template = new StudyTemplate5();
				template.SetTo(foo);
				return template;
			}
		}

		#region Defaults

		/// <summary>
		/// Current default Period. It changes through LoadSettings, ResetSettings and
		/// ChangeDefaultStudySettings.
		/// </summary>
		public static int DefaultBarCount
		{
			get
			{
				return ourDefaultBarCount;
			}
		}


		#region ObjectWithAPropertiesDialog

		/// <summary>
		/// An action is built only for values that actually changed. When both the study and the
		/// defaults changed, they run as one composite so a single undo reverts both. The method
		/// returns null whatever the dialog outcome.
		/// </summary>
		public override ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument)
		{
			using (PeriodAndColorPropertiesDialog dlg = new PeriodAndColorPropertiesDialog())
			{
				dlg.Color = ((Colored)GetVisualObjects()[0]).Color;
				dlg.NumBars = (int)myProperties["Period"];

				if (dlg.ShowDialog(parent) == DialogResult.OK)
				{
					Colored coloredObject = (Colored)GetVisualObjects()[0];
					UserAction act = null;
					if (coloredObject.Color != dlg.Color || (int)myProperties["Period"] != dlg.NumBars)
					{
						act = new ChangeStudySettings(this, dlg.NumBars, dlg.Color);
					}
					UserAction setDefaults = null;
					if (dlg.SaveSettingsAsDefault)
					{
						if (ourDefaultBarCount != dlg.NumBars || ourDefaultColor != dlg.Color)
						{
							setDefaults = new ChangeDefaultStudySettings(dlg.NumBars, dlg.Color);
						}
					}
					if (act != null && setDefaults != null)
					{
						CompositeAction2 compAct = new CompositeAction2(new UserAction[] { act, setDefaults }, "Change Historic Volatility Properties and Defaults");
						UndoBuffer.Get.Execute(compAct);
					}
					else if (act != null)
					{
						UndoBuffer.Get.Execute(act);
					}
					else if (setDefaults != null)
					{
						UndoBuffer.Get.Execute(setDefaults);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Writes Period and then DefaultColor. LoadSettings reads them back positionally, so the
		/// two orders must match.
		/// </summary>
		private static void SaveSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter hf = new HierarchicalWriteAdapter(formatter, stream);
			hf.Serialize(ourDefaultBarCount, "Period");
			hf.Serialize(ourDefaultColor, "DefaultColor");
			hf.Flush();
		}

		private static void LoadSettings(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter hf = new HierarchicalReadAdapter(formatter, stream);
			ourDefaultBarCount = (int)hf.Deserialize();
			ourDefaultColor = (Color)hf.Deserialize();
		}

		/// <summary>
		/// Restores the same values as the static field initialisers.
		/// </summary>
		private static void ResetSettings()
		{
			ourDefaultBarCount = 20;
			ourDefaultColor = Color.Blue;
		}

		[Serializable]
		private class ChangeStudySettings : DoAndUndoUserAction
		{
			[SerializeReferenceOnly]
			private HistoricVolatility myStudy;
			private int myBarCount;
			private Color myColor;

			public ChangeStudySettings(HistoricVolatility study, int barCount, Color color)
			{
				myStudy = study;
				myBarCount = barCount;
				myColor = color;
			}

			/// <summary>
			/// Colour is always applied. Period is written, and InputsChanged triggered, only when
			/// it differs. The returned action holds the previous values, so performing it undoes
			/// this one.
			/// </summary>
			protected override DoAndUndoUserAction Perform()
			{
				int currentBarCount = (int)myStudy.myProperties["Period"];
				Colored coloredObject = (Colored)myStudy.GetVisualObjects()[0];
				Color currentColor = coloredObject.Color;
				coloredObject.Color = myColor;
				if (currentBarCount != myBarCount)
				{
					myStudy.myProperties["Period"] = myBarCount;
					myStudy.InputsChanged();
				}
				return new ChangeStudySettings(myStudy, currentBarCount, currentColor);
			}

			public override string GetActionName()
			{
				return "Change Study Properties";
			}
		}

		[Serializable]
		private class ChangeDefaultStudySettings : DoAndUndoUserAction
		{
			private int myBarCount;
			private Color myColor;

			public ChangeDefaultStudySettings(int barCount, Color color)
			{
				myBarCount = barCount;
				myColor = color;
			}

			/// <summary>
			/// Swaps the static defaults and returns an action carrying the prior values as its
			/// undo.
			/// </summary>
			protected override DoAndUndoUserAction Perform()
			{
				int currentBarCount = ourDefaultBarCount;
				Color currentColor = ourDefaultColor;
				ourDefaultBarCount = myBarCount;
				ourDefaultColor = myColor;
				return new ChangeDefaultStudySettings(currentBarCount, currentColor);
			}

			public override string GetActionName()
			{
				return "Change Historic Volatility Defaults";
			}
		}

		#endregion
		#endregion
	}
}
