/*
 * Receives start, move and stop calls as a toolbar is dragged.
 */
namespace LorleZo {
	public interface IToolbarContainer
	{
		void DragStarted(Toolbar source);
		void DragMoved(Toolbar source);
		void DragStopped(Toolbar source);
	}
}
