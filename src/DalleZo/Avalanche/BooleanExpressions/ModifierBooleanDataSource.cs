/*
 * Wraps one boolean source and passes its value, validity, status and events through unchanged.
 * The only visible effect is a name made of the modifier name, the operand's name and a closing
 * parenthesis. The constructor takes a reference and subscribes to both operand events, and
 * dispose undoes both.
 */
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.BooleanExpressions
{
	/// <summary>
	/// BooleanDataSource wrapper that indicates that some BooleanRefModifier should be applied.
	/// </summary>
	public class ModifierBooleanDataSource : RefCountedImpl, BooleanDataSource
	{
		#region Constructors

		public ModifierBooleanDataSource(string modName, BooleanDataSource input)
		{
			myModName = modName;

			myOperand = input;
			myOperand.IncrementRefCount();

			myOperand.BooleanValueUpdated += OnValueUpdated;
			myOperand.StatusChangedEvent += OnStatusChanged;
		}

		#endregion
		
		#region Implementation of BooleanDataSource

		public bool ReadCurrentValue()
		{
			// An invalid operand reads as false instead of whatever value it last held.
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
			// Only the closing parenthesis is appended here. For example, modName "M(" with
			// operand name "X" gives "M(X)".
			result.Append(myModName).Append(name).Append(")");

			name.DecrementRefCount();

			return result;
		}

		#endregion

		#region Overrides of RefCountedImpl

		/// <summary>
		/// The handlers are detached before the reference is dropped, so the released operand no
		/// longer calls into this wrapper.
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

		/// <summary>
		/// The status event is re-raised with this wrapper as the source, so listeners see the
		/// wrapper rather than the inner operand.
		/// </summary>
		private void OnStatusChanged(StatusSource source)
		{
			if (StatusChangedEvent != null)
				StatusChangedEvent(this);
		}

		#region Fields
		private string myModName;
		private BooleanDataSource myOperand;
		#endregion
	}
}
