using System;
using System.Drawing;
using System.Windows.Forms;
using UtilityLibrary.Old;

namespace DalleZo.Avalanche.HistoricData
{
	/// <summary>
	/// Display settings of the data table: text font, cell colours and grid lines. The export and
	/// copy defaults have no controls here; setData keeps them and getData hands them back
	/// unchanged.
	/// </summary>
	public class HistoricDataProperties : Form
	{
		private FontPickerControl myFontPicker;
		private EnhancedColorPicker myTextColorPicker;
		private EnhancedColorPicker myBackgroundColorPicker;
		private CheckBox myHGridLinesCheckBox;
		private CheckBox myVGridLinesCheckBox;
		private EnhancedColorPicker myGridLinesColorPicker;
		private Button myOKButton;
		private Button myCancelButton;
		/// <summary>
		/// Public so the owning window can apply the settings without closing the dialog. It sits
		/// directly on the form, so its Parent is this dialog.
		/// </summary>
		public Button btnApply;

		private SHistoricDataProps myData = SHistoricDataProps.CreateDefault();

		public HistoricDataProperties()
		{
			InitializeComponent();
		}

		public void setData(SHistoricDataProps data)
		{
			myData = data.Clone();
			myFontPicker.SelectedFont = data.TextFont;
			myTextColorPicker.Color = data.CellTextColor;
			myBackgroundColorPicker.Color = data.CellBackground;
			myHGridLinesCheckBox.Checked = data.HGridLines;
			myVGridLinesCheckBox.Checked = data.VGridLines;
			myGridLinesColorPicker.Color = data.GridLinesColor;
		}

		/// <summary>
		/// Builds a fresh settings struct on each call from the controls and the kept export and
		/// copy defaults.
		/// </summary>
		public SHistoricDataProps getData()
		{
			SHistoricDataProps data = myData.Clone();
			data.TextFont = myFontPicker.SelectedFont;
			data.CellTextColor = myTextColorPicker.Color;
			data.CellBackground = myBackgroundColorPicker.Color;
			data.HGridLines = myHGridLinesCheckBox.Checked;
			data.VGridLines = myVGridLinesCheckBox.Checked;
			data.GridLinesColor = myGridLinesColorPicker.Color;
			return data;
		}

		private void InitializeComponent()
		{
			GroupBox textGroup = NewGroup("Text", 8, 60);
			myFontPicker = new FontPickerControl();
			myFontPicker.Location = new Point(8, 20);
			myFontPicker.Size = new Size(300, 28);
			textGroup.Controls.Add(myFontPicker);

			GroupBox cellGroup = NewGroup("Cells", 76, 76);
			myTextColorPicker = NewColorPicker(cellGroup, "Text color:", 20);
			myBackgroundColorPicker = NewColorPicker(cellGroup, "Background:", 46);

			GroupBox gridGroup = NewGroup("Grid lines", 160, 100);
			myHGridLinesCheckBox = NewCheckBox(gridGroup, "Horizontal", 20);
			myVGridLinesCheckBox = NewCheckBox(gridGroup, "Vertical", 44);
			myGridLinesColorPicker = NewColorPicker(gridGroup, "Color:", 70);

			myOKButton = NewButton("OK", 80, 272);
			myOKButton.Click += new EventHandler(OnOK);
			myCancelButton = NewButton("Cancel", 164, 272);
			myCancelButton.DialogResult = DialogResult.Cancel;
			btnApply = NewButton("Apply", 248, 272);

			SuspendLayout();
			Controls.AddRange(new Control[] { textGroup, cellGroup, gridGroup, myOKButton, myCancelButton, btnApply });
			AcceptButton = myOKButton;
			CancelButton = myCancelButton;
			ClientSize = new Size(332, 308);
			Font = new Font("Tahoma", 8.25F);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Data Table Display Settings";
			ResumeLayout(false);
		}

		private static GroupBox NewGroup(string text, int y, int height)
		{
			GroupBox group = new GroupBox();
			group.Text = text;
			group.Location = new Point(8, y);
			group.Size = new Size(316, height);
			return group;
		}

		private static EnhancedColorPicker NewColorPicker(GroupBox group, string text, int y)
		{
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(8, y + 2);
			label.Size = new Size(90, 18);
			EnhancedColorPicker picker = new EnhancedColorPicker();
			picker.Location = new Point(104, y);
			picker.Size = new Size(100, 20);
			group.Controls.Add(label);
			group.Controls.Add(picker);
			return picker;
		}

		private static CheckBox NewCheckBox(GroupBox group, string text, int y)
		{
			CheckBox box = new CheckBox();
			box.Text = text;
			box.Location = new Point(8, y);
			box.Size = new Size(120, 20);
			group.Controls.Add(box);
			return box;
		}

		private static Button NewButton(string text, int x, int y)
		{
			Button button = new Button();
			button.Text = text;
			button.Location = new Point(x, y);
			button.Size = new Size(76, 24);
			return button;
		}

		/// <summary>
		/// Text the same colour as its background is allowed only when the user confirms it.
		/// </summary>
		private bool VerifyDialogData()
		{
			SHistoricDataProps data = getData();
			if (data.CheckColors())
				return true;
			return DalleZo.Utility.InputBox.Confirm(data.WarningText + "\nDo you want to keep these settings?", "");
		}

		private void OnOK(object sender, EventArgs e)
		{
			if (VerifyDialogData())
				DialogResult = DialogResult.OK;
		}
	}
}
