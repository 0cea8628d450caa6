/*
 * Groups the RSS toolbar: creates one RssToolbar, exposes it through a read-only field and adds it
 * to this group.
 */
using System.Windows.Forms;

using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Utility;
using DalleZo.Windows.Forms;

using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.RssReader {
	public class RssToolbarGroup : EasyToolbarGroup {
		public readonly RssToolbar CommonPlugInToolbar;

		public RssToolbarGroup() {
			CommonPlugInToolbar = new RssToolbar();
			this.Add(CommonPlugInToolbar);
		}
	}
}
