/*
 * Shows an error message box with an OK button, owned by the given parent window.
 */
using System.Windows.Forms;

namespace DalleZo.Avalanche.RssReader
{
   public class RssUtility
   {
      public static void ShowError(IWin32Window parent, string msg, string title)
      {
         MessageBox.Show(
            parent,
            msg,
            title,
            MessageBoxButtons.OK,
            MessageBoxIcon.Error
            );
      }
   }
}
