/*
 * Drives the news window end to end against an in-process server that speaks the data server's
 * framed protocol on a loopback port. Each test starts a NewsServer, signs a QuantumKit in to it
 * through Connect, and opens a window with Open. Replies are written on the server's own thread,
 * so each test waits with StandInFsKit.PumpUntil until the stories show up as headlines. The tests
 * then act through toolbar items, the Tabs menu, the story-number dialog, undo and workspace
 * serialization. They check the headlines the active page lists, or the filters the server
 * recorded in Requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Avalanche.Application.News;
using AvalancheUI;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.QuantumKitSuite;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Avalanche.Utility.News;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using LorleZo;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class NewsTests
	{
		/// <summary>
		/// The news side of the FS data server on 127.0.0.1: it signs the user in, names its news
		/// services, and answers each story request with the stories that match its filter (all,
		/// older than a time, by service and story number, by category or by a word of the headline).
		/// </summary>
		private sealed class NewsServer : IDisposable
		{
			/// <summary>
			/// Port 0 makes the system pick a free port, so each server gets its own; tests learn
			/// it through Port.
			/// </summary>
			private readonly TcpListener myListener = new TcpListener(IPAddress.Loopback, 0);
			/// <summary>
			/// Every command received, in arrival order. The serving thread adds to it and the test
			/// thread reads it through Searched, so both sides lock it.
			/// </summary>
			public readonly List<string> Requests = new List<string>();
			// id, service, story number, minutes after 2010-06-07 12:00 UTC, headline, category
			private static readonly object[][] ourStories =
			{
				new object[] { 101, "PGA", 11, 0, "Corn crop rises", "grains" },
				new object[] { 102, "PGB", 12, 5, "Wheat exports fall", "grains" },
				new object[] { 103, "PGA", 13, 9, "Soy steady", "oilseeds" },
			};

			public NewsServer()
			{
				// The listener starts before the thread, so Port is valid and a client can connect
				// as soon as the constructor returns. As a background thread, a blocked read does
				// not keep the test process alive.
				myListener.Start();
				Thread thread = new Thread(Serve);
				thread.IsBackground = true;
				thread.Start();
			}

			public int Port
			{
				get { return ((IPEndPoint)myListener.LocalEndpoint).Port; }
			}

			private static byte[] Read(Stream s)
			{
				// A frame is a 4-byte big-endian length and then that many bytes: length bytes
				// 0,0,1,4 give 260. At end of stream ReadBytes returns fewer than four bytes,
				// indexing throws, and that ends Serve.
				byte[] length = new BinaryReader(s).ReadBytes(4);
				return new BinaryReader(s).ReadBytes(length[0] << 24 | length[1] << 16 | length[2] << 8 | length[3]);
			}

			private static void Write(Stream s, int sequence, Action<BinaryWriter> payload)
			{
				// Frames a reply with the same big-endian length prefix, counting the whole body.
				// With a sequence of 0 or more, the body starts with a 0xFF byte and the sequence
				// as a little-endian Int32, 5 bytes in all. The two sign-in replies pass -1 and
				// carry no header.
				MemoryStream body = new MemoryStream();
				BinaryWriter w = new BinaryWriter(body);
				if (sequence >= 0)
				{
					w.Write((byte)0xFF);
					w.Write(sequence);
				}
				payload(w);
				byte[] bytes = body.ToArray();
				s.Write(new byte[] { (byte)(bytes.Length >> 24), (byte)(bytes.Length >> 16), (byte)(bytes.Length >> 8), (byte)bytes.Length }, 0, 4);
				s.Write(bytes, 0, bytes.Length);
			}

			private static void Text(BinaryWriter w, params object[] texts)
			{
				// Each value is written as an Int32 character count and then its ASCII bytes, so
				// numbers go out as decimal text: 101 is written as the count 3 and then "101".
				// The count matches the byte count only for ASCII text.
				foreach (object text in texts)
				{
					w.Write(text.ToString().Length);
					w.Write(Encoding.ASCII.GetBytes(text.ToString()));
				}
			}

			private void Serve()
			{
				try
				{
					// Only one client is accepted. Any exception ends the thread silently; it may
					// come from a closed stream, from Dispose stopping the listener, or from a
					// filter Stories can't parse. A test then sees only missing replies.
					using (TcpClient client = myListener.AcceptTcpClient())
					{
						NetworkStream s = client.GetStream();
						// Sign-in is two frames whose contents are read and ignored, each answered
						// without a sequence, so any user and password get in.
						Read(s);
						Write(s, -1, w => w.Write(new byte[16]));     // salt
						Read(s);
						Write(s, -1, w => w.Write((byte)0));          // signed in
						while (true)
						{
							// A request body holds the sequence, an Int32 that is read but not
							// used, and a length-prefixed UTF-8 command, all little-endian.
							BinaryReader request = new BinaryReader(new MemoryStream(Read(s)));
							int sequence = request.ReadInt32();
							request.ReadInt32();
							string command = Encoding.UTF8.GetString(request.ReadBytes(request.ReadInt32()));
							lock (Requests)
								Requests.Add(command);
							// Only info ("t=i") and story ("t=e") commands get an answer; any
							// other command is recorded and left unanswered.
							if (command.StartsWith("jmaf?news&t=i"))
								Write(s, sequence, Info);
							else if (command.StartsWith("jmaf?news&t=e"))
								Write(s, sequence, w => Stories(w, command));
						}
					}
				}
				catch (Exception)
				{
				}
			}

			private static void Info(BinaryWriter w)
			{
				// The layout is a leading 3, six story field names, four filter keys, one more
				// name, and then two services. Each service is a code, a display name, a count of
				// 1 and one text. PGA and PGB are the services the story table and the dialog test
				// use.
				w.Write(3);
				w.Write(6);
				Text(w, "DTM", "HDL", "SNM", "SRV", "NID", "CAT");
				w.Write(4);
				Text(w, "SRV", "SRNM", "STR", "CAT");
				w.Write(1);
				Text(w, "SRCT");
				w.Write(2);
				Text(w, "PGA", "Press A");
				w.Write(1);
				Text(w, "fs news pga");
				Text(w, "PGB", "Press B");
				w.Write(1);
				Text(w, "fs news pgb");
			}

			private static void Stories(BinaryWriter w, string command)
			{
				// Takes the text between "&f=[" and the next "]&" and splits it into key=value
				// pairs on ';': "&f=[CID=7;SRNM=PGB#12]&" gives CID 7 and SRNM PGB#12. A pair
				// without '=', a repeated key or a missing "]&" throws, and that ends Serve.
				int from = command.IndexOf("&f=[") + 4;
				Dictionary<string, string> filter = command.Substring(from, command.IndexOf("]&", from) - from).Split(';')
					.ToDictionary(a => a.Substring(0, a.IndexOf('=')), a => a.Substring(a.IndexOf('=') + 1));
				// Each filter applies only when its key is present. SRNM is a comma list of
				// service#number, so "PGA#13,PGA#11" picks 103 and 101. ETM is a strict upper
				// bound in seconds; story 102 is at 1275912000 + 300. STR has its braces trimmed
				// and matches any part of the headline regardless of case, so "{corn}" finds "Corn
				// crop rises".
				object[][] found = ourStories.Where(story =>
					(!filter.ContainsKey("SRNM") || filter["SRNM"].Split(',').Contains(story[1] + "#" + story[2])) &&
					(!filter.ContainsKey("CAT") || filter["CAT"] == (string)story[5]) &&
					(!filter.ContainsKey("ETM") || 1275912000 + 60 * (int)story[3] < int.Parse(filter["ETM"])) &&
					(!filter.ContainsKey("STR") || ((string)story[4]).ToUpper().Contains(filter["STR"].Trim('{', '}').ToUpper()))).ToArray();
				// The reply is 4, 5, the request's CID echoed back, 0 and the story count, then
				// per story a field count of 7 and its name/value pairs. A request without CID
				// throws KeyNotFoundException. Stories go out in table order, oldest first.
				w.Write(4);
				w.Write(5);
				Text(w, filter["CID"]);
				w.Write(0);
				w.Write(found.Length);
				foreach (object[] story in found)
				{
					// SYM is a story field the client doesn't know: its value is read and dropped.
					w.Write(7);
					Text(w, "NID", story[0], "SYM", "IBM", "SRV", story[1], "SNM", story[2], "DTM", 1275912000 + 60 * (int)story[3], "HDL", story[4], "CAT", story[5]);
				}
			}

			/// <summary>
			/// Whether stories were asked for by exactly these services and numbers.
			/// </summary>
			public bool Searched(string servicesAndNumbers)
			{
				// The ';' or ']' after the list makes the match exact. Searched("PGA#11") is false
				// for a request holding SRNM=PGA#11,PGB#12.
				lock (Requests)
					return Requests.Any(r => r.Contains("SRNM=" + servicesAndNumbers + ";") || r.Contains("SRNM=" + servicesAndNumbers + "]"));
			}

			public void Dispose()
			{
				// A pending AcceptTcpClient throws once the listener stops, which ends Serve. An
				// accepted client's loop ends when its stream fails.
				myListener.Stop();
			}
		}

		/// <summary>
		/// The headlines the active page of the window lists, from the top.
		/// </summary>
		private static string[] Headlines(NewsWindow window)
		{
			// Reads only the active page, and each row's text through a reflected
			// CreateCellText("Headline") call. A row type without that method makes the call
			// throw.
			return window.Pages[window.ActiveTab].Panel.NewsListCtrl.Rows.Cast<object>()
				.Select(row => (string)row.GetType().GetMethod("CreateCellText").Invoke(row, new object[] { "Headline" })).ToArray();
		}

		/// <summary>
		/// The FS kit signed in to the server, with what the program sets up before it opens windows.
		/// </summary>
		private static QuantumKit Connect(NewsServer server)
		{
			// Sets up in this order: the queue poster, the static constructor of MainForm, and
			// then the form factory. ApplicationMain's factory is a nonpublic nested type, so
			// Activator is called with nonPublic set to true.
			MessageQueuePoster.Init();
			// The main window's class hands the plug-in windows their common menu items.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(MainForm).TypeHandle);
			AvalancheFormFactory.Instance = (AvalancheFormFactory)Activator.CreateInstance(
				typeof(ApplicationMain).GetNestedType("PlugInFormFactory", BindingFlags.NonPublic), true);
			QuantumKit kit = new QuantumKit("127.0.0.1", server.Port, "user", "secret");
			// Sign-in finishes over the socket after the constructor returns, so the messages are
			// pumped until the kit reports it is connected.
			StandInFsKit.PumpUntil(() => kit.IsConnected());
			return kit;
		}

		/// <summary>
		/// A news window as the program opens one on its kit.
		/// </summary>
		private static NewsWindow Open(Kit kit)
		{
			NewsWindow window = (NewsWindow)NewsTemplate.Instance.NewForm(kit);
			// The window becomes a top object of the shared UndoBuffer before any test calls Undo
			// on it.
			UndoBuffer.Get.AddTopObject(window);
			return window;
		}

		[Fact]
		public void TheNewsWindowListsTheKitsStoriesNewestFirst()
		{
			using (NewsServer server = new NewsServer())
			using (QuantumKit kit = Connect(server))
			using (NewsWindow window = Open(kit))
			{
				// The stories arrive after the window opens, so the test waits for all three
				// before comparing. The server sends them at minutes 0, 5 and 9; the expected
				// reverse order shows the window sorts them newest first.
				StandInFsKit.PumpUntil(() => Headlines(window).Length == 3);
				Assert.Equal(new[] { "Soy steady", "Wheat exports fall", "Corn crop rises" }, Headlines(window));
			}
		}

		private static T Proxy<T>(NewsWindow window, string name) where T : ToolbarItemProxyBase
		{
			// Single throws when no proxy, or more than one, has the name.
			return window.GetToolbarItemProxies().OfType<T>().Single(p => p.Name == name);
		}

		[Fact]
		public void SearchByServiceAndStoryNumberListsThatStoryAndUndoBringsBackAllNews()
		{
			using (NewsServer server = new NewsServer())
			using (QuantumKit kit = Connect(server))
			using (NewsWindow window = Open(kit))
			{
				StandInFsKit.PumpUntil(() => Headlines(window).Length == 3);
				// The toolbar items as the main window builds them and joins them to the active window.
				ToolbarItemManager toolbarItems = new ToolbarItemManager();
				// The items are defined from the news template and their controls are put on a
				// host form. Activate then joins them to the window.
				toolbarItems.DefineToolbarItems(NewsTemplate.Instance);
				using (Form host = new Form())
				{
					foreach (string name in new[] { NewsTemplate.NEWS_SERVICE_COMBO_BOX, NewsTemplate.STORY_NUMBER_TEXT_BOX, NewsTemplate.STORY_NUMBER_GO_BUTTON })
						host.Controls.AddRange(toolbarItems.CreateToolbarItem(name).Select(item => item.Control).ToArray());
					toolbarItems.Activate(window);
					host.Controls.OfType<ToolbarTextComboBox>().Single().SelectedItem = "PGB";
					ToolbarTextBox story = host.Controls.OfType<ToolbarTextBox>().Single();
					ToolbarPushButton go = host.Controls.OfType<ToolbarPushButton>().Single();
					// The story box's placeholder is no story number, so Go stays off while it shows.
					story.Text = "12";
					// The number is set first so that the placeholder comes as a change of text,
					// not as the text already shown.
					story.Text = NewsToolbarEx.STORY_NUMBER_INITIAL_STRING;
					Assert.False(go.Enabled);
					story.Text = "12";
					Assert.True(go.Enabled);
					// Go asks for SRNM=PGB#12, which only story 102 matches.
					go.FireClick();
				}
				StandInFsKit.PumpUntil(() => Headlines(window).Length == 1);
				Assert.Equal("Wheat exports fall", Headlines(window)[0]);

				// Undo goes back to the unfiltered query, so all three stories return.
				UndoBuffer.Get.Undo();
				StandInFsKit.PumpUntil(() => Headlines(window).Length == 3);
			}
		}

		[Fact]
		public void KeywordAndCategorySearchesListTheMatchingStories()
		{
			using (NewsServer server = new NewsServer())
			using (QuantumKit kit = Connect(server))
			using (NewsWindow window = Open(kit))
			{
				StandInFsKit.PumpUntil(() => Headlines(window).Length == 3);
				ToolbarTextComboBoxProxy keyword = Proxy<ToolbarTextComboBoxProxy>(window, NewsTemplate.KEYWORD_COMBO_BOX);
				keyword.Text = "corn";
				// The keyword becomes the server's STR filter, which matches "corn" regardless of
				// case. Afterwards the box shows the keyword in upper case, while the history
				// keeps it as typed.
				keyword.OnEnterKeyPressed(null, EventArgs.Empty);
				StandInFsKit.PumpUntil(() => Headlines(window).Length == 1);
				Assert.Equal("Corn crop rises", Headlines(window)[0]);
				Assert.Equal("CORN", keyword.Text);
				Assert.Contains("corn", NewsTemplate.Instance.KeywordHistory.CompleteHistory);
				// A query with an unmatched ')' is refused before it reaches the server.
				Assert.Throws<ExpressionException>(() => new UniversalSearchString("corn)"));

				ToolbarComboTreeProxy category = Proxy<ToolbarComboTreeProxy>(window, NewsTemplate.CATEGORY_COMBO_BOX);
				category.Text = "Oilseeds";
				// The server matches CAT exactly against the table's lowercase categories. The
				// wait also checks the headline, because the keyword search already left a single
				// row.
				category.OnEnterKeyPressed(null, EventArgs.Empty);
				StandInFsKit.PumpUntil(() => Headlines(window).Length == 1 && Headlines(window)[0] == "Soy steady");
			}
		}

		private static MenuItem TabsMenuItem(NewsWindow window, string text)
		{
			MenuItem tabs = window.TopLevelMenuItems[0];
			// OnPopup is protected and builds the menu's items, so it is invoked by reflection
			// before the items are searched by their text.
			typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tabs, new object[] { EventArgs.Empty });
			return tabs.MenuItems.Cast<MenuItem>().Single(item => item.Text == text);
		}

		[Fact]
		public void TabsAreAddedAndDeletedFromTheTabsMenuAndUndoRestoresThem()
		{
			using (NewsServer server = new NewsServer())
			using (QuantumKit kit = Connect(server))
			using (NewsWindow window = Open(kit))
			{
				// A new tab is named "News 1", becomes active and lists all news.
				TabsMenuItem(window, "&New Tab").PerformClick();
				Assert.Equal(new[] { "News", "News 1" }, window.Pages.Select(p => p.Name));
				Assert.Equal(1, window.ActiveTab);
				StandInFsKit.PumpUntil(() => Headlines(window).Length == 3);

				TabsMenuItem(window, "&Delete Tab").PerformClick();
				Assert.Equal(new[] { "News" }, window.Pages.Select(p => p.Name));
				// The first Undo brings back the deleted tab. The second removes the tab that New
				// Tab added, after which the next new tab is named "News 1" again.
				UndoBuffer.Get.Undo();
				Assert.Equal(new[] { "News", "News 1" }, window.Pages.Select(p => p.Name));
				StandInFsKit.PumpUntil(() => Headlines(window).Length == 3);

				UndoBuffer.Get.Undo();
				Assert.Equal(new[] { "News" }, window.Pages.Select(p => p.Name));
				TabsMenuItem(window, "&New Tab").PerformClick();
				Assert.Equal(new[] { "News", "News 1" }, window.Pages.Select(p => p.Name));
			}
		}

		[Fact]
		public void AWindowSavedWithTheWorkspaceReopensWithItsTabsAndSearches()
		{
			using (NewsServer server = new NewsServer())
			using (QuantumKit kit = Connect(server))
			using (NewsWindow window = Open(kit))
			{
				StandInFsKit.PumpUntil(() => Headlines(window).Length == 3);
				// The first tab keeps a "soy" search, and the second tab, made afterwards, lists
				// all news.
				Proxy<ToolbarTextComboBoxProxy>(window, NewsTemplate.KEYWORD_COMBO_BOX).Text = "soy";
				Proxy<ToolbarButtonProxy>(window, NewsTemplate.KEYWORD_GO_BUTTON).OnClick(null, EventArgs.Empty);
				StandInFsKit.PumpUntil(() => Headlines(window).Length == 1);
				TabsMenuItem(window, "&New Tab").PerformClick();

				HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
				writer.BeginWrite();
				NewsTemplate.Instance.SerializeForm(writer, writer.WriteStream, window);
				writer.EndWrite();
				HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
				Hashtable context = new Hashtable();
				// The reader finds the kit for the rebuilt window in its streaming context, keyed
				// by typeof(Kit).
				context[typeof(Kit)] = kit;
				reader.Context = new StreamingContext(StreamingContextStates.All, context);
				reader.BeginRead(writer.ContentAsXml);
				using (NewsWindow reloaded = (NewsWindow)NewsTemplate.Instance.DeserializeForm(reader, reader.ReadStream))
				{
					reader.EndRead();
					Assert.Equal(new[] { "News", "News 1" }, reloaded.Pages.Select(p => p.Name));
					// The saved window comes back on the second tab, which lists all three
					// stories. Switching to the first tab runs its saved keyword search again,
					// leaving only "Soy steady".
					Assert.Equal(1, reloaded.ActiveTab);
					StandInFsKit.PumpUntil(() => Headlines(reloaded).Length == 3);
					reloaded.ActiveTab = 0;
					StandInFsKit.PumpUntil(() => Headlines(reloaded).Length == 1);
					Assert.Equal("Soy steady", Headlines(reloaded)[0]);
				}
			}
		}

		private static T Find<T>(Control parent, string name) where T : Control
		{
			// Controls.Find searches all nested controls; Single throws unless exactly one control
			// has the name.
			return (T)parent.Controls.Find(name, true).Single();
		}

		[Fact]
		public void SeveralStoriesAreFoundByServicesAndNumbersAndAnUnknownServiceIsRefused()
		{
			using (NewsServer server = new NewsServer())
			using (QuantumKit kit = Connect(server))
			using (NewsWindow window = Open(kit))
			{
				StandInFsKit.PumpUntil(() => Headlines(window).Length == 3);
				using (SearchByStoryNumberDialog dialog = new SearchByStoryNumberDialog(window, kit.GetNewsServerInfo(), kit))
				{
					dialog.Show();
					Find<CheckBox>(dialog, "myMultipleCheckBox").Checked = true;
					// Services in any case, numbers split by spaces, groups by commas.
					Find<TextBox>(dialog, "myMultipleTextBox").Text = "pga 13  11, PGB 12,";
					Find<Button>(dialog, "mySearchButton").PerformClick();
					// The entry becomes service#number pairs in the order typed. Case is raised,
					// several spaces split numbers, and the trailing comma adds no group.
					StandInFsKit.PumpUntil(() => server.Searched("PGA#13,PGA#11,PGB#12"));
					Assert.Equal(DialogResult.OK, dialog.DialogResult);

					// An unknown service or a service without a number is shown and nothing is
					// searched.
					System.Windows.Forms.Timer user = new System.Windows.Forms.Timer();
					user.Interval = 50;
					user.Tick += delegate
					{
						foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
							box.Close();
					};
					user.Start();
					foreach (string wrong in new[] { "PGA 11, PGX 5", "PGA 11, PGB" })
					{
						// The result is reset before each click, so None afterwards shows that the
						// entry was refused rather than left over.
						dialog.DialogResult = DialogResult.None;
						Find<TextBox>(dialog, "myMultipleTextBox").Text = wrong;
						Find<Button>(dialog, "mySearchButton").PerformClick();
						Assert.Equal(DialogResult.None, dialog.DialogResult);
					}
					user.Stop();
					Find<TextBox>(dialog, "myMultipleTextBox").Text = "PGB 12";
					Find<Button>(dialog, "mySearchButton").PerformClick();
					// The multiple search listed all three stories, so one row can only come from
					// this last search. The server must never have been asked for PGA#11 alone.
					StandInFsKit.PumpUntil(() => Headlines(window).Length == 1);
					Assert.False(server.Searched("PGA#11"));
				}
			}
		}
	}
}
