/*
 * Applies a supplied compute function to one boolean source and a fixed constant. It caches the
 * result and re-raises it whenever the operand reports a new value. ConstantPosition decides
 * whether the constant is the left or right argument, both when computing and when building the
 * display name. Only the single operand is ref-counted, added to the CompositeStatus and
 * subscribed to; dispose releases all three. The value stays false and invalid until the operand
 * first updates.
 */
using System.Globalization;
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.BooleanExpressions
{
	/// <summary>
	/// BooleanDataSource that returns boolean result of applying specified logical operation
	/// to a boolean DataSource operand and a constant value.
	/// </summary>
	public class BinaryOperationResultBooleanDataSource2 : RefCountedImpl, BooleanDataSource
	{
		#region Constructors

		public BinaryOperationResultBooleanDataSource2(BooleanDataSource op1, bool constant, string op, BooleanComputeFunctionBooleanParams computeFunction, ConstantPosition constantPos)
		{
			myOperand = op1;

			myOperator = op;

			myComputeFunction = computeFunction;

			myConstant = constant;

			myConstantPosition = constantPos;

			myOperand.IncrementRefCount();

			myStatus = new DalleZo.Avalanche.Utility.CompositeStatus();
			myStatus.Add(myOperand);
			myStatus.StatusChangedEvent += OnStatusChanged;

			myOperand.BooleanValueUpdated += OnValuesUpdated;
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
			ErgonomicName opName = myOperand.GetErgonomicName();

			CompoundErgonomicName name = new CompoundErgonomicName();

			// The constant is formatted with the invariant culture so the text does not vary by
			// locale. A true constant on the left with operator "OR" and operand X gives "True OR
			// X"; on the right it gives "X OR True".
			if (myConstantPosition == ConstantPosition.Left)
				name.Append(myConstant.ToString(CultureInfo.InvariantCulture) + ' ' + myOperator + ' ').Append(opName);
			else
				name.Append(opName).Append(" " + myOperator + ' ' + myConstant.ToString(CultureInfo.InvariantCulture));

			opName.DecrementRefCount();

			return name;
		}

		public event BooleanValueUpdatedDelegate BooleanValueUpdated;

		public event StatusChanged StatusChangedEvent;

		#endregion

		#region Overrides of RefCountedImpl

		/// <summary>
		/// This reverses the constructor: it unsubscribes, removes the operand from the composite
		/// status, then drops the reference.
		/// </summary>
		protected override void dispose()
		{
			myOperand.BooleanValueUpdated -= OnValuesUpdated;

			myStatus.Remove(myOperand);

			myOperand.DecrementRefCount();
		}

		#endregion

		private void OnValuesUpdated(bool newValue)
		{
			// An invalid operand makes the result invalid without raising an update, and the
			// previous myLastValue is kept.
			if (!myOperand.IsValid())
			{
				myIsValueValid = false;
				return;
			}

			bool[] parameters = new bool[2];
			// With Left and constant false, the arguments are [false, operand]; with Right they
			// are [operand, false].
			if (myConstantPosition == ConstantPosition.Left)
			{
				parameters[0] = myConstant;
				parameters[1] = myOperand.ReadCurrentValue();
			}
			else
			{
				parameters[0] = myOperand.ReadCurrentValue();
				parameters[1] = myConstant;
			}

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
		private BooleanDataSource myOperand;
		private string myOperator;

		private ConstantPosition myConstantPosition;
		private bool myConstant;

		private BooleanComputeFunctionBooleanParams myComputeFunction;

		private DalleZo.Avalanche.Utility.CompositeStatus myStatus;

		private bool myLastValue;
		private bool myIsValueValid;
		#endregion
	}
}
