/*
 * Checks service credentials behind a modal dialog. CheckParams shows a CheckParamsForm, which
 * starts an asynchronous directory lookup for the service using the server address, port and
 * credentials. The callback records success or an error message and posts OnPostStatus, which
 * closes the form with OK or No. Cancel closes it as Cancel, which gives abort true; any other
 * non-OK result leaves result and abort both false, with the message taken from the form.
 */
using System;
using System.Net.Sockets;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Web.Services;
using CookComputing.XmlRpc;
using DalleZo.Utility;
using DalleZo.Utility.XMLRPC.Services;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	//////////////////////////////////////////////////////////////////////////////////////
	class UserParamsCheck
	{
		public static void CheckParams(ServiceParameters parameters, string testservice,
								out bool result, out bool abort, out string message)
		{
			Param.NotNull(parameters, testservice);
			
			using(CheckParamsForm form = new CheckParamsForm(parameters, testservice))
			{
				DialogResult dlgResult = form.ShowDialog(null);
				result = dlgResult == DialogResult.OK;
				abort = dlgResult == DialogResult.Cancel;
				message = form.StatusMessage;
			}
		}
	}

	//////////////////////////////////////////////////////////////////////////////////////
	class CheckParamsForm : Form
	{	
		public string StatusMessage {get {return myStatusMsg;}}

		private Button btnCancel;
		private Label laStatus;
		private System.ComponentModel.Container components = null;

		private bool myStatus = true;
		private string myStatusMsg = "";
		IAsyncResult myAsr;

		public CheckParamsForm(ServiceParameters parameters, string service)
		{
			InitializeComponent();
			Trace.WriteLine("Requesting test service" + service);
			DirectoryProxy proxy = new DirectoryProxy();
			try
			{
				string url = parameters.ServerAddress;
				// The port goes before the first '/', so "a/b" with port 80 becomes "a:80/b".
				// Without a slash the port is appended at the end.
				if (url.IndexOf('/') >= 0)
					url = url.Insert(url.IndexOf('/'), ":" + parameters.ServerPort.ToString());
				else
					url = url + ":" + parameters.ServerPort.ToString();
				proxy.Url = "http://" + url;
				myAsr = proxy.BeginGetDataServer(service, parameters.Username, parameters.Password, 
													new AsyncCallback(ResponseCallback), proxy);
			}
			catch (Exception ex)
			{
				if (ex is XmlRpcFaultException)
					Trace.WriteLine("(test service " + service + ") Fault Exception: Code " + ((XmlRpcFaultException)ex).FaultCode.ToString() + ", " + ((XmlRpcFaultException)ex).FaultString);
				else
					Trace.WriteLine("(test service " + service + ") Exception: " + ex.Message);
				// If the request cannot even start, the status is set to No and closing is posted,
				// so the dialog closes without waiting for a reply.
				DialogResult = DialogResult.No;
				myStatusMsg = "You entered an invalid Server Address";
				myStatus = false;
				MessageQueuePoster.Post(new VoidFunction(OnPostStatus));
			}
		}

		void ResponseCallback(IAsyncResult asr)
		{
			try
			{
				try
				{
					DirectoryProxy proxy = (DirectoryProxy)asr.AsyncState;
					string[] arrRes = proxy.EndGetDataServer(asr);
					// Only a reply of four entries is inspected, and any blank entry in it records
					// failure. A reply of another length leaves myStatus true.
					if (arrRes.Length == 4)
					{
						for (int i = 0; i < 4; i++)
						{
							if (arrRes[i].Trim().Length == 0)
							{
								myStatus = false;
								myStatusMsg = "Invalid Username or Password";
							}
						}
					}
				}
				catch (Exception ex)
				{
					if (ex is XmlRpcFaultException)
						Trace.WriteLine("(test service cb) Fault Exception: Code " + ((XmlRpcFaultException)ex).FaultCode.ToString() + ", " + ((XmlRpcFaultException)ex).FaultString);
					else
						Trace.WriteLine("(test service cb) Exception: " + ex.Message);
					myStatus = false;
					myStatusMsg = "You entered invalid Server Address or Port or your network is down";
				}
			}
			finally
			{
				myAsr = null;
			}
			// Runs after the finally block on both the success and the failure path, applying the
			// status through MessageQueuePoster rather than inside the callback.
			MessageQueuePoster.Post(new VoidFunction(OnPostStatus));
		}

		private void OnPostStatus()
		{
			// OK is set only when no failure was recorded; a recorded failure gives No, which
			// CheckParams reports with result false and abort false.
			DialogResult = myStatus ? DialogResult.OK : DialogResult.No;
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				GC.SuppressFinalize(this);
			}

			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.laStatus = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();

			this.SuspendLayout();

			this.laStatus.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, 
															System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.laStatus.Location = new System.Drawing.Point(24, 24);
			this.laStatus.Name = "laStatus";
			this.laStatus.Size = new System.Drawing.Size(248, 24);
			this.laStatus.TabIndex = 0;
			this.laStatus.Text = "Querying server...";
			this.laStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(104, 64);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(88, 24);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Cancel";

			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(292, 102);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.laStatus);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CheckParamsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Text = "Checking Parameters";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
