namespace LorleZo {
	/// <summary>
	/// Owns a set of items and exchanges them with one proxy at a time.
	/// </summary>
	public interface IToolbarItemController
	{
		/// <summary>
		/// Tên của ItemController
		/// </summary>
		string Name {get;}
		/// <summary>
		/// SỐ LƯỢng Item có trong ToolbarItem
		/// </summary>
		int ItemCount {get;}
		/// <summary>
		/// Mảng các Items đó
		/// </summary>
		IToolbarItem[] Items {get;}
		/// <summary>
		/// Trả về Item hiện tại trên ToolbarItemController. Nếu chưa Attach Proxy thì trả về null
		/// </summary>
		IToolbarItem CurrentItem {get;}
		/// <summary>
		/// Thêm 1 item
		/// </summary>
		void AddItem(IToolbarItem item);
		/// <summary>
		/// Xoá 1 item
		/// </summary>
		void RemoveItem(IToolbarItem item);
		/// <summary>
		/// Trả về đối tượng Proxy (Trừu tượng) đang giao tiếp với Item
		/// </summary>
		IToolbarItemProxy Proxy {get;}
		/// <summary>
		/// Yêu cầu liên kết với 1 Proxy. Nếu như Proxy đang giữ reference tới 1 TII khác thì 
		/// tiến trình này sẽ phức tạp. Xem 2 hàm DetachProxy và IsProxyAttached
		/// </summary>
		/// <param name="proxy"></param>
		void AttachProxy( IToolbarItemProxy proxy);
		
		/// <summary>
		/// Yêu cầu cắt bỏ giao tiếp với proxy hiện tại
		/// </summary>
		void DetachProxy();
		/// <summary>
		/// Kiểm tra xem có đang là attach với một proxy nào hay chưa?
		/// </summary>
		bool IsProxyAttached {get;}
	}
}
