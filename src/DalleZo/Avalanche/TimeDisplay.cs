/*
 * Holds the application-wide time display defaults (zone, dates, AM/PM, seconds) as static state
 * and formats DateTime values with them. Each setter raises the static TimeDisplayChanged event
 * only when its value really changes, and SetTo, Load and the menu handler all change defaults
 * through those setters. Save and both loaders share four NamedValues keys: LoadSettings only
 * returns a TimeDisplayData, while Load applies the values at once. Format moves the time into the
 * chosen zone with AdjustDateTime, rewrites the culture's time pattern for the AM/PM and seconds
 * choices, and prefixes the date when asked. Its shorter overloads fill in the defaults.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche {
public class TimeDisplay {

    public static event TimeDisplayChanged TimeDisplayChanged;

    public static ETimeDisplayZone DefaultTimeDisplayZone {
        get {
            return myDefaultTimeDisplayZone;
        }
        set {
            // Returning on an unchanged value keeps listeners from being notified when nothing
            // changed. The other three setters follow the same rule.
            if (myDefaultTimeDisplayZone == value) {
                return;
            }
            myDefaultTimeDisplayZone = value;
            if (TimeDisplayChanged != null) {
                TimeDisplayChanged();
            }
        }
    }

    public static bool DefaultShowDates {
        get {
            return myDefaultShowDates;
        }
        set {
            if (myDefaultShowDates == value) {
                return;
            }
            myDefaultShowDates = value;
            if (TimeDisplayChanged != null) {
                TimeDisplayChanged();
            }
        }
    }

    public static bool DefaultShowAMPM {
        get {
            return myDefaultShowAMPM;
        }
        set {
            if (myDefaultShowAMPM == value) {
                return;
            }
            myDefaultShowAMPM = value;
            if (TimeDisplayChanged != null) {
                TimeDisplayChanged();
            }
        }
    }

    public static bool DefaultShowSeconds {
        get {
            return myDefaultShowSeconds;
        }
        set {
            if (myDefaultShowSeconds == value) {
                return;
            }
            myDefaultShowSeconds = value;
            if (TimeDisplayChanged != null) {
                TimeDisplayChanged();
            }
        }
    }    

    /// <summary>
    /// Writes one NamedValues group. Its key names must match those read in LoadSettings and Load.
    /// </summary>
    public static void Save(IFormatter formatter, System.IO.Stream stream) {
        NamedValues v = new NamedValues("TimeDisplay");
        v.Add("DefaultTimeDisplayZone", myDefaultTimeDisplayZone);
        v.Add("DefaultShowDates", myDefaultShowDates);
        v.Add("DefaultShowAMPM", myDefaultShowAMPM);
        v.Add("DefaultShowSeconds", myDefaultShowSeconds);
        formatter.Serialize(stream, v);
    }
    
    /// <summary>
    /// Reads without touching the current defaults, so the values can be held and applied later
    /// with SetTo.
    /// </summary>
    public static TimeDisplayData LoadSettings(IFormatter formatter, System.IO.Stream stream) {
        TimeDisplayData res = new TimeDisplayData();
        NamedValues v = (NamedValues) formatter.Deserialize(stream);
        res.DefaultTimeDisplayZone = (ETimeDisplayZone) v["DefaultTimeDisplayZone"];
        res.DefaultShowDates = (bool) v["DefaultShowDates"];
        res.DefaultShowAMPM = (bool) v["DefaultShowAMPM"];
        res.DefaultShowSeconds = (bool) v["DefaultShowSeconds"];
        return res;
    }

    /// <summary>
    /// Each assignment goes through its setter, so up to four TimeDisplayChanged events fire, one
    /// per changed value. Listeners may see a mix of old and new settings between them.
    /// </summary>
    public static void SetTo(TimeDisplayData data) {
        DefaultTimeDisplayZone = data.DefaultTimeDisplayZone;
        DefaultShowDates = data.DefaultShowDates;
        DefaultShowAMPM = data.DefaultShowAMPM;
        DefaultShowSeconds = data.DefaultShowSeconds;
    }

    public static void Load(IFormatter formatter, System.IO.Stream stream) {
        NamedValues v = (NamedValues) formatter.Deserialize(stream);
        DefaultTimeDisplayZone = (ETimeDisplayZone) v["DefaultTimeDisplayZone"];
        DefaultShowDates = (bool) v["DefaultShowDates"];
        DefaultShowAMPM = (bool) v["DefaultShowAMPM"];
        DefaultShowSeconds = (bool) v["DefaultShowSeconds"];
    }

    /// <summary>
    /// Dispatches on the item's text, so these strings must match the captions built in MenuItems
    /// exactly. The zone items select a value; the other three toggle theirs.
    /// </summary>
    private static void MenuItemHandler(object sender, EventArgs e) {
        MenuItem mi = (MenuItem) sender;
        if (mi.Text == "Display In Local") {
            DefaultTimeDisplayZone = ETimeDisplayZone.DisplayInLocal;
            return;
        }
        if (mi.Text == "Display In Exchange") {
            DefaultTimeDisplayZone = ETimeDisplayZone.DisplayInExchange;
            return;
        }
        if (mi.Text == "Display In UTC") {
            DefaultTimeDisplayZone = ETimeDisplayZone.DisplayInUtc;
            return;
        }            
        if (mi.Text == "Show Dates") {
            DefaultShowDates = !DefaultShowDates;
            return;
        }
        if (mi.Text == "Show AM/PM") {
            DefaultShowAMPM = !DefaultShowAMPM;
            return;
        }
        if (mi.Text == "Show Seconds") {
            DefaultShowSeconds = !DefaultShowSeconds;
        }
    }

    /// <summary>
    /// Builds new items on each call. The Checked marks reflect the defaults at that moment and the
    /// handler does not update them, so a menu must be rebuilt to show later changes.
    /// </summary>
    public static MenuItem[] MenuItems() {
        MenuItem[] zoneMenuItems = new MenuItem[] {
            new MenuItem("Display In Local",    new EventHandler(TimeDisplay.MenuItemHandler)),
            new MenuItem("Display In Exchange", new EventHandler(TimeDisplay.MenuItemHandler)),
            new MenuItem("Display In UTC",      new EventHandler(TimeDisplay.MenuItemHandler)),
        };
        zoneMenuItems[0].Checked = (DefaultTimeDisplayZone == ETimeDisplayZone.DisplayInLocal);
        zoneMenuItems[1].Checked = (DefaultTimeDisplayZone == ETimeDisplayZone.DisplayInExchange);
        zoneMenuItems[2].Checked = (DefaultTimeDisplayZone == ETimeDisplayZone.DisplayInUtc);
        MenuItem zoneMenu = new MenuItem("Time Zone",
                                         zoneMenuItems);

        MenuItem showDatesMenuItem = new MenuItem("Show Dates", new EventHandler(TimeDisplay.MenuItemHandler));
        showDatesMenuItem.Checked = DefaultShowDates;
        
        MenuItem showAMPMMenuItem = new MenuItem("Show AM/PM", new EventHandler(TimeDisplay.MenuItemHandler));
        showAMPMMenuItem.Checked = DefaultShowAMPM;
        MenuItem showSecondsMenuItem = new MenuItem("Show Seconds", new EventHandler(TimeDisplay.MenuItemHandler));
        showSecondsMenuItem.Checked = DefaultShowSeconds;

        return new MenuItem[] { zoneMenu, showDatesMenuItem, showAMPMMenuItem, showSecondsMenuItem };
    }

    /// <summary>
    /// Undefined values pass through unchanged. Local converts with the machine's current time
    /// zone. Exchange adds the given offset, so 14:00 with an offset of -5 hours gives 09:00. UTC
    /// and any other zone leave t unchanged.
    /// </summary>
    public static System.DateTime AdjustDateTime(System.DateTime t, System.TimeSpan offsetFromUtc, ETimeDisplayZone displayTimeZone) {
        if (Value.IsDefined(t)) {
            switch (displayTimeZone) {
                case ETimeDisplayZone.DisplayInLocal:
                    t = System.TimeZone.CurrentTimeZone.ToLocalTime(t);
                    break;
                case ETimeDisplayZone.DisplayInExchange:
                    t += offsetFromUtc;
                    break;
                default:
                    // no adjustment
                    break;
            }
        }
        return t;
    }

    public static System.DateTime AdjustDateTime(System.DateTime t, System.TimeSpan offsetFromUtc) {
        return AdjustDateTime(t, offsetFromUtc, DefaultTimeDisplayZone);
    }

    public static string Format(System.DateTime t, System.TimeSpan offsetFromUTC, ETimeDisplayZone displayTimeZone, bool showDates, bool showAMPM, bool showSeconds) {
        // An undefined value formats as an empty string, even when dates are requested.
        if (!Value.IsDefined(t)) {
            return "";
        }
        t = AdjustDateTime(t, offsetFromUTC, displayTimeZone);

        // In the current culture, the long time pattern carries seconds and the short one does
        // not.
        string timePattern = showSeconds ? System.Globalization.DateTimeFormatInfo.CurrentInfo.LongTimePattern : System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortTimePattern;
        // Example with the long pattern "HH:mm:ss": turning AM/PM on gives "hh:mm:ss tt". From
        // "h:mm:ss tt" with AM/PM off, h becomes H, removing t leaves "H:mm:ss ", and Trim yields
        // "H:mm:ss".
        if (showAMPM) {
            if (timePattern.IndexOf('H') >= 0) {
                timePattern = timePattern.Replace('H', 'h');
            }
            if (timePattern.IndexOf("t") < 0) {
                timePattern = timePattern.Trim() + " tt";
            }
        }
        else {
            if (timePattern.IndexOf('h') >= 0) {
                timePattern = timePattern.Replace('h', 'H');
            }
            if (timePattern.IndexOf("t") >= 0) {
                timePattern = timePattern.Replace("t", "").Trim();
            }
        }

        string date, time;
        if (showDates) {
            // The date part comes from the Date type's ToString rather than the culture's date
            // pattern, and one space separates it from the time.
            DalleZo.Utility.Date d = new DalleZo.Utility.Date(t.Year, t.Month, t.Day);
            date = d.ToString() + " ";
        }
        else {
            date = ""; 
        }
        time = t.ToString(timePattern);
        return date + time;
    }

    public static string Format(System.DateTime t, System.TimeSpan offsetFromUTC, ETimeDisplayZone displayTimeZone, bool showDates) {
        return Format(t, offsetFromUTC, displayTimeZone, showDates, DefaultShowAMPM, DefaultShowSeconds);
    }

    /// <summary>
    /// The offset is looked up for t itself, so a source that varies by date supplies the offset in
    /// force at that time.
    /// </summary>
    public static string Format(System.DateTime t, TimeZoneOffset tzo, ETimeDisplayZone displayTimeZone, bool showDates) {
        return Format(t, tzo.GetOffsetFromUTC(t), displayTimeZone, showDates);
    }

    public static string Format(System.DateTime t, System.TimeSpan offsetFromUTC, bool showDates) {
        return Format(t, offsetFromUTC, DefaultTimeDisplayZone, showDates);
    }

    public static string Format(System.DateTime t, TimeZoneOffset tzo, bool showDates) {
        return Format(t, tzo.GetOffsetFromUTC(t), DefaultTimeDisplayZone, showDates);
    }

    /// <summary>
    /// Uses the default zone and date setting here, and the default AM/PM and seconds settings
    /// through the four-argument overload.
    /// </summary>
    public static string Format(System.DateTime t, System.TimeSpan offsetFromUTC) {
        return Format(t, offsetFromUTC, DefaultTimeDisplayZone, DefaultShowDates);
    }

    public static string Format(System.DateTime t, TimeZoneOffset tzo) {
        return Format(t, tzo.GetOffsetFromUTC(t));
    }
    
    /// <summary>
    /// Initial defaults are the local zone with no dates and with AM/PM and seconds shown.
    /// TimeDisplayData starts from the same values.
    /// </summary>
    private static ETimeDisplayZone myDefaultTimeDisplayZone = ETimeDisplayZone.DisplayInLocal;
    private static bool myDefaultShowDates = false;   
    private static bool myDefaultShowAMPM = true;
    private static bool myDefaultShowSeconds = true;
}

/// <summary>
/// Plain holder for the four settings, returned by LoadSettings and applied by SetTo.
/// </summary>
public class TimeDisplayData {
    public ETimeDisplayZone DefaultTimeDisplayZone = ETimeDisplayZone.DisplayInLocal;
    public bool DefaultShowDates = false;   
    public bool DefaultShowAMPM = true;
    public bool DefaultShowSeconds = true;
}

}
