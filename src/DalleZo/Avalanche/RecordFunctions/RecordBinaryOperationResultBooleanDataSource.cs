/*
 * Combines the LAST field of two record data sources into one boolean through a supplied compute
 * function, and reports a joint status for both. The constructor takes a reference on each source,
 * keeps the record each returns, merges both records into one composite status and subscribes to
 * status and field changes. A change to LAST on either record recomputes at once, while a return
 * to Normal status posts a recomputation to the message queue. Each recomputation raises
 * BooleanValueUpdated, and dispose undoes the subscriptions before releasing the records and
 * sources.
 */
namespace DalleZo.Avalanche.RecordFunctions
{
	using System.Collections.Generic;
	using DalleZo.Avalanche;
	using DalleZo.Avalanche.BooleanExpressions;
	using DalleZo.Avalanche.RecordSuite;
	using DalleZo.Avalanche.Utility;
	using DalleZo.Utility;
	using DalleZo.Utility.Undo;

	/// <summary>
	/// A boolean data source that works from two other
	/// record data sources.
	/// </summary>
	internal class RecordBinaryOperationResultBooleanDataSource :
		RefCountedImpl,
		BooleanDataSource
	{
		#region Constructors

		/// <summary>
		/// The operator string is used only for the display name; the compute function alone
		/// decides the boolean result.
		/// </summary>
		public RecordBinaryOperationResultBooleanDataSource( RecordDataSource op1, RecordDataSource op2,
			string op, BooleanComputeFunctionDoubleParams computeFunction )
		{
			myOperand1 = op1;
			myOperand2 = op2;
			myOperator = op;
			myComputeFunction = computeFunction;
			myOperand1.IncrementRefCount();
			myOperand2.IncrementRefCount();
			// These records are decremented in dispose, so this object holds a reference to each
			// for its whole lifetime.
			myOperandRecord1 = myOperand1.GetRecord();
			myOperandRecord2 = myOperand2.GetRecord();
			myStatus = new CompositeStatus();
			myStatus.Add( myOperandRecord1, myOperandRecord2 );
			myStatus.StatusChangedEvent += new StatusChanged( OnStatusChanged );
			myOperandRecord1.FieldsChangedEvent += new FieldsChangedDelegate( OnFieldsChanged );
			myOperandRecord2.FieldsChangedEvent += new FieldsChangedDelegate( OnFieldsChanged );

			// The first computation is queued only if both records are already Normal; otherwise
			// OnStatusChanged queues it once the status becomes Normal.
			if( myStatus.StatusCode == StatusCode.Normal )
			{
				MessageQueuePoster.Post( new VoidFunction( Recalculate ) );
			}
		}

		#endregion Constructors

		#region Public Methods

		#region Implementation of BooleanDataSource

		/// <seealso cref="DalleZo.Avalanche.BooleanExpressions.BooleanDataSource.ReadCurrentValue"/>
		public bool ReadCurrentValue()
		{
			return myLastValue;
		}

		/// <seealso cref="DalleZo.Avalanche.BooleanExpressions.BooleanDataSource.IsValid"/>
		public bool IsValid()
		{
			return myIsValueValid;
		}

		#endregion Implementation of BooleanDataSource

		#region Implementation of StatusSource

		/// <seealso cref="DalleZo.Avalanche.StatusSource.StatusCode"/>
		public StatusCode StatusCode
		{
			get
			{
				return myStatus.StatusCode;
			}
		}

		/// <seealso cref="DalleZo.Avalanche.StatusSource.StatusDescription"/>
		public StatusDescription StatusDescription
		{
			get
			{
				return myStatus.StatusDescription;
			}
		}

		#endregion Implementation of StatusSource

		public ErgonomicName GetErgonomicName()
		{
			ErgonomicName op1 = myOperand1.GetErgonomicName();
			ErgonomicName op2 = myOperand2.GetErgonomicName();

			// For operand names "A" and "B" with operator ">" this builds "A > B".
			ErgonomicName r = new CompoundErgonomicName().Append( op1 ).Append( " " + myOperator + " " ).Append( op2 );

			// The operands' names are released once appended, since only the compound name is
			// returned.
			op1.DecrementRefCount();
			op2.DecrementRefCount();

			return r;
		}

		public event BooleanValueUpdatedDelegate BooleanValueUpdated;

		public event StatusChanged StatusChangedEvent;

		#endregion Public Methods

		#region Protected Methods

		/// <seealso cref="RefCountedImpl.dispose"/>
		protected override void dispose()
		{
			// Set first so that a Recalculate already posted to the queue returns without reading
			// records released below.
			myDisposed = true;
			// Handlers are detached before the records are released, so no further field or status
			// callbacks reach this object.
			myOperandRecord1.FieldsChangedEvent -= new FieldsChangedDelegate( OnFieldsChanged );
			myOperandRecord2.FieldsChangedEvent -= new FieldsChangedDelegate( OnFieldsChanged );
			myStatus.StatusChangedEvent -= new StatusChanged( OnStatusChanged );
			myStatus.Remove( myOperandRecord1, myOperandRecord2 );
			myOperandRecord1.DecrementRefCount();
			myOperandRecord2.DecrementRefCount();
			myOperand1.DecrementRefCount();
			myOperand2.DecrementRefCount();
		}

		#endregion Protected Methods

		#region Private Methods

		/// <seealso cref="FieldsChangedDelegate"/>
		private void OnFieldsChanged( Record record, RecordField [] changedFields )
		{
			// Only LAST feeds the result, so a change to any other field is ignored.
			bool last_changed = false;

			foreach( RecordField field in changedFields )
			{
				if( field == StandardRecordFields.LAST )
				{
					last_changed = true;
					break;
				}
			}

			if( !last_changed )
			{
				return;
			}

			Recalculate();
		}

		/// <summary>
		/// Recompute our boolean result value.
		/// </summary>
		private void Recalculate()
		{
			if( myDisposed )
			{
				return;
			}

			// A LAST that is a Price or a double is converted; anything else, including null,
			// becomes NaN.
			object o1 = myOperandRecord1.ReadField( StandardRecordFields.LAST );
			object o2 = myOperandRecord2.ReadField( StandardRecordFields.LAST );

			double [] parameters = new double[ 2 ];

			if( o1 is Price )
			{
				parameters[ 0 ] = ( double )( Price )o1;
			}
			else if( o1 is double )
			{
				parameters[ 0 ] = ( double )o1;
			}
			else
			{
				parameters[ 0 ] = double.NaN;
			}

			if( o2 is Price )
			{
				parameters[ 1 ] = ( double )( Price )o2;
			}
			else if( o2 is double )
			{
				parameters[ 1 ] = ( double )o2;
			}
			else
			{
				parameters[ 1 ] = double.NaN;
			}

			// When either value is not defined, the result and validity flag keep their previous
			// values, but listeners below are still notified with that previous result.
			if( Value.IsDefined( parameters[ 0 ] ) && Value.IsDefined( parameters[ 1 ] ) )
			{
				// parameters[0] comes from the first operand and parameters[1] from the second, so
				// LAST values 10.5 and 9 give Compute of {10.5, 9}.
				myLastValue = myComputeFunction.Compute( parameters );
				myIsValueValid = true;
			}

			if( BooleanValueUpdated != null )
			{
				BooleanValueUpdated.Invoke( myLastValue );
			}
		}

		/// <summary>
		/// Every status change is forwarded to this object's listeners with itself as source, and a
		/// recomputation is queued only when the reporting source is Normal.
		/// </summary>
		private void OnStatusChanged( StatusSource source )
		{
			if( StatusChangedEvent != null )
			{
				StatusChangedEvent.Invoke( this );
			}

			if( source.StatusCode == StatusCode.Normal )
			{
				MessageQueuePoster.Post( new VoidFunction( Recalculate ) );
			}
		}

		#endregion Private Methods

		#region Private Fields

		private RecordDataSource myOperand1;

		private RecordDataSource myOperand2;

		private Record myOperandRecord1;

		private Record myOperandRecord2;

		private string myOperator;

		private BooleanComputeFunctionDoubleParams myComputeFunction;

		private CompositeStatus myStatus;

		private bool myLastValue;

		private bool myIsValueValid;

		private bool myDisposed;

		#endregion Private Fields
	}
}
