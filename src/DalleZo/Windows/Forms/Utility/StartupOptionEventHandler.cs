namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// Called with the startup option a user chose.
	/// </summary>
	public delegate void StartupOptionEventHandler(IStartupOption startupOption);
}
