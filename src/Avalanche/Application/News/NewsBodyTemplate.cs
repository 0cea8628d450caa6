/*
 * Single shared template for news body windows. It is hidden from menus, having no menu text and
 * no shortcut. NewForm builds a NewsBodyWindow for a kit and gives it the news icon. The serialize
 * and deserialize methods pass the whole form through the supplied formatter. After reading, they
 * reattach this template and the icon.
 */
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.IO;

using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using AvalancheResources;

	
namespace Avalanche.Application.News {
	public class NewsBodyTemplate : FormTemplate {

		public static readonly NewsBodyTemplate Instance = new NewsBodyTemplate();

		public override string MenuItemText { get { return null; } }
		public override bool	ShowInMenus { get { return false; } }
		public override System.Drawing.Icon	Icon { get { return AvalancheResources.AvalancheIcons.PlugInIcons.News; } }
		public override Shortcut MenuItemDefaultShortcut { get { return Shortcut.None; } }

		public override AvalancheForm NewForm(Kit kit) {
			NewsBodyWindow newsBodyWindow = new NewsBodyWindow(kit, this);
			newsBodyWindow.Icon = Icon;
			return newsBodyWindow;
		}
		public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form) {
			formatter.Serialize(stream, form);
		}
		public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream) {
			// The cast throws InvalidCastException if the stream holds anything other than a
			// NewsBodyWindow.
			NewsBodyWindow newsBodyWindow = (NewsBodyWindow)formatter.Deserialize(stream);
			newsBodyWindow.Template = this;
			newsBodyWindow.Icon     = Icon;
			return newsBodyWindow;
		}
	}
}
