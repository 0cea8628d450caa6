/*
 * Boolean source with a fixed value: it always reports valid, StatusCode Ok and a name made from
 * the value's invariant text, and holds no operands.
 */
using System.Globalization;
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.BooleanExpressions
{
	/// <summary>
	/// BooleanDataSource that returns constant value.
	/// </summary>
	public class BooleanConstantDataSource : RefCountedImpl, BooleanDataSource
	{
		public BooleanConstantDataSource(bool constant)
		{
			myConstant = constant;
		}

		#region Implementation of BooleanDataSource
		public bool IsValid()
		{
			return true;
		}

		public bool ReadCurrentValue()
		{
			return myConstant;
		}

		public ErgonomicName GetErgonomicName()
		{
			ErgonomicName name = new SimpleErgonomicName(myConstant.ToString(CultureInfo.InvariantCulture), myConstant.ToString(CultureInfo.InvariantCulture), StatusCode.Ok);
			// The name is returned with an extra reference for the caller. Callers in the other
			// sources release operand names with DecrementRefCount after appending them.
			name.IncrementRefCount();
			return name;
		}

		public StatusCode StatusCode
		{
			get { return StatusCode.Ok; }
		}

		public StatusDescription StatusDescription
		{
			get { return myStatusDescription; }
		}

		/// <summary>
		/// This class never raises either event, because neither the value nor the status can
		/// change.
		/// </summary>
		public event BooleanValueUpdatedDelegate BooleanValueUpdated;
		public event StatusChanged StatusChangedEvent;

		#endregion

		/// <summary>
		/// There is nothing to release, since no operand or subscription is held.
		/// </summary>
		protected override void dispose()
		{
		}

		#region Fields

		private StatusDescription myStatusDescription = new SimpleStatusDescription(StatusCode.Ok);

		#endregion

		private bool myConstant;
	}
}
