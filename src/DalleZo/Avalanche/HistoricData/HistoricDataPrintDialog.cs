/*
 * Extends the print options dialog with a printer list placed above its controls. The constructor
 * moves every inherited control down 36 pixels and grows the form by the same amount. It then adds
 * a label and a combo filled from the installed printers. The caller sets Document before showing
 * the dialog so its printer is preselected, and OK writes the chosen name back into that
 * document's printer settings.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.HistoricData
{
	/// <summary>
	/// The data table's print dialog: the printer to print on, then the print options. On OK the
	/// chosen printer is set on Document.
	/// </summary>
	public class HistoricDataPrintDialog : HistoricDataPrintOptionsDialog
	{
		private ComboBox myPrinterComboBox;
		private PrintDocument myDocument;

		public HistoricDataPrintDialog()
		{
			Label printerLabel = new Label();
			printerLabel.Text = "Printer:";
			printerLabel.Location = new Point(12, 14);
			printerLabel.Size = new Size(90, 18);

			myPrinterComboBox = new ComboBox();
			myPrinterComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			myPrinterComboBox.Location = new Point(108, 12);
			myPrinterComboBox.Size = new Size(156, 20);
			foreach (string printer in PrinterSettings.InstalledPrinters)
				myPrinterComboBox.Items.Add(printer);

			SuspendLayout();
			// This runs before the printer controls are added, so only the inherited controls
			// move.
			foreach (Control control in Controls)
				control.Top += 36;
			ClientSize = new Size(ClientSize.Width, ClientSize.Height + 36);
			Controls.Add(printerLabel);
			Controls.Add(myPrinterComboBox);
			Text = "Print Data Table";
			ResumeLayout(false);
			// myOKButton comes from the base dialog; this handler adds the printer choice to
			// whatever the base does on OK.
			myOKButton.Click += new EventHandler(OnOK);
		}

		public PrintDocument Document
		{
			get { return myDocument; }
			set
			{
				myDocument = value;
				// If the document's printer is not in the list, nothing is selected and OK leaves
				// the printer as it was.
				if (myDocument != null)
					myPrinterComboBox.SelectedItem = myDocument.PrinterSettings.PrinterName;
			}
		}

		private void OnOK(object sender, EventArgs e)
		{
			if (myDocument != null && myPrinterComboBox.SelectedItem != null)
				myDocument.PrinterSettings.PrinterName = (string)myPrinterComboBox.SelectedItem;
		}
	}
}
