/*
 * Lets other code install a delegate that supplies menu items for a given AvalancheForm. Get calls
 * it, or returns an empty array when none is installed.
 */
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.PlugIn
{
    public class AvalancheFormMenuItems
    {
        private static FetchAvalancheFormMenuItems ourMenuItemFetcher;
        public static FetchAvalancheFormMenuItems MenuItemFetcher
        {
            get { return ourMenuItemFetcher; }
            set { ourMenuItemFetcher = value; }
        }

        public static MenuItem[] Get(AvalancheForm form)
        {
            if (ourMenuItemFetcher != null)
            {
                return ourMenuItemFetcher(form);
            }
            else
            {
                return new MenuItem[0];
            }
        }
    }
}
