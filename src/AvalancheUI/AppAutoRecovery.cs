using Microsoft.Win32;
using System.Collections;
using System.Windows.Forms;
using AvalancheResources;
using System.IO;
using DalleZo.Utility;
using System;

namespace AvalancheUI
{
    /// <summary>
	/// Periodically saves workspace snapshots and offers them for recovery after a crash.
	/// </summary>
	public class AppAutoRecovery : IDisposable
    {
        #region Private variables

        private bool mySessionStarted = false;
		private string myWorkspaceName;
		private const string myRegistryRoot = @"Software\DalleZo\Workstation\Autorecovery";
		private const string myRegistryRecoveryName = @"Table";
		private string myFileRootPath;
		private System.Windows.Forms.Timer myTimer;
		private int myCountOfRecovery;
		private int myTotalSessionCountOfRecovery;
        private int myCurrentSessionNr;
		private const string myBaseRootItemName = "ItemRoot";
		private const string myBaseRecoveryItemName = "Recovery";
        private int myNumberOfTicks = 600000; // 10 * 60 * 1000 (10 minutes)
		private const int myHistoryDepth = 1;
		private string[] myItemKeys;
		private bool myIsRecoveryEnabled = true;

		private bool myRecoverySessionStarted = false;
		private CrashRecoveryWnd myCrashWindow;
        #endregion


        #region Ctor/dtor

        private AppAutoRecovery()
		{
			myFileRootPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\DalleZo Workstation Data\Autorecovery";

			GetRegistrySettings();

			myTimer = new Timer();
			myTimer.Tick += new EventHandler(myTimer_Tick);

			myItemKeys = new string[myHistoryDepth];
		}
        #endregion

        #region Public interface

        /// <summary>
        /// Failsafe to autorecovery start, to make sure we actually use it.
        /// </summary>
        /// <param name="workspaceName">The used full path workspace file name.</param>
        public bool PerformWorkspaceRecoveryCheck(string workspaceName)
        {
            Param.NotNull(workspaceName);
            // if we don't have autorecovery files that means that we don't recover a crashed session and
            // that means that we have to start the autorecovery.
            FoundWkspace wkspObj = new FoundWkspace();
            // True means no root exists for this workspace, so autorecovery should be started
            // rather than a crash recovery offered.
            return (!DoesWorkspaceHasRecoveryFiles(workspaceName, ref wkspObj));
        }

        /// <summary>
        /// Check if last session crashed, is there a crashed recovery session going on.
        /// </summary>
        /// <returns>Returns true if we have crash dialog box to recover, else false.</returns>
        public bool StartCrashRecoverySession(string workspaceName)
        {
            if (!myIsRecoveryEnabled) return false;
            Param.NotNull(workspaceName);
            string[] recoveryFileNames= GetRecoveryFilesForWorkspace(workspaceName);
            if (recoveryFileNames != null && recoveryFileNames.Length > 0)
            {
                if (myCrashWindow == null)
                {
                    // The dialog is created only once; a later call reuses it with the file list
                    // from the first call.
                    myCrashWindow = new CrashRecoveryWnd(workspaceName, recoveryFileNames);
                }
                myCrashWindow.TopMost = true;
                myRecoverySessionStarted = true;
            }
			return myRecoverySessionStarted;
		}

        /// <summary>
        /// Start application session autorecovery if possible.
        /// </summary>
        /// <param name="workspaceName">Complete workspace file (path included) name to perform autorecovery session.</param>
		public void StartAutorecoverySession(string workspaceName)
		{
			Param.NotNull(workspaceName);
            // While a crash dialog is pending no new snapshots are taken, so the files on offer
            // are not overwritten.
            if (myRecoverySessionStarted || !myIsRecoveryEnabled) return;

            // Switching to another workspace removes the previous workspace's snapshots and root
            // before a new session is started.
            if (myWorkspaceName != workspaceName)
            {
                ResetRecoveryData();
                myWorkspaceName = workspaceName;
            }

            // Session numbers follow the count of existing ItemRoot values, so a new session takes
            // the next free number, e.g. two roots stored gives session 3. If a lower root was
            // deleted, the number is raised until no root with that number is present.
            myCurrentSessionNr = GetCountOfRecoverySessions() + 1;
            myTotalSessionCountOfRecovery = 0;
			// create the new root item for this session
			string currentItemRootName = myBaseRootItemName + myCurrentSessionNr;
			// The root value maps this session number to the workspace path;
			// DoesWorkspaceHasRecoveryFiles uses that mapping to find the session again after a
			// crash.
			using(RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(myRegistryRoot + @"\" + myRegistryRecoveryName))
			{
				while(registryKey.GetValue(currentItemRootName) != null)
				{
					currentItemRootName = myBaseRootItemName + (++myCurrentSessionNr);
				}
				registryKey.SetValue(currentItemRootName,myWorkspaceName);
			}
			StartRecoverySession();
            // An immediate snapshot is taken so a copy exists before the first timer tick.
            PerformAutorecovery();
		}

        /// <summary>
        /// Stops autorecovery session.
        /// </summary>
		private void StopRecoverySession()
		{
			myTimer.Stop();
			mySessionStarted = false;
		}

        /// <summary>
        /// Start recovery session.
        /// </summary>
		private void StartRecoverySession()
		{
            if (myRecoverySessionStarted || !myIsRecoveryEnabled) return;

            if (myWorkspaceName != null)
			{
				myCountOfRecovery = 0;
                mySessionStarted = true;
                myTimer.Interval = myNumberOfTicks;
				myTimer.Start();
			}
		}

        /// <summary>
        /// Restarts current session.
        /// </summary>
        public void RestartRecoverySession()
        {
            if (myRecoverySessionStarted || !myIsRecoveryEnabled) return;
            StopRecoverySession();
            CleanupSession();
            StartRecoverySession();
        }

        /// <summary>
        /// Resets recovery status.
        /// </summary>
        public void ResetRecoveryData()
        {
            StopRecoverySession();
            TotalCleanup();
        }

        /// <summary>
        /// Shows a crash dialog if needed.
        /// </summary>
        /// <returns>Returns true if crash dialog shown, else false.</returns>
        public bool ShowCrashDialogIfNeeded()
        {
            // The dialog is shown only after StartCrashRecoverySession found files and while
            // recovery is still enabled.
            bool showCrashDlg = myCrashWindow != null && (myRecoverySessionStarted && myIsRecoveryEnabled);

            if (showCrashDlg)
            {
                // The splash window is closed first so it does not cover the topmost crash dialog.
                SplashWindow.Deinit();
                myCrashWindow.Show();
            }
            return showCrashDlg;
		}

        /// <summary>
        /// Stop crash session.
        /// </summary>
        public void StopCrashSession()
        {
            myRecoverySessionStarted = false;
            TotalCleanup();
        }

        public string Workspace
        {
            get
            {
                return myWorkspaceName;
            }
        }

		public bool SessionStarted
		{
			get
			{
				return mySessionStarted;
			}
			set
			{
				if(mySessionStarted != value)
				{
					if(value)
					{
						if(myWorkspaceName != null && myIsRecoveryEnabled)
						{
							StartAutorecoverySession(myWorkspaceName);
						}
					}
					else
					{
						StopRecoverySession();
					}
				}
			}
		}

		public bool CrashSessionStarted
		{
			get
			{
				return myRecoverySessionStarted;
			}
		}

		public int Tick
		{
			get
			{
				return myNumberOfTicks;
			}
			set
			{
				// Zero and negative intervals are ignored because Timer.Interval does not accept
				// them.
				if(value > 0 && myNumberOfTicks != value)
				{
                    myNumberOfTicks = value;
					if(mySessionStarted)
					{
						// A running timer is restarted so the new interval takes effect;
						// StartRecoverySession also resets the slot counter to 0.
						StopRecoverySession();
                        myTimer.Interval = myNumberOfTicks;
						StartRecoverySession();
					}
					else 
					{
						myTimer.Interval = myNumberOfTicks;
					}
				}
			}
		}

		public bool Enabled
		{
			get
			{
				return myIsRecoveryEnabled;
			}
			set
			{
				if(myIsRecoveryEnabled != value)
				{
					myIsRecoveryEnabled = value;
					if(!value)
					{
						if(mySessionStarted)
						{                          
							ResetRecoveryData();
						}
					}
					else 
					{
                        if (!mySessionStarted)
                        {
                            if (myWorkspaceName != null && myWorkspaceName != "")
                                StartRecoverySession();
                            else
                                StartAutorecoverySession(ApplicationMain.FileName);
                        }
					}
				}
			}
		}

        #endregion

        #region Private interface

        public void SaveSettings()
		{
			using(RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(myRegistryRoot))
			{
				object objVal = registryKey.GetValue("Ticks");
				// A missing or non-DWORD value counts as 0, so a stored interval is always written
				// in that case.
				int storedTick = objVal != null && objVal.GetType() == typeof(int) ? (int)objVal : 0;
				if(storedTick != myNumberOfTicks)
				{
					registryKey.SetValue("Ticks",myNumberOfTicks);
				}
			}

			EnableAutorecovery(myIsRecoveryEnabled);
		}

		public int Occupied
		{
			get
			{
				return (myTotalSessionCountOfRecovery < myHistoryDepth? myTotalSessionCountOfRecovery : myHistoryDepth);
			}
		}

		private void myTimer_Tick(object sender, EventArgs e)
		{
			PerformAutorecovery();
		}

		private bool IsEnabledFeature()
		{
			using(RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(myRegistryRoot))
			{
				object objVal = registryKey.GetValue("Enabled");
				// When the flag has never been written, the feature defaults to enabled.
				string enabled = (objVal != null ? (string)objVal : "Yes");

				return (enabled == "Yes");
			}
		}

		private void EnableAutorecovery(bool val)
		{
			using(RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(myRegistryRoot))
			{
				object objVal = registryKey.GetValue("Enabled");
				// When the value is absent, comparing against an empty string makes sure the flag
				// gets written.
				string enabled = (objVal != null ? (string)objVal : "");
				string autoenabled = val ? "Yes" : "No";
				if(enabled != autoenabled)
				{
					registryKey.SetValue("Enabled",autoenabled);
				}
			}
		}

		private void GetRegistrySettings()
		{
			using(RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(myRegistryRoot))
			{
				object objVal = registryKey.GetValue("Ticks");
				// Only positive stored intervals replace the 10-minute default.
				int storedTick = objVal != null && objVal.GetType() == typeof(int) ? (int)objVal : 0;
				if(storedTick > 0)
				{
					myNumberOfTicks = storedTick;
				}

				myIsRecoveryEnabled = IsEnabledFeature();
			}
		}

		private bool DoesWorkspaceHasRecoveryFiles(string workspaceName, ref FoundWkspace wkspc)
		{
			bool retVal = false;
			using(RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\DalleZo\Workstation\Autorecovery\Table"))
			{
				string[] valNames = key.GetValueNames();
				if(valNames != null && valNames.Length > 0)
				{
					for(int i=0;i<valNames.Length;i++) 
					{
						if(valNames[i].StartsWith(myBaseRootItemName))
						{
							string valStr = (string)key.GetValue(valNames[i]);
							// Paths are compared without regard to case, and only the first
							// matching root is taken.
							if(valStr.ToUpper() == workspaceName.ToUpper())
							{
								string nist = valNames[i].Substring(myBaseRootItemName.Length);
								// The session number is the text after "ItemRoot"; a value named
								// only "ItemRoot" or with a non-numeric suffix makes int.Parse
								// throw.
								wkspc.RootNr = int.Parse(nist);
								wkspc.RootItemName = valNames[i];
								retVal = true;
								break;
							}
						}
					}
				}

				return retVal;
			}
		}

        /// <summary>
        /// Provides all recovery files based on workspace name.
        /// </summary>
        /// <param name="workspaceName">Workspace full path file name.</param>
        /// <returns>Returns an array holding all recovery files for a named workspace, and null if it doesn't have them.</returns>
		private string[] GetRecoveryFilesForWorkspace(string workspaceName)
		{
			string[] retVal = null;
			using(RegistryKey key = Registry.CurrentUser.CreateSubKey(myRegistryRoot+@"\"+myRegistryRecoveryName))
			{
				string[] valNames = key.GetValueNames();
				var itemArray = new ArrayList();
				var wkspaceFound = new FoundWkspace();
				myCountOfRecovery = 0;
				myTotalSessionCountOfRecovery = 0;
				if(DoesWorkspaceHasRecoveryFiles(workspaceName,ref wkspaceFound))
				{
					if(wkspaceFound.RootNr > -1)
					{
						for(int i=0;i<valNames.Length;i++) 
						{
							// The prefix includes "Item", so only items of this exact session
							// number match.
							if(valNames[i].StartsWith(myBaseRecoveryItemName+wkspaceFound.RootNr+"Item"))
							{
								// myItemKeys keeps only the last myHistoryDepth keys, in the same
								// slot order PerformAutorecovery uses, while itemArray gathers
								// every matching file.
								if(myCountOfRecovery == myHistoryDepth)
								{
									myCountOfRecovery = 0;
								}

								var valStr = (string)key.GetValue(valNames[i]);
								itemArray.Add(valStr);

								myItemKeys[myCountOfRecovery++] = valNames[i];
								myTotalSessionCountOfRecovery++;
							}
						}
						// Taking over the crashed session number lets TotalCleanup later delete
						// that session's root value.
						myCurrentSessionNr = wkspaceFound.RootNr;
					}

					if(itemArray.Count > 0)
					{
						retVal = new string[itemArray.Count];
						itemArray.CopyTo(retVal,0);

						itemArray.Clear();
						itemArray = null;
					}
				}
				return retVal;
			}
		}

		private int GetCountOfRecoverySessions()
		{
			using(RegistryKey key = Registry.CurrentUser.CreateSubKey(myRegistryRoot + @"\" + myRegistryRecoveryName))
			{
				int countOfRecovery = 0;
				string[] valNames = key.GetValueNames();
				if(valNames != null && valNames.Length > 0)
				{
					for(int i=0;i<valNames.Length;i++) 
					{
						if(valNames[i].StartsWith(myBaseRootItemName))
						{
							countOfRecovery++;
						}
					}
				}
				return countOfRecovery;
			}
		}

		private void PerformAutorecovery()
		{
            if (myRecoverySessionStarted) return;

            // Slots wrap at myHistoryDepth, so with a depth of 1 every snapshot reuses Item0 and
            // overwrites the previous file and registry value.
            if (myCountOfRecovery == myHistoryDepth)
			{
				myCountOfRecovery = 0;
			}
            // filename used for the snapshot to recover
			string itemName = myBaseRecoveryItemName + myCurrentSessionNr + "Item" + myCountOfRecovery;
			string fileName = GetFileRootPath() + @"\" + itemName + @".fsr";
			// The registry entry and slot counter move on only when the save succeeds, so a failed
			// save leaves the previous snapshot recorded.
			if(ApplicationMain.SaveRecoveryConfigurationToFile(fileName))
			{
				RegistryKey key = Registry.CurrentUser.CreateSubKey(myRegistryRoot+@"\"+myRegistryRecoveryName);
				try
				{
					key.SetValue(itemName,fileName);

					myItemKeys[myCountOfRecovery++] = itemName;
					myTotalSessionCountOfRecovery++;
				}
				finally
				{
					if(key != null)
					{
						key.Dispose();
					}
				}
			}   
		}

		// clean up the registry items and files of the current recovery session
		private void CleanupSession()
		{
			// cleanup the items from registry
			using(RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(myRegistryRoot+@"\"+myRegistryRecoveryName))
			{
				// Occupied limits the loop to filled slots, at most myHistoryDepth, so later
				// unused entries of myItemKeys are never read.
				for(int i=0; i <Occupied; i++)
				{
					string itemName = myItemKeys[i];
					if (itemName != null)
					{
						// The path is read before the value is deleted, since the value is the
						// only record of the file's location.
						var path = (string)registryKey.GetValue(itemName);
						registryKey.DeleteValue(itemName, false);
						var fi = new FileInfo(path);
						if (fi.Exists)
						{
							fi.Delete();
						}
					}
				}
				myTotalSessionCountOfRecovery = 0;
			}
		}

        /// <summary>
        /// Deletes registry hold data for the current session.
        /// </summary>
		private void TotalCleanup()
		{
			CleanupSession();

			using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(myRegistryRoot + @"\" + myRegistryRecoveryName))
			{
				// The root value is removed after its items, so no Recovery item is left without
				// the root that points to it.
				string currentItemRootName = myBaseRootItemName + myCurrentSessionNr;
				registryKey.DeleteValue(currentItemRootName, false);

                // An empty name, not null, makes the next StartAutorecoverySession see a changed
                // workspace and lets the Enabled setter fall back to ApplicationMain.FileName.
                myWorkspaceName = ""; // remove this session data

				// Cleanup also writes the current interval and enabled flag back to the registry.
				SaveSettings();
			}
		}

        /// <summary>
        /// Builds up a root path for recovery files.
        /// </summary>
        /// <returns>Returns a folder paht to be used for recovery file handling.</returns>
		private string GetFileRootPath()
		{
			var fileRoot = new DirectoryInfo(myFileRootPath);
			if (!fileRoot.Exists)
			{
				fileRoot.Create();
			}
			
			return fileRoot.FullName;
		}


        /// <summary>
        /// Singleton, AppAutoRecovery instance.
        /// </summary>
        public static AppAutoRecovery Instance
        {
            get
            {
                if(ourInstance == null)
                    ourInstance = new AppAutoRecovery();

                return ourInstance;
            }
        }       
        #endregion

		#region IDisposable Members

		public void Dispose()
		{
			if(myTimer != null)
			{
				myTimer.Tick -= new EventHandler(myTimer_Tick);
				myTimer.Dispose();
				myTimer = null;
			}
			if(myCrashWindow != null)
			{
				myCrashWindow.Dispose();
				myCrashWindow = null;
			}

			if(myItemKeys != null)
			{
				myItemKeys = null;
			}
		}

		#endregion

        #region Crash recovery data struct
        internal struct FoundWkspace
        {
            internal int RootNr;
            internal string RootItemName;
        }
        #endregion

        static AppAutoRecovery ourInstance = null;
	}
}
