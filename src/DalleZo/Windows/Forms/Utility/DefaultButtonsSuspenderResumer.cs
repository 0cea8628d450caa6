namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// A dialog that can take away its accept and cancel buttons for a while, so that Enter and
	/// Escape reach an in-place editor instead of closing the dialog.
	/// </summary>
	public interface DefaultButtonsSuspenderResumer
	{
		void SuspendDefaultButtons();

		void ResumeDefaultButtons();
	}
}
