/*
 * An undoable user action that cascades or tiles the windows of one workspace through the main
 * form's MDI layout. PerformUserAction records each window's normal bounds and state by index,
 * sets every window to normal, lays them out and saves their new positions, with window placement
 * blocked meanwhile. It returns an undo action holding the recorded values. That undo action in
 * turn returns the original action, so the layout can be redone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

namespace AvalancheUI
{
	/// <summary>
	/// Undoable cascade or tiling of the windows of a page. The undo puts every window back at its
	/// former bounds and state, by its place in the page's window list.
	/// </summary>
	[Serializable()]
	public class WindowLayoutAction : UserAction
	{
		[SerializeReferenceOnly()]
		MainForm myMainForm;
		[SerializeReferenceOnly()]
		Workspace myWorkspace;
		MdiLayout myLayout;

		public WindowLayoutAction(MainForm mainForm, Workspace workspace, MdiLayout layout)
		{
			Param.NotNull(mainForm, workspace);
			myMainForm = mainForm;
			myWorkspace = workspace;
			myLayout = layout;
		}

		public string GetActionName()
		{
			switch (myLayout)
			{
				case MdiLayout.Cascade:
					return "Cascade Windows";
				case MdiLayout.TileHorizontal:
					return "Tile Windows Horizontally";
				case MdiLayout.TileVertical:
					return "Tile Windows Vertically";
				default:
					return "Arrange Windows";
			}
		}

		public UndoAction PerformUserAction()
		{
			int count = myWorkspace.Windows.Count;
			// Bounds and states are stored by list index, so undo relies on the window order
			// staying the same.
			Rectangle[] bounds = new Rectangle[count];
			FormWindowState[] states = new FormWindowState[count];
			for (int i = 0; i < count; i++)
			{
				bounds[i] = myWorkspace.Windows[i].NormalBounds;
				states[i] = myWorkspace.Windows[i].WindowState;
			}

			// Placement is blocked around the layout and the saving of positions. The finally
			// block lifts the block even if the layout throws.
			SetPlacementBlocked(myWorkspace, true);
			try
			{
				for (int i = 0; i < count; i++)
				{
					myWorkspace.Windows[i].WindowState = FormWindowState.Normal;
				}
				myMainForm.LayoutMdi(myLayout);
				for (int i = 0; i < count; i++)
				{
					myWorkspace.Windows[i].SavePositionData();
				}
			}
			finally
			{
				SetPlacementBlocked(myWorkspace, false);
			}
			return new UndoWindowLayoutAction(this, bounds, states);
		}

		private static void SetPlacementBlocked(Workspace workspace, bool blocked)
		{
			for (int i = 0; i < workspace.Windows.Count; i++)
			{
				workspace.Windows[i].BlockWindowPlacement = blocked;
			}
		}

		[Serializable()]
		class UndoWindowLayoutAction : UndoAction
		{
			WindowLayoutAction myAction;
			Rectangle[] myBounds;
			FormWindowState[] myStates;

			public UndoWindowLayoutAction(WindowLayoutAction action, Rectangle[] bounds, FormWindowState[] states)
			{
				myAction = action;
				myBounds = bounds;
				myStates = states;
			}

			public string GetActionName()
			{
				return myAction.GetActionName();
			}

			public UserAction PerformUndoAction()
			{
				Workspace workspace = myAction.myWorkspace;
				workspace.IgnoreWindowActivationEvents();
				try
				{
					// Min guards against windows closed since the layout: with five recorded and
					// three still open, only the first three are restored.
					int count = Math.Min(myBounds.Length, workspace.Windows.Count);
					for (int i = 0; i < count; i++)
					{
						workspace.Windows[i].WindowState = FormWindowState.Normal;
						workspace.Windows[i].NormalBounds = myBounds[i];
					}
					// The saved states are applied in a second pass, once all normal bounds are
					// back, so a window saved as maximized keeps its restored bounds underneath.
					for (int i = 0; i < count; i++)
					{
						workspace.Windows[i].SetWindowState(myStates[i], false);
					}
				}
				finally
				{
					workspace.DontIgnoreWindowActivationEvents();
				}
				// Returning the original action means a redo repeats the same layout.
				return myAction;
			}
		}
	}
}
