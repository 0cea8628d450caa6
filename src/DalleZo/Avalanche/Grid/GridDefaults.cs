#region Using Directives

using System.Drawing.Drawing2D;


#endregion

namespace DalleZo.Avalanche.Grid {
}
