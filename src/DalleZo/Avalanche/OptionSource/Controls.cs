/*
 * Provides two spin-style editors. PriceUpDown pairs a borderless text box with a vertical scroll
 * bar inside a 3D panel, and lets a FormatDefinition turn the current Price into text and parse
 * typed text back. Edits are committed on Enter, on losing focus, or on a scroll step; each commit
 * clamps the value to Minimum/Maximum and raises OnValueChangedEvent. UniversalUpDown stacks a
 * NumericUpDown, a DateTimePicker and a PriceUpDown at the same spot and shows only the one
 * matching UpDownType. It funnels their value changes and Enter presses into its own
 * OnValueChangedEvent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSource
{
    /// <summary>
    /// This is similar to FormatUpDown used in Qsp.
    /// </summary>
    public class PriceUpDown : UserControl
    {
        private Panel myContainer;
        private TextBox myTextBox;
        private VScrollBar myScroll;

        /// <summary>
        /// Null means no formatter, so the text shows an empty string and the control is forced
        /// read-only.
        /// </summary>
        private FormatDefinition myFormatDef;
        private Price myIncrement;
        private Price myMaximum;
        private Price myMinimum;
        private Price myValue;
        private LeftRightAlignment myUpDownAlign;
        /// <summary>
        /// Holds the negated scroll bar position from the last step, so the next step can measure
        /// how far the bar moved.
        /// </summary>
        private int myLastScrollValue;

        public event EventHandler OnValueChangedEvent;


        public PriceUpDown() : base()
        {
            this.SetStyle(ControlStyles.Selectable, true);

            myContainer = new Panel();
            myContainer.BorderStyle = BorderStyle.Fixed3D;
            myContainer.BackColor = SystemColors.Window;
            this.Controls.Add(myContainer);

            myTextBox = new TextBox();
            myTextBox.BorderStyle = BorderStyle.None;
            myContainer.Controls.Add(myTextBox);

            myScroll = new VScrollBar();
            myScroll.Width = 16;
            myScroll.TabStop = false;
            // A wide range centred on 0, so the bar can be stepped a long way in either direction;
            // SmallChange and LargeChange of 1 make each click one Increment.
            myScroll.Maximum = 21474836;
            myScroll.Minimum = -21474836;
            myScroll.SmallChange = 1;
            myScroll.LargeChange = 1;
            myScroll.Value = 0;
            myLastScrollValue = 0;
            myContainer.Controls.Add(myScroll);

            myFormatDef = null;
            myIncrement = new Price(1.0);
            myMaximum = new Price(Double.MaxValue);
            myMinimum = new Price(Double.MinValue);
            myValue = new Price(0.0);
            myUpDownAlign = LeftRightAlignment.Right;
            // Set after the text box and scroll bar exist, because the ReadOnly setter writes to
            // both; with no FormatDefinition it would be forced to true anyway.
            ReadOnly = true;

            // hooks
            myTextBox.LostFocus += new EventHandler(myTextBox_LostFocus);
            myTextBox.KeyPress += new KeyPressEventHandler(myTextBox_KeyPress);
            myTextBox.KeyDown += new KeyEventHandler(myTextBox_KeyDown);
            myScroll.ValueChanged += new EventHandler(myScroll_ValueChanged);

            // Writes the initial text: empty, because no FormatDefinition is set yet.
            FormatValue(true);
        }


        public FormatDefinition FormatDefinition
        {
            get { return myFormatDef; }
            set
            {
                if (myFormatDef == value)
                    return;

                myFormatDef = value;
                // Attaching a formatter makes the control editable and removing it locks it again.
                // The text is refreshed only when the user is not typing in the box.
                ReadOnly = myFormatDef == null;
                FormatValue(false);
            }
        }

        public Price Increment
        {
            get { return myIncrement; }
            set { myIncrement = value; }
        }

        public Price Maximum
        {
            get { return myMaximum; }
            set
            {
                if (myMaximum == value)
                    return;

                myMaximum = value;
                // Narrowing the range can push the current value outside it, so it is clamped at
                // once and listeners are told only if it actually moved.
                ClampAndNotify();
            }
        }

        public Price Minimum
        {
            get { return myMinimum; }
            set
            {
                if (myMinimum == value)
                    return;

                myMinimum = value;
                ClampAndNotify();
            }
        }

        public Price Value
        {
            get { return myValue; }
            set
            {
                // Skips reassignment, clamping and the change event when the new value compares
                // equal to the current one.
                if (myValue == value)
                    return;

                myValue = value;
                // Clamping happens before formatting, so the displayed text and the event both
                // reflect the clamped value.
                CheckMinMaxValues();
                FormatValue(true);
                
                if (OnValueChangedEvent != null)
                    OnValueChangedEvent(this, new EventArgs());
            }
        }

        public bool ReadOnly
        {
            get { return myTextBox.ReadOnly; }
            set
            {
                // Editing needs a FormatDefinition to parse text. A request to become editable
                // without one is turned into read-only through a recursive call.
                if (!value && myFormatDef == null)
                {
                    ReadOnly = true;
                    return;
                }

                myTextBox.ReadOnly = value;
                myScroll.Enabled = !value;
            }
        }

        public HorizontalAlignment TextAlign
        {
            get { return myTextBox.TextAlign; }
            set { myTextBox.TextAlign = value; }
        }

        public LeftRightAlignment UpDownAlign
        {
            get { return myUpDownAlign; }
            set
            {
                if (myUpDownAlign == value)
                    return;

                myUpDownAlign = value;
                PerformLayout();
            }
        }


        /// <summary>
        /// Clamps myValue in place by writing AsDouble, first against Maximum, then against
        /// Minimum. If Maximum is below Minimum, the value still fails the range check and this
        /// throws. For example, with Min 10, Max 5 and value 7: 7 is cut to 5, raised to 10, and 10
        /// &gt; 5 throws.
        /// </summary>
        private void CheckMinMaxValues()
        {
            if (myValue.AsDouble > myMaximum.AsDouble)
                myValue.AsDouble = myMaximum.AsDouble;
            if (myValue.AsDouble < myMinimum.AsDouble)
                myValue.AsDouble = myMinimum.AsDouble;

            if (myValue.AsDouble > myMaximum.AsDouble || myValue.AsDouble < myMinimum.AsDouble)
                throw new ArgumentOutOfRangeException("Value must be between Minimum and Maximum price.");

            Value = myValue;
        }

        private void ClampAndNotify()
        {
            // Compares the double before and after clamping, because the clamp mutates the same
            // Price object and its identity does not change.
            double before = myValue.AsDouble;
            CheckMinMaxValues();
            if (myValue.AsDouble == before)
                return;

            FormatValue(true);
            if (OnValueChangedEvent != null)
                OnValueChangedEvent(this, new EventArgs());
        }

        private void FormatValue(bool unconditional)
        {
            // Non-forced refreshes leave the text alone while the box has focus, so text the user
            // is still typing is not overwritten.
            if (!unconditional && myTextBox.Focused)
                return;

            string final = "";

            if (myFormatDef != null)
                final = myFormatDef.Format(myValue);

            // textbox do not like redundat writes
            if (myTextBox.Text != final)
                myTextBox.Text = final;
        }
        

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            // Layout can run from Controls.Add in the constructor, before all three child controls
            // are created, so it waits until they exist.
            if (myTextBox == null || myContainer == null || myScroll == null)
                return;

            // Height is fixed to the text box height plus room for the 3D border. Callers cannot
            // make the control taller.
            this.Height = myTextBox.Height + 7;

            myContainer.SetBounds(0, 0, ClientSize.Width, ClientSize.Height);

            if (myUpDownAlign == LeftRightAlignment.Right)
            {
                // The 5 pixels keep the scroll bar and text inside the Fixed3D border. The text
                // box takes the width left over beside the bar.
                myScroll.SetBounds(myContainer.Width - 5 - myScroll.Width, 0, 16, myContainer.Height - 5);
                myTextBox.SetBounds(0, 0, myContainer.Width - myScroll.Width - 5, myTextBox.Height);
            }
            else
            {
                myScroll.SetBounds(0, 0, 16, myContainer.Height - 5);
                myTextBox.SetBounds(myScroll.Width + 5, 0, myContainer.Width - myScroll.Width - 5, myTextBox.Height);
            }
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);

            myContainer.BackColor = BackColor;
            myTextBox.BackColor = BackColor;
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);

            myContainer.ForeColor = ForeColor;
            myTextBox.ForeColor = ForeColor;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // Focus given to the user control is passed on to the inner text box, but only when it
            // is editable.
            if (!ReadOnly)
                myTextBox.Focus();
        }

        public override void Refresh()
        {
            base.Refresh();
            // Reformats after a repaint unless the user is typing, so changes to the
            // FormatDefinition's output show up.
            FormatValue(false);
        }

        /// <summary>
        /// Turns the text box contents into Value. It does nothing when there is no formatter or
        /// the control is read-only. Blank text counts as "0". If the text parses to UNDEFINED, to
        /// the current value, or throws, the text is rewritten from the current value, which
        /// discards the bad input.
        /// </summary>
        private void ParsePrice()
        {
            try
            {
                if (myFormatDef == null || ReadOnly)
                    return;

                string priceStr = myTextBox.Text.Trim();
                if (priceStr == "")
                    priceStr = "0";

                Price parsed = myFormatDef.ParsePrice(priceStr);
                if (parsed != Price.UNDEFINED && myValue != parsed)
                    Value = parsed;
                else
                    FormatValue(true);
            }
            catch (Exception)
            {
                FormatValue(true);
            }
        }

        private void myTextBox_LostFocus(object sender, EventArgs e)
        {
            ParsePrice();
        }

        private void myTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 13)
            {
                e.Handled = true;
                ParsePrice();
                // Enter is forwarded as this control's own KeyPress, so a hosting UniversalUpDown
                // sees it and raises its change event.
                OnKeyPress(e);
            }
            else if (e.KeyChar == 27)
            {
                e.Handled = true;
                // Escape drops the typed text and shows the last committed value again.
                FormatValue(true);
            }
        }

        private void myTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up)
            {
                // Moving the bar down in value raises the price, because the step handler negates
                // the scroll position. Up therefore increases and Down decreases.
                myScroll.Value--;
            }
            else if (e.KeyCode == Keys.Down)
            {
                myScroll.Value++;
            }
        }

        private void myScroll_ValueChanged(object sender, EventArgs e)
        {
            // Commits any pending typed text first, so the scroll step is added to what the user
            // entered rather than to the stale value.
            ParsePrice();

            if (myLastScrollValue == myScroll.Value)
                return;

            // The step count is the negated new position minus the stored negated old position.
            // For example, if the bar moves from -1 to -2 with last = 1, then (2 - 1) × Increment
            // is added. A single Up press therefore adds exactly one Increment.
            Value = new Price((-myScroll.Value - myLastScrollValue) * myIncrement.AsDouble + Value.AsDouble);
            myLastScrollValue = -myScroll.Value;

            // Focus returns to the text box so arrow keys keep stepping after a scroll bar click.
            myTextBox.Focus();
        }
    }


	
    /// <summary>
    /// This is similar to FormatUpDown used in Qsp.
    /// Supports dates, integers, doubles and Qsp's prices.
    /// </summary>
    public class UniversalUpDown : UserControl
    {
        private NumericUpDown myNumericUpDown;
        private DateTimePicker myDateTimePicker;
        private PriceUpDown myPriceUpDown;
        /// <summary>
        /// Stays null because InitializeComponent creates no components, so Dispose has nothing
        /// extra to release.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private EUpDownType myUpDownType;
        private int myDecimalPlaces;
        /// <summary>
        /// Keeps the requested step separately from the NumericUpDown. UpdateProperties can then
        /// reapply it as a truncated integer or as a decimal when the mode changes.
        /// </summary>
        private decimal myIncrement;

        public event EventHandler OnValueChangedEvent;


        public UniversalUpDown() : base()
        {
            // Fields are set before InitializeComponent and before the hooks are attached, so
            // UpdateProperties and UpdateVisibility start in Decimal mode with step 1.
            myUpDownType = EUpDownType.Decimal;
            myIncrement = new decimal(1);

            InitializeComponent();

            // hooks
            myNumericUpDown.ValueChanged += new EventHandler(OnValueChanged);
            myNumericUpDown.SizeChanged += new EventHandler(OnSizeChanged);
            myDateTimePicker.SizeChanged += new EventHandler(OnSizeChanged);
            myDateTimePicker.TextChanged += new EventHandler(OnValueChanged);
            myPriceUpDown.SizeChanged += new EventHandler(OnSizeChanged);
            myPriceUpDown.OnValueChangedEvent += new EventHandler(OnValueChanged);
            myNumericUpDown.KeyPress += new KeyPressEventHandler(OnKeyPress);
            myDateTimePicker.KeyPress += new KeyPressEventHandler(OnKeyPress);
            myPriceUpDown.KeyPress += new KeyPressEventHandler(OnKeyPress);

            // Opens the numeric range to the full decimal span, so values assigned through Value
            // are not clamped by the NumericUpDown defaults.
            NumericMax = System.Decimal.MaxValue;
            NumericMin = System.Decimal.MinValue;

            UpdateVisibility();
            UpdateProperties();
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enter in any child raises OnValueChangedEvent even when the value itself did not change,
        /// which lets callers treat Enter as a commit.
        /// </summary>
        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                OnValueChanged(sender, e);
            }
        }

        private void InitializeComponent()
        {
			this.myNumericUpDown = new NumericUpDown();
			this.myDateTimePicker = new DateTimePicker();
			this.myPriceUpDown = new PriceUpDown();
			this.SuspendLayout();
			//
			// myNumericUpDown
			//
			this.myNumericUpDown.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.myNumericUpDown.Location = new System.Drawing.Point(0, 0);
			this.myNumericUpDown.Name = "myNumericUpDown";
			this.myNumericUpDown.Size = new System.Drawing.Size(106, 21);
			this.myNumericUpDown.TabIndex = 0;
			this.myNumericUpDown.TextAlign = HorizontalAlignment.Right;
			//
			// myDateTimePicker
			//
			this.myDateTimePicker.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.myDateTimePicker.Format = DateTimePickerFormat.Short;
			this.myDateTimePicker.Location = new System.Drawing.Point(0, 0);
			this.myDateTimePicker.Name = "myDateTimePicker";
			this.myDateTimePicker.ShowUpDown = true;
			this.myDateTimePicker.Size = new System.Drawing.Size(128, 21);
			this.myDateTimePicker.TabIndex = 1;
			//
			// myPriceUpDown
			//
			this.myPriceUpDown.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.myPriceUpDown.Location = new System.Drawing.Point(0, 0);
			this.myPriceUpDown.Name = "myPriceUpDown";
			this.myPriceUpDown.Size = new System.Drawing.Size(106, 21);
			this.myPriceUpDown.TabIndex = 2;
			this.myPriceUpDown.TextAlign = HorizontalAlignment.Right;
			//
			// UniversalUpDown
			//
			this.Controls.Add(this.myPriceUpDown);
			this.Controls.Add(this.myDateTimePicker);
			this.Controls.Add(this.myNumericUpDown);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.Name = "UniversalUpDown";
			this.Size = new System.Drawing.Size(136, 24);
			this.ResumeLayout(false);

        }

        private void UpdateVisibility()
        {
            // Integer and Decimal modes share one NumericUpDown. Only its DecimalPlaces and
            // Increment differ.
            myNumericUpDown.Visible = (myUpDownType == EUpDownType.Decimal || myUpDownType == EUpDownType.Integer);
            myDateTimePicker.Visible = (myUpDownType == EUpDownType.Date);
			myPriceUpDown.Visible = (myUpDownType == EUpDownType.Price);
        }

        private void UpdateProperties()
        {
            // Only the numeric modes are configured here. Date and Price modes leave the
            // NumericUpDown as it was.
            if (myUpDownType == EUpDownType.Decimal)
            {
                myNumericUpDown.DecimalPlaces = myDecimalPlaces;
                myNumericUpDown.Increment = myIncrement;
            }
            else if (myUpDownType == EUpDownType.Integer)
            {
                myNumericUpDown.DecimalPlaces = 0;
                // The stored increment is truncated toward zero. For example, 2.7 becomes 2.
                myNumericUpDown.Increment = (int)myIncrement;
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            // All three editors overlap at the origin and fill the width. The control's height
            // follows the NumericUpDown, and the price editor takes the date picker's height.
            myNumericUpDown.SetBounds(0, 0, ClientSize.Width, myNumericUpDown.Height);
            myDateTimePicker.SetBounds(0, 0, ClientSize.Width, myDateTimePicker.Height);
            myPriceUpDown.SetBounds(0, 0, ClientSize.Width, myDateTimePicker.Height);
            Height = myNumericUpDown.Height;
        }


        public EUpDownType UpDownType
        {
            get { return myUpDownType; }
            set
            {
                if (myUpDownType == value)
                    return;

                // Properties are applied before visibility changes, so the NumericUpDown is
                // already reconfigured when it becomes visible.
                myUpDownType = value;
                UpdateProperties();
                UpdateVisibility();
            }
        }

        public object Value
        {
            get
            {
                // The boxed type depends on the mode: DateTime, Price, int, or double. Decimal
                // mode returns double, not decimal.
                if (myUpDownType == EUpDownType.Date)
                    return DateValue;
                else if (myUpDownType == EUpDownType.Price)
                    return PriceValue;
                else if (myUpDownType == EUpDownType.Integer)
                    return (int)NumericValue;
                else
                    return (double)NumericValue;
            }
            set
            {
                try
                {
                    if (myUpDownType == EUpDownType.Date)
                    {
                        // A Date with TotalDays of zero or less leaves the current date unchanged.
                        // Other Dates are reduced to their day part.
                        if (value is Date)
                            DateValue = ((Date)value).TotalDays <= 0 ? DateValue : ((Date)value).ToDateTime().Date;
                        else
                            DateValue = (DateTime)value;
                    }
                    else if (myUpDownType == EUpDownType.Price)
                    {
                        if (value is Price)
                            PriceValue = (Price)value;
                        else if (value is double)
                            PriceValue = new Price((double)value);
                        else if (value is int)
                            PriceValue = new Price((int)value);
                        else if (value is TVolatility)
                            PriceValue = new Price(((TVolatility)value).DoubleValue);
                    }
                    else
                    {
                        // Price, double, int and TVolatility are converted to decimal. Values of
                        // any other type are ignored.
                        if (value is Price)
                            NumericValue = (decimal)(double)(Price)value;
                        else if (value is double)
                            NumericValue = (decimal)(double)value;
                        else if (value is int)
                            NumericValue = (int)value;
                        else if (value is TVolatility)
                            NumericValue = (decimal)((TVolatility)value).DoubleValue;
                    }
                }
                catch (Exception) { }
            }
        }

        public int DecimalPlaces
        {
            get { return myDecimalPlaces; }
            set
            {
                myDecimalPlaces = value;
                UpdateProperties();
            }
        }

        public decimal Increment
        {
            // The getter reads the control rather than myIncrement, so in Integer mode it returns
            // the truncated step.
            get { return myNumericUpDown.Increment; }
            set
            {
                // A zero step is ignored. In Date and Price modes any value is dropped here,
                // because only the numeric modes store it.
                if (value == new decimal(0))
                    return;

                if (myUpDownType == EUpDownType.Decimal)
                    myIncrement = value;
                else if (myUpDownType == EUpDownType.Integer)
                    myIncrement = Math.Max(1, (int)value);

                UpdateProperties();
            }
        }

        [Browsable(false)]
        public Price PriceIncrement
        {
            get { return myPriceUpDown.Increment; }
            set
            {
                // A zero price step would make scrolling change nothing, so it is ignored.
                if (value.AsDouble == 0.0)
                    return;

                myPriceUpDown.Increment = value;
            }
        }

        public FormatDefinition FormatDefinition
        {
            get { return myPriceUpDown.FormatDefinition; }
            set
            {
                myPriceUpDown.FormatDefinition = value;
            }
        }

        public decimal NumericMax
        {
            get { return myNumericUpDown.Maximum; }
            set { myNumericUpDown.Maximum = value; }
        }

        public decimal NumericMin
        {
            get { return myNumericUpDown.Minimum; }
            set { myNumericUpDown.Minimum = value; }
        }

        public decimal NumericValue
        {
            get { return myNumericUpDown.Value; }
            set { myNumericUpDown.Value = value; }
        }

        public string DateCustomFormat
        {
            get { return myDateTimePicker.CustomFormat; }
            set { myDateTimePicker.CustomFormat = value; }
        }

        public DateTimePickerFormat DateFormat
        {
            get { return myDateTimePicker.Format; }
            set { myDateTimePicker.Format = value; }
        }

        public DateTime DateMax
        {
            get { return myDateTimePicker.MaxDate; }
            set { myDateTimePicker.MaxDate = value; }
        }

        public DateTime DateMin
        {
            get { return myDateTimePicker.MinDate; }
            set { myDateTimePicker.MinDate = value; }
        }

        public DateTime DateValue
        {
            get { return myDateTimePicker.Value; }
            set { myDateTimePicker.Value = value; }
        }

        [Browsable(false)]
        public Price PriceMax
        {
            get { return myPriceUpDown.Maximum; }
            set { myPriceUpDown.Maximum = value; }
        }

        [Browsable(false)]
        public Price PriceMin
        {
            get { return myPriceUpDown.Minimum; }
            set { myPriceUpDown.Minimum = value; }
        }

        [Browsable(false)]
        public Price PriceValue
        {
            get { return myPriceUpDown.Value; }
            set { myPriceUpDown.Value = value; }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            PerformLayout();
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            if (OnValueChangedEvent != null)
                OnValueChangedEvent(this, e);
        }

        public override void Refresh()
        {
            base.Refresh();
            myPriceUpDown.Refresh();
        }

        public static double ObjToDouble(object obj)
        {
            if (obj is Price)
                return (double)(Price)obj;
            else if (obj is int)
                return (int)obj;
            else if (obj is TVolatility)
                return ((TVolatility)obj).DoubleValue;
            else if (obj is double)
                return (double)obj;
            // Any other type, including null, gives NaN instead of throwing.
            return Double.NaN;
        }

        /// <summary>
        /// A DateTime is reduced to its day. Otherwise the object is cast to Date, and one with
        /// non-positive TotalDays is replaced by today.
        /// </summary>
        public static Date ObjToDate(object obj)
        {
            if (obj is DateTime)
                return Date.From(((DateTime)obj).Date);
            else if (((Date)obj).TotalDays > 0)
                return (Date)obj;
            else
                return Date.Today;
        }
    }
} 
