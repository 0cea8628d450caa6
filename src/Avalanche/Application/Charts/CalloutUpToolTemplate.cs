/*
 * Offers the up-arrow callout as an annotation template. NewTool builds a CalloutToolUp, and
 * GetObjectType gives CalloutObject, which it shares with the down-arrow template (order 260
 * there, 250 here).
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
	/// CalloutToolUp.cs
	/// </summary>
	[OrderAttribute(250)]
	public class CalloutUpToolTemplate : AnnotationToolTemplate
	{
		public CalloutUpToolTemplate()
		{
		}
		public override string Name
		{
			get{return("Up Arrow callout");}
		}

		/// <summary>
		/// Returns "Callout" instead of Name, matching the down-arrow template, so both variants
		/// report one common name.
		/// </summary>
		public override string GetCommonName()
		{
			return("Callout");
		}

		public override ChartTool NewTool(Chart chart)
		{
			CalloutToolUp result = new CalloutToolUp(chart);
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			// Because the down-arrow template returns this same type, the object type does not
			// separate up from down callouts.
			return typeof(CalloutObject);
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.Up;
			}
		}
	}
}
