/*
 * Defines drag-and-drop callbacks: enter and over return a bool, and drop also receives an
 * insertion point.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.QuotesGrid {

	public interface IQGSystemDnDHandler {
		bool OnSystemDragEnter(DragEventArgs args);
		bool OnSystemDragOver(DragEventArgs args);
		void OnSystemDragStart(EventArgs e);
		void OnSystemDragDrop(DragEventArgs args, Point insertAt);
	}
}
