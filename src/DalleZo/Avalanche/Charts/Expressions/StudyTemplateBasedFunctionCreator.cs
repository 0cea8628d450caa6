/*
 * Expands one study template into a set of functions, one for each allowed shape of argument list.
 * BuildAll gets every property list from the private recursive build, through buildAll, and wraps
 * each list in a StudyTemplateBasedFunction that shares this creator's template, kit and time
 * series properties. build walks the template's fields in order and appends each finished list to
 * allPropertiesArrays, which buildAll resets first, so build must only run under buildAll.
 */
using System;
using System.Collections;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions
{
	/// <summary>
	/// A creator of set of <see cref="Function"/>s based on a <see cref="StudyTemplate"/> that implement the set.
	/// </summary>
	/// <seealso cref="Function"/>
	/// <seealso cref="StudyTemplateBasedFunctionCreator"/> 
	public class StudyTemplateBasedFunctionCreator
	{
		private readonly StudyTemplate5 myStudyTemplate;
		private readonly Kit myKit;
		private readonly TimeSeriesProperties myTimeSeriesProperties;

		/// <summary>
		/// Constructor.
		/// </summary>
		public StudyTemplateBasedFunctionCreator(StudyTemplate5 studyTemplate, Kit kit, TimeSeriesProperties timeSeriesProperties)
		{
			Param.NotNull(studyTemplate);
			Param.NotNull(kit);

			myStudyTemplate = studyTemplate;
			myKit = kit;
			myTimeSeriesProperties = timeSeriesProperties;
		}

	    /// <summary>
		/// Builds and returns all <see cref="StudyTemplateBasedFunction"/>s based on the attributes of the <see cref="StudyTemplate"/> given at construction.
		/// </summary>
		/// <returns>An array of <see cref="StudyTemplateBasedFunction"/> objects.</returns>
		public FunctionCollection BuildAll()
		{
            FunctionCollection result = new FunctionCollection();

			StudyTemplateProperty[][] propertiesArrays = buildAll();
			foreach (StudyTemplateProperty[] properties in propertiesArrays)
			{
				result.Add(new StudyTemplateBasedFunction(myStudyTemplate, myKit, myTimeSeriesProperties, properties));
			}

			return result;
		}

		/// <summary>
		/// Resets the shared result list before each expansion, so repeated calls don't pile up
		/// lists from earlier runs, then turns each ArrayList into a typed array.
		/// </summary>
		private StudyTemplateProperty[][] buildAll()
		{
			allPropertiesArrays = new ArrayList();

			ArrayList propertiesArray = new ArrayList();
			// Starts before the first field (index -1) with an empty list and no default
			// substitution used yet.
			build(propertiesArray, -1, false);

			ArrayList ret = new ArrayList();
			foreach (ArrayList propertiesArray2 in allPropertiesArrays)
			{
				ret.Add(propertiesArray2.ToArray(typeof(StudyTemplateProperty)));
			}

			return (StudyTemplateProperty[][]) ret.ToArray(typeof(StudyTemplateProperty[]));
		}

		private ArrayList allPropertiesArrays;

		private void build(ArrayList currentPropertiesArray, int lastPropertyIndex, bool usedDefaultSubstitution)
		{
			int currentPropertyIndex = lastPropertyIndex + 1;
			// Past the last field the list is complete; every branch adds to a clone, so a stored
			// list isn't extended by later branches.
			if (currentPropertyIndex >= myStudyTemplate.Fields.Count)
			{
				// a complete property array has been defined
				allPropertiesArrays.Add(currentPropertiesArray);
				return;
			}

			StudyTemplateProperty nextProperty = myStudyTemplate.Fields[currentPropertyIndex].Value;
			// A data source property is never left out: one branch takes it alone, the other
			// follows it with its field properties, so each such property doubles the count of
			// lists.
			if (nextProperty is DataSourceAndFieldsProperty)
			{
				ArrayList propertiesArray = (ArrayList) currentPropertiesArray.Clone();
				propertiesArray.Add(nextProperty);
				ArrayList propertiesArray2 = (ArrayList) propertiesArray.Clone();

				DataSourceAndFieldsProperty c = (DataSourceAndFieldsProperty) nextProperty;
				foreach (FieldProperty field in c.Fields)
				{
					propertiesArray2.Add(field);
				}

				build(propertiesArray, currentPropertyIndex, usedDefaultSubstitution);
				build(propertiesArray2, currentPropertyIndex, usedDefaultSubstitution);
			}
			else
			{
				ArrayList propertiesArray = (ArrayList) currentPropertiesArray.Clone();
				propertiesArray.Add(nextProperty);

				// Other properties may be left out to take their defaults, and once one is left
				// out every later one is too, so only a trailing run is omitted; for fields [A, B]
				// this yields [], [A] and [A, B] in that order.
				build(currentPropertiesArray, currentPropertyIndex, true);
				if (!usedDefaultSubstitution)
				{ // forcibly substitute non-default values only
					build(propertiesArray, currentPropertyIndex, false);
				}
			}
		}
	}
}
