using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A chart tool whose drawing properties can be edited in a dialog.
	/// </summary>
	public interface IChartToolWithPropertyDialog
	{
		MenuItem[] GetContextMenuItems();
		void ExecChartToolPropertyDialog();
	}
}
