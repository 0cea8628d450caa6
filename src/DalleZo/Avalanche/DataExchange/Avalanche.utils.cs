using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.Utility;
using DalleZo.Serialization;
using DalleZo.Utility;
using UniGraphics = DalleZo.Avalanche.UniversalGDI.UniGraphics;

namespace DalleZo.Avalanche.DataExchange {
    /// <summary>
    /// This enum describes the type of a row in the data table and in what way we
    /// have to handle it when uploading.
    /// </summary>
    public enum QuoteRowType { Empty, Symbol, Expression, Title,
        RecordExpression = Symbol, QuoteRow = Symbol,
        Alias = Expression, TimeSeries = Expression, Indicator = Expression, CalendarRow = Expression }
}
