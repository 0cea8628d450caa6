/*
 * Exercises the toolbar library: a slot manager that shows the active source's toolbar in a named
 * slot, a rebar that lays toolbars out in lines, a most-recently-used string history, and the
 * closing rules of an auto-complete drop-down. Toolbars come from CreateToolbar with a single
 * label item of a given width, so their lengths are known in pixels. The rebar tests put three
 * 100-pixel toolbars on a 300-pixel rebar and check lines, offsets and heights as toolbars are
 * added, restored, moved and removed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using LorleZo;
using UtilityLibrary.WinControls;
using Xunit;

namespace Avalanche.Tests
{
	public class LorleZoToolbarTests
	{
		private static Toolbar CreateToolbar(string name, int itemWidth)
		{
			// The text is set to the name so FindToolbarWithText can find the toolbar.
			Toolbar toolbar = new Toolbar(name);
			toolbar.Text = name;
			Label label = new Label();
			label.Size = new Size(itemWidth, 20);
			toolbar.AddRange(new IToolbarItem[] { new GenericToolbarItem(label, name) });
			return toolbar;
		}

		/// <summary>A 300-pixel top rebar holding three toolbars of one 100-pixel item each.</summary>
		private static Toolbar[] AddThreeToolbars(Rebar rebar)
		{
			rebar.Dock = DockStyle.Top;
			rebar.Width = 300;
			Toolbar[] toolbars = { CreateToolbar("first", 100), CreateToolbar("second", 100), CreateToolbar("third", 100) };
			foreach (Toolbar toolbar in toolbars)
				rebar.Add(toolbar);
			return toolbars;
		}

		/// <summary>
		/// Offers one slot, Main, and always the same toolbar for it; it has no item proxies and
		/// ignores the activation callbacks.
		/// </summary>
		private class SingleToolbarSource : IToolbarSource
		{
			public readonly Toolbar Toolbar = CreateToolbar("source toolbar", 60);

			public string[] GetToolbarSlotNames() { return new string[] { "Main" }; }
			public Toolbar GetToolbar(string slotName) { return Toolbar; }
			public IToolbarItemProxy[] GetToolbarItemProxies() { return new IToolbarItemProxy[0]; }
			public void OnEasyActivating() { }
			public void OnEasyActivated() { }
			public void OnEasyDeactivating() { }
			public void OnEasyDeactivated() { }
		}

		[Fact]
		public void SlotShowsTheToolbarOfItsActiveSourceAndRestoresFromSavedInfos()
		{
			using (Form form = new Form())
			using (ToolbarSlotManager slots = new ToolbarSlotManager(form))
			{
				slots.DefineDefaultInitialToolbarLocation(EToolbarLocation.Top);
				slots.ShowSlot("Main");
				Assert.True(slots.IsSlotVisible("Main"));

				SingleToolbarSource source = new SingleToolbarSource();
				// Activating the source docks its toolbar in a top rebar and gives it the slot's
				// name as text in place of its own.
				slots.Activate(source);
				Assert.IsType<Rebar>(source.Toolbar.Parent);
				Assert.Equal(DockStyle.Top, source.Toolbar.Parent.Dock);
				Assert.Equal("Main", source.Toolbar.Text);

				ToolbarSlotInfo[] saved = slots.GetSlotInfos();
				Assert.Single(saved);
				Assert.Equal("Main", saved[0].Name);
				Assert.Equal("Main", slots.GetSlotInfo("Main").Name);

				// Without a source the slot falls back to an empty placeholder toolbar.
				slots.Deactivate(source);
				Assert.Null(source.Toolbar.Parent);
				Assert.True(slots.IsSlotVisible("Main"));

				slots.HideSlot("Main");
				Assert.False(slots.IsSlotVisible("Main"));
				// A hidden slot is left out of the slot infos.
				Assert.Empty(slots.GetSlotInfos());

				slots.Activate(source);
				// Restoring the saved infos shows the slot again, with the active source's toolbar
				// back in a rebar.
				slots.SetSlotInfos(saved);
				Assert.True(slots.IsSlotVisible("Main"));
				Assert.IsType<Rebar>(source.Toolbar.Parent);
			}
		}

		[Fact]
		public void RebarPlacesToolbarsAlongALineAndWrapsThoseThatDoNotFit()
		{
			using (Rebar rebar = new Rebar())
			using (Rebar restored = new Rebar())
			{
				Toolbar[] toolbars = AddThreeToolbars(rebar);
				Toolbar first = toolbars[0], second = toolbars[1], third = toolbars[2];

				// Header 8 + item 100 + item spacing 1 + end 2.
				Assert.Equal(111, first.OptimalLength);
				Rebar.ToolbarLocationInfo[] infos = rebar.GetAllLocationInfos();
				Assert.Equal(3, infos.Length);
				Assert.Equal(new[] { 0, 0, 1 }, new[] { infos[0].LineNo, infos[1].LineNo, infos[2].LineNo });
				Assert.Equal(new[] { 0, 111, 0 }, new[] { infos[0].Position, infos[1].Position, infos[2].Position });
				// The second toolbar starts where the first ends, at 111, and keeps its optimal
				// length.
				Assert.Equal(111, second.Length);
				Assert.Same(third, rebar.FindToolbarWithText("third"));

				// Two lines of 22 pixels (item 20 + spacing 2), each with a separator pixel on both sides.
				Assert.Equal(48, rebar.Height);
				Assert.Equal(second.Top, first.Top);
				Assert.True(third.Top > first.Bottom);

				// A saved location puts a toolbar back on its line and offset.
				restored.Dock = DockStyle.Top;
				restored.Width = 300;
				Toolbar[] copies = { CreateToolbar("first", 100), CreateToolbar("second", 100), CreateToolbar("third", 100) };
				for (int i = 0; i < copies.Length; i++)
				{
					// Each copy is added with the location info read from the first rebar.
					restored.Add(copies[i], infos[i]);
				}
				Rebar.ToolbarLocationInfo[] restoredInfos = restored.GetAllLocationInfos();
				for (int i = 0; i < infos.Length; i++)
				{
					Assert.Equal(infos[i].LineNo, restoredInfos[i].LineNo);
					Assert.Equal(infos[i].Position, restoredInfos[i].Position);
				}

				// Removing the only toolbar of a line drops the line.
				rebar.Remove(third);
				// One line is left: 22 + 2 = 24.
				Assert.Equal(24, rebar.Height);
			}
		}

		[Fact]
		public void RebarKeepsItsToolbarsWithinItsLinesWhenTheyMoveOrTheRebarNarrows()
		{
			using (Rebar rebar = new Rebar())
			{
				Toolbar[] toolbars = AddThreeToolbars(rebar);
				Toolbar first = toolbars[0], second = toolbars[1], third = toolbars[2];

				// The only toolbar of the second line moves to a new line: no empty line is left.
				rebar.SetToolbarLocationInfo(third, new Rebar.ToolbarLocationInfo(2, 0, 111));
				Assert.Equal(1, rebar.GetToolbarLocationInfo(third).LineNo);
				Assert.Equal(48, rebar.Height);

				// A narrower rebar pulls the second toolbar back inside its line.
				rebar.Width = 100;
				// The second toolbar shrinks no lower than its minimal length, and its end stays
				// within the 100 pixels.
				Assert.InRange(second.Length, second.MinimalLength, 100);
				Assert.InRange(second.Position + second.Length, 0, 100);

				rebar.Clear();
				// Clear detaches every toolbar, leaving its Parent null.
				Assert.Null(first.Parent);
			}
		}

		[Fact]
		public void StringHistoryKeepsMostRecentFirstWithoutDuplicatesWithinCapacity()
		{
			StringHistory history = new StringHistory();
			List<string> events = new List<string>();
			// Each Changed event records whether the MRU list and the complete history changed.
			history.Changed += (source, mruChanged, histChanged) => events.Add(mruChanged + "/" + histChanged);

			history.SetMRUItem("IBM");
			history.SetMRUItem("MSFT");
			history.SetMRUItem("INTC");
			Assert.Equal(new[] { "INTC", "MSFT", "IBM" }, history.GetMRUList(10));

			// Setting an item already held moves it to the front instead of adding a copy.
			history.SetMRUItem("IBM");
			Assert.Equal(new[] { "IBM", "INTC", "MSFT" }, history.CompleteHistory);
			history.SetMRUItem("IBM");
			// Five calls give four events, so one call raised none; the last event reports the MRU
			// list changed without the history.
			Assert.Equal(new[] { "True/True", "True/True", "True/True", "True/False" }, events);

			// Only entries starting with the typed text, in MRU order.
			Assert.Equal(new[] { "IBM", "INTC" }, history.GetAutoCompleteList("I"));
			Assert.Equal(new[] { "IBM" }, history.GetMRUList(1));

			// Lowering the capacity to 2 drops the oldest entry, MSFT.
			history.Capacity = 2;
			Assert.Equal(new[] { "IBM", "INTC" }, history.CompleteHistory);
		}

		[Fact]
		public void TheHistoryListStaysOpenForItsScrollBarAndClosesForAClickOnAnotherControl()
		{
			DalleZo.Utility.MessageQueuePoster.Init();
			using (Form form = new Form())
			{
				AutoCompleteTextBox box = new AutoCompleteTextBox();
				box.SetBounds(0, 0, 200, 20);
				Button other = new Button();
				other.SetBounds(0, 100, 80, 20);
				form.Controls.AddRange(new Control[] { box, other });
				form.Show();
				box.LookupMode = 0;
				box.MRUHistory = new[] { "IBM", "MSFT", "INTC", "AMD", "NVDA", "QCOM", "TXN", "HPQ", "DELL", "CSCO", "ORCL", "AAPL" };
				// Opened as typing opens it; twelve entries get a scroll bar, as only ten rows show.
				typeof(AutoCompleteTextBox).GetMethod("ShowDropDown", BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null).Invoke(box, null);
				// The popup and its list box are private, so they are read by reflection once the
				// drop-down is shown.
				ACPopup popup = (ACPopup)typeof(AutoCompleteTextBox).GetField("myACPopup", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
				ListBox list = ((LookupListControl)typeof(ACPopup).GetField("myLookupList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popup)).ListBox;
				Assert.True(popup.Visible);

				// A press on the list's scroll bar (WM_NCLBUTTONDOWN, HTVSCROLL)
				Message m = Message.Create(list.Handle, 0x00A1, (IntPtr)7, IntPtr.Zero);
				// PreFilterMessage is called directly with the built message, as a message filter
				// would receive it.
				box.PreFilterMessage(ref m);
				Assert.True(popup.Visible);

				// A press at (5, 5) in the button below the box (WM_LBUTTONDOWN)
				m = Message.Create(other.Handle, 0x0201, IntPtr.Zero, (IntPtr)(5 | 5 << 16));
				// lParam holds x in its low word and y in its high word, so 5 | 5 << 16 is the
				// point (5, 5) in the button's client area.
				box.PreFilterMessage(ref m);
				Assert.False(popup.Visible);
			}
		}
	}
}
