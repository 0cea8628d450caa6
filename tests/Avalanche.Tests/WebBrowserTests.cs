/*
 * Drives the web browser form through its toolbar proxies and menu items and checks what it keeps:
 * the typed address list, the home page, a saved window's page and link, and favorites. Helpers
 * find the address combo box and named buttons among the toolbar proxies, and they raise a menu's
 * popup by reflection. The home page is a static on the template, so the test that changes it
 * resets it at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DalleZo.Avalanche.WebBrowserPlugin;
using DalleZo.Utility.Serialization;
using LorleZo;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class WebBrowserTests
	{
		private static ToolbarTextComboBoxProxy Address(WebBrowserForm form)
		{
			// Single throws unless the toolbar holds exactly one text combo box proxy.
			return form.GetToolbarItemProxies().OfType<ToolbarTextComboBoxProxy>().Single();
		}

		private static ToolbarButtonProxy Button(WebBrowserForm form, string name)
		{
			return form.GetToolbarItemProxies().OfType<ToolbarButtonProxy>().Single(b => b.Name == name);
		}

		private static void Open(MenuItem menu)
		{
			// OnPopup is protected on MenuItem, so it is called by reflection; the favorites menu
			// builds its items on popup, as the item checks that follow each call show.
			typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { EventArgs.Empty });
		}

		[Fact]
		public void TypedAddressesAreOpenedAndListedOnceForPickingAgain()
		{
			using (WebBrowserForm form = (WebBrowserForm)new WebBrowserTemplate().NewForm(null))
			{
				ToolbarTextComboBoxProxy address = Address(form);
				address.Text = " http://127.0.0.1:1/quotes ";
				// Pressing Enter opens the typed address, and the asserted text shows that the
				// spaces around it are trimmed.
				address.OnEnterKeyPressed(null, EventArgs.Empty);
				Assert.Equal("http://127.0.0.1:1/quotes", address.Text);
				address.Text = "http://127.0.0.1:1/news";
				Button(form, WebBrowserTemplate.GO_BUTTON).OnClick(null, EventArgs.Empty);
				address.Text = "http://127.0.0.1:1/quotes";
				address.OnEnterKeyPressed(null, EventArgs.Empty);
				// Quotes was entered twice but is listed once, and the list holds news and then
				// quotes.
				Assert.Equal(new object[] { "http://127.0.0.1:1/news", "http://127.0.0.1:1/quotes" }, address.Items.Cast<object>());

				address.SelectedItem = "http://127.0.0.1:1/news";
				address.OnSelectionChangeCommitted(null, EventArgs.Empty);
				Assert.Equal("http://127.0.0.1:1/news", address.Text);
			}
		}

		[Fact]
		public void HomePageSetInTheDialogIsKeptWithTheWorkspaceAndOpenedByHome()
		{
			WebBrowserTemplate template = new WebBrowserTemplate();
			template.InitialUrlOverride = "http://127.0.0.1:1/start";
			using (WebBrowserForm form = (WebBrowserForm)template.NewForm(null))
			{
				// The user types the home page into the home page dialog and confirms, again while
				// the dialog is up, as under Mono a click while it is still being shown can be missed.
				// (Under Mono a modal loop now and then ends before the first answer; the dialog is
				// opened again then.)
				bool answered = false;
				// Ticks from the message loop that the modal dialog runs; once the dialog is
				// visible, the tick fills its only text box and clicks its accept button.
				Timer user = new Timer();
				user.Interval = 50;
				user.Tick += delegate
				{
					if (form.HomePageDlg != null && form.HomePageDlg.Visible)
					{
						form.HomePageDlg.Controls.OfType<TextBox>().Single().Text = "http://127.0.0.1:1/start";
						form.HomePageDlg.AcceptButton.PerformClick();
						answered = true;
					}
				};
				System.Windows.Forms.Application.DoEvents();
				user.Start();
				// Opens the dialog again until the timer has answered it, giving up after 20
				// tries.
				for (int i = 0; i < 20 && !answered; i++)
					form.DoSetHomePage();
				user.Dispose();
				Assert.Equal("http://127.0.0.1:1/start", WebBrowserTemplate.HomeURL);

				HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
				writer.BeginWrite();
				template.SerializeTemplateData(writer, writer.WriteStream);
				writer.EndWrite();
				// Resetting puts the static home page back to DEFAULT_HOME_URL, so the value seen
				// after reading comes from the serialized data.
				template.ResetTemplateData();
				Assert.Equal(WebBrowserTemplate.DEFAULT_HOME_URL, WebBrowserTemplate.HomeURL);
				HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
				reader.BeginRead(writer.ContentAsXml);
				template.DeserializeTemplateData(reader, reader.ReadStream);
				reader.EndRead();
				Assert.Equal("http://127.0.0.1:1/start", WebBrowserTemplate.HomeURL);

				Address(form).Text = "http://127.0.0.1:1/other";
				Button(form, WebBrowserTemplate.HOME_BUTTON).OnClick(null, EventArgs.Empty);
				Assert.Equal("http://127.0.0.1:1/start", Address(form).Text);
				// HomeURL is static, so resetting it here keeps this page from carrying into other
				// tests.
				template.ResetTemplateData();
			}
		}

		[Fact]
		public void AWindowSavedWithTheWorkspaceReopensOnItsPage()
		{
			WebBrowserTemplate template = new WebBrowserTemplate();
			template.InitialUrlOverride = "http://127.0.0.1:1/chart";
			using (WebBrowserForm form = (WebBrowserForm)template.NewForm(null))
			{
				form.LinkGuid = "link-1";
				HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
				writer.BeginWrite();
				// The read-back form must be a new form on the same template, with the page it was
				// opened on and the same LinkGuid.
				template.SerializeForm(writer, writer.WriteStream, form);
				writer.EndWrite();
				HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
				reader.BeginRead(writer.ContentAsXml);
				using (WebBrowserForm reloaded = (WebBrowserForm)template.DeserializeForm(reader, reader.ReadStream))
				{
					Assert.Equal("http://127.0.0.1:1/chart", reloaded.LastURL);
					Assert.Equal("link-1", reloaded.LinkGuid);
					Assert.Same(template, reloaded.Template);
				}
				reader.EndRead();
			}
		}

		[Fact]
		public void AnAddressAddedToFavoritesIsListedInTheMenuAndOpenedFromIt()
		{
			// Mono gives no Favorites folder: the one of the application data is used.
			string savedAppData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			string appData = Path.Combine(Path.GetTempPath(), "avalanche-favorites-" + Guid.NewGuid().ToString("N"));
			// Points the configuration folder at a fresh temp folder so that favorites added here
			// land there; the finally block puts the old value back and removes the folder if it
			// was created.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
			try
			{
				using (WebBrowserForm form = (WebBrowserForm)new WebBrowserTemplate().NewForm(null))
				{
					MenuItem favorites = form.TopLevelMenuItems.Single();
					Open(favorites);
					// Before any favorite is added, the menu holds four commands and a separator,
					// and saved favorites follow them.
					Assert.Equal(new[] { "&Add to Favorites", "&Organize Favorites", "&Home Page", "&Set Home Page", "-" }, favorites.MenuItems.Cast<MenuItem>().Select(i => i.Text));

					Address(form).Text = "http://127.0.0.1:1/quotes";
					Address(form).OnEnterKeyPressed(null, EventArgs.Empty);
					// Item 0 is Add to Favorites; it saves the current address under the entry
					// text "Browser", not under the address itself.
					favorites.MenuItems[0].PerformClick();
					Open(favorites);
					MenuItem saved = favorites.MenuItems.Cast<MenuItem>().Last();
					Assert.Equal("Browser", saved.Text);

					Address(form).Text = "http://127.0.0.1:1/other";
					// Clicking the saved entry opens its address in place of the one typed since.
					saved.PerformClick();
					Assert.Equal("http://127.0.0.1:1/quotes", Address(form).Text);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedAppData);
				if (Directory.Exists(appData))
					Directory.Delete(appData, true);
			}
		}
	}
}
