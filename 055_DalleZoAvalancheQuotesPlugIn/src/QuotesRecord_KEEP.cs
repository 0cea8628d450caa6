using System.Windows.Forms;
using DalleZo.Avalanche.Compatibility;
using DalleZo.Avalanche.CriticalRecordKits;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.ExpressionsDom;
using DalleZo.Avalanche.ExpressionTypes;
using DalleZo.Avalanche.FilterCore;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.MagicCore;
using DalleZo.Avalanche.QuotesPlugIn.Pager;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.ValueLinks;
using DalleZo.Avalanche.Visual.VisualComponents;

namespace DalleZo.Avalanche.QuotesPlugIn {
}
