using System;

namespace AvalancheUI
{
	/// <summary>
	/// How a window's title bar is drawn. NotSet stands for no window, e.g. when the page has no
	/// active window. Saved with windows and settings, so the values must keep their numbers.
	/// </summary>
	[Serializable]
	public enum FormTitleBarStyle
	{
		NotSet = -1,
		Normal = 0,
		Small = 1,
		Hidden = 2
	}
}
