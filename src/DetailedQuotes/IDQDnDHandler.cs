/*
 * Defines a contract for Windows Forms drag-and-drop handling, from drag start through enter and
 * over to a drop that carries two insertion indexes.
 */
using System;
using System.Windows.Forms;

namespace DetailedQuotes
{
	public interface IDQDnDHandler
	{
		#region SystemDnD
		
		#region DnD handlers

		bool OnSystemDragEnter(DragEventArgs args);
		bool OnSystemDragOver (DragEventArgs args);
		void OnSystemDragStart(EventArgs e);
		void OnSystemDragDrop(DragEventArgs args, int insertFromIndex, int insertAtIndex);

		#endregion DnD handlers

		#endregion SystemDnD

	}
}
