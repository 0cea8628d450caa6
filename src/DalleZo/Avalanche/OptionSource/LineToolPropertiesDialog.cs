using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Edits a level or vertical line of an option source chart: its value, colour, dash style and
	/// text. "Change default" makes the colour and style those of new lines.
	/// </summary>
	public class LineToolPropertiesDialog : Form
	{
		public UniversalUpDown spnValue = new UniversalUpDown();
		public UtilityLibrary.Old.EnhancedColorPicker cpColor = new UtilityLibrary.Old.EnhancedColorPicker();
		public UtilityLibrary.DashStyleCombo dspDashStyle = new UtilityLibrary.DashStyleCombo();
		public TextBox txtText = new TextBox();
		public CheckBox cbChangeDefault = new CheckBox();

		public LineToolPropertiesDialog()
		{
			int y = 12;
			AddRow(this, "Value:", spnValue, ref y);
			AddRow(this, "Color:", cpColor, ref y);
			AddRow(this, "Style:", dspDashStyle, ref y);
			AddRow(this, "Text:", txtText, ref y);
			cbChangeDefault.Text = "Change default";
			AddRow(this, null, cbChangeDefault, ref y);
			AddButtons(this, y);
		}

		/// <summary>
		/// Puts a label and its control on the next row of a line dialog.
		/// </summary>
		internal static void AddRow(Form form, string text, Control control, ref int y)
		{
			if (text != null)
			{
				Label label = new Label();
				label.Text = text;
				label.Location = new Point(12, y + 3);
				label.Size = new Size(70, 20);
				form.Controls.Add(label);
			}
			control.Location = new Point(text != null ? 90 : 12, y);
			control.Size = new Size(text != null ? 150 : 228, 22);
			form.Controls.Add(control);
			y += 30;
		}

		internal static void AddButtons(Form form, int y)
		{
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Location = new Point(84, y);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new Point(166, y);
			form.Controls.Add(ok);
			form.Controls.Add(cancel);
			form.AcceptButton = ok;
			form.CancelButton = cancel;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.MaximizeBox = false;
			form.MinimizeBox = false;
			form.ShowInTaskbar = false;
			form.StartPosition = FormStartPosition.CenterParent;
			form.ClientSize = new Size(252, y + 35);
		}
	}
}
