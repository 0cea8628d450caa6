/*
 * Defines three study creators with fixed names. Each GetFields lists an "Input" data source with
 * an "InputField" field and an integer period property with a minimum of 1. CreateStudies later
 * reads the filled parameter dictionary by those same keys and returns exactly one study. The
 * regression creator unpacks the parameters itself and overlays its result on the chart. The two
 * volatility creators fill in a default period and pass the whole dictionary to their study, which
 * goes to a separate pane.
 */
using System;
using System.Collections;

using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace Avalanche.Application.Charts
{
	#region LeastSquaresLinearRegressionCreator

	[Serializable]
	public class LeastSquaresLinearRegressionCreator : StudyCreator
	{
		public LeastSquaresLinearRegressionCreator()
		{
		}

		#region StudyCreator Members

		public string GetUniqueName()
		{
			return "Least Squares Linear Regression";
		}

		public string GetDescription()
		{
			// Embeds the default, not any chosen count: if DefaultBarCount were 20 this returns
			// "Least Squares Linear Regression (20)".
			return "Least Squares Linear Regression ("+LeastSquaresLinearRegression.DefaultBarCount+")";
		}

		public string GetDescription(IDictionary inputNames)
		{
			// Input names are ignored, so this returns the same text as the parameterless
			// overload.
			return GetDescription();
		}

		public string GetShortName()
		{
			return null;
		}

		public StudyTemplateFields GetFields()
		{
			StudyTemplateFields fields = new StudyTemplateFields();

			DataSourceAndFieldsProperty dataSourceAndFieldsProperty = new DataSourceAndFieldsProperty();
			dataSourceAndFieldsProperty.Name = "Input";
			// The "InputField" key and its "Default" value must match the key and fallback read in
			// CreateStudies.
			dataSourceAndFieldsProperty.Fields.Add(new FieldProperty("InputField", "Default"));
			fields.Add(dataSourceAndFieldsProperty);

			IntProperty intProperty = new IntProperty();
			intProperty.Name = "BarCount";
			// The "BarCount" name is the dictionary key CreateStudies looks up, so renaming it
			// here silently falls back to the default.
			intProperty.DefaultValue = new IntValue(LeastSquaresLinearRegression.DefaultBarCount);
			intProperty.MinimumValue = 1;
			fields.Add(intProperty);

			return fields;
		}

		public StudyPlacement2 GetPlacement()
		{
			return StudyPlacement2.OverlayAll;
		}

		public bool ExplicitInputsAllowed 
		{
			get { return false; }
		}

		public LayerObject[] CreateStudies (
			IDictionary parameters,
			Kit kit,
			TimeSeriesProperties timeSeriesProperties)
		{
			// A missing "Input" entry gives null from a non-generic IDictionary; an entry of
			// another type throws InvalidCastException.
			ChartDataSource chartDataSource = (ChartDataSource) parameters["Input"];
			string fieldName = parameters["InputField"] != null ? (string) parameters["InputField"] : "Default";
			// Unboxing needs a boxed int exactly; a boxed long or string here throws
			// InvalidCastException. A missing entry uses the default count.
			int barCount = parameters["BarCount"] != null ? (int) parameters["BarCount"] : LeastSquaresLinearRegression.DefaultBarCount;

			DalleZo.Utility.Param.NotNull(chartDataSource, fieldName);

			LeastSquaresLinearRegression study = new LeastSquaresLinearRegression(chartDataSource, barCount, fieldName);

			// Returned as a one-element array because the StudyCreator contract allows several
			// studies per creation.
			LayerObject [] ret = { study };

			return ret;
		}


		#endregion
	}
	#endregion

	#region HistoricVolatilityStudyCreator
	[Serializable]
	public class HistoricVolatilityCreator : StudyCreator
	{
		public HistoricVolatilityCreator()
		{
		}

		#region StudyCreator Members

		public string GetUniqueName()
		{
			return "Historic Volatility";
		}

		public string GetDescription()
		{
			// As with the regression creator, the text always shows the default period, whatever
			// the user chose.
			return "Historic Volatility ("+HistoricVolatility.DefaultBarCount+")";
		}

		public string GetDescription(IDictionary inputNames)
		{
			return GetDescription();
		}

		public string GetShortName()
		{
			return "HV";
		}

		public StudyTemplateFields GetFields()
		{
			StudyTemplateFields fields = new StudyTemplateFields();

			DataSourceAndFieldsProperty dataSourceAndFieldsProperty = new DataSourceAndFieldsProperty();
			dataSourceAndFieldsProperty.Name = "Input";
			dataSourceAndFieldsProperty.Fields.Add(new FieldProperty("InputField", "Default"));
			fields.Add(dataSourceAndFieldsProperty);

			IntProperty intProperty = new IntProperty();
			// This creator uses the key "Period", not "BarCount", and the study reads it from the
			// dictionary under that name.
			intProperty.Name = "Period";
			intProperty.DefaultValue = new IntValue(HistoricVolatility.DefaultBarCount);
			intProperty.MinimumValue = 1;
			fields.Add(intProperty);

			return fields;
		}

		public StudyPlacement2 GetPlacement()
		{
			return StudyPlacement2.AllToSeparatePane;
		}

		public bool ExplicitInputsAllowed
		{
			get { return false; }
		}

		public LayerObject[] CreateStudies (
			IDictionary parameters,
			Kit kit,
			TimeSeriesProperties timeSeriesProperties)
		{
			// Writes the default into the caller's own dictionary, so the caller sees the added
			// entry afterward. An existing value, even below 1, is kept unchanged.
			if (parameters["Period"] == null) { parameters["Period"] = HistoricVolatility.DefaultBarCount; }
			// The whole dictionary goes to the study, which extracts its own inputs; only "Period"
			// is given a default here.
			HistoricVolatility study = new HistoricVolatility(ScreenRenderingContext.Instance, parameters, kit, timeSeriesProperties);

			LayerObject [] ret = { study };

			return ret;
		}


		#endregion
	}
	#endregion

	#region HistoricImpliedVolatilityStudyCreator
	[Serializable]
	public class HistoricImpliedVolatilityCreator : StudyCreator
	{
		public HistoricImpliedVolatilityCreator()
		{
		}

		#region StudyCreator Members

		public string GetUniqueName()
		{
			return "Historic Implied Volatility";
		}

		public string GetDescription()
		{
			// Unlike the plain volatility creator, the description carries no period.
			return "Historic Implied Volatility";
		}

		public string GetDescription(IDictionary inputNames)
		{
			return GetDescription();
		}

		public string GetShortName()
		{
			return "HIV";
		}

		public StudyTemplateFields GetFields()
		{
			StudyTemplateFields fields = new StudyTemplateFields();

			DataSourceAndFieldsProperty dataSourceAndFieldsProperty = new DataSourceAndFieldsProperty();
			dataSourceAndFieldsProperty.Name = "Input";
			dataSourceAndFieldsProperty.Fields.Add(new FieldProperty("InputField", "Default"));
			fields.Add(dataSourceAndFieldsProperty);

			IntProperty intProperty = new IntProperty();
			intProperty.Name = "Period";
			// The default period comes from the plain volatility study's constant, so changing
			// that constant changes this default too.
			intProperty.DefaultValue = new IntValue(HistoricVolatility.DefaultBarCount);
			intProperty.MinimumValue = 1;
			fields.Add(intProperty);

			return fields;
		}

		public StudyPlacement2 GetPlacement()
		{
			return StudyPlacement2.AllToSeparatePane;
		}

		public bool ExplicitInputsAllowed
		{
			get { return false; }
		}

		public LayerObject[] CreateStudies (
			IDictionary parameters,
			Kit kit,
			TimeSeriesProperties timeSeriesProperties)
		{
			// Fills the same "Period" default into the caller's dictionary before the
			// implied-volatility study reads it.
			if (parameters["Period"] == null) { parameters["Period"] = HistoricVolatility.DefaultBarCount; }
			HistoricImpliedVolatility study = new HistoricImpliedVolatility(ScreenRenderingContext.Instance, parameters, kit, timeSeriesProperties);

			LayerObject [] ret = { study };

			return ret;
		}


		#endregion
	}
	#endregion
}
