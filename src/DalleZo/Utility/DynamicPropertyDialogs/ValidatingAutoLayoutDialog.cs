/*
 * Extends AutoLayoutDialog so that closing with OK first checks every child that is a
 * ValidatedControl.
 */
using System.Windows.Forms;

namespace DalleZo.Utility.DynamicPropertyDialogs
{
	/// <summary>
	/// Summary description for ValidatingAutoLayoutDialog.
	/// </summary>
	public class ValidatingAutoLayoutDialog : AutoLayoutDialog
	{
		#region Constructor
		/// <summary>
		/// Constructor for validating auto layout dialog
		/// </summary>
		public ValidatingAutoLayoutDialog()
		{
		}
		#endregion
		/// <summary>
		/// Only an OK close is checked; Cancel closes freely. The first invalid control cancels the
		/// close and ends the scan. When showError is false, a notification appears at that control
		/// and it receives focus. When showError is true, the scan ends with no notification or
		/// focus change.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing (e);
			if (DialogResult == DialogResult.OK)
			{
				// Сheck controls for invalid input
				foreach (Control ctrl in this.Controls)
					if (ctrl is ValidatedControl)
					{
						string invalidControlName = null;
						string description = null;
						bool showError = false;
						if (!((ValidatedControl)ctrl).IsControlContentValid(ref invalidControlName,
                            ref description, ref showError))
						{
							e.Cancel = true;
							if (showError)
							{
								break;
							}
							else
                            {
                                DalleZo.Windows.Forms.Utility.ExpressionExceptionNotification notification = new Windows.Forms.Utility.ExpressionExceptionNotification(invalidControlName, 0, description);
                                notification.Show(ctrl, 0, 0);
							}
							ctrl.Focus();
							break;
						}
					}
			}
		}

	
	}
}
