/*
 * Lets a caller tell an implementer whether dragging is under way.
 */
namespace LorleZo {
	public interface IDragNotifyReceiver
	{
		bool IsDragging {set;}

	}
}
