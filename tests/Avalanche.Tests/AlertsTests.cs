/*
 * Tests of the alerts module: when time alerts fire and how weekday alerts pick their next date,
 * the midnight report, sorting, Story ID validation, the options dialog, and mail sent through a
 * small SMTP server run on a loopback port. AlertsComparer.Instance and AlertsManager.Instance are
 * shared singletons, so settings made on them stay set after a test. The mail tests run the server
 * on a background thread and wait on StandInFsKit.PumpUntil until the mail or status arrives.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using DalleZo.Avalanche.Alerts;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class AlertsTests
	{
		[Fact]
		public void TimeAlertsFireOnTheirMinuteAndWeekdayAlertsSkipWeekendsAndPastTimes()
		{
			using (TimerHandler timer = new TimerHandler())
			{
				int fired = 0;
				timer.FireTimerEvent = delegate(object o) { fired++; };

				DateTime now = DateTime.Now;
				// Drops the seconds, e.g. 10:07:42 becomes 10:07:00, so "past" is 10:06 and
				// "future" is 10:12; neither may fire when added.
				DateTime thisMinute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
				timer.AddEvent(thisMinute.AddMinutes(-1), "past");
				timer.AddEvent(thisMinute.AddMinutes(5), "future");
				Assert.Equal(0, fired);
				// An alert set for the minute under way fires at once instead of waiting a day.
				if (DateTime.Now.Minute == thisMinute.Minute)
				{
					// Reached only while the clock is still in thisMinute; after a rollover,
					// thisMinute would lie in the past and not fire.
					timer.AddEvent(thisMinute, "now");
					Assert.Equal(1, fired);
				}
			}

			AlertTimeEntry entry = new AlertTimeEntry();
			entry.Weekdays = true;
			// E.g. at 09:10 this is 08:40 today, a time already passed.
			entry.Time = DateTime.Now.AddMinutes(-30);
			entry.AdjustWeekdaysDate();
			Assert.NotEqual(DayOfWeek.Saturday, entry.Date.DayOfWeek);
			Assert.NotEqual(DayOfWeek.Sunday, entry.Date.DayOfWeek);
			// Half an hour ago has passed today, so the next firing is on a later day.
			Assert.True(entry.Date > DateTime.Today || entry.Time.TimeOfDay < TimeSpan.FromMinutes(30));
			// Date plus the entry's hour and minute gives the next firing, which must not lie more
			// than a minute before now.
			Assert.True(entry.Date.AddHours(entry.Time.Hour).AddMinutes(entry.Time.Minute) >= DateTime.Now.AddMinutes(-1));

			// Without Weekdays set, the date is kept even though 5 June 2010 is a Saturday and in
			// the past.
			AlertTimeEntry once = new AlertTimeEntry();
			once.Date = new DateTime(2010, 6, 5);
			once.AdjustWeekdaysDate();
			Assert.Equal(new DateTime(2010, 6, 5), once.Date);
		}

		[Fact]
		public void MidnightIsReportedWhileNoTimeAlertIsPending()
		{
			MessageQueuePoster.Init();
			using (TimerHandler timer = new TimerHandler())
			{
				bool changed = false;
				timer.DateChanged = delegate { changed = true; };
				// As after midnight: the timer last saw yesterday's date.
				typeof(TimerHandler).GetField("myCurrentDate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(timer, DateTime.Today.AddDays(-1));
				// The timer looks at the clock in second zero of each minute.
				Stopwatch watch = Stopwatch.StartNew();
				// 65 seconds ensures at least one second zero falls inside the wait; DoEvents lets
				// the timer's messages run on this thread.
				while (!changed && watch.Elapsed < TimeSpan.FromSeconds(65))
				{
					System.Windows.Forms.Application.DoEvents();
					Thread.Sleep(10);
				}
				Assert.True(changed);
			}
		}

		[Fact]
		public void SortingAscendingListsTheAlertsFromLowToHigh()
		{
			ArrayList alerts = new ArrayList();
			foreach (string keywords in new[] { "OIL", "ZINC", "BANK" })
				alerts.Add(new AlertNewsEntry { Keywords = keywords });
			// These settings stay on the shared comparer for any later sort.
			AlertsComparer.Instance.NewsAlertSortingTag = AlertsFieldTags.FldKeywords;
			AlertsComparer.Instance.Ascending = true;
			alerts.Sort(AlertsComparer.Instance);
			// Ascending by keywords gives BANK, OIL, ZINC.
			Assert.Equal("BANK", ((AlertNewsEntry)alerts[0]).Keywords);
			Assert.Equal("ZINC", ((AlertNewsEntry)alerts[2]).Keywords);
		}

		[Fact]
		public void AStoryIDTooLargeForTheAlertIsRefusedInsteadOfStored()
		{
			using (NewsGridRowEditor editor = new NewsGridRowEditor())
			{
				editor.cbService.Items.Add("MKT");
				editor.cbService.Text = "MKT";
				// 5000000000 is more than a 32-bit integer holds (2147483647 signed, 4294967295
				// unsigned).
				editor.txtStoryID.Text = "5000000000";
				Assert.False(editor.FieldValidate(false));
				Assert.Contains("Story ID must be a number", editor.ErrorDescription);
			}
		}

		[Fact]
		public void TheOptionsDialogKeepsWindowNotificationOffWithASoundPlayedOnce()
		{
			NotificationParams pars = NotificationParams.CreateDefault();
			pars.NotifyWindow = false;
			pars.NotifySound = true;
			pars.SoundOnce = true;
			using (AlertsOptionsDialog dlg = new AlertsOptionsDialog())
			{
				dlg.SetData(pars);
				Assert.False(dlg.GetData().NotifyWindow);
			}
		}

		/// <summary>
		/// A mail server on this machine that takes one mail, answers its end with the verdict and
		/// keeps what it was sent.
		/// </summary>
		private static string ReceiveOneMail(TcpListener listener, string verdict = "250 OK")
		{
			// Greets with 220, adds every line to session, answers DATA with 354, gives body lines
			// no answer until the lone "." that gets the verdict, and says 221 after QUIT. E.g.
			// MAIL FROM gets 250, DATA 354, "." "554 rejected".
			using (TcpClient client = listener.AcceptTcpClient())
			using (StreamReader reader = new StreamReader(client.GetStream()))
			using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
			{
				string session = "", line;
				bool data = false;
				writer.WriteLine("220 sink");
				while ((line = reader.ReadLine()) != null && line != "QUIT")
				{
					session += line + "\n";
					if (data && line == ".")
						data = false;
					else if (data)
						continue;
					else if (line == "DATA")
						data = true;
					// As across a network, each answer comes a moment after its command.
					Thread.Sleep(10);
					// data is still true only right after DATA, so that line gets 354; "." has
					// just reset it and gets the verdict.
					writer.WriteLine(data ? "354 go on" : line == "." ? verdict : "250 OK");
				}
				writer.WriteLine("221 bye");
				return session;
			}
		}

		[Fact]
		public void APriceAlertThatFiresIsLoggedAndMailedToTheServerOfTheOptions()
		{
			// Port 0 lets the system pick a free port, read back from LocalEndpoint for the
			// options.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string mail = null;
			// A mail that never comes ends the wait when the listener stops.
			Thread server = new Thread(() => { try { mail = ReceiveOneMail(listener); } catch (SocketException) { } });
			server.Start();
			using (StandInFsKit fs = new StandInFsKit())
			{
				AlertsManager.Instance.Init(fs.Kit);
				try
				{
					NotificationParams pars = NotificationParams.CreateDefault();
					pars.NotifyWindow = false;
					pars.NotifyEmail = true;
					pars.EmailHostName = "127.0.0.1";
					pars.EmailPort = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
					pars.EmailUser = "alerts@127.0.0.1";
					pars.EmailAddress = "trader@127.0.0.1";
					AlertsManager.Instance.NotificationParams = pars;

					// IBM last traded at 209.29.
					AlertPriceEntry entry = new AlertPriceEntry { Symbol = "IBM", ValueAbove = "200.00", DoubleValAbove = 200, DoubleValBelow = double.NegativeInfinity };
					// 209.29 is above 200, so the alert fires; a below value of negative infinity
					// keeps the lower bound from ever matching.
					AlertsManager.Instance.AddAlertEntry(entry);
					StandInFsKit.PumpUntil(() => mail != null);
					Assert.Equal("Last of IBM is Above 200.00", AlertsManager.Instance.AlertsLog[0].Message);
					// An alert that has fired is switched off.
					Assert.False(entry.Enabled);
					Assert.Contains("RCPT TO: trader@127.0.0.1\n", mail);
					Assert.Contains("Subject: PriceAlert at ", mail);
					Assert.Contains("Current Value: 209.29\n", mail);
				}
				finally
				{
					AlertsManager.Instance.Dispose();
					// Stopping the listener makes a pending AcceptTcpClient throw SocketException,
					// which the server thread catches.
					listener.Stop();
				}
			}
		}

		[Fact]
		public void ATestMailTheServerRejectsIsReportedWithTheServersAnswer()
		{
			MessageQueuePoster.Init();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			new Thread(() => ReceiveOneMail(listener, "554 rejected")).Start();
			string status = null;
			AlertsManager.Instance.SendTestEMail("127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port, "alerts@127.0.0.1", "trader@127.0.0.1", (ok, message) => status = ok + " " + message);
			StandInFsKit.PumpUntil(() => status != null);
			listener.Stop();
			// The status joins ok and message with a space, so a failure reads "False" followed by
			// the server's line, CRLF included.
			Assert.Equal("False Server Message: 554 rejected\r\n", status);
		}
	}
}
