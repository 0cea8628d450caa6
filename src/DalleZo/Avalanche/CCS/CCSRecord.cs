/*
 * Holds the latest values of one symbol's CCS fields and tracks its refresh state for the manager.
 * Each record belongs to a parent CCSDataset, and CCSManager reads SymbolName, LastupdateTime and
 * Parent to build queries. New values arrive through UpdateFieldValues, which stores the changed
 * ones, sets the status to Ok and raises FieldsChangedEvent. Disposal is reported back to the
 * parent dataset.
 */
using System;
using System.Collections;

using DalleZo.Utility;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.CCS
{
	/// <summary>
	/// Implements the Record interface for CCS data and communications.
	/// </summary>
	public class CCSRecord : RefCountedStatusSource, Record
	{
		private CCSDataset myParent;
		private string mySymbolName;
		private string myExt;
		/// <summary>
		/// Null on creation; CCSManager sends a full query for a batch whose first record has it
		/// null and a delta query otherwise, and its error path fills it in.
		/// </summary>
		private string myLastUpdateTime;
		/// <summary>
		/// Starts at DateTime.MinValue, the earliest possible time.
		/// </summary>
		private DateTime myNextUpdateTime;
		private readonly RecordField[] myFields;
		private bool myUpdating;
		/// <summary>
		/// Keyed by RecordField; every field passed to the constructor gets a null entry, so
		/// HandlesField is true for exactly those fields and ReadField returns null until a value
		/// arrives, and for unknown fields.
		/// </summary>
		private Hashtable myValues = new Hashtable();

		/// <summary>
		/// Starts in Downloading status until the first UpdateFieldValues call switches it to Ok.
		/// </summary>
		internal CCSRecord(CCSDataset parent, string symbolName, string ext, RecordField[] fields)
			: base(StatusCode.Downloading, new SimpleStatusDescription("Downloading"))
		{
			myParent = parent;
			mySymbolName = symbolName;
			myExt = ext;
			myLastUpdateTime = null;
			myNextUpdateTime = DateTime.MinValue;
			myFields = fields;

			foreach (RecordField vField in fields)
			{
				myValues[vField] = null;
			}
		}

		#region Properties
		public string SymbolName
		{
			get
			{
				return mySymbolName;
			}
		}

		internal string Ext
		{
			get
			{
				return myExt;
			}
		}

		internal string LastupdateTime
		{
			get
			{
				return myLastUpdateTime;
			}
			set
			{
				myLastUpdateTime = value;
			}
		}

		internal DateTime NextUpdateTime
		{
			get
			{
				return myNextUpdateTime;
			}
			set
			{
				myNextUpdateTime = value;
			}
		}
		/// <summary>
		/// Internal use, used by the CCSManager.  Indicates if this record is currently part of a CCS update request.
		/// When set and the CCS update response comes in, Initilized is set and this record will no longer be part of the update
		/// request list.
		/// </summary>
		public bool IsUpdating
		{
			get
			{
				return myUpdating;
			}
			set
			{
				myUpdating = value;
			}
		}
		#endregion

		/// <summary>
		/// Return the fields handled by this record.
		/// </summary>
		/// <returns></returns>
		public RecordField[] GetFields()
		{
			return myFields;
		}

		/// <summary>
		/// Get this requested field value.
		/// </summary>
		/// <param name="field"></param>
		/// <returns></returns>
		public object ReadField(RecordField field)
		{
			return myValues[field];
		}

		internal CCSDataset Parent
		{
			get
			{
				return myParent;
			}
		}

		/// <summary>
		/// Fields have changed event.
		/// </summary>
		public event FieldsChangedDelegate FieldsChangedEvent;

		/// <summary>
		/// Is this record considered ready to fire Events.
		/// </summary>
		public bool Initialized { get { return true; } }

		/// <summary>
		/// Set true is this is a snapshot of the record.. typically for history download.
		/// </summary>
		public bool IsSnapshot { get { return false; } set { } }

		/// <summary>
		/// Called by FSALA environment in the previous system, no actual use or import in the FSML environment.
		/// </summary>
		public void Refresh() { }

		/// <summary>
		/// Record handler for the Dispose() method.
		/// </summary>
		protected override void dispose()
		{
			// Notifies the parent dataset through OnRecordDisposed.
			myParent.OnRecordDisposed(this);
		}

		/// <summary>
		/// Query if this record handles the specified field.
		/// </summary>
		/// <param name="field"></param>
		/// <returns></returns>
		public bool HandlesField(RecordField field)
		{
			return myValues.ContainsKey(field);
		}

		/// <summary>
		/// Given a CCS XML field/value collection associated with this record, update any field/value data.
		/// This will cause the FieldsChangedEvent to fire for any fields that have changed.
		/// </summary>
		/// <param name="fieldsvalues"></param>
		internal void UpdateFieldValues(Hashtable fieldsvalues)
		{
			// Fields missing from fieldsvalues keep their old value; a field counts as changed
			// only when the stored object differs from the incoming one.
			ArrayList vChangedFields = new ArrayList();
			for (int vIdx = 0; vIdx < myFields.Length; vIdx++)
			{
				// it might not, if we ask for alot of volume fields but the exchange doesn't support it.
				if (fieldsvalues.ContainsKey(myFields[vIdx]))
				{
					if (myValues[myFields[vIdx]] != fieldsvalues[myFields[vIdx]])
					{
						myValues[myFields[vIdx]] = fieldsvalues[myFields[vIdx]];
						vChangedFields.Add(myFields[vIdx]);
					}
				}
			}
			// The status turns Ok on any call, even one that changed no values.
			if (this.StatusCode != StatusCode.Ok)
			{
				SetStatus(StatusCode.Ok, new SimpleStatusDescription("Ok"));
			}
			// The event carries only the changed fields, and is skipped when none changed or
			// nobody subscribed.
			if (vChangedFields.Count > 0 && FieldsChangedEvent != null)
			{
				FieldsChangedEvent(this, (RecordField[])vChangedFields.ToArray(typeof(RecordField)));
			}
		}
	}
}
