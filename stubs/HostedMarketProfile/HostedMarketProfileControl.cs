// Stand-in for the hosted native market profile control. The native profile engine cannot be had;
// this plain control keeps every setting the window gives it, reports its window as created, and
// draws only its background colour.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace HostedMarketProfile
{
	public delegate MenuItem[] ContextMenuItemsDelegateType();
	public delegate void SetDisplayCursorDelegateType(bool display);

	public class HostedMarketProfileControl: Control
	{
		/// <summary>The control's window exists; settings may be applied from now on.</summary>
		public event EventHandler NativeWindowCreated;

		public ContextMenuItemsDelegateType ContextMenuItemsDelegate;
		public SetDisplayCursorDelegateType SetDisplayCursorDelegate;

		public Font TextFont;
		public bool ShowVerticalAxis;
		public bool ShowHorizontalAxis;
		public Color TextColor;
		public Color GridColor;
		public Color OpenColor;
		public Color LastColor;
		public Color MiddleColor;
		public Color IBColor;
		public Color VolumeColor;
		public Color ValueAreaColor;
		public Color POCColor;
		public Color CursorBackgroundColor;
		public Color CursorForegroundColor;
		public bool DisplayVolume;
		public bool DisplayCursor;
		public bool AutoScale;
		public bool DisplayTPO;
		public int IBBars;
		public bool SnapshotHorizontal;
		public Color SnapshotForegroundColor;
		public Color SnapshotBackgroundColor;
		public bool ShowSnapshotWindow;
		public bool SnapshotWindowAutoHideFocus;
		public bool SnapshotWindowAutoHideMouse;
		public Font SnapshotWindowFont;
		public string AdditionalSettings;

		public Color BackgroundColor
		{
			get { return BackColor; }
			set { BackColor = value; }
		}

		/// <summary>No profile is split, so there is nothing to remove.</summary>
		public bool RemoveSplitsEnabled
		{
			get { return false; }
		}

		/// <summary>No profile is merged, so there is nothing to unmerge.</summary>
		public bool UnmergeEnabled
		{
			get { return false; }
		}

		public void AddSplits()
		{
		}

		public void RemoveSplits()
		{
		}

		public void RemoveAllSplits()
		{
		}

		public void MergeLeft()
		{
		}

		public void Unmerge()
		{
		}

		public void UnmergeAll()
		{
		}

		public void InvokeTimeSegmentDialog()
		{
		}

		public void InvokeTickDialog()
		{
		}

		public void RefreshView()
		{
			Invalidate();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (NativeWindowCreated != null)
				NativeWindowCreated(this, EventArgs.Empty);
		}
	}
}
