/*
 * Builds one function collection for a whole template collection: the functions of each distinct
 * template, plus one enum converter for each distinct enum name that its enum properties use.
 */
using System.Collections;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace DalleZo.Avalanche.Charts.Expressions
{
	/// <summary>
	/// Finds <see cref="Function"/>s based on a <see cref="DalleZo.Avalanche.TimeSeriesSuite.Studies.StudyTemplateCollection"/>.
	/// </summary>
	public class StudyTemplateBasedFunctionFinder
	{
		/// <summary>
		/// Creates a <see cref="FunctionCollection"/> based on the given <see cref="DalleZo.Avalanche.TimeSeriesSuite.Studies.StudyTemplateCollection"/>
		/// and returns it.
		/// </summary>
		public static FunctionCollection CreateFrom(StudyTemplateCollection studyTemplateCollection, Kit kit, TimeSeriesProperties timeSeriesProperties)
		{
            FunctionCollection result = new FunctionCollection();
			// One table holds both template short names and enum names, so a template name and an
			// enum name that are equal also block each other.
			Hashtable keys = new Hashtable();

			foreach (StudyTemplate5 studyTemplate in studyTemplateCollection)
			{
				string studyTemplateKey = studyTemplate.ShortName;
				// A later template whose short name was already seen is skipped, so the first one
				// wins.
				if (keys.ContainsKey(studyTemplateKey))
				{
					continue;
				}
				StudyTemplateBasedFunctionCreator creator = new StudyTemplateBasedFunctionCreator(studyTemplate, kit, timeSeriesProperties);
				FunctionCollection functions = creator.BuildAll();
				result.Add(functions);
				keys[studyTemplateKey] = studyTemplate;

				foreach (StudyTemplateField field in studyTemplate.Fields)
				{
					StudyTemplateProperty property = field.Value;
					if (property is EnumProperty)
					{
						EnumProperty enumProperty = (EnumProperty) property;
						string implicitConverterKey = enumProperty.DefaultValue.Name;
						// The converter's discriminator is this enum name, matching what the
						// functions report for their enum parameters.
						if (!keys.ContainsKey(implicitConverterKey))
						{
							ImplicitTypeCoverter converter = new EnumValueImplicitConverter(enumProperty.DefaultValue.Name);
							result.Add(converter);
							keys[implicitConverterKey] = converter;
						}
					}
				}
			}
			return result;
		}
	}
}
