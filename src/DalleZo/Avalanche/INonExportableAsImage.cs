namespace DalleZo.Avalanche
{
	/// <summary>
	/// Marks a form whose contents cannot be captured as an image, so the main window disables
	/// its e-mail and export-image commands for it.
	/// </summary>
	public interface INonExportableAsImage
	{
	}
}
