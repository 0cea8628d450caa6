/*
 * Supplies the Detailed Quotes display with its fields and with live data for one symbol. Fields
 * are kept in two maps, one by display index and one by record field, and every add or remove
 * updates both. Setting CurrentSymbol replaces the subscribed symbol package and relays its
 * record, status, name and time series events as this object's own events. Every DataChangedEvent
 * also makes each field re-read its value, through a handler registered in the constructor. The
 * field list can come from a template, from an instrument type, or from a stream written by
 * Serialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DalleZo.Avalanche;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using System.Runtime.Serialization;
using System.IO;
using System.Threading;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.RecordFunctions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using System.Drawing.Design;


namespace DetailedQuotes
{
	public class DetailedQuotesDataSource : IDisposable, DomObject
	{
		/// <summary>
		/// Maps display index to field. Each field here also appears in detailFieldsRecord, keyed
		/// by its RecordField.
		/// </summary>
		private Dictionary<int, DetailedQuotesField> detailFieldsIndexed = new Dictionary<int, DetailedQuotesField>();
		/// <summary>
		/// Reverse map that routes record change notifications to the matching field; it holds at
		/// most one field per RecordField.
		/// </summary>
		private Dictionary<DalleZo.Avalanche.RecordSuite.RecordField, DetailedQuotesField> detailFieldsRecord = new Dictionary<DalleZo.Avalanche.RecordSuite.RecordField, DetailedQuotesField>();
		private string myExpressionError = "";

		private ArrayList myUndoRefCounts = new ArrayList();

		private PredefinedInstrumentTypeField myPredefinedInstrumentTypeField;
		private bool myShowExpandedSymbolNames = new bool();
		private DalleZo.Avalanche.InstrumentSuite.InstrumentSource myInstrumentSource;
		private string currentSymbol;
		private DataChanged myDataChangedEvent;
		private int myExpressionErrorColumn;
		private DalleZo.Avalanche.KitSupport.Kit myKit;
		private DalleZo.Avalanche.Expressions.FunctionCollection myFunctionCollection;
		public DetailedQuotesDataSource(DalleZo.Avalanche.KitSupport.Kit kit)
		{
			// Daily aggregation is set before any symbol exists, because CurrentSymbol passes
			// these properties to each package it creates.
			this.TimeSeriesProperties = new SimpleTimeSeriesProperties(DalleZo.Avalanche.TimeSeriesSuite.Aggregation.Daily);


			myKit = kit;
			myFunctionCollection = DalleZo.Avalanche.RecordFunctions.RecordExpressionCreator.GetRecordExpressionFunctions(myKit);
			myInstrumentSource = new DalleZo.Avalanche.InstrumentSuite.InstrumentSource(kit);


			// This handler is registered first, and a multicast delegate calls its targets in the
			// order they were combined. So on every data change event each field's cached value is
			// refreshed before handlers added later run.
			this.DataChangedEvent += new DataChanged(DetailQuoteDataSource_DataChangedEvent);
			this.SetFields(DetailedQuotesTemplate.InstrumentFields.Default);
		}

		public PredefinedInstrumentTypeField PredefinedInstrumentTypeField { get { return myPredefinedInstrumentTypeField; } }
		/// <summary>
		/// When the instrument type has no predefined field map, the current fields stay as they
		/// are, but the type is still stored and the display is still invalidated.
		/// </summary>
		public void SetInstrumentTypeSpecificFields(PredefinedInstrumentTypeField instrumentTypeField)
		{
			this.myPredefinedInstrumentTypeField = instrumentTypeField;
			Dictionary<int, string> instrumentTypeFields;
			if (DetailedQuotesTemplate.InstrumentFields.PredefinedFields.TryGetValue(instrumentTypeField, out instrumentTypeFields))
			{
				SetFields(instrumentTypeFields);
			}
			InvalidateAll();
		}

		/// <summary>
		/// Replaces all fields. Each key becomes a display index and each value names a record
		/// field; for example, entries 0 and 1 yield fields at indices 0 and 1.
		/// </summary>
		public void SetFields(Dictionary<int, string> fields)
		{
			ClearFields();
			DalleZo.Avalanche.RecordSuite.RecordField rfield;
			foreach (KeyValuePair<int, string> pair in fields)
			{
				rfield = getOrCreateRecordFieldFromName(pair.Value);
				AddField(new DetailedQuotesField(pair.Key, rfield) { Parent = this }, pair.Key);
			}
			// The full invalidation also fires the constructor's handler, which reads values for
			// the new fields.
			this.OnDataChanged(-1, EChangeType.InvalidateAll);
		}

		void DetailQuoteDataSource_DataChangedEvent(int index, EChangeType changeType)
		{
			foreach (DetailedQuotesField mapEntry in detailFieldsIndexed.Values)
			{
				mapEntry.RefreshData();
			}
		}

		/// <summary>
		/// Serialize the fields for this data source via the provided formatter to the input stream.
		/// </summary>
		public void Serialize(IFormatter formatter, Stream stream)
		{
			HierarchicalAdapter ha = new HierarchicalAdapter(formatter, stream);
			ha.BeginWrite();

			int count = detailFieldsIndexed.Count;

			string[] names = new string[count];
			int[] indices = new int[count];
			int i = 0;
			// Names and indices are written as two parallel arrays, where entry i of one array
			// belongs with entry i of the other.
			foreach (KeyValuePair<int, DetailedQuotesField> mapEntry in detailFieldsIndexed)
			{
				names[i] = mapEntry.Value.RecordName;
				indices[i] = mapEntry.Key;
				i++;
			}

			// Deserialize reads names first and indices second, so this order must stay the same.
			ha.Formatter.Serialize(names, "Names");
			ha.Formatter.Serialize(indices, "Indices");
			ha.EndWrite();
		}

		private RecordField getRecordFieldFromName(string name)
		{
			return myInstrumentSource.GetField(name);
		}

		/// <summary>
		/// Names the instrument source does not know still get a field: a string-typed RecordField
		/// whose name and caption are both the given name, so unknown entries are kept.
		/// </summary>
		private RecordField getOrCreateRecordFieldFromName(string name)
		{
			RecordField rfield = getRecordFieldFromName(name);
			if (rfield == null)
			{
				rfield = new RecordField(name, name, typeof(string));
			}
			return rfield;
		}

		/// <summary>
		/// Deserialize the fields via the provided formatter from the input stream.
		/// </summary>
		public void Deserialize(IFormatter formatter, Stream stream)
		{
			// The arrays are read in the order Serialize wrote them and paired by position, so
			// indices must be at least as long as names.
			string[] names = (string[])formatter.Deserialize(stream);
			int[] indices = (int[])formatter.Deserialize(stream);

			ClearFields();
			for (int i = 0; i < names.Length; i++)
			{
				DalleZo.Avalanche.RecordSuite.RecordField rfield = getOrCreateRecordFieldFromName(names[i]);
				int index = indices[i];
				AddField(new DetailedQuotesField(index, rfield) { Parent = this }, index);
			}
		}

		public string CurrentSymbol
		{
			get
			{
				return currentSymbol;
			}
			set
			{
				// Handlers are detached before the old package is disposed, so its events no
				// longer reach this source.
				if (Symbol != null)
				{
					Symbol.RecordFieldsChangedEvent -= Symbol_RecordFieldsChangedEvent;
					Symbol.TimeSeriesDataChangedEvent -= Symbol_TimeSeriesDataChangedEvent;
					Symbol.TimeSeriesStatusChangedEvent -= Symbol_TimeSeriesStatusChangedEvent;
					Symbol.RecordStatusChangedEvent -= Symbol_RecordStatusChangedEvent;
					Symbol.NameChanged -= Symbol_NameChanged;
					Symbol.Dispose();
					Symbol = null;
				}

				currentSymbol = value;
				// Listeners get a null name first; the new symbol then reports its own name, and
				// later changes of it, through Symbol_NameChanged.
				this.OnSymbolNameChanged(null);

				if (value != null)
				{
					SymbolName sname = new SymbolName(currentSymbol);

					Symbol = SymbolPackage.CreateSymbolPackage(this.myKit, sname, this.TimeSeriesProperties, FunctionCollection);
					// When no package is created, both status events report Ok with an empty
					// description, so listeners get a neutral status instead of the previous
					// symbol's.
					if (Symbol != null)
					{
						Symbol.NameChanged += Symbol_NameChanged;
						Symbol.RecordFieldsChangedEvent += Symbol_RecordFieldsChangedEvent;
						Symbol.RecordStatusChangedEvent += Symbol_RecordStatusChangedEvent;
						Symbol.TimeSeriesStatusChangedEvent += Symbol_TimeSeriesStatusChangedEvent;
						Symbol.TimeSeriesDataChangedEvent += Symbol_TimeSeriesDataChangedEvent;
						// ReportName is called after NameChanged is attached, so the new name
						// reaches SymbolNameChanged listeners.
						Symbol.ReportName();
					}
					else
					{
						OnRecordStatusChanged(DalleZo.Avalanche.StatusCode.Ok, String.Empty);
						OnTimeSeriesStatusChanged(DalleZo.Avalanche.StatusCode.Ok, String.Empty);
					}

					this.OnDataChanged(-1, EChangeType.InvalidateAll);
				}
				else
				{
					OnRecordStatusChanged(DalleZo.Avalanche.StatusCode.Ok, String.Empty);
					OnTimeSeriesStatusChanged(DalleZo.Avalanche.StatusCode.Ok, String.Empty);
					if (Symbol != null)
					{
						Symbol.Dispose();
						Symbol = null;
					}
					this.OnDataChanged(-1, EChangeType.InvalidateAll);
				}
			}
		}

		private void Symbol_TimeSeriesStatusChangedEvent(DalleZo.Avalanche.StatusCode status, string description)
		{
			OnTimeSeriesStatusChanged(status, description);
		}

		private StatusChangedDelegate myRecordChanged;
		public event StatusChangedDelegate RecordStatusChangedEvent
		{
			// Lock-free add: combine a handler with a snapshot of the delegate and swap the result
			// in with CompareExchange. If another thread replaced the delegate in the meantime,
			// the returned value differs from the snapshot and the loop retries with it. The other
			// event accessors in this class use the same pattern.
			add
			{
				StatusChangedDelegate handler = myRecordChanged;
				StatusChangedDelegate assumed;
				do
				{
					assumed = handler;
					StatusChangedDelegate combined = (StatusChangedDelegate)System.Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref myRecordChanged, combined, assumed);
				} while (handler != assumed);
			}

			// Remove uses the same retry loop, with Delegate.Remove applied to the snapshot.
			remove
			{
				StatusChangedDelegate handler = myRecordChanged;
				StatusChangedDelegate assumed;
				do
				{
					assumed = handler;
					StatusChangedDelegate remaining = (StatusChangedDelegate)System.Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref myRecordChanged, remaining, assumed);
				} while (handler != assumed);
			}
		}


		protected void OnRecordStatusChanged(DalleZo.Avalanche.StatusCode status, string description)
		{
			if (myRecordChanged != null)
			{
				myRecordChanged(status, description);
			}
		}


		private StatusChangedDelegate myTimeSeriesChanged;
		public event StatusChangedDelegate TimeSeriesStatusChangedEvent
		{
			add
			{
				StatusChangedDelegate handler = myTimeSeriesChanged;
				StatusChangedDelegate assumed;
				do
				{
					assumed = handler;
					StatusChangedDelegate combined = (StatusChangedDelegate)System.Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref myTimeSeriesChanged, combined, assumed);
				} while (handler != assumed);
			}

			remove
			{
				StatusChangedDelegate handler = myTimeSeriesChanged;
				StatusChangedDelegate assumed;
				do
				{
					assumed = handler;
					StatusChangedDelegate remaining = (StatusChangedDelegate)System.Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref myTimeSeriesChanged, remaining, assumed);
				} while (handler != assumed);
			}
		}


		protected void OnTimeSeriesStatusChanged(DalleZo.Avalanche.StatusCode status, string description)
		{
			if (myTimeSeriesChanged != null)
			{
				myTimeSeriesChanged(status, description);
			}
		}




		private void Symbol_RecordStatusChangedEvent(DalleZo.Avalanche.StatusCode status, string description)
		{
			OnRecordStatusChanged(status, description);
		}
		private void Symbol_NameChanged(DalleZo.Avalanche.ErgonomicName ename)
		{
			OnSymbolNameChanged(ename);
		}
		void Symbol_TimeSeriesDataChangedEvent(object sender, EventArgs e)
		{
			OnDataChanged(-1, EChangeType.InvalidateAll);
		}

		/// <summary>
		/// Record fields whose changes force a full invalidation even when no displayed field uses
		/// them.
		/// </summary>
		public static HashSet<DalleZo.Avalanche.RecordSuite.RecordField> HeaderFields = new HashSet<DalleZo.Avalanche.RecordSuite.RecordField>()
			{
				StandardRecordFields.NET_CHANGE,
				StandardRecordFields.PERCENT_CHANGE,
				StandardRecordFields.LAST,
				StandardRecordFields.LAST_TIME
			};

		/// <summary>
		/// Each changed field is checked in turn. A displayed field raises ValuesChanged for its
		/// own index, which refreshes all fields through the constructor's handler, and is then
		/// refreshed again itself. An undisplayed field in HeaderFields, such as LAST, raises
		/// InvalidateAll instead, once for each such field in the batch. Any other field is
		/// ignored.
		/// </summary>
		void Symbol_RecordFieldsChangedEvent(DalleZo.Avalanche.RecordSuite.Record record, DalleZo.Avalanche.RecordSuite.RecordField[] changedFields)
		{
			DetailedQuotesField dqfield;
			foreach (DalleZo.Avalanche.RecordSuite.RecordField rfield in changedFields)
			{
				if (this.detailFieldsRecord.TryGetValue(rfield, out dqfield))
				{
					this.OnDataChanged(dqfield.Index, EChangeType.ValuesChanged);
					dqfield.RefreshData();
				}
				else if (HeaderFields.Contains(rfield))
				{
					OnDataChanged(-1, EChangeType.InvalidateAll);
				}
			}
		}

		public TimeSeriesProperties TimeSeriesProperties { get; set; }

		void record_StatusChangedEvent(StatusSource source)
		{

		}

        public SymbolPackage Symbol { get; set; }


		private NameChangedDelegate myNameChangedEvent;
		public event NameChangedDelegate SymbolNameChanged
		{
			add
			{
				NameChangedDelegate handler = myNameChangedEvent;
				NameChangedDelegate assumed;
				do
				{
					assumed = handler;
					NameChangedDelegate combined = (NameChangedDelegate)System.Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref myNameChangedEvent, combined, assumed);
				} while (handler != assumed);
			}

			remove
			{
				NameChangedDelegate handler = myNameChangedEvent;
				NameChangedDelegate assumed;
				do
				{
					assumed = handler;
					NameChangedDelegate remaining = (NameChangedDelegate)System.Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref myNameChangedEvent, remaining, assumed);
				} while (handler != assumed);
			}
		}


		private void OnSymbolNameChanged(DalleZo.Avalanche.ErgonomicName ename)
		{
			if (myNameChangedEvent != null)
			{
				myNameChangedEvent(ename);
			}
		}

		public bool ShowExpandedSymbolNames { get { return myShowExpandedSymbolNames; } set { myShowExpandedSymbolNames = value; } }

		public event DataChanged DataChangedEvent
		{
			add
			{
				DataChanged handler = myDataChangedEvent;
				DataChanged assumed;
				do
				{
					assumed = handler;
					DataChanged combined = (DataChanged)System.Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref myDataChangedEvent, combined, assumed);
				} while (handler != assumed);
			}

			remove
			{
				DataChanged handler = myDataChangedEvent;
				DataChanged assumed;
				do
				{
					assumed = handler;
					DataChanged remaining = (DataChanged)System.Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref myDataChangedEvent, remaining, assumed);
				} while (handler != assumed);
			}
		}

		/// <summary>
		/// Disposes only the symbol package; the field maps and event handlers are left as they
		/// are.
		/// </summary>
		public void Dispose()
		{
			if (Symbol != null)
			{
				Symbol.Dispose();
				Symbol = null;
			}
		}


		public DetailedQuotesField this[int index]
		{
			// Returns null for an index that has no field.
			get
			{
				DetailedQuotesField field;
				if (detailFieldsIndexed.TryGetValue(index, out field))
				{
					return detailFieldsIndexed[index];
				}
				return null;
			}
			// Assigning a field places it at this index and replaces any field already there.
			// Assigning null removes the field at the index. Both cases raise ValuesChanged for
			// the index.
			set
			{
				if (value != null)
				{
					value.Parent = this;
					value.Index = index;
					AddField(value, index);
					OnDataChanged(index, EChangeType.ValuesChanged);
				}
				else
				{
					RemoveField(index);
					OnDataChanged(index, EChangeType.ValuesChanged);
				}
			}
		}

		/// <summary>
		/// Any field already at the index is first removed from both maps, so the new one replaces
		/// it. A RecordField may appear only once, because Dictionary.Add throws if it is already
		/// mapped under another index.
		/// </summary>
		public void AddField(DetailedQuotesField field, int index)
		{
			DetailedQuotesField existingField;
			if (detailFieldsIndexed.TryGetValue(index, out existingField))
			{
				RemoveField(index);
			}

			if (field != null)
			{
				field.Index = index;
			}
			detailFieldsIndexed.Add(index, field);
			detailFieldsRecord.Add(field.RecordField, field);
		}

		/// <summary>
		/// Inserting shifts occupied indices upward until a free index is found. Example: with X at
		/// 2 and Y at 3, inserting Z at 2 removes X and reinserts it at 3, which first moves Y to
		/// 4; Z then lands at 2. A null field only shifts the existing ones.
		/// </summary>
		public void InsertField(DetailedQuotesField field, int index)
		{
			DetailedQuotesField existingField;
			if (detailFieldsIndexed.TryGetValue(index, out existingField))
			{
				RemoveField(index);
				InsertField(existingField, index + 1);
			}
			if (field != null)
			{
				AddField(field, index);
			}
		}

		/// <summary>
		/// Returns false when the index is empty; otherwise removes the entry from both maps.
		/// </summary>
		public bool RemoveField(int index)
		{
			DetailedQuotesField existingField;

			if (detailFieldsIndexed.TryGetValue(index, out existingField))
			{
				detailFieldsRecord.Remove(existingField.RecordField);
			}
			else return false;

			return detailFieldsIndexed.Remove(index);
		}

		/// <summary>
		/// Finds the index by scanning the index map for the same field instance, then removes both
		/// entries. Returns false when the RecordField has no field.
		/// </summary>
		public bool RemoveField(DalleZo.Avalanche.RecordSuite.RecordField field)
		{
			DetailedQuotesField existingField;
			if (detailFieldsRecord.TryGetValue(field, out existingField))
			{
				detailFieldsIndexed.Remove(detailFieldsIndexed.Where(f => f.Value == existingField).FirstOrDefault().Key);
			}
			else return false;

			return detailFieldsRecord.Remove(field);
		}

		public void ClearFields()
		{
			detailFieldsRecord.Clear();
			detailFieldsIndexed.Clear();
		}

		/// <summary>
		/// Validates by building the record expression from the updated text and releasing it at
		/// once through DecrementRefCount. On failure the message is kept in LastExpressionError,
		/// and for expression errors the input column is kept in LastExpressionErrorColumn. Both
		/// are reset at the start of each call.
		/// </summary>
		public bool IsValidExpression(string expression)
		{
			myExpressionError = "";
			myExpressionErrorColumn = 0;
			if (myKit == null || expression == null)
			{
				myExpressionError = "Cannot evaluate";

				return false;
			}

			try
			{
				string symbExprUpdated = DalleZo.Avalanche.ExpressionFunctions.ExpressionConverter.UpdateExpression(expression, myKit);
				RecordDataSource weWouldBeAdding = DalleZo.Avalanche.RecordFunctions.RecordExpressionCreator.Create(symbExprUpdated, myKit, myFunctionCollection, false);
				weWouldBeAdding.DecrementRefCount();
				return true;
			}
			catch (DalleZo.Avalanche.Expressions.ExpressionException ex)
			{
				this.myExpressionErrorColumn = ex.InputPosition.Column;
				myExpressionError = ex.Message; //we also want to point to the particular field
			}
			catch (Exception ex)
			{
				myExpressionError = ex.Message;
			}
			return false;
		}

		public string LastExpressionError { get { return myExpressionError; } }
		public int LastExpressionErrorColumn { get { return myExpressionErrorColumn; } }

		/// <summary>
		/// Index -1 together with InvalidateAll stands for all fields, as used throughout this
		/// class.
		/// </summary>
		internal void OnDataChanged(int index, EChangeType changeType)
		{
			if (myDataChangedEvent != null)
			{
				myDataChangedEvent(index, changeType);
			}
		}

		public void InvalidateCell(int index)
		{
			if (myDataChangedEvent != null)
			{
				myDataChangedEvent(index, EChangeType.Invalidate);
			}
		}

		public void InvalidateAll()
		{
			if (myDataChangedEvent != null)
			{
				myDataChangedEvent(-1, EChangeType.InvalidateAll);
			}
		}

		public void IncrementRefCounts()
		{
			myUndoRefCounts.Clear();
		}

		public void DecrementRefCounts()
		{
			foreach (RefCounted obj in myUndoRefCounts)
			{
				obj.DecrementRefCount();
			}
			myUndoRefCounts.Clear();
		}

		public IEnumerable<DetailedQuotesField> AddedFields
		{
			get { return this.detailFieldsRecord.Values; }
		}

		/// <summary>
		/// Returns the largest index among the fields, or 0 when there are none, so an empty source
		/// and a single field at index 0 both give 0. Example: indices 0, 3 and 7 give 7.
		/// </summary>
		public int MaxExistingFieldIndex
		{
			get
			{
				if (AddedFields.Count() == 0)
				{
					return 0;
				}
				else
				{
					return AddedFields.Select(af => af.Index).Max();
				}
			}
		}

		internal DalleZo.Avalanche.KitSupport.Kit Kit { get { return myKit; } }
		internal DalleZo.Avalanche.Expressions.FunctionCollection FunctionCollection { get { return myFunctionCollection; } }
	}
}
