/*
 * Tab page that holds at most one chart control. The getter returns that control, or null when the
 * page is empty. The setter only accepts a control into an empty page. The removal method requires
 * that exact control to be the only child, detaches it and disposes it.
 */
using System;
using System.Windows.Forms;
using DalleZo.Avalanche.Charts;
using DalleZo.Utility;

namespace Avalanche.Application.Charts
{
   public class ChartTabPage : Crownwood.Magic.Controls.TabPage
   {
      public ChartTabPage() : base() {}
     
      public ChartTabPage(string title) : base(title) {}
      public ChartControl ChartControl
      {
         get
         {
            Param.Check(Controls.Count <= 1);
            return Controls.Count == 0 ? null : (ChartControl)Controls[0];
         }
         set
         {
            Param.Check(Controls.Count == 0);
            Controls.Add(value);
         }
      }
      public void RemoveAndDestroyChartControl(ChartControl control)
      {
         Param.Check(Controls.Count == 1 && Controls.Contains(control));
         Controls.Remove(control);
         // Disposal follows removal, so a caller must not reuse the control after this call.
         control.Dispose();
      }
   }
}
