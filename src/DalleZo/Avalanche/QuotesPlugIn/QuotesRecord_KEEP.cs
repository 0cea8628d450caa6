using System.Windows.Forms;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.QuotesPlugIn {
}
