/*
 * Adapts a StudyTemplate5 to the StudyCreator contract. Names, fields, description and the
 * explicit-input flag are read from the template. CreateStudies builds a single generic Study from
 * that template and the supplied parameters.
 */
using System;
using System.Collections;
using System.Text;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace Avalanche.Application.Charts
{
	[Serializable]
	public class StudyTemplateBasedStudyCreator : StudyCreator
	{
		private StudyTemplate5 myStudyTemplate;

		public StudyTemplateBasedStudyCreator(StudyTemplate5 template)
		{
			myStudyTemplate = template;
		}

		#region StudyCreator Members

		public string GetUniqueName()
		{
			// Joins LongName, a dot and Guid, for example "Momentum.<guid>". The guid keeps two
			// templates with the same long name apart; 100 is only the initial capacity.
			StringBuilder builder = new StringBuilder(100);
			builder.Append(myStudyTemplate.LongName);
			builder.Append('.');
			builder.Append(myStudyTemplate.Guid);

			return builder.ToString();
		}

		public string GetDescription()
		{
			return myStudyTemplate.ToString();
		}

		public string GetDescription(IDictionary inputNames)
		{
			// Forwards the input names so the template can put the chosen inputs into its text.
			return myStudyTemplate.ToString(inputNames);
		}

		public string GetShortName()
		{
			return myStudyTemplate.ShortName;
		}

		public StudyTemplateFields GetFields()
		{
			return myStudyTemplate.Fields;
		}

		public StudyPlacement2 GetPlacement()
		{
			// Converts the template's three-value placement to the creator's placement enum.
			switch (myStudyTemplate.StudyPlacement)
			{
				case StudyPlacement.Overlay:
					return StudyPlacement2.OverlayAll;
				case StudyPlacement.OverlayNewLayer:
					return StudyPlacement2.OverlayAllNewLayers;
				case StudyPlacement.SeparatePane:
					return StudyPlacement2.AllToSeparatePane;
			}

			// Any placement value not matched above goes to a separate pane.
			return StudyPlacement2.AllToSeparatePane;
		}

		public bool ExplicitInputsAllowed 
		{
			get { return this.myStudyTemplate.ExplicitInputsAllowed; }
		}

		public LayerObject[] CreateStudies (
			IDictionary parameters,
			Kit kit,
			TimeSeriesProperties timeSeriesProperties)
		{
			// The shared screen rendering context is used, so the study is built for on-screen
			// drawing.
			Study study = new Study (
				ScreenRenderingContext.Instance,
				myStudyTemplate,
				parameters,
				kit,
				timeSeriesProperties);

			LayerObject [] ret = { study };

			return ret;
		}


		#endregion
	}
}
