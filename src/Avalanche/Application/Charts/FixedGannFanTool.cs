/*
 * Declares two annotation templates for fixed Gann fans, down (order 191) and up (order 192),
 * placed just after the plain Gann fan at 190. Each NewTool creates its own tool class,
 * DownFixedGannFan or UpFixedGannFan, and stamps the template's runtime type as creator. Both
 * report FixedGannFanObject as their annotation type, so only the tool class, name and icon
 * separate the directions.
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
	/// Benutzerdefinierte GannFan (up & down) Muster.
	/// </summary>
	[OrderAttribute(191)]
	public class DownFixedGannFanToolTemplate : AnnotationToolTemplate
	{
		public DownFixedGannFanToolTemplate()
		{
		}

		public override string Name
		{
			get{return("Down Gann Fan");}
		}
		public override ChartTool NewTool(Chart chart)
		{
			DownFixedGannFan result= new DownFixedGannFan(chart);
			// The tool's CreatorType ends up as this template's runtime type; it is written only
			// when different.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			// Shared with the up template, so this type alone does not reveal whether a fan was
			// drawn down or up.
			return typeof(FixedGannFanObject);
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.DownGannFan;
			}
		}
	}
	
	/// <summary>
	/// Up-direction twin of the template above: same object type, with UpFixedGannFan as the tool
	/// and UpGannFan as the icon.
	/// </summary>
	[OrderAttribute(192)]
	public class UpFixedGannFanToolTemplate : AnnotationToolTemplate
	{
		public UpFixedGannFanToolTemplate()
		{
		}
		public override string Name
		{
			get{return("Up Gann Fan");}
		}
		public override ChartTool NewTool(Chart chart)
		{
			UpFixedGannFan result= new UpFixedGannFan(chart);
			// Same creator stamping as the down template: CreatorType always ends as this
			// template's runtime type.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(FixedGannFanObject);
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.UpGannFan;
			}
		}
	}
}
