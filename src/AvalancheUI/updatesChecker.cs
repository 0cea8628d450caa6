using System;
using System.IO;
using System.Windows.Forms;
using AvalancheResources;
using DalleZo.Windows.UsefulFunctions;

namespace AvalancheUI {
	#region UpdatesChecker & helpers
	
	/// <summary>Calls the updates agent.<br>
	/// Call CheckAtStartup() on app start and CheckFromAppMenu() from the app menu.</br></summary>
	public class UpdatesChecker {
		private static AutomatedChecker ourAutomatedChecker;
		/// <summary>
		/// The daily timer starts the first time the class is touched. It is a Forms timer, so this
		/// must happen on the UI thread.
		/// </summary>
		static UpdatesChecker() {
			ourAutomatedChecker=new AutomatedChecker();
			ourAutomatedChecker.Start();
		}
		public static bool AreUpdatesAllowed {
			get {
				// The key under LocalMachine is opened read-only. A missing key or value defaults
				// to updates allowed. A value that is not a DWORD
				// makes the cast throw.
				using(Microsoft.Win32.RegistryKey key=Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\DalleZo\\Workstation")) {
					int updates=key==null?1:(int)key.GetValue("Updates",1);
					return updates!=0 && !IsRunningOnCitrix;
				}
			}
		}
		private static bool IsRunningOnCitrix {
			get {
				using(Microsoft.Win32.RegistryKey key=Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\DalleZo\\Workstation")) {
					int citrix=key==null?0:(int)key.GetValue("Citrix",0);
					return citrix==0?false:true;
				}
			}
		}
		public static void CheckFromAppMenu(Control parent) {
			if(!AreUpdatesAllowed) return;
			CallAgent("-AppMenu",parent);
			ourAutomatedChecker.UpdateLastTime();
		}
		public static void CheckAtStartup() {
			if(!AreUpdatesAllowed) return;
			CallAgent("-AppStart",null);
			ourAutomatedChecker.UpdateLastTime();
		}
		private static void CallAgent(string option,Control parent) {
			string agentFn=AppDomain.CurrentDomain.BaseDirectory+"\\UAgent.exe";
			FileInfo fi=new FileInfo(agentFn);
			// If the agent executable is absent, the check is skipped without reporting anything.
			if(!fi.Exists) return;
			// The command line repeats the agent path, followed by the build version and the
			// launch reason.
			string cmdLine="\""+agentFn+"\" -bn "+AvalancheVersionInfo.VersionString+" "+option;
			ProcessStarter.RunProgramOnSameDesktopAs(parent,agentFn,cmdLine);
		}
	}
	
	#endregion UpdatesChecker & helpers
	#region AutomatedChecker
	/// <summary>Periodically calls the updates agent if the user doesn't do it on app start.</summary>
	internal class AutomatedChecker {
		private Timer myTimer;
		private DateTime myLastCheckedTime=DateTime.MinValue;
		public AutomatedChecker() {}
		public void Start() {
			myTimer=new Timer();
			// A tick just under a minute guarantees at least one tick during minute 17:00.
			myTimer.Interval=59000;
			myTimer.Tick+=new EventHandler(OnTimerTick);
			myTimer.Start();
		}
		public void UpdateLastTime() {
			myLastCheckedTime=DateTime.Now;
		}
		private void OnTimerTick(object sender,EventArgs e) {
			DateTime now=DateTime.Now;
			// Skips the check if one ran in the last 12 hours, from the menu, at startup or here.
			// At most one automatic check happens a day, at 17:00.
			if((now-myLastCheckedTime).TotalHours<12) return;
			if(now.Hour==17 && now.Minute==0) UpdatesChecker.CheckAtStartup();
		}
	}
	#endregion AutomatedChecker
}
