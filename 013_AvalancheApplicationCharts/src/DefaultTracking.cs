using System.Security.Cryptography;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Design;
using System.Windows.Forms;
using DalleZo.Avalanche.AddOn.Utility.AnnotationSupport;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.DialogUtilities;
using DalleZo.Avalanche.TimeSeriesPropertiesCommon;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Objects;
using DalleZo.Avalanche.Charts.DataDisplays;
using DalleZo.Avalanche.Charts.ShowAsSupport;
using DalleZo.Avalanche.Library;
using DalleZo.Avalanche.Parsing;
using DalleZo.Avalanche.Session;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.PlugIn.Command;
using DalleZo.Avalanche.SessionSuite;
using DalleZo.Avalanche.CharacterizationSuite;
using DalleZo.Avalanche.CorrespondenceSuite.Configuration;
using DalleZo.Avalanche.Views;
using DalleZo.Avalanche.UI;
using DalleZo.Avalanche.StudyTemplateSupport;
using DalleZo.Avalanche.Preferences;
using DalleZo.Avalanche.Workspace.Config;
using DalleZo.Avalanche.Messaging;
using DalleZo.Avalanche.Images;
using DalleZo.Avalanche.ExpressionGalleryAccess;
using DalleZo.Avalanche.Application;
using DalleZo.Serialization.CleanXml;
using DalleZo.Utility;
using DalleZo.Utility.Expressions;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.MethodCaller;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.DataSourceInterface;
using DalleZo.Utility.Caching;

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
        Global
    }
}
