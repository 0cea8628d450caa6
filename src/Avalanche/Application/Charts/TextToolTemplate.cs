/*
 * Registers the text box annotation under order value 220. NewTool creates a TextTool on the
 * chart, and GetObjectType reports TextObject as the annotation type it corresponds to.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Utility.CrashReporting;
using DalleZo.Avalanche.Charts.Annotations;
using DalleZo.Avalanche.PlugIn;

namespace Avalanche.Application.Charts
{
	/// <summary>
	/// Implementierung einer Textbox.
	/// </summary>
	[OrderAttribute(220)]
	public class TextToolTemplate : AnnotationToolTemplate
	{
		public TextToolTemplate()
		{
		}
		public override string Name
		{
			get{return("Text tool");}
		}
		public override ChartTool NewTool(Chart chart)
		{
			TextTool result = new TextTool(chart);
			// Leaves the tool's CreatorType equal to this template's runtime type; the assignment
			// is skipped when already equal.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(TextObject);
		}

		public override System.Drawing.Image Image
		{
			get{return AvalancheResources.AvalancheImages.Annotations.TextTool;}
		}
	}


}
