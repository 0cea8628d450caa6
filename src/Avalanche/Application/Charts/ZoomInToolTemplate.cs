/*
 * Factory for the "Zoom In" chart tool. NewTool builds a ZoomInTool for the given chart and
 * records this template's type as the tool's creator type; the template also supplies the tool's
 * display name and image.
 */
using System.Drawing;

using DalleZo.Utility;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Annotations;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace Avalanche.Application.Charts
{
   [Order(280)]
   public class ZoomInToolTemplate : ChartToolTemplate
   {
      public ZoomInToolTemplate() : base() { }
      public override ChartTool NewTool(Chart chart)
      {
         ChartTool t = new ZoomInTool(chart);
         if (t.CreatorType != this.GetType()) { t.CreatorType = this.GetType(); } // for non-prefix tools, creator type is always the factory's type
         return t;
      }
      public override string Name { get { return "Zoom In"; } }
      public override Image Image
      {
         get { return AvalancheResources.AvalancheImages.Annotations.ZoomInTool; }
      }
   }
}
