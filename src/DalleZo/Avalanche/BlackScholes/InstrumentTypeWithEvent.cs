/*
 * Holds an InstrumentType inside the ValueWithEvent machinery, with typed access over ObjValue and
 * a domain whose default is UNKNOWN_TYPE.
 */
using DalleZo.Utility;

namespace DalleZo.Avalanche.BlackScholes
{
	public class InstrumentTypeWithEvent : ValueWithEvent
	{
		private static ValueDomain ourDefaultDomain = new ValueDomain( typeof(InstrumentType), InstrumentType.UNKNOWN_TYPE );

		public InstrumentTypeWithEvent() : base( ourDefaultDomain )
		{
		}
		public InstrumentTypeWithEvent( InstrumentTypeWithEvent other ) : base( other )
		{
		}
		public InstrumentTypeWithEvent( InstrumentType val ) : base( ourDefaultDomain, val )
		{
		}

		public override IValueWithEvent Clone()
		{
			return new InstrumentTypeWithEvent( this );
		}

		public InstrumentType Value
		{
			get
			{
				// Casts ObjValue back to InstrumentType on each read.
				return (InstrumentType)ObjValue;
			}
			set
			{
				ObjValue = value;
			}
		}
	}
}
