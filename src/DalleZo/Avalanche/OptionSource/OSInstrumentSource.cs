/*
 * Wraps an InstrumentSource built from a kit and pairs it with an OSOptions object, passing kit,
 * instrument and field lookups straight through. Setting OSOptions moves the Changed subscription
 * from the old options to the new ones and raises OSOptionsChanged, so listeners hear about both a
 * replaced options object and edits inside the current one. Workday checkers come from the kit
 * when it offers that facet; otherwise a standard working week is used. Record ids are a static
 * counter shared by all instances and advanced under a type-wide lock.
 */
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSource
{
    public class OSInstrumentSource : System.IDisposable
    {
        public OSInstrumentSource(DalleZo.Avalanche.KitSupport.Kit baseKit, OSOptions osOptions)
        {
            myInstrumentSource = new InstrumentSource(baseKit);
            this.OSOptions = osOptions;
        }

        public void Dispose()
        {
            if (myInstrumentSource != null)
            {
                myInstrumentSource.Dispose();
                myInstrumentSource = null;
            }

            // Clearing through the property unhooks the Changed handler from the old options and
            // raises OSOptionsChanged once more.
            this.OSOptions = null;
        }

        public DalleZo.Avalanche.KitSupport.Kit Kit
        {
            // After Dispose the wrapped source is null, so this and the lookups below can no
            // longer be used.
            get { return myInstrumentSource.Kit; }
        }

        public Instrument GetInstrument(string symbolName)
        {
            return myInstrumentSource.CreateInstrument(symbolName);
        }

        public RecordField GetField(string fldName)
        {
            return myInstrumentSource.GetField(fldName);
        }

        public IWorkdayChecker GetWorkdayChecker(string symbolName)
        {
            // Falls back to the default checker both when the kit lacks the facet and when its own
            // lookup throws, since the exception is swallowed.
            IWorkdayCheckerFacet wcf = Kit as IWorkdayCheckerFacet;
            if (wcf != null)
                try
                {
                    return wcf.GetWorkdayCheckerFor(new SymbolName(symbolName));
                }
                catch { }

            WorkdayCheckerImpl wdc = new WorkdayCheckerImpl();
            wdc.SetStandardWorkingWeekDays();
            return wdc;
        }

        public OSOptions OSOptions
        {
            get { return myOSOptions; }
            set
            {
                // Unhooking first stops the old options from still raising events through this
                // source; assigning the same object again unhooks and rehooks it, so it stays
                // subscribed once.
                if (myOSOptions != null)
                    myOSOptions.Changed -= new OSOptionsEventHandler(myOSOptions_Changed);
                myOSOptions = value;
                if (myOSOptions != null)
                    myOSOptions.Changed += new OSOptionsEventHandler(myOSOptions_Changed);
                // Fires even when the new value is null or unchanged, including from the
                // constructor, before any listener can be attached.
                fireOSOptionsChanged();
            }
        }

        public event OSInstrumentSourceEventHandler OSOptionsChanged;

        public static long GetNextRecordId()
        {
            // Returns the current value and then advances it, so the first call returns 1 unless
            // RegisterRecordId has moved the counter.
            lock (typeof(OSInstrumentSource))
                return ourNextRecordId++;
        }

        public static void RegisterRecordId(long recordId)
        {
            // Keeps the counter above every registered id so GetNextRecordId won't hand it out
            // again: registering 7 while the counter is 3 moves it to 8, registering 2 leaves it
            // at 3.
            lock (typeof(OSInstrumentSource))
                if (ourNextRecordId <= recordId)
                    ourNextRecordId = recordId + 1;
        }

        private void myOSOptions_Changed(OSOptions source)
        {
            fireOSOptionsChanged();
        }

        private void fireOSOptionsChanged()
        {
            // Raised with this source as the argument; nothing happens when there are no
            // subscribers.
            if (OSOptionsChanged != null)
                OSOptionsChanged(this);
        }

        private InstrumentSource myInstrumentSource;
        private OSOptions myOSOptions;

        private static long ourNextRecordId = 1;
    }
}
