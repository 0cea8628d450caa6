/*
 * Holds the put, call and underlyer instruments of one option entry, ordered by Key. Instruments
 * can be created later from stored symbols. FlashQuotesInstrumentComparer orders grid rows by
 * comparing their instruments column by column.
 */
using System;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.RecordSuite;


namespace DalleZo.Avalanche.FlashQuotes
{
    public class OptionInstrumentPair : IComparable
    {
        public ulong   Key;
        public Instrument      Put;
        public Instrument      Call;
        public Instrument      Underlyer;
        public int    InfoStrike;
        public int    InfoYear;
        public int    InfoMonth;
        
        // For use when VAL instruments and search symbols are changed
        internal string PutSymbol;
        internal string CallSymbol;
        internal string UnderlyerSymbol;
        
        public OptionInstrumentPair(ulong key)
        {
            Key = key;
        }
        
        /// <summary>
        /// Objects that are not OptionInstrumentPair, including null, compare as smaller, so this
        /// pair sorts after them.
        /// </summary>
        public int CompareTo(object obj)
        {
            OptionInstrumentPair other = obj as OptionInstrumentPair;
            if (other == null)
                return 1;
            
            return Key.CompareTo(other.Key);
        }
        
        /// <summary>
        /// Returns Put when it is set, and Call otherwise, which may also be null.
        /// </summary>
        public Instrument PutOrCall
        {
            get 
            {
                if (Put == null)
                    return Call;
                else
                    return Put;
            }
        }
        
        /// <summary>
        /// Creates instruments only when UnderlyerSymbol is set and none of the three instruments
        /// exist yet. Each non-null symbol is then added to the set. For example, a set
        /// UnderlyerSymbol with Call already present returns false and adds nothing.
        /// </summary>
        internal bool CreateInstruments(InstrumentSet instrumentSet)
        {
            bool hasSymbols = 
                    (UnderlyerSymbol != null) && 
                    (Underlyer == null) && (Call == null) && (Put == null);
            bool hasInstrs = (Underlyer != null) || (Call != null) || (Put != null);
            bool result = (hasSymbols && !hasInstrs);
            if (result)
            {
                if (UnderlyerSymbol != null)
                {
                    Underlyer = instrumentSet.Add(UnderlyerSymbol);
                    ForceSubscription(Underlyer);
                }
                if (CallSymbol != null)
                {
                    Call = instrumentSet.Add(CallSymbol);
                    ForceSubscription(Call);
                }
                if (PutSymbol != null)
                {
                    Put = instrumentSet.Add(PutSymbol);
                    ForceSubscription(Put);
                }
            }
            return result;
        }
        
        /// <summary>
        /// The ASK value that is read is discarded; only the read on the instrument is performed
        /// here.
        /// </summary>
        private void ForceSubscription(Instrument instrument)
        {
            instrument.ReadFieldValue(StandardRecordFields.ASK);
        }
    }   
    
    
    //+------------------------------------------------------------------+
    //|                  FlashQuotesInstrumentComparer
    //|
    public class FlashQuotesInstrumentComparer : System.Collections.IComparer
    {
        private SFColumn[] myCols;
        
        public FlashQuotesInstrumentComparer(params SFColumn[] cols)
        {
            myCols = cols;
        }
        
        /// <summary>
        /// Rows without an IFlashQuotesInstrument sort first. Columns are then compared in order
        /// until one differs, and a null value sorts before a non-null one. For example, with
        /// columns A and B, equal A values and B values 3 and 5 give a negative result. Any
        /// exception makes the rows compare as equal.
        /// </summary>
        public int Compare(object x, object y)
        {
            try
            {
                GridRowHeader h = x as GridRowHeader;
                GridRowHeader j = y as GridRowHeader;
                
                IFlashQuotesInstrument a = h.ExtId as IFlashQuotesInstrument;
                IFlashQuotesInstrument b = j.ExtId as IFlashQuotesInstrument;
                
                if ((a == null) && (b == null))
                    return 0;
                
                if (a == null)
                    return -1;
                
                if (b == null)
                    return 1;
                
                foreach (SFColumn col in myCols)
                {
                    IComparable c = a.GetComparableValue(col);
                    IComparable d = b.GetComparableValue(col);
                    int result;
                    
                    if ( (c == null) && (d == null) )
                        result = 0;
                    else if (c == null)
                        result = -1;
                    else if (d == null)
                        result = 1;
                    else
                        result = c.CompareTo(d);
                    
                    if (result != 0)
                        return result;
                }
            }
            catch
            {
            }
            
            return 0;
        }
    }
}
