/*
 * Declares the tracking modes: six distinct values, None through Global, numbered 0 to 5 in
 * declaration order, plus a longer second name for each that shares its value.
 */
using System.Security.Cryptography;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Design;
using System.Windows.Forms;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Serialization.CleanXml;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.CrashReporting;
using DalleZo.Windows.Forms.Utility;

namespace Avalanche.Application.Charts
{
    /// <summary>
    /// Tracking modes, with None as the first member and so the default value of the enum.
    /// </summary>
    public enum DefaultTracking
    {
        None, 
        DataOnly, 
        Bar, 
        Cross, 
        Sticky, 
        Global,
        /// <summary>
        /// Each longer name is an alias with the same underlying value as its short form, so
        /// NoTracking == None holds. ToString on such a value may give either name.
        /// </summary>
        NoTracking = None,
        DataTracking = DataOnly,
        BarTracking = Bar,
        CrossTracking = Cross,
        StickyTracking = Sticky,
        GlobalTracking = Global
    }
}
