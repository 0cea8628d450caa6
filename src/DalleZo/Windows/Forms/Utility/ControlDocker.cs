using System;
using System.Collections;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// Provides utility to create a container to correctly align winforms controls given docking directions for each control.
	/// 
	/// <para>
	///	Example Usage:
	/// C#:
	/// <code>
	/// Control layout = ControlDocker.AlignTopToBottom
	///	   (
	///		  ControlDocker.AlignLeftToRight(myToolBar, myGrid),
	///		  myOptionsPropertyGrid,
	///		  ControlDocker.AlignTopToBottom(myAlertsGroupBox, myScopesGroupBox)
	///	   );
	///
	///	Control LineViewLayout(Control lineView, Control errorNotification)
	///	{
	///		ControlDocker dockControls = new ControlDocker(DockStyle.Top, null);
	///		dockControls.Add(lineView);
	///		dockControls.Add(errorNotification);
	///		return dockControls.Build();
	///	}
	/// </code>
	/// </para>
	/// </summary>
	public class ControlDocker
	{
		/// <summary>
		/// Whether a build is in progress.
		/// </summary>
		private bool myInBuild;
		/// <summary>
		/// Direction to dock in.
		/// </summary>
		private readonly DockStyle myDockingDirection;
		/// <summary>
		/// Delegate to create splitter controls.
		/// </summary>
		private readonly CreateSplitterDelegate myCreateSplitterCallback;
		/// <summary>
		/// Collection of controls to dock.
		/// </summary>
		private readonly ArrayList myControls = new ArrayList();

		/// <summary>
		/// Builds a control docker in a given direction with a given callback for creation of splitter controls.
		/// </summary>
		/// <param name="dockingDirection">Direction to dock in.</param>
		/// <param name="splitterCreationCallback">Delegate to create splitter controls.</param>
		public ControlDocker(DockStyle dockingDirection, CreateSplitterDelegate splitterCreationCallback)
		{
			myDockingDirection = dockingDirection;
			myCreateSplitterCallback = splitterCreationCallback;
		}

		/// <summary>
		/// Adds a control to the collection.
		/// </summary>
		/// <param name="c">Control to add.</param>
		public void Add(Control c)
		{
			myControls.Add(c);
		}

		/// <summary>
		/// Adds a list of controls to the collection.
		/// </summary>
		/// <param name="cs">List of controls to add.</param>
		public void AddRange(Control[] cs)
		{
			foreach(Control c in cs)
			{
				Add(c);
			}
		}

		/// <summary>
		/// Adds a list of controls to the collection.
		/// </summary>
		/// <param name="cs">List of controls to add.</param>
		public void AddList(params Control[] cs)
		{
			AddRange(cs);
		}

		/// <summary>
		/// Adds a ControlDocker to the collection.
		/// </summary>
		/// <param name="d">ControlDocker to add.</param>
		public void Add(ControlDocker d)
		{
			// A nested docker is built immediately when added, so later additions to it do not
			// reach this docker.
			myControls.Add(d.Build());
		}

		/// <summary>
		/// Adds a list of ControlDockers to the collection.
		/// </summary>
		/// <param name="ds">List of ControlDockers to add.</param>
		public void AddRange(ControlDocker[] ds)
		{
			foreach(ControlDocker d in ds)
			{
				Add(d);
			}
		}

		/// <summary>
		/// Adds a list of ControlDockers to the collection.
		/// </summary>
		/// <param name="ds">List of ControlDockers to add.</param>
		public void AddList(params ControlDocker[] ds)
		{
			AddRange(ds);
		}

		/// <summary>
		/// Builds an aligned control.
		/// </summary>
		/// <returns>Aligned control based upon the provided docking utility.</returns>
		public Control Build()
		{
			// A re-entrant Build on the same instance throws instead of recursing. The finally
			// block clears the flag, so the docker can be built again after an exception.
			if(myInBuild)
			{
				throw new ApplicationException("Recursive docking dependency");
			}

			try
			{
				myInBuild = true;

				// An empty docker cannot be built.
				if(myControls.Count == 0)
				{
					throw new ApplicationException("No controls to dock");
				}

				if(myControls.Count == 1)
				{
					// A single control is returned as is, with no panel and no change to its Dock
					// or TabIndex.
					return myControls[0] as Control;
				}

				// Children are added in reverse because Windows Forms docks the last-added child
				// first. Item 0 ends up outermost (top or left), each item is followed by its
				// splitter, and the last item fills the rest. Example with A, B, C docked Top: A,
				// splitter, B, splitter, C.
				Panel result = new Panel();
				Control last = myControls[myControls.Count - 1] as Control;
				// Only the last item takes up the remaining space when the panel is resized.
				last.Dock = DockStyle.Fill;
				result.Controls.Add(last);
				for(int i = myControls.Count - 2; i >= 0; i--)
				{
					Splitter splitter = CreateSplitter();
					// With Right or Bottom the same loop mirrors the layout, putting item 0 at the
					// right or bottom edge.
					splitter.Dock = myDockingDirection;
					result.Controls.Add(splitter);
					Control current = myControls[i] as Control;
					current.Dock = myDockingDirection;
					result.Controls.Add(current);
				}
				// Tab order follows the order items were added, not the order of the panel's
				// Controls. Splitters get no explicit index.
				int tabIndexCounter = 0;
				foreach(Control control in myControls)
				{
					control.TabIndex = tabIndexCounter++;
				}

				return result;
			}
			finally
			{
				myInBuild = false;
			}
		}

		/// <summary>
		/// Creates a splitter.
		/// </summary>
		/// <returns>New splitter.</returns>
		protected virtual Splitter CreateSplitter()
		{
			Splitter result = null;
			if(myCreateSplitterCallback != null)
			{
				result = myCreateSplitterCallback();
			}
			// A callback that returns null falls back to a default Splitter.
			if(result == null)
			{
				result = new Splitter();
			}

			return result;
		}

		/// <summary>
		/// Aligns a range of items with a given docking orientation and a given splitter handler.
		/// </summary>
		/// <param name="dockingDirection">Direction to dock in.</param>
		/// <param name="splitterCreationCallback">Callback to create splitters.</param>
		/// <param name="dockableItems">Items to dock.</param>
		/// <returns>Result of the aligned set of controls.</returns>
		public static Control AlignRange(DockStyle dockingDirection, CreateSplitterDelegate splitterCreationCallback, object[] dockableItems)
		{
			ControlDocker docker = new ControlDocker(dockingDirection, splitterCreationCallback);
			// Nested dockers are built as they are added. A null or non-dockable item throws
			// before anything is built, and a null array throws on the foreach.
			foreach(object item in dockableItems)
			{
				if(item is ControlDocker)
				{
					docker.Add(item as ControlDocker);
				}
				else if(item is Control)
				{
					docker.Add(item as Control);
				}
				else if(item == null)
				{
					throw new ApplicationException("Undefined dockable item");
				}
				else
				{
					throw new ApplicationException(item + " is not dockable");
				}
			}
			return docker.Build();
		}

		/// <summary>
		/// Aligns a range of items with a given docking orientation and a given splitter handler.
		/// </summary>
		/// <param name="dockingDirection">Direction to dock in.</param>
		/// <param name="splitterCreationCallback">Callback to create splitters.</param>
		/// <param name="dockableItems">Items to dock.</param>
		/// <returns>Result of the aligned set of controls.</returns>
		public static Control Align(DockStyle dockingDirection, CreateSplitterDelegate splitterCreationCallback, params object[] dockableItems)
		{
			return AlignRange(dockingDirection, splitterCreationCallback, dockableItems);
		}

		/// <summary>
		/// Aligns a range of items with a given splitter handler, left to right.
		/// </summary>
		/// <param name="splitterCreationCallback">Callback to create splitters.</param>
		/// <param name="dockableItems">Items to dock.</param>
		/// <returns>Result of the aligned set of controls.</returns>
		public static Control AlignLeftToRight(CreateSplitterDelegate splitterCreationCallback, params object[] dockableItems)
		{
			return AlignRange(DockStyle.Left, splitterCreationCallback, dockableItems);
		}

		/// <summary>
		/// Aligns a range of items with a given splitter handler, top to bottom.
		/// </summary>
		/// <param name="splitterCreationCallback">Callback to create splitters.</param>
		/// <param name="dockableItems">Items to dock.</param>
		/// <returns>Result of the aligned set of controls.</returns>
		public static Control AlignTopToBottom(CreateSplitterDelegate splitterCreationCallback, params object[] dockableItems)
		{
			return AlignRange(DockStyle.Top, splitterCreationCallback, dockableItems);
		}

		/// <summary>
		/// Aligns a range of items left to right.
		/// </summary>
		/// <param name="dockableItems">Items to dock.</param>
		/// <returns>Result of the aligned set of controls.</returns>
		public static Control AlignLeftToRight(params object[] dockableItems)
		{
			return AlignRange(DockStyle.Left, null, dockableItems);
		}

		/// <summary>
		/// Aligns a range of items top to bottom.
		/// </summary>
		/// <param name="dockableItems">Items to dock.</param>
		/// <returns>Result of the aligned set of controls.</returns>
		public static Control AlignTopToBottom(params object[] dockableItems)
		{
			return AlignRange(DockStyle.Top, null, dockableItems);
		}
	}
}
