/*
 * Callback that decides how to resolve a clash between existing external data and data being
 * added.
 */
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public delegate ExternalDataConflictSolution MacroConflictResolverDelegate(ExtDataSymbolBase originalExternalData,
                                              ExtDataSymbolBase externalDataToAdd);
   
}
