using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using DalleZo.Utility.CrashReporting;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	/// <summary>
	/// Stops the reporter's thread after these tests: it pumps window messages every half second,
	/// and under Mono a thread that pumps beside another can take the X events that the other waits
	/// for, so later window tests could hang.
	/// </summary>
	public sealed class ReporterThread : IDisposable
	{
		public void Dispose()
		{
			CrashReporter.Instance.Deinit();
		}
	}

	public class CrashReportTests : IClassFixture<ReporterThread>
	{
		/// <summary>
		/// The report server on 127.0.0.1, reached as the web proxy of the report address, so no
		/// report leaves this machine. Each post is answered with true; its parameters are kept.
		/// </summary>
		private sealed class ReportServer : IDisposable
		{
			private readonly TcpListener myListener = new TcpListener(IPAddress.Loopback, 0);
			private readonly IWebProxy mySavedProxy = WebRequest.DefaultWebProxy;
			public readonly List<string[]> Posts = new List<string[]>();

			public ReportServer()
			{
				myListener.Start();
				WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)myListener.LocalEndpoint).Port);
				Thread thread = new Thread(Serve);
				thread.IsBackground = true;
				thread.Start();
			}

			private void Serve()
			{
				try
				{
					while (true)
					{
						using (TcpClient client = myListener.AcceptTcpClient())
						{
							NetworkStream s = client.GetStream();
							string head = "";
							while (!head.EndsWith("\r\n\r\n"))
								head += (char)s.ReadByte();
							if (head.Contains("100-continue"))
								Write(s, "HTTP/1.1 100 Continue\r\n\r\n");
							int length = int.Parse(head.Split('\n').First(l => l.StartsWith("Content-Length:")).Substring(15).Trim());
							byte[] body = new byte[length];
							for (int read = 0; read < length; )
								read += s.Read(body, read, length - read);
							lock (Posts)
								Posts.Add(XDocument.Parse(Encoding.UTF8.GetString(body)).Descendants("param").Select(p => p.Value).ToArray());
							string reply = "<?xml version=\"1.0\"?><methodResponse><params><param><value><boolean>1</boolean></value></param></params></methodResponse>";
							Write(s, "HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nConnection: close\r\nContent-Length: " + reply.Length + "\r\n\r\n" + reply);
						}
					}
				}
				catch (Exception)
				{
				}
			}

			private static void Write(Stream s, string text)
			{
				byte[] bytes = Encoding.ASCII.GetBytes(text);
				s.Write(bytes, 0, bytes.Length);
			}

			public void Dispose()
			{
				WebRequest.DefaultWebProxy = mySavedProxy;
				myListener.Stop();
			}
		}

		private static T WaitForDialog<T>() where T : Form
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.Elapsed < TimeSpan.FromSeconds(30))
			{
				T dialog = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (dialog != null)
					return dialog;
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(20);
			}
			throw new TimeoutException("no " + typeof(T).Name);
		}

		private static Exception Thrown(Exception e)
		{
			try
			{
				throw e;
			}
			catch (Exception caught)
			{
				return caught;
			}
		}

		/// <summary>
		/// Reports as the program does on an unhandled exception; the user picks a button and
		/// whether to send.
		/// </summary>
		private static bool Crash(object failure, DialogResult button, bool send)
		{
			Task<bool> report = Task.Run(() => CrashReporter.Instance.Report(failure));
			CrashReportDialog dialog = WaitForDialog<CrashReportDialog>();
			// The answer is given again while the dialog is up: under Mono an answer that comes
			// while the window is still being shown can be missed.
			Stopwatch watch = Stopwatch.StartNew();
			while (!report.Wait(TimeSpan.FromMilliseconds(200)))
			{
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "the report did not finish");
				try
				{
					if (dialog.Visible)
						dialog.BeginInvoke((MethodInvoker)delegate
						{
							dialog.chkSendReport.Checked = send;
							dialog.DialogResult = button;
						});
				}
				catch (InvalidOperationException)
				{
					// the dialog closed meanwhile
				}
			}
			return report.Result;
		}

		[Fact]
		public void CrashReportsSendTheFailureItsStackTheUserAndTheMachineId()
		{
			using (ReportServer server = new ReportServer())
			{
				CrashReporter.Instance.Username = "demo";
				Exception failure = Thrown(new InvalidOperationException("boom", Thrown(new ArgumentException("bad arg"))));
				// Continue: the program goes on.
				Assert.False(Crash(failure, DialogResult.Ignore, true));

				string[] post = server.Posts.Single();
				Assert.Equal(14, post.Length);
				Assert.Equal(new[] { "crash", "System.InvalidOperationException", "boom" }, post.Take(3));
				Assert.Contains("Avalanche.Tests.CrashReportTests.Thrown (Exception)", post[5]);
				Assert.Contains("--->System.ArgumentException: bad arg", post[5]);
				Assert.Contains("Avalanche, Version=", post[7]);
				Assert.Equal("demo", post[12]);
				Guid.Parse(post[13]);
			}
		}

		[Fact]
		public void ProblemReportsAreSentWhenTheUserChoosesSend()
		{
			using (ReportServer server = new ReportServer())
			{
				// A plug-in reports a problem it recovered from on its own thread; the user sends.
				Thread window = new Thread(delegate()
				{
					System.Windows.Forms.Timer user = new System.Windows.Forms.Timer();
					user.Interval = 50;
					user.Tick += delegate
					{
						ProblemReportDialog dialog = System.Windows.Forms.Application.OpenForms.OfType<ProblemReportDialog>().FirstOrDefault(f => f.Visible);
						if (dialog != null)
							dialog.DialogResult = DialogResult.Yes;
					};
					user.Start();
					CrashReporter.Instance.ProblemReport(Thrown(new IOException("disk full")));
				});
				window.SetApartmentState(ApartmentState.STA);
				window.IsBackground = true;
				window.Start();
				Assert.True(window.Join(TimeSpan.FromSeconds(30)), "the problem report did not finish");

				string[] post = server.Posts.Single();
				Assert.Equal(new[] { "problem", "System.IO.IOException", "disk full" }, post.Take(3));
				Assert.Contains("Avalanche.Tests.CrashReportTests.Thrown (Exception)", post[5]);
			}
		}

		[Fact]
		public void ASendThatEndsBeforeTheProgressDialogShowsStillClosesIt()
		{
			using (CrashReportProgressDialog progress = new CrashReportProgressDialog())
			{
				progress.SubmitClose();
				Assert.Equal(DialogResult.OK, progress.ShowDialog());
			}
		}

		[Fact]
		public void ExitEndsTheProgramAndAnUntickedReportIsNotSent()
		{
			using (ReportServer server = new ReportServer())
			{
				// What fails need not be an exception: its type and text are sent, with no stack.
				Assert.True(Crash("disk full", DialogResult.Abort, true));
				string[] post = server.Posts.Single();
				Assert.Equal(new[] { "crash", "System.String", "disk full" }, post.Take(3));
				Assert.Equal("", post[5]);

				Assert.True(Crash(Thrown(new IOException("disk full")), DialogResult.Abort, false));
				Assert.False(Crash(Thrown(new IOException("disk full")), DialogResult.Ignore, false));
				Assert.Single(server.Posts);
			}
		}
	}
}
