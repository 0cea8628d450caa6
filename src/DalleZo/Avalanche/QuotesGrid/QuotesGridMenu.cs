using System.Windows.Forms;

using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.ExpressionFunctions;

using DalleZo.Utility;


namespace DalleZo.Avalanche.QuotesGrid {
}
