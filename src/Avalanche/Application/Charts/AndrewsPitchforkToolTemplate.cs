/*
 * Registers Andrew's pitchfork as a chart annotation template. NewTool builds an
 * AndrewPitchforkTool on the given chart, and GetObjectType names PitchforkObject as the
 * annotation type that goes with it. Name and Image supply the label and icon, and the order value
 * 40 falls between Ray (30) and Level Line (50).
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
	/// <summary>
	/// Andrew's Pitchfork Template
	/// </summary>
	[OrderAttribute(40)]
	public class AndrewsPitchforkToolTemplate: AnnotationToolTemplate
	{
		public AndrewsPitchforkToolTemplate()
		{
		}
		public override string Name
		{
			get{return("Andrew's pitchfork");}
		}
		public override ChartTool NewTool(Chart chart)
		{
			AndrewPitchforkTool result = new AndrewPitchforkTool(chart);
			// After this check the tool's CreatorType always equals this template's runtime type,
			// so a template subclass would be recorded as itself.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(PitchforkObject);
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.AndrewsPitchfork;
			}
		}
	}
}
