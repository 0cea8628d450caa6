/*
 * A base row editor with an enabled check box and note and e-mail subject text boxes, which
 * subclasses extend with more field controls. Any edit moves State through AnythingChanged.
 * Navigation and editing keys go to delegates set by the owner. Column separators are painted from
 * widths copied in SetColumnsAndWidths. GetNextControl moves in header column order through the
 * control-to-tag mapping that subclasses supply by overriding GetFieldTagForControl and
 * GetControlForFieldTag.
 */
namespace DalleZo.Avalanche.Alerts {

  using System;
  using System.Drawing;
  using System.ComponentModel;
  using System.Windows.Forms;
  using DalleZo.Utility;
  using DalleZo.Avalanche;
  using DalleZo.Avalanche.Header;
  using static DalleZo.Avalanche.Alerts.AlertsGrid;

  public class GridRowEditor : UserControl {

    public EditState State {
      get { return myState; }
      set { myState = value; }
    }

    private EditState myState = EditState.New;
    protected string myErrorDesc = "...";

    /// <summary>
    /// The base version passes false to Param.Check and then falls back to chkEnabled. Subclasses
    /// are expected to override it.
    /// </summary>
    public virtual Control DefaultSelectableControl{
      get {
        Param.Check(false, "DefaultSelectableControl should have been overriden");
        return chkEnabled;
      }
    }

    public Control LastActiveControl{ 
      get { return myLastActiveControl; }
    }

    public virtual void NewValuesSet(){
    }

    public string ErrorDescription{
      get { return myErrorDesc; } 
    }

    public Control ErrorControl{
      get { return myErrorControl; }
    }    

    /// <summary>
    /// The base returns false, so an editor that does not override this never passes validation.
    /// </summary>
    public virtual bool FieldValidate(bool showErrorNotification){
      return false;
    }
      
    
    public virtual void PassAlphaNumeric(string val){}
    
    protected int[] myWidths;

    /// <summary>
    /// The widths are copied when this is called and used by OnPaint, so later header width changes
    /// show only after another call.
    /// </summary>
    public virtual void SetColumnsAndWidths(HeaderItem[] hItems){
      myWidths = new int[hItems.Length];
      for (int i = 0; i < hItems.Length; ++i)
        myWidths[i] = hItems[i].Width;
    }

    /// <summary>
    /// Hides the base property so that each assignment through it records myLastActiveControl.
    /// Focus changes made any other way do not update that field.
    /// </summary>
    new public Control ActiveControl {
      get { return base.ActiveControl; }
      set {
        base.ActiveControl = value;
        myLastActiveControl = base.ActiveControl;
      }
    }

    //given an active control and the tag type that was clicked before activating it, 
    //determine which control is to be activated next (in stable sequential order)
    public Control GetNextControl(HeaderItem[] hItems, 
                                  Control activeControl, 
                                  bool backward) { 
      // With eight header items, an active control in column 1 moves to column 2 going forward.
      // Going backward from column 0 wraps to 7, and going forward from 7 wraps to 0 through the
      // modulo. Any failed lookup returns DefaultSelectableControl.
      if (activeControl == null) {
        return DefaultSelectableControl;
      }
      
      AlertsFieldTags startTag = GetFieldTagForControl(activeControl);
      if (startTag == AlertsFieldTags.FldNone) {
        return DefaultSelectableControl;
      }

      int itemPos = 0;
      for (; itemPos < hItems.Length; ++itemPos) {
        if ((AlertsFieldTags)hItems[itemPos].Tag == startTag) {
          break;
        }
      }

      if (itemPos == hItems.Length) {
        return DefaultSelectableControl;
      }

      int selectedItemPos;
      if (backward) {
        selectedItemPos = itemPos == 0 ?
                                     hItems.Length - 1 :
                                     itemPos - 1;
      }else {
        selectedItemPos = (itemPos + 1) % hItems.Length;
      }
      
      // If the target column has no control, the result is the default control; the search does
      // not skip ahead to a later column.
      Control selItemControl = GetControlForFieldTag((AlertsFieldTags)hItems[selectedItemPos].Tag);
      if (selItemControl == null) {
        return DefaultSelectableControl;
      }

      return selItemControl;
          
    }

    /// <summary>
    /// With the base versions of these two mappings, GetNextControl returns
    /// DefaultSelectableControl whenever it is given a non-null control.
    /// </summary>
    protected virtual AlertsFieldTags GetFieldTagForControl(Control control) {
      return AlertsFieldTags.FldNone;
    }

    protected virtual Control GetControlForFieldTag(AlertsFieldTags tag) {
      return null;
    }

    protected Control myErrorControl;
    protected Control myLastActiveControl;
    #region implementation

    public CheckBox chkEnabled;
    public PassControlTextBox txtNote;
    public PassControlTextBox txtEMailSubject;

    /// <summary>
    /// Callbacks set by the owning grid; ProcessDialogKey and OnDeleteRow call them only when they
    /// are non-null.
    /// </summary>
    public VoidFunction EnterPressed;
    public VoidFunction EscapePressed;
    public VoidFunctionBool TabPressed;
    public BoolFunction LeftPressed;
    public BoolFunction RightPressed;
    public BoolFunction UpPressed;
    public BoolFunction DownPressed;
    public BoolFunction DeletePressed;

    public GridRowEditor()
    {
      SetStyle(ControlStyles.ResizeRedraw, true);
      SetStyle(ControlStyles.UserPaint,    true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);

      InitializeComponent();
      DalleZo.Windows.Forms.Utility.MenuFont.ImbueInto(this);
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
        GC.SuppressFinalize(this);
      if( disposing )
        if (components != null) 
          components.Dispose();
      base.Dispose( disposing );
    }

#region Component Designer generated code
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private Container components = null;

    private Control myComboControl = null;

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.chkEnabled = new CheckBox();
      this.txtNote = new PassControlTextBox();
      this.txtEMailSubject = new PassControlTextBox();
      this.SuspendLayout();

      this.chkEnabled.CheckAlign = ContentAlignment.MiddleCenter;
      this.chkEnabled.FlatStyle = FlatStyle.Flat;
      this.chkEnabled.Location = new System.Drawing.Point(24, 2);
      this.chkEnabled.Name = "chkEnabled";
      this.chkEnabled.Size = new System.Drawing.Size(72, 21);
      this.chkEnabled.TabIndex = 1;
      this.chkEnabled.CheckedChanged += new System.EventHandler(AnythingChanged);

      this.txtNote.BorderStyle = BorderStyle.None;
      this.txtNote.Location = new System.Drawing.Point(544, 4);
      this.txtNote.Name = "txtNote";
      this.txtNote.Size = new System.Drawing.Size(168, 14);
      this.txtNote.TabIndex = 7;
      this.txtNote.Text = "";
      this.txtNote.TextChanged += new System.EventHandler(AnythingChanged);

      this.txtEMailSubject.BorderStyle = BorderStyle.None;
      this.txtEMailSubject.Location = new System.Drawing.Point(544, 4);
      this.txtEMailSubject.Name = "txtEMailSubject";
      this.txtEMailSubject.Size = new System.Drawing.Size(168, 14);
      this.txtEMailSubject.TabIndex = 8;
      this.txtEMailSubject.Text = "";
      this.txtEMailSubject.TextChanged += new System.EventHandler(AnythingChanged);

      this.BackColor = SystemColors.Window;
      this.Controls.AddRange(new Control[] {this.chkEnabled,
                                             this.txtNote, this.txtEMailSubject});
      this.Name = "GridRowEditor";
      this.Size = new System.Drawing.Size(728, 23);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// All child controls present at call time share one context menu, so this must be called after
    /// a subclass has added its controls.
    /// </summary>
    protected void FinishInitializing(){
      ContextMenu cMenu = new ContextMenu(new MenuItem[]{new MenuItem("Delete Row", new EventHandler(OnDeleteRow))});
      foreach (Control c in Controls){
        c.ContextMenu = cMenu;
      }
    }
    protected override void OnLayout(LayoutEventArgs levent) {
      base.OnLayout(levent);
      // A throwaway ComboBox with the row's font sets the row height. For example, a combo height
      // of 21 and a 3D border height of 2 give 21 - 4 + 3 = 20. A 14 pixel text box in that row
      // gets Top (20 - 14 + 1) / 2 = 3.
      ComboBox cb = new ComboBox();
      cb.Font = this.Font;
      Height = cb.Height - 2 * SystemInformation.Border3DSize.Height + 2 + 1;

      //recalculate all the child control sizes
      //bar the text box
      foreach (Control c in Controls) {
        if (c is Label) {
          c.Height = Height - 3;
          c.Top = 1;
        } else if (c is TextBox) {
          c.Top = (Height - c.Height + 1) / 2;
        } else if (c is CroppedDateTimePicker) {
          c.Top = 1;
        } else if (c is CroppedCombo) {
          c.Top = 1;
        } else if (c is CheckBox) {
          c.Height = Height - 3;
          c.Top = 2;
        } else if (c is SymbolEdit) {
          c.Height = Height - 2;
          c.Top = 1;
        } else if (c is SymbolEditWithHistory) {
          c.Height = Height - 2;
          c.Top = 1;
        } else if (c is ComboBoxWithHistory) {
          c.Height = Height - 2;
          c.Top = 1;
        } else {
          c.Height = Height - 3;
          c.Top = 1;
        }
      }
    }
    /// <summary>
    /// Runs a key through the same handling as a dialog key.
    /// </summary>
    protected void OnHandleKey(Keys k) {
      ProcessDialogKey(k);   
    }
     
    /// <summary>
    /// Enter, Escape and Tab are posted through MessageQueuePoster and reported as handled. Tab
    /// matches with or without Shift, and Shift is passed on as the backward flag. Arrow keys call
    /// their delegate directly, and its result decides whether the key counts as handled. Keys with
    /// other modifiers, unmatched keys and missing delegates return false without calling
    /// base.ProcessDialogKey.
    /// </summary>
    protected override bool ProcessDialogKey(Keys k) {
      if (k == Keys.Enter) {
        if (EnterPressed != null) {
          MessageQueuePoster.Post(EnterPressed);
          return true;
        }
      } else if (k == Keys.Escape) {
          if (EscapePressed != null) {
            MessageQueuePoster.Post(EscapePressed);
            return true;
          }
      } else if ((k & ~Keys.Shift) == Keys.Tab) {
          if (TabPressed != null) {
            MessageQueuePoster.Post(TabPressed, (k & Keys.Shift) == Keys.Shift);
            return true;
          }
      } else if (k == Keys.Left) {
        if (LeftPressed != null) {
          return LeftPressed();
        }
      } else if (k == Keys.Right) {
          if (RightPressed != null) {
            return RightPressed();
          }
      } else if (k == Keys.Down) {
          if (DownPressed != null) {
            return DownPressed();
          }
      } else if (k == Keys.Up) {
          if (UpPressed != null) {
            return UpPressed();
          }
      } else {}
      
      return false;
    }

    /// <summary>
    /// Separators are drawn at running totals minus one, and none is drawn after the last column.
    /// For example, widths 50, 80 and 60 give lines at x 49 and 129. The focus rectangle is drawn
    /// on every paint.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e) {
      Graphics g = e.Graphics;
      g.FillRectangle(SystemBrushes.Window, e.ClipRectangle);
      if (myWidths != null) {
        int right = 0;
        for (int i = 0; i < myWidths.Length - 1; ++i) {
          right = right + myWidths[i];
          g.DrawLine(SystemPens.Control, right - 1, 0, right - 1, Height - 1);
        }
      }

      base.OnPaint(e);

      ControlPaint.DrawFocusRectangle(g, ClientRectangle);
    }

    protected override void OnFontChanged(EventArgs e) {
      base.OnFontChanged(e);
      // recalc new combo height
      if (myComboControl != null) {
        Height = myComboControl.Height + 2;
      }
    }

    /// <summary>
    /// New and NewInvalid become NewChanged, while Done and Invalid become Changed. Other states
    /// are left as they are, and the second test never matches the result of the first.
    /// </summary>
    protected virtual void AnythingChanged(object sender, EventArgs e) {
      if (State == EditState.New || State == EditState.NewInvalid) {
        State = EditState.NewChanged;
      }
      if (State == EditState.Done || State == EditState.Invalid) {
        State = EditState.Changed;
      }
    }
    
    /// <summary>
    /// A row in New or NewChanged is handled like Escape, and any other state calls DeletePressed.
    /// Both are called directly rather than posted.
    /// </summary>
    private void OnDeleteRow(object sender, EventArgs e) {
      if (State == EditState.New || State == EditState.NewChanged) {
        if (EscapePressed != null) {
          EscapePressed();
        }
      } else if (DeletePressed != null) {
        DeletePressed();
      }
    }




#endregion
#endregion
  }
}
