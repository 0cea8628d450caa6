/*
 * Drives the running program's main window on the program's own thread. Each Fact only passes the
 * name of a private static scenario that takes the MainForm to ProgramStartTests.RunProgram. The
 * scenarios reach private fields and menu handlers by reflection through Field, Find and
 * Dialogs.Click, and they open data tables through the New Window menu. They then check the shared
 * ApplicationMain.Configuration pages, the active form, symbol links, saving and reopening, a
 * second start, and toolbars. Dialogs.Answering wraps any step that shows a modal dialog and
 * passes a callback that fills the dialog in or closes it. Anything a scenario leaves in shared
 * state, such as the clipboard, is cleared before the next program runs in the process.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Avalanche.Application.Charts;
using AvalancheUI;
using DalleZo.Avalanche;
using DalleZo.Avalanche.HistoricData;
using DalleZo.Avalanche.OptionSource;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Windows.Forms.Utility;
using LorleZo;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	/// <summary>
	/// The main window's own jobs, each run in the program started as ProgramStartTests starts it,
	/// on the program's thread, through the main window's menu handlers.
	/// </summary>
	public class MainWindowTests
	{
		/// <summary>
		/// Reads a private instance field by name from the owner's runtime type only, because
		/// private fields of base classes are not found with these flags. A misspelt name makes
		/// GetField return null and so throws NullReferenceException, and a wrong T throws
		/// InvalidCastException.
		/// </summary>
		private static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		/// <summary>
		/// Searches the menu tree depth-first: an item whose Text matches exactly is returned,
		/// otherwise its own items are searched, and the first non-null hit in menu order wins. A
		/// MenuItem is itself a Menu, so a submenu is searched the same way, and an item with no
		/// children gives null.
		/// </summary>
		private static MenuItem Find(Menu menu, string text)
		{
			return menu.MenuItems.Cast<MenuItem>().Select(i => i.Text == text ? i : Find(i, text)).FirstOrDefault(i => i != null);
		}

		/// <summary>
		/// A data table from the New Window menu.
		/// </summary>
		private static HistoricDataForm NewDataTable(MainForm main)
		{
			// The click runs the item's handler, and the new table is then taken from the shown
			// page's active window; the cast throws if some other kind of form became active.
			Find(Field<MenuItem>(main, "myNewWindowMenuItem"), "Data Table").PerformClick();
			return (HistoricDataForm)main.ActiveWorkspace.ActiveWindow.Form;
		}

		/// <summary>
		/// Gives the table's private mySymbol as text, or null while the table has no symbol, which
		/// is how the link tests tell an untouched table.
		/// </summary>
		private static string Symbol(HistoricDataForm table)
		{
			object symbol = Field<object>(table, "mySymbol");
			return symbol == null ? null : symbol.ToString();
		}

		/// <summary>
		/// Selects the tab at the page's index in the configuration's page list, so this relies on
		/// tab order matching that list; a page not in the list gives index -1.
		/// </summary>
		private static void ShowPage(MainForm main, Workspace page)
		{
			Field<Crownwood.Magic.Controls.TabControl>(main, "myWorkspaceTabs").SelectedIndex = ApplicationMain.Configuration.Workspaces.IndexOf(page);
		}

		/// <summary>
		/// Each Fact only names its scenario; the scenario itself runs inside the started program.
		/// </summary>
		[Fact]
		public void NewWindowMenuOpensAWindowOnTheShownPageThatUndoCloses()
		{
			ProgramStartTests.RunProgram(nameof(NewWindowFromTheMenu));
		}

		private static void NewWindowFromTheMenu(MainForm main)
		{
			Workspace page = main.ActiveWorkspace;
			HistoricDataForm table = NewDataTable(main);
			Window window = page.Windows.AsArray().Single();
			Assert.Same(table, window.Form);
			Assert.Same(main, table.MdiParent);
			Assert.True(table.Visible);

			// Undo goes through the menu handler and must take back the window's creation twice
			// over: the window leaves the page's list and the form is hidden.
			Dialogs.Click(main, "myUndoMenuItem_Click");
			Assert.Empty(page.Windows.AsArray());
			Assert.False(table.Visible);
		}

		[Fact]
		public void NewPageBecomesTheShownPageAndItsTabShowsTheOtherAgain()
		{
			ProgramStartTests.RunProgram(nameof(PagesAndTabs));
		}

		private static void PagesAndTabs(MainForm main)
		{
			Workspace first = main.ActiveWorkspace;
			HistoricDataForm table = NewDataTable(main);
			// A new page is numbered one past the largest "Page-N" number.
			first.Name = "Page-7";
			// Creating a page also shows it, so the first page becomes inactive and its table is
			// hidden.
			Dialogs.Click(main, "OnMyNewWorkspaceMenuItem_Click");
			Workspace second = main.ActiveWorkspace;
			Assert.Equal("Page-8", second.Name);
			Assert.Equal(new[] { first, second }, ApplicationMain.Configuration.Workspaces.AsArray());
			Assert.True(second.Active);
			Assert.False(first.Active);
			Assert.False(table.Visible);

			// Selecting the first page's tab makes it active again and shows its table, so
			// switching pages is what toggles window visibility.
			ShowPage(main, first);
			Assert.Same(first, main.ActiveWorkspace);
			Assert.True(first.Active);
			Assert.False(second.Active);
			Assert.True(table.Visible);
		}

		[Fact]
		public void SymbolSentFromAWindowReachesTheWindowsOfItsLinkLevelOnItsPage()
		{
			ProgramStartTests.RunProgram(nameof(SymbolLinking));
		}

		private static void SymbolLinking(MainForm main)
		{
			Workspace first = main.ActiveWorkspace;
			// Four tables on the first page: two set to red, one left at the level it was created
			// with, and one set to blue; a fifth, red, table goes on a second page.
			HistoricDataForm red = NewDataTable(main), alsoRed = NewDataTable(main), all = NewDataTable(main), blue = NewDataTable(main);
			red.SymbolLinkLevel = alsoRed.SymbolLinkLevel = ESymbolLinkLevel.ESLLRed;
			blue.SymbolLinkLevel = ESymbolLinkLevel.ESLLBlue;
			Dialogs.Click(main, "OnMyNewWorkspaceMenuItem_Click");
			HistoricDataForm otherPage = NewDataTable(main);
			otherPage.SymbolLinkLevel = ESymbolLinkLevel.ESLLRed;
			ShowPage(main, first);

			// Sent as if from the red table: the other red table and the table left at its initial
			// level both get SPX. The blue table and the red table on the other page keep no
			// symbol, so links stay within one page.
			SymbolLinksManager.Instance.PropagateLink(red, ESymbolLinkLevel.ESLLRed, "SPX");
			Assert.Equal("SPX", Symbol(alsoRed));
			Assert.Equal("SPX", Symbol(all));
			Assert.Null(Symbol(blue));
			Assert.Null(Symbol(otherPage));
		}

		[Fact]
		public void WorkspaceSavedToAFileOpensAgainWithItsPagesAndWindows()
		{
			ProgramStartTests.RunProgram(nameof(SaveAndOpen));
		}

		/// <summary>
		/// Each page with its windows: template, symbol and window state.
		/// </summary>
		private static string Layout()
		{
			// Pages are joined by " | ", each written as its name, ": " and its windows joined by
			// ", ", and each window as template moniker, symbol and window state separated by
			// spaces. Every window is cast to HistoricDataForm, so only pages holding data tables
			// can be described.
			return string.Join(" | ", ApplicationMain.Configuration.Workspaces.AsArray().Select(page => page.Name + ": " +
				string.Join(", ", page.Windows.AsArray().Select(w => w.TemplateMoniker + " " + Symbol((HistoricDataForm)w.Form) + " " + w.WindowState))));
		}

		private static void SaveAndOpen(MainForm main)
		{
			// Sets IBM and Daily on the first table through the form's own action, then adds a
			// second page holding two tables, the second of them maximized.
			new HistoricDataForm.OnSetSymbolAndAggregation("IBM", "Daily").Do(NewDataTable(main));
			Dialogs.Click(main, "OnMyNewWorkspaceMenuItem_Click");
			NewDataTable(main);
			// The window's maximize button.
			NewDataTable(main).WindowState = FormWindowState.Maximized;
			string saved = Layout();
			Assert.Contains("IBM", saved);
			Assert.Contains("Maximized", saved);

			// A unique name in the temp folder keeps runs apart; the same path is also used as a
			// folder that does not exist, so the failing save below can target it.
			string file = Path.Combine(Path.GetTempPath(), "avalanche-" + Guid.NewGuid().ToString("N") + ".fsw");
			try
			{
				// A save into a missing folder fails with its message and keeps the changes unsaved.
				ApplicationMain.FileName = Path.Combine(file, "missing.fsw");
				// Answering closes the error dialog the failing save shows, so SaveConfiguration
				// can return false instead of waiting on the dialog.
				Dialogs.Answering(() => Assert.False(ApplicationMain.SaveConfiguration()), dialog => dialog.Close());
				Assert.True(ApplicationMain.Modified);

				ApplicationMain.FileName = file;
				Assert.True(ApplicationMain.SaveConfiguration());
				Assert.False(ApplicationMain.Modified);

				// Reloading without saving replaces the main window: the new MainForm must be the
				// only one, and the second page (index 1) must be active, as it was when saved.
				Assert.True(ApplicationMain.ReloadConfigurationNoSavePrevious(file));
				MainForm opened = ApplicationMain.MainForms.Cast<MainForm>().Single();
				Assert.NotSame(main, opened);
				Assert.Equal(1, opened.ActiveWorkspaceIndex);
				// Reopened windows sleep until their page is shown.
				foreach (Workspace page in ApplicationMain.Configuration.Workspaces.AsArray())
					ShowPage(opened, page);
				// Compared with the text captured before saving, so the symbol and the maximized
				// state must survive the round trip through the file.
				Assert.Equal(saved, Layout());
			}
			finally
			{
				// File.Delete does not throw when the file is missing, so this also holds when the
				// save never wrote it.
				File.Delete(file);
			}
		}

		[Fact]
		public void ASecondStartHandsItsWorkspaceToTheRunningProgramAndEnds()
		{
			ProgramStartTests.RunProgram(nameof(SecondStart));
		}

		/// <summary>
		/// The program started again, in a process of its own, with the running one's port and the
		/// absolute path of another workspace file: it hands the file over and ends, and the running
		/// program asks and opens it.
		/// </summary>
		private static void SecondStart(MainForm main)
		{
			// Both files hold the same saved workspace. The running program keeps "file" and the
			// second start is given "other", so a change of FileName to "other" shows that the
			// hand-over reached the running program.
			string file = Path.Combine(Path.GetTempPath(), "avalanche-" + Guid.NewGuid().ToString("N") + ".fsw");
			string other = Path.Combine(Path.GetTempPath(), "avalanche-" + Guid.NewGuid().ToString("N") + ".fsw");
			try
			{
				ApplicationMain.FileName = file;
				Assert.True(ApplicationMain.SaveConfiguration());
				File.Copy(file, other);
				// Reads the port this program was started with from a private static field of
				// ApplicationMain; the second process is told to use that port with /PORT.
				int port = ((AvalancheAppArguments)typeof(ApplicationMain).GetField("FirstAppArguments", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).forceUsingPort;
				// Runs the program's own assembly under mono, with the path quoted so that spaces
				// survive, and starts it directly rather than through the shell.
				using (Process second = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(ApplicationMain).Assembly.Location + "\" /PORT " + port + " " + other) { UseShellExecute = false }))
				{
					// Waits up to 20 seconds; a process still running is killed so that it is not
					// left behind, and the assert then reports the hang.
					bool ended = second.WaitForExit(20000);
					if (!ended)
						second.Kill();
					Assert.True(ended, "the second start did not end");
					Assert.Equal(0, second.ExitCode);
				}
				// Pumps this thread's messages for up to 20 seconds until the running program has
				// switched to "other", answering Yes to the dialog it shows on the way.
				Dialogs.Answering(() =>
				{
					Stopwatch watch = Stopwatch.StartNew();
					while (ApplicationMain.FileName != other && watch.Elapsed < TimeSpan.FromSeconds(20))
						System.Windows.Forms.Application.DoEvents();
				}, dialog => dialog.DialogResult = DialogResult.Yes);
				Assert.Equal(other, ApplicationMain.FileName);
			}
			finally
			{
				File.Delete(file);
				File.Delete(other);
			}
		}

		[Fact]
		public void SystemInformationWithoutAProgramFilesFolderEndsInItsErrorMessage()
		{
			ProgramStartTests.RunProgram(nameof(SystemInformation));
		}

		private static void SystemInformation(MainForm main)
		{
			string shown = null;
			// Runs the handler with an answerer that reads the message box's private msgbox_text
			// before closing it; the scenario expects the error path, whose text begins with
			// "Error starting ".
			Dialogs.Answering(() => Dialogs.Click(main, "mySystemInformationMenuItem_Click"), dialog =>
			{
				shown = (string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
				dialog.Close();
			});
			Assert.StartsWith("Error starting ", shown);
		}

		[Fact]
		public void DeletedPageWithAChartComesBackOnUndo()
		{
			ProgramStartTests.RunProgram(nameof(DeletePageWithAChart));
		}

		private static void DeletePageWithAChart(MainForm main)
		{
			Workspace page = main.ActiveWorkspace;
			// Puts a chart window on the first page, then adds a second page, so the first page
			// can be deleted while another page remains.
			Find(Field<MenuItem>(main, "myNewWindowMenuItem"), "Chart").PerformClick();
			Dialogs.Click(main, "OnMyNewWorkspaceMenuItem_Click");
			// Deleting acts on the shown page, so the first page is shown again before the delete.
			ShowPage(main, page);
			Dialogs.Click(main, "OnMyDeleteWorkspaceMenuItem_Click");
			Assert.DoesNotContain(page, ApplicationMain.Configuration.Workspaces.AsArray());

			// Undo must put the page back at the front of the list under its old name; the chart
			// is checked once that page is shown.
			Dialogs.Click(main, "myUndoMenuItem_Click");
			Workspace restored = ApplicationMain.Configuration.Workspaces.AsArray().First();
			Assert.Equal(page.Name, restored.Name);
			ShowPage(main, restored);
			Assert.IsType<ChartWindow>(restored.Windows.AsArray().Single().Form);
		}

		[Fact]
		public void CopiedWindowIsPastedWithItsSymbol()
		{
			ProgramStartTests.RunProgram(nameof(CopyAndPasteWindow));
		}

		private static void CopyAndPasteWindow(MainForm main)
		{
			new HistoricDataForm.OnSetSymbolAndAggregation("IBM", "Daily").Do(NewDataTable(main));
			try
			{
				// Copy takes the active window and paste adds a second window to the shown page.
				// The pasted window is last in the list and must carry IBM.
				Dialogs.Click(main, "OnCopyWindow");
				Dialogs.Click(main, "OnMyPasteMenuItem_Click");
				Window[] windows = main.ActiveWorkspace.Windows.AsArray();
				Assert.Equal(2, windows.Length);
				Assert.Equal("IBM", Symbol((HistoricDataForm)windows[1].Form));
			}
			finally
			{
				// The next program started in this process must not ask this one's windows for
				// the clipboard.
				Clipboard.Clear();
			}
		}

		[Fact]
		public void HiddenTitleBarGivesItsRoomToTheWindowsContents()
		{
			ProgramStartTests.RunProgram(nameof(HideTitleBar));
		}

		private static void HideTitleBar(MainForm main)
		{
			HistoricDataForm table = NewDataTable(main);
			Rectangle bounds = table.Bounds;
			Size client = table.ClientSize;
			// The outer bounds must not move, so the room of the hidden caption goes to the client
			// area, whose height must grow by at least CaptionHeight.
			Dialogs.Click(main, "OnHideTitleBar");
			Assert.Equal(bounds, table.Bounds);
			Assert.True(table.ClientSize.Height >= client.Height + System.Windows.Forms.SystemInformation.CaptionHeight);
		}

		[Fact]
		public void ClosingTheActiveWindowHandsTheToolbarsToTheNext()
		{
			ProgramStartTests.RunProgram(nameof(CloseActiveWindow));
		}

		private static void CloseActiveWindow(MainForm main)
		{
			HistoricDataForm first = NewDataTable(main), second = NewDataTable(main);
			// The table opened last is the active form that the toolbars follow.
			Assert.Same(second, AvalancheFormBase.ActiveAvalancheForm);
			// The window's close button.
			second.Close();
			// The close finishes through the message loop, so messages are pumped until the form
			// is disposed before checking that the first table took over.
			StandInFsKit.PumpUntil(() => second.IsDisposed);
			Assert.Same(first, AvalancheFormBase.ActiveAvalancheForm);
		}

		[Fact]
		public void ClickedWindowGetsTheToolbars()
		{
			ProgramStartTests.RunProgram(nameof(ClickWindow));
		}

		private static void ClickWindow(MainForm main)
		{
			HistoricDataForm first = NewDataTable(main), second = NewDataTable(main);
			Assert.Same(second, AvalancheFormBase.ActiveAvalancheForm);
			// What a click on the window's title bar does in Mono's MDI client.
			MdiClient client = (MdiClient)first.Parent;
			// Invokes the MDI client's private ActivateChild with the older table; the toolbars'
			// active form must follow it.
			client.GetType().GetMethod("ActivateChild", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, new object[] { first });
			Assert.Same(first, AvalancheFormBase.ActiveAvalancheForm);
		}

		[Fact]
		public void ItemAddedInTheToolbarEditorShowsOnTheToolbar()
		{
			ProgramStartTests.RunProgram(nameof(CustomizeToolbar));
		}

		/// <summary>
		/// Returns the one toolbar among the main window's descendant controls whose Text is the
		/// slot name; Single throws if there is none or more than one.
		/// </summary>
		private static Toolbar Shown(MainForm main, string slot)
		{
			return Dialogs.Descendants(main).OfType<Toolbar>().Single(t => t.Text == slot);
		}

		private static void CustomizeToolbar(MainForm main)
		{
			// Counts the Quick Start toolbar's controls first. The editor's callback then selects
			// UndoButton in the available list, runs the Add handler and closes, and afterwards
			// the toolbar must hold more controls.
			int items = Shown(main, "Quick Start").Controls.Count;
			Dialogs.Answering(() => Dialogs.Click(main, "OnCustomizeToolbar"), dialog =>
			{
				Field<ListBox>(dialog, "myAvailableListBox").SelectedItem = "UndoButton";
				Dialogs.Click(dialog, "OnAddItem");
				dialog.Close();
			});
			Assert.True(Shown(main, "Quick Start").Controls.Count > items);
		}

		[Fact]
		public void WindowImageShowsTheWindowsGrid()
		{
			ProgramStartTests.RunProgram(nameof(WindowImage));
		}

		private static void WindowImage(MainForm main)
		{
			HistoricDataForm table = NewDataTable(main);
			// Captures the table's client area, and the bitmap must be exactly the client size.
			using (Bitmap image = FormBitmap.GetClientArea(table))
			{
				Assert.Equal(table.ClientSize, image.Size);
				// Samples every fourth pixel in each direction, so a 400x200 image gives 100x50
				// samples. More than two distinct colours counts as a drawn grid rather than a
				// blank or two-tone area, and an image narrower than 4 pixels gives no samples and
				// fails.
				int colours = Enumerable.Range(0, image.Width / 4).SelectMany(x => Enumerable.Range(0, image.Height / 4)
					.Select(y => image.GetPixel(x * 4, y * 4))).Distinct().Count();
				Assert.True(colours > 2);
			}
		}

		[Fact]
		public void SymbolEnteredOnTheFirstOptionSourceTabSearchesThere()
		{
			ProgramStartTests.RunProgram(nameof(OptionSourceFirstTab));
		}

		private static void OptionSourceFirstTab(MainForm main)
		{
			Find(Field<MenuItem>(main, "myNewWindowMenuItem"), "OptionSource").PerformClick();
			OSForm form = (OSForm)main.ActiveWorkspace.ActiveWindow.Form;
			// The symbol box sits on the form's private toolbar. Its Text is set, and its private
			// Enter handler is invoked with a null sender.
			ToolbarTextBoxProxy symbolEntry = Field<ToolbarTextBoxProxy>(Field<OSToolbar>(form, "myToolbar"), "tbSymbolEntry");
			symbolEntry.Text = "IBM";
			// Return in the toolbar's symbol box.
			typeof(ToolbarTextBoxProxy).GetMethod("OnEnterKeyPressed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(symbolEntry, new object[] { null, EventArgs.Empty });
			// The active data source, which is the first tab's, must now hold IBM as its search
			// query.
			Assert.Equal("IBM", ((OSDataSource)form.ActiveDataSource).SrchQuery);
		}
	}
}
