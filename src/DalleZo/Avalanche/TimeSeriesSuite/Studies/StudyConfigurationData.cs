/*
 * Serializable holders pair a Guid with one part of a study's saved state: its fields, plot
 * definitions, level lines or bands. Each field is set once in the constructor.
 */
namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	using System;
	
	//A set of types that are used to save a snapshot of the state of a TimeSeriesStudyTemplate engine instance.
	
	[Serializable]
	public class StudyConfigurationData
	{
		/// <summary>
		/// Readonly fixes only the references. Each collection is stored as passed in, so changes
		/// made to it later through another reference are seen here.
		/// </summary>
		public readonly Guid Guid;
		public readonly StudyTemplateFields Fields;

		public StudyConfigurationData(Guid guid, StudyTemplateFields fields)
		{
			this.Guid = guid;
			this.Fields = fields;
		}
	}

	[Serializable]
	public class StudyPlotDefinitionsConfigurationData
	{
		public readonly Guid Guid;
		public readonly PlotDefinitionCollection PlotDefinitions;

		public StudyPlotDefinitionsConfigurationData(Guid guid, PlotDefinitionCollection plotDefinitions)
		{
			this.Guid = guid;
			this.PlotDefinitions = plotDefinitions;
		}
	}

	[Serializable]
	public class StudyLevelLinesConfigurationData
	{
		public readonly Guid Guid;
		public readonly LevelLineCollection LevelLineDefinitions;

		public StudyLevelLinesConfigurationData(Guid guid, LevelLineCollection levelLineDefinitions)
		{
			this.Guid = guid;
			this.LevelLineDefinitions = levelLineDefinitions;
		}
	}

	[Serializable]
	public class StudyBandsConfigurationData
	{
		public readonly Guid Guid;
		public readonly BandCollection Bands;

		public StudyBandsConfigurationData(Guid guid, BandCollection bands)
		{
			this.Guid = guid;
			this.Bands = bands;
		}
	}
}
