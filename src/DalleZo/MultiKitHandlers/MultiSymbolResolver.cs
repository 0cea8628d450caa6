/*
 * Keeps one shared table of symbol resolvers and the kit lists they work from. Init sorts the
 * kits: those implementing SymbolContainmentFacet become the kits to ask, and the first kit
 * without it becomes the fallback. GetResolverFor hands out one SymbolResolver per normalized
 * symbol name, built with this instance so it can reach those lists. Callers check IsInitialized
 * and call Init themselves before asking for a resolver.
 */
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using System;
using System.Collections;

namespace DalleZo.MultiKitHandlers
{
  public class MultiSymbolResolver
  {
    private static MultiSymbolResolver ourInstance = null ;
    /// <summary>
    /// Created on first access, so every caller shares the same kit lists and resolver table.
    /// </summary>
    public static MultiSymbolResolver Instance { get { if (ourInstance == null) ourInstance = new MultiSymbolResolver () ; return ourInstance ; } }

    private MultiSymbolResolver()
    {}


    private bool myInitialized = false ;
    public bool IsInitialized { get { return myInitialized ; } }

    private Kit[] myKits ;
    private Kit[] myKitsToAsk ;
    private Kit myKitToDefaultIfAllNegative = null ;

    public void Init (Kit[] kits)
    {
      myKits = kits ;
      myKitToDefaultIfAllNegative = null ;

      ArrayList askList = new ArrayList () ;

      // if a kit does not put its hands up, the 1st non-contain kit becomes the default
      foreach (Kit kit in myKits)
      {
        // Containment kits keep their order, and only the first other kit is kept. Example: kits A
        // (containment), B, C give ask list [A] and default B; if every kit supports containment
        // the default stays null.
        if (kit is SymbolContainmentFacet)
	  askList.Add (kit) ;
	else if (myKitToDefaultIfAllNegative == null)
          myKitToDefaultIfAllNegative = kit ;
      }
      myKitsToAsk = (Kit[]) askList.ToArray (typeof (Kit)) ;

      myInitialized = true ;
    }

    Hashtable myResolvers = new Hashtable () ;
    /// <summary>
    /// A cached resolver gets its reference count raised, and a new one is stored under its
    /// normalized name; callers here balance each call with DecrementRefCount.
    /// </summary>
    public SymbolResolver GetResolverFor (SymbolName symbolName)
    {
      SymbolResolver result = null ;
      string key = symbolKey (symbolName) ;

      if (myResolvers.Contains (key))
      {
        result = myResolvers [key] as SymbolResolver ;
	result.IncrementRefCount () ;
      }
      else
      {
        result = new SymbolResolver (this, symbolName) ;
	myResolvers [key] = result ;
      }
      return result ;
    }

    internal void RemoveResolver (SymbolName symbolName)
    {
      string key = symbolKey (symbolName) ;
      myResolvers.Remove (key) ;
    }

    #region utilities
    internal string symbolKey (SymbolName symbolName)
    {
      return symbolName.Normalized ;
    }

    internal Kit[] KitsToAsk { get { return myKitsToAsk ; } }
    internal Kit[] AllKits   { get { return myKits ; } }
    internal Kit KitToDefaultIfAllNegative { get { return myKitToDefaultIfAllNegative ; } }
    #endregion utilities

    /// <summary>
    /// Simply the first kit, or null for an empty list; it differs from KitToDefaultIfAllNegative,
    /// which skips containment kits.
    /// </summary>
    public Kit DefaultKit { get { return (myKits.Length > 0) ? myKits[0] : null ; } }
  }
}
