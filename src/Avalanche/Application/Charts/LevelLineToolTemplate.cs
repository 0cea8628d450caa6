/*
 * Registers the horizontal level line annotation under order value 50. NewTool creates a
 * LevelLineTool on the chart, and GetObjectType reports LineLevelObject as the annotation type it
 * corresponds to.
 */
using System;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Utility.CrashReporting;
using DalleZo.Avalanche.Charts.Annotations;
using DalleZo.Avalanche.PlugIn;


namespace Avalanche.Application.Charts
{
	///Horizontale Levellinie das Templates.
	[OrderAttribute(50)]
	public class LevelLineToolTemplate : AnnotationToolTemplate
	{
		public LevelLineToolTemplate()
		{}

		public override string Name
		{
			get{return("Level Line");}
		}
		public override ChartTool NewTool(Chart chart)
		{
			LevelLineTool result = new LevelLineTool(chart);
			// Ensures the tool's CreatorType is this template's runtime type, and writes it only
			// when the value differs.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(LineLevelObject);
		}
		public override System.Drawing.Image Image
		{
			get{return AvalancheResources.AvalancheImages.Annotations.LevelLineTool;}
		}
	}
}
