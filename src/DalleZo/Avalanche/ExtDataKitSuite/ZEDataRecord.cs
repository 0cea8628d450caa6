/*
 * Keeps the current field values of one symbol as a reference-counted record, with its status
 * reporting whether data is still downloading or the symbol is unknown. The constructor checks the
 * symbol with the ZEDataRecordManager singleton and seeds two fixed fields. The first ReadField
 * asks the manager to fetch values, and values are stored through SetFields. ChangeMapping moves
 * stored values when a field mapping changes. Both SetFields and ChangeMapping notify subscribers
 * through FieldsChangedEvent, and disposal deregisters the record from the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using StatusSource = DalleZo.Avalanche.StatusSource;
using System.Threading;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ZEDataRecord : RefCountedStatusSource, Record
	{
		public SymbolName Symbol { get; set; }
        private bool isSymbolValid;
		private Dictionary<RecordField, object> myFieldValues { get; set; }
		/// <summary>
		/// The record starts in Connecting status and switches to Error only when the manager has
		/// no ZEDataSymbol for the symbol's value; such a record never requests values, so reads
		/// return only the predefined fields or undefined values.
		/// </summary>
		public ZEDataRecord(SymbolName symbol, bool isSnapshot = false)
            : base(StatusCode.Connecting , new SimpleStatusDescription("Downloading"))
		{
            Symbol = symbol;
            ZEDataSymbol zeSymbol=ZEDataRecordManager.Instance.GetZeSymbol(symbol.Value);
            isSymbolValid = (zeSymbol != null);
            if(!isSymbolValid)
            {
                SetStatus(StatusCode.Error, new SimpleStatusDescription("Error"));
            }
			myFieldValues = new Dictionary<RecordField, object>();
			SetPredefinedFields();
			IsSnapshot = isSnapshot;
		}

		/// <summary>
		/// Called from the constructor and again after each SetFields clear, so TYPE and
		/// IS_BIDASKLESSCURRENT are always present whatever the incoming data holds.
		/// </summary>
		private void SetPredefinedFields()
		{
			myFieldValues.Add(StandardRecordFields.TYPE, InstrumentType.EQUITY);
			myFieldValues.Add(StandardRecordFields.IS_BIDASKLESSCURRENT, true);
		}

		public RecordField[] GetFields()
		{
			return ZEDataRecordManager.Instance.GetRecordFieldsForZESymbol(Symbol.ToString()).ToArray();
		}

		/// <summary>
		/// The first read of a valid record triggers a single value request, later reads serve the
		/// cached dictionary, and a field not yet stored yields the undefined value of its field
		/// type instead of null.
		/// </summary>
		public object ReadField(RecordField field)
		{
            if (!myInitialized && isSymbolValid)
            {
                ZEDataRecordManager.Instance.RequestFieldValues(this);
                myInitialized = true;
            }
            object result;
            if (!myFieldValues.TryGetValue(field, out result))
				return Value.GetUndefinedFor(field.FieldType);
            return result;
		}

		FieldsChangedDelegate fieldsChangedHandlers;

		/// <summary>
		/// Lock-free subscribe and unsubscribe: each attempt builds a new combined delegate and
		/// publishes it with CompareExchange, retrying if another thread replaced the handler list
		/// in between.
		/// </summary>
		public event FieldsChangedDelegate FieldsChangedEvent
		{
			add
			{
				FieldsChangedDelegate currentValue = fieldsChangedHandlers;
				FieldsChangedDelegate initialValue;
				do
				{
					initialValue = currentValue;
					FieldsChangedDelegate curValue = (FieldsChangedDelegate)(Delegate.Combine(initialValue, value));
					currentValue = Interlocked.CompareExchange<FieldsChangedDelegate>(ref fieldsChangedHandlers, curValue, initialValue);
				}
				while(!ReferenceEquals(initialValue, currentValue));
			}
			remove
			{
				FieldsChangedDelegate currentValue = fieldsChangedHandlers;
				FieldsChangedDelegate initialValue;
				do
				{
					initialValue = currentValue;
					FieldsChangedDelegate curValue = (FieldsChangedDelegate)(Delegate.Remove(initialValue, value));
					currentValue = Interlocked.CompareExchange<FieldsChangedDelegate>(ref fieldsChangedHandlers, curValue, initialValue);
				} while(!ReferenceEquals(initialValue, currentValue));
			}
		}

		protected void OnFieldsChanged(Record record, RecordField[] fields)
		{
			if(fieldsChangedHandlers != null)
				fieldsChangedHandlers(record, fields);
		}

        private bool myInitialized;
		public bool Initialized
		{
			get { return myInitialized; }
		}

		public bool IsSnapshot { get; set; }

		public void Refresh()
		{
			ZEDataRecordManager.Instance.RequestFieldValues(this);
		}

		/// <summary>
		/// Each incoming field whose name equals a mapping's FSName is stored under the field the
		/// manager resolves for that mapping, and only the first such mapping applies. If two
		/// incoming fields resolve to the same field, the first value is kept. Fields without a
		/// mapping are stored under their own key, and values are converted from strings to the
		/// field type.
		/// </summary>
		public void SetFields(Dictionary<RecordField, object> fields, List<ZEObservationMapping> list)
		{
			myFieldValues.Clear();
			SetPredefinedFields();

			foreach (KeyValuePair<RecordField, object> pair in fields)
			{
				bool found = false;
				foreach (ZEObservationMapping map in list)
				{
					if (pair.Key.Name == map.Observation.FSName)
					{
						RecordField newField = ZEDataRecordManager.Instance.GetRecordField(map);
						if (!myFieldValues.ContainsKey(newField))
							myFieldValues.Add(newField, MiscHelper.ConvertZEStringToFieldType(pair.Value as string, newField.FieldType));
						found = true;
						break;
					}
				}

				if (!found)
					myFieldValues.Add(pair.Key, MiscHelper.ConvertZEStringToFieldType(pair.Value as string, pair.Key.FieldType));
			}

			OnFieldsChanged(this, myFieldValues.Keys.ToArray());
		}

		protected override void dispose()
		{
			ZEDataRecordManager.Instance.RemoveRecord(this);
		}

		/// <summary>
		/// Mappings are paired by Observation.Name, so a duplicate name in oldMapping makes
		/// ToDictionary throw. When a pair resolves to a different field instance, the old value is
		/// converted to the new field's type, the old field is dropped, and both fields are
		/// reported as changed. All other values are copied unchanged into a fresh dictionary that
		/// replaces the old one.
		/// </summary>
		public void ChangeMapping(List<ZEObservationMapping> newMapping, List<ZEObservationMapping> oldMapping)
		{
			Dictionary<string, ZEObservationMapping> dict = oldMapping.ToDictionary(m => m.Observation.Name);
			Dictionary<RecordField, object> newFields = new Dictionary<RecordField, object>();
			List<RecordField> badFields = new List<RecordField>();
			List<RecordField> changedFields = new List<RecordField>();
			foreach(ZEObservationMapping mapping in newMapping)
			{
				ZEObservationMapping oldMapping2;
				if(dict.TryGetValue(mapping.Observation.Name, out oldMapping2))
				{
					RecordField newField = ZEDataRecordManager.Instance.GetRecordField(mapping);
					RecordField oldField = ZEDataRecordManager.Instance.GetRecordField(oldMapping2);
					if(!ReferenceEquals(newField, oldField))
					{
						object value;
						if(myFieldValues.TryGetValue(oldField, out value))
						{
							badFields.Add(oldField);
							newFields.Add(newField, MiscHelper.ConvertFieldValue(value, newField.FieldType));

							if(!changedFields.Contains(oldField))
								changedFields.Add(oldField);
							if(!changedFields.Contains(newField))
								changedFields.Add(newField);
						}
					}
				}
			}

			// The newFields check keeps a moved value from being overwritten by a value already
			// stored under the same target field.
			foreach (KeyValuePair<RecordField, object> pair in myFieldValues)
				if (!newFields.ContainsKey(pair.Key) && !badFields.Contains(pair.Key))
					newFields.Add(pair.Key, pair.Value);

			myFieldValues = newFields;
			OnFieldsChanged(this, changedFields.ToArray());
		}
	}
}
