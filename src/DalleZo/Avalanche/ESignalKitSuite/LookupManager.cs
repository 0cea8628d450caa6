#region Using directives


using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;

#endregion

namespace DalleZo.Avalanche.ESignalKitSuite {
/// <summary>
/// Raised when a lookup finishes; isInitial marks the first reply.
/// </summary>
public delegate void LookupCompleteDelegate(SLReply reply, bool isInitial);
internal delegate void LookupCompleteDelegateInternal();

} // End of namespace DalleZo.Avalanche.ESignalKitSuite
