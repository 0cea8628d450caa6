/*
 * Runs a Black-Scholes calculator whose inputs come either from the live analytics record of a
 * symbol or from the user's own edits, and shows seven outputs after every change. SetSymbol
 * releases any previous record, takes a proxy for the new symbol and subscribes to it. Record
 * updates are posted to the UI thread and copied in by fillFromRecord, then written to the boxes
 * by showInputs and recalculated. The first edit by the user sets myIsUserEdited, which stops
 * record fills until SetSymbol runs again. myIsFilling keeps code-driven box changes from counting
 * as edits.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using LorleZo;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.BlackScholes
{
	/// <summary>
	/// The option calculator window. The option symbol entered in its toolbar is read through the
	/// Black-Scholes analytics, whose inputs fill the calculator; the user may then change any input
	/// ("what-if") and the outputs are recalculated at once. Live updates refill the inputs until
	/// the user changes one of them.
	/// </summary>
	public class BlackScholesCalculatorDialog : AvalancheFormBase
	{
		#region Data members

		/// <summary>
		/// Holds the Input that the boxes and the record write to, and the Output that the labels
		/// show.
		/// </summary>
		private BlackScholesCalculator myCalculator = new BlackScholesCalculator();
		private BlackScholesFormToolbar myToolbar = new BlackScholesFormToolbar();
		/// <summary>
		/// The reference is owned by this dialog and released in dropRecord. It stays null when no
		/// symbol is set or no base kit is available.
		/// </summary>
		private AnalyticsRecordProxy myRecord;
		private string mySymbol = "";
		/// <summary>
		/// Once true, fillFromRecord ignores record updates; only SetSymbol clears it.
		/// </summary>
		private bool myIsUserEdited;
		/// <summary>
		/// True while code writes to the boxes, so OnInputEdited returns early instead of treating
		/// the change as a user edit.
		/// </summary>
		private bool myIsFilling;

		private NumericUpDownExt myUnderlierPrice;
		private NumericUpDownExt myStrike;
		private NumericUpDownExt myPremium;
		private NumericUpDownExt myDTE;
		private NumericUpDownExt myInterestRate;
		private NumericUpDownExt myDividendRate;
		private CheckBox myIsPut;
		/// <summary>
		/// myOutputLabels[i] shows myOutputs[i]; both arrays are built with the same length.
		/// </summary>
		private Label[] myOutputLabels;
		private DoubleWithEvent[] myOutputs;

		#endregion

		#region Construction

		public BlackScholesCalculatorDialog()
		{
			Text = "Option Calculator";
			ClientSize = new Size(400, 420);

			TableLayoutPanel table = new TableLayoutPanel();
			table.Dock = DockStyle.Fill;
			table.ColumnCount = 2;
			table.Padding = new Padding(8);
			Controls.Add(table);

			// The first step in the list becomes the initial step size, here 0.01.
			myUnderlierPrice = addInput(table, "Underlying price", 4, "0.01", "1", "10");
			myStrike = addInput(table, "Strike", 4, "0.01", "1", "10");
			myPremium = addInput(table, "Option premium", 4, "0.01", "0.1", "1");
			myDTE = addInput(table, "Days to expiration", 0, "1", "10", "30");
			myInterestRate = addInput(table, "Interest rate", 4, "0.001", "0.01");
			myDividendRate = addInput(table, "Dividend rate", 4, "0.001", "0.01");
			myIsPut = new CheckBox();
			myIsPut.Text = "Put";
			// The Put check box shares the handler of the numeric boxes, so toggling it
			// recalculates.
			myIsPut.CheckedChanged += OnInputEdited;
			// The empty label fills the name column, so the check box lands in the value column.
			table.Controls.Add(new Label());
			table.Controls.Add(myIsPut);

			BlackScholesOutput output = myCalculator.Output;
			// The order must match the names array on the next line, since labels are paired with
			// outputs by index.
			myOutputs = new DoubleWithEvent[] { output.ImpVol, output.Delta, output.Gamma, output.Theta, output.Vega, output.Rho, output.TheoreticalPrice };
			string[] names = { "Implied volatility", "Delta", "Gamma", "Theta", "Vega", "Rho", "Theoretical price" };
			myOutputLabels = new Label[myOutputs.Length];
			for (int i = 0; i < myOutputs.Length; i++)
			{
				table.Controls.Add(newLabel(names[i]));
				myOutputLabels[i] = newLabel("");
				table.Controls.Add(myOutputLabels[i]);
			}

			// The default rates are set before showInputs, so an empty calculator starts with them
			// rather than zero.
			myCalculator.Input.InterestRate.Option.Value = BlackScholesAnalyticsTemplate.DefaultInterestRate;
			myCalculator.Input.InterestRate.Dividend.Value = BlackScholesAnalyticsTemplate.DefaultDividendRate;
			myToolbar.CurrentSymbolChanged += OnToolbarSymbolChanged;
			showInputs();
			calculate();
		}

		private static Label newLabel(string text)
		{
			Label label = new Label();
			label.Text = text;
			label.AutoSize = true;
			label.Anchor = AnchorStyles.Left;
			return label;
		}

		/// <summary>
		/// Every box accepts 0 to 1,000,000; setBox clamps values written from code to this range.
		/// </summary>
		private NumericUpDownExt addInput(TableLayoutPanel table, string name, int decimals, params string[] steps)
		{
			NumericUpDownExt box = new NumericUpDownExt();
			box.DecimalPlaces = decimals;
			box.Minimum = 0;
			box.Maximum = 1000000;
			box.StepSizeDomain = steps;
			box.SelectedStepSize = steps[0];
			box.ValueChanged += OnInputEdited;
			table.Controls.Add(newLabel(name));
			table.Controls.Add(box);
			return box;
		}

		protected override void Dispose(bool disposing)
		{
			// Unsubscribes from the record and releases its reference, so no update reaches a
			// disposed form.
			if (disposing)
				dropRecord();
			base.Dispose(disposing);
		}

		#endregion

		#region Opening calculators

		/// <summary>
		/// Opens an empty calculator window.
		/// </summary>
		public static void Execute()
		{
			AvalancheFormFactory.Instance.Create(BlackScholesFormTemplate.Instance.Moniker, null, "Option Calculator");
		}

		/// <summary>
		/// Opens a calculator for the record signature SYMBOL[Model(rate,dividend,...)]: the symbol
		/// and, when given, the two rates.
		/// </summary>
		public static void Execute(string signature)
		{
			string symbol;
			string analyticsName;
			string[] parameters;
			AnalyticsSignatureParser parser = new AnalyticsSignatureParser(signature);
			// A signature that cannot be parsed still opens a calculator, only an empty one.
			if (!parser.ExtractRecordSignature(out symbol, out analyticsName, out parameters))
			{
				Execute();
				return;
			}
			AvalancheFormFactory.Instance.Create(BlackScholesFormTemplate.Instance.Moniker, new OnSetSymbol(symbol, parameters), "What-if for " + symbol);
		}

		/// <summary>
		/// Sets the symbol (and the rates of an analytics signature) on a new calculator.
		/// </summary>
		public class OnSetSymbol : AvalancheFormFactory.FormAction
		{
			private string mySymbol;
			private string[] myParameters;

			public OnSetSymbol(string symbol)
			{
				mySymbol = symbol;
			}

			public OnSetSymbol(string symbol, string[] parameters)
			{
				mySymbol = symbol;
				myParameters = parameters;
			}

			public void Do(AvalancheForm form)
			{
				BlackScholesCalculatorDialog dialog = form as BlackScholesCalculatorDialog;
				if (dialog == null)
					return;
				dialog.SetSymbol(mySymbol);
				// The first parameter is taken as the interest rate and the second as the dividend
				// rate. With fewer than two parameters both rates keep their defaults.
				if (myParameters != null && myParameters.Length >= 2)
					dialog.SetRates(parseRate(myParameters[0]), parseRate(myParameters[1]));
			}

			private static double parseRate(string s)
			{
				double d;
				// The invariant culture makes "0.05" parse the same on any locale. Text that
				// cannot be parsed gives NaN, which SetRates skips.
				if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					return d;
				return double.NaN;
			}
		}

		#endregion

		#region Symbol and live record

		public string Symbol
		{
			get { return mySymbol; }
		}

		/// <summary>
		/// Reads the option through the Black-Scholes analytics; its inputs replace the user's.
		/// </summary>
		public void SetSymbol(string symbol)
		{
			// The old record is released first, so its updates cannot overwrite the inputs of the
			// new symbol.
			dropRecord();
			mySymbol = symbol == null ? "" : symbol.Trim();
			// Cleared so that the new symbol's record may fill the inputs again.
			myIsUserEdited = false;
			myToolbar.CurrentSymbol = mySymbol;
			Caption = mySymbol.Length > 0 ? "Option Calculator - " + mySymbol : "Option Calculator";
			// For an empty symbol or a missing base kit, no record is requested. fillFromRecord
			// then returns and leaves the current inputs in place.
			if (mySymbol.Length > 0 && RecordAnalyticsManager.Instance.BaseKit != null)
			{
				myRecord = RecordAnalyticsManager.Instance.GetAnalyticsRecordProxyFor(new SymbolName(mySymbol), false, BlackScholesAnalyticsTemplate.Instance.Name);
				if (myRecord != null)
					myRecord.FieldsChangedEvent += OnRecordFieldsChanged;
			}
			fillFromRecord();
		}

		/// <summary>
		/// A NaN rate leaves that rate unchanged. The user-edited flag is not set, so a later
		/// record fill can still replace these rates.
		/// </summary>
		public void SetRates(double interestRate, double dividendRate)
		{
			if (!double.IsNaN(interestRate))
				myCalculator.Input.InterestRate.Option.Value = interestRate;
			if (!double.IsNaN(dividendRate))
				myCalculator.Input.InterestRate.Dividend.Value = dividendRate;
			showInputs();
			calculate();
		}

		private void dropRecord()
		{
			if (myRecord == null)
				return;
			myRecord.FieldsChangedEvent -= OnRecordFieldsChanged;
			myRecord.DecrementRefCount();
			myRecord = null;
		}

		private void OnRecordFieldsChanged(RecordSuite.Record record, RecordSuite.RecordField[] changedFields)
		{
			// The event may arrive on another thread. BeginInvoke posts the fill to the UI thread
			// without blocking the sender.
			if (InvokeRequired)
				BeginInvoke(new MethodInvoker(fillFromRecord));
			else
				fillFromRecord();
		}

		/// <summary>
		/// Copies the inputs of the record's analytics, unless the user has changed an input since
		/// the symbol was set.
		/// </summary>
		private void fillFromRecord()
		{
			// Until the record holds a BlackScholesRecord, nothing is copied.
			BlackScholesRecord analytics = myRecord == null ? null : myRecord.RecordAnalytics as BlackScholesRecord;
			if (analytics == null || myIsUserEdited)
				return;
			BlackScholesInput from = analytics.InputValues;
			BlackScholesInput to = myCalculator.Input;
			// Input events stay blocked while the whole set is copied, and are unblocked before
			// display and recalculation. Fields with no box, such as bid, ask and trading-day DTE,
			// are copied too.
			to.BlockEvent();
			to.Option.InstrumentType.Value = from.Option.InstrumentType.Value;
			to.Option.IsPut.ObjValue = from.Option.IsPut.ObjValue;
			to.Option.IsYieldBased.ObjValue = from.Option.IsYieldBased.ObjValue;
			to.Option.Premium.ObjValue = from.Option.Premium.ObjValue;
			to.Option.Strike.ObjValue = from.Option.Strike.ObjValue;
			to.Option.DTE.ObjValue = from.Option.DTE.ObjValue;
			to.Option.DTE_TD.ObjValue = from.Option.DTE_TD.ObjValue;
			to.Option.DTEUsesTradingDays.ObjValue = from.Option.DTEUsesTradingDays.ObjValue;
			to.Option.OldSet.ObjValue = from.Option.OldSet.ObjValue;
			to.Option.OldSet_DTE.ObjValue = from.Option.OldSet_DTE.ObjValue;
			to.Option.OldSet_DTE_TD.ObjValue = from.Option.OldSet_DTE_TD.ObjValue;
			to.Option.Bid.ObjValue = from.Option.Bid.ObjValue;
			to.Option.Ask.ObjValue = from.Option.Ask.ObjValue;
			to.Underlying.Price.ObjValue = from.Underlying.Price.ObjValue;
			to.Underlying.ImpVolPrice.ObjValue = from.Underlying.ImpVolPrice.ObjValue;
			to.Underlying.GammaMultiplierExp.ObjValue = from.Underlying.GammaMultiplierExp.ObjValue;
			to.Underlying.OldSet.ObjValue = from.Underlying.OldSet.ObjValue;
			to.InterestRate.Option.ObjValue = from.InterestRate.Option.ObjValue;
			to.InterestRate.Dividend.ObjValue = from.InterestRate.Dividend.ObjValue;
			to.UnblockEvent();
			showInputs();
			calculate();
		}

		private void OnToolbarSymbolChanged(object sender, EventArgs e)
		{
			SetSymbol(myToolbar.CurrentSymbol);
		}

		#endregion

		#region Inputs and outputs

		private void showInputs()
		{
			myIsFilling = true;
			try
			{
				BlackScholesInput input = myCalculator.Input;
				// setBox turns NaN and infinite values into 0 for display only; the input keeps
				// its value.
				setBox(myUnderlierPrice, input.Underlying.Price.SafeValue);
				setBox(myStrike, input.Option.Strike.SafeValue);
				setBox(myPremium, input.Option.Premium.SafeValue);
				setBox(myDTE, input.Option.DTE.SafeValue);
				setBox(myInterestRate, input.InterestRate.Option.SafeValue);
				setBox(myDividendRate, input.InterestRate.Dividend.SafeValue);
				myIsPut.Checked = input.Option.IsPut.SafeValue;
			}
			finally
			{
				// The finally block clears the flag even if a box assignment throws, for example
				// when a double too large for decimal is cast.
				myIsFilling = false;
			}
		}

		private static void setBox(NumericUpDownExt box, double value)
		{
			// Finite values are clamped to the box range, so -5 shows as 0 and 2,000,000 shows as
			// 1,000,000.
			if (double.IsNaN(value) || double.IsInfinity(value))
				value = 0;
			box.Value = Math.Min(box.Maximum, Math.Max(box.Minimum, (decimal)value));
		}

		/// <summary>
		/// A change by the user becomes a what-if input; the underlying price is used for both the
		/// implied volatility and the greeks.
		/// </summary>
		private void OnInputEdited(object sender, EventArgs e)
		{
			if (myIsFilling)
				return;
			// From here on, record updates no longer replace the what-if inputs.
			myIsUserEdited = true;
			BlackScholesInput input = myCalculator.Input;
			input.BlockEvent();
			// Every box is read, not only the sender, so the input always matches the whole form.
			input.Underlying.Price.Value = (double)myUnderlierPrice.Value;
			input.Underlying.ImpVolPrice.Value = (double)myUnderlierPrice.Value;
			input.Option.Strike.Value = (double)myStrike.Value;
			input.Option.Premium.Value = (double)myPremium.Value;
			input.Option.DTE.Value = (double)myDTE.Value;
			// The box holds calendar days, so trading-day mode is switched off whenever the user
			// edits.
			input.Option.DTEUsesTradingDays.Value = false;
			input.InterestRate.Option.Value = (double)myInterestRate.Value;
			input.InterestRate.Dividend.Value = (double)myDividendRate.Value;
			input.Option.IsPut.Value = myIsPut.Checked;
			input.UnblockEvent();
			calculate();
		}

		private void calculate()
		{
			myCalculator.Execute();
			for (int i = 0; i < myOutputs.Length; i++)
			{
				double d = myOutputs[i].SafeValue;
				// A NaN output shows as blank; other values are rounded to four places, so
				// 0.123456 shows as "0.1235".
				myOutputLabels[i].Text = double.IsNaN(d) ? "" : d.ToString("0.0000");
			}
		}

		public BlackScholesOutput Output
		{
			get { return myCalculator.Output; }
		}

		#endregion

		#region Toolbar

		public override IToolbarItemProxy[] GetToolbarItemProxies()
		{
			return myToolbar.Proxies;
		}

		#endregion

		#region Serialization

		/// <summary>
		/// The symbol, and the user's inputs when they were changed.
		/// </summary>
		public object SerializationObject
		{
			get
			{
				NamedValues nv = new NamedValues("BlackScholesCalculator");
				nv.Add("Symbol", mySymbol);
				nv.Add("UserEdited", myIsUserEdited);
				// Inputs are saved only after a user edit. Otherwise reopening the form refills
				// them from the symbol's record.
				if (myIsUserEdited)
				{
					BlackScholesInput input = myCalculator.Input;
					nv.Add("UnderlierPrice", input.Underlying.Price.SafeValue);
					nv.Add("Strike", input.Option.Strike.SafeValue);
					nv.Add("Premium", input.Option.Premium.SafeValue);
					nv.Add("DTE", input.Option.DTE.SafeValue);
					nv.Add("InterestRate", input.InterestRate.Option.SafeValue);
					nv.Add("DividendRate", input.InterestRate.Dividend.SafeValue);
					nv.Add("IsPut", input.Option.IsPut.SafeValue);
				}
				return nv;
			}
			set
			{
				NamedValues nv = value as NamedValues;
				if (nv == null)
					return;
				// SetSymbol runs first: it clears the edit flag and may fill from the record.
				// Saved user values then override that fill.
				SetSymbol(nv.SafeGetString("Symbol", ""));
				if (!nv.SafeGetBoolean("UserEdited", false))
					return;
				// The flag stops each box assignment from triggering its own recalculation.
				myIsFilling = true;
				setBox(myUnderlierPrice, nv.SafeGetDouble("UnderlierPrice", 0));
				setBox(myStrike, nv.SafeGetDouble("Strike", 0));
				setBox(myPremium, nv.SafeGetDouble("Premium", 0));
				setBox(myDTE, nv.SafeGetDouble("DTE", 0));
				setBox(myInterestRate, nv.SafeGetDouble("InterestRate", 0));
				setBox(myDividendRate, nv.SafeGetDouble("DividendRate", 0));
				myIsPut.Checked = nv.SafeGetBoolean("IsPut", false);
				myIsFilling = false;
				// One call copies all restored boxes into the input, sets the edit flag and
				// recalculates.
				OnInputEdited(this, EventArgs.Empty);
			}
		}

		#endregion
	}
}
