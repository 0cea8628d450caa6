/*
 * Acts as the factory and shared context for market-depth data sources. Each instance holds the
 * Kit from which created sources pull their records, names and formats, and it hands out level-1
 * and level-2 sources that are already initialized. A static table maps field names to
 * DisplayField objects, and the static constructor fills it once. Callers use it to turn a
 * configured name into a display field or its underlying RecordField. The lookups and the
 * alignment rule are static and need no instance.
 */
using System;
using System.Collections;

using DalleZo.Utility;
using DalleZo.Avalanche.Header;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.MarketDepth {
public class MDDataSource : IDisposable {
    /// <summary>
    /// Keyed by the exact, case-sensitive name passed to Add, and read by DisplayFieldFromName and
    /// RecordFieldFromName.
    /// </summary>
    private static Hashtable ourInstrumentDisplayFieldsMap;
    /// <summary>
    /// Holds the same entries as the map, in the Hashtable's enumeration order rather than the
    /// order they were added.
    /// </summary>
    private static DisplayField[] ourInstrumentDisplayFields;

    /// <summary>
    /// Passed to every source created here; SymbolDataSource.Initialize casts it to SymbolInfoFacet
    /// and RecordFacet, so it must implement both.
    /// </summary>
    private Kit myKit;

    /// <summary>
    /// Runs before the type is first used, so the static lookups always see a filled map; an
    /// exception thrown by BuildFieldLists would leave the type unusable.
    /// </summary>
    static MDDataSource() {
        BuildFieldLists();
    }

    public MDDataSource(Kit kit) {
        myKit = kit;
    }

    public Kit Kit {
        get {
            return myKit;
        }
    }

    /// <summary>
    /// Returns a source whose Initialize has already run, so its record and name are already
    /// acquired; the caller owns it and must Dispose it to release their reference counts.
    /// </summary>
    public MDLevel1QuoteDataSource CreateLevel1QuoteDataSource(string symbol) {
        MDLevel1QuoteDataSource newDS = new MDLevel1QuoteDataSource(this, symbol);
        newDS.Initialize();
        return newDS;
    }

    /// <summary>
    /// Builds a level-2 source on top of an existing level-1 source and initializes it before
    /// returning it.
    /// </summary>
    public MDLevel2DataSource CreateLevel2DataSource(MDLevel1QuoteDataSource dsl1) {    
        MDLevel2DataSource newDS = new MDLevel2DataSource(this, dsl1);
        newDS.Initialize();
        return newDS;
    }

    public void Dispose() {
    }

    /// <summary>
    /// Returns null for any name not in the map; a null name makes Hashtable.Contains throw
    /// ArgumentNullException.
    /// </summary>
    public static DisplayField DisplayFieldFromName(string fieldName) {
        if (ourInstrumentDisplayFieldsMap.Contains(fieldName)) {
            return (DisplayField)ourInstrumentDisplayFieldsMap[fieldName];
        }
        return null;
    }

    /// <summary>
    /// Does the same lookup as DisplayFieldFromName but returns only the wrapped RecordField, or
    /// null when the name is unknown.
    /// </summary>
    public static RecordField RecordFieldFromName(string fieldName) {
        RecordField result = null;
        if (ourInstrumentDisplayFieldsMap.Contains(fieldName)) {
            result = ((DisplayField)ourInstrumentDisplayFieldsMap[fieldName]).RecordField;
        }
        return result;
    }

    /// <summary>
    /// An exact, case-sensitive match on one of these four names gives LEFT; every other name,
    /// including names not in the map, gives RIGHT.
    /// </summary>
    public static EHorAlign GetFieldAlignment(DisplayField field) {
        if (field.Name == "Symbol" ||
            field.Name == "Strike" ||
            field.Name == "DTE" ||
            field.Name == "Exp") {
            return EHorAlign.LEFT;
        } else {
            return EHorAlign.RIGHT;
        }
    }

    /// <summary>
    /// Each Add uses the display name as its key, and Hashtable.Add throws on a duplicate key, so
    /// repeating a name here would make the static constructor fail.
    /// </summary>
    private static void BuildFieldLists() {
        ourInstrumentDisplayFieldsMap =
            new Hashtable();

        ourInstrumentDisplayFieldsMap.Add(
            "Ask",
            new DisplayField(
                "Ask",
                StandardRecordFields.ASK)); 
        ourInstrumentDisplayFieldsMap.Add(
            "AskSize",
            new DisplayField(
                "AskSize",
                "Ask Size",
                "Ask Size",
                StandardRecordFields.ASK_SIZE)); 
        ourInstrumentDisplayFieldsMap.Add(
            "Bid",
            new DisplayField(
                "Bid",
                StandardRecordFields.BID));
        ourInstrumentDisplayFieldsMap.Add(
            "BidSize",
            new DisplayField(
                "BidSize",
                "Bid Size",
                "Bid Size",
                StandardRecordFields.BID_SIZE)); 
        ourInstrumentDisplayFieldsMap.Add(
            "High",
            new DisplayField(
                "High",
                StandardRecordFields.HIGH));
        ourInstrumentDisplayFieldsMap.Add(
            "Last",
            new DisplayField(
                "Last",
                StandardRecordFields.LAST));
        ourInstrumentDisplayFieldsMap.Add(
            "Time",
            new DisplayField(
                "Time",
                "Last Time",
                StandardRecordFields.LAST_TIME));
        ourInstrumentDisplayFieldsMap.Add(
            "Low",
            new DisplayField(
                "Low",
                StandardRecordFields.LOW));
        ourInstrumentDisplayFieldsMap.Add(
            "Change",
            new DisplayField(
                "Change",
                StandardRecordFields.NET_CHANGE));
        ourInstrumentDisplayFieldsMap.Add(
            "%Change",
            new DisplayField(
                "%Change",
                StandardRecordFields.PERCENT_CHANGE));
        ourInstrumentDisplayFieldsMap.Add(
            "Symbol",
            new DisplayField(
                "Symbol",
                "Symbol",
                "Symbol Name",
                StandardRecordFields.SYMBOL));
        ourInstrumentDisplayFieldsMap.Add(
            "Volume",
            new DisplayField(
                "Volume",
                StandardRecordFields.VOLUME));
        ourInstrumentDisplayFieldsMap.Add(
            "VolumeAccum",
            new DisplayField(
                "VolumeAccum",
                StandardRecordFields.ACC_VOLUME));
        // Sized from Count after all the Adds, so the copy loop fills every slot exactly once.
        ourInstrumentDisplayFields = new DisplayField[
            ourInstrumentDisplayFieldsMap.Count];
        int idx = 0;
        foreach (DisplayField dfn in ourInstrumentDisplayFieldsMap.Values) {
            ourInstrumentDisplayFields[idx] = dfn;
            ++idx;
        }
    }
}
}
