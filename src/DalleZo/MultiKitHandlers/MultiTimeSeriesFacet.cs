/*
 * Handles each TimeSeriesFacet call made on a group of kits, choosing what to do by the called
 * method's name. Symbol-based calls are sent to the kit that the symbol segmenter or the shared
 * MultiSymbolResolver picks, and GetTimeSeriesFor may return a proxy that waits for resolution.
 * Property getters answer from static fields, and setters store the value and then push it to the
 * kits. The update rate starts from the registry and is written back there when it is set.
 */
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche;
using DalleZo.Windows.Forms.Utility;
using System.Reflection;

namespace DalleZo.MultiKitHandlers
{
[MultiFacetHandlerClass(typeof(TimeSeriesFacet))]
public class MultiTimeSeriesFacet
{
  private static bool ourGaplessIntraday             = false ;
  private static bool ourUseCloseOnlyForDailyBars    = false ;
  private static bool ourFixSettleRange              = true  ;
  private static bool ourThrottleTimeSeriesUpdates   = true  ;
  private static int  ourTimeSeriesUpdatesPerSecond  = 4     ;

  static MultiTimeSeriesFacet ()
  {
    Microsoft.Win32.RegistryKey RootKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\DalleZo\\Workstation");
    if (RootKey == null)
      return ;

    // Only the update rate is read from the registry; the other flags keep their defaults. A
    // stored 0 or 25 falls outside 1..20 and becomes 4.
    int TimeSeriesUpdatesPerSecond = (int) RootKey.GetValue ("TMups", 4) ;
    if ((TimeSeriesUpdatesPerSecond < 1) || (TimeSeriesUpdatesPerSecond > 20))
      TimeSeriesUpdatesPerSecond = 4 ;

    ourTimeSeriesUpdatesPerSecond = TimeSeriesUpdatesPerSecond ;

    RootKey.Close () ;
  }

  [MultiFacetHandlerMethod(typeof(TimeSeriesFacet))]
  public static object MultiTimeSeriesFacetHandler(Kit[] kits,
                                      MethodInfo method, object[] parameters)
  {
    // All four methods take a SymbolName as their first parameter.
    if (method.Name == "GetTimeSeriesFor" || method.Name == "GetFieldsFor" || method.Name == "GetDefaultFieldFor" || method.Name == "GetSessionTimes")
    {
      // 1) normalize symbol name and perform symbol containment algorithm
      string nrm = ((SymbolName) parameters[0]).ToString();
      MultiSymbolSegmenter mss = new MultiSymbolSegmenter(kits, nrm);
      if (mss.Kit != null)
      {
        // 2) see if any kit contains symbol, if so - use that kit to handle the timeseries
        object[] mutableParams = parameters;
        // mutableParams is the caller's own array, so the caller sees its first argument replaced
        // by the segment's symbol name.
        mutableParams[0] = new SymbolName(mss.SymbolName) ;
        return method.Invoke(mss.Kit, mutableParams);
      }
      else
      {
        // 3) no kit contains the symbol, hand it over to the symbolResolver (if there is any)
        if (method.Name == "GetTimeSeriesFor")
          return new MultiTimeSeriesSymbolContainmentProxy(kits,(SymbolName) parameters[0],(TimeSeriesProperties) parameters[1]);
        else
        {
          // The other symbol methods need an answer at once, so they take whatever the resolver
          // knows now.
          if (!MultiSymbolResolver.Instance.IsInitialized)
            MultiSymbolResolver.Instance.Init(kits);

          SymbolResolver r = MultiSymbolResolver.Instance.GetResolverFor((SymbolName) parameters[0]);

          // An unresolved symbol, or one resolved to no kit, falls back to the first kit. Example:
          // while resolution is still pending, GetFieldsFor is answered by kits[0].
          Kit resolvedKit = (r.Resolved && (r.ResolvedToKit != null)) ? r.ResolvedToKit : kits[0];
          // Releases the reference that GetResolverFor took, because this call keeps no resolver.
          r.DecrementRefCount();

          return method.Invoke(resolvedKit, parameters);
        }
      }
    }
    else if (method.Name == "get_GaplessIntraday")
      return ourGaplessIntraday ;
    else if (method.Name == "set_GaplessIntraday")
    {
      ourGaplessIntraday = (bool) parameters[0];
      foreach (Kit k in kits)
      {
        // This cast throws for any kit that is not a TimeSeriesFacet, unlike the checked loops
        // used by the throttle and rate setters.
        TimeSeriesFacet tf = (TimeSeriesFacet) k;
        tf.GaplessIntraday = ourGaplessIntraday;
      }
      return null ;
    }
    else if (method.Name == "get_UseCloseOnlyForDailyBars")
      return ourUseCloseOnlyForDailyBars ;
    else if (method.Name == "set_UseCloseOnlyForDailyBars")
    {
      ourUseCloseOnlyForDailyBars = (bool) parameters[0];
      foreach (Kit k in kits)
      {
        TimeSeriesFacet tf = (TimeSeriesFacet) k;
        tf.UseCloseOnlyForDailyBars = ourUseCloseOnlyForDailyBars;
      }
      return null ;
    }
    else if (method.Name == "get_FixSettleRange")
      return ourFixSettleRange;
    else if (method.Name == "set_FixSettleRange")
    {
      ourFixSettleRange = (bool) parameters[0];
      foreach (Kit k in kits)
      {
        TimeSeriesFacet tf = (TimeSeriesFacet) k;
        tf.FixSettleRange = ourFixSettleRange;
      }
      return null ;
    }
    else if (method.Name == "get_ThrottleTimeSeriesUpdates")
      return ourThrottleTimeSeriesUpdates ;
    else if (method.Name == "set_ThrottleTimeSeriesUpdates")
    {
      ourThrottleTimeSeriesUpdates = (bool) parameters[0];
      foreach (Kit k in kits)
      {
        if (k is TimeSeriesFacet)
          ((TimeSeriesFacet) k).ThrottleTimeSeriesUpdates = (bool) parameters[0];
      }
      return null ;
    }
    else if (method.Name == "get_TimeSeriesUpdatesPerSecond")
      return ourTimeSeriesUpdatesPerSecond ;
    else if (method.Name == "set_TimeSeriesUpdatesPerSecond")
    {
      // No range check is made here, so a value outside 1..20 is stored and saved, and the next
      // start replaces it with 4.
      ourTimeSeriesUpdatesPerSecond  = (int) parameters[0] ;

      SaveTimeSeriesUpdateRateToRegistry () ;

      foreach (Kit k in kits)
      {
        if (k is TimeSeriesFacet)
          ((TimeSeriesFacet) k).TimeSeriesUpdatesPerSecond = (int) parameters[0];
      }
      return null ;
    }

    else
      return method.Invoke(kits[0], parameters);
  }

  private static void SaveTimeSeriesUpdateRateToRegistry ()
  {
    Microsoft.Win32.RegistryKey RootKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKeyWorkstation, true);
    if (RootKey == null)
      return ;

    // Writes only when the value changed; a missing value reads as 4, so setting 4 writes nothing.
    int TimeSeriesUpdatesPerSecond = (int) RootKey.GetValue (regValTimeSeriesUpdatesPerSecond, 4) ;
    if (ourTimeSeriesUpdatesPerSecond != TimeSeriesUpdatesPerSecond)
      RootKey.SetValue (regValTimeSeriesUpdatesPerSecond, ourTimeSeriesUpdatesPerSecond) ;

    RootKey.Close () ;
  }

  private const string regKeyWorkstation = @"Software\DalleZo\Workstation";
  private const string regValTimeSeriesUpdatesPerSecond = "TMups" ;
}
}
