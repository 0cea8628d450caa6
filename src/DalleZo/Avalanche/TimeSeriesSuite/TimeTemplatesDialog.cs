/*
 * Lets the user edit a collection of time templates and their entries from one form. The
 * constructor loads the caller's templates into the list control. Selecting an entry there fills
 * the entry fields through OnSelectedTTEntryChanged. Each button handler changes the passed
 * collection and then the list control in the same step, so the two show the same templates and
 * entries. CreateEntry turns the field values into a new entry for the add and replace actions.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	/// <summary>
	/// Edits a collection of time templates in place: templates are added and removed by name,
	/// and the entries of the selected template are added, replaced and removed through the
	/// entry fields. The caller keeps the edits only when the dialog closes with OK.
	/// </summary>
	public class TimeTemplatesDialog : Form
	{
		/// <summary>
		/// Parallel to ourIntervalNames: the combo index picks the value stored in an entry, so
		/// both arrays must keep the same length and order. Choosing "15 Min" (index 7) stores 15.
		/// </summary>
		private static readonly int[] ourIntervals = new int[] { 0, 1, 2, 3, 4, 5, 10, 15, 20, 30, 60, -1, -2, -3, -4 };
		private static readonly string[] ourIntervalNames = new string[] {
			"Default", "1 Min", "2 Min", "3 Min", "4 Min", "5 Min", "10 Min", "15 Min", "20 Min", "30 Min", "60 Min",
			"Daily", "Weekly", "Monthly", "Tick" };
		/// <summary>
		/// Kept in the order of the EAutoSessions values, because CreateEntry casts the combo index
		/// straight to that enum and OnSelectedTTEntryChanged casts it back.
		/// </summary>
		private static readonly string[] ourSessionNames = new string[] { "Custom Times", "First Session Only", "Auto", "All Data" };

		/// <summary>
		/// Edits go straight into the collection passed to the constructor; no copy is made here.
		/// </summary>
		private TimeTemplatesCollection myTemplates;

		private TimeTemplatesListControl myList;
		private TextBox myName;
		private ComboBox myInterval;
		private NumericUpDown myNumBars;
		private CheckBox myUsesBars;
		private ComboBox mySessions;
		private DateTimePicker myStartTime;
		private DateTimePicker myEndTime;
		private CheckBox myForceUtc;

		public TimeTemplatesDialog(TimeTemplatesCollection templates)
		{
			myTemplates = templates;
			InitializeComponent();
			for (int i = 0; i < myTemplates.Count; i++)
			{
				myList.AddTemplate(myTemplates[i], i == 0);
			}
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();

			myList = new TimeTemplatesListControl();
			myList.Location = new Point(8, 8);
			myList.Size = new Size(360, 330);
			myList.SelectedTTEntryChanged += new SelectedTTEntryChangedDelegate(OnSelectedTTEntryChanged);

			int x = 380, y = 8;
			myName = new TextBox();
			myName.Location = new Point(x, y);
			myName.Size = new Size(200, 20);
			Button addTemplate = NewButton("Add Template", x, y + 26, new EventHandler(OnAddTemplate));
			Button removeTemplate = NewButton("Remove Template", x + 104, y + 26, new EventHandler(OnRemoveTemplate));

			y += 68;
			myInterval = new ComboBox();
			myInterval.DropDownStyle = ComboBoxStyle.DropDownList;
			myInterval.Items.AddRange(ourIntervalNames);
			myInterval.SelectedIndex = 0;
			myNumBars = new NumericUpDown();
			myNumBars.Maximum = 100000;
			myUsesBars = new CheckBox();
			myUsesBars.Text = "Count bars, not days (0 = dynamic)";
			mySessions = new ComboBox();
			mySessions.DropDownStyle = ComboBoxStyle.DropDownList;
			mySessions.Items.AddRange(ourSessionNames);
			mySessions.SelectedIndex = 0;
			myStartTime = NewTimePicker(9 * 60 + 30);
			myEndTime = NewTimePicker(16 * 60);
			myForceUtc = new CheckBox();
			myForceUtc.Text = "Times in UTC";

			Control[] fields = new Control[] { myInterval, myNumBars, myUsesBars, mySessions, myStartTime, myEndTime, myForceUtc };
			string[] labels = new string[] { "Interval", "Length", "", "Sessions", "Start", "End", "" };
			for (int i = 0; i < fields.Length; i++)
			{
				Label label = new Label();
				label.Text = labels[i];
				label.Location = new Point(x, y + 3);
				label.Size = new Size(56, 20);
				fields[i].Location = new Point(x + 60, y);
				fields[i].Size = new Size(200, 20);
				this.Controls.Add(label);
				this.Controls.Add(fields[i]);
				y += 26;
			}

			Button addEntry = NewButton("Add Entry", x, y + 4, new EventHandler(OnAddEntry));
			Button replaceEntry = NewButton("Replace Entry", x + 88, y + 4, new EventHandler(OnReplaceEntry));
			Button removeEntry = NewButton("Remove Entry", x + 176, y + 4, new EventHandler(OnRemoveEntry));
			addEntry.Width = replaceEntry.Width = removeEntry.Width = 84;

			Button ok = NewButton("OK", 420, 350, null);
			ok.DialogResult = DialogResult.OK;
			Button cancel = NewButton("Cancel", 524, 350, null);
			cancel.DialogResult = DialogResult.Cancel;

			this.Controls.Add(myList);
			this.Controls.Add(myName);
			this.Controls.AddRange(new Control[] { addTemplate, removeTemplate, addEntry, replaceEntry, removeEntry, ok, cancel });
			this.AcceptButton = ok;
			this.CancelButton = cancel;
			this.ClientSize = new Size(640, 384);
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Time Templates";
			this.ResumeLayout(false);
		}

		private Button NewButton(string text, int x, int y, EventHandler onClick)
		{
			Button b = new Button();
			b.Text = text;
			b.Location = new Point(x, y);
			b.Size = new Size(100, 24);
			if (onClick != null)
				b.Click += onClick;
			return b;
		}

		private static DateTimePicker NewTimePicker(int minutes)
		{
			DateTimePicker p = new DateTimePicker();
			p.Format = DateTimePickerFormat.Custom;
			p.CustomFormat = "HH:mm";
			p.ShowUpDown = true;
			// Today's date plus the minutes gives the time of day shown, so 9 * 60 + 30 = 570
			// shows 09:30.
			p.Value = DateTime.Today.AddMinutes(minutes);
			return p;
		}

		private static int ToMinutes(DateTimePicker p)
		{
			// The date and seconds are dropped, so 09:30 gives 570. This reverses what
			// NewTimePicker does.
			return p.Value.Hour * 60 + p.Value.Minute;
		}

		private TimeTemplateEntry CreateEntry()
		{
			return new TimeTemplateEntry(ourIntervals[myInterval.SelectedIndex], (int)myNumBars.Value, myUsesBars.Checked,
				ToMinutes(myStartTime), ToMinutes(myEndTime), myForceUtc.Checked, (EAutoSessions)mySessions.SelectedIndex);
		}

		private void OnSelectedTTEntryChanged(TimeTemplate template, TimeTemplateEntry entry)
		{
			if (template != null)
				myName.Text = template.Name;
			if (entry == null)
				return;
			// An interval not found in ourIntervals leaves the combo on its previous choice.
			int index = Array.IndexOf(ourIntervals, entry.Interval);
			if (index >= 0)
				myInterval.SelectedIndex = index;
			// Clamped because NumericUpDown.Value throws outside its range: 250000 shows as 100000
			// and -5 as 0.
			myNumBars.Value = Math.Min(Math.Max(entry.NumBars, 0), (int)myNumBars.Maximum);
			myUsesBars.Checked = entry.UsesBars;
			mySessions.SelectedIndex = (int)entry.AutoSessions;
			// Minutes wrap at one day, so a stored 1500 is shown as 01:00.
			myStartTime.Value = DateTime.Today.AddMinutes(entry.StartTime % (24 * 60));
			myEndTime.Value = DateTime.Today.AddMinutes(entry.EndTime % (24 * 60));
			myForceUtc.Checked = entry.ForceUtcTimes;
		}

		/// <summary>
		/// Names must be unique and not empty.
		/// </summary>
		private void OnAddTemplate(object sender, EventArgs e)
		{
			// The name is trimmed first, so a name of only spaces is ignored, and " A " counts as
			// a duplicate of "A".
			string name = myName.Text.Trim();
			if (name.Length == 0)
				return;
			for (int i = 0; i < myTemplates.Count; i++)
			{
				// The comparison is exact and case-sensitive, so names that differ only in case
				// are both allowed.
				if (myTemplates[i].Name == name)
				{
					MessageBox.Show(this, "A time template named \"" + name + "\" already exists.", this.Text);
					return;
				}
			}
			TimeTemplate tt = new TimeTemplate(name);
			myTemplates.Add(tt);
			myList.AddTemplate(tt, true);
		}

		private void OnRemoveTemplate(object sender, EventArgs e)
		{
			TimeTemplate tt = myList.SelectedTemplate;
			if (tt == null)
				return;
			myTemplates.Remove(tt);
			myList.RemoveTemplate(tt);
		}

		private void OnAddEntry(object sender, EventArgs e)
		{
			TimeTemplate tt = myList.SelectedTemplate;
			if (tt == null)
				return;
			TimeTemplateEntry te = CreateEntry();
			tt.Entries.Add(te);
			myList.AddTemplateEntry(tt, te);
		}

		private void OnReplaceEntry(object sender, EventArgs e)
		{
			TimeTemplate tt = myList.SelectedTemplate;
			TimeTemplateEntry oldTe = myList.SelectedTemplateEntry;
			if (tt == null || oldTe == null)
				return;
			TimeTemplateEntry te = CreateEntry();
			// Writing at the old entry's index keeps the new entry in the same position within the
			// template.
			tt.Entries[tt.Entries.IndexOf(oldTe)] = te;
			myList.ReplaceTemplateEntry(tt, oldTe, te);
		}

		private void OnRemoveEntry(object sender, EventArgs e)
		{
			TimeTemplate tt = myList.SelectedTemplate;
			TimeTemplateEntry te = myList.SelectedTemplateEntry;
			if (tt == null || te == null)
				return;
			tt.Entries.Remove(te);
			myList.RemoveTemplateEntry(tt, te);
		}
	}
}
