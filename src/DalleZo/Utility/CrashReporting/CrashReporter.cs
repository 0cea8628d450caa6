/*
 * Collects a diagnostic snapshot of the running application and lets the user preview it and send
 * it to a remote service. The snapshot holds the exception type, message and stack, an XML-like
 * outline of the active form's controls, the loaded assemblies, memory and GUI handle counts, the
 * user name and a per-machine identifier. The single static instance starts a dedicated thread in
 * its constructor; that thread owns the crash dialogs and pumps its messages while it waits.
 * Report hands its object to that thread through myReportingObject and myReportEvent, then blocks
 * on myReportFinishedEvent until RunReport has shown the dialog and possibly sent the report.
 * ProblemReport builds the same text on the caller's own thread with new dialogs, and Deinit
 * signals the stop event and joins the thread.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DalleZo.Utility.XMLRPC.Services;
using AvalancheResources;


namespace DalleZo.Utility.CrashReporting
{
	public class CrashReporter
	{
		/// <summary>
		/// Creating this instance runs the constructor, so the first use of the class starts the
		/// reporting thread.
		/// </summary>
		public static readonly CrashReporter Instance = new CrashReporter();

		/// <summary>
		/// Flag values for GetGuiResources: 0 asks for the process's GDI object count and 1 for its
		/// USER object count.
		/// </summary>
		const uint GR_GDIOBJECTS = 0;
		const uint GR_USEROBJECTS = 1;
		[DllImport("user32.dll")]
		static extern uint GetGuiResources(IntPtr processHandle, uint flags);


		public bool ExitingFromCrash;

		/// <summary>
		/// These dialogs are created in MainThread, so their window handles belong to the reporting
		/// thread; RunReport and SendReport show them there.
		/// </summary>
		private CrashReportDialog myReportDialog;
		private CrashReportPreviewDialog myPreviewDialog;
		private CrashReportProgressDialog myProgressDialog;
		/// <summary>
		/// Handoff slot: Report writes it before setting myReportEvent, and RunReport reads it on
		/// the reporting thread.
		/// </summary>
		private object myReportingObject;
		/// <summary>
		/// Reused for every crash report; RunReport sets Length to 0 before building new text.
		/// </summary>
		private StringBuilder myStringBuilder;
		/// <summary>
		/// Loaded or created by GetOrCreateGUID when the reporting thread starts; null before then.
		/// </summary>
		private string myGUID;
		private string myUsername = "_unknown_";

		/// <summary>
		/// Auto-reset events clear after releasing one wait, so each Report call leads to one
		/// RunReport run and one finished signal.
		/// </summary>
		private AutoResetEvent myReportEvent = new AutoResetEvent(false);
		private AutoResetEvent myStopEvent = new AutoResetEvent(false);
		private AutoResetEvent myReportFinishedEvent = new AutoResetEvent(false);
		private Thread myMainThread;

		SubmitCrashReportProxy mySubmitter;
		IAsyncResult myAsr;

		/// <summary>
		/// Written by RunReport from the dialog result and returned by Report; true only when the
		/// crash dialog closed with Abort.
		/// </summary>
		bool myAbort;
		/// <summary>
		/// Checked and set under lock(this), so only one caller at a time can enter the reporting
		/// path.
		/// </summary>
		bool myInsideReporting;


		public CrashReporter()
		{
			// A new Thread is a foreground thread by default; it keeps running until Deinit sets
			// the stop event.
			myMainThread = new Thread(new ThreadStart(MainThread));
			myMainThread.Start();
		}
		
		
		public void Init()
		{
			return;
		}
		
		// Return false if app should continue after crash.  Return true if app should exit.
		public bool Report(object reportingObject)
		{
			// Never report ThreadAbortExceptions
			if (reportingObject is ThreadAbortException)
				return false;
			
			// Don't report any exceptions that happen while we are in the process of reporting a crash.
			// (This could be caused by a cascading errors, a bug in the crash reporter, or another thread
			// continuing to throw exceptions while we're trying to report a crash.


			lock (this)
			{
				// A call that arrives while another report is running returns false at once,
				// meaning "continue", and is not reported.
				if (myInsideReporting)
					return false;

				myInsideReporting = true;
			}
			// The object is stored before the event is set, so the reporting thread finds it when
			// it wakes.
			myReportingObject = reportingObject;
			myReportEvent.Set();
			// Blocks the calling thread until RunReport has finished; the dialogs stay responsive
			// because they run on the reporting thread.
			myReportFinishedEvent.WaitOne();
			myInsideReporting = false;
			// Holds the outcome of the RunReport that just finished.
			return myAbort;
		}
		
		/// <summary>
		/// Builds the same text as RunReport, but on the calling thread with new dialogs, and sends
		/// it as type "problem" only when ProblemReportDialog returns Yes. ex must not be null,
		/// since ex.GetType() is called on it directly.
		/// </summary>
		public void ProblemReport(Exception ex)
		{
		    ProblemReportDialog ProblemDialog = new ProblemReportDialog();
			StringBuilder strBuilder = new StringBuilder(20480);

			string exceptionType, exceptionMessage;
            string[] stackTrace, configTree, assemblies;
            int vmsize, gcmemsize, gdihandles, userguihandles;

            GetPerformanceParams(out vmsize, out gcmemsize, out gdihandles, out userguihandles);

            
            exceptionType = ex.GetType().ToString();
            exceptionMessage = ex.Message;
            stackTrace = GetStackTrace(ex);
            configTree = GetConfigTree();
            assemblies = GetAssemblies();

            strBuilder.Length = 0;
            strBuilder.Append("Operating System: " + GetOSVersion() + "\n");
            strBuilder.Append("Application Version: " + GetVersionString() + "\n\n");
            strBuilder.Append(exceptionType + ": " + exceptionMessage + "\n\n");

            strBuilder.Append("Stack Trace:\n");
            for (int i = 0; i < stackTrace.Length; i++)
                strBuilder.Append(stackTrace[i] + "\n");
            strBuilder.Append("\nGUI Configuration:\n");
            for (int i = 0; i < configTree.Length; i++)
                strBuilder.Append(configTree[i] + "\n");
            strBuilder.Append("\nLoaded Assemblies:\n");
            for (int i = 0; i < assemblies.Length; i++)
                strBuilder.Append(assemblies[i] + "\n");
            strBuilder.Append("\nVirtual Memory Size: " + vmsize.ToString());
            strBuilder.Append("\nGC Allocated Memory Size: " + gcmemsize.ToString());
            strBuilder.Append("\nGDI Handles: " + gdihandles.ToString());
            strBuilder.Append("\nUser GUI Handles: " + userguihandles.ToString());
            strBuilder.Append("\n\nUsername: " + myUsername + "\n");
            strBuilder.Append("\nGUID: " + myGUID + "\n");

            CrashReportPreviewDialog previewDialog = new CrashReportPreviewDialog();
            previewDialog.ReportText = strBuilder.ToString();

            ProblemDialog.PreviewDialog = previewDialog;
		    if (ProblemDialog.ShowDialog() == DialogResult.Yes)
                SendReport("problem",
                    exceptionType,
                    exceptionMessage,
                    GetOSVersion(),
                    GetVersionString(),
                    stackTrace, configTree, assemblies,
                    vmsize, gcmemsize, gdihandles, userguihandles,
                    myUsername, myGUID);

		}
		
		/// <summary>
		/// MainThread returns at its next wait, at once or within 500 ms; if a report dialog is
		/// open, Join blocks until that report ends.
		/// </summary>
		public void Deinit()
		{
			myStopEvent.Set();
			myMainThread.Join();
		}


		public string Username
		{
			set
			{
				// Null becomes an empty string, not the "_unknown_" default.
				myUsername = (value != null) ? value : "";
			}
			get
			{
				return myUsername;
			}
		}


		private void MainThread()
		{
			myReportDialog = new CrashReportDialog();
			myReportDialog.CreateControl();							// create window handle, so that thread can invoke it.

			myPreviewDialog = new CrashReportPreviewDialog();
			myPreviewDialog.CreateControl();

			myProgressDialog = new CrashReportProgressDialog();
			myProgressDialog.CreateControl();

			myStringBuilder = new StringBuilder(20480);
			// Runs on the reporting thread, so myGUID is only set after that thread has started.
			GetOrCreateGUID();

			WaitHandle[] waitHandles = { myStopEvent, myReportEvent };

			int ev;
			while(true)
			{
				// WaitAny returns the index of the signalled handle: 0 for stop, 1 for report.
				// With both set, the lower index (stop) wins. The 500 ms timeout lets DoEvents
				// pump messages for this thread's windows.
				ev = WaitHandle.WaitAny(waitHandles, 500, false);
				if (ev == 0)		// stop event
					return;
				else if (ev == 1)
				{
					RunReport();
					// Set only after RunReport returns, so Report's caller reads the final
					// myAbort.
					myReportFinishedEvent.Set();
				}
				else if (ev == WaitHandle.WaitTimeout)
				{
					Application.DoEvents();
					continue;
				}
				else
					Thread.Sleep(1000);
			}

		}

		private void GetOrCreateGUID()
		{
			// The identifier file sits under the roaming application data folder and is created on
			// first run, so later runs read back the same GUID text from its first line.
			DirectoryInfo dataDirectory = new DirectoryInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\DalleZo Workstation Data");
			if (!dataDirectory.Exists)
				dataDirectory.Create();
			FileInfo etcFile = new FileInfo(dataDirectory.FullName + '\\' + "CRGuid.dat");
			if (!etcFile.Exists)
			{
				myGUID = Guid.NewGuid().ToString();
				StreamWriter writer = new StreamWriter(etcFile.FullName);
				writer.Write(myGUID);
				writer.Close();
			}
			else
			{
				StreamReader reader = new StreamReader(etcFile.FullName);
				myGUID = reader.ReadLine();
				reader.Close();
			}

		}
		
		private void RunReport()
		{
			string exceptionType, exceptionMessage;
			string[] stackTrace, configTree, assemblies;
			int vmsize, gcmemsize, gdihandles, userguihandles;

			GetPerformanceParams(out vmsize, out gcmemsize, out gdihandles, out userguihandles);

			// For a non-exception object, its type name and ToString become the header and the
			// stack trace is empty; a null object gives "<null>" for both.
			if (myReportingObject is Exception)
			{
				Exception ex = myReportingObject as Exception;
				exceptionType = ex.GetType().ToString();
				exceptionMessage = ex.Message;
				stackTrace = GetStackTrace(ex);
			}
			else
			{
				exceptionType = myReportingObject != null ? myReportingObject.GetType().ToString() : "<null>";
				exceptionMessage = myReportingObject != null ? myReportingObject.ToString() : "<null>";
				stackTrace = new string[0];
			}
			
			configTree = GetConfigTree();
			assemblies = GetAssemblies();

			myStringBuilder.Length = 0;
			myStringBuilder.Append("Operating System: " + GetOSVersion() + "\n");
			myStringBuilder.Append("Application Version: " + GetVersionString() + "\n\n");
			myStringBuilder.Append(exceptionType + ": " + exceptionMessage + "\n\n");

			myStringBuilder.Append("Stack Trace:\n");
			for (int i=0; i<stackTrace.Length; i++)
				myStringBuilder.Append(stackTrace[i] + "\n");
			myStringBuilder.Append("\nGUI Configuration:\n");
			for (int i=0; i<configTree.Length; i++)
				myStringBuilder.Append(configTree[i] + "\n");
			myStringBuilder.Append("\nLoaded Assemblies:\n");
			for (int i=0; i<assemblies.Length; i++)
				myStringBuilder.Append(assemblies[i] + "\n");
			myStringBuilder.Append("\nVirtual Memory Size: " + vmsize.ToString());
			myStringBuilder.Append("\nGC Allocated Memory Size: " + gcmemsize.ToString());
			myStringBuilder.Append("\nGDI Handles: " + gdihandles.ToString());
			myStringBuilder.Append("\nUser GUI Handles: " + userguihandles.ToString());
			myStringBuilder.Append("\n\nUsername: " + myUsername + "\n");
			myStringBuilder.Append("\nGUID: " + myGUID + "\n");

			myPreviewDialog.ReportText = myStringBuilder.ToString();

			myReportDialog.PreviewDialog = myPreviewDialog;
			// Modal on the reporting thread; returns when the user closes the dialog.
			DialogResult result = myReportDialog.ShowDialog();

			// Sending depends only on the checkbox, not on how the dialog closed; the dialog
			// result decides myAbort on its own.
			if (myReportDialog.chkSendReport.Checked)
				SendReport("crash", 
					exceptionType, 
					exceptionMessage, 
					GetOSVersion(), 
					GetVersionString(), 
					stackTrace, configTree, assemblies, 
					vmsize, gcmemsize, gdihandles, userguihandles,
					myUsername, myGUID);
			
			myAbort = (result == DialogResult.Abort);
		}


		/// <summary>
		/// Produces one line per frame, such as "Ns.Type.Method (Int32, String) in file : 42, 9"
		/// when symbols supply a file. Without a file it falls back to the IL offset, e.g.
		/// "Ns.Type.Method (Int32, String) [+12 IL]".
		/// </summary>
		private string[] GetStackTrace(Exception ex)
		{
			ArrayList stackTraceList = new ArrayList();
			
			if (ex == null)
				return new string[] {"<null>"};

			StringBuilder strbld = new StringBuilder(100);
			// true asks the runtime for file, line and column where debug symbols exist.
			StackTrace stk = new StackTrace(ex, true);
			for (int i=0; i<stk.FrameCount; i++)
			{
				strbld.Length = 0;
				StackFrame frame = stk.GetFrame(i);
				MethodBase meth = frame.GetMethod();
				if (meth != null)
				{
					if (meth.DeclaringType != null)
					{
						strbld.Append(meth.DeclaringType.FullName);
						strbld.Append(".");
					}
					strbld.Append(meth.Name);
					ParameterInfo[] parms = meth.GetParameters();
					strbld.Append(" (");
					for (int j=0; j<parms.Length; j++)
					{
						if (j != 0)
							strbld.Append(", ");
						strbld.Append(parms[j].ParameterType.Name);
					}
					strbld.Append(")");
				}
				else
					strbld.Append("{Method details not available}");
				
				string filename = frame.GetFileName();
				int line = frame.GetFileLineNumber();
				int col = frame.GetFileColumnNumber();
				int il = frame.GetILOffset();

				if (filename != null)
				{
					strbld.Append(" in ");
					strbld.Append(filename);
					strbld.Append(" : ");
					strbld.Append(line.ToString());
					strbld.Append(", ");
					strbld.Append(col.ToString());
				}
				else if (il >= 0)
				{
					strbld.Append(" [+");
					strbld.Append(il.ToString());
					strbld.Append(" IL]");
				}

				stackTraceList.Add(strbld.ToString());
			}

			// Inner exceptions recurse after a "--->Type: message" line, so the outer frames come
			// first, followed by each nested exception in turn.
			if (ex.InnerException != null)
			{
				stackTraceList.Add("--->" + ex.InnerException.GetType().ToString() + ": " + ex.InnerException.Message);
				stackTraceList.AddRange(GetStackTrace(ex.InnerException));
			}

			return (string[])stackTraceList.ToArray(typeof(string));

		}


		/// <summary>
		/// Each entry is the assembly's full name, plus its location and file version when Location
		/// is non-empty. Any exception while reading them is swallowed, leaving whatever text was
		/// already built, e.g. the location without a version.
		/// </summary>
		private string[] GetAssemblies()
		{
			ArrayList assemblyList = new ArrayList();
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			
			foreach (Assembly a in assemblies)
			{
				string s = a.FullName;

				try
				{
					if (a.Location.Trim() != "")
					{
						s += ", located in " + a.Location;
						FileVersionInfo info = FileVersionInfo.GetVersionInfo(a.Location);
						s += "; File Version = " + info.FileVersion;
					}
				}
				catch (Exception)
				{}
				
				assemblyList.Add(s);
			}

			return (string[])assemblyList.ToArray(typeof(string));
		}


		private string EncodeXmlAttributeString(string s)
		{
			if (s == null) return "";

			if (s.IndexOf('<') >=0)
				s = s.Replace("<", "&lt");
			if (s.IndexOf('>') >=0)
				s = s.Replace(">", "&gt");
			if (s.IndexOf('&') >=0)
				s = s.Replace("&", "&amp");

			return s;
		}


		/// <summary>
		/// Yields an attribute like ` type="System.Windows.Forms.Button"`; a null control yields no
		/// attribute, e.g. "&lt;ActiveForm/&gt;".
		/// </summary>
		private string xmlControlAttributes(Control ctrl)
		{
			if (ctrl == null)
				return "";

			string type = ctrl.GetType().ToString();

			return " type=\"" + type + "\"";
		}


		private string xmlStartTag(Control ctrl, string xmlTag)
		{
			return "<" + xmlTag + xmlControlAttributes(ctrl) + ">";
		}


		private string xmlEndTag(string xmlTag)
		{
			return "</" + xmlTag + ">";
		}


		private string xmlEmptyTag(Control ctrl, string xmlTag)
		{
			return "<" + xmlTag + xmlControlAttributes(ctrl) + "/>";
		}


		/// <summary>
		/// Writes one element per control: self-closing when it has nothing to nest, otherwise
		/// wrapping ChildControls and ChildForms sections. Only ContainerControl subclasses have
		/// their Controls walked, and only MDI container forms have their MdiChildren walked; any
		/// other control is written as an empty element even if it has children.
		/// </summary>
		private void AddControlsFor(ArrayList al, Control ctrl)
		{
			ContainerControl container = ctrl as ContainerControl;

			bool containerControls = (container != null);
			bool containerHasControls = containerControls ? (container.Controls.Count > 0) : false;

			Form formctrl = ctrl as Form;
			bool containerForms = formctrl != null ? formctrl.IsMdiContainer : false;
			bool containerHasForms = containerForms ? (formctrl.MdiChildren.Length > 0) : false;


			if (!containerHasControls && !containerHasForms)
			{
				al.Add(xmlEmptyTag(ctrl, "Control"));
				return;
			}

			al.Add(xmlStartTag(ctrl, "Control"));
			
			if (containerHasControls)
			{
				al.Add("<ChildControls>");
				foreach (Control c in container.Controls)
				{
					AddControlsFor(al, c);
				}
				al.Add("</ChildControls>");
			}

			if (containerHasForms)
			{
				al.Add("<ChildForms>");
				foreach (Form f in formctrl.MdiChildren)
					AddControlsFor(al, f);
				al.Add("</ChildForms>");
			}

			al.Add(xmlEndTag("Control"));
		}


		/// <summary>
		/// Produces three parts in order: the active form's type, the focused control with its
		/// ancestors, and the full control tree of the top-level form.
		/// </summary>
		private string[] GetConfigTree()
		{
			ArrayList list = new ArrayList();
			Form aform = Form.ActiveForm;

			list.Add(xmlEmptyTag(aform, "ActiveForm"));

			Control actctrl = (aform != null) ? aform.ActiveControl : null;
			if (actctrl == null)
			{
				list.Add("<ActiveControl/>");
			}
			else
			{
				// Follows ActiveControl through nested containers down to the innermost focused
				// control. It then records each ancestor up to the top as a ContainedIn entry
				// inside the ActiveControl element.
				Control leaf = actctrl;
				while (leaf is ContainerControl)
				{
					if (((ContainerControl)leaf).ActiveControl == null)
						break;
					leaf = ((ContainerControl)leaf).ActiveControl;
				}
				list.Add(xmlStartTag(leaf, "ActiveControl"));
				Control branch = leaf.Parent;
				while (branch != null)
				{
					list.Add(xmlEmptyTag(branch, "ContainedIn"));
					branch = branch.Parent;
				}
				list.Add(xmlEndTag("ActiveControl"));
			}
			
			if (Form.ActiveForm != null)
			{
				Form rootForm = Form.ActiveForm;
				// Walks up Parent to the outermost form before the tree is written.
				while (rootForm.Parent != null)
					rootForm = (Form)rootForm.Parent;
				list.Add("<ControlTree>");
				AddControlsFor(list, rootForm);
				list.Add("</ControlTree>");
			}
			
			return (string[])list.ToArray(typeof(string));
		}
		
		private string GetVersionString()
		{
			return AvalancheVersionInfo.VersionString;
		}
		
		private string GetOSVersion()
		{
			return System.Environment.OSVersion.ToString();
		}
		
		
		/// <summary>
		/// Sizes are whole megabytes, truncated: 157,286,400 bytes / 1024 / 1024 gives 150. All
		/// four values start at 0, so a failure partway leaves the rest at 0. GetTotalMemory(false)
		/// does not force a collection first.
		/// </summary>
		private void GetPerformanceParams(out int vmsize, out int gcmemsize, out int gdihandles, out int userguihandles)
		{
			vmsize =
				gcmemsize =
				gdihandles = 
				userguihandles = 0;
				
			Process proc = Process.GetCurrentProcess();
			try
			{
				vmsize       = (int)(proc.VirtualMemorySize    /1024.0/1024.0);
				gcmemsize    = (int)(GC.GetTotalMemory(false)  /1024.0/1024.0);
				gdihandles   = (int)GetGuiResources(proc.Handle, GR_GDIOBJECTS);
				userguihandles = (int)GetGuiResources(proc.Handle, GR_USEROBJECTS);
			}
			catch (Exception)
			{
			}
			
		}
		
		/// <summary>
		/// Starts the submission asynchronously, then shows the progress dialog modally until
		/// SubmitCallback closes it. If BeginSubmitCrashReport throws, the method returns without
		/// showing the dialog. RunReport calls it on the reporting thread, while ProblemReport
		/// calls it on the caller's thread.
		/// </summary>
		private void SendReport(string reportType, string exceptionType, string exceptionMessage, string osVersion, string appVersion, string[] stackTrace, string[] configTree, string[] assemblies, int vmsize, int totalmemsize, int gdihandles, int userguihandles, string username, string guid)
		{
            mySubmitter = new SubmitCrashReportProxy();
            mySubmitter.Url = @"http://crashreports.example/report.rem";
            try
			{
				// The proxy is passed as the async state, so the callback can call
				// EndSubmitCrashReport on the same proxy.
				myAsr = mySubmitter.BeginSubmitCrashReport(reportType, exceptionType, exceptionMessage, osVersion, appVersion, stackTrace, configTree, assemblies, vmsize, totalmemsize, gdihandles, userguihandles, username, guid, new AsyncCallback(SubmitCallback), mySubmitter);
			}
			catch (Exception)
			{
				return;
			}
			myProgressDialog.ShowDialog();
		}


		/// <summary>
		/// Any error from EndSubmitCrashReport is swallowed, so SubmitClose runs whether the
		/// submission succeeded or failed.
		/// </summary>
		private void SubmitCallback(IAsyncResult asr)
		{
			try
			{
				SubmitCrashReportProxy s = (SubmitCrashReportProxy)asr.AsyncState;
				s.EndSubmitCrashReport(asr);
			}
			catch (Exception)
			{
			}

			myProgressDialog.SubmitClose();
		}
	}
}
