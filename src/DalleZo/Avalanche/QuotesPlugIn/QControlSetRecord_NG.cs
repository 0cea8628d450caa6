using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.QuotesPlugIn {
}
