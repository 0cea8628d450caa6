/*
 * Holds the price, condition, news and time alert collections and the alerts log in one shared
 * instance. It connects each valid entry to its data source and turns new log entries into sound,
 * e-mail and event notifications. Init must run before entries are connected: it builds the field
 * dictionary and function collection used to parse expressions, hooks news server info, and
 * creates the timer, mailer and print manager. Entries pass through Add, Change and
 * RemoveAlertEntry, which pick a collection by entry type and then call ConnectAlertEntry or
 * DisconnectAlertEntry. Saved data is written in a fixed order, read back into an AlertsData, and
 * installed by SetAlertsData, which reconnects entries.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.IO;

using UtilityLibrary.Old;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.KitSupport;
using System.Windows.Forms;
using DalleZo.Windows.Forms.Utility;
using LorleZo;

namespace DalleZo.Avalanche.Alerts
{
	/// <summary>
	/// AlertsManager is a singleton class that manages the set of alerts,
	///  and takes care of notifications.
	/// </summary>
	public class AlertsManager: IDisposable 
	{	// Data members
		/// <summary>
		/// Guards Init and Dispose so each does its work once per cycle; Dispose clears it, so Init
		/// can run again afterwards.
		/// </summary>
		private bool myAmIInitialized;
		
		private Kit myKit;

		/// <summary>
		/// Passed to every AlertInstrument so that price expressions can resolve field names.
		/// </summary>
		private InstrumentSuite.FieldDictionary myFieldDictionary;
		private Expressions.FunctionCollection myFunctionCollection;
		private News.NewsFacet myNewsFct;
		private News.NewsServerInfo myNewsServerInfo;
		/// <summary>
		/// Cached service names for news alerts; rebuilt on read while it holds one entry or none,
		/// which is only the all-services item.
		/// </summary>
		private string[] myNewsServiceNames;

		// new set of alerts
		private AlertsCollection myPriceAlerts = new AlertsCollection();
		private AlertsCollection myNewsAlerts = new AlertsCollection();
		private AlertsCollection myTimeAlerts = new AlertsCollection();
		private AlertsCollection myConditionAlerts = new AlertsCollection();

		// the alerts log
		private AlertsLogCollection myLog = new AlertsLogCollection();

		private TimerHandler myTimerHandler;

		private MailSender myMailer;
		private TestMailSender myTestMailSender;
		/// <summary>
		/// Each log entry parked here also holds one extra reference count on its story, released
		/// when OnEMailNewsStoryBodyUpdated sends that entry's e-mail.
		/// </summary>
		private Hashtable myUpdatingEMailNewsLogItems = new Hashtable(); // maps NewsStory to ArrayList of AlertLogEntries

		private AutoPrintManager myPrintManager;

		/// <summary>
		/// Assign through the NotificationParams property rather than this field, because the
		/// setter also pushes the new values into the mailer and the print manager.
		/// </summary>
		private NotificationParams myNotificationParams = NotificationParams.CreateDefault();

		private StringHistory myConditionHistory = new StringHistory();

		/// <summary>
		/// Set only when a looping alarm has started; one-shot sounds never set it.
		/// </summary>
		private bool mySoundPlaying;

		/// <summary>
		/// Appended as the last service name; a news entry with this service is not narrowed to a
		/// single service and story number.
		/// </summary>
		public static readonly string NEWS_ALLSERVICES = "<All Services>";

		// singleton instance
		public static readonly AlertsManager Instance = new AlertsManager();

		// Hide the constructor
		private AlertsManager()
		{
		}

		/// <summary>
		/// A second call returns at once until Dispose clears the flag.
		/// </summary>
		public void Init(Kit kit)
		{
			if (myAmIInitialized) {
				return;
			}

			myKit = kit;

			myFieldDictionary = new InstrumentSuite.FieldDictionary();
			// The dictionary is filled only when the kit also implements the record facet;
			// otherwise it stays empty.
			DalleZo.Avalanche.RecordSuite.RecordFacet recordFct = kit as RecordSuite.RecordFacet;
			if (recordFct != null) {
				myFieldDictionary.AddRange(recordFct.GetFields()); 
			}

			myFunctionCollection = RecordFunctions.RecordExpressionCreator.GetRecordExpressionFunctions(myKit);

			myNewsFct = kit as News.NewsFacet;
			if (myNewsFct != null) {
				myNewsServerInfo = myNewsFct.GetNewsServerInfo();
				// If the server info already carries fields, news entries connect at once;
				// otherwise the handler waits for the info event and connects them then.
				if (myNewsServerInfo.Fields != null) {
					OnNewsInfoReceived(myNewsServerInfo, null);
				} else {
					myNewsServerInfo.newsInfoReceivedEvent += OnNewsInfoReceived;
				}
			}

			// Time alerts are scheduled on this handler, which calls OnTimerFired with the entry
			// and OnDateChanged when the date changes.
			myTimerHandler = new TimerHandler();
			myTimerHandler.FireTimerEvent += OnTimerFired;
			myTimerHandler.DateChanged = OnDateChanged;

			myMailer = new MailSender();
			myPrintManager = new AutoPrintManager();

			myAmIInitialized = true;
		}

		/// <summary>
		/// Disposes and clears the price, news and time entries, unhooks the news info event, and
		/// releases the timer, mailer and print manager before clearing the flag.
		/// </summary>
		public void Dispose()
		{
			if (!myAmIInitialized) {
				return;
			}

			foreach (AlertEntry ent in myPriceAlerts) {
				ent.Dispose();
			}
			foreach (AlertEntry ent in myNewsAlerts) {
				ent.Dispose();
			}
			foreach (AlertEntry ent in myTimeAlerts) {
				ent.Dispose();
			}
			myPriceAlerts.Clear();
			myNewsAlerts.Clear();
			myTimeAlerts.Clear();
			if (myNewsServerInfo != null) {
				myNewsServerInfo.newsInfoReceivedEvent -= OnNewsInfoReceived;
			}

			if (myTimerHandler != null) {
				myTimerHandler.Dispose();
				myTimerHandler = null;
			}

			if (myMailer != null) {
				myMailer.Dispose();
				myMailer = null;
			}

			if (myPrintManager != null) {
				myPrintManager.Dispose();
				myPrintManager = null;
			}

			myKit = null;
			myAmIInitialized = false;
		}

		public Kit Kit
		{
			get {	
				return myKit;
			}
		}

		public News.NewsFacet AlertsNewsFacet
		{
			get {	
				return myNewsFct;
			}
		}

		/// <summary>
		/// Looks the template up on every read; nothing is cached.
		/// </summary>
		public bool NewsPlugInPresent
		{
			get {	
				return PlugIn.PlugInManager.Instance.FindFormTemplate("Avalanche.Application.News.NewsTemplate") != null;
			}
		}

		public AlertsCollection PriceAlerts
		{
			get {
				return myPriceAlerts;
			}
		}

		public AlertsCollection ConditionAlerts
		{
			get {
				return myConditionAlerts;
			}
		}

		public AlertsCollection NewsAlerts
		{
			get {
				return myNewsAlerts;
			}
		}

		public AlertsCollection TimeAlerts
		{
			get {
				return myTimeAlerts;
			}
		}

		public AlertsLogCollection AlertsLog
		{
			get {
				return myLog;
			}
		}

		public StringHistory ConditionHistory 
		{
			get {
				return myConditionHistory;
			}
		}

		public NotificationParams NotificationParams
		{
			get{
				return myNotificationParams;
			} 
			// Besides storing the value, reconfigures mail host, port, user and address and the
			// printer settings when those helpers exist; they are null before Init and after
			// Dispose.
			set{ 
				myNotificationParams = value;
				if (myMailer != null) {
					myMailer.SetDialogParams(myNotificationParams.EmailHostName, myNotificationParams.EmailPort, myNotificationParams.EmailUser, myNotificationParams.EmailAddress);
				}
				if (myPrintManager != null) {
					myPrintManager.SetPrinterData(NotificationParams.PrinterName, 
												  NotificationParams.PaperSourceKind, 
												  NotificationParams.PaperKind, NotificationParams.Margins, 
												  NotificationParams.Landscape, 
												  NotificationParams.PrintFont);
				}
			}
		}

		/// <summary>
		/// Opens a story in the news plug-in window by calling its DisplayNewsStory method through
		/// reflection. Nothing happens when the template or the method is absent, and the story's
		/// reference count is raised just before the call.
		/// </summary>
		public void DisplayNewsStory(DalleZo.Avalanche.News.NewsStory story)
		{
			Param.NotNull(story);
			PlugIn.FormTemplate template = PlugIn.PlugInManager.Instance.FindFormTemplate("Avalanche.Application.News.NewsTemplate");
			if (template == null) {
				return;
			}
			System.Reflection.MethodInfo method = template.GetType().GetMethod("DisplayNewsStory");
			if (method == null) {
				return;
			}
			story.IncrementRefCount();
			method.Invoke(template, new object[]{story});
		}

		public void AddNewsStoryToPrinter(News.NewsStory story)
		{
			if (myPrintManager != null) {
				myPrintManager.PrintStory(story);
			}
		}

		public void ValidateNewsKeywords(string keywords)
		{
			// Validation is by construction only; the object is discarded, so problems surface
			// only through whatever the constructor throws.
			new DalleZo.Avalanche.Utility.News.UniversalSearchString(keywords);
		}

		public delegate void TestEMailStatusCallback(bool Success, string Message);
		/// <summary>
		/// Disposes any earlier test sender before starting a new one, so only the latest test
		/// remains in flight.
		/// </summary>
		public void SendTestEMail(string host, ushort port, string user, string email, TestEMailStatusCallback callback) {
			if (myTestMailSender != null) {
				myTestMailSender.Dispose();
			}
			myTestMailSender = new TestMailSender();
			myTestMailSender.SendTestEMail(host, port, user, email, callback);
		}

		public void CancelTestEMail() {
			myTestMailSender.CancelTestEMail();
		}


		public bool AlarmSounding {
			get { return mySoundPlaying; }
		}

		/// <summary>
		/// Only a looping sound needs stopping; one-shot sounds end on their own.
		/// </summary>
		public void StopSoundingAlarm() {
			if (mySoundPlaying == true) {
				StopPlayingSound();
				mySoundPlaying = false;
			}
		}

		public event LogChanged LogChangedEvent;
		public event EntryEnablementChanged EntryEnablementChangedEvent;
		public event EntryDeleted EntryDeletedEvent;
		public event NewsServiceNamesChanged NewsServiceNamesChangedEvent;

		internal void OnEntryEnablementChanged(AlertEntry ent, bool val)
		{
			if (EntryEnablementChangedEvent != null) {
				EntryEnablementChangedEvent(ent, val);
			}
		}

		/// <summary>
		/// Plays the configured sound file asynchronously, purging any sound already playing, and
		/// returns true when PlaySound reports success. With loop set, the sound repeats until
		/// StopPlayingSound runs.
		/// </summary>
		private bool StartPlayingSound(bool loop)
		{
			return WindowsAPI.PlaySound(myNotificationParams.SoundFile, IntPtr.Zero, 
				WindowsAPI.SNDFLAGS.SND_FILENAME | WindowsAPI.SNDFLAGS.SND_ASYNC | WindowsAPI.SNDFLAGS.SND_NOWAIT | WindowsAPI.SNDFLAGS.SND_PURGE | (loop ? WindowsAPI.SNDFLAGS.SND_LOOP : 0)) != 0;
		}

		private void StopPlayingSound()
		{
			// Passing a null sound name stops sound playback.
			WindowsAPI.PlaySound(null, IntPtr.Zero, 
				WindowsAPI.SNDFLAGS.SND_FILENAME | WindowsAPI.SNDFLAGS.SND_ASYNC | WindowsAPI.SNDFLAGS.SND_NOWAIT | WindowsAPI.SNDFLAGS.SND_PURGE); 
		}

		/// <summary>
		/// Called for a new log entry; a null item skips all notification and only raises
		/// LogChangedEvent.
		/// </summary>
		internal void NotifyLogChanged(AlertLogEntry item)
		{
			if (item != null) {
				// Notify Sound
				if (myNotificationParams.NotifySound) {
					// SoundOnce plays one time for each alert; otherwise a loop starts only if
					// none is running, and the flag records whether it started.
					if (myNotificationParams.SoundOnce) {
						StartPlayingSound(false);
					} else {
						if (mySoundPlaying == false) {
							mySoundPlaying = StartPlayingSound(true);
						}
					}
				}
				
				string newsBodyText = "";
				// Notify email
				if (myNotificationParams.NotifyEmail && myMailer != null) {
					if (item.Type == LogEntryType.NewsAlert) {
						DalleZo.Avalanche.News.NewsStory ns = item.NewsStory;
						// With a complete body, the text is built now and appended near the end of
						// the e-mail body.
						if (ns.IsBodyComplete) {
							if (ns.Body != null && ns.Body.Text.Length > 0) {
								newsBodyText = NexsBodyExtractedText(ns.Body.Text) + "\n\n" + 
									AvalancheResources.CompanyInfo.CompanyName + " News: " + 
									ns[News.StandardNewsFields.SERVICE] + " " + ns[News.StandardNewsFields.STORY_NUM] + " " +
									ns[News.StandardNewsFields.TIME] + " (GMT)";
							}
						} else {
							// With an incomplete body, the item is parked, a story reference is
							// held and the body is requested. OnEMailNewsStoryBodyUpdated sends
							// the e-mail later, so this path raises LogChangedEvent itself and
							// returns early.
							ns.newsStoryUpdatedEvent += OnEMailNewsStoryBodyUpdated;
							ns.IncrementRefCount();
							// Several alerts on the same story share one list; the first one
							// creates it.
							if (myUpdatingEMailNewsLogItems[ns] == null) {
								myUpdatingEMailNewsLogItems[ns] = new System.Collections.ArrayList( new AlertLogEntry[1] {item} );
							} else {
								((System.Collections.ArrayList)(myUpdatingEMailNewsLogItems[ns])).Add(item);
							}
							if (AlertsNewsFacet != null) {
								AlertsNewsFacet.GetNewsBodyFor(ns);
							}
							if (LogChangedEvent != null) {
								LogChangedEvent();
							}
							return;
						}
					}

					// The body begins with the log type name, the local short date and long time,
					// then the message. The same text is the subject unless the bound entry has a
					// non-blank EMailSubject.
					string emailBody = item.Type.ToString() + " at " + item.Time.ToLocalTime().ToString("d") + " " + item.Time.ToLocalTime().ToString("T") + ": " + item.Message;
					string emailSubject = emailBody;
					if (item.BoundEntry != null && item.BoundEntry.EMailSubject != null && item.BoundEntry.EMailSubject.Trim() != "") {
						emailSubject = item.BoundEntry.EMailSubject;
					}
					if (item.Type == LogEntryType.PriceAlert) {
						// Price alerts add the time in the display zone adjusted by the entry's
						// TZO, and the price when one is present.
						emailBody += " - " + Time.FromUTC(item.Time, item.TZO, TimeDisplay.DefaultTimeDisplayZone).ToString("d") + " at " + TimeDisplay.Format(item.Time, item.TZO);
						if (item.Price != null) {
							emailBody += "\n\nCurrent Value" + item.Price;
						}
					}
					if (item.Note != null && item.Note.Trim() != "") {
						emailBody += "\n\nNote: " + item.Note;
					}
					if (item.Type == LogEntryType.NewsAlert) {
						emailBody += "\n\n" + newsBodyText;
					}
					myMailer.AddMailMessage(emailSubject, emailBody);
				}
			}
			
			// Raised on every path except the deferred news path, which raises it before
			// returning.
			if (LogChangedEvent != null) {
				LogChangedEvent();
			}
		}

		/// <summary>
		/// The handler is subscribed once per parked entry, so one update with a complete body
		/// calls it once per entry; each call removes one subscription, sends the oldest parked
		/// entry and drops one reference. Updates that arrive before the body is complete are
		/// ignored.
		/// </summary>
		private void OnEMailNewsStoryBodyUpdated(DalleZo.Avalanche.News.NewsStory story, EventArgs args) {
			if (!story.IsBodyComplete) {
				return;
			}
			story.newsStoryUpdatedEvent -= OnEMailNewsStoryBodyUpdated;
			// this code is duplicated from AlertsManager.NotifyLogChanged
			string newsBodyText = "";
			if ( story.Body != null && story.Body.Text.Length > 0 ) {
				newsBodyText = this.NexsBodyExtractedText(story.Body.Text) + "\n\n" + 
					AvalancheResources.CompanyInfo.CompanyName + " News: " + 
					story[News.StandardNewsFields.SERVICE] + " " + story[News.StandardNewsFields.STORY_NUM] + " " + 
					story[News.StandardNewsFields.TIME] + " (GMT)";
			}
			// With no list or an empty list there is nothing to send, so only the reference is
			// released.
			ArrayList items = (ArrayList)myUpdatingEMailNewsLogItems[story];
			if (items == null) {
				story.DecrementRefCount();
				return;
			}
			if (items.Count == 0) {
				myUpdatingEMailNewsLogItems.Remove(story);
				story.DecrementRefCount();
				return;
			}
			// First in, first out: the oldest parked entry is sent, and the table key is removed
			// along with the last item.
			AlertLogEntry item = (AlertLogEntry)items[0];
			items.RemoveAt(0);
			if (items.Count == 0) {
				myUpdatingEMailNewsLogItems.Remove(story);
			}
			
			// Same layout as in NotifyLogChanged without the price section, since only news alerts
			// are parked.
			string emailBody = item.Type.ToString() + " at " + item.Time.ToLocalTime().ToString("d") + " " + item.Time.ToLocalTime().ToString("T") + ": " + item.Message;
			string emailSubject = emailBody;
			if (item.BoundEntry != null && item.BoundEntry.EMailSubject != null && item.BoundEntry.EMailSubject.Trim() != "") {
				emailSubject = item.BoundEntry.EMailSubject;
			}
			if (item.Note != null && item.Note.Trim() != "") {
				emailBody += "\n\nNote: " + item.Note;
			}
			emailBody += "\n\n" + newsBodyText;
			myMailer.AddMailMessage(emailSubject, emailBody);

			// Balances the IncrementRefCount made when this item was parked.
			story.DecrementRefCount();
		}

	    /// <summary>
	    /// Text not starting with "&lt;" is returned unchanged. Otherwise tags are found in a
	    /// lowercased copy and sliced from the original: first between &lt;pre&gt; and &lt;/pre&gt;
	    /// with "&lt;br/&gt;" removed, else from &lt;p&gt; up to &lt;/p&gt;. Example:
	    /// "&lt;pre&gt;AB&lt;/pre&gt;" gives idx 0 and idx2 7, so Substring(5, 2) is "AB".
	    /// </summary>
	    private string NexsBodyExtractedText(string newsBodyText) {
			if (!newsBodyText.StartsWith("<")) {
				return newsBodyText;
			}
			string lowerBodyText = newsBodyText.ToLower();
			int idx = lowerBodyText.IndexOf("<pre>");
			if (idx >= 0) {
				int idx2 = lowerBodyText.IndexOf("</pre>");
				string ret = newsBodyText.Substring(idx + 5, idx2 - idx - 5);
				return ret.Replace("<br/>", "");
			}
			idx = lowerBodyText.IndexOf("<p>");
			if (idx >= 0) {
				int idx2 = lowerBodyText.IndexOf("</p>");
				return newsBodyText.Substring(idx + 4, idx2 - idx - 4);
			}
			return newsBodyText;
		}

		private void OnEntryDeleted(AlertEntry ent)
		{
			if (EntryDeletedEvent != null) {
				EntryDeletedEvent(ent);
			}
		}

		////////////////////////////////////
		// Date changed event and function:
		////////////////////////////////////
		public delegate void DateChanged();
		public event DateChanged DateChangedEvent;
		/// <summary>
		/// Reached through the DateChanged callback set on the timer handler in Init.
		/// </summary>
		private void OnDateChanged() {
			if (DateChangedEvent != null) {
				DateChangedEvent();
			}
		}

		/////////////////////////
		// Clear & save & load:
		/////////////////////////
		public void ClearAlertsData()
		{
			// Disposes and empties all four collections and the log and resets condition history;
			// notification params are kept.
			foreach (AlertEntry ent in myPriceAlerts) {
				ent.Dispose();
			}
			foreach (AlertEntry ent in myConditionAlerts) {
				ent.Dispose();
			}
			foreach (AlertEntry ent in myNewsAlerts) {
				ent.Dispose();
			}
			foreach (AlertEntry ent in myTimeAlerts) {
				ent.Dispose();
			}
			myPriceAlerts.Clear();
			myConditionAlerts.Clear();
			myNewsAlerts.Clear();
			myTimeAlerts.Clear();
			myLog.Clear();
			myConditionHistory.CompleteHistory = new string[0];
		}

		/// <summary>
		/// Writes version 2 and then the data in a fixed order that LoadAlertsData reads back, so
		/// any change here must be matched there.
		/// </summary>
		public void SaveAlertsData(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter saver = new HierarchicalWriteAdapter(formatter, stream);
			saver.Serialize(2, "Version");
			saver.Serialize(myPriceAlerts, "PriceAlerts");
			saver.Serialize(myConditionAlerts, "ConditionAlerts");
			saver.Serialize(myNewsAlerts, "NewsAlerts");
			saver.Serialize(myTimeAlerts, "TimeAlerts");
			saver.Serialize(myNotificationParams, "NotificationParams");
			saver.Serialize(myConditionHistory.CompleteHistory, "ConditionHistory");
			saver.Serialize(myLog, "AlertsLog");
			saver.Flush();
		}

		/// <summary>
		/// Used only while reading version 1 data: type names recorded under the assembly name
		/// "AvalancheFramework" are looked up in this class's assembly, and any other assembly name
		/// returns null.
		/// </summary>
		private class AlertsSerializationBinder: System.Runtime.Serialization.SerializationBinder {
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (assemblyName == "AvalancheFramework") {
					return GetType().Assembly.GetType(typeName);
				} else {
					return null;
				}
			}
		}

		/// <summary>
		/// Returns the data without installing it; SetAlertsData applies it.
		/// </summary>
		public AlertsData LoadAlertsData(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter loader = new HierarchicalReadAdapter(formatter, stream);
			AlertsData data = new AlertsData();
			int version;
			// A leading "Version" node marks version 2 or later; when it is absent, the data is
			// read as version 1.
			if (loader.PeekNodeName() == "Version") {  // File is newer than in version 1
				version = (int)loader.Deserialize();
			} else {
				version = 1;
			}
			// Version 1 holds price, news and time alerts in that order with no condition alerts
			// or history, so those start empty. Notification params and the log may be missing or
			// unreadable, and defaults replace them.
			if (version == 1) {
				// The caller's binder is swapped out while version 1 data is read and put back
				// afterwards.
				System.Runtime.Serialization.SerializationBinder binder = formatter.Binder;
				formatter.Binder = new AlertsSerializationBinder();

				data.PriceAlerts = (AlertsCollection)loader.Deserialize();
				data.NewsAlerts = (AlertsCollection)loader.Deserialize();
				data.TimeAlerts = (AlertsCollection)loader.Deserialize();
				data.ConditionAlerts = new AlertsCollection();
				data.ConditionHistory = new string[0];
				try {
					data.NotificationParams = (NotificationParams)loader.Deserialize();
				} catch {
					data.NotificationParams = NotificationParams.CreateDefault();
				}
				try {
					data.AlertsLog = (AlertsLogCollection)loader.Deserialize();
					if (data.AlertsLog == null) {
						data.AlertsLog = new AlertsLogCollection();
					}
				} catch {
					data.AlertsLog = new AlertsLogCollection();
				}

				formatter.Binder = binder;
			} else {
				// Same order in which SaveAlertsData writes.
				data.PriceAlerts = (AlertsCollection)loader.Deserialize();
				data.ConditionAlerts = (AlertsCollection)loader.Deserialize();
				data.NewsAlerts = (AlertsCollection)loader.Deserialize();
				data.TimeAlerts = (AlertsCollection)loader.Deserialize();
				data.NotificationParams = (NotificationParams)loader.Deserialize();
				data.ConditionHistory = (string[])loader.Deserialize();
				data.AlertsLog = (AlertsLogCollection)loader.Deserialize();
			}
			return data;
		}

		/// <summary>
		/// Replaces collections, history and log outright, and assigns NotificationParams through
		/// the property so mail and print settings follow. It then reconnects entries: price
		/// entries whenever valid, the others only when enabled and valid, and news entries only
		/// once server info has fields; until then OnNewsInfoReceived connects them.
		/// </summary>
		public void SetAlertsData(AlertsData data)
		{
			myPriceAlerts = data.PriceAlerts;
			myConditionAlerts = data.ConditionAlerts;
			myNewsAlerts = data.NewsAlerts;
			myTimeAlerts = data.TimeAlerts;
			NotificationParams = data.NotificationParams;
			ConditionHistory.CompleteHistory = data.ConditionHistory;
			myLog = data.AlertsLog;
	
			foreach (AlertEntry ent in myPriceAlerts)
			{
				AlertPriceEntry entry = ent as AlertPriceEntry;
				if (entry.IsValid())
                {
                    ConnectAlertEntry(entry);
                }
			}

			foreach (AlertEntry ent in myConditionAlerts)
			{
				AlertConditionEntry entry = ent as AlertConditionEntry;
				if (entry.Enabled && entry.IsValid())
				{
					ConnectAlertEntry(entry);
				}
			}

			if (myNewsServerInfo != null && myNewsServerInfo.Fields != null) {	// Only if thereis a news service available
				foreach (AlertEntry ent in myNewsAlerts)
				{
					AlertNewsEntry entry = ent as AlertNewsEntry;
					if (entry.Enabled && entry.IsValid())
					{
						ConnectAlertEntry(entry);
					}
				}
			}

			foreach (AlertEntry ent in myTimeAlerts)
			{
				AlertTimeEntry entry = ent as AlertTimeEntry;
				if (entry.Enabled && entry.IsValid())
				{
					ConnectAlertEntry(entry);
				}
			}
		}

		//////////////////////////
		// CRUD Alert Entries:
		//////////////////////////
		public AlertEntry CreateAlertEntry(AlertsCollection col)
		{
			// Chooses the entry type by reference identity with one of the four live collections;
			// any other collection reaches Param.Check(false) and returns null.
			if (col == myPriceAlerts) {
				return new AlertPriceEntry();
			} else if (col == myConditionAlerts) {
				return new AlertConditionEntry();
			} else if (col == myNewsAlerts) {
				return new AlertNewsEntry();
			} else if (col == myTimeAlerts) {
				return new AlertTimeEntry();
			}
			Param.Check(false);
			return null;
		}

		/// <summary>
		/// Chooses the collection by runtime type and adds and connects the entry only when it is
		/// absent and valid; duplicates and invalid entries are ignored without notice.
		/// </summary>
		public void AddAlertEntry(AlertEntry ent)
		{
			AlertsCollection col = null;
			if (ent is AlertPriceEntry) {
				col = myPriceAlerts;
			} else if (ent is AlertConditionEntry) {
				col = myConditionAlerts;
			} else if (ent is AlertNewsEntry) {
				col = myNewsAlerts;
			} else if (ent is AlertTimeEntry) {
				col = myTimeAlerts;
			}

			Param.NotNull(col);
			if (!col.Contains(ent) && ent.IsValid()) {
				col.Add(ent);
				ConnectAlertEntry(ent);
			}
		}

		public void AddAlertEntry(AlertEntry ent, int pos)
		{
			AlertsCollection col = null;
			if (ent is AlertPriceEntry) {
				col = myPriceAlerts;
			} else if (ent is AlertConditionEntry) {
				col = myConditionAlerts;
			} else if (ent is AlertNewsEntry) {
				col = myNewsAlerts;
			} else if (ent is AlertTimeEntry) {
				col = myTimeAlerts;
			}

			Param.NotNull(col);
			// Placeholders may be inserted at pos even when invalid, but they are never connected.
			if (!col.Contains(ent) && (ent.IsPlaceholder || ent.IsValid())) {
				col.AddAt(pos, ent);
				if (!ent.IsPlaceholder) {
					ConnectAlertEntry(ent);
				}
			}
		}

		/// <summary>
		/// Disconnects before removing, then raises EntryDeletedEvent; an entry not in its
		/// collection is ignored.
		/// </summary>
		public void RemoveAlertEntry(AlertEntry ent)
		{
			AlertsCollection col = null;
			if (ent is AlertPriceEntry) {
				col = myPriceAlerts;
			} else if (ent is AlertConditionEntry) {
				col = myConditionAlerts;
			} else if (ent is AlertNewsEntry) {
				col = myNewsAlerts;
			} else if (ent is AlertTimeEntry) {
				col = myTimeAlerts;
			}

			Param.NotNull(col);
			if (col.Contains(ent)) {
				DisconnectAlertEntry(ent);
				col.Remove(ent);
				OnEntryDeleted(ent);
			}
		}

		/// <summary>
		/// After an edit, the entry is always disconnected first so the old link or timer event
		/// goes away, then connected again only if still valid. An entry that became invalid stays
		/// in the collection, disconnected.
		/// </summary>
		public void ChangeAlertEntry(AlertEntry ent)
		{
			AlertsCollection col = null;
			if (ent is AlertPriceEntry) {
				col = myPriceAlerts;
			} else if (ent is AlertConditionEntry) {
				col = myConditionAlerts;
			} else if (ent is AlertNewsEntry) {
				col = myNewsAlerts;
			} else if (ent is AlertTimeEntry) {
				col = myTimeAlerts;
			}

			Param.NotNull(col);
			if (col.Contains(ent)) {
				DisconnectAlertEntry(ent);
				if (ent.IsValid()) {
					ConnectAlertEntry(ent);
				}
			}
		}
		
		///////////////////////
		// The alerts objects:
		///////////////////////
		public AlertInstrument CreateAlertInstrument(string expression)
		{
			return new AlertInstrument(myKit, myFieldDictionary, myFunctionCollection, expression);
		}

		public AlertCondition CreateAlertCondition(string expression)
		{
			return new AlertCondition(myKit, myFunctionCollection, expression);
		}
		
		/// <summary>
		/// Returns false when an entry cannot be connected, because it is invalid or there is no
		/// news facet, and true when it is connected or left idle as a placeholder or disabled
		/// entry. Price entries always get a fresh AlertInstrument built from the symbol, whatever
		/// their Enabled state.
		/// </summary>
		internal bool ConnectAlertEntry(AlertEntry aent)
		{
			if (aent.IsPlaceholder) {
				return true;
			}
			
			if (aent is AlertPriceEntry) {
				AlertPriceEntry pe = aent as AlertPriceEntry;
				if (!pe.IsValid()) {
					return false;
				}
				AlertInstrument instr = new AlertInstrument(myKit, myFieldDictionary, myFunctionCollection, pe.Symbol);
				pe.Connect(instr);
				return true;
			} else if (aent is AlertConditionEntry) {
				AlertConditionEntry ce = aent as AlertConditionEntry;
				if (!ce.IsValid()) {
					return false;
				}
				if (!ce.Enabled) {
					return true;
				}
				AlertCondition cond = new AlertCondition(myKit, myFunctionCollection, ce.Expression);
				ce.Connect(cond);
				return true;
			} else if (aent is AlertNewsEntry) {
				AlertNewsEntry ne = aent as AlertNewsEntry;
				if (myNewsFct == null) {
					return false;
				}
				if (!ne.IsValid()) {
					return false;
				}
				if (!ne.Enabled) {
					return true;
				}
				News.NewsFilter filter = myNewsFct.CreateDefaultFilter();
				// The filter is narrowed to one service and story number only when a specific
				// service is chosen and StoryID is nonzero; keywords add a search string, and
				// COUNT is set to 1 as an unsigned long.
				if (ne.Service != NEWS_ALLSERVICES && ne.StoryID != 0) {
					filter[News.StandardNewsAttributes.SERVICE_NUM] = 
						new object[]{new DalleZo.Avalanche.Utility.News.ServiceAndNumberID(ne.Service, ne.StoryID)};
				}
				if (ne.Keywords != "") {
					Utility.News.UniversalSearchString ss = new Utility.News.UniversalSearchString(ne.Keywords);
					filter[News.StandardNewsAttributes.SEARCH_STRING] = new object[]{ss};
				}
				filter[News.StandardNewsAttributes.COUNT] = new object[]{1UL};
				News.NewsCollection coll = myNewsFct.GetNewsCollectionFor(filter);
				return ne.Connect(coll);
			} else if (aent is AlertTimeEntry) {
				AlertTimeEntry te = aent as AlertTimeEntry;
				if (!te.IsValid()) {
					return false;
				}
				if (!te.Enabled) {
					return true;
				}
				// The date is adjusted for weekday settings before scheduling, and the timer key
				// drops seconds: a Time of 14:30:45 schedules at 14:30:00 on te.Date.
				te.AdjustWeekdaysDate();
				myTimerHandler.AddEvent(new DateTime(te.Date.Year, te.Date.Month, te.Date.Day, te.Time.Hour, te.Time.Minute, 0), te);
				return true;
			} else {
				Param.Check(false);
				return false;
			}
		}

		/// <summary>
		/// Placeholders were never connected, so nothing is undone. Time entries are removed by the
		/// same date, hour and minute key that ConnectAlertEntry builds, so the key must equal the
		/// one that was added.
		/// </summary>
		internal void DisconnectAlertEntry(AlertEntry aent)
		{
			if (aent.IsPlaceholder) {
				return;
			}
			
			if (aent is AlertPriceEntry || aent is AlertNewsEntry || aent is AlertConditionEntry) {
				aent.Disconnect();
			} else if (aent is AlertTimeEntry) {
				AlertTimeEntry te = aent as AlertTimeEntry;
				myTimerHandler.RemoveEvent(new DateTime(te.Date.Year, te.Date.Month, te.Date.Day, te.Time.Hour, te.Time.Minute, 0), te);
			} else {
				Param.Check(false);
			}
		}

		public string[] NewsServiceNames 
		{
			get {
				// Rebuilding while only the all-services item or nothing is present lets real
				// names appear once server info provides them.
				if (myNewsServiceNames == null || myNewsServiceNames.Length <= 1) {
					InitialiseNewsServiceNames();
				}
				return myNewsServiceNames;
			}
		}

		/// <summary>
		/// Without a news facet the list is empty. Otherwise it holds the service names followed by
		/// NEWS_ALLSERVICES, and the change event fires only when at least one real service was
		/// found.
		/// </summary>
		private void InitialiseNewsServiceNames()
		{
			if (myNewsFct == null) {
				myNewsServiceNames = new string[0];
				return;
			}
			ArrayList myNewsServiceNamesAList = new ArrayList();
			myNewsServiceNamesAList.AddRange(Utility.News.NewsHelpers.GetNewsServiceNames(myNewsFct.GetNewsServerInfo()));
			myNewsServiceNamesAList.Add(NEWS_ALLSERVICES);
			myNewsServiceNames = (string[])(myNewsServiceNamesAList.ToArray(typeof(string)));
			if (myNewsServiceNamesAList.Count > 1) {
				OnNewsServiceNamesChanged();
			}
		}

		private void OnNewsServiceNamesChanged() {
			if (NewsServiceNamesChangedEvent != null) {
				NewsServiceNamesChangedEvent();
			}
		}
		
		/// <summary>
		/// Connects the enabled, valid news entries and rebuilds service names; Init calls it
		/// directly when info is already present, and otherwise it runs from the info event.
		/// </summary>
		private void OnNewsInfoReceived(News.NewsServerInfo srvinfo, EventArgs e) {
			foreach (AlertEntry ent in myNewsAlerts)
			{
				AlertNewsEntry entry = ent as AlertNewsEntry;
				if (entry.Enabled && entry.IsValid())
				{
					ConnectAlertEntry(entry);
				}
			}
			InitialiseNewsServiceNames();
		}

		/// <summary>
		/// The timer hands back the object given to AddEvent, and the entry raises its own alert.
		/// </summary>
		private void OnTimerFired(object o) {
			AlertTimeEntry te = o as AlertTimeEntry;
			te.OnFireAlert();
		}
	}
}
