using System;
using System.Collections;
using System.Globalization;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions
{
	/// <summary>
	/// A <see cref="Function"/> created from a <see cref="StudyTemplate"/>.
	/// This classs is a case of the Factory design pattern.
	/// <seealso cref="Function"/>
	/// <seealso cref="StudyTemplateBasedFunctionCreator"/>
	/// </summary>
	public class StudyTemplateBasedFunction : Function
	{
		private readonly StudyTemplate5 myStudyTemplate;
		private readonly Kit myKit;
		private readonly TimeSeriesProperties myTimeSeriesProperties;
		private StudyTemplateProperty[] myStudyTemplateProperties;

		/// <summary>
		/// Constructs an instance and returns it.
		/// </summary>
		public StudyTemplateBasedFunction(StudyTemplate5 studyTemplate, Kit kit, TimeSeriesProperties timeSeriesProperties, StudyTemplateProperty[] studyTemplateProperties)
		{
			Param.NotNull(studyTemplate);
			Param.NotNull(kit);

			myStudyTemplate = studyTemplate;
			myKit = kit;
			myTimeSeriesProperties = timeSeriesProperties;
			myStudyTemplateProperties = studyTemplateProperties;
		}

		/// <summary>
		/// Answers the return type of this <see cref="Function"/>.
		/// </summary>
		/// <seealso cref="Function"/>
		public Type GetReturnType()
		{
			return typeof(StudyChartDataSource);
		}

		/// <summary>
		/// Answers the types of the arguments that may be given for a call to this <see cref="Function"/>.
		/// </summary>
		/// <seealso cref="Function"/>
		public Type[] GetParameterTypes()
		{
			Type[] ret = new Type[myStudyTemplateProperties.Length];

			for (int i = 0; i < ret.Length; i++)
			{
				StudyTemplateProperty property = myStudyTemplateProperties[i];
				if (property is IntProperty)
				{
					ret[i] = typeof(int);
				}
				else if (property is DoubleProperty)
				{
					ret[i] = typeof(double);
				}
				else if (property is EnumProperty)
				{
					ret[i] = typeof(EnumValue);
				}
				else if (property is DataSourceAndFieldsProperty)
				{
					ret[i] = typeof(ChartDataSource);
				}
				else if (property is FieldProperty)
				{
					ret[i] = typeof(string);
				}
			}

			return ret;
		}

		/// <summary>
		/// Calls this <see cref="Function"/> with the given parameters, which are to appear in 
		/// the order that <see cref="Function.GetParameterTypes"/> returns them:
		/// </summary>
		/// <param name="parameters">Array of parameters in order returned from <see cref="Function.GetParameterTypes"/>.</param>
		/// <returns>Object calculated by the call.</returns>
		public object Call(object[] parameters)
		{
			// Clone the study template to work around problem with multi-thread concurrency.
			StudyTemplate5 myStudyTemplateCopy = new StudyTemplate5();
			// The study is built from this copy, not from the shared template, so concurrent calls
			// do not touch the same template instance.
			myStudyTemplateCopy.SetTo(myStudyTemplate);

			IDictionary valueDictionary = new Hashtable();

			for (int i = 0; i < myStudyTemplateProperties.Length; i++)
			{
				StudyTemplateProperty property = myStudyTemplateProperties[i];
				// The raw argument is stored first and then replaced for arithmetic data sources,
				// so the dictionary always holds what the study will consume.
				valueDictionary[property.Name] = parameters[i];
				if (property is DataSourceAndFieldsProperty)
				{
					ChartDataSource dataSource = (ChartDataSource) parameters[i];
					if (dataSource is ArithmeticResultChartDataSource)
					{
						// An arithmetic result is wrapped in an expression data source; the
						// wrapper is expected to hold its own reference, so the caller's reference
						// is released right away.
						ExpressionChartDataSource expressionChartDataSource = new ExpressionChartDataSource(dataSource, dataSource.GetName(KindOfName.ShortAsEntered), myTimeSeriesProperties);
						valueDictionary[property.Name] = expressionChartDataSource;
						dataSource.DecrementRefCount();
					}
				}
				else
				{
					if (property is IntProperty)
					{
						IntProperty intProperty = (IntProperty) property;
						int intValue = (int) parameters[i];
						// Bounds are inclusive: a value equal to MinimumValue or MaximumValue is
						// accepted.
						if (intValue < intProperty.MinimumValue || intValue > intProperty.MaximumValue)
						{
							throw new ExpressionException(property.Name + ": Parameter value (" + intValue + ") not within allowed range (" + intProperty.MinimumValue + "-" + intProperty.MaximumValue + ")", new InputPosition(0, 0));
						}
					}
					else if (property is DoubleProperty)
					{
						DoubleProperty doubleProperty = (DoubleProperty) property;
						double doubleValue = (double) parameters[i];
						if (doubleValue < doubleProperty.MinimumValue || doubleValue > doubleProperty.MaximumValue)
						{
							throw new ExpressionException(property.Name + ": Parameter value (" + doubleValue + ") not within allowed range (" + doubleProperty.MinimumValue + "-" + doubleProperty.MaximumValue + ")", new InputPosition(0, 0));
						}
					}
					else if (property is EnumProperty)
					{
						EnumProperty enumProperty = (EnumProperty) property;
						// Matching is case-insensitive under the invariant culture, so "close" and
						// "CLOSE" both match a member named Close regardless of the user's locale.
						string enumValue = ((EnumValue) parameters[i]).Value.ToUpper(CultureInfo.InvariantCulture);

						// The enum type is found by the name of the default value, which is also
						// this parameter's discriminator.
						Type enumType = RuntimeEnumSupport.FindEnumType(enumProperty.DefaultValue.Name);
						string[] values = System.Enum.GetNames(enumType);

						bool foundValue = false;
						foreach (string value in values)
						{
							if (enumValue == value.ToUpper(CultureInfo.InvariantCulture))
							{
								foundValue = true;
								break;
							}
						}

						if (!foundValue)
						{
							throw new ExpressionException(property.Name + ": Invalid value (" + enumValue + ")", new InputPosition(0, 0));
						}
					}
				}
			}

			StudyChartDataSource ret;

			// Two studies are chosen by their long name and built through their own factories;
			// renaming either template sends it to the generic path.
			switch (myStudyTemplateCopy.LongName)
			{
				case "Historic Volatility":
				{
					ret = HistoricVolatility.CreateDataSource(valueDictionary, myKit, myTimeSeriesProperties);
					break;
				}

				case "Historic Implied Volatility":
				{
					ret = HistoricImpliedVolatility.CreateDataSource(valueDictionary, myKit, myTimeSeriesProperties);
					break;
				}

				default:
				{
					ret = new StudyChartDataSource(myStudyTemplateCopy, valueDictionary, myKit, myTimeSeriesProperties);
					break;
				}
			}

			// Every data source in the dictionary, including wrappers made above, is released once
			// after the study is built, so the study must have taken its own references by then.
			foreach (object val in valueDictionary.Values)
			{
				if (val is ChartDataSource)
				{
					((ChartDataSource) val).DecrementRefCount();
				}
			}

			return ret;
		}
		
		/// <summary>
		/// Answers the name of this <see cref="Function"/>.  
		/// We use the same name to identity a function in the charting and record expression sublanguages; 
		/// distinct functions for records and charts may share identical names.
		/// </summary>
		/// <seealso cref="Function.GetName"/>
		public string GetName()
		{
			return myStudyTemplate.ShortName;
		}

		/// <summary>
		/// Answers the parameter discriminators of this <see cref="Function"/>.
		/// </summary>
		/// <seealso cref="Function.GetParameterDiscriminators"/>
		public string[] GetParameterDiscriminators()
		{
			// Only enum parameters get a discriminator (the enum's name) so overloads that differ
			// only by which enum they take can be told apart; other entries stay null.
			string[] ret = new string[myStudyTemplateProperties.Length];

			for (int i = 0; i < myStudyTemplateProperties.Length; i++)
			{
				StudyTemplateProperty property = myStudyTemplateProperties[i];
				if (property is EnumProperty)
				{
					EnumProperty enumProperty = (EnumProperty) property;
					ret[i] =  enumProperty.DefaultValue.Name;
				}
				else
				{
					ret[i] = null;
				}
			}

			return ret;
		}
	}
}
