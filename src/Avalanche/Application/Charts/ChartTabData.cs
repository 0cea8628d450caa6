using DalleZo.Avalanche.Charts;

namespace Avalanche.Application.Charts
{
   /// <summary>
   /// User data captured to create a new container window.
   /// </summary>
   public class ChartTabData
   {
      public readonly int SelectedTab;
      public readonly string[] TabNames;
      public readonly ChartControl[] TabChartControls;
      /// <summary>
      /// The arrays are stored by reference, not copied. TabNames and TabChartControls line up by
      /// index, and SelectedTab indexes into both.
      /// </summary>
      public ChartTabData(int selectedTab, string[] names, ChartControl[] chartControls)
      {
         SelectedTab = selectedTab;
         TabNames = names;
         TabChartControls = chartControls;
      }
   }	
}
