/*
 * Supplies toolbars by slot name and item proxies, and receives activation and deactivation
 * notifications.
 */
namespace LorleZo {
	public interface IToolbarSource
	{
		string[] GetToolbarSlotNames();
		Toolbar GetToolbar(string slotName);
		IToolbarItemProxy[] GetToolbarItemProxies();

		void OnEasyActivating();
		void OnEasyActivated();
		void OnEasyDeactivating();
		void OnEasyDeactivated();
	}
}
