/*
 * Offers the down-arrow callout as an annotation template. NewTool builds a CalloutToolDown, and
 * GetObjectType gives CalloutObject, the same annotation type the up-arrow template returns.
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
	/// CalloutToolDown.cs
	/// </summary>
	[OrderAttribute(260)]
	public class CalloutDownToolTemplate : AnnotationToolTemplate
	{
		public CalloutDownToolTemplate()
		{
		}
		public override string Name
		{
			get{return("Down Arrow callout");}
		}
		/// <summary>
		/// Returns "Callout" instead of Name, the same string the up-arrow template returns, so
		/// both arrow variants share one common name.
		/// </summary>
		public override string GetCommonName()
		{
			return("Callout");
		}

		public override ChartTool NewTool(Chart chart)
		{
			CalloutToolDown result = new CalloutToolDown(chart);
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			// Because the up-arrow template returns this same type, the object type alone does not
			// tell the two callout variants apart.
			return typeof(CalloutObject);
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.Down;
			}
		}
	}


}
