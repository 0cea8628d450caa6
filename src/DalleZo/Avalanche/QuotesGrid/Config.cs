/*
 * Declares DataChanged, the callback signature that reports one EChangeType change at a row and
 * column.
 */
using System.Drawing;
using Fonts = System.Drawing.Font; // preventing ambiguous name with class Format
using System.Windows.Forms;

using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.ExpressionFunctions;

namespace DalleZo.Avalanche.QuotesGrid{
	public delegate void DataChanged(int row, int column, EChangeType changeType);
}
