/*
 * Watches window messages for clicks, menu activation and certain key presses, and passes the
 * handle each message was aimed at to the handlers of registered controls. Callers feed messages
 * through TrackPreFilterMessage and TrackWndProcMessage on the shared Instance. AddUser,
 * AddPeerControl and RemoveUser keep a table of users and a flat list of controls whose clicks get
 * narrower treatment. Suspended users stay registered but are not notified.
 */
namespace DalleZo.Windows.Forms.Utility
{
  using System;
  using System.Collections;
  using System.Reflection;
  using System.Windows.Forms;

  using DalleZo.Utility;

  public class EditorTracker
  {
    
    public static readonly EditorTracker Instance = new EditorTracker();
    public delegate void EventArrivedForHandle(IntPtr handle);

    private const int WM_INITMENU = 0x0116;
    private const int WM_SYSCOMMAND = 0x0112;
    private const int WM_LBUTTONDOWN = 0x0201;
    private const int WM_RBUTTONDOWN = 0x0204;
    private const int WM_MBUTTONDOWN = 0x0207;
    private const int WM_NCLBUTTONDOWN = 0x00A1;
    private const int WM_NCRBUTTONDOWN = 0x00A4;
    private const int WM_NCMBUTTONDOWN = 0x00A7;
    private const int WM_KEYDOWN = 0x0100;
    private const int WM_SYSKEYDOWN = 0x0104;

    private const int WM_CLOSE = 0x10;

    /// <summary>
    /// Holds the protected Control.IsInputKey as a MethodInfo; invoking it on a control dispatches
    /// to that control's own override.
    /// </summary>
    private static MethodInfo IsInputKeyMethodInfo = new MyIsInputKeyExtractor().GetIsInputKeyMethod();
    private static readonly int[] ourMouseMessagesToTrack = new int[]
    {WM_LBUTTONDOWN, WM_RBUTTONDOWN, WM_MBUTTONDOWN, WM_NCLBUTTONDOWN, WM_NCRBUTTONDOWN, WM_NCMBUTTONDOWN};

    private Hashtable myUsers = new Hashtable();
    /// <summary>
    /// Registered controls plus their peers; a click on one of these does not reach every user.
    /// </summary>
    private ArrayList myControlsToIgnore = new ArrayList();

    private object ourGlobalEditor;

    public void TrackWndProcMessage(ref Message msg)
    {
      if(myUsers.Count == 0)
        return;

      // Menu opening and system commands are treated like a click.
      if(msg.Msg == WM_INITMENU || msg.Msg == WM_SYSCOMMAND)
        TrackMouseMessage(ref msg);
    }

    public bool TrackPreFilterMessage(ref Message msg)
    {
      if(myUsers.Count == 0)
        return false;

      // Mouse-down messages notify users but are not consumed; every path here returns false, so
      // each message passes on.
      if(Array.IndexOf(ourMouseMessagesToTrack, msg.Msg) != -1)
      {
        TrackMouseMessage(ref msg);
        return false;
      }

      return msg.Msg == WM_KEYDOWN || msg.Msg == WM_SYSKEYDOWN ? TrackKeyDownMessage(ref msg) : false;}

    private void TrackMouseMessage(ref Message msg)
    {
      // A click inside a registered control or peer skips users that list that handle as a peer.
      // Users are collected first because a handler may change myUsers, and a Hashtable throws if
      // it is changed while being enumerated.
      if(ContainsHandle(myControlsToIgnore, msg.HWnd))
      {
        ArrayList popupEditors = new ArrayList();

        foreach(ServiceUser user in myUsers.Values)
          if(!ContainsHandle(user.PeerControls, msg.HWnd))
            popupEditors.Add(user);

        foreach(ServiceUser user in popupEditors)
          user.Notify(msg.HWnd);
      }
      else
        NotifyAllUsers(msg.HWnd);
    }

    private bool TrackKeyDownMessage(ref Message msg)
    {
      Control ctl = Control.FromHandle(msg.HWnd);
      if(ctl != null)
      {
        Keys key = (Keys) (int) msg.WParam;
        // k adds the held modifiers. For example, Ctrl+S gives key S and k S|Control; unless the
        // control takes that as input, it notifies all users.
        Keys k = (Keys) ((int) msg.WParam | (int) Control.ModifierKeys);

        if(IsInputKey(ctl, k))
          return false;

        if(Keys.F1 <= key && key <= Keys.F24)
          NotifyAllUsers(msg.HWnd);
        else if((Keys.A <= key && key <= Keys.Z) || (Keys.D0 <= key && key <= Keys.D9))
        {
          if((k & Keys.Alt) != 0 || (k & Keys.Control) != 0)
            NotifyAllUsers(msg.HWnd);
        }

        return false;
      }

      return false;
    }

    /// <summary>
    /// Deriving from Control allows binding a delegate to the protected IsInputKey and reading its
    /// MethodInfo.
    /// </summary>
    private class MyIsInputKeyExtractor : Control
    {
      private delegate bool IsInputKeyDelegate(Keys key);
      
      public MethodInfo GetIsInputKeyMethod()
      {
        return new IsInputKeyDelegate(IsInputKey).Method;
      }
    }

    private static bool IsInputKey(Control ctl, Keys key)
    {
      return (bool) IsInputKeyMethodInfo.Invoke(ctl, new object[]{key});
    }

    private static bool ContainsHandle(IEnumerable ctlCollection, IntPtr handle)
    {
      foreach(Control ctl in ctlCollection)
        if(ctl.IsHandleCreated && ctl.Handle == handle)
          return true;

      return false;
    }

    public void AddUser(Control ctrl, EventArrivedForHandle handler)
    {
      // Registering the same control again replaces its record and drops its peers.
      myUsers[ctrl] = new ServiceUser(ctrl, handler);
      myControlsToIgnore.Add(ctrl);
    }

    public void SuspendUser(Control ctrl)
    {
      // An unregistered control is ignored, because the Hashtable indexer returns null for a
      // missing key.
      if(myUsers[ctrl] != null)
        ((ServiceUser) myUsers[ctrl]).Suspended = true;
    }

    public void ReactivateUser(Control ctrl)
    {
      if(myUsers[ctrl] != null)
        ((ServiceUser) myUsers[ctrl]).Suspended = false;
    }


    /// <summary>
    /// Peers are recorded only for a registered control.
    /// </summary>
    public void AddPeerControl(Control ctrl, Control peer)
    {
      ServiceUser user = (ServiceUser) myUsers[ctrl];
      if(user != null)
      {
        myControlsToIgnore.Add(peer);
        user.PeerControls.Add(peer);
      }
    }

    public void RemoveUser(Control ctrl)
    {
      ServiceUser user = (ServiceUser) myUsers[ctrl];
      Param.NotNull(user);
      if(user != null)
      {
        myUsers.Remove(ctrl);
        myControlsToIgnore.Remove(ctrl);
        foreach(Control peer in user.PeerControls)
          myControlsToIgnore.Remove(peer);
      }
    }

    public bool IsTracking(Control control)
    {
      return myUsers.Contains(control);
    }

    private void NotifyAllUsers(IntPtr hWnd)
    {
      // Copied so that handlers may add or remove users during the loop.
      ArrayList users = new ArrayList(myUsers.Values);
      foreach(ServiceUser user in users)
        user.Notify(hWnd);
    }

    /// <summary>
    /// Registration for one control: the handler, a suspend flag checked on each notification, and
    /// the peers whose clicks this user is not told about.
    /// </summary>
    private class ServiceUser
    {
      public ServiceUser(Control ctrl, EventArrivedForHandle handler)
      {
        myControl = ctrl;
        myHandler = handler;
      }

      private Control myControl;
      private EventArrivedForHandle myHandler;
      private bool mySuspended;
      private ArrayList myPeerControls = new ArrayList();

      public void Notify(IntPtr hWnd)
      {
        if(!mySuspended)
          myHandler(hWnd);
      }

      public Control Control
      {
        get {return myControl;}
      }


      public EventArrivedForHandle Handler
      {
        get{return myHandler;}
      }
    
      public ArrayList PeerControls{get{return myPeerControls;}}

      public bool Suspended
      {
        get{return mySuspended;}
        set{mySuspended = value;}
      }
    }

     public void SetGlobalEditor(object editor)
    {
      this.ourGlobalEditor = editor;
    }

    public void  ClearGlobalEditor()
    {
      this.SetGlobalEditor(null);
    }

    public object GetGlobalEditor()
    {
      return this.ourGlobalEditor;
    }

    public bool IsGlobalEditorActive
    {
      get {return this.ourGlobalEditor != null;}
    }
    
  }
}
