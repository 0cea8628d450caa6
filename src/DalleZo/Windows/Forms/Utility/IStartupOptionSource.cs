using System;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// A template whose new windows can start in one of several ways.
	/// </summary>
	public interface IStartupOptionSource
	{
		IStartupOption GetDefaultStartupOption();

		IStartupOption[] GetStartupOptions();

		/// <summary>
		/// Chooses the option the next window made from the template starts with.
		/// </summary>
		void SetStartupOption(IStartupOption startupOption);

		event EventHandler StartupOptionsChangedEvent;
	}
}
