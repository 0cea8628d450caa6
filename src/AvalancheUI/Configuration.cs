/*
 * Holds the persisted configuration: an ordered list of workspaces, plus legacy main-window state
 * and the symbol auto-conversion flag, saved and restored through custom ISerializable members.
 * WorkspaceCollection makes the configuration the Owner of each workspace it receives and raises
 * added or removed events carrying the index. Configuration walks that collection to find
 * workspaces and windows, wake or suspend workspaces, gather forms and list workspaces as DOM
 * sub-objects. The StreamingContext property lets a host supply the serialization context through
 * a delegate and falls back to a file context.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;

using DalleZo.Utility.Undo;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche;

using DalleZo.Avalanche.PlugIn;

namespace AvalancheUI
{
public delegate StreamingContext GetStreamingContext();
/// <summary>
/// Raised after the insert, with the position the workspace now holds; WorkspaceRemoved gets the
/// position it held before removal.
/// </summary>
public delegate void WorkspaceAdded(Workspace workspace, int index);
public delegate void WorkspaceRemoved(Workspace workspace, int index);

  [Serializable]
  public class Configuration : IDisposable, ISerializable, DomObjectContainer, AvalancheEnvironmentForms
  {
    public	int Version;
    public  DateTime FileCreationUtcTime = DateTime.MaxValue;	// file creation time
    public bool AutoConvertSymbols;


    #region Constructors ==========================================================

    /// <summary>
    /// A new configuration always starts with one workspace named "Page-1" and with auto-conversion
    /// on.
    /// </summary>
    public Configuration()
    {
      myWorkspaces = new WorkspaceCollection(this);
      myWorkspaces.Add(new Workspace("Page-1"));

      AutoConvertSymbols = true;
    }


    /// <summary>
    /// Deserialization constructor: restored workspaces get this configuration as their owner
    /// without raising events. Data saved without an AutoConvertSymbols entry makes GetBoolean
    /// throw, and auto-conversion is then off, unlike in a new configuration.
    /// </summary>
    public Configuration(SerializationInfo info, StreamingContext context)
    {
      Workspace[] readInWorkspaces = (Workspace[]) info.GetValue("Workspaces", typeof(Workspace[]));
      myWorkspaces = new WorkspaceCollection(this, readInWorkspaces);
      LegacyWindowState = (FormWindowState) info.GetValue("WindowState", typeof(FormWindowState));
      LegacyBounds = (Rectangle) info.GetValue("Bounds", typeof(Rectangle));
      
      try {
        AutoConvertSymbols = info.GetBoolean("AutoConvertSymbols");
      } catch {
        AutoConvertSymbols= false;
      }
    }

    #endregion Constructors ==========================================================

    #region Serialization/Deserialization ==========================================================

    /// <summary>
    /// The key names must match those read by the deserialization constructor; workspaces are
    /// stored as a plain array in collection order.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      Workspace[] readInWorkspaces = myWorkspaces.AsArray();
      info.AddValue("Workspaces", readInWorkspaces);
      info.AddValue("WindowState", LegacyWindowState);
      info.AddValue("Bounds", LegacyBounds);
      info.AddValue("AutoConvertSymbols", AutoConvertSymbols);
    }

    #endregion Serialization/Deserialization ==========================================================

    #region Getting Members =======================================================

    public WorkspaceCollection Workspaces { get { return myWorkspaces; } }

    #endregion Getting Members =======================================================

    private GetStreamingContext myOnGetStreamingContext;
    public GetStreamingContext GetStreamingContext { set { myOnGetStreamingContext = value; } }
   
    public StreamingContext StreamingContext
    {
      get
      {
        return myOnGetStreamingContext != null ?
                                               myOnGetStreamingContext() :
                                               new StreamingContext(StreamingContextStates.File);
      }
    }

    #region Methods =================================================================


    #region IDisposable Members ==========================================================

    public void	Dispose()
    {
      // Destroys every workspace but leaves them in the collection.
      foreach(Workspace w in myWorkspaces) { w.Destroy(); }
    } 

    #endregion IDisposable Members ==========================================================

    public Workspace FindWorkspaceNamed(string name)
    {
      // Exact, case-sensitive name match; returns the first match or null.
      foreach(Workspace w in myWorkspaces) { if(w.Name == name) return w; };
      return null;
    }

    public Window FindWindowFromTemplate(string templateMoniker)
    {
      foreach(Workspace w in Workspaces)
      {
        Window window = w.FindWindowFromTemplate(templateMoniker);
        if(window != null) return window;
      }

      return null;
    }

    /// <summary>
    /// Gathers matching windows from each workspace in collection order. A workspace whose
    /// didntSuspend out value is true is reported in wakenUpWorkspaces, an array of the kind
    /// SuspendWorkspaces accepts.
    /// </summary>
    public Window[] FindAllWindowsFromTemplate(string templateMoniker, out Workspace[] wakenUpWorkspaces)
    {
      ArrayList workspaces = new ArrayList();
      ArrayList windows = new ArrayList();

      foreach(Workspace w in Workspaces)
      {
        bool didntSuspend;
        Window[] localWindows = w.FindAllWindowsFromTemplate(templateMoniker, out didntSuspend);
        
        if(didntSuspend)  workspaces.Add(w);
        windows.AddRange(localWindows);  
      }

      wakenUpWorkspaces = (Workspace[]) workspaces.ToArray(typeof(Workspace));
      return (Window[]) windows.ToArray(typeof(Window));
    }

    public Window[] FindAllWindowsFromTemplate(string templateMoniker)
    {
      Workspace[] wakenUpWorkspaces;
      return this.FindAllWindowsFromTemplate(templateMoniker, out wakenUpWorkspaces);
    }

    /// <summary>
    /// Only suspended workspaces are woken, and exactly those are returned.
    /// </summary>
    public Workspace[] WakeUpAllWorkspaces()
    {
      ArrayList wokenUpWorkspaces = new ArrayList();

      foreach(Workspace w in Workspaces)
        if(w.Suspended)
        {
          w.WakeUp();
          wokenUpWorkspaces.Add(w);
        }

      return (Workspace[]) wokenUpWorkspaces.ToArray(typeof(Workspace));
    }


    /// <summary>
    /// Workspaces not in this configuration are skipped; membership is tested through IndexOf,
    /// which compares with Equals.
    /// </summary>
    public void SuspendWorkspaces(Workspace[] workspaces)
    {
      foreach(Workspace w in workspaces)
        if(Workspaces.IndexOf(w) >= 0)
        {
          w.Suspend();
        }
    }
      #endregion Methods =================================================================


      #region Undo ================================================================
      
      Rectangle myLegacyBounds;
      public Rectangle LegacyBounds
      {
        get
        {
          return myLegacyBounds;
        }
        set
        {
          myLegacyBounds = value;
        }
      }

      
      WorkspaceCollection myWorkspaces;
      FormWindowState myLegacyWindowState;


      public FormWindowState LegacyWindowState
      {
        get
        {
          return myLegacyWindowState;
        }
        set
        {
          myLegacyWindowState = value;
        }
      }


    #region DomObjectContainer Members ==========================================================

    public void	GetDomSubObjects(DomObjectCollection collection)
    {
      // Keys come from the position, so the third workspace is "Workspace#2" and the keys shift
      // whenever a workspace is inserted or removed.
      for(int i = 0; i < myWorkspaces.Count; i++)
        collection.Add("Workspace#"+i, myWorkspaces[i]);
    }

    #endregion DomObjectContainer Members ==========================================================

      #endregion Undo ================================================================

    #region Serialization


    /// <summary>
    /// Ordered list of workspaces in which every insertion path (Add and Insert) assigns the owning
    /// configuration and raises WorkspaceAdded.
    /// </summary>
    [Serializable]
    public class WorkspaceCollection : IEnumerable
    {
      WorkspaceAdded myWorkspaceAdded;
      WorkspaceRemoved myWorkspaceRemoved;
      
      public event WorkspaceAdded WorkspaceAdded
      {
        add
        {
          myWorkspaceAdded += value;
        }
        remove
        {
          myWorkspaceAdded -= value;
        }
      }

      public event WorkspaceRemoved WorkspaceRemoved
      {
        add
        {
          myWorkspaceRemoved += value;
        }
        remove
        {
          myWorkspaceRemoved -= value;
        }
      }

      public WorkspaceCollection(Configuration config)
      {
        myWorkspaces = new ArrayList();
        myConfig = config;
      }

      public WorkspaceCollection(Configuration config, Workspace[] workspaces)
      {
        myWorkspaces = new ArrayList(workspaces);
        foreach(Workspace ws in myWorkspaces) ws.Owner = config;
        myConfig = config;
      }

      public Workspace[] AsArray()
      {
        return (Workspace[]) myWorkspaces.ToArray(typeof(Workspace));
      }

      ArrayList myWorkspaces;
      Configuration myConfig;

      /// <summary>
      /// The setter replaces an entry without setting Owner or raising any event.
      /// </summary>
      public Workspace this[int index]
      {
        get	{ return (Workspace) myWorkspaces[index]; }
        set	{ myWorkspaces[index] = value; }
      }

      #region IEnumerable Members ========================================================

      public IEnumerator GetEnumerator()
      {
        return myWorkspaces.GetEnumerator();
      }

      #endregion IEnumerable Members ========================================================

      public void Add(Workspace workspace)
      {
        workspace.Owner = myConfig;
        Insert(Count, workspace);
      }


      /// <summary>
      /// Checks the arguments before changing anything. Index may equal Count, which appends, and
      /// the event fires only after the insert.
      /// </summary>
      public void Insert(int index, Workspace workspace)
      {
        Param.NotNull(workspace);
        Param.Check(0 <= index && index <= Count);
                
        workspace.Owner = myConfig;
        myWorkspaces.Insert(index, workspace);
        if (myWorkspaceAdded != null) myWorkspaceAdded(workspace, index);
      }

      public int Count	{ get { return myWorkspaces.Count; } }



      /// <summary>
      /// The workspace is read before removal so the event gets it together with its old index.
      /// </summary>
      public void RemoveAt(int index)
      {
        Param.Check(0 <= index && index < Count);

        Workspace ws = this[index];
        myWorkspaces.RemoveAt(index);
        if(myWorkspaceRemoved != null) myWorkspaceRemoved(ws, index);
      }


      /// <summary>
      /// A workspace not in the collection reaches RemoveAt as -1, outside the range that RemoveAt
      /// checks.
      /// </summary>
      public void Remove(Workspace workspace)
      {
        this.RemoveAt(this.IndexOf(workspace));
      }

      
      public int IndexOf(Workspace workspace)
      {
        return myWorkspaces.IndexOf(workspace);
      }
    }

    #endregion Serialization


    #region AvalancheEnvironment Members ==========================================================

    /// <summary>
    /// The configuration is the top of the environment chain, so it has no parent.
    /// </summary>
    public	AvalancheEnvironmentForms	ParentEnvironment	{ get { return null; }	}
    public	string						AvalancheEnvironmentName	{ get { return "All Windows"; } }

    /// <summary>
    /// Concatenates the forms of every workspace in collection order; each call builds a new array.
    /// </summary>
    public	AvalancheForm[]				FormSet	
    {
      get	
      {
        ArrayList	forms	= new ArrayList();

        foreach(AvalancheEnvironmentForms env in myWorkspaces)
          forms.AddRange(env.FormSet);

        return (AvalancheForm[])	forms.ToArray(typeof(AvalancheForm));
      }
    }
    
    /// <summary>
    /// Same as FormSet, but only workspaces whose Active is true contribute.
    /// </summary>
    public	AvalancheForm[]				ActiveFormSet	
    {
      get	
      {
        ArrayList	forms	= new ArrayList();

        foreach(Workspace ws in myWorkspaces)
          if (ws.Active) forms.AddRange(((AvalancheEnvironmentForms)ws).FormSet);

        return (AvalancheForm[])	forms.ToArray(typeof(AvalancheForm));
      }
    }

    #endregion AvalancheEnvironment Members ==========================================================
  }
}
