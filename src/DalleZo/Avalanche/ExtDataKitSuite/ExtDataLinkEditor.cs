/*
 * A small user control where the user types or browses to a data file, then picks either a
 * worksheet or a separator in a combo box, depending on the file extension. setFilePath is the
 * single path from a new file name to a refreshed label and combo. updateSelectOptions rebuilds
 * the list, keeps the user's choice where it can, and raises Changed. The ExtDataLink property
 * converts between the controls and a link object in both directions. Its setter raises a counter
 * so that the text change it causes does not run setFilePath again.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using DalleZo.Avalanche.ExpressionFunctions;
#region DalleZoUtility
using DalleZoUtility = DalleZo.Utility;
#endregion


namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtDataLinkEditor : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TextBox txtFilePath;
		private System.Windows.Forms.Button btnChooseFile;
		private System.Windows.Forms.ComboBox cmbSheetOrSeparator;
		private System.Windows.Forms.Label lblSheetOrSeparator;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Nesting counter: events resume only after every disableEvents call has been matched by
		/// an enableEvents call.
		/// </summary>
		private int myDisableEventsCount;

		public ExtDataLinkEditor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtFilePath = new System.Windows.Forms.TextBox();
			this.btnChooseFile = new System.Windows.Forms.Button();
			this.cmbSheetOrSeparator = new System.Windows.Forms.ComboBox();
			this.lblSheetOrSeparator = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// txtFilePath
			// 
			this.txtFilePath.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.txtFilePath.AutoSize = false;
			this.txtFilePath.Location = new System.Drawing.Point(0, 0);
			this.txtFilePath.Name = "txtFilePath";
			this.txtFilePath.Size = new System.Drawing.Size(312, 21);
			this.txtFilePath.TabIndex = 0;
			this.txtFilePath.Text = "";
			this.txtFilePath.TextChanged += new System.EventHandler(this.txtFilePath_TextChanged);
			// 
			// btnChooseFile
			// 
			this.btnChooseFile.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.btnChooseFile.Location = new System.Drawing.Point(312, 0);
			this.btnChooseFile.Name = "btnChooseFile";
			this.btnChooseFile.Size = new System.Drawing.Size(24, 21);
			this.btnChooseFile.TabIndex = 1;
			this.btnChooseFile.Text = "...";
			this.btnChooseFile.Click += new System.EventHandler(this.btnChooseFile_Click);
			// 
			// cmbSheetOrSeparator
			// 
			this.cmbSheetOrSeparator.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.cmbSheetOrSeparator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSheetOrSeparator.Location = new System.Drawing.Point(400, 0);
			this.cmbSheetOrSeparator.Name = "cmbSheetOrSeparator";
			this.cmbSheetOrSeparator.TabIndex = 2;
			// 
			// lblSheetOrSeparator
			// 
			this.lblSheetOrSeparator.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.lblSheetOrSeparator.Location = new System.Drawing.Point(336, 0);
			this.lblSheetOrSeparator.Name = "lblSheetOrSeparator";
			this.lblSheetOrSeparator.Size = new System.Drawing.Size(64, 21);
			this.lblSheetOrSeparator.TabIndex = 3;
			this.lblSheetOrSeparator.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ExtDataLinkEditor
			// 
			this.Controls.Add(this.lblSheetOrSeparator);
			this.Controls.Add(this.cmbSheetOrSeparator);
			this.Controls.Add(this.btnChooseFile);
			this.Controls.Add(this.txtFilePath);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "ExtDataLinkEditor";
			this.Size = new System.Drawing.Size(520, 24);
			this.ResumeLayout(false);

		}
		#endregion

		#region Event handling

		private void disableEvents()
		{
			myDisableEventsCount++;
		}

		private void enableEvents()
		{
			myDisableEventsCount--;
		}

		private bool EventsEnabled => myDisableEventsCount <= 0;

		private void setFilePath(string filePath)
		{
			// Null becomes empty text so that the text box and the extension checks always receive
			// a string. Path.GetExtension returns null for null input, and the following ToUpper
			// would then throw.
			if (filePath == null)
			{
				filePath = "";
			}

			// Assigning only on a real change avoids raising TextChanged again with the same text.
			if(txtFilePath.Text != filePath)
			{
				txtFilePath.Text = filePath;
			}

			if(isExcelFile(filePath))
			{
				updateSelectOptions("Sheet", getExcelSheets(filePath), null);
			}
			else
			{
				updateSelectOptions("Separator", ALL_SEP, getDefaultSeparatorString(filePath));
			}
		}

		private void updateSelectOptions(string title, string[] options, string forceOption)
		{
			lblSheetOrSeparator.Text = title;

			cmbSheetOrSeparator.BeginUpdate();

			// Read before Items.Clear, because clearing the list drops the current selection.
			string currOption = (string) cmbSheetOrSeparator.SelectedItem;

			string newOption = forceOption;
			// Without a forced option, the old selection is kept if it still exists; otherwise the
			// first option is used. For example, when switching to a workbook that also has a
			// sheet with the selected name, that sheet stays selected. An empty list leaves
			// nothing selected.
			if(newOption == null)
			{
				newOption = options.Length > 0 ? options[0] : null;

				foreach(string newOptionCandidate in options)
				{
					if(currOption == newOptionCandidate)
					{
						newOption = newOptionCandidate;
						break;
					}
				}
			}

			cmbSheetOrSeparator.Items.Clear();
			cmbSheetOrSeparator.Items.AddRange(options);

			if(newOption != null)
			{
				cmbSheetOrSeparator.SelectedItem = newOption;
			}

			cmbSheetOrSeparator.EndUpdate();

			// Raised on every rebuild, including those made from the ExtDataLink setter; the event
			// counter does not affect it.
			fireChanged();
		}

		private string chooseFile()
		{
			using(OpenFileDialog fd = new OpenFileDialog())
			{
				fd.Title = "External data file";
				fd.Filter = "Standard Files(*.xlsx*.xls*.txt;*.csv;*.prn)|*.xlsx;*.xls;*.txt;*.csv|Excel files (*.xlsx*.xls)|*.xlsx;*.xls|Text files (*.txt;*.csv)|*.txt;*.csv|All files (*.*)|*.*";

				// Returns null on cancel so that btnChooseFile_Click leaves the current path
				// unchanged.
				DialogResult res = fd.ShowDialog(ParentForm);
				if(res == DialogResult.OK)
				{
					return fd.FileName;
				}
				else
				{
					return null;
				}
			}
		}

		private bool isExcelFile(string filePath)
		{
			string ext = Path.GetExtension(filePath).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			bool isExcelFile = ext == ".XLS" || ext == ".XLSX";

			return isExcelFile;
		}

		private string[] getExcelSheets(string filePath)
		{

			// Any failure to open the workbook, and any extension other than these two, yields an
			// empty list. The combo then ends up with no selection and no sheet name.
			try
			{
				string ext = Path.GetExtension(filePath).ToUpper();
				if(ext == ".XLS")
				{
					ExcelFileReader rdr = new ExcelFileReader(filePath);
					return rdr.WorksheetNames;
				}
				else if(ext == ".XLSX")
				{
					ExcelFileReaderEx rdr = new ExcelFileReaderEx(filePath);
					return rdr.WorksheetNames;
				}
				else
				{
					return new string[0];
				}
			}
			catch
			{
				return new string[0];
			}
		}

		#endregion

		#region Handling of separator formats

		private static string CSV_SEP = "Comma (,)";
		private static string TXT_SEP = "Tab (\t)";
		private static string AUTO_SEP = "Auto";
		private static string[] ALL_SEP = {CSV_SEP, TXT_SEP, AUTO_SEP};

		/// <summary>
		/// Anything that is not Comma or Tab maps to '\0', including Auto and a null selection.
		/// </summary>
		private static char getSeparatorCharFromString(string str)
		{
			if(str == CSV_SEP)
			{
				return ',';
			}
			else if(str == TXT_SEP)
			{
				return '\t';
			}
			else
			{
				return '\0';
			}
		}

		/// <summary>
		/// Inverse of the mapping above: ',' gives Comma, tab gives Tab, and every other character,
		/// including '\0', gives Auto.
		/// </summary>
		private static string getSeparatorStringFromChar(char ch)
		{
			if(ch == ',')
			{
				return CSV_SEP;
			}
			else if(ch == '\t')
			{
				return TXT_SEP;
			}
			else
			{
				return AUTO_SEP;
			}
		}

		private string getDefaultSeparatorString(string filePath)
		{
			string ext = Path.GetExtension(filePath).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			// Null means no preference. updateSelectOptions then keeps the current choice or falls
			// back to the first entry, Comma; for example, a .prn file with nothing selected gets
			// Comma.
			if(ext == ".CSV")
			{
				return CSV_SEP;
			}
			else if(ext == ".TXT")
			{
				return TXT_SEP;
			}
			else
			{
				return null;
			}
		}

		#endregion

		#region UI Events

		private void txtFilePath_TextChanged(object sender, EventArgs e)
		{
			// Skipped while the ExtDataLink setter is writing the text, because that setter fills
			// the combo itself with the stored sheet or separator.
			if(!EventsEnabled)
			{
				return;
			}

			setFilePath(txtFilePath.Text);
		}

		private void btnChooseFile_Click(object sender, EventArgs e)
		{
			string filePath = chooseFile();
			if(filePath != null)
			{
				setFilePath(filePath);
			}
		}

		#endregion

		#region Change notification

		public event EventHandler Changed;

		private void fireChanged()
		{
			if(Changed != null)
			{
				Changed(this, null);
			}
		}

		#endregion

		#region Preview

		private void  btnPreview_Click(object sender, EventArgs e)
		{
			ExtDataPreview.Preview(ParentForm, ExtDataLink);
		}

		#endregion

		#region Properties

		public string FilePath => txtFilePath.Text;

		public bool IsExcelFile => isExcelFile(FilePath);

		public string SheetOrSeparator => (string) cmbSheetOrSeparator.SelectedItem;

		/// <summary>
		/// A workbook sheet with its own name, such as "Prices", is used directly. A sheet whose
		/// name begins with "Sheet", and any text file, falls back to the file name without its
		/// extension, so "quotes.csv" gives "quotes".
		/// </summary>
		public string SuggestedSymbolName
		{
			get {
				if(IsExcelFile && SheetOrSeparator != null && !SheetOrSeparator.StartsWith("Sheet"))
				{
					return SheetOrSeparator;
				}
				else
				{
					return Path.GetFileNameWithoutExtension(FilePath);
				}
			}
		}

		public ExtDataLink ExtDataLink
		{
			get {
				string filePath = txtFilePath.Text;
				string sheetOrSeparator = (string) cmbSheetOrSeparator.SelectedItem;
				// For a workbook the selected item becomes the sheet name and may be null if no
				// sheets were found. For a text file it is turned into a separator character,
				// where Auto gives '\0'.
				if(isExcelFile(filePath))
				{
					return new ExtDataLink(filePath, sheetOrSeparator);
				}
				else
				{
					return new ExtDataLink(filePath, getSeparatorCharFromString(sheetOrSeparator));
				}
			}
			set {
				// no events because of *.SelectedIndexChanged, *.TextChanged

				disableEvents();

				// This triggers TextChanged, which returns at once because events are disabled at
				// this point.
				txtFilePath.Text = value.FilePath;
				if(value.IsExcelWorksheetLink)
				{
					// The stored sheet name or separator is forced as the selection instead of
					// relying on the previous combo state.
					updateSelectOptions("Sheet", getExcelSheets(value.FilePath), value.SheetName);
				}
				else
				{
					updateSelectOptions("Separator", ALL_SEP, getSeparatorStringFromChar(value.Separator));
				}

				enableEvents();
			}
		}

		#endregion

		public bool ValidateInput()
		{
			// Only an empty path is rejected; whether the file exists is not checked here.
			if(txtFilePath.Text.Length == 0)
			{
				InputValidator.ShowHint("-", 0, "Source file not defined", true, txtFilePath);
				return false;
			}

			return true;
		}
	}
}
