using System.Windows.Forms;

namespace DataExport
{
	public static class UserDataFormFactory
	{
		/// <summary>
		/// Runs once, on first access to any member (Touch included), and only then are both
		/// handlers set. Until something touches this class the handler instance keeps whatever it
		/// held before.
		/// </summary>
		static UserDataFormFactory()
		{
			DalleZo.Avalanche.ImportExportUserDataHandlers.Instance.ShowExportFormHandler = ShowExportForm;
			DalleZo.Avalanche.ImportExportUserDataHandlers.Instance.ShowImportFormHandler = ShowImportForm;
		}

		public static void ShowExportForm( bool initialCheckExternalData, bool initialCheckExpressionShortcuts, bool initialCheckTimeTemplates )
		{
			// Disposing right after the modal dialog closes frees its window handle.
			using ( var form = new UserDataExportForm( initialCheckExternalData, initialCheckExpressionShortcuts, initialCheckTimeTemplates ) )
			{
				form.ShowDialog();
			}
		}

		/// <summary>
		/// The ticked options pass straight through to the import dialog, along with the chosen
		/// path.
		/// </summary>
		public static void ShowImportForm( bool initialCheckExternalData, bool initialCheckExpressionShortcuts, bool initialCheckTimeTemplates )
		{
			using ( var dlg = new OpenFileDialog() )
			{
				dlg.Filter = "Zip Files (*.zip)|*.zip|All Files (*.*)|*.*";
				// Cancelling the file picker ends the import without opening the import dialog.
				if ( dlg.ShowDialog() == DialogResult.OK )
				{
					using ( var form = new UserDataImportForm( dlg.FileName, initialCheckExternalData, initialCheckExpressionShortcuts, initialCheckTimeTemplates ) )
					{
						form.ShowDialog();
					}
				}
			}
		}

		/// <summary>
		/// Forces the class file to be initialized by the Common Language Runtime (CLR).
		/// </summary>
		/// <remarks>
		/// If Touch() is not called somewhere in the code then the assembly won't
		/// automatically get loaded by the CLR. Problems will ensue.
		/// </remarks>
		public static void Touch()
		{
		}
	}
}
