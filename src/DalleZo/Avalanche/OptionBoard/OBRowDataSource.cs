/*
 * Represents one option-board row that pairs a call and a put contract at a single strike and
 * exposes both to a grid as one data source. The constructor builds a SymbolDataSource for each
 * non-blank symbol, merges their statuses into a CompositeStatus and registers the row with the
 * parent. Initialize starts the feeds and subscribes to their field changes, which are re-raised
 * as DataChanged, while status changes of the composite are re-raised as StatusChangedEvent with
 * this row as sender. Field lookups choose the call or put side by whether the column name starts
 * with "Call" or "Put". Dispose unregisters the row and releases both sides.
 */
namespace DalleZo.Avalanche.OptionBoard
{
	using System;
	using DalleZo.Avalanche.RecordSuite;
    using DalleZo.Avalanche.Utility;
    using DalleZo.Utility;

    /// <summary>
    /// OB
    /// </summary>
    public class OBRowDataSource : IDataSource, IDisposable, StatusSource
	{
        /// <summary>
        /// The board that owns this row; the row adds itself in the constructor and removes itself
        /// in Dispose.
        /// </summary>
        private OBDataSource myParent;
        private double myStrike;
        /// <summary>
        /// Null when the call symbol was null or blank; members check for null before using it.
        /// </summary>
        private SymbolDataSource myCall;
        private SymbolDataSource myPut;
        /// <summary>
        /// Combines the status of whichever legs exist, so StatusCode and StatusDescription reflect
        /// both call and put.
        /// </summary>
        private CompositeStatus myStatus;
        /// <summary>
        /// Leg used for fields shared by both contracts (DTE, strike, expiration): the call when
        /// present, otherwise the put.
        /// </summary>
        private SymbolDataSource myGen;
        /// <summary>
        /// Backing delegate for StatusChangedEvent, invoked from OnStatusChanged.
        /// </summary>
        private StatusChanged statusChangedEvent;

		public OBRowDataSource(OBDataSource parent, string callSymbol, string putSymbol, double strikeValue)
		{
			myParent = parent;
            myStrike = strikeValue;
            // A symbol made only of whitespace counts as absent, so "  " creates no call leg.
            if ((callSymbol != null) && (callSymbol.Trim() != ""))
            {
                myCall = new SymbolDataSource(parent, callSymbol);
            }
            if ((putSymbol != null) && (putSymbol.Trim() != ""))
            {
                myPut = new SymbolDataSource(parent, putSymbol);
            }
            myStatus = new CompositeStatus();
            if (myCall != null) myStatus.Add(myCall);
            if (myPut != null) myStatus.Add(myPut);
            if (myCall != null) {
                myGen = myCall;
            } else {
                myGen = myPut;
            }
   			// Registration and the status hook come last, after both legs and the composite exist,
   			// so a status event arriving through OnStatusChanged finds the row fully built.
   			myParent.AddDataSource(this);
            myStatus.StatusChangedEvent += new StatusChanged(OnStatusChanged);
		}

		// returns true if ALL feeds were started successfully!!
        private bool myInitialized = false;

		/// <summary>
		/// A second call returns true without subscribing again, so OnFieldsChanged is never
		/// attached twice. Because &amp;= does not short-circuit, the put is still initialized and
		/// subscribed when the call fails, and myInitialized is set either way. With no legs the
		/// result is true.
		/// </summary>
		public bool Initialize()
		{
			if (myInitialized) 
			{
				return true;
			}
            bool res = true;
            if (myCall != null) 
			{
                res &= myCall.Initialize();
                myCall.FieldsChangedEvent += new SymbolFieldsChangedType(OnFieldsChanged);
			}
			if (myPut != null) 
			{
                res &= myPut.Initialize();
                myPut.FieldsChangedEvent += new SymbolFieldsChangedType(OnFieldsChanged);
			}
			myInitialized = true;
			return (res);
        }
       
        /// <summary>
        /// Does nothing unless Initialize ran. Removing a newly created delegate works because
        /// delegates to the same method and target compare equal; each handler is removed before
        /// its leg is deinitialized.
        /// </summary>
        public void Deinitialize()
		{
			if (!myInitialized) 
			{
				return;
			}
			if (myCall != null) 
			{
                myCall.FieldsChangedEvent -= new SymbolFieldsChangedType(OnFieldsChanged);
                myCall.Deinitialize();
			}
			if (myPut != null) 
			{
                myPut.FieldsChangedEvent -= new SymbolFieldsChangedType(OnFieldsChanged);
                myPut.Deinitialize();
			}
			myInitialized = false;
		}

		/// <summary>
		/// Does not call Deinitialize itself; it unhooks the status handler, unregisters from the
		/// parent, disposes the legs and clears them, after which prefixed lookups return empty or
		/// neutral values.
		/// </summary>
		public void Dispose()
		{
			myStatus.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
			myParent.RemoveDataSource(this);
            if (myCall != null) myCall.Dispose();
            if (myPut != null) myPut.Dispose();
            myCall = null;
            myPut = null;
        }

        public double StrikeValue
        {
            get { return myStrike; }
        }

		/// <summary>
		/// Shared fields DTE, STRIKE and EXPIRATION come from myGen whatever the column name; other
		/// fields route by prefix, so "CallBid" reads the call leg, while "PutBid" on a row without
		/// a put returns "". A null field returns "".
		/// </summary>
		public string GetFieldString(RecordField field, string fieldName) 
		{
            if (field != null) 
			{
                if (field.Equals(StandardRecordFields.DTE) ||
                        field.Equals(StandardRecordFields.STRIKE) ||
                        field.Equals(StandardRecordFields.EXPIRATION)) 
                {
                    return myGen.GetFieldString(field);
                }
                if (fieldName.StartsWith("Call") && myCall != null) 
				{
                    return myCall.GetFieldString(field);
                }
                if (fieldName.StartsWith("Put") && myPut != null) 
				{
                    return myPut.GetFieldString(field);
                }
				return "";
            }
            return "";
        }

        /// <summary>
        /// Unlike GetFieldString there is no shared-field case, so a name without a "Call" or "Put"
        /// prefix always yields "".
        /// </summary>
        public string GetFieldSuffix(RecordField field, string fieldName)
        {
            if (field != null)
            {
                if (fieldName.StartsWith("Call") && myCall != null)
                {
                    return myCall.GetFieldSuffix(field);
                }
                if (fieldName.StartsWith("Put") && myPut != null)
                {
                    return myPut.GetFieldSuffix(field);
                }
                return "";
            }
            return "";
        }

        /// <summary>
        /// With a prefix only that leg is consulted and "" is returned when it is absent; with
        /// neither prefix the call is preferred, then the put.
        /// </summary>
        public string GetSymbolName(string fieldName)
        {
            if (fieldName.StartsWith("Call"))
            {
                if (myCall != null)
                {
                    return myCall.SymbolName;
                }
                return "";
            }
            if (fieldName.StartsWith("Put"))
            {
                if (myPut != null)
                {
                    return myPut.SymbolName;
                }
                return "";
            }
            if (myCall != null) return myCall.SymbolName;
            if (myPut != null) return myPut.SymbolName;

            return "";
        }

        /// <summary>
        /// Chooses the RTD form when isRtdLink is true and the DDE form otherwise.
        /// </summary>
        public string GetLink(bool isRtdLink, RecordField field, string fieldName)
        {
            if (!isRtdLink)
            {
                return GetDDELink(field, fieldName);
            }
            return GetRtdLink(field, fieldName);
        }

        /// <summary>
        /// An empty symbol or a null field yields "". The stored name is decoded with
        /// SymbolNameEncoder first; analytics fields get a Black-Scholes link with NaN and null for
        /// the optional inputs, and other fields get a plain field link by field.RtdName.
        /// </summary>
        public string GetRtdLink(RecordField field, string fieldName)
        {
            string sym = GetSymbolName(fieldName);

            if ((sym == null) || (sym == "") || (field == null)) return "";

            sym = SymbolNameEncoder.Decode(sym);

            if (ValueLinkSource.IsAnalyticsRecordField(field))
            {
                return ValueLinkSource.GetRtdBlackScholesLinkString(sym, field.RtdName, false, Double.NaN, Double.NaN, null, null);
            }
            return ValueLinkSource.GetRtdFieldLinkString(sym, field.RtdName, false);
        }

        public string GetDDELink(RecordField field, string fieldName)
        {
            // Every DDE link is the prefix, an item and the closing quote.
            string prefix = "=FSDDE|Quote!'";
            string suffix = "'";

            // Compared by reference. The SYMBOL field yields the item sen:"<encoded symbol>";
            // other fields yield fld:"<symbol>".<field name>, so call symbol ABC with field Bid
            // gives =FSDDE|Quote!'fld:"ABC".Bid'. Only the sen form passes the symbol through
            // DDEItemEncoder.
            if (field == StandardRecordFields.SYMBOL)
            {
                string sym = GetSymbolName(fieldName);
                if ( sym != "")
                {
                    return prefix + "sen:\"" + DDEItemEncoder.Encode(sym) + "\"" + suffix;
                }
                return "";
            }
            if (fieldName.StartsWith("Call"))
            {
                if (myCall != null)
                {
                    return prefix + "fld:\"" + myCall.SymbolName + "\"." + field.Name + suffix;
                }
                return "";
            }
            if (fieldName.StartsWith("Put"))
            {
                if (myPut != null)
                {
                    return prefix + "fld:\"" + myPut.SymbolName + "\"." + field.Name + suffix;
                }
                return "";
            }
            // Without a prefix the call leg is preferred over the put, matching GetSymbolName.
            if (myCall != null)
            {
                return prefix + "fld:\"" + myCall.SymbolName + "\"." + field.Name + suffix;
            }
            if (myPut != null)
            {
                return prefix + "fld:\"" + myPut.SymbolName + "\"." + field.Name + suffix;
            }

            return "";

        }

        /// <summary>
        /// This and the following getters resolve the leg with GetFieldDirSource and return a
        /// neutral default (Zero, false or NoStatus) when no leg applies.
        /// </summary>
        public PriceDirection GetLastChange(string fieldName) 
		{
            SymbolDataSource obds = GetFieldDirSource(fieldName);
            if (obds == null) return PriceDirection.Zero;
            return obds.LastChange;
        }

        public PriceDirection GetNetChange(string fieldName)
        {
            SymbolDataSource obds = GetFieldDirSource(fieldName);
            if (obds == null) return PriceDirection.Zero;
            return obds.NetChange;
        }

        public bool GetFlashing(string fieldName)
        {
            SymbolDataSource obds = GetFieldDirSource(fieldName);
            if (obds == null) return false;
            return obds.Flashing;
        }

        public bool GetIsNewHigh(string fieldName)
        {
            SymbolDataSource obds = GetFieldDirSource(fieldName);
            if (obds == null) return false;
            return obds.IsNewHigh;
        }
        public bool GetIsNewLow(string fieldName)
        {
            SymbolDataSource obds = GetFieldDirSource(fieldName);
            if (obds == null) return false;
            return obds.IsNewLow;
        }

        public bool GetIsLessRecentBidAsk(string fieldName)
        {
            SymbolDataSource obds = GetFieldDirSource(fieldName);
            if (obds == null) return false;
            return obds.IsLessRecentBidAsk;
        }

        public PriceDirection GetNewHLDirection(string fieldName) 
		{
            SymbolDataSource obds = GetFieldDirSource(fieldName);
            if (obds == null) return PriceDirection.Zero;
            return obds.NewHLDirection;
        }

        public StatusCode GetFieldStatusCode(string fieldName)
        {
            SymbolDataSource obds = GetFieldDirSource(fieldName);
            if (obds == null) return StatusCode.NoStatus;
            return obds.StatusCode;
        }

        /// <summary>
        /// Unlike GetSymbolName there is no fallback: a name without a "Call" or "Put" prefix
        /// yields null, so shared columns always show neutral indicators. A prefix whose leg is
        /// absent also yields null.
        /// </summary>
        private SymbolDataSource GetFieldDirSource(string fieldName)
        {
            if (fieldName.StartsWith("Call"))
            {
                return myCall;
            }
            if (fieldName.StartsWith("Put"))
            {
                return myPut;
            }
            return null;
        }
        
        #region StatusSource Members

        /// <summary>
        /// Taken from the composite, so it reflects every leg added in the constructor.
        /// </summary>
        public StatusDescription StatusDescription
        {
            get
            {
                return myStatus.StatusDescription;
            }
        }

        /// <summary>
        /// Handlers are stored in statusChangedEvent instead of being attached to myStatus, so
        /// subscribers receive this row rather than the composite as sender.
        /// </summary>
        public event StatusChanged StatusChangedEvent
        {
            add
            {
                statusChangedEvent += value;
            }
            remove
            {
                statusChangedEvent -= value;
            }
        }

        public StatusCode StatusCode
        {
            get
            {
                return myStatus.StatusCode;
            }
        }

        #endregion

        RowDataChangedType rowDataChanged;
        /// <summary>
        /// Raised by OnFieldsChanged when either leg reports changed fields, which happens only
        /// between Initialize and Deinitialize.
        /// </summary>
        public event RowDataChangedType DataChanged
        {
            add
            {
                rowDataChanged += value;
            }
            remove
            {
                rowDataChanged -= value;
            }
        }

        /// <summary>
        /// The composite passed in is ignored and this row is sent instead.
        /// </summary>
        private void OnStatusChanged(StatusSource source)
        {
            if (statusChangedEvent != null)
            {
                statusChangedEvent(this);
            }
        }

        /// <summary>
        /// The reporting leg is dropped, so listeners learn only that some field of the row changed
        /// and must query it again.
        /// </summary>
        void OnFieldsChanged(SymbolDataSource dataSource)
        {
            if (rowDataChanged != null) rowDataChanged(this);
        }

	}

}
