using System;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RecordFunctions
{
    /// <summary>
    // ******************************************************************
    // Do Not Refactor/Rename Without Backwards Compatibility Handling
    // ******************************************************************
    ///
	/// A <see cref="DalleZo.Avalanche.RecordSuite.Record" /> that is formed from di-ops, butterflies, or plus-ones.
	/// </summary>
	/// <remarks>
	/// <p>This class would have been better named CompositeSeries, but it was already taken. :-)</p>
	/// <p>This class is a case of the Composite design pattern.</p>
	/// </remarks>
	/// <seealso cref="CompositeRecordFunctionCreator" />
	public class CompositeRecord : CompositeStatus, Record
	{
		// members =================================================================================

		private Record[] myInputRecords;
		private RecordComputeFunction myComputeFunction;
		private int myRefCount;

		// constructors ============================================================================

		/// <summary>
		/// ******************************************************************
		/// Do Not Refactor/Rename Without Backwards Compatibility Handling
		/// ******************************************************************
		/// <br />
		/// Constructs an instance and returns it.
		/// </summary>
		public CompositeRecord(Record[] inputRecords, RecordComputeFunction computeFunction)
		{
			// At least one non-null input is required; ReadField and IsSnapshot depend on that.
			Param.Check(inputRecords != null);
			Param.Check(inputRecords.Length >= 1);
			Param.ArrayNotNull(inputRecords);

			// The creator holds the first reference; each input gains one reference here, released
			// in Dispose.
			myRefCount = 1;
			myInputRecords = inputRecords;
			myComputeFunction = computeFunction;

			foreach (Record record in myInputRecords)
			{
				record.IncrementRefCount();
				Add(record);
				record.FieldsChangedEvent += OnFieldsChangedEvent;
			}
		}

		// methods =================================================================================

		/// <summary>
		/// Answers the <see cref="DalleZo.Avalanche.RecordSuite.RecordField">RecordFields</see> supported by this <see cref="Record" />.
		/// </summary>
		public RecordField[] GetFields()
		{
			// The fields listed must match what ReadField computes: only LAST and LAST_TIME unless
			// extended expressions are allowed.
			if (EnablementsHandler.Instance.AllowExtendedExpressions)
			{
				return new[]
				       	{
				       		StandardRecordFields.LAST,
				       		StandardRecordFields.OPEN,
				       		StandardRecordFields.HIGH,
				       		StandardRecordFields.LOW,
				       		StandardRecordFields.NET_CHANGE,
				       		StandardRecordFields.LAST_TIME,
				       		StandardRecordFields.PREV_SETTLE,
				       		StandardRecordFields.RECENT,
				       	};
			}
				                	
			return new[]
			       	{
			       		StandardRecordFields.LAST,
			       		StandardRecordFields.LAST_TIME,
			       	};
		}

		/// <summary>
		/// Answers the value of the given <see cref="RecordField"/> in this <see cref="Record" />.
		/// </summary>
		public object ReadField(RecordField field)
		{
			if (field == StandardRecordFields.LAST || 
				(EnablementsHandler.Instance.AllowExtendedExpressions && 
				 (field == StandardRecordFields.OPEN ||
				  field == StandardRecordFields.HIGH ||
				  field == StandardRecordFields.LOW ||
				  field == StandardRecordFields.PREV_SETTLE ||
				  field == StandardRecordFields.RECENT)))
			{
				// Inputs that give neither a Price nor a double become NaN, and the compute
				// function decides how NaN spreads into the result.
				double [] values = new double[myInputRecords.Length];
				for (int i = 0; i < myInputRecords.Length; i++)
				{
					object value = myInputRecords[i].ReadField(field);
					if (value is Price)
					{
						values[i] = (double) (Price) value;
					}
					else if (value is double)
					{
						values[i] = (double) value;
					}
					else
					{
						values[i] = Double.NaN;
					}
				}
				return new Price(myComputeFunction.Compute(values));
			}
			if (EnablementsHandler.Instance.AllowExtendedExpressions && field == StandardRecordFields.NET_CHANGE)
			{
				// Net change is derived from the composite values: with LAST 2.5 and PREV_SETTLE
				// 1.75 it gives 0.75.
				return new Price((double) (Price) ReadField(StandardRecordFields.LAST) -
				                 (double) (Price) ReadField(StandardRecordFields.PREV_SETTLE));
			}
			if (field == StandardRecordFields.LAST_TIME)
			{
				// The latest defined time of the inputs is returned; undefined times are skipped
				// and the result stays undefined only when all are.
				DateTime latestTime = Value.UndefinedDateTime;
				foreach (Record record in myInputRecords)
				{
					DateTime tempTime = (DateTime) record.ReadField(StandardRecordFields.LAST_TIME);
					if (latestTime == Value.UndefinedDateTime)
					{
						latestTime = tempTime;
					}
					else if (tempTime != Value.UndefinedDateTime && tempTime > latestTime)
					{
						latestTime = tempTime;
					}
				}
				return latestTime;
			}

			return Value.GetUndefinedFor(field.FieldType);
		}
		
		/// <summary>
		/// Answers whether this <see cref="Record"/> and all underlying <see cref="Record">Records</see>
		/// are initialized.
		/// </summary>
		/// <returns>Whether this <see cref="Record"/> and all underlying <see cref="Record">Records</see>
		/// are initialized.</returns>
		public bool Initialized
		{
			get
			{
				foreach (Record record in myInputRecords)
                {
                    if (! record.Initialized)
                    {
                        return false;
                    }
                }
                return true;
			}
		}

		/// <summary>
		/// Answers whether this <see cref="Record"/> represents snapshot (training wheels) <see cref="DalleZo.Avalanche.TimeSeriesSuite.Price">Prices</see>.
		/// </summary>
		/// <returns>
		/// Whether this <see cref="Record"/> represents snapshot (training wheels) <see cref="DalleZo.Avalanche.TimeSeriesSuite.Price">Prices</see>.
        /// </returns>
		public bool IsSnapshot
		{
			get
			{
				// Inputs are assumed to share the snapshot state, so the first input answers for
				// all; the setter keeps them aligned.
				return myInputRecords.Length > 0 && myInputRecords[0].IsSnapshot;
			}
			set
			{
				foreach (Record record in myInputRecords)
				{
					record.IsSnapshot = value;
				}
			}
		}

		/// <summary>
		/// If this <see cref="Record"/> supports refreshing, this methods forces its value
		/// to be refreshed.  
        /// <seealso cref="DalleZo.Avalanche.RecordSuite.Record.Refresh"/>
		/// </summary>
		public void Refresh()
		{
			foreach (Record record in myInputRecords)
			{
				record.Refresh();
			}
		}

		/// <summary>
		/// Increments the reference count of this <see cref="DalleZo.Utility.RefCounted" />.
		/// </summary>
		public void IncrementRefCount()
		{
			myRefCount++;
		}

		/// <summary>
		/// Decrements the reference count of this <see cref="DalleZo.Utility.RefCounted" />.
		/// </summary>
		public void DecrementRefCount()
		{
			myRefCount--;
			// Dispose runs only on the move to exactly zero; more decrements push the count below
			// zero without disposing again.
			if (myRefCount == 0)
			{
				Dispose();
			}
		}

		/// <summary>
		/// Answers the reference count of this <see cref="DalleZo.Utility.RefCounted" />.
		/// </summary>
		public int RefCount
		{
            get
            {
                return myRefCount;
            }
		}

		/// <summary>
		/// Deprecated. Use <see cref="RefCount"/> property.
		/// </summary>
		public int GetRefCount()
		{
			return myRefCount;
		}

		/// <summary>
		/// Releases the resources used by this <see cref="DalleZo.Utility.RefCounted" />.
		/// </summary>
		protected void Dispose()
		{
			// Inputs are unhooked and released in the same order they were added.
			foreach (Record record in myInputRecords)
			{
				Remove(record);
				record.FieldsChangedEvent -= OnFieldsChangedEvent;
				record.DecrementRefCount();
			}
		}

		/// <summary>
		/// Relays a fields changed event of an input record as a fields changed event of this record.
		/// </summary>
		public void OnFieldsChangedEvent(Record record, RecordField[] changedFields)
		{
			if (FieldsChangedEvent != null)
			{
				FieldsChangedEvent(this, changedFields);
			}
		}

		public event FieldsChangedDelegate FieldsChangedEvent;
	}
}
