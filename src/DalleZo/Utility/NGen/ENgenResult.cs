/*
 * Lists four outcomes of a native-image check: none needed, needed, done, or insufficient
 * privileges.
 */
using System.Diagnostics.CodeAnalysis;
using DalleZo.Utility.ReflectionCache;

namespace DalleZo.Utility.NGen
{
    #region ENgenResult
    public enum ENgenResult
    {
        NoUpdateRequired,
        UpdateRequired,
        UpdateExecuted,
        NotEnoughPrivileges
    }
    #endregion // ENgenResult

}
