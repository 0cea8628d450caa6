/*
 * Keeps a page of windows ordered back to front, hibernates it by suspending and waking its
 * windows, and writes and restores it through custom serialization. A single static one-second
 * timer counts down a shared map of inactive workspaces and suspends each one whose count runs
 * out. Setting the session-wide hibernation values through the static properties raises an event
 * that every workspace subscribes to in both constructors. Deserialization stashes values in the
 * constructor and builds the window collection only in OnDeserialization, where the workspace
 * stays suspended unless the settings or switches say to wake it. The nested WindowCollection
 * raises the workspace's add, remove and z-order events, and it reorders itself when the user
 * activates a window.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization;
using DalleZo.Avalanche;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.PlugIn;

namespace AvalancheUI
{
public delegate void WorkspaceNameChange(Workspace workspace);
/// <summary>
/// Element n of the vector is the new index of the window that was at index n before the reorder.
/// </summary>
public delegate void WindowZOrderChanged(Workspace workspace, int[] permutationVector);
public delegate void WindowAdded(Workspace workspace, Window window);
public delegate void WindowRemoved(Workspace workspace, Window window);
/// <summary>
/// Only the static ourAutoSuspendParamsChanged event uses this signature, so every live workspace
/// can react when the hibernation settings change.
/// </summary>
delegate void AutoSuspendParamsChanged();

    //<summary>A page of windows that can be hibernated and serialized</summary>
    [Serializable]
    public class Workspace: ISerializable, AvalancheEnvironmentForms, SuspendableDomObjectContainer, IDeserializationCallback
    {
    #region Hibernation

        #region Session-global settings of hibernation mode
        [Serializable]
        internal struct HibernationParams
        {
            public bool SuspendOnTime;
            public TimeSpan SuspendTime;

            /// <summary>
            /// Defaults are hibernation switched on after twenty minutes. ResetSettings reuses
            /// them, and they stay in place when LoadSettings fails.
            /// </summary>
            public static HibernationParams CreateDefault()
            {
                HibernationParams ret = new HibernationParams();
                ret.SuspendOnTime = true;
                ret.SuspendTime = new TimeSpan(0, 20, 0);

                return ret;
            }
        }

        /// <summary>
        /// This is static, so one copy is shared by every workspace. SaveSettings and LoadSettings
        /// persist it separately from the workspaces themselves.
        /// </summary>
        static HibernationParams ourHibernationParams = HibernationParams.CreateDefault();
        #endregion Session-global settings of hibernation mode

        public static bool SuspendOnTime
        {
            get
            {
                return ourHibernationParams.SuspendOnTime;
            }
            set
            {
                // The struct field is assigned in place on the static copy, and then every
                // subscribed workspace re-evaluates its countdown.
                ourHibernationParams.SuspendOnTime = value;
                if (ourAutoSuspendParamsChanged != null)
                    ourAutoSuspendParamsChanged();
            }
        }

        public static TimeSpan SuspendTime
        {
            get
            {
                return ourHibernationParams.SuspendTime;
            }
            set
            {
                ourHibernationParams.SuspendTime = value;
                if (ourAutoSuspendParamsChanged != null)
                    ourAutoSuspendParamsChanged();
            }
        }


        /// <summary>
        /// One Windows Forms timer serves all workspaces, and its ticks run on the UI thread. Each
        /// tick is treated as one second of countdown, which matches the 1000 ms interval set in
        /// StartSuspendTimer.
        /// </summary>
        static System.Windows.Forms.Timer ourAutoSuspendTimer = new System.Windows.Forms.Timer();

        //hashtable with pairs workspace->seconds to suspend
        static Hashtable ourAutoSuspendTimerMap = new Hashtable();

        /// <summary>
        /// Each tick decrements every countdown by one. An entry that reaches 1 is dropped and its
        /// workspace is suspended on that tick, so a start value of 3 suspends on the third tick.
        /// </summary>
        static void OnAutoSuspendTimerTick(object sender, EventArgs e)
        {
            if (ourAutoSuspendTimerMap.Count == 0)
            {
                return;
            }

            // A fresh map is built because a Hashtable must not be changed while it is being
            // enumerated. Entries at 0 or below fall out of the map without causing a suspend.
            Hashtable newMap = new Hashtable();
            ArrayList workspacesToSuspend = new ArrayList();

            foreach (DictionaryEntry entry in ourAutoSuspendTimerMap)
            {
                if ((int)entry.Value > 1)
                    newMap[entry.Key] = (int)entry.Value - 1;
                else if ((int)entry.Value == 1)
                    workspacesToSuspend.Add(entry.Key);
            }

            // The map is swapped before any Suspend call, so suspended workspaces are already off
            // the countdown.
            ourAutoSuspendTimerMap = newMap;

            foreach (Workspace workspace in workspacesToSuspend)
            {
                workspace.Suspend();
            }
        }

        /// <summary>
        /// Setting the value overwrites any running countdown for this workspace. The timer is
        /// started, and the Tick handler attached, only while the timer is disabled; no shown code
        /// stops the timer, so this happens once.
        /// </summary>
        void StartSuspendTimer(int seconds)
        {
            ourAutoSuspendTimerMap[this] = seconds;
            if (!ourAutoSuspendTimer.Enabled)
            {
                ourAutoSuspendTimer.Interval = 1000;
                ourAutoSuspendTimer.Tick += new EventHandler(OnAutoSuspendTimerTick);
                ourAutoSuspendTimer.Start();
            }
        }

        void StopSuspendTimer()
        {
            if (ourAutoSuspendTimerMap.ContainsKey(this))
                ourAutoSuspendTimerMap.Remove(this);
        }

        static event AutoSuspendParamsChanged ourAutoSuspendParamsChanged;
        /// <summary>
        /// Only inactive workspaces react. If time-based suspension was turned off, WakeUp clears
        /// the countdown and wakes the windows. Otherwise a workspace that is still awake restarts
        /// its countdown with the new time through Deactivate.
        /// </summary>
        void OnAutoSuspendParamsChanged()
        {
            if (myAmIActive)
                return;

            if (!ourHibernationParams.SuspendOnTime)
            {
                WakeUp();
            }
            else
            {
                if (Suspended)
                    return;
                Deactivate();
            }
        }

        [NonSerialized] bool mySuspended;
        /// <summary>
        /// Calling this twice is harmless because of the flag. The countdown entry is not touched
        /// here, so the timer tick removes its own entry before calling this method.
        /// </summary>
        public void Suspend()
        {
            if (mySuspended)
                return;

            mySuspended = true;

            foreach (Window window in myWindows)
            {
                window.Suspend();
            }
        }

        /// <summary>
        /// The countdown is always cleared first. It is restarted only for an inactive workspace
        /// that has auto-suspend on and no never-suspend switch, and never for less than 10
        /// seconds. For example, 5 seconds becomes 10, and 20 minutes becomes 1200. The windows
        /// themselves are woken only if the workspace was suspended.
        /// </summary>
        public void WakeUp()
        {
            StopSuspendTimer();

            if (!myAmIActive && ourHibernationParams.SuspendOnTime && !SwitchedNeverSuspend && !SwitchedWakeUpAndNeverSuspend && !myNeverSuspend && !myDebugNeverSuspend)
            {
                if (ourHibernationParams.SuspendTime.TotalSeconds >= 10)
                    StartSuspendTimer((int)ourHibernationParams.SuspendTime.TotalSeconds);
                else StartSuspendTimer(10);
            }

            if (!mySuspended)
                return;

            mySuspended = false;

            foreach (Window window in myWindows)
            {
                window.WakeUp();
            }
        }

        public bool Suspended
        {
            get
            {
                return mySuspended;
            }
        }

        bool myAmIActive;
        public bool Active
        {
            get
            {
                return myAmIActive;
            }
        }



        bool myNeverSuspend;
        public bool NeverSuspend
        {
            get { return myNeverSuspend; }
            set { myNeverSuspend = value; }
        }

        /// <summary>
        /// The active flag is set before WakeUp so that WakeUp does not start a new countdown.
        /// </summary>
        public void Activate()
        {
            myAmIActive = true;
            StopSuspendTimer();
            WakeUp();
        }

        /// <summary>
        /// Any of the never-suspend switches, or auto-suspend being off, leaves an inactive
        /// workspace awake with no countdown. A zero suspend time suspends at once. Any other time
        /// counts down in whole seconds, so 20 minutes gives 1200 ticks.
        /// </summary>
        public void Deactivate()
        {
            myAmIActive = false;
            StopSuspendTimer();

            if (!ourHibernationParams.SuspendOnTime || SwitchedNeverSuspend || SwitchedWakeUpAndNeverSuspend || myNeverSuspend || myDebugNeverSuspend)
                return;

            if (ourHibernationParams.SuspendTime.TotalMilliseconds == 0)
            {
                Suspend();
                return;
            }

            StartSuspendTimer((int)ourHibernationParams.SuspendTime.TotalSeconds);
        }

        //if the user pressed shift+alt+ctrl when the environment was created, never suspend
        static bool myDebugNeverSuspend = GetDebugNeverSuspend();
        /// <summary>
        /// This reads Control.ModifierKeys once, when the static field is initialised. It is true
        /// only if Shift, Control and Alt are all held at that moment and no other modifier is.
        /// </summary>
        private static bool GetDebugNeverSuspend()
        {
            bool debugNeverSuspend = (Control.ModifierKeys == (Keys.Shift | Keys.Control | Keys.Alt));
            return debugNeverSuspend;
        }

        //Never hibernate
        public static bool SwitchedNeverSuspend = false;
        //Debug - wake up all hibernated environments and never hibernate again
        public static bool SwitchedWakeUpAndNeverSuspend = false;
        //Debug - wake up all hibernated environments 
        public static bool SwitchedWakeUpAll = false;


    #endregion Hibernation


        //
        // NAME CHANGE
        //

        //Notification that the name of the workspace has changed
        WorkspaceNameChange nameChange;

        //Observer to be notified of changes in the name of the workspace
        public event WorkspaceNameChange NameChange
        {
            add { nameChange += value; }
            remove { nameChange -= value; }
        }


        /// <summary>
        /// The class writes its own data through GetObjectData, so fields such as this stash, the
        /// last-update table and the owner are not saved. Only the name, the windows and the two
        /// flags are stored.
        /// </summary>
        private SInternalSerializationInfo myInternalSerializationInfo = new SInternalSerializationInfo();

        private Hashtable myLastUpdateDataByTemplate = new Hashtable();


        //Name of the workspace
        private string myName;
        //Array of windows in this workspace
        private WindowCollection myWindows;

        [NonSerialized()] private Configuration myOwner;

        /// <summary>The owner configuration of this workspace</summary>
        public Configuration Owner
        {
            get { return myOwner; }
            set { myOwner = value; }
        }
        /// <summary>Constructor used internally to create a new workspace</summary>
        /// <param name="name">Name that will be given to the new workspace</param>
        /// <returns>A blank workspace</returns>
        public Workspace(string name)
        {
            myName = name;
            myWindows = new WindowCollection(this);

            // The static event keeps a reference to this workspace until Destroy removes the
            // handler.
            ourAutoSuspendParamsChanged += new AutoSuspendParamsChanged(OnAutoSuspendParamsChanged);
        }

        // Constructor used when deserializing
        /// <summary>Constructor used by the Serialization Mechanism</summary>
        /// <param name="info">Serialization Info object used by the .Net framework</param>
        /// <param name="context">Streaming Context object used by the .Net framework</param>
        public Workspace(SerializationInfo info, StreamingContext context)
        {
            // Values are only stashed here. The window array comes out of the same graph, and the
            // collection is built from it in OnDeserialization, once the framework has finished
            // deserializing.
            myInternalSerializationInfo.name = info.GetString("Name");

            myInternalSerializationInfo.windows = (Window[])info.GetValue("Windows", typeof(Window[]));
            // GetBoolean throws when the entry is absent from the stream. The two try blocks let
            // streams without these entries load with false.
            try
            {
                myInternalSerializationInfo.wasMdiChildMaximized = info.GetBoolean("WasMdiChildMaximized");
            }
            catch
            {
                myInternalSerializationInfo.wasMdiChildMaximized = false;
            }
            try
            {
                myNeverSuspend = info.GetBoolean("NeverSuspend");
            }
            catch
            {
                myNeverSuspend = false;
            }


            ourAutoSuspendParamsChanged += new AutoSuspendParamsChanged(OnAutoSuspendParamsChanged);
            // Every deserialized workspace starts out suspended. OnDeserialization decides whether
            // to wake it, and no countdown is started here.
            mySuspended = true;
        }

        /// <summary>Callback Method used by the frame work as notification that all workspaces have been deserizlised and post processing can now occur.</summary>
        /// <param name="sender">The object that invoked call back</param>
        public void OnDeserialization(object sender)
        {
            // Move from stash into real fields
            myName = myInternalSerializationInfo.name;
            // The collection constructor subscribes to window events but does not set owners, so
            // the loop below assigns each window to this workspace.
            myWindows = new WindowCollection(this, myInternalSerializationInfo.windows);

            foreach (Window window in myWindows)
            {
                window.SetOwner(this);
            }


            // SwitchedWakeUpAll wakes restored workspaces here, but SwitchedNeverSuspend does not.
            // WakeUp may then start a countdown, because the workspace is not yet active.
            if (!ourHibernationParams.SuspendOnTime || SwitchedWakeUpAndNeverSuspend || myNeverSuspend || myDebugNeverSuspend || SwitchedWakeUpAll)
            {
                WakeUp();
            }
        }

        /// <summary>Callback Method used by the Serialization Mechanism</summary>
        /// <param name="info">Serialization Info object used by the .Net framework</param>
        /// <param name="context">Streaming Context object used by the .Net framework</param>

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", myName);
            // The streaming context must carry an IDictionary. When it holds an ExportToFile
            // entry, windows with no template, or with a global-singleton template, are left out
            // of the export.
            if (((IDictionary)context.Context)["ExportToFile"] != null)
            {
                ArrayList windowsToSerialize = new ArrayList();
                foreach (Window win in myWindows)
                {
                    if (win.AvalancheForm.Template != null && win.AvalancheForm.Template.SingletonType != FormTemplate.ESingletonType.Global)
                    {
                        windowsToSerialize.Add(win);
                    }
                }
                info.AddValue("Windows", (Window[])windowsToSerialize.ToArray(typeof(Window)));
            }
            else
            {
                Window[] windows = myWindows.AsArray();
                info.AddValue("Windows", windows);
            }

            // This is always written as false. The deserialization constructor reads it into the
            // stash.
            info.AddValue("WasMdiChildMaximized", false);
            info.AddValue("NeverSuspend", myNeverSuspend);
        }

        #region UpdateTitlebars
        public void UpdateTitlebars()
        {
            foreach (Window window in myWindows)
                window.UpdateFormTitlebarStyle();
        }
        #endregion UpdateTitlebars

        #region Update

        /// <summary>
        /// Only windows whose form implements UpdateableForm and whose template compares equal with
        /// == receive the data.
        /// </summary>
        public void UpdateAll(FormTemplate template, UpdateFormData data)
        {
            foreach (Window win in myWindows)
            {
                AvalancheForm af = win.AvalancheForm;
                if ((af is UpdateableForm) && af.Template == template)
                    ((UpdateableForm)af).Update(data);
            }
        }
        #endregion Update


        //Get the name for this workspace
        public string Name
        {
            get { return myName; }
            set
            {
                // Observers are notified only when the new name differs from the old one by
                // Equals.
                if (!myName.Equals(value))
                {
                    myName = value;
                    if (nameChange != null) nameChange(this);
                }
            }
        }

        // Get object to the array of windows in the workspace
        /// <summary>members to get/set the array of windows in a workspace</summary>
        public WindowCollection Windows
        {
            get { return myWindows; }
        }


    #region Find methods for windows

        /// <summary>Finds the window that contains the given form (returns null of none)</summary>
        public Window FindWindow(Form form)
        {
            // The workspace is woken temporarily so that its windows can be searched. It is
            // suspended again only when nothing is found, so a hit leaves the workspace awake.
            bool wasSuspended = this.Suspended;
            if (wasSuspended)
            {
                WakeUp();
            }

            Window result = null;

            foreach (Window window in myWindows)
            {
                if (window.Form == form)
                {
                    result = window;
                    break;
                }
            }
            if (wasSuspended && result == null)
            {
                Suspend();
            }

            return result;
        }


        /// <summary>Returns the first window with the given template moniker</summary>
        public Window FindWindowFromTemplate(string templateMoniker)
        {
            // The workspace is not woken; only the first matching window is, through its own
            // WakeUp.
            Window result = null;

            foreach (Window window in myWindows)
            {
                if (window.TemplateMoniker == templateMoniker)
                {
                    result = window;
                    break;
                }
            }

            if (result != null)
                result.WakeUp();

            return result;
        }

        /// <summary>Finds all windows with the given template moniker</summary>
        public Window[] FindAllWindowsFromTemplate(string templateMoniker, out bool wasSuspended)
        {
            ArrayList result = new ArrayList();

            // The out flag tells the caller that the workspace was woken here. It goes back to
            // sleep only when no window matches.
            wasSuspended = Suspended;
            if (wasSuspended)
                WakeUp();

            foreach (Window window in myWindows)
            {
                if (window.TemplateMoniker == templateMoniker)
                    result.Add(window);
            }

            Window[] resultArray = (Window[])result.ToArray(typeof(Window));
            if (wasSuspended && resultArray.Length == 0)
                this.Suspend();
            return resultArray;
        }

        public Window[] FindAllWindowsFromTemplate(string templateMoniker)
        {
            bool wasSuspended;
            return FindAllWindowsFromTemplate(templateMoniker, out wasSuspended);
        }

    #endregion Find methods for windows

    #region Destroyal

        public void Destroy()
        {
            // A fresh delegate instance removes the earlier subscription, because delegates
            // compare by target and method. This releases the static event's reference to the
            // workspace.
            ourAutoSuspendParamsChanged -= new AutoSuspendParamsChanged(OnAutoSuspendParamsChanged);
            StopSuspendTimer();

            // Index 0 is removed repeatedly until the list is empty. Each Remove clears the owner,
            // raises WindowRemoved and unsubscribes before the window is disposed.
            while (this.Windows.Count > 0)
            {
                Window window = this.Windows[0];

                this.Windows.Remove(window);
                window.Dispose();
            }
        }

    #endregion Destroyal

    #region Active Window Manipulation

        [NonSerialized]
        private bool myIgnoreWindowActivationEvents = false;

        public void IgnoreWindowActivationEvents()
        {
            myIgnoreWindowActivationEvents = true;
        }

        public void DontIgnoreWindowActivationEvents()
        {
            myIgnoreWindowActivationEvents = false;
        }

        /// <summary>
        /// The collection is ordered back to front, so the topmost window has the highest index. An
        /// absent window gives -1.
        /// </summary>
        public int GetWindowZOrder(Window window)
        {
            return this.Windows.IndexOf(window);
        }

        /// <summary>
        /// The index refers to the list after the window has been taken out. Because AddAt runs,
        /// the window also gets WindowRemoved, then WindowAdded, then a WakeUp.
        /// </summary>
        public void SetWindowZOrder(Window window, int zIndex)
        {
            window.GetZOrderDepth();
            Windows.Remove(window);
            Windows.AddAt(window, zIndex);
        }


        public event WindowZOrderChanged WindowZOrderChanged;
        public event WindowAdded WindowAdded;
        public event WindowRemoved WindowRemoved;
    #endregion Active Window Manipulation

    #region SuspendableDomObject Implementation

        public void GetDomSubObjects(DomObjectCollection collection)
        {
            for (int i = 0; i < myWindows.Count; i++)
            {
                // Keys follow collection order, from "Window#0" at the back up to the top window.
                collection.Add("Window#" + i, myWindows[i]);
            }
        }

        public void SetZOrder(int[] changeVector)
        {
            myWindows.SetZOrder(changeVector);
        }
        #endregion SuspendableDomObject Implementation



        public Window ActiveWindow
        {
            // The last element is the topmost window. The null check covers a deserialized
            // workspace before OnDeserialization has built the collection.
            get { return myWindows == null || myWindows.Count == 0 ? null : myWindows[myWindows.Count - 1]; }
        }


        public bool IsMaximized
        {
            // Only the top window's state counts. An empty workspace reports false.
            get { return myWindows.Count > 0 && myWindows[myWindows.Count - 1].WindowState == FormWindowState.Maximized; }
        }


        public AvalancheEnvironmentForms ParentEnvironment
        {
            get { return myOwner; }
        }

        public string AvalancheEnvironmentName
        {
            get { return "All Windows on this Page"; }
        }


        public AvalancheForm[] FormSet
        {
            get
            {
                // Waking comes first so that every form is available. This also wakes a suspended
                // workspace, and may start its countdown if it is inactive.
                this.WakeUp();

                AvalancheForm[] forms = new AvalancheForm[myWindows.Count];
                for (int i = 0; i < myWindows.Count; i++)
                {
                    forms[i] = myWindows[i].AvalancheForm;
                }
                return forms;
            }
        }


        public AvalancheForm[] ActiveFormSet
        {
            get
            {
                // An inactive workspace reports no forms and is not woken, unlike FormSet.
                if (!myAmIActive)
                    return new AvalancheForm[0];

                AvalancheForm[] forms = new AvalancheForm[myWindows.Count];
                for (int i = 0; i < myWindows.Count; i++)
                {
                    forms[i] = myWindows[i].AvalancheForm;
                }
                return forms;
            }
        }

        private static void SaveSettings(IFormatter formatter, Stream stream)
        {
            HierarchicalWriteAdapter writeAdapter = new HierarchicalWriteAdapter(formatter, stream);
            // Only the static hibernation parameters are written, under one named entry.
            writeAdapter.Serialize(ourHibernationParams, "HibernationParameters");
            writeAdapter.Flush();
        }

        private static void LoadSettings(IFormatter formatter, Stream stream)
        {
            try
            {
                HierarchicalReadAdapter reader = new HierarchicalReadAdapter(formatter, stream);
                // Assigning the field directly raises no change event, unlike the static
                // properties. On any error the current values stay in place.
                ourHibernationParams = (HibernationParams)reader.Deserialize();
            }
            catch
            {
                return;
            }
        }

        private static void ResetSettings()
        {
            ourHibernationParams = HibernationParams.CreateDefault();
        }

        #region SWorkspaceInternalSerializationInfo - serialization helper

            private struct SInternalSerializationInfo
            {
                public string name;
                public Window[] windows;
                public bool wasMdiChildMaximized;
            }
        #endregion

        #region WindowCollection - an encapsulation of window array


        [Serializable]
        public class WindowCollection
        {
            //we hold a reference to the parent workspace to notify it about added/removed windows.
            private Workspace myWorkspace;

            private ArrayList myWindows = new ArrayList();
            /// <summary>
            /// The workspace reference lets the collection raise that workspace's events and read
            /// its ignore-activation flag.
            /// </summary>
            public WindowCollection(Workspace workspace)
            {
                this.myWorkspace = workspace;
                myWindows = new ArrayList();
            }

            /// <summary>
            /// A null array gives an empty list. Windows passed here get event subscriptions but no
            /// owner, no WakeUp and no WindowAdded.
            /// </summary>
            public WindowCollection(Workspace workspace, Window[] windows)
            {
                this.myWorkspace = workspace;
                this.myWindows = (windows != null ? new ArrayList(windows) : new ArrayList());

                foreach (Window window in myWindows)
                {
                    SubscribeToWindowEvents(window);
                }
            }

            void SubscribeToWindowEvents(Window window)
            {
                window.WindowActivatedByUser += OnWindowActivated;
            }

            void UnsubscribeFromWindowEvents(Window window)
            {
                window.WindowActivatedByUser -= OnWindowActivated;
            }

            public Window[] AsArray()
            {
                return (Window[])myWindows.ToArray(typeof(Window));
            }

            public Window this[int index]
            {
                get { return (Window)myWindows[index]; }
            }

            /// <summary>
            /// A new window goes to the end of the list, which makes it the top of the z-order. It
            /// receives its owner, is woken and is announced before the collection listens for its
            /// activation.
            /// </summary>
            public int Add(Window window)
            {
                int index = myWindows.Add(window);

                window.SetOwner(this.myWorkspace);
                window.WakeUp();

                if (myWorkspace.WindowAdded != null)
                {
                    myWorkspace.WindowAdded(myWorkspace, window);
                }

                SubscribeToWindowEvents(window);

                return index;
            }

            public int AddAt(Window window, int index)
            {
                myWindows.Insert(index, window);

                window.SetOwner(this.myWorkspace);
                window.WakeUp();

                if (myWorkspace.WindowAdded != null)
                {
                    myWorkspace.WindowAdded(myWorkspace, window);
                }

                SubscribeToWindowEvents(window);

                return index;
            }

            public int Count
            {
                get { return myWindows.Count; }
            }

            /// <summary>
            /// ArrayList.Remove ignores a window that is not in the list, but the owner reset, the
            /// WindowRemoved event and the unsubscribe still run.
            /// </summary>
            public void Remove(Window window)
            {
                myWindows.Remove(window);
                window.SetOwner(null);
                if (myWorkspace.WindowRemoved != null)
                    myWorkspace.WindowRemoved(myWorkspace, window);
                UnsubscribeFromWindowEvents(window);
            }

            public void RemoveAt(int index)
            {
                Remove(this[index]);
            }

            public IEnumerator GetEnumerator()
            {
                return myWindows.GetEnumerator();
            }

            public int IndexOf(Window window)
            {
                return myWindows.IndexOf(window);
            }

            private void OnWindowActivated(Window window)
            {

                if (myWorkspace.myIgnoreWindowActivationEvents)
                    return;

                // Nothing changes when the activated window is already on top.
                if (this[Count - 1] != window)
                {
                    //The window was not the one that was on top, so we will reorder the windows.
                    int[] permutationVector = new int[Count];
                    ArrayList newOrder = new ArrayList();
                    int i; for (i = 0; i < permutationVector.Length; i++)
                        newOrder.Add(null);
                    bool badVector = false;

                    //the vector is backwards, since we would need off the form indexes backwards (z-indexes are
                    //back to front) off each form's index counted backwards. To count backwards we subtract from the
                    //length of the array.
                    for (int n = 0; n < permutationVector.Length; n++)
                    {
                        // The code treats a depth of 0 as the front. With three windows A, B, C (C
                        // on top), activating A with depths A=0, B=2, C=1 gives the vector
                        // [2,0,1]. The new order is then B, C, A.
                        permutationVector[n] = Count - this[n].GetZOrderDepth() - 1;
                        if (permutationVector[n] < 0 || permutationVector[n] >= Count)
                            badVector = true;
                    }
                    // The reported depths can skip values or fall outside 0..Count-1. Sorting by
                    // the raw value and giving each original position its rank in that order gives
                    // a dense vector. Two windows that report the same depth would make SortedList.Add
                    // throw.
                    if (badVector)
                    {
                        //there's a bug in windows.forms that creates bad z orders not starting from zero,
                        //plus missing some indexes. We'll work out a vector based on the world's ugliest sort
                        SortedList vectorCleanup = new SortedList();
                        // Depths 0, 5, 3 for three windows give [2,-3,-1]. Sorting gives -3 (n=1),
                        // -1 (n=2), 2 (n=0), and the ranks become [2,0,1].
                        for (int n = 0; n < permutationVector.Length; n++)
                            vectorCleanup.Add(permutationVector[n], n);
                        for (int r = 0; r < vectorCleanup.Count; r++)
                            permutationVector[(int)vectorCleanup.GetByIndex(r)] = r;
                    }
                    for (int n = 0; n < permutationVector.Length; n++)
                        newOrder[permutationVector[n]] = myWindows[n];
                    // The list is replaced before observers hear of it. Handlers therefore already
                    // see the new order along with the vector.
                    myWindows = newOrder;

                    if (myWorkspace.WindowZOrderChanged != null)
                        myWorkspace.WindowZOrderChanged(myWorkspace, permutationVector);
                }
            }

            /// <summary>
            /// changeVector[j] is the new index of the window at j, and there must be one entry per
            /// window. After the list is rebuilt, the real forms are restacked to match it.
            /// </summary>
            internal void SetZOrder(int[] changeVector)
            {
                Param.Check(changeVector.Length == myWindows.Count);

                ArrayList newWindows = new ArrayList();
                for (int i = 0; i < changeVector.Length; i++)
                    newWindows.Add(null);
                for (int j = 0; j < changeVector.Length; j++)
                    newWindows[changeVector[j]] = myWindows[j];

                myWindows = newWindows;
                try
                {
                    // Block reordering events whilst manipulating the forms.zOrder
                    myWorkspace.myIgnoreWindowActivationEvents = true;

                    if (Count > 0)
                    {
                        // The top window is activated first, and each lower window is then placed
                        // under the one above it, working downward.
                        this[Count - 1].Activate();

                        for (int j = Count - 2; j >= 0; j--)
                        {
                            this[j].PlaceBelow(this[j + 1]);
                        }
                    }
                }
                finally
                {
                    myWorkspace.myIgnoreWindowActivationEvents = false;
                }
            }
        }

        #endregion WindowCollection - an encapsulation of window array

        public void SetLastUpdateFormData(FormTemplate template, UpdateFormData updateData)
        {
            // Each template keeps only its latest data, and a new value replaces the old one.
            myLastUpdateDataByTemplate[template] = updateData;
        }

        public UpdateFormData GetLastUpdateFormData(FormTemplate template)
        {
            // This gives null when nothing is stored for the template, or when the stored value is
            // not an UpdateFormData.
            return myLastUpdateDataByTemplate[template] as UpdateFormData;
        }

    }
}
