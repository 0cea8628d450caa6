#region Using Directives

using System.Drawing.Drawing2D;

using DalleZo.Avalanche.Definitions;
using DalleZo.Avalanche.StudyLanguage;
using DalleZo.Avalanche.Translators;
using StudyLanguageRuntime;

#endregion

namespace DalleZo.Avalanche.Grid {
}
