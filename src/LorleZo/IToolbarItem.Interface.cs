using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorleZo {
	/// <summary>
	/// IDisposable lets the owner release the control the item wraps.
	/// </summary>
	public interface IToolbarItem : IDisposable
	{
		/// <summary>
		/// Tên Identify Item
		/// </summary>
		string Name {get; set;}
		/// <summary>
		/// Trả về contrrol tương ứng tham gia vào toolbar
		/// </summary>
		Control Control {get;}
		/// <summary>
		/// Kích thước optimal của Item
		/// </summary>
		Size OptimalSize {get;}
		/// <summary>
		/// Thông báo cho Object Toolbar biết sự thay đổi kích thước Opt
		/// </summary>
		event EventHandler OptimalSizeChanged;
		/// <summary>
		/// Trả về thông số về Spacing trong ToolbarItem
		/// </summary>
		SToolbarItemSpacing ToolbarItemSpacing {get;}
		/// <summary>
		/// Lấy / Set Controller được sử Item tham gia dưới tư cách là Proxy
		/// </summary>
		IToolbarItemController Controller {get; set;}
	}
}
