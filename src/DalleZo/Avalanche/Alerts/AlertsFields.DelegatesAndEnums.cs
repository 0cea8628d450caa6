/*
 * Declares the delegate types and enumerations used by the alert row editors and the alerts
 * manager. These cover callbacks for log changes, entry updates, deletions, enablement toggles,
 * news service name changes and key handling, plus a popup menu builder told whether the row is
 * empty. AlertsFieldTags names each alert grid column, and row editors cast header item tags to it
 * to place and look up their controls.
 */
using System.Windows.Forms;

using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.Header;

using DalleZo.Windows.Forms;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Alerts {
    /// <summary>Delegates and Enumerations</summary>
	public delegate MenuItem[]		PopupMenuItemsDelegateType( bool emptyRow );
    public delegate void            LogChanged();
    public delegate void            AlertUpdated( AlertEntry entry );
    public delegate void            NewsServiceNamesChanged();
    public delegate void            KeyHandlerType( Keys k );
    public delegate void            EntryDeleted( AlertEntry ent );
    public delegate void            EntryEnablementChanged( AlertEntry ent, bool val );
    internal enum CheckBoxSizes {
        FLATCHECK_SIZE = 11,
        STANDARDCHECK_SIZE = 13
    }
    public enum LogEntryType {
        PriceAlert,
        ConditionAlert,
        NewsAlert,
        TimeAlert,
        EconomicEventAlert
    }
    /// <summary>
    /// Selected comes first, so it is 0 and therefore the default.
    /// </summary>
    public enum EditState {
        Selected,
        Changed,
        Invalid,
        New,
        NewChanged,
        NewInvalid,
        /// <summary>
        /// Done is an alias that shares Selected's value, so a switch cannot list both, and an
        /// entry marked Done compares equal to Selected.
        /// </summary>
        Done = Selected
    }

    /// <summary>
    /// NewsGridRowEditor and TimeGridRowEditor map their controls to these values, and tags
    /// belonging to another kind of alert fall through to FldNone or null there.
    /// </summary>
    public enum AlertsFieldTags {
        FldNone, // == 0, therefore a default in C# (not like C++)
        FldEnabled,
        FldNote,
        FldEMailSubject,
        FldSymbol,
        FldField,
        FldCurrentValue,
        FldAbove,
        FldBelow,
        FldExpression,
        FldKeywords,
        FldService,
        FldStoryID,
        FldAutoPrint,
        FldTime,
        FldDay,
        FldDate,
        FldLogTime,
        FldLogMessage
    }
}
