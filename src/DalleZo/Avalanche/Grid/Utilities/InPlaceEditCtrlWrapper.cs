/*
 * Wraps any WinForms control as an in-place grid editor. Activate parents, positions, shows and
 * focuses the control, then registers it with SingleInstanceManager and, if it is not yet tracked,
 * with EditorTracker. Enter commits through Deactivate(false), which raises ValidateEvent first
 * and leaves the editor open on an error. Escape, an EditorTracker signal, a discard from
 * SingleInstanceManager, or losing focus while untracked each cancel through Deactivate(true).
 * Ending an edit hides the control, undoes its registrations and raises InPlaceEditEndEvent, and
 * text moves in and out through GetResult and SetResult as arrays of at most one string.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvalancheResources;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using Rectangle = System.Drawing.Rectangle;

namespace DalleZo.Avalanche.Grid.Utilities
{
/// <summary>
/// ValidateEvent handlers fill this in. Deactivate reads IsError to keep the editor open and
/// IsWarning to show a notice and still close; Message and Column go into the notification.
/// </summary>
public class InPlaceEditValidateEvArgs : EventArgs
{
    public bool IsError = false;
    public bool IsWarning = false;
    public bool IsExpressionInOldFormat = false;
    public string Message = "";
    public int Column = 0;
}

public class InPlaceEditCtrlWrapper : IInPlaceEditor, ISingleInstance
{
    bool myExpandToFullRow = false;
    public InPlaceEditCtrlWrapper(Control c) : this(c, false)
    {
    }

    /// <summary>
    /// The control must be non-null. Its KeyDown and LostFocus stay hooked until Dispose.
    /// </summary>
    public InPlaceEditCtrlWrapper(Control c, bool expandToFullRow)
    {
        Param.check(c != null);
        myControl = c;
        myIsActive = false;
        myControl.KeyDown += new KeyEventHandler(procKeyDown);
        myControl.LostFocus += new EventHandler(procLostFocus);
        myExpandToFullRow = expandToFullRow;
    }

    public bool ExpandToFullRow
    {
        get
        {
            return myExpandToFullRow;
        }
        set
        {
            myExpandToFullRow = value;
        }
    }

    // IInPlaceEditor:

    public Control Control
    {
        get
        {
            return myControl;
        }
    }

    /// <summary>
    /// Owns the control: it unregisters, unhooks both handlers, then disposes the control and drops
    /// the reference. Focus is the only member that checks for the null left behind.
    /// </summary>
    public void Dispose()
    {
        SingleInstanceManager.Instance.Remove(this);
        myControl.KeyDown -= new KeyEventHandler(procKeyDown);
        myControl.LostFocus -= new EventHandler(procLostFocus);
        myControl.Dispose();
        myControl = null;
    }

    /// <summary>
    /// Always returns false. myEditorTracked records that this wrapper added the control to
    /// EditorTracker, so Deactivate removes only a registration it made itself.
    /// </summary>
    public bool Activate(Control parent, Rectangle bounds)
    {
        myControl.Parent = parent;
        myControl.Bounds = bounds;
        myControl.Visible = true;

        SingleInstanceManager.Instance.Set(this);
        myControl.Focus();
        myIsActive = true;
        if (myInPlaceEditControlActivated != null)
        {
            myInPlaceEditControlActivated(this);
        }
        if (!EditorTracker.Instance.IsTracking(myControl))
        {
            myEditorTracked = true;
            EditorTracker.Instance.AddUser(myControl, new EditorTracker.EventArrivedForHandle(OnEditorTrackerSignal));
        }
        return false;
    }

    public void Focus()
    {
        if(myControl != null)
            myControl.Focus();
    }

    public Rectangle Bounds
    {
        get
        {
            return myControl.Bounds;
        }
        set
        {
            myControl.Bounds = value;
        }
    }

    /// <summary>
    /// Shows the first GetResult string, or an empty string when the text is empty, with the
    /// validator's column and the message plus an Enter prompt, placed against the control. The
    /// warning variant below differs only by passing no image.
    /// </summary>
    private void showErrorNotification(InPlaceEditValidateEvArgs ea)
    {
        string fullMessage = ea.Message + "\n\nPress Enter to Continue";
        ExpressionExceptionNotification n = new
                                            ExpressionExceptionNotification(
        (GetResult().Length > 0 ? GetResult()[0] : ""),
        ea.Column,
        fullMessage,
        AvalancheImages.Stop);
        n.Show(myControl.Left,
               myControl.Height,
               myControl.Width,
               myControl);
    }

    private void showWarningNotification(InPlaceEditValidateEvArgs ea)
    {
        string fullMessage = ea.Message + "\n\nPress Enter to Continue";
        ExpressionExceptionNotification n = new
                                            ExpressionExceptionNotification(
        (GetResult().Length > 0 ? GetResult()[0] : ""),
        ea.Column,
        fullMessage,
        null);
        n.Show(myControl.Left,
               myControl.Height,
               myControl.Width,
               myControl);
    }

    /// <summary>
    /// Committing runs the validators first. On an error, a notification is shown and the method
    /// returns with the editor still active and visible so the text can be corrected. A warning is
    /// shown but the edit still ends. Cancelling skips validation, and the myIsActive guard makes
    /// any further call do nothing.
    /// </summary>
    public void Deactivate(bool isCanceled)
    {
        if (myIsActive)
        {
            if (!isCanceled && (Validate != null))
            {
                InPlaceEditValidateEvArgs ea = new InPlaceEditValidateEvArgs();
                Validate(this, ea);
                if (ea.IsError)
                {
                    showErrorNotification(ea);
                    return;
                }
                else if (ea.IsWarning)
                {
                    showWarningNotification(ea);
                }
            }

            if (myEditorTracked)
            {
                EditorTracker.Instance.RemoveUser(myControl);
            }
            // Cleared before the control is hidden, so a LostFocus raised by hiding it finds the
            // editor inactive and does not run Deactivate again.
            myIsActive = false;
            myControl.Visible = false;
            SingleInstanceManager.Instance.Remove(this);
            OnInPlaceEditEnd(isCanceled);
        }
    }

    public virtual bool WantsToRemainActive(Control ctrlWithFocus)
    {
        return false;
    }

    InPlaceEditEndEvHandler myInPlaceEditEndEvent;

    public event InPlaceEditEndEvHandler InPlaceEditEndEvent
    {
        add
        {
            myInPlaceEditEndEvent += value;
        }
        remove
        {
            myInPlaceEditEndEvent -= value;
        }
    }

    InPlaceEditValidateEvHandler Validate;

    public event InPlaceEditValidateEvHandler ValidateEvent
    {
        add
        {
            Validate += value;
        }
        remove
        {
            Validate -= value;
        }
    }

    // ISingleInstance:

    string ISingleInstance.SingleInstanceName
    {
        get
        {
            return "InPlaceEditor";
        }
    }

    void ISingleInstance.SingleInstanceActivatedCallback()
    {}

    /// <summary>
    /// Cancels the edit when SingleInstanceManager discards this instance.
    /// </summary>
    void ISingleInstance.SingleInstanceDiscardedCallback()
    {
        Deactivate(true);
    }

    protected virtual void OnInPlaceEditEnd(bool isCanceled)
    {
        if (myInPlaceEditEndEvent != null)
            myInPlaceEditEndEvent(isCanceled);
    }

    public virtual string[] GetResult()
    {
        // Empty text yields an empty array, so callers must check the length before indexing.
        if (myControl.Text.Length == 0)
        {
            return new string[0];
        }
        else
        {
            return new string[] {
                       myControl.Text
                   };
        }
    }

    /// <summary>
    /// Any array other than exactly one element, including the empty array GetResult returns for
    /// empty text, leaves the control's text unchanged.
    /// </summary>
    public virtual void SetResult(string[] result)
    {
        if (result.Length == 1)
        {
            myControl.Text = result[0];
        }
    }

    // Private:

    private void OnEditorTrackerSignal(IntPtr handle)
    {
        Deactivate(true);
    }

    /// <summary>
    /// KeyData carries modifier flags, so only plain Enter and Escape match. Setting Handled keeps
    /// the control from acting on the key itself.
    /// </summary>
    private void procKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.KeyData) {
        case Keys.Return:
            e.Handled = true;
            Deactivate(false);
            break;
        case Keys.Escape:
            e.Handled = true;
            Deactivate(true);
            break;
        default:
            break;
        }
    }

    protected Control myControl;

    InPlaceEditControlActivated myInPlaceEditControlActivated;

    public event InPlaceEditControlActivated InPlaceEditControlActivated
    {
        add
        {
            myInPlaceEditControlActivated += value;
        }
        remove
        {
            myInPlaceEditControlActivated -= value;
        }
    }

    /// <summary>
    /// While EditorTracker tracks the control, focus loss alone does not cancel; the tracker's
    /// signal through OnEditorTrackerSignal does that instead.
    /// </summary>
    private void procLostFocus(object sender, EventArgs e)
    {
        if (myIsActive && !EditorTracker.Instance.IsTracking(myControl))
        {
            Deactivate(true);
        }
    }

    protected bool myIsActive;
    protected bool myEditorTracked;
}

}
