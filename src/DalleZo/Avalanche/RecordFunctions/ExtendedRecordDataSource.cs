/*
 * Counterpart of the chart's extended data source for records. The generator is created with its
 * flag set to true, unlike the chart version, and RecordExpressionCreator compiles the plain
 * expression into an inner record source. GetRecord caches the record from that source and adds a
 * reference per call. Format and time zone are read from the inner source. InitializeDataSource
 * sets both the ergonomic name and the tool tip and first runs on GetErgonomicName. Dispose
 * releases the name, the record and the inner source.
 */
using System;
using System.Runtime.CompilerServices;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.ExtendedFunctionsCommon;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.RecordFunctions {
    /// <summary>
    /// Reimplementation of the data source class to support extended functions.
    /// </summary>
    [Serializable]
    public class ExtendedRecordDataSource : RefCountedImpl, RecordDataSource {
        private Kit myKit;
        private string myExpression;
        private string myDisplayName;
        private string[] myInputParameters;
        private RecordDataSource myDataSource;
        private Record myRecord;
        private SimpleErgonomicName myErgonomicName;
        /// <summary>
        /// Stays empty until the names are first built.
        /// </summary>
        private string myToolTipText = "";

        public ExtendedRecordDataSource(Kit kit, string name, string[] parameters) {
            myKit = kit;
            myDataSource = null;
            // Create the necessary ExtendedExpressionGenerator
            ExtendedExpressionGenerator eeg = new ExtendedExpressionGenerator(name, parameters, true);
            // And get access to the necessary information
            this.myExpression = eeg.Expression;
            // A null expression becomes "0", which is compiled as "=0".
            if (this.myExpression == null) this.myExpression = "0";
            this.myDisplayName = eeg.DisplayName;
            this.myInputParameters = eeg.InputParameters;
            // Create the data source based on the user supplied expression.
            myDataSource = RecordExpressionCreator.Create("=" + this.myExpression, myKit, false);
        }

        /// <summary>
        /// Returns null after dispose. Otherwise the first call caches the record, and each call
        /// adds a reference that the caller owns.
        /// </summary>
        public Record GetRecord() {
            if (myDataSource == null) return null;

            if (myRecord == null) myRecord = myDataSource.GetRecord();

            myRecord.IncrementRefCount();
            return myRecord;
        }

        public LiveFormatDef GetFormatDef() {
            return myDataSource.GetFormatDef();
        }

        public ErgonomicName GetErgonomicName() {
            if (myErgonomicName == null)
                this.InitializeDataSource();

            myErgonomicName.IncrementRefCount();
            return myErgonomicName;
        }

        public TimeZoneOffset GetTimeZoneOffset() {

            return myDataSource.GetTimeZoneOffset();
        }

        /// <summary>
        /// Empty before the first GetErgonomicName call, then the generated expression without
        /// braces.
        /// </summary>
        public string ToolTipText {
            get { return myToolTipText; }
        }

        /// <summary>
        /// Releases the name, the record and the inner source, nulling each one so a second run
        /// skips them.
        /// </summary>
        protected override void dispose() {
            if (myErgonomicName != null) {
                myErgonomicName.DecrementRefCount();
                myErgonomicName = null;
            }
            if (myRecord != null) {
                myRecord.DecrementRefCount();
                myRecord = null;
            }
            if (myDataSource != null) {
                myDataSource.DecrementRefCount();
                myDataSource = null;
            }
        }

        /// Adds ergonomic name and tool tip text
        private void InitializeDataSource() {
            // If not created yet, then make a new one.
            if (myErgonomicName == null)
                myErgonomicName = new SimpleErgonomicName("", "");
            // Sets names
            myErgonomicName.SetNames(this.myDisplayName + "(" + String.Join(", ", this.myInputParameters) + ")", "{" + myExpression + "}");
            // Sets the tool tip text
            SetToolTipText();
        }

        /// <summary>
        /// Rebuilds the names on the same SimpleErgonomicName and refreshes the tool tip from the
        /// expression.
        /// </summary>
        private void OnResolverSymbolsChanged() {
            InitializeDataSource();
        }

        private void SetToolTipText() {
            this.myToolTipText = myExpression;
        }
    }

}
