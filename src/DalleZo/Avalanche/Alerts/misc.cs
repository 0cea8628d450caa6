/*
 * Defines the alert entries for conditions, news and preset times, the log records they produce,
 * and the notification and print settings, each persisted through ISerializable under named keys.
 * Condition and news entries attach to a source through Connect and subscribe to its events. On a
 * match they build an AlertLogEntry, insert it at the front of AlertsManager's log and raise
 * FireAlert. Time entries are fired from outside through their internal OnFireAlert.
 * AlertsLogCollection reports adds, inserts, removes and clears to AlertsManager, while
 * AlertsCollection only holds entries. Disconnect unsubscribes from and releases the attached
 * source, and the condition and news entries' Dispose calls it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using DalleZo.Avalanche;
using System.Runtime.Serialization;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility.News;
using System.Drawing.Printing;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Mail;


namespace DalleZo.Avalanche.Alerts
{
	/// <summary>
	/// One-shot alert on a boolean condition: it owns the AlertCondition passed to Connect and
	/// fires the first time the condition reports true while enabled.
	/// </summary>
	[Serializable]
	public class AlertConditionEntry : AlertEntry, ISerializable
	{
		// FireAlert - fired when alert constraint has been met and alert fired
		public event EventHandler FireAlert;

		// Public member data

		public string Expression = "";

		// Member data

		private AlertCondition myCondition;

		// Constructors

		public AlertConditionEntry()
		{
		}

		/// <summary>
		/// All five keys are read unconditionally, so data lacking EMailSubject or IsPlaceholder
		/// fails to load here, unlike the news and time entries.
		/// </summary>
		public AlertConditionEntry(SerializationInfo info, StreamingContext context)
		{
			Expression = info.GetString("Expression");
			Note = info.GetString("Note");
			Enabled = info.GetBoolean("Enabled");
			this.EMailSubject = info.GetString("EMailSubject");
			IsPlaceholder = info.GetBoolean("IsPlaceholder");
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Expression", Expression);
			info.AddValue("Note", Note);
			info.AddValue("Enabled", Enabled);
			info.AddValue("EMailSubject", EMailSubject);
			info.AddValue("IsPlaceholder", IsPlaceholder);
		}

		// Public properties

		public StatusCode StatusCode
		{
			// When not connected, the entry reports OK, so an unattached entry never shows as
			// failing.
			get
			{
				if (myCondition != null)
					return myCondition.StatusCode;

				return StatusCode.OK;
			}
		}

		public StatusDescription StatusDescription
		{
			get
			{
				if (myCondition != null)
					return myCondition.StatusDescription;

				return null;
			}
		}

		// Public functions

		public override bool IsValid()
		{
			// Only the expression text is checked; whitespace-only counts as empty, so "  " is
			// invalid.
			if (Expression.Trim() == "")
				return false;

			return true;
		}

		/// <summary>
		/// Identity is the expression string alone; Note, Enabled and the attached condition are
		/// ignored.
		/// </summary>
		public bool Equals(AlertConditionEntry ent)
		{
			return Expression == ent.Expression;
		}

		public override void Dispose()
		{
			Disconnect();
		}

		/// <summary>
		/// Detaching first keeps at most one condition attached, and the previous one is disposed
		/// by Disconnect.
		/// </summary>
		public void Connect(AlertCondition condition)
		{
			Disconnect();
			myCondition = condition;
			myCondition.ValueUpdatedEvent += OnValueUpdated;
			myCondition.StatusChangedEvent += OnStatusChangedEvent;
		}

		/// <summary>
		/// After Connect the entry owns the condition, so Disconnect disposes it rather than just
		/// dropping the reference.
		/// </summary>
		public override void Disconnect()
		{
			if (myCondition != null)
			{
				// dispose condition after all listeners have been removed
				myCondition.StatusChangedEvent -= OnStatusChangedEvent;
				myCondition.ValueUpdatedEvent -= OnValueUpdated;
				myCondition.Dispose();
				myCondition = null;
			}
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			// The connected condition's display name is preferred; before Connect, or after
			// Disconnect, the raw expression is shown.
			if (myCondition != null)
				return myCondition.ErgonomicName;
			return Expression;
		}

		// Protected functions

		protected override void OnEnablementChanged()
		{
			// Enablement drives attachment: enabling asks AlertsManager to connect this entry,
			// disabling asks it to disconnect.
			if (Enabled)
				AlertsManager.Instance.ConnectAlertEntry(this);
			else
				AlertsManager.Instance.DisconnectAlertEntry(this);
		}

		// Private functions

		private void OnValueUpdated(bool newValue)
		{
			// Only a true value fires, and only while enabled; setting Enabled to false afterwards
			// makes the alert one-shot until re-enabled.
			if (newValue && Enabled)
			{
				OnFireAlert();
				Enabled = false;	// disable entry once triggered
			}
		}

		private void OnFireAlert()
		{
			// For an expression named "X > 5" without a connected condition the message reads
			// "Condition X > 5 is met".
			string strMsg = "Condition " + ToString() + " is met";
			AlertLogEntry entry = new AlertLogEntry(LogEntryType.ConditionAlert, strMsg, Note, this, Expression);
			// At 200 or more entries the entry at index 199 is dropped before the new one goes to
			// index 0; a log of exactly 200 stays at 200 and loses its oldest entry, because new
			// entries are always inserted at the front.
			if (AlertsManager.Instance.AlertsLog.Count >= 200)
				AlertsManager.Instance.AlertsLog.RemoveAt(199);
			AlertsManager.Instance.AlertsLog.AddAt(0, entry);

			// The log is updated before FireAlert is raised, so handlers already see the new
			// entry.
			if (FireAlert != null)
				FireAlert(this, new EventArgs());
		}

		/// <summary>
		/// A status change on the condition is passed on as an alert update, letting listeners
		/// refresh StatusCode and StatusDescription.
		/// </summary>
		private void OnStatusChangedEvent(StatusSource source)
		{
			OnAlertUpdated();
		}
	} // public class AlertConditionEntry : AlertEntry, ISerializable

	/// <summary>
	/// News alert matched either by keywords or by a service plus story number; it listens to a
	/// NewsCollection and fires on newly added stories.
	/// </summary>
	[Serializable]
	public class AlertNewsEntry : AlertEntry, ISerializable
	{
		// Public events

		public event EventHandler FireAlert;

		// Public member data

		public string Keywords = "";
		/// <summary>
		/// NEWS_ALLSERVICES means any service; otherwise a story's trimmed service field must equal
		/// this value.
		/// </summary>
		public string Service = AlertsManager.NEWS_ALLSERVICES;
		/// <summary>
		/// Zero means no story number; IsValid then requires keywords.
		/// </summary>
		public uint StoryID;
		/// <summary>
		/// When set, each story that fires the alert is also passed to AlertsManager for printing.
		/// </summary>
		public bool AutoPrint;

		// Member data

		// This one is not serialized
		[NonSerialized()]
		private NewsCollection myNewsCollection;

		// Constructors

		public AlertNewsEntry()
		{
		}

		/// <summary>
		/// Key names are collected first so EMailSubject and IsPlaceholder, absent from older data,
		/// can fall back to "" and false.
		/// </summary>
		public AlertNewsEntry(SerializationInfo info, StreamingContext context)
		{
			ArrayList names = new ArrayList();
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				names.Add(enumerator.Name);
			}

			Keywords = info.GetString("Keywords");
			Service = info.GetString("Service");
			StoryID = info.GetUInt32("StoryID");
			AutoPrint = info.GetBoolean("AutoPrint");
			Note = info.GetString("Note");
			Enabled = info.GetBoolean("Enabled");
			if (names.Contains("EMailSubject"))
				EMailSubject = info.GetString("EMailSubject");
			else
				EMailSubject = "";
			if (names.Contains("IsPlaceholder"))
				IsPlaceholder = info.GetBoolean("IsPlaceholder");
			else
				IsPlaceholder = false;
		}

		// ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// All eight keys are always written, so data saved here always has the optional keys
			// the constructor checks for.
			info.AddValue("Keywords", Keywords);
			info.AddValue("Service", Service);
			info.AddValue("StoryID", StoryID);
			info.AddValue("AutoPrint", AutoPrint);
			info.AddValue("Note", Note);
			info.AddValue("Enabled", Enabled);
			info.AddValue("EMailSubject", EMailSubject);
			info.AddValue("IsPlaceholder", IsPlaceholder);
		}

		// Public functions

		public override void Dispose()
		{
			// The news entry holds no resources of its own beyond its collection subscription.
			Disconnect();
		}

		/// <summary>
		/// Rule: without keywords, a non-zero StoryID and a specific service are both needed; e.g.
		/// Keywords "", StoryID 5, Service NEWS_ALLSERVICES is invalid.
		/// </summary>
		public override bool IsValid()
		{
			if (Keywords == "")
				if (StoryID == 0 || Service == AlertsManager.NEWS_ALLSERVICES)
					return false;

			// Non-empty keywords must parse as a UniversalSearchString; any exception from the
			// parse makes the entry invalid.
			if (Keywords != "")
				try { new UniversalSearchString(Keywords); }
				catch { return false; }

			return true;
		}

		/// <summary>
		/// Always returns true; any earlier collection is released first so only one subscription
		/// exists.
		/// </summary>
		public bool Connect(NewsCollection collection)
		{
			Disconnect();
			myNewsCollection = collection;
			myNewsCollection.newsCollectionChangedEvent += OnNewsCollectionChanged;
			return true;
		}

		public override void Disconnect()
		{
			if (myNewsCollection != null)
			{
				myNewsCollection.newsCollectionChangedEvent -= OnNewsCollectionChanged;
				// The collection's reference count is lowered on release, pairing with whatever
				// reference was taken for this entry.
				myNewsCollection.DecrementRefCount();
				myNewsCollection = null;
			}
		}

		// Private functions

		private void OnNewsCollectionChanged(NewsCollection collection, NewsCollectionUpdate update)
		{
			// Each story in the update gets its reference count raised, whether or not it fires
			// the alert.
			foreach (NewsUpdateItem item in update.Items)
			{
				// Stories from the initial fill of the collection never fire; only additions
				// arriving afterwards do.
				if (item.UpdateType == NewsUpdateType.Added && !update.IsInitial)
				{
					// The story's service field is trimmed before comparison, so trailing padding
					// does not block a match.
					string storyService = item.Story[StandardNewsFields.SERVICE].ToString().Trim();
					if (Service == AlertsManager.NEWS_ALLSERVICES || storyService == Service)
					{
						OnFireAlert(item.Story);
						// Printing happens only for stories that passed the service filter and
						// fired.
						if (AutoPrint)
							AlertsManager.Instance.AddNewsStoryToPrinter(item.Story);
					}
				}
				item.Story.IncrementRefCount();
			}
		}

		private void OnFireAlert(NewsStory story)
		{
			// With no news plug-in present, nothing is logged and FireAlert is not raised.
			if (!AlertsManager.Instance.NewsPlugInPresent)
				return;
			string headline = (story[StandardNewsFields.HEADLINE] as string).Trim();
			AlertLogEntry entry = null;
			// Three message forms: keywords with any service, keywords with a named service, or
			// service plus story number, e.g. "Story number \"S 42\" was found in news story
			// \"...\"".
			if (Keywords.Length > 0)
			{
				if (Service == AlertsManager.NEWS_ALLSERVICES)
					entry = new AlertLogEntry(LogEntryType.NewsAlert, "Keywords \"" + Keywords + "\" were found in news story \"" + headline + "\"", Note, this, story);
				else
					entry = new AlertLogEntry(LogEntryType.NewsAlert, "Keywords \"" + Keywords + "\" were found in " + Service + " news story \"" + headline + "\"", Note, this, story);
			}
			else
				entry = new AlertLogEntry(LogEntryType.NewsAlert, "Story number \"" + Service + " " + StoryID.ToString() + "\" was found in news story \"" + headline + "\"", Note, this, story);

			// Same front-insertion and 200-entry cap as the condition entry.
			if (AlertsManager.Instance.AlertsLog.Count >= 200)
				AlertsManager.Instance.AlertsLog.RemoveAt(199);
			AlertsManager.Instance.AlertsLog.AddAt(0, entry);

			if (FireAlert != null)
				FireAlert(this, new EventArgs());
		}
	} // public class AlertNewsEntry : AlertEntry, ISerializable

	/// <summary>
	/// Alert at a preset date and time, optionally recurring on weekdays; it is fired from outside
	/// through OnFireAlert rather than by a subscription.
	/// </summary>
	[Serializable]
	public class AlertTimeEntry : AlertEntry, ISerializable
	{
		// Public events

		public event EventHandler FireAlert;

		// Public member data

		public DateTime Time = DateTime.Now;
		/// <summary>
		/// For weekday entries this is recalculated by AdjustWeekdaysDate; only the date part is
		/// kept.
		/// </summary>
		public DateTime Date = DateTime.Today;
		/// <summary>
		/// When true the entry recurs on Monday to Friday at the hour and minute of Time.
		/// </summary>
		public bool Weekdays = false;

		// Constructors

		public AlertTimeEntry()
		{
			Time.Subtract(new TimeSpan(0, 0, 0, Time.Second, Time.Millisecond));
		}

		/// <summary>
		/// Key names are gathered so EMailSubject and IsPlaceholder may be missing from older data.
		/// </summary>
		public AlertTimeEntry(SerializationInfo info, StreamingContext context)
		{
			ArrayList names = new ArrayList();
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				names.Add(enumerator.Name);
			}

			Time = info.GetDateTime("Time");
			Weekdays = info.GetBoolean("Weekdays");
			Date = info.GetDateTime("Date");
			Note = info.GetString("Note");
			// Must run after Time, Weekdays and Date are read, since it uses the first two and
			// replaces Date for weekday entries.
			AdjustWeekdaysDate();
			Enabled = info.GetBoolean("Enabled");
			if (names.Contains("EMailSubject"))
				EMailSubject = info.GetString("EMailSubject");
			else
				EMailSubject = "";
			if (names.Contains("IsPlaceholder"))
				IsPlaceholder = info.GetBoolean("IsPlaceholder");
			else
				IsPlaceholder = false;
		}

		// ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Time", Time);
			info.AddValue("Weekdays", Weekdays);
			info.AddValue("Date", Date);
			info.AddValue("Note", Note);
			info.AddValue("Enabled", Enabled);
			info.AddValue("EMailSubject", this.EMailSubject);
			info.AddValue("IsPlaceholder", IsPlaceholder);
		}

		// Public functions

		public void AdjustWeekdaysDate()
		{
			// Non-recurring entries keep their stored Date unchanged.
			if (!Weekdays)
				return;
			
			// next weekday
			DateTime dt = DateTime.Today;
			// Builds today's date at the entry's hour and minute with seconds at zero.
			dt = new DateTime(dt.Year, DateTime.Today.Month, DateTime.Today.Day, this.Time.Hour, this.Time.Minute, 0);
			// Steps one day at a time until the moment is neither Saturday nor Sunday and not
			// already past; e.g. Friday at 17:00 with Time 09:30 moves to Saturday, then Sunday,
			// and stops at Monday 09:30.
			for (; dt.DayOfWeek == DayOfWeek.Saturday || dt.DayOfWeek == DayOfWeek.Sunday || dt < DateTime.Now; dt += new TimeSpan(1, 0, 0, 0))
			{
			}
			// Only the date is stored; the hour and minute stay in Time.
			Date = dt.Date;
		}

		/// <summary>
		/// Time entries hold no subscription or source to release.
		/// </summary>
		public override void Dispose()
		{
		}

		/// <summary>
		/// Any date, time or weekday setting is accepted.
		/// </summary>
		public override bool IsValid()
		{
			return true;
		}

		// Internal functions

		internal void OnFireAlert()
		{
			// Only weekday entries bind themselves to the log record; one-time entries pass null,
			// so the record cannot fire internally or be re-enabled from the log.
			AlertLogEntry entry = new AlertLogEntry(LogEntryType.TimeAlert, "Preset time met", Note, Weekdays ? this : null);
			// Same 200-entry front-insertion rule as the other entries.
			if (AlertsManager.Instance.AlertsLog.Count >= 200)
				AlertsManager.Instance.AlertsLog.RemoveAt(199);
			AlertsManager.Instance.AlertsLog.AddAt(0, entry);

			// FireAlert is raised after the log insert, so handlers see the new record.
			if (FireAlert != null)
				FireAlert(this, new EventArgs());

			// Setting Enabled off and then on leaves a recurring entry enabled after it fires, and
			// any handling tied to the Enabled setter sees both changes.
			if (Weekdays)
			{
				Enabled = false;
				Enabled = true;
			}
		}
	} // public class AlertTimeEntry : AlertEntry, ISerializable

	/// <summary>
	/// One record in the alerts log: Time is stored in UTC with a separate offset, and only the
	/// fields matching Type are persisted.
	/// </summary>
	[Serializable]
	public class AlertLogEntry : ISerializable
	{
		// Public member data

		public LogEntryType Type;
		public string Message;
		public DateTime Time;
		/// <summary>
		/// Offset of local time from UTC when the record was made, e.g. 2 hours when UTC 12:00
		/// shows as 14:00 locally.
		/// </summary>
		public TimeSpan TZO;
		public string Note;
		/// <summary>
		/// Not persisted, so records loaded from storage always have no bound entry.
		/// </summary>
		public AlertEntry BoundEntry;		// if NULL, entry does not fire internally, no "Enable" button is provided
		/// <summary>
		/// Set only for news alerts and persisted only for that type.
		/// </summary>
		public NewsStory NewsStory;
		/// <summary>
		/// Symbol and Price are persisted only for economic-event records.
		/// </summary>
		public string Symbol;
		/// <summary>
		/// Persisted only for condition alerts.
		/// </summary>
		public string Expression;
		public string Price;

		// Constructors

		public AlertLogEntry(LogEntryType type, string message, string note, AlertEntry boundEntry)
		{
			Type = type;
			Message = message;
			Note = note;
			Time = DateTime.UtcNow;
			// Local minus UTC at this moment gives the offset, so display can rebuild local time
			// from the UTC Time.
			TZO = Time.ToLocalTime() - Time;
			BoundEntry = boundEntry;
		}

		public AlertLogEntry(LogEntryType type, string message, string note, AlertEntry boundEntry, NewsStory story)
		{
			Type = type;
			Message = message;
			Note = note;
			Time = DateTime.UtcNow;
			TZO = Time.ToLocalTime() - Time;
			BoundEntry = boundEntry;
			NewsStory = story;
		}

		public AlertLogEntry(LogEntryType type, string message, string note, AlertEntry boundEntry, TimeSpan TZOffset, string symbol, string price)
		{
			Type = type;
			Message = message;
			Note = note;
			Time = DateTime.UtcNow;
			// Unlike the other constructors, the offset is supplied by the caller rather than
			// taken from the local clock.
			TZO = TZOffset;
			BoundEntry = boundEntry;
			Symbol = symbol;
			Price = price;
		}

		public AlertLogEntry(LogEntryType type, string message, string note, AlertEntry boundEntry, String expression)
		{
			Type = type;
			Message = message;
			Note = note;
			Time = DateTime.UtcNow;
			TZO = Time.ToLocalTime() - Time;
			BoundEntry = boundEntry;
			Expression = expression;
		}

		/// <summary>
		/// Common fields are always read; the type-specific ones follow the same Type checks that
		/// GetObjectData uses to write them.
		/// </summary>
		public AlertLogEntry(SerializationInfo info, StreamingContext context)
		{
			Type = (LogEntryType)info.GetValue("Type", typeof(LogEntryType));
			Message = info.GetString("Message");
			Time = info.GetDateTime("Time");
			TZO = (TimeSpan)info.GetValue("TZO", typeof(TimeSpan));
			Note = info.GetString("Note");

			// reset NULL (these tend to be newly added, and may not have been filled in the log)
			NewsStory = null;
			Symbol = null;	
			
			// A news story that is missing or fails to load leaves NewsStory null instead of
			// failing the whole record.
			if (Type == LogEntryType.NewsAlert)
			{
				try
				{
                    NewsStory t = (NewsStory)info.GetValue("NewsStory", typeof(NewsStory));
                    NewsStory = t;
				}
				catch
				{
					NewsStory = null;
				}
			}
		
			if (Type == LogEntryType.EconomicEventAlert)
			{
				// Symbol is required for economic-event records; Price is optional and becomes
				// null if it cannot be read.
				Symbol = info.GetString( "Symbol" );
				try
				{
					Price = info.GetString("Price");
				}
				catch
				{
					Price = null;
				}
			}

			// Condition records must carry Expression, since GetObjectData always writes it for
			// that type.
			if (Type == LogEntryType.ConditionAlert)
			{
				Expression = info.GetString( "Expression" );
			}
		}

		// ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Type", Type);
			info.AddValue("Message", Message);
			info.AddValue("Time", Time);
			info.AddValue("TZO", TZO);
			info.AddValue("Note", Note);
			// Type-specific fields are written only for their type, matching the reads in the
			// deserializing constructor.
			if (Type == LogEntryType.NewsAlert)
				info.AddValue("NewsStory", NewsStory);	
			if (Type == LogEntryType.EconomicEventAlert)
			{
				info.AddValue("Symbol", Symbol);
				info.AddValue("Price", Price);
			}
			if (Type == LogEntryType.ConditionAlert)
			{
				info.AddValue("Expression", Expression);
			}
		}
	}

	/// <summary>
	/// Log collection that reports each Add, AddAt, Remove and Clear to AlertsManager; inherited
	/// RemoveAt and Sort raise no notification.
	/// </summary>
	public class AlertsLogCollection : CollectionBase
	{
		/// <summary>
		/// The added record is passed to the notification so listeners can react to that entry.
		/// </summary>
		public void Add(AlertLogEntry item)
		{
			List.Add(item);
			AlertsManager.Instance.NotifyLogChanged(item);
		}

		public void AddAt(int index, AlertLogEntry item)
		{
			List.Insert(index, item);
			AlertsManager.Instance.NotifyLogChanged(item);
		}

		/// <summary>
		/// Removal and clearing notify with null, meaning no single new record.
		/// </summary>
		public void Remove(AlertLogEntry item)
		{
			List.Remove(item);
			AlertsManager.Instance.NotifyLogChanged(null);
		}

		public new void Clear()
		{
			base.Clear();
			AlertsManager.Instance.NotifyLogChanged(null);
		}

		public int IndexOf(AlertLogEntry item)
		{
			return List.IndexOf(item);
		}

		public bool Contains(AlertLogEntry item)
		{
			return List.Contains(item);
		}

		public AlertLogEntry this[int index]
		{
			get { return (AlertLogEntry)List[index]; }
		}

		/// <summary>
		/// Sorting goes straight to the inner list, bypassing CollectionBase hooks and raising no
		/// notification.
		/// </summary>
		public void Sort(System.Collections.IComparer comparer)
		{
			InnerList.Sort(comparer);
		}
	}

	/// <summary>
	/// Window, sound, email and print settings; the print font is held as a private copy owned by
	/// this struct.
	/// </summary>
	[Serializable]
	public struct NotificationParams : ISerializable
	{
		// member data

		public bool NotifyWindow;
		public bool NotifySound;
		public bool NotifyEmail;
		public String SoundFile;
		/// <summary>
		/// Defaults to true when loading data saved without this key.
		/// </summary>
		public bool SoundOnce;		// sound once, as opposed to repeats
		public string EmailHostName;
		/// <summary>
		/// CreateDefault uses 25.
		/// </summary>
		public ushort EmailPort;
		public string EmailUser;
		public string EmailAddress;

		// Printing-related params

		public string PrinterName;
		public PaperKind PaperKind;
		/// <summary>
		/// Margins are in hundredths of an inch; defaults written on save are 100 on each side.
		/// </summary>
		public Margins Margins;
		public bool Landscape;
		public PaperSourceKind PaperSourceKind;

		private Font myPrintFont;
		public Font PrintFont
		{
			get
			{
				return myPrintFont;
			}
			// A null value is rejected, the previous font is disposed, and a new Font is built
			// from name, size and style so the caller keeps ownership of the one passed in.
			set
			{
				DalleZo.Utility.Param.NotNull(value);
				if (myPrintFont != null)
					myPrintFont.Dispose();
				myPrintFont = new Font(value.Name, value.Size, value.Style);
			}
		}

		// Constructor

		public NotificationParams(SerializationInfo info, StreamingContext context)
		{
			// Key names are collected so a missing SoundOnce can default to true.
			ArrayList names = new ArrayList();
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				names.Add(enumerator.Name);
			}

			NotifyWindow = info.GetBoolean("NotifyWindow");
			NotifySound = info.GetBoolean("NotifySound");
			NotifyEmail = info.GetBoolean("NotifyEmail");
			SoundFile = info.GetString("SoundFile");
			if (names.Contains("SoundOnce"))
				SoundOnce = info.GetBoolean("SoundOnce");
			else
				SoundOnce = true;
			EmailHostName = info.GetString("EmailHostName");
			EmailPort = info.GetUInt16("EmailPort");
			EmailUser = info.GetString("EmailUser");
			EmailAddress = info.GetString("EmailAddress");

			// The font is rebuilt from its three stored parts, since a Font is not stored as a
			// single value.
			string name = info.GetString("FontName");
			float size = (float)info.GetValue("FontSize", typeof(float));
			int style = info.GetInt32("FontStyle");
			myPrintFont = new Font(name, size, (FontStyle)style);
			PrinterName = info.GetString("PrinterName");
			PaperKind = (PaperKind)info.GetValue("PaperKind", typeof(PaperKind));
			// The four margins are stored as separate integers and reassembled in left, right,
			// top, bottom order.
			Margins = new Margins(info.GetInt32("MarginLeft"), info.GetInt32("MarginRight"), info.GetInt32("MarginTop"), info.GetInt32("MarginBottom"));
			Landscape = info.GetBoolean("Landscape");
			PaperSourceKind = (PaperSourceKind)info.GetValue("PaperSourceKind", typeof(PaperSourceKind));
		}

		// ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("NotifyWindow", NotifyWindow);
			info.AddValue("NotifySound", NotifySound);
			info.AddValue("NotifyEmail", NotifyEmail);
			info.AddValue("SoundFile", SoundFile);
			info.AddValue("SoundOnce", SoundOnce);
			info.AddValue("EmailHostName", EmailHostName);
			info.AddValue("EmailPort", EmailPort);
			info.AddValue("EmailUser", EmailUser);
			info.AddValue("EmailAddress", EmailAddress);
			// The font is flattened to name, size and integer style to match the deserializing
			// constructor.
			info.AddValue("FontName", PrintFont.Name);
			info.AddValue("FontSize", PrintFont.Size);
			info.AddValue("FontStyle", (int)PrintFont.Style);
			// With no printer name, fixed defaults are written so every print key still exists for
			// the constructor to read.
			if (PrinterName != null && PrinterName != "")
			{
				info.AddValue("PrinterName", PrinterName);
				info.AddValue("PaperKind", PaperKind);
				info.AddValue("MarginLeft", Margins.Left);
				info.AddValue("MarginRight", Margins.Right);
				info.AddValue("MarginTop", Margins.Top);
				info.AddValue("MarginBottom", Margins.Bottom);
				info.AddValue("Landscape", Landscape);
				info.AddValue("PaperSourceKind", PaperSourceKind);
			}
			else
			{
				info.AddValue("PrinterName", "");
				info.AddValue("PaperKind", PaperKind.Letter);
				info.AddValue("MarginLeft", 100);
				info.AddValue("MarginRight", 100);
				info.AddValue("MarginTop", 100);
				info.AddValue("MarginBottom", 100);
				info.AddValue("Landscape", false);
				info.AddValue("PaperSourceKind", PaperSourceKind.AutomaticFeed);
			}
		}

		// Public functions

		public bool Equals(NotificationParams other)
		{
			// Field-by-field value comparison; margins are compared side by side and the font by
			// name, size and style rather than by reference.
			if (NotifyWindow != other.NotifyWindow)
				return false;
			if (NotifySound != other.NotifySound)
				return false;
			if (NotifyEmail != other.NotifyEmail)
				return false;
			if (SoundFile != other.SoundFile)
				return false;
			if (SoundOnce != other.SoundOnce)
				return false;
			if (EmailHostName != other.EmailHostName)
				return false;
			if (EmailPort != other.EmailPort)
				return false;
			if (EmailUser != other.EmailUser)
				return false;
			if (EmailAddress != other.EmailAddress)
				return false;
			if (PrinterName != other.PrinterName)
				return false;
			if (PaperKind != other.PaperKind)
				return false;
			if (Margins.Left != other.Margins.Left || Margins.Right != other.Margins.Right || Margins.Top != other.Margins.Top || Margins.Bottom != other.Margins.Bottom)
				return false;
			if (Landscape != other.Landscape)
				return false;
			if (PaperSourceKind != other.PaperSourceKind)
				return false;
			if (PrintFont.Name != other.PrintFont.Name)
				return false;
			if (PrintFont.Size != other.PrintFont.Size)
				return false;
			if (PrintFont.Style != other.PrintFont.Style)
				return false;
			return true;
		}

		/// <summary>
		/// Builds the starting settings: window notification only, no sound or email, and default
		/// print layout.
		/// </summary>
		public static NotificationParams CreateDefault()
		{
			NotificationParams npnew = new NotificationParams();
			npnew.NotifyWindow = true;
			npnew.NotifySound = false;
			npnew.NotifyEmail = false;
			npnew.SoundFile = "";
			npnew.SoundOnce = true;
			npnew.EmailHostName = "";
			npnew.EmailPort = 25;
			npnew.EmailUser = "";
			npnew.EmailAddress = "";

			// The default printer's name comes from a new PrintDocument; it is empty when no
			// printer is installed or the lookup throws.
			try
			{
				// default printer name, empty when no printer is installed
				npnew.PrinterName = PrinterSettings.InstalledPrinters.Count == 0 ? "" : new PrintDocument().PrinterSettings.PrinterName;
			}
			catch
			{
				npnew.PrinterName = "";
			}

			// Letter paper, default Margins, portrait and automatic feed, the same values
			// GetObjectData writes when no printer is set.
			npnew.PaperKind = PaperKind.Letter;				// paper type
			npnew.Margins = new Margins();					// margins
			npnew.Landscape = false;						// landscape
			npnew.PaperSourceKind = PaperSourceKind.AutomaticFeed;	// source
			// If the Courier New font cannot be created, the system menu font is used; the setter
			// copies either one.
			try
			{
				npnew.PrintFont = new Font("Courier New", 8.25F);	// font
			}
			catch
			{
				npnew.PrintFont = SystemInformation.MenuFont;	// font
			}
			return npnew;
		}
	}

	/// <summary>
	/// Plain list of alert entries with no change notifications, unlike the log collection.
	/// </summary>
	[Serializable]
	[SerializeAsIList]
	public class AlertsCollection : CollectionBase
	{
		public void Add(AlertEntry item)
		{
			List.Add(item);
		}

		/// <summary>
		/// Objects that are not AlertEntry instances are ignored without error.
		/// </summary>
		public void Add(object obj)
		{
			if (obj is AlertEntry)
				List.Add(obj);
		}

		public void AddAt(int index, AlertEntry item)
		{
			List.Insert(index, item);
		}

		public void Remove(AlertEntry item)
		{
			List.Remove(item);
		}

		public new void Clear()
		{
			base.Clear();
		}

		public int IndexOf(AlertEntry item)
		{
			return List.IndexOf(item);
		}

		public bool Contains(AlertEntry item)
		{
			return List.Contains(item);
		}

		public AlertEntry this[int index]
		{
			get { return (AlertEntry)List[index]; }
		}

		/// <summary>
		/// Sorts the inner list directly with the given comparer.
		/// </summary>
		public void Sort(System.Collections.IComparer comparer)
		{
			InnerList.Sort(comparer);
		}
	}
}
