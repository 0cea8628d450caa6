/*
 * Turns the LAST field of one record data source and a fixed constant into a boolean through a
 * supplied compute function. The constructor takes a reference on the source, keeps its record,
 * tracks that record's status and subscribes to status and field changes. Each recomputation puts
 * the constant and the live LAST value into a two-element array, ordered by the constant's
 * ParameterPosition, and raises BooleanValueUpdated. dispose detaches the handlers and releases
 * the record and the source.
 */
namespace DalleZo.Avalanche.RecordFunctions
{
	using System.Collections.Generic;
	using System.Globalization;
	using DalleZo.Avalanche;
	using DalleZo.Avalanche.BooleanExpressions;
	using DalleZo.Avalanche.ExpressionFunctions;
	using DalleZo.Avalanche.RecordSuite;
	using DalleZo.Avalanche.Utility;
	using DalleZo.Utility;
	using DalleZo.Utility.Undo;

	/// <summary>
	/// A boolean data source that works from a record
	/// data source and a constant.
	/// </summary>
	internal class RecordBinaryOperationResultBooleanDataSource2 :
		RefCountedImpl,
		BooleanDataSource
	{
		#region Constructors

		/// <summary>
		/// constantPos says which side of the operator the constant sits on; it orders both the
		/// compute parameters and the display name.
		/// </summary>
		public RecordBinaryOperationResultBooleanDataSource2( RecordDataSource input, double constant, string op,
			BooleanComputeFunctionDoubleParams computeFunction, ParameterPosition constantPos )
		{
			myOperand = input;
			myOperator = op;
			myConstant = constant;
			myParameterPosition = constantPos;
			myComputeFunction = computeFunction;
			myOperand.IncrementRefCount();
			// This record is decremented in dispose, so this object holds a reference to it until
			// then.
			myOperandRecord = myOperand.GetRecord();
			myStatus = new CompositeStatus();
			myStatus.Add( myOperandRecord );
			myStatus.StatusChangedEvent += new StatusChanged( OnStatusChanged );
			myOperandRecord.FieldsChangedEvent += new FieldsChangedDelegate( OnFieldsChanged );

			// The first computation is queued only when the record is already Normal; otherwise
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
			ErgonomicName op = myOperand.GetErgonomicName();

			CompoundErgonomicName r = new CompoundErgonomicName();

			// With constant 100 and operator ">", Left gives "100 > X" and any other position
			// gives "X > 100", where X is the operand's name.
			if( ParameterPosition.Left == myParameterPosition )
			{
				r.Append( myConstant.ToString( CultureInfo.InvariantCulture ) + ' ' + myOperator + ' ' ).
					Append( op );
			}
			else
			{
				r.Append( op ).Append( " " + myOperator + ' ' + myConstant.ToString(
					CultureInfo.InvariantCulture ) ); ;
			}

			op.DecrementRefCount();

			return r;
		}

		public event BooleanValueUpdatedDelegate BooleanValueUpdated;

		public event StatusChanged StatusChangedEvent;

		#endregion Public Methods

		#region Protected Methods

		/// <seealso cref="RefCountedImpl.dispose"/>
		protected override void dispose()
		{
			// Set first so that a Recalculate still waiting in the message queue returns without
			// reading the released record.
			myDisposed = true;
			myOperandRecord.FieldsChangedEvent -= new FieldsChangedDelegate( OnFieldsChanged );
			myStatus.StatusChangedEvent -= new StatusChanged( OnStatusChanged );
			myStatus.Remove( myOperandRecord );
			myOperandRecord.DecrementRefCount();
			myOperand.DecrementRefCount();
		}

		#endregion Protected Methods

		#region Private Methods

		/// <seealso cref="FieldsChangedDelegate"/>
		private void OnFieldsChanged( Record record, RecordField [] changedFields )
		{
			// Only LAST feeds the result; changes to other fields cause no recomputation.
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

			object o = myOperandRecord.ReadField( StandardRecordFields.LAST );

			double [] parameters = new double[ 2 ];

			// The live value goes opposite the constant: Left puts it at index 1, any other
			// position at index 0.
			int dynamic_parameter = ( myParameterPosition == ParameterPosition.Left ? 1 : 0 );
			if( o is Price )
			{
				parameters[ dynamic_parameter ] = ( double )( Price )o;
			}
			else if( o is double )
			{
				parameters[ dynamic_parameter ] = ( double )o;
			}
			else
			{
				// A LAST that is neither a Price nor a double, including null, becomes NaN.
				parameters[ dynamic_parameter ] = double.NaN;
			}

			// With the constant 100 on the Left and LAST 95, parameters becomes {100, 95}; on the
			// other side it is {95, 100}.
			parameters[ 1 - dynamic_parameter ] = myConstant;

			// The constant is checked too, so a constant that is not defined blocks every
			// computation.
			if( Value.IsDefined( parameters[ 0 ] ) && Value.IsDefined( parameters[ 1 ] ) )
			{
				// If either value is not defined, the result and validity flag stay as they were,
				// yet listeners below are still notified with that result.
				myLastValue = myComputeFunction.Compute( parameters );
				myIsValueValid = true;
			}

			if( BooleanValueUpdated != null )
			{
				BooleanValueUpdated.Invoke( myLastValue );
			}
		}

		/// <summary>
		/// Every status change is passed on with this object as source, and a recomputation is
		/// queued only when the reporting source is Normal.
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

		private RecordDataSource myOperand;

		private Record myOperandRecord;

		private string myOperator;

		private ParameterPosition myParameterPosition;

		private double myConstant;

		private BooleanComputeFunctionDoubleParams myComputeFunction;

		private CompositeStatus myStatus;

		private bool myLastValue;

		private bool myIsValueValid;

		private bool myDisposed;

		#endregion Private Fields
	}
}
