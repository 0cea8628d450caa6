using System.Windows.Forms;

using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.Framework;
using DalleZo.Avalanche.ExpressionFunctions;

using DalleZo.Utility;
using ExpressionGalaxy;
using ExpressionParser;
using ExpressionParser.FieldContext;
using PriceMode=DalleZo.Avalanche.Framework.MarketMessageFieldMapping.PriceMode;
using SessionType=DalleZo.Avalanche.Framework.MarketMessageFieldMapping.SessionType;


namespace DalleZo.Avalanche.QuotesGrid {
}
