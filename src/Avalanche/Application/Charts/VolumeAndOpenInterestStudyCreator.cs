/*
 * Combines a volume template and an open-interest template into one creator. It builds two generic
 * studies from the same parameters and places them in a separate pane. Its fields and descriptions
 * come from fixed text or from the volume template alone.
 */
using System;
using System.Collections;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace Avalanche.Application.Charts
{
	[Serializable]
	public class VolumeAndOpenInterestStudyCreator : StudyCreator
	{
		private StudyTemplate5 myVolumeTemplate;
		private StudyTemplate5 myOITemplate;

		public VolumeAndOpenInterestStudyCreator(StudyTemplate5 volumeTemplate, StudyTemplate5 oiTemplate)
		{
			myVolumeTemplate = volumeTemplate;
			myOITemplate = oiTemplate;
		}

		#region StudyCreator Members

		public string GetUniqueName()
		{
			return "Volume and Open Interest";
		}

		public string GetDescription()
		{
			// The description is the fixed unique name, and the input-names overload ignores its
			// argument.
			return GetUniqueName();
		}

		public string GetDescription(IDictionary inputNames)
		{
			return GetDescription();
		}

		public string GetShortName()
		{
			// Returns null, so there is no short name to show.
			return null;
		}

		/// <summary>
		/// Only the volume template's fields are exposed, so the open-interest study receives a
		/// dictionary shaped by the volume template's fields.
		/// </summary>
		public StudyTemplateFields GetFields()
		{
			// Just returning volume fields
			return myVolumeTemplate.Fields;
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
			IDictionary parameters, Kit kit, TimeSeriesProperties timeSeriesProperties)
		{
			// Both studies receive the same dictionary instance, kit and properties; the volume
			// study is first in the returned array.
			Study volumeStudy = new Study (
				ScreenRenderingContext.Instance, myVolumeTemplate, parameters, kit, timeSeriesProperties);
			Study oiStudy = new Study (
				ScreenRenderingContext.Instance, myOITemplate, parameters, kit, timeSeriesProperties);

			LayerObject [] ret = { volumeStudy, oiStudy };

			return ret;
		}

		#endregion
	}
}
