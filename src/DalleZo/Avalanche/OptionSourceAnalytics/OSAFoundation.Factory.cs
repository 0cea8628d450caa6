/*
 * Keeps one shared analytical calculation record per signature, in separate tables for futures and
 * options, and counts how many callers hold each one. GetOrCreateFuturesRecord and
 * GetOrCreateOptionRecord look the signature up in their table, build a record over the shared
 * InstrumentSource when it is absent, and raise its RefCount. Release picks the matching private
 * release by runtime type, lowers the count and, at zero, removes and disposes the record. Each
 * GetOrCreate call needs one matching Release, or the record stays alive until the factory's
 * Dispose.
 */
using System;
using System.Collections;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.OptionSourceAnalytics
{
	/// <summary>
	/// Creates, shares and releases analytical calculation records.
	/// </summary>
	public class OSACalcRecordFactory: IDisposable
	{
    /// <summary>
    /// Every record this factory builds creates its instruments from this single source.
    /// </summary>
    private InstrumentSource myInstrumentSource;
    private Hashtable myFutures= new Hashtable(); //signature->OSAFuturesCalcRecord pair
    private Hashtable myOptions= new Hashtable(); //signature->OSAOptionCalcRecord pair

    public OSACalcRecordFactory(Kit kit)
    {
      myInstrumentSource= new InstrumentSource(kit);
    }

    public void Dispose()
    {
      // Options are disposed first, then futures, and the instrument source last, after every
      // record has detached from its instruments. Records are disposed whatever their RefCount.
      foreach(OSAOptionCalcRecord opt in myOptions.Values)
      {
        opt.Dispose();
      }
      myOptions.Clear();
      foreach(OSAFuturesCalcRecord fut in myFutures.Values)
      {
        fut.Dispose();
      }
      myFutures.Clear();
      if(myInstrumentSource!= null)
      {
        myInstrumentSource.Dispose();
        myInstrumentSource= null;
      }
    }

    #region Manage futures
    public IOSACalcRecord GetOrCreateFuturesRecord(string signature)
    {
      // The Hashtable indexer yields null for a missing key, so null means create. Example: two
      // calls with "X" return the same object with RefCount 2.
      OSAFuturesCalcRecord result= myFutures[signature] as OSAFuturesCalcRecord;

      if(result== null)
      {
        result= new OSAFuturesCalcRecord(myInstrumentSource, signature);
        myFutures.Add(signature, result);
      }

      result.RefCount++;

      return result;
    }

    private void release(OSAFuturesCalcRecord r)
    {
      r.RefCount--;
      if(r.RefCount== 0)
      {
        // Records built here keep the exact signature they were looked up under, so removing by
        // Signature hits the same key.
        myFutures.Remove(r.Signature);
        r.Dispose();
      }
    }
    #endregion //Manage futures

    #region Manage options
    public IOSACalcRecord GetOrCreateOptionRecord(string signature)
    {
      OSAOptionCalcRecord result= myOptions[signature] as OSAOptionCalcRecord;

      if(result== null)
      {
        result= new OSAOptionCalcRecord(myInstrumentSource, signature);
        myOptions.Add(signature, result);
      }

      result.RefCount++;

      return result;
    }

    private void release(OSAOptionCalcRecord r)
    {
      r.RefCount--;
      if(r.RefCount== 0)
      {
        myOptions.Remove(r.Signature);
        r.Dispose();
      }
    }
    #endregion //Manage options
    
    /// <summary>
    /// Objects of any other type, and null, match neither branch and are ignored.
    /// </summary>
    public void Release(IOSACalcRecord r)
    {
      if(r is OSAFuturesCalcRecord)
      {
        release(r as OSAFuturesCalcRecord);
      }
      else if(r is OSAOptionCalcRecord)
      {
        release(r as OSAOptionCalcRecord);
      }
    }

    public RecordField GetField(string fldName)
    {
      // Resolved through the plug-in's analytics manager singleton; the factory's own state is not
      // used.
      return PlugIn.RecordAnalyticsManager.Instance.GetFieldByName(fldName);
    }
	}
}
