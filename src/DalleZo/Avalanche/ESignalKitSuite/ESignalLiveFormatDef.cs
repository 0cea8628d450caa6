/*
 * Turns a format description string and a minimum price increment into a FormatDefinition for one
 * record, and keeps it current. Most descriptions map straight to a definition. The base-code
 * families (32NDS, IBASE, STOCK, FLBASE, FLBASEBB, NOTEFUT) read the record's BASECODE field, so
 * they need a snapshot. When one of them is chosen, the object switches on myListenToRecordStatus.
 * Until the record reports Ok it uses the default two-decimal definition and stays Refreshing.
 * Record status, field and inner-record events then rebuild the definition and raise
 * FormatDefChanged.
 */
using System;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.SnapshotSupport;
using DalleZo.Avalanche.RecordSuite;
using System.Diagnostics;

namespace DalleZo.Avalanche.ESignalKitSuite {
    /// <summary>
    /// LiveFormatDef for ESignalKit.
    /// </summary>
    internal class ESignalLiveFormatDef : RefCountedStatusSource, LiveFormatDef {

        /// <summary>
        /// Initializes a new instance of the ESignalLiveFormatDef class.
        /// </summary>
        internal ESignalLiveFormatDef(RecordSnapshotProxy record, string formatDesc, double minInc) :
            base(StatusCode.Refreshing, new SimpleStatusDescription("Downloading")) {

            // An empty description is treated as FL2; a null one throws here on Length.
            if (formatDesc.Length == 0) {
                formatDesc = "FL2";
            }
            this.myFormatDesc = formatDesc;
            this.myRecord = record;
            this.myMinInc = minInc;

            // force it to issue data requests, even if the symbol is invalid (not official)
            this.myRecord.ReadField(StandardRecordFields.LAST);

            this.myRecord.StatusChangedEvent += new StatusChanged(this.OnRecordStatusChanged);
            this.myRecord.FieldsChangedEvent += new FieldsChangedDelegate(this.OnRecordFieldsChanged);
            this.myRecord.InnerRecordInitialized += new EventHandler(this.OnInnerRecordInitialized);
            this.myRecord.InnerRecordDeinitializing += new EventHandler(this.OnInnerRecordDeinitializing);

            // The flag must be false before the call below, because
            // CreateFormatDefinitionForFormatDesc sets it for any base-code description it
            // reaches.
            this.myListenToRecordStatus = false; // this becomes true in cases of static formats
            this.myFormatDef = this.CreateFormatDefinitionForFormatDesc(this.myFormatDesc, this.myMinInc);
            // For a base-code format whose record is not yet Ok, the status stays Refreshing
            // ("Downloading") and is set later by OnRecordStatusChanged.
            if (!myListenToRecordStatus || this.myRecord.StatusCode == StatusCode.Ok) {
                // We don't want to set our status if we are falling through to the generic route because the
                // record hasn't gotten a snapshot yet (it could be Error).
                this.SetStatus(StatusCode.Ok, new SimpleStatusDescription("Ok"));
            }
        }

        public FormatDefinition FormatDef {
            get {
                return this.myFormatDef;
            }
        }

        public bool IsSnapshot {
            get {
                return this.myRecord.IsSnapshot;
            }
            set {
                this.myRecord.IsSnapshot = value;
            }
        }

        public void Refresh() {
            this.myRecord.Refresh();
        }

        /// <summary>
        /// Clearing myRecord after releasing it makes a later dispose skip the unsubscribe and
        /// release.
        /// </summary>
        protected override void dispose() {
            this.myFormatDef = null;
            if (this.myRecord != null) {
                this.myRecord.StatusChangedEvent -= new StatusChanged(this.OnRecordStatusChanged);
                this.myRecord.FieldsChangedEvent -= new FieldsChangedDelegate(this.OnRecordFieldsChanged);
                this.myRecord.InnerRecordInitialized -= new EventHandler(this.OnInnerRecordInitialized);
                this.myRecord.InnerRecordDeinitializing -= new EventHandler(this.OnInnerRecordDeinitializing);
                this.myRecord.DecrementRefCount();
                this.myRecord = null;
            }
        }

        // PRIVATE INTERFACE...
        //---------------------

        private Record InnerRecord {
            get {
                return this.myRecord.InnerRecord;
            }
        }
        
        // We need to propagate our status from the underlying record
        //------------------------------------------------------------
        private void OnRecordStatusChanged(StatusSource src) {
            // Only base-code formats react. A fixed format such as FL2 was finished in the
            // constructor and ignores these events.
            if (this.myListenToRecordStatus) {
                RecordSnapshotProxy rec = this.myRecord;
                if (rec != null) {
                    // The definition is rebuilt only when the record is Ok, because only then can
                    // BASECODE be read. For example, STOCK first gives the default and is then
                    // rebuilt from the base code.
                    if (rec.StatusCode == StatusCode.Ok) {
                        this.myFormatDef = this.CreateFormatDefinitionForFormatDesc(this.myFormatDesc, this.myMinInc);
                        this.OnFormatDefChanged();
                    }
                    // Any non-Refreshing record status, including an error, leaves this object Ok,
                    // so its status is not copied from the record.
                    if (this.myRecord.StatusCode != StatusCode.Refreshing) {
                        this.SetStatus(StatusCode.Ok, new SimpleStatusDescription("Ok"));
                    }
                } else {
                    System.Diagnostics.Debug.WriteLine("*** myRecord is NULL ***");
                    this.SetStatus(StatusCode.Ok, new SimpleStatusDescription("Ok"));
                }
            }
        }

        // We need to update our status (eg., from Refreshing to Ok) if the underlying
        // record fires a fields changed event.
        //------
        private void OnRecordFieldsChanged(Record record, RecordField[] changedFields) {
            // The handler is passed this object, since OnRecordStatusChanged reads the record's
            // status itself and ignores its argument.
            this.OnRecordStatusChanged(this);
        }

        private void OnInnerRecordInitialized(object source, EventArgs e) {
            // A new inner record goes through the same path, so the definition is rebuilt from the
            // new record's base code once it is Ok.
            this.OnRecordStatusChanged(this);
        }

        private void OnInnerRecordDeinitializing(object source, EventArgs e) {
        }

        private void OnFormatDefChanged() {
            this.FormatDefChanged?.Invoke(this);
        }

        private FormatDefinition CreateFormatDefinitionForFormatDesc(string formatDesc, double minInc) {
            // I0 is tested here, outside the loop, so a loop pass that resolves to I0 needs the
            // extra check at the end of the loop body.
            if (formatDesc == "I0") {
                // int fields fall through cracks if we don't special case
                return FormatDefinition.Create(0, 1, 1, (int)minInc);
            }

            while (true) { // base-code driven descriptions are resolved to a concrete one and re-evaluated
                if (formatDesc == "FL0") {
                    return FormatDefinition.Create(0, 1, 1, (int)minInc);
                } else if (formatDesc == "I1") {
                    return FormatDefinition.Create(1, 1, 1, (int)(minInc * 10));
                } else if (formatDesc == "I2") {
                    return FormatDefinition.Create(2, 1, 1, (int)(minInc * 100));
                } else if (formatDesc == "I3") {
                    return FormatDefinition.Create(3, 1, 1, (int)(minInc * 1000));
                } else if (formatDesc == "I4") {
                    return FormatDefinition.Create(4, 1, 1, (int)(minInc * 10000));
                } else if (formatDesc == "I5") {
                    return FormatDefinition.Create(5, 1, 1, (int)(minInc * 100000));
                } else if (formatDesc == "I6") {
                    return FormatDefinition.Create(6, 1, 1, (int)(minInc * 1000000));
                } else if (formatDesc == "I7") {
                    return FormatDefinition.Create(7, 1, 1, (int)(minInc * 10000000));
                } else if (formatDesc == "I8") {
                    return FormatDefinition.Create(8, 1, 1, (int)(minInc * 100000000));
                } else if (formatDesc == "I9") {
                    return FormatDefinition.Create(9, 1, 1, (int)(minInc * 1000000000));
                } else if (formatDesc == "FL1") {
                    // FL1 to FL3 pass an extra true argument that FL4 to FL9 do not.
                    return FormatDefinition.Create(1, 1, 1, (int)(minInc), true);
                } else if (formatDesc == "FL2") {
                    return FormatDefinition.Create(2, 1, 1, (int)(minInc), true);
                } else if (formatDesc == "FL3") {
                    return FormatDefinition.Create(3, 1, 1, (int)(minInc), true);
                } else if (formatDesc == "FL4") {
                    return FormatDefinition.Create(4, 1, 1, (int)(minInc));
                } else if (formatDesc == "FL5") {
                    return FormatDefinition.Create(5, 1, 1, (int)(minInc));
                } else if (formatDesc == "FL6") {
                    return FormatDefinition.Create(6, 1, 1, (int)(minInc));
                } else if (formatDesc == "FL7") {
                    return FormatDefinition.Create(7, 1, 1, (int)(minInc));
                } else if (formatDesc == "FL8") {
                    return FormatDefinition.Create(8, 1, 1, (int)(minInc));
                } else if (formatDesc == "FL9") {
                    return FormatDefinition.Create(9, 1, 1, (int)(minInc));
                } else if (formatDesc == "GRAIN") {
                    // GRAIN scales the increment by 8, so a minInc of 0.125 gives 1.
                    return FormatDefinition.Create(1, 8, 1, (int)(minInc * 8));
                } else if (formatDesc == "32NDS") {
                    // The flag is set before the status test, so the record's later status events
                    // rebuild this definition even when this pass breaks to the default.
                    myListenToRecordStatus = true;
                    if (myRecord.StatusCode != StatusCode.Ok) {
                        break;
                    }
                    // basecode will be null if we don't have a snapshot
                    string basecode = (string)this.myRecord.ReadField(StandardRecordFields.BASECODE);
                    // Only a base code of "l" or "L" picks the 64 variant. Any other code,
                    // including null, gives 32: minInc 0.03125 gives 1.
                    if (basecode != "l" && basecode != "L") {
                        return FormatDefinition.Create(1, 32, 1, (int)(minInc * 32));
                    }
                    return FormatDefinition.Create(1, 64, 1, (int)(minInc * 64));
                } else if (formatDesc != "FLBASE" && formatDesc != "FLBASEBB") {
                    if (formatDesc == "IBASE") {
                        myListenToRecordStatus = true;
                        if (myRecord.StatusCode != StatusCode.Ok) {
                            break;
                        }
                        // basecode will be null if we don't have a snapshot
                        string basecode = (string)this.myRecord.ReadField(StandardRecordFields.BASECODE);
                        if (basecode == "i") {
                            formatDesc = "I1";
                        } else if (basecode == "m") {
                            formatDesc = "I2";
                        } else if (basecode == "n") {
                            formatDesc = "I3";
                        } else if (basecode == "o") {
                            formatDesc = "I4";
                        } else if (basecode == "p") {
                            formatDesc = "I5";
                        } else if (basecode == "w") {
                            formatDesc = "I6";
                        } else if (basecode == "x") {
                            formatDesc = "I7";
                        } else if (basecode == "y") {
                            formatDesc = "I8";
                        } else if (basecode == "z") {
                            formatDesc = "I9";
                        } else if ("abcdeABCDEIMNOPWXYZ".IndexOf(basecode) >= 0) {
                            formatDesc = "I0";
                        } else {
                            break;
                        }
                    } else if (formatDesc == "FRACTION") {
                        return FormatDefinition.Create(3, 1, 1, (int)(minInc * 1000));
                    } else if (formatDesc == "STOCKOPTION") {
                        // STOCKOPTION resolves on the next pass as FRACTION: three decimals with
                        // minInc scaled by 1000.
                        formatDesc = "FRACTION";
                    } else if (formatDesc == "STOCK") {
                        myListenToRecordStatus = true;
                        if (myRecord.StatusCode != StatusCode.Ok) {
                            break;
                        }
                        // basecode will be null if we don't have a snapshot
                        string basecode = (string)this.myRecord.ReadField(StandardRecordFields.BASECODE);
                        // A listed base code sends STOCK through FLBASE on the next pass, so the
                        // base code is read again there. Any other code uses FRACTION.
                        if ("abcdeimnopwxyzABCDEIMNOPWXYZ".IndexOf(basecode) >= 0) {
                            formatDesc = "FLBASE";
                        } else {
                            formatDesc = "FRACTION";
                        }
                    } else if (formatDesc == "TBILL") {
                        return FormatDefinition.Create(3, 1, 1, (int)(minInc * 1000));
                    } else if (formatDesc == "TNOTE") {
                        // TNOTE scales minInc by 32 * 8, so 1/256 gives 1.
                        return FormatDefinition.Create(1, 32, 8, (int)(32 * 8 * minInc), false, true);
                    } else if (formatDesc == "NOTEFUT") {
                        this.myListenToRecordStatus = true;
                        if (myRecord.StatusCode != StatusCode.Ok) {
                            break;
                        }
                        string baseCode = (string)this.myRecord.ReadField(StandardRecordFields.BASECODE);
                        // Base codes S, q, U and V return their own definitions. Any other code is
                        // rewritten to 32NDS, which reads BASECODE again on the next pass.
                        if (baseCode == "S") {
                            return FormatDefinition.Create(1, 32, 10, (int)(320 * minInc));
                        } else if (baseCode == "q" || baseCode == "U") {
                            return FormatDefinition.Create(PriceFormatType.Integer, 1, 32, 10, (int)(128 * minInc));
                        } else if (baseCode == "V") {
                            return FormatDefinition.Create(1, 64, 10, (int)(640 * minInc));
                        }
                        formatDesc = "32NDS";
                    } else {
                        // An unrecognised description breaks out and gets the default definition.
                        break;
                    }
                } else {
                    myListenToRecordStatus = true;
                    if (myRecord.StatusCode != StatusCode.Ok) {
                        break;
                    }
                    // basecode will be null if we don't have a snapshot
                    string basecode = (string)this.myRecord.ReadField(StandardRecordFields.BASECODE);
                    // FLBASE and FLBASEBB map the base code to a fixed FL code for the next pass.
                    // An unlisted code breaks to the default.
                    if (basecode == "i") {
                        formatDesc = "FL1";
                    } else if (basecode == "m") {
                        formatDesc = "FL2";
                    } else if (basecode == "n") {
                        formatDesc = "FL3";
                    } else if (basecode == "o") {
                        formatDesc = "FL4";
                    } else if (basecode == "p") {
                        formatDesc = "FL5";
                    } else if (basecode == "w") {
                        formatDesc = "FL6";
                    } else if (basecode == "x") {
                        formatDesc = "FL7";
                    } else if (basecode == "y") {
                        formatDesc = "FL8";
                    } else if (basecode == "z") {
                        formatDesc = "FL9";
                    } else if ("abcdeABCDEIMNOPWXYZ".IndexOf(basecode) >= 0) {
                        formatDesc = "FL0";
                    } else {
                        break;
                    }
                }
                // This catches an I0 produced by the IBASE branch, which the check before the loop
                // cannot see.
                if (formatDesc == "I0"){
                  return FormatDefinition.Create(0, 1, 1, (int)minInc);
                }
            }

            // Right now we're defaulting to FL2 format
            return FormatDefinition.Create(2, 1, 1, (int)(minInc * 100));
        }

        public event FormatDefChanged FormatDefChanged;

        private string myFormatDesc;
        private bool myListenToRecordStatus;

        private FormatDefinition myFormatDef;

        private RecordSnapshotProxy myRecord;

        private double myMinInc;
    }
}
