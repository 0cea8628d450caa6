/*
 * Wraps a trader controller from ComponentControllerFactory behind a host-facing API whose bool
 * parameters and returns are marshaled as single bytes for unmanaged callers. The constructor may
 * subscribe process-wide exception handlers, builds a fill-docked parent UserControl and
 * initializes the controller inside it. Every forwarding member calls its private Unsafe
 * counterpart only while m_error is empty and passes any exception to handleError instead of
 * rethrowing. The exception handlers are removed when loading completes, when Detach is called, or
 * when the constructor ends with m_error set.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using QUAREVIA.Trader.ComponentController;
using QUAREVIA.Trader.Services;

internal sealed partial class TraderControlWrapper
{
    /// <summary>
    /// The steps run in a fixed order: store the callback, maybe hook the exception events, create
    /// the parent control, then initialize, so the handlers are already in place while
    /// initialization runs.
    /// </summary>
    unsafe public TraderControlWrapper(IControlCreationCallback* callback,
        [MarshalAs(UnmanagedType.U1)] bool recreate, [MarshalAs(UnmanagedType.U1)] bool isActiveX)
    {
        m_loadCompleted = false;
        this.m_callback = callback;

        // Reads a non-public static property of Application through reflection; when it is true,
        // the handlers here are not added.
        var handlerAttached = isCustomThreadExceptionHandlerAttached();
        if (!handlerAttached)
        {
            AppDomain.CurrentDomain.UnhandledException += onUnhandled;
            Application.ThreadException += onThreadException;
        }
        // Created before initialization, so TraderControl returns a control even when
        // initialization throws.
        m_parentControl = new UserControl();
        m_parentControl.Dock = DockStyle.Fill;

        if (string.IsNullOrEmpty(m_error))
        {
            try
            {
                this.initializeUnsafe(recreate, isActiveX);
            }
            catch (Exception ex)
            {
                handleError(ex.ToString(), null);
            }
        }

        // Removing a handler that was never added does nothing, so this is harmless when the
        // subscription at the top was skipped.
        if (!string.IsNullOrEmpty(m_error))
        {
            AppDomain.CurrentDomain.UnhandledException -= onUnhandled;
            Application.ThreadException -= onThreadException;
        }
    }

    /// <summary>
    /// Clears the stored callback pointer and drops both exception handlers; the controller
    /// subscriptions stay as they are.
    /// </summary>
    unsafe public void Detach()
    {
        m_callback = null;
        AppDomain.CurrentDomain.UnhandledException -= onUnhandled;
        Application.ThreadException -= onThreadException;
    }

    public UserControl TraderControl { get { return m_parentControl; } }

    public string ErrorText { get { return m_error; } }

    /// <summary>
    /// Converts the brand icon's handle into a native HICON pointer for unmanaged callers.
    /// </summary>
    unsafe public HICON__* BrandIcon { get { return (HICON__*)QUAREVIA.Trader.Brand.BrandInfo.PartnerIcon.Handle.ToPointer(); } }

    public bool InitializationFailed
    {
        // U1 marshals the result as a one-byte bool rather than the default four-byte one.
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return !string.IsNullOrEmpty(m_error);
        }
    }

    /// <summary>
    /// For example, an exceptionText of "X" yields ERROR_TEXT, then a newline, then "X".
    /// </summary>
    public static string ComposeLogMessage(string exceptionText)
    {
        return ERROR_TEXT + Environment.NewLine + exceptionText;
    }

    /// <summary>
    /// This guard-and-forward pattern repeats below: nothing is forwarded once m_error is set, and
    /// a failing call returns normally after handleError.
    /// </summary>
    public void Logon(string userName, string password)
    {
        if (string.IsNullOrEmpty(m_error))
        {
            try
            {
                this.logonUnsafe(userName, password);
            }
            catch (Exception ex)
            {
                handleError(ex.ToString(), null);
            }
        }
    }

    public void Logoff([MarshalAs(UnmanagedType.U1)] bool isForcedLogoff)
    {
        if (string.IsNullOrEmpty(m_error))
        {
            try
            {
                this.logoffUnsafe(isForcedLogoff);
            }
            catch (Exception ex)
            {
                handleError(ex.ToString(), null);
            }
        }
    }

    public void ProposeSymbol(string symbol)
    {
        if (string.IsNullOrEmpty(m_error))
        {
            try
            {
                this.proposeSymbolUnsafe(symbol);
            }
            catch (Exception ex)
            {
                handleError(ex.ToString(), null);
            }
        }
    }

    public void SyncLogoff()
    {
        if (string.IsNullOrEmpty(m_error))
        {
            try
            {
                this.syncLogoffUnsafe();
            }
            catch (Exception ex)
            {
                handleError(ex.ToString(), null);
            }
        }
    }

    /// <summary>
    /// Returns Loggedout when an error is already recorded or when reading the controller's state
    /// throws.
    /// </summary>
    public eLoginState State
    {
        get
        {
            var loginState = eLoginState.Loggedout;
            if (string.IsNullOrEmpty(m_error))
            {
                try
                {
                    loginState = this.getStateUnsafe();
                }
                catch (Exception ex)
                {
                    handleError(ex.ToString(), null);
                }
            }

            return loginState;
        }
    }

    /// <summary>
    /// The getter returns an empty string in the same failure cases; the setter silently drops the
    /// value.
    /// </summary>
    public string UserId
    {
        get
        {
            string result = "";
            if (string.IsNullOrEmpty(m_error))
            {
                try
                {
                    result = this.getUserIdUnsafe();
                }
                catch (Exception ex)
                {
                    handleError(ex.ToString(), null);
                }
            }

            return result;
        }

        set
        {
            if (string.IsNullOrEmpty(m_error))
            {
                try
                {
                    this.setUserIdUnsafe(value);
                }
                catch (Exception ex)
                {
                    handleError(ex.ToString(), null);
                }
            }
        }
    }

    /// <summary>
    /// Subscriptions are forwarded straight to the controller, so a handler added after an error is
    /// recorded is ignored without notice.
    /// </summary>
    public event Action HelpRequested
    {
        add
        {
            if (string.IsNullOrEmpty(m_error))
            {
                try
                {
                    addRemoveHelpRequestedUnsafe(value, true);
                }
                catch (Exception ex)
                {
                    handleError(ex.ToString(), null);
                }
            }
        }

        remove
        {
            if (string.IsNullOrEmpty(m_error))
            {
                try
                {
                    addRemoveHelpRequestedUnsafe(value, false);
                }
                catch (Exception ex)
                {
                    handleError(ex.ToString(), null);
                }
            }
        }
    }

    public event Action<string> LocalizedMessageReceived
    {
        add
        {
            if (string.IsNullOrEmpty(m_error))
            {
                try
                {
                    addRemoveLocalizedMessageReceivedUnsafe(value, true);
                }
                catch (Exception ex)
                {
                    handleError(ex.ToString(), null);
                }
            }
        }

        remove
        {
            if (string.IsNullOrEmpty(m_error))
            {
                try
                {
                    addRemoveLocalizedMessageReceivedUnsafe(value, false);
                }
                catch (Exception ex)
                {
                    handleError(ex.ToString(), null);
                }
            }
        }
    }

    public event Action<string> ConnectionStatusChanged
    {
        add
        {
            if (string.IsNullOrEmpty(m_error))
            {
                try
                {
                    addRemoveConnectionStatusChangedUnsafe(value, true);
                }
                catch (Exception ex)
                {
                    handleError(ex.ToString(), null);
                }
            }
        }

        remove
        {
            if (string.IsNullOrEmpty(m_error))
            {
                try
                {
                    addRemoveConnectionStatusChangedUnsafe(value, false);
                }
                catch (Exception ex)
                {
                    handleError(ex.ToString(), null);
                }
            }
        }
    }

    /// <summary>
    /// Unlike the other events, handlers are kept in m_loadCompletedHandler and are not forwarded,
    /// so subscribing works even when m_error is set; the event is raised from processInitialized.
    /// </summary>
    public event Action LoadCompleted
    {
        add
        {
            m_loadCompletedHandler += value;
        }

        remove
        {
            m_loadCompletedHandler -= value;
        }
    }

    /// <summary>
    /// Removes every existing child of the container before adding control; layout stays suspended
    /// during the change and resumes in finally even if a step throws.
    /// </summary>
    public static void PlaceControlOnContainer(UserControl control, UserControl container)
    {
        container.SuspendLayout();
        try
        {
            container.Controls.Clear();
            container.Controls.Add(control);
            control.Size = container.Size;
            control.Dock = DockStyle.Fill;
        }
        finally
        {
            container.ResumeLayout(true);
        }
    }

    public static void SetCurrentSynchronizationContext()
    {
        ComponentControllerFactory.SetCurrentSynchronizationContext();
    }

    private void initializeUnsafe([MarshalAs(UnmanagedType.U1)] bool recreate, [MarshalAs(UnmanagedType.U1)] bool isActiveX)
    {
        // It's important to initialize this field before the controller's initialization. We need this information in the
        // events' handlers.
        m_traderCtlr = ComponentControllerFactory.GetTraderControl(isActiveX);
        // recreate is passed through to the factory that supplies the visible control.
        var traderCtrl = ComponentControllerFactory.GetUserControl(recreate);
        PlaceControlOnContainer(traderCtrl, m_parentControl);

        // Both handlers are attached before SyncLogoff runs.
        m_traderCtlr.LoadCompleted += processLoadCompleted;
        m_traderCtlr.Initialized += processInitialized;
        m_traderCtlr.SyncLogoff();
    }

    private void logonUnsafe(string userName, string password)
    {
        m_traderCtlr.Logon(userName, password);
    }

    private void logoffUnsafe([MarshalAs(UnmanagedType.U1)] bool isForcedLogoff)
    {
        m_traderCtlr.Logoff(isForcedLogoff);
    }

    private void proposeSymbolUnsafe(string symbol)
    {
        m_traderCtlr.ProposeSymbol(symbol);
    }

    private void syncLogoffUnsafe()
    {
        m_traderCtlr.SyncLogoff();
    }

    private eLoginState getStateUnsafe()
    {
        return m_traderCtlr.LogonState;
    }

    private string getUserIdUnsafe()
    {
        return m_traderCtlr.ClientId;
    }

    private void setUserIdUnsafe(string userId)
    {
        m_traderCtlr.ClientId = userId;
    }

    /// <summary>
    /// add selects between subscribing and unsubscribing the same delegate.
    /// </summary>
    private void addRemoveHelpRequestedUnsafe(Action action, [MarshalAs(UnmanagedType.U1)] bool add)
    {
        if (add)
        {
            m_traderCtlr.HelpRequested += action;
        }
        else
        {
            m_traderCtlr.HelpRequested -= action;
        }
    }

    private void addRemoveLocalizedMessageReceivedUnsafe(Action<string> action, [MarshalAs(UnmanagedType.U1)] bool add)
    {
        if (add)
        {
            m_traderCtlr.LocalizedMessageReceived += action;
        }
        else
        {
            m_traderCtlr.LocalizedMessageReceived -= action;
        }
    }

    private void addRemoveConnectionStatusChangedUnsafe(Action<string> action, [MarshalAs(UnmanagedType.U1)] bool add)
    {
        if (add)
        {
            m_traderCtlr.ConnectionStatusChanged += action;
        }
        else
        {
            m_traderCtlr.ConnectionStatusChanged -= action;
        }
    }

    /// <summary>
    /// Unsubscribes itself first, so LoadCompleted subscribers are invoked at most once per
    /// subscription of this handler.
    /// </summary>
    private void processInitialized()
    {
        m_traderCtlr.Initialized -= processInitialized;
        // Copying to a local keeps an unsubscribe between the null check and the invoke from
        // leaving a null delegate to call.
        var LoadCompletedCopy = m_loadCompletedHandler;
        if (!ReferenceEquals(LoadCompletedCopy, null))
        {
            LoadCompletedCopy.Invoke();
        }
    }

    /// <summary>
    /// Marks loading as done and detaches from both the controller event and the process-wide
    /// exception events.
    /// </summary>
    private void processLoadCompleted()
    {
        m_loadCompleted = true;
        m_traderCtlr.LoadCompleted -= processLoadCompleted;
        AppDomain.CurrentDomain.UnhandledException -= onUnhandled;
        Application.ThreadException -= onThreadException;
    }

    private void detachFromUnhandled()
    {
        AppDomain.CurrentDomain.UnhandledException -= onUnhandled;
        Application.ThreadException -= onThreadException;
    }

    /// <summary>
    /// The property is read from the Application type itself, so null is passed as the target
    /// instance.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    private bool isCustomThreadExceptionHandlerAttached()
    {
        return (bool)typeof(Application).GetProperty("CustomThreadExceptionHandlerAttached",
             BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
    }

    /// <summary>
    /// Set by initializeUnsafe and used by every Unsafe helper.
    /// </summary>
    private ITraderControl m_traderCtlr;
    private UserControl m_parentControl;
    /// <summary>
    /// Non-empty means a failure is recorded; the constructor, every forwarding member and
    /// InitializationFailed test it.
    /// </summary>
    private string m_error;
    /// <summary>
    /// Raw pointer supplied by the constructor; Detach sets it to null.
    /// </summary>
    unsafe private IControlCreationCallback* m_callback;
    private bool m_loadCompleted;
    /// <summary>
    /// Multicast delegate built by the LoadCompleted accessors and invoked from processInitialized.
    /// </summary>
    private Action m_loadCompletedHandler;

    /// <summary>
    /// Prefix used by ComposeLogMessage; it is a public non-readonly static, so any code can
    /// replace it.
    /// </summary>
    public static string ERROR_TEXT = "The ActiveX control failed to initialize." +
        Environment.NewLine + "Please contact QUAREVIA Customer Support.";
}
