/*
 * Factory for the "Vertical Line" annotation tool. It creates a TimeScaleVerticalLineTool for a
 * given chart, marks itself as that tool's creator type, and supplies its name and image.
 */
using System;
using System.Drawing;
using DalleZo.Utility;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Annotations;

namespace Avalanche.Application.Charts
{
   [Order(60)]
   public class VerticalLineToolTemplate : AnnotationToolTemplate
   {
      public VerticalLineToolTemplate() {}
      public override string Name { get { return "Vertical Line"; } }
      public override ChartTool NewTool(Chart chart)
      {
         ChartTool t = new TimeScaleVerticalLineTool(chart);
         if (t.CreatorType != this.GetType()) { t.CreatorType = this.GetType(); } // for non-prefix tools, creator type is always the factory's type
         return t;
      }
      /// <summary>
      /// Reports the annotation object class, TimeScaleVerticalLineObject, not the tool class that
      /// NewTool creates.
      /// </summary>
      public override Type GetObjectType() { return typeof(TimeScaleVerticalLineObject); }
      public override Image Image
      {
         get { return AvalancheResources.AvalancheImages.Annotations.VerticalLineTool; }
      }
   }
}
