/*
 * Puts a NumericUpDown on a toolbar as an IToolbarItem. The constructor sets the width so the text
 * of the maximum value fits beside the spin buttons, and stores the resulting size as the optimal
 * size. OptimalSizeChanged is raised only when that size really changes: through the OptimalSize
 * setter, or when a font change alters the height. The Enter key is caught before normal
 * processing and raised as EnterKeyPressed. On disposal the control removes itself from its
 * controller, so the controller's event hooks are released.
 */
namespace LorleZo {
using System;
using System.Windows.Forms;
using System.Drawing;


public class ToolbarNumericUpDown : NumericUpDown, IToolbarItem {
	// Init
	public ToolbarNumericUpDown(int minValue, int maxValue) {
		BorderStyle = BorderStyle.FixedSingle;
		Maximum = maxValue;
		Minimum = minValue;
		TextAlign = HorizontalAlignment.Center;
		
		// Safeguard the size to contain all measurements
		using(System.Drawing.Graphics g = Toolbar.GraphicsHost.CreateGraphics()) {
			Size size = ClientSize;
		   	// Only maxValue is measured. For example, if "100" measured 20 px and the scroll bar
		   	// width were 17, the client width would become 37.
		   	size.Width = g.MeasureString(maxValue.ToString(), Font).ToSize().Width + SystemInformation.VerticalScrollBarWidth;
			ClientSize = size;
			}
		// This is read after the resize, so it includes the fitted width. It is set directly
		// because no handler can be subscribed yet inside the constructor.
		myOptimalSize = this.Size;

		// Allow receiving focus via tabbing
		TabStop = true;
		}

	// IToolbarItem members
	public Control Control {get {return this; }}
	public NumericUpDown NumericUpDown {get {return this; }}
	
	protected SToolbarItemSpacing myToolbarItemSpacing = new SToolbarItemSpacing(1,1,1,0);
	public Size OptimalSize {
		get {
			return myOptimalSize;
			}
		set {
			// An assignment equal to the current size returns early, so listeners hear only about
			// real changes.
			if(myOptimalSize == value) {
				return;
				}
			myOptimalSize = value;
			// Notify
			OnOptimalSizeChanged();
			}
		}
	public string MinSizeContent {
		get {
			return myMinSizeContent;
			}
		set {
			myMinSizeContent = value;
			}
		}
	public void FitOptimalSize() {
		// Do nothing
		}
	private void InitializeComponent() {
		((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
		this.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.Size = new System.Drawing.Size(120,20);
		((System.ComponentModel.ISupportInitialize)(this)).EndInit();
		}

	private string myMinSizeContent;
	//
	// OptimalSizeChanged event
	public event System.EventHandler OptimalSizeChanged;
	protected void OnOptimalSizeChanged() {
		if(OptimalSizeChanged != null) {
			// The event is raised with null arguments rather than EventArgs.Empty.
			OptimalSizeChanged(this, null);
			}
		}

	//
	// Handling of "enter" keypress while in toolbar
	public event System.EventHandler EnterKeyPressed;
	/// <summary>
	/// When EnterKeyPressed has a subscriber and the message matches the tested id with WParam 13,
	/// the event is raised and true is returned, so base preprocessing is skipped. With no
	/// subscriber, Enter goes through default handling.
	/// </summary>
	public override bool PreProcessMessage(ref Message msg) {
		// Track Enter
		if(EnterKeyPressed != null
			&& msg.Msg == 0x0102
			&& (int)msg.WParam == 13) {
			EnterKeyPressed(this, null);
			// Done
			return true;
			}
		// Default
		return base.PreProcessMessage(ref msg);
		}

	//
	// IToolbarItem properties
	private Size myOptimalSize;
	public SToolbarItemSpacing ToolbarItemSpacing {get {return myToolbarItemSpacing;}}
	
	//
	// Overrides
	protected override void OnFontChanged(EventArgs e) {
		// Only a height difference counts; a change in width alone leaves the optimal size as it
		// is. This check runs before base.OnFontChanged.
		if(Size.Height != myOptimalSize.Height) {
		   	myOptimalSize = Size;
			// notify
			OnOptimalSizeChanged();
			}
		// Super
		base.OnFontChanged(e);
		}
	protected override void OnSizeChanged(EventArgs e) {
		// Super
		base.OnSizeChanged(e);
		Invalidate();
		}
		
	// Controller
	private IToolbarItemController myController;
	protected override void  Dispose(bool disposing) {
		// RemoveItem on the controller unhooks the events it added in AddItem. Without this, the
		// disposed control would stay in the controller's Items.
		if(disposing && myController != null) {
			myController.RemoveItem(this);
			}
		base.Dispose(disposing);
		}
	public IToolbarItemController Controller {
		get {return myController;}
		set {myController = value;}
		}
	string IToolbarItem.Name {
		get {
			return Name;
			}
		set {
			Name = value;
			}
		}
	}
}
