/*
 * Combines two boolean sources through a supplied compute function. It caches the result and
 * re-raises it whenever either operand reports a new value. The constructor takes a reference on
 * each operand, groups their statuses in a CompositeStatus whose change event is forwarded as this
 * object's own, and subscribes to both value events; dispose undoes each of these steps. Until the
 * first operand update arrives, the cached value is false and marked invalid, because nothing
 * computes it at construction. The operator string is used only to build the display name.
 */
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.BooleanExpressions
{
	/// <summary>
	/// BooleanDataSource that returns boolean result of applying specified logical operation
	/// to two boolean DataSource operands.
	/// </summary>
	public class BinaryOperationResultBooleanDataSource : RefCountedImpl, BooleanDataSource
	{
		#region Constructors

		public BinaryOperationResultBooleanDataSource(BooleanDataSource op1, BooleanDataSource op2, string op, BooleanComputeFunctionBooleanParams computeFunction)
		{
			myOperand1 = op1;
			myOperand2 = op2;

			myOperator = op;

			myComputeFunction = computeFunction;

			// These references pair with the DecrementRefCount calls in dispose, which release
			// both operands.
			myOperand1.IncrementRefCount();
			myOperand2.IncrementRefCount();

			myStatus = new DalleZo.Avalanche.Utility.CompositeStatus();
			myStatus.Add(myOperand1, myOperand2);
			myStatus.StatusChangedEvent += OnStatusChanged;

			myOperand1.BooleanValueUpdated += OnValuesUpdated;
			myOperand2.BooleanValueUpdated += OnValuesUpdated;
		}

		#endregion
		
		#region Implementation of BooleanDataSource

		public bool ReadCurrentValue()
		{
			return myLastValue;
		}

		public bool IsValid()
		{
			return myIsValueValid;
		}

		public StatusCode StatusCode
		{
			get { return myStatus.StatusCode; }
		}

		public StatusDescription StatusDescription
		{
			get { return myStatus.StatusDescription; }
		}

		public ErgonomicName GetErgonomicName()
		{
			ErgonomicName op1Name = myOperand1.GetErgonomicName();
			ErgonomicName op2Name = myOperand2.GetErgonomicName();

			// The name reads "left op right": operands named A and B with operator "AND" give "A
			// AND B". The operand names are released afterwards because the compound name now
			// refers to them.
			CompoundErgonomicName name = new CompoundErgonomicName().Append(op1Name).Append(" " + myOperator + " ").Append(op2Name);
			op1Name.DecrementRefCount();
			op2Name.DecrementRefCount();

			return name;
		}

		public event BooleanValueUpdatedDelegate BooleanValueUpdated;

		public event StatusChanged StatusChangedEvent;

		#endregion

		#region Overrides of RefCountedImpl

		protected override void dispose()
		{
			myOperand1.BooleanValueUpdated -= OnValuesUpdated;
			myOperand2.BooleanValueUpdated -= OnValuesUpdated;

			myStatus.Remove(myOperand1, myOperand2);

			myOperand1.DecrementRefCount();
			myOperand2.DecrementRefCount();
		}

		#endregion

		private void OnValuesUpdated(bool newValue)
		{
			// If either operand is invalid, the result is marked invalid and no update event is
			// raised. myLastValue keeps its previous result.
			if (!myOperand1.IsValid() || !myOperand2.IsValid())
			{
				myIsValueValid = false;
				return;
			}

			// Arguments follow operand order, op1 at index 0 and op2 at index 1, so a function
			// that depends on order sees them as written.
			bool[] parameters = new bool[2];
			parameters[0] = myOperand1.ReadCurrentValue();
			parameters[1] = myOperand2.ReadCurrentValue();

			myLastValue = myComputeFunction.Compute(parameters);
			myIsValueValid = true;

			if (BooleanValueUpdated != null)
				BooleanValueUpdated(myLastValue);
		}

		private void OnStatusChanged(StatusSource source)
		{
			if (StatusChangedEvent != null)
				StatusChangedEvent(this);
		}

		#region Fields
		private BooleanDataSource myOperand1;
		private BooleanDataSource myOperand2;
		private string myOperator;

		private BooleanComputeFunctionBooleanParams myComputeFunction;

		private DalleZo.Avalanche.Utility.CompositeStatus myStatus;

		private bool myLastValue;
		private bool myIsValueValid;

		#endregion
	}
}
