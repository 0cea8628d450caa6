/*
 * Wraps one boolean source and passes its value, validity, status and events through unchanged.
 * Its only visible effect is a name enclosed in parentheses. The constructor takes a reference and
 * subscribes to both operand events, and dispose unsubscribes and releases the reference.
 */
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.BooleanExpressions
{
	/// <summary>
	/// BooleanDataSource wrapper that does nothing, but provide information to ToSLReference that parenthesis are needed.
	/// </summary>
	public class ParenthesisBooleanDataSource : RefCountedImpl, BooleanDataSource
	{
		#region Constructors
		public ParenthesisBooleanDataSource(BooleanDataSource input)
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
			// An invalid operand reads as false instead of its stale value.
			return myOperand.IsValid() && myOperand.ReadCurrentValue();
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
			// An operand named "A OR B" becomes "(A OR B)". The operand name is released after
			// appending because the compound name now holds it.
			result.Append("(").Append(name).Append(")");

			name.DecrementRefCount();

			return result;
		}

		#endregion

		#region Overrides of RefCountedImpl

		/// <summary>
		/// The handlers are detached before the reference is dropped, so the operand stops calling
		/// into this wrapper.
		/// </summary>
		protected override void dispose()
		{
			myOperand.BooleanValueUpdated -= OnValueUpdated;
			myOperand.StatusChangedEvent -= OnStatusChanged;

			myOperand.DecrementRefCount();
		}

		#endregion

		private void OnValueUpdated(bool newValue)
		{
			if (BooleanValueUpdated != null)
				BooleanValueUpdated(newValue);
		}

		private void OnStatusChanged(StatusSource source)
		{
			// The event is re-raised with this wrapper as the source, not the inner operand.
			if (StatusChangedEvent != null)
				StatusChangedEvent(this);
		}

		#region Fields
		private BooleanDataSource myOperand;
		#endregion
	}
}
