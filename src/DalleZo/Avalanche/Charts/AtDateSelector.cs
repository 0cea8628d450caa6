/*
 * Lets the user build an ordered list of dates and exposes it through AtDates. Each date is either
 * absolute or relative: absolute is a calendar day, or DateTime.MaxValue for the Real Time entry;
 * relative is a unit 'D', 'W' or 'M' with an offset. The click handlers add, replace, move or sort
 * ExpDateHolder items in DatesList. UpdateControls then recomputes which buttons are usable from
 * the list, the selection and the Relative editor, so duplicate or impossible steps stay disabled.
 * Selecting an item copies its value back into the editors, and absolute dates can be retyped in
 * an overlay box while the host's default buttons are suspended.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AvalancheResources;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.Charts
{
	public class AtDateSelector : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox DatesGroup;
		private System.Windows.Forms.Button TodayButton;
		private System.Windows.Forms.Button ChangeButton;
		private System.Windows.Forms.Button MonthButton;
		private System.Windows.Forms.Button WeekButton;
		private System.Windows.Forms.Button DayButton;
		private System.Windows.Forms.Button AddButton;
		private System.Windows.Forms.Button DeleteButton;
		private System.Windows.Forms.Button RealTimeButton;
		private System.Windows.Forms.ListBox DatesList;
		private System.Windows.Forms.DateTimePicker DatePicker;
		private System.Windows.Forms.TextBox InPlaceEditBox;
		private System.Windows.Forms.Button MonthForwardButton;
		private System.Windows.Forms.Button WeekForwardButton;
		private System.Windows.Forms.Button DayForwardButton;
		private System.Windows.Forms.Button MoveDnButton;
		private System.Windows.Forms.Button MoveUpButton;
		private System.Windows.Forms.Button SortAscButton;
		private System.Windows.Forms.Button SortDescButton;
		private System.Windows.Forms.CheckBox RelativeCheckBox;
		private System.Windows.Forms.NumericUpDown OffsetNumeric;
		private System.Windows.Forms.ComboBox UnitComboBox;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// OffsetNumeric and UnitComboBox share the DatePicker's row and are shown instead of it in
		/// Relative mode. Selecting index 0 matters because UpdateControls and AddButton_Click
		/// dereference UnitComboBox.SelectedItem without a null check.
		/// </summary>
		public AtDateSelector()
		{
			InitializeComponent();

			OffsetNumeric.Top = DatePicker.Top;
			UnitComboBox.Top  = DatePicker.Top;
			UnitComboBox.SelectedIndex = 0;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Must be assigned before the Change editor is used, since ChangeButton_Click and
		/// InPlaceEditBox_Leave call it unconditionally.
		/// </summary>
		private DefaultButtonsSuspenderResumer myDefaultButtonsSuspenderResumer;
		public DefaultButtonsSuspenderResumer DefaultButtonsSuspenderResumer {
			set { myDefaultButtonsSuspenderResumer = value; }
		}

		/// <summary>
		/// Called after every edit and from editor change events, so the button states always match
		/// the current list and selection.
		/// </summary>
		public void UpdateControls() {
			bool isRelative = RelativeCheckBox.Checked;

			DatePicker.Visible    = !isRelative;
			OffsetNumeric.Visible = isRelative;
			UnitComboBox.Visible  = isRelative;

			// The unit is the first letter of the combo text ("Week(s)" gives 'W'), and the offset
			// is stored negated: a numeric value of -3 becomes offset 3.
			AtDate dateToAdd = isRelative ? 
				new RelativeAtDate(UnitComboBox.SelectedItem.ToString().ToCharArray()[0], -(int)OffsetNumeric.Value) :
				new AbsoluteAtDate(DatePicker.Value.Date);

			AtDate todayToAdd = isRelative ?
				new RelativeAtDate('D', 0) :
				new AbsoluteAtDate(DateTime.Now.Date);

			// Add and Today are disabled when an equal AtDate is already listed, so their click
			// handlers need no duplicate check.
			AddButton.Enabled      = !HasAtDateAlready(dateToAdd);
			RealTimeButton.Enabled = !HasRealTimeAlready();
			TodayButton.Enabled    = !HasAtDateAlready(todayToAdd);

			bool itemSelected         = DatesList.SelectedIndex != -1;
			DeleteButton.Enabled      = itemSelected;

			ExpDateHolder edh = DatesList.SelectedItem as ExpDateHolder;
			bool selIsRelative  = itemSelected && edh.AtDate.IsRelative;
			bool selIsAbsolute  = itemSelected && edh.AtDate.IsAbsolute;

			// The Real Time entry is DateTime.MaxValue; stepping or editing it is blocked because
			// adding a day or a month to MaxValue throws ArgumentOutOfRangeException.
			bool selDoesntBreak = itemSelected && 
				(!edh.AtDate.IsAbsolute || !edh.AtDate.DateTime.Equals(DateTime.MaxValue));

			if (selIsAbsolute)
			{
				DayButton.Enabled   = selDoesntBreak;
				WeekButton.Enabled  = selDoesntBreak;
				MonthButton.Enabled = selDoesntBreak;

				DayForwardButton.Enabled   = selDoesntBreak;
				WeekForwardButton.Enabled  = selDoesntBreak;
				MonthForwardButton.Enabled = selDoesntBreak;
			}
			else if (selIsRelative)
			{
				RelativeAtDate rad = (RelativeAtDate) edh.AtDate;
				// Back steps raise the offset by one and use the button's own unit, so a zero
				// offset can step back in any unit. For example, ('D', 0) with "< Week" gives
				// ('W', 1). A non-zero offset steps only in its own unit while the next value
				// stays within OffsetNumeric's range.
				DayButton.Enabled   = rad.Offset == 0 || rad.Unit == 'D' && (-rad.Offset) > OffsetNumeric.Minimum;
				WeekButton.Enabled  = rad.Offset == 0 || rad.Unit == 'W' && (-rad.Offset) > OffsetNumeric.Minimum;
				MonthButton.Enabled = rad.Offset == 0 || rad.Unit == 'M' && (-rad.Offset) > OffsetNumeric.Minimum;

				// Forward steps lower the offset by one and are allowed only in the item's own
				// unit while -Offset is below OffsetNumeric.Maximum.
				DayForwardButton.Enabled   = rad.Unit == 'D' && (-rad.Offset) < OffsetNumeric.Maximum;
				WeekForwardButton.Enabled  = rad.Unit == 'W' && (-rad.Offset) < OffsetNumeric.Maximum;
				MonthForwardButton.Enabled = rad.Unit == 'M' && (-rad.Offset) < OffsetNumeric.Maximum;
			}
			else
			{
				DayButton.Enabled   = false;
				WeekButton.Enabled  = false;
				MonthButton.Enabled = false;

				DayForwardButton.Enabled   = false;
				WeekForwardButton.Enabled  = false;
				MonthForwardButton.Enabled = false;
			}

			// Only ordinary absolute dates can be retyped, because the in-place editor parses
			// plain DateTime text.
			ChangeButton.Enabled       = selIsAbsolute && selDoesntBreak;

			bool manyItems      = DatesList.Items.Count > 1;
			bool selAndManyItem = itemSelected && manyItems;

			// Move Up needs a row above the selection and Move Down a row below it; the handlers
			// index those neighbours without checking.
			MoveUpButton.Enabled       = selAndManyItem && DatesList.SelectedIndex > 0;
			MoveDnButton.Enabled       = selAndManyItem && DatesList.SelectedIndex < DatesList.Items.Count - 1;
			SortAscButton.Enabled      = manyItems;
			SortDescButton.Enabled     = manyItems;
		}

		private void UpdateControls(object sender, System.EventArgs e)
		{
			UpdateControls();
		}

		/// <summary>
		/// Matches only absolute entries, so a relative item that resolves to the same day does not
		/// count as a duplicate here.
		/// </summary>
		private bool HasDateAlready(DateTime dt)
		{
			foreach (ExpDateHolder istdh in DatesList.Items){
				AtDate atd = istdh.AtDate;
				if (atd.IsAbsolute && atd.DateTime.Equals(dt))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Compares whole AtDate values through AtDate.Equals, which covers both relative and
		/// absolute items.
		/// </summary>
		private bool HasAtDateAlready(AtDate atd)
		{
			foreach (ExpDateHolder istdh in DatesList.Items)
				if (istdh.AtDate.Equals(atd))
					return true;
			return false;
		}

		private bool HasRealTimeAlready()
		{
			return HasDateAlready(DateTime.MaxValue);
		}

		/// <summary>
		/// The only rule enforced is that at least one date is listed; on failure the list gets an
		/// error popup and the focus.
		/// </summary>
		public bool IsValid()
		{
			if (DatesList.Items.Count == 0)
			{
				ReportError("No dates selected", DatesList);
				DatesList.Focus();
				return false;
			}

			return true;
		}

		private void ReportError(string error, Control c)
		{
			SimplifiedExceptionNotification notify = new SimplifiedExceptionNotification(error,
				AvalancheImages.Stop);
			// Places the notification just under the control and as wide as it, using coordinates
			// in c.Parent, so c must already have a parent.
			notify.Show(c.Left, c.Bottom - 1, c.Width, c.Parent);
		}

		/// <summary>
		/// Resets the picker to today but leaves the Relative mode and offset as they are.
		/// </summary>
		public void ClearSettings()
		{
			DatesList.Items.Clear();
			DatePicker.Value = DateTime.Today.Date;
		}

		/// <summary>
		/// The getter returns a new array in list order, so changing it does not change the list.
		/// </summary>
		public AtDate[] AtDates
		{
			get{
				AtDate[] ret = new AtDate[DatesList.Items.Count];
				for (int i = 0; i < DatesList.Items.Count; i++)
				{
					ExpDateHolder edh = (ExpDateHolder) DatesList.Items[i];
					ret[i] = edh.AtDate;
				}
				return ret;
			}
			// Replaces the whole list and wraps each value in a new holder; a null array throws
			// when enumerated.
			set{
				DatesList.Items.Clear();
				foreach (AtDate anAtDate in value)
					DatesList.Items.Add(new ExpDateHolder(anAtDate));
			}
		}
		
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.DatesGroup = new System.Windows.Forms.GroupBox();
			this.UnitComboBox = new System.Windows.Forms.ComboBox();
			this.OffsetNumeric = new System.Windows.Forms.NumericUpDown();
			this.RelativeCheckBox = new System.Windows.Forms.CheckBox();
			this.SortAscButton = new System.Windows.Forms.Button();
			this.SortDescButton = new System.Windows.Forms.Button();
			this.MoveDnButton = new System.Windows.Forms.Button();
			this.MoveUpButton = new System.Windows.Forms.Button();
			this.MonthForwardButton = new System.Windows.Forms.Button();
			this.WeekForwardButton = new System.Windows.Forms.Button();
			this.DayForwardButton = new System.Windows.Forms.Button();
			this.InPlaceEditBox = new System.Windows.Forms.TextBox();
			this.TodayButton = new System.Windows.Forms.Button();
			this.ChangeButton = new System.Windows.Forms.Button();
			this.MonthButton = new System.Windows.Forms.Button();
			this.WeekButton = new System.Windows.Forms.Button();
			this.DayButton = new System.Windows.Forms.Button();
			this.AddButton = new System.Windows.Forms.Button();
			this.DeleteButton = new System.Windows.Forms.Button();
			this.RealTimeButton = new System.Windows.Forms.Button();
			this.DatesList = new System.Windows.Forms.ListBox();
			this.DatePicker = new System.Windows.Forms.DateTimePicker();
			this.DatesGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.OffsetNumeric)).BeginInit();
			this.SuspendLayout();
			// 
			// DatesGroup
			// 
			this.DatesGroup.Controls.Add(this.UnitComboBox);
			this.DatesGroup.Controls.Add(this.OffsetNumeric);
			this.DatesGroup.Controls.Add(this.RelativeCheckBox);
			this.DatesGroup.Controls.Add(this.SortAscButton);
			this.DatesGroup.Controls.Add(this.SortDescButton);
			this.DatesGroup.Controls.Add(this.MoveDnButton);
			this.DatesGroup.Controls.Add(this.MoveUpButton);
			this.DatesGroup.Controls.Add(this.MonthForwardButton);
			this.DatesGroup.Controls.Add(this.WeekForwardButton);
			this.DatesGroup.Controls.Add(this.DayForwardButton);
			this.DatesGroup.Controls.Add(this.InPlaceEditBox);
			this.DatesGroup.Controls.Add(this.TodayButton);
			this.DatesGroup.Controls.Add(this.ChangeButton);
			this.DatesGroup.Controls.Add(this.MonthButton);
			this.DatesGroup.Controls.Add(this.WeekButton);
			this.DatesGroup.Controls.Add(this.DayButton);
			this.DatesGroup.Controls.Add(this.AddButton);
			this.DatesGroup.Controls.Add(this.DeleteButton);
			this.DatesGroup.Controls.Add(this.RealTimeButton);
			this.DatesGroup.Controls.Add(this.DatesList);
			this.DatesGroup.Controls.Add(this.DatePicker);
			this.DatesGroup.Location = new System.Drawing.Point(0, 0);
			this.DatesGroup.Name = "DatesGroup";
			this.DatesGroup.Size = new System.Drawing.Size(384, 312);
			this.DatesGroup.TabIndex = 31;
			this.DatesGroup.TabStop = false;
			this.DatesGroup.Text = "Dates";
			// 
			// UnitComboBox
			// 
			this.UnitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.UnitComboBox.Items.AddRange(new object[] {
															  "Day(s)",
															  "Week(s)",
															  "Month(s)"});
			this.UnitComboBox.Location = new System.Drawing.Point(96, 56);
			this.UnitComboBox.Name = "UnitComboBox";
			this.UnitComboBox.Size = new System.Drawing.Size(112, 21);
			this.UnitComboBox.TabIndex = 33;
			this.UnitComboBox.SelectedIndexChanged += new System.EventHandler(this.UpdateControls);
			// 
			// OffsetNumeric
			// 
			this.OffsetNumeric.Location = new System.Drawing.Point(16, 56);
			this.OffsetNumeric.Maximum = new System.Decimal(new int[] {
																		  0,
																		  0,
																		  0,
																		  0});
			this.OffsetNumeric.Minimum = new System.Decimal(new int[] {
																		  48,
																		  0,
																		  0,
																		  -2147483648});
			this.OffsetNumeric.Name = "OffsetNumeric";
			this.OffsetNumeric.Size = new System.Drawing.Size(80, 20);
			this.OffsetNumeric.TabIndex = 32;
			this.OffsetNumeric.ValueChanged += new System.EventHandler(this.UpdateControls);
			// 
			// RelativeCheckBox
			// 
			this.RelativeCheckBox.Location = new System.Drawing.Point(304, 36);
			this.RelativeCheckBox.Name = "RelativeCheckBox";
			this.RelativeCheckBox.Size = new System.Drawing.Size(64, 15);
			this.RelativeCheckBox.TabIndex = 42;
			this.RelativeCheckBox.Text = "Relative";
			this.RelativeCheckBox.CheckedChanged += new System.EventHandler(this.UpdateControls);
			// 
			// SortAscButton
			// 
			this.SortAscButton.Location = new System.Drawing.Point(296, 237);
			this.SortAscButton.Name = "SortAscButton";
			this.SortAscButton.TabIndex = 56;
			this.SortAscButton.Text = "Sort Asc.";
			this.SortAscButton.Click += new System.EventHandler(this.SortAscButton_Click);
			// 
			// SortDescButton
			// 
			this.SortDescButton.Location = new System.Drawing.Point(296, 270);
			this.SortDescButton.Name = "SortDescButton";
			this.SortDescButton.TabIndex = 57;
			this.SortDescButton.Text = "Sort Desc.";
			this.SortDescButton.Click += new System.EventHandler(this.SortDescButton_Click);
			// 
			// MoveDnButton
			// 
			this.MoveDnButton.Location = new System.Drawing.Point(296, 104);
			this.MoveDnButton.Name = "MoveDnButton";
			this.MoveDnButton.TabIndex = 52;
			this.MoveDnButton.Text = "Move Down";
			this.MoveDnButton.Click += new System.EventHandler(this.MoveDnButton_Click);
			// 
			// MoveUpButton
			// 
			this.MoveUpButton.Location = new System.Drawing.Point(296, 72);
			this.MoveUpButton.Name = "MoveUpButton";
			this.MoveUpButton.TabIndex = 51;
			this.MoveUpButton.Text = "Move Up";
			this.MoveUpButton.Click += new System.EventHandler(this.MoveUpButton_Click);
			// 
			// MonthForwardButton
			// 
			this.MonthForwardButton.Location = new System.Drawing.Point(296, 204);
			this.MonthForwardButton.Name = "MonthForwardButton";
			this.MonthForwardButton.TabIndex = 55;
			this.MonthForwardButton.Text = "Month >";
			this.MonthForwardButton.Click += new System.EventHandler(this.MonthButton_Click);
			// 
			// WeekForwardButton
			// 
			this.WeekForwardButton.Location = new System.Drawing.Point(296, 171);
			this.WeekForwardButton.Name = "WeekForwardButton";
			this.WeekForwardButton.TabIndex = 54;
			this.WeekForwardButton.Text = "Week >";
			this.WeekForwardButton.Click += new System.EventHandler(this.WeekButton_Click);
			// 
			// DayForwardButton
			// 
			this.DayForwardButton.Location = new System.Drawing.Point(296, 138);
			this.DayForwardButton.Name = "DayForwardButton";
			this.DayForwardButton.TabIndex = 53;
			this.DayForwardButton.Text = "Day >";
			this.DayForwardButton.Click += new System.EventHandler(this.DayButton_Click);
			// 
			// InPlaceEditBox
			// 
			this.InPlaceEditBox.Location = new System.Drawing.Point(80, 16);
			this.InPlaceEditBox.Name = "InPlaceEditBox";
			this.InPlaceEditBox.TabIndex = 67;
			this.InPlaceEditBox.Text = "";
			this.InPlaceEditBox.Visible = false;
			this.InPlaceEditBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InPlaceEditBox_KeyPress);
			this.InPlaceEditBox.Leave += new System.EventHandler(this.InPlaceEditBox_Leave);
			// 
			// TodayButton
			// 
			this.TodayButton.Location = new System.Drawing.Point(216, 105);
			this.TodayButton.Name = "TodayButton";
			this.TodayButton.TabIndex = 45;
			this.TodayButton.Text = "Today";
			this.TodayButton.Click += new System.EventHandler(this.TodayButton_Click);
			// 
			// ChangeButton
			// 
			this.ChangeButton.Location = new System.Drawing.Point(216, 237);
			this.ChangeButton.Name = "ChangeButton";
			this.ChangeButton.TabIndex = 49;
			this.ChangeButton.Text = "Change";
			this.ChangeButton.Click += new System.EventHandler(this.ChangeButton_Click);
			// 
			// MonthButton
			// 
			this.MonthButton.Location = new System.Drawing.Point(216, 204);
			this.MonthButton.Name = "MonthButton";
			this.MonthButton.TabIndex = 48;
			this.MonthButton.Text = "< Month";
			this.MonthButton.Click += new System.EventHandler(this.MonthButton_Click);
			// 
			// WeekButton
			// 
			this.WeekButton.Location = new System.Drawing.Point(216, 171);
			this.WeekButton.Name = "WeekButton";
			this.WeekButton.TabIndex = 47;
			this.WeekButton.Text = "< Week";
			this.WeekButton.Click += new System.EventHandler(this.WeekButton_Click);
			// 
			// DayButton
			// 
			this.DayButton.Location = new System.Drawing.Point(216, 138);
			this.DayButton.Name = "DayButton";
			this.DayButton.TabIndex = 46;
			this.DayButton.Text = "< Day";
			this.DayButton.Click += new System.EventHandler(this.DayButton_Click);
			// 
			// AddButton
			// 
			this.AddButton.Location = new System.Drawing.Point(216, 32);
			this.AddButton.Name = "AddButton";
			this.AddButton.TabIndex = 41;
			this.AddButton.Text = "Add";
			this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
			// 
			// DeleteButton
			// 
			this.DeleteButton.Location = new System.Drawing.Point(216, 270);
			this.DeleteButton.Name = "DeleteButton";
			this.DeleteButton.TabIndex = 50;
			this.DeleteButton.Text = "Delete";
			this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
			// 
			// RealTimeButton
			// 
			this.RealTimeButton.Location = new System.Drawing.Point(216, 72);
			this.RealTimeButton.Name = "RealTimeButton";
			this.RealTimeButton.TabIndex = 44;
			this.RealTimeButton.Text = "Real Time";
			this.RealTimeButton.Click += new System.EventHandler(this.RealTimeButton_Click);
			// 
			// DatesList
			// 
			this.DatesList.Location = new System.Drawing.Point(16, 72);
			this.DatesList.Name = "DatesList";
			this.DatesList.Size = new System.Drawing.Size(192, 225);
			this.DatesList.TabIndex = 43;
			this.DatesList.DoubleClick += new System.EventHandler(this.DatesList_DoubleClick);
			this.DatesList.SelectedIndexChanged += new System.EventHandler(this.DatesList_SelectedIndexChanged);
			// 
			// DatePicker
			// 
			this.DatePicker.Location = new System.Drawing.Point(16, 32);
			this.DatePicker.MaxDate = new System.DateTime(2999, 12, 31, 0, 0, 0, 0);
			this.DatePicker.MinDate = new System.DateTime(1901, 1, 1, 0, 0, 0, 0);
			this.DatePicker.Name = "DatePicker";
			this.DatePicker.Size = new System.Drawing.Size(192, 20);
			this.DatePicker.TabIndex = 31;
			this.DatePicker.ValueChanged += new System.EventHandler(this.UpdateControls);
			// 
			// AtDateSelector
			// 
			this.Controls.Add(this.DatesGroup);
			this.Name = "AtDateSelector";
			this.Size = new System.Drawing.Size(384, 312);
			this.DatesGroup.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.OffsetNumeric)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Copies the selected value back into the editors: an absolute date goes to the picker,
		/// and a relative one sets the picker to its resolved date, the offset to -Offset and the
		/// matching unit index. The Real Time entry leaves the editors unchanged.
		/// </summary>
		private void DatesList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (DatesList.SelectedItem is ExpDateHolder)
			{
				AtDate atd = ((ExpDateHolder) DatesList.SelectedItem).AtDate;
				if (atd.IsAbsolute && !atd.DateTime.Equals(DateTime.MaxValue))
					DatePicker.Value = atd.DateTime;
				else if (atd.IsRelative) {
					RelativeAtDate rd = ((RelativeAtDate)atd);
					DatePicker.Value = atd.GetDateTime(DateTime.Now);
					OffsetNumeric.Value = -rd.Offset;
					switch (rd.Unit){
						case 'D': UnitComboBox.SelectedIndex = 0; break;
						case 'W': UnitComboBox.SelectedIndex = 1; break;
						case 'M': UnitComboBox.SelectedIndex = 2; break;
					}
				}
			}

			// Runs even when nothing is selected, so a cleared selection also disables the item
			// buttons.
			UpdateControls();
		}

		/// <summary>
		/// The duplicate check lives in UpdateControls, which disables Add whenever this value is
		/// already listed.
		/// </summary>
		private void AddButton_Click(object sender, System.EventArgs e)
		{
			bool isRelative = RelativeCheckBox.Checked;
			char unit = UnitComboBox.SelectedItem.ToString().ToCharArray()[0];
			AtDate atdToAdd = isRelative ?
				new RelativeAtDate(unit, -(int)OffsetNumeric.Value) :
				new AbsoluteAtDate(DatePicker.Value.Date);

			// Selecting the new row raises SelectedIndexChanged, which syncs the editors and
			// refreshes the buttons.
			int idx = DatesList.Items.Add(new ExpDateHolder(atdToAdd));
			DatesList.SelectedIndex = idx;
		}

		/// <summary>
		/// Only reachable while no MaxValue entry exists, because HasRealTimeAlready disables the
		/// button.
		/// </summary>
		private void RealTimeButton_Click(object sender, System.EventArgs e)
		{
			int idx = DatesList.Items.Add(new ExpDateHolder(
				new AbsoluteAtDate(DateTime.MaxValue)));
			DatesList.SelectedIndex = idx;
		}

		/// <summary>
		/// In Relative mode "today" is a zero day offset rather than the current calendar date.
		/// </summary>
		private void TodayButton_Click(object sender, System.EventArgs e)
		{
			bool isRelative = RelativeCheckBox.Checked;

			AtDate todayToAdd = isRelative ?
				new RelativeAtDate('D', 0) :
				new AbsoluteAtDate(DateTime.Now.Date);

			int idx = DatesList.Items.Add(new ExpDateHolder(todayToAdd));
			DatesList.SelectedIndex = idx;
		}

		private delegate DateTime IncrDate(DateTime dt);

		/// <summary>
		/// Day and week steps add a fixed number of days.
		/// </summary>
		private DateTime DayBack(DateTime dt)     { return dt.Add(TimeSpan.FromDays(-1)); }
		private DateTime DayForward(DateTime dt)     { return dt.Add(TimeSpan.FromDays( 1)); }
		private DateTime WeekBack(DateTime dt)    { return dt.Add(TimeSpan.FromDays(-7)); }
		private DateTime WeekForward(DateTime dt)    { return dt.Add(TimeSpan.FromDays( 7)); }
		/// <summary>
		/// Month steps use AddMonths, which keeps the day but clamps to the shorter month: 31 March
		/// minus one month is the last day of February.
		/// </summary>
		private DateTime MonthBack(DateTime dt)   { return dt.AddMonths(-1); }
		private DateTime MonthForward(DateTime dt)   { return dt.AddMonths(1); }

		/// <summary>
		/// Adds a stepped copy of the selected item as a new row rather than changing the selected
		/// item. `unit` replaces a relative item's unit, and `forward` chooses which delegate
		/// shifts an absolute date.
		/// </summary>
		private void ProcessDWMForwardOrBackButtonPress(char unit, bool forward, IncrDate backIncrDate, IncrDate forwardIncrDate)
		{
			ExpDateHolder edh = (ExpDateHolder) DatesList.SelectedItem;
			AtDate atd = edh.AtDate;

			AtDate newAtd;
			if (atd.IsRelative)
			{
				RelativeAtDate rad = (RelativeAtDate) atd;
				// Offsets count backward, so "forward" subtracts one: ('D', 2) becomes ('D', 1)
				// and "< Day" makes it ('D', 3).
				int newOffset = rad.Offset + (forward ? -1 : 1);
				if (newOffset < 0){
					ReportError("Illegal offset " + newOffset, DatesList);
				}
				newAtd = new RelativeAtDate(unit, newOffset);
			}
			else
			{
				DateTime dt = atd.DateTime;
				DateTime newDT = forward ? forwardIncrDate(dt) : backIncrDate(dt);
				newAtd = new AbsoluteAtDate(newDT);
			}

			// A step that lands on a listed value only reports the clash and adds nothing.
			if (HasAtDateAlready(newAtd))
				ReportError(new ExpDateHolder(newAtd).ToString() + " already in list", DatesList);
			else
			{
				int index = DatesList.Items.Add(new ExpDateHolder(newAtd));
				DatesList.SelectedIndex = index;
			}
		}

		private void DayButton_Click(object sender, System.EventArgs e)
		{
			ProcessDWMForwardOrBackButtonPress('D', sender == DayForwardButton, DayBack, DayForward);
		}

		private void WeekButton_Click(object sender, System.EventArgs e)
		{
			ProcessDWMForwardOrBackButtonPress('W', sender == WeekForwardButton, WeekBack, WeekForward);
		}

		private void MonthButton_Click(object sender, System.EventArgs e)
		{
			ProcessDWMForwardOrBackButtonPress('M', sender == MonthForwardButton, MonthBack, MonthForward);
		}

		/// <summary>
		/// Lays a text box over the selected row so the date can be retyped in place.
		/// </summary>
		private void ChangeButton_Click(object sender, System.EventArgs e)
		{
			string dateToEdit = DatesList.SelectedItem.ToString();
			Rectangle strRect = DatesList.GetItemRectangle(DatesList.SelectedIndex);
			// Suspended so that Enter reaches InPlaceEditBox_KeyPress; InPlaceEditBox_Leave
			// resumes the default buttons.
			myDefaultButtonsSuspenderResumer.SuspendDefaultButtons();
			// GetItemRectangle is relative to the list, so the list and group offsets are added to
			// position the box in this control's coordinates.
			InPlaceEditBox.Location = new Point(strRect.X + DatesList.Left + DatesGroup.Left + 1,
				strRect.Y + DatesList.Top + DatesGroup.Top - 1);
			InPlaceEditBox.Size = new Size(strRect.Width, strRect.Height);
			InPlaceEditBox.Text = dateToEdit;
			InPlaceEditBox.SelectAll();
			InPlaceEditBox.Show();
			InPlaceEditBox.Focus();
		}

		/// <summary>
		/// Refreshes the buttons afterwards because the removed row was the selection.
		/// </summary>
		private void DeleteButton_Click(object sender, System.EventArgs e)
		{
			int index = DatesList.SelectedIndex;
			DatesList.Items.RemoveAt(index);
			UpdateControls();
		}

		/// <summary>
		/// Enter commits and Esc cancels. Both move focus to ChangeButton, which raises Leave so
		/// the box is hidden and the default buttons are restored.
		/// </summary>
		private void InPlaceEditBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				try{
					DateTime dtNew = DateTime.Parse(InPlaceEditBox.Text);
					// An unchanged date just closes the editor; any other date must not already
					// appear among the absolute entries.
					if (dtNew.Equals(((ExpDateHolder) DatesList.SelectedItem).AtDate.DateTime))
						ChangeButton.Focus();
					else if (HasDateAlready(dtNew))
						ReportError(dtNew.ToShortDateString() + " already in list", InPlaceEditBox);
					else
					{
						ExpDateHolder edh = new ExpDateHolder(new AbsoluteAtDate(dtNew));
						// Replacing by index keeps the row's position in the list.
						DatesList.Items[DatesList.SelectedIndex] = edh;
						ChangeButton.Focus();
					}
				}

				catch(Exception)
				{
					// DateTime.Parse throws on unparsable text; the box stays open so the user can
					// correct it.
					ReportError("Invalid date", InPlaceEditBox);
				}
				finally
				{
					// Marked handled in every Enter path so the key does not reach the text box or
					// the form.
					e.Handled = true;
				}
			}
			else if (e.KeyChar == 27)
			{
				// Esc (character 27) closes without saving.
				ChangeButton.Focus();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Hides the box on any focus loss, not only Enter or Esc, and an edit that was not
		/// committed with Enter is dropped.
		/// </summary>
		private void InPlaceEditBox_Leave(object sender, System.EventArgs e)
		{
			myDefaultButtonsSuspenderResumer.ResumeDefaultButtons();
			InPlaceEditBox.Hide();
		}

		/// <summary>
		/// Swaps the selected row with the one above and keeps it selected; it relies on
		/// UpdateControls having disabled this button at index 0.
		/// </summary>
		private void MoveUpButton_Click(object sender, System.EventArgs e)
		{
			int index = DatesList.SelectedIndex;
			ExpDateHolder selEdh = (ExpDateHolder) DatesList.SelectedItem;
			ExpDateHolder aboveEdh = (ExpDateHolder) DatesList.Items[index - 1];

			DatesList.Items[DatesList.SelectedIndex] = aboveEdh;
			DatesList.Items[DatesList.SelectedIndex - 1] = selEdh;

			DatesList.SelectedIndex = index - 1;
			UpdateControls();
		}

		private void MoveDnButton_Click(object sender, System.EventArgs e)
		{
			int index = DatesList.SelectedIndex;
			ExpDateHolder selEdh = (ExpDateHolder) DatesList.SelectedItem;
			ExpDateHolder belowEdh = (ExpDateHolder) DatesList.Items[index + 1];

			DatesList.Items[DatesList.SelectedIndex] = belowEdh;
			DatesList.Items[DatesList.SelectedIndex + 1] = selEdh;

			DatesList.SelectedIndex = index + 1;
			UpdateControls();
		}

		/// <summary>
		/// Copies, sorts and re-adds every row, which clears the selection, so the buttons are
		/// refreshed afterwards.
		/// </summary>
		private void SortAscButton_Click(object sender, System.EventArgs e)
		{
			object[] o = new object[DatesList.Items.Count];
			DatesList.Items.CopyTo(o, 0);
			Array.Sort(o, new AscAtDateComparer());
			DatesList.Items.Clear();
			DatesList.Items.AddRange(o);
			UpdateControls();
		}

		private void SortDescButton_Click(object sender, System.EventArgs e)
		{
			object[] o = new object[DatesList.Items.Count];
			DatesList.Items.CopyTo(o, 0);
			Array.Sort(o, new DescAtDateComparer());
			DatesList.Items.Clear();
			DatesList.Items.AddRange(o);
			UpdateControls();
		}

		/// <summary>
		/// Double-clicking opens the editor only under the same conditions as the Change button.
		/// </summary>
		private void DatesList_DoubleClick(object sender, System.EventArgs e)
		{
			if (ChangeButton.Enabled)
				ChangeButton_Click(sender, e);
		}
	}
}
