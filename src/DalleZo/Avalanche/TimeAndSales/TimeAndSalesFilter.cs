/*
 * Edits one STimeAndSalesFilterData value. setData copies a filter into the controls, and getData
 * builds the result from them, starting from the stored value, so fields without controls pass
 * through unchanged. Each section's check box enables or disables its own controls. A zero price
 * means no bound and shows as an empty box. SetFormatDef must come before setData for prices to be
 * shown in the symbol's format.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.TimeAndSales
{
	/// <summary>
	/// Edits a Time &amp; Sales row filter: the event types to keep, the smallest size and the
	/// price range. Prices are shown and read in the symbol's price format when one is given.
	/// </summary>
	public class TimeAndSalesFilter : Form
	{
		private CheckBox chkByType;
		private CheckBox chkTrade;
		private CheckBox chkBid;
		private CheckBox chkAsk;
		private CheckBox chkInsert;
		private CheckBox chkCancel;
		private CheckBox chkBySize;
		private NumericUpDown udSize;
		private CheckBox chkByPrice;
		private TextBox txtMinPrice;
		private TextBox txtMaxPrice;
		private Button btnOK;
		private Button btnCancel;
		private FormatDefinition myFormatDef;
		private STimeAndSalesFilterData myData = STimeAndSalesFilterData.CreateDefault();

		public TimeAndSalesFilter()
		{
			InitializeComponent();
		}

		public void SetFormatDef(FormatDefinition formatDef)
		{
			myFormatDef = formatDef;
		}

		public void setData(STimeAndSalesFilterData data)
		{
			myData = data;
			chkByType.Checked = data.FilterByType;
			chkTrade.Checked = data.FilterByTypeTrade;
			chkBid.Checked = data.FilterByTypeBid;
			chkAsk.Checked = data.FilterByTypeAsk;
			chkInsert.Checked = data.FilterByTypeInsert;
			chkCancel.Checked = data.FilterByTypeCancel;
			chkBySize.Checked = data.FilterBySize;
			// The value is clamped into the spin box's range of 0 to int.MaxValue, so a stored -5
			// shows as 0 instead of throwing.
			udSize.Value = Math.Max(udSize.Minimum, Math.Min(udSize.Maximum, data.FilterBySizeValue));
			chkByPrice.Checked = data.FilterByPrice;
			txtMinPrice.Text = formatPrice(data.FilterByPriceMinValue);
			txtMaxPrice.Text = formatPrice(data.FilterByPriceMaxValue);
			updateEnabled();
		}

		/// <summary>
		/// The edited filter; the display mode (ShowAllData) is kept from setData.
		/// </summary>
		public STimeAndSalesFilterData getData()
		{
			STimeAndSalesFilterData data = myData;
			data.FilterByType = chkByType.Checked;
			data.FilterByTypeTrade = chkTrade.Checked;
			data.FilterByTypeBid = chkBid.Checked;
			data.FilterByTypeAsk = chkAsk.Checked;
			data.FilterByTypeInsert = chkInsert.Checked;
			data.FilterByTypeCancel = chkCancel.Checked;
			data.FilterBySize = chkBySize.Checked;
			// The cast cannot overflow because Maximum is int.MaxValue.
			data.FilterBySizeValue = (int)udSize.Value;
			data.FilterByPrice = chkByPrice.Checked;
			data.FilterByPriceMinValue = parsePrice(txtMinPrice.Text);
			data.FilterByPriceMaxValue = parsePrice(txtMaxPrice.Text);
			return data;
		}

		private string formatPrice(double price)
		{
			// Zero shows as an empty box, which parsePrice turns back into 0, so an unset bound
			// round-trips unchanged.
			if (price == 0)
				return "";
			return myFormatDef != null ? myFormatDef.Format(price) : price.ToString();
		}

		/// <summary>
		/// An empty or unreadable price is 0, that is no bound.
		/// </summary>
		private double parsePrice(string text)
		{
			text = text.Trim();
			if (text.Length == 0)
				return 0;
			try
			{
				double value = myFormatDef != null ? (double)myFormatDef.ParsePrice(text) : double.Parse(text);
				// Parse failures and values that Value.IsDefined rejects both give 0: "abc" throws
				// and returns 0, which means no bound.
				return Value.IsDefined(value) ? value : 0;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		private void updateEnabled()
		{
			// The five type boxes follow the Filter by type check box; their checked states are
			// kept while they are disabled.
			chkTrade.Enabled = chkBid.Enabled = chkAsk.Enabled = chkInsert.Enabled = chkCancel.Enabled = chkByType.Checked;
			udSize.Enabled = chkBySize.Checked;
			txtMinPrice.Enabled = txtMaxPrice.Enabled = chkByPrice.Checked;
		}

		private void OnSectionChanged(object sender, EventArgs e)
		{
			updateEnabled();
		}

		/// <summary>
		/// Each check box is added to Controls here, which is why the final AddRange lists only the
		/// other controls.
		/// </summary>
		private CheckBox newCheckBox(string text, int x, int y)
		{
			CheckBox box = new CheckBox();
			box.Text = text;
			box.Location = new Point(x, y);
			box.Size = new Size(120, 20);
			Controls.Add(box);
			return box;
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			chkByType = newCheckBox("Filter by &type", 12, 12);
			chkTrade = newCheckBox("Trades", 32, 36);
			chkBid = newCheckBox("Bids", 32, 58);
			chkAsk = newCheckBox("Asks", 32, 80);
			chkInsert = newCheckBox("Inserts", 160, 36);
			chkCancel = newCheckBox("Cancels", 160, 58);

			chkBySize = newCheckBox("Filter by &size", 12, 112);
			Label sizeLabel = new Label();
			sizeLabel.Text = "Smallest size:";
			sizeLabel.Location = new Point(32, 138);
			sizeLabel.Size = new Size(90, 18);
			udSize = new NumericUpDown();
			udSize.Location = new Point(126, 136);
			udSize.Size = new Size(90, 20);
			udSize.Maximum = int.MaxValue;

			chkByPrice = newCheckBox("Filter by &price", 12, 170);
			Label minLabel = new Label();
			minLabel.Text = "Minimum:";
			minLabel.Location = new Point(32, 196);
			minLabel.Size = new Size(90, 18);
			txtMinPrice = new TextBox();
			txtMinPrice.Location = new Point(126, 194);
			txtMinPrice.Size = new Size(90, 20);
			Label maxLabel = new Label();
			maxLabel.Text = "Maximum:";
			maxLabel.Location = new Point(32, 222);
			maxLabel.Size = new Size(90, 18);
			txtMaxPrice = new TextBox();
			txtMaxPrice.Location = new Point(126, 220);
			txtMaxPrice.Size = new Size(90, 20);

			btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(104, 256);
			btnOK.Size = new Size(75, 24);
			btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(185, 256);
			btnCancel.Size = new Size(75, 24);

			Controls.AddRange(new Control[] { sizeLabel, udSize, minLabel, txtMinPrice, maxLabel, txtMaxPrice, btnOK, btnCancel });
			chkByType.CheckedChanged += new EventHandler(OnSectionChanged);
			chkBySize.CheckedChanged += new EventHandler(OnSectionChanged);
			chkByPrice.CheckedChanged += new EventHandler(OnSectionChanged);

			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new Size(272, 292);
			Font = new Font("Tahoma", 8.25F);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Time & Sales Filter";
			ResumeLayout(false);
		}
	}
}
