using System.Windows.Forms;
using DalleZo.Avalanche.Compatibility;
using DalleZo.Avalanche.CriticalRecordKits;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.ExpressionTypes;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.MagicCore;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.ValueLinks;
using DalleZo.Avalanche.Visual.VisualComponents;
using DalleZo.Windows.Forms.Utility.Resources;
using SpreadMatrixUtil = DalleZo.Windows.Forms.Utility.SpreadMatrix.SpreadMatrixUtil;

namespace DalleZo.Avalanche.QuotesPlugIn {
	partial class QuotesPlugIn_MS {
	}
}
