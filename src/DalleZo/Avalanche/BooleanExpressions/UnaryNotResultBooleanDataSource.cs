/*
 * Logical NOT of one boolean source. Reads, update events and the name are negated, while validity
 * and status come straight from the operand. The constructor takes a reference and subscribes to
 * the operand's value and status events, and dispose undoes both.
 */
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.BooleanExpressions
{
	/// <summary>
	/// BooleanDataSource that returns logical NOT of boolean DataSource operand.
	/// </summary>
	public class UnaryNotResultBooleanDataSource : RefCountedImpl, BooleanDataSource
	{
		#region Constructors
		public UnaryNotResultBooleanDataSource(BooleanDataSource input)
		{
			myOperand = input;
			myOperand.IncrementRefCount();

			myOperand.BooleanValueUpdated += OnValueUpdated;
			myOperand.StatusChangedEvent += OnStatusChanged;
		}

		#endregion

		#region Implementation of BooleanDataSource

		public bool ReadCurrentValue()
		{
			// The validity check keeps an invalid operand from reading as true: without it, an
			// invalid operand holding false would negate to true.
			return myOperand.IsValid() && !myOperand.ReadCurrentValue();
		}

		public bool IsValid()
		{
			return myOperand.IsValid();
		}

		public event BooleanValueUpdatedDelegate BooleanValueUpdated;

		public event StatusChanged StatusChangedEvent;

		public StatusCode StatusCode
		{
			get { return myOperand.StatusCode; }
		}

		public StatusDescription StatusDescription
		{
			get { return myOperand.StatusDescription; }
		}

		public ErgonomicName GetErgonomicName()
		{
			ErgonomicName name = myOperand.GetErgonomicName();

			CompoundErgonomicName result = new CompoundErgonomicName();
			// An operand named X gives "NOT X". Because no parentheses are added, a compound
			// operand needs a parenthesis wrapper to group correctly.
			result.Append("NOT ").Append(name);

			name.DecrementRefCount();

			return result;
		}

		#endregion

		#region Overrides of RefCountedImpl

		protected override void dispose()
		{
			myOperand.BooleanValueUpdated -= OnValueUpdated;
			myOperand.StatusChangedEvent -= OnStatusChanged;

			myOperand.DecrementRefCount();
		}

		#endregion

		private void OnValueUpdated(bool newValue)
		{
			// The forwarded value is negated, so an operand update of true reaches listeners as
			// false.
			if (BooleanValueUpdated != null)
				BooleanValueUpdated(!newValue);
		}

		private void OnStatusChanged(StatusSource source)
		{
			// Listeners receive this object as the source, not the operand.
			if (StatusChangedEvent != null)
				StatusChangedEvent(this);
		}

		#region Fields
		private BooleanDataSource myOperand;
		#endregion
	}
}
