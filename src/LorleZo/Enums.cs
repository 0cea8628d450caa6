using System;

namespace LorleZo {
	/// <summary>
	/// Default leaves the choice of text or image to the item.
	/// </summary>
	public enum ToolbarItemDisplayStyle
	{
		Default=0,
		TextOnly,
		ImageOnly,
		TextAndImage,

		// Other names the templates give the same styles.
		Text = TextOnly,
		TextImagePreferablyText = TextOnly,
		Image = ImageOnly,
		Icon = ImageOnly,
		ImageOnlyEnabled = ImageOnly,
		ImageInOverflow = ImageOnly,
		ImagePreferably = ImageOnly,
		TextIfNoImage = ImageOnly,
		ImageAndText = TextAndImage,
		ImageAndTextEnabled = TextAndImage,
		TextAndIcon = TextAndImage
	}

	//Trang thai (hay Action State) tren 1 Toolbar Item.
	public enum EDrawState
	{
		/// <summary>
		/// The drawing state of a toolbar item.
		/// </summary>
		Normal = 0,
		Disabled,
		Hot,
		Pressed,
		Checked,
	} 

	/// <summary>
	/// Vị trí đặt của Toolbar
	/// </summary>
	public enum EToolbarLocation
	{
		/// <summary>
		/// None means the toolbar is not docked or placed.
		/// </summary>
		None =0,
		Top,
		Bottom,
		Left,
		Right,
		Floating,

		// Other names the main window gives the same locations.
		TOP = Top,
		LEFT = Left,
	}

}
