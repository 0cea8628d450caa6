using System;
using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Unmanaged;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// InstrumentType.
	/// 
	/// Instrument Type enumaration.
	/// </summary>
	[Serializable]
	public class InstrumentType
	{
		#region Enumerations
		/// <summary>
		/// Ids are stored as the enum's integer value, so inserting or reordering members shifts
		/// TypeID and GetHashCode for every later type.
		/// </summary>
		private enum InternalTypeId
		{
			UNDEFINED = -1,
			INDEX, // these must match OneMeta InstrumentTypeId implimentation
			INDEXOPTION,
			FUTURE,
			FUTUREOPTION,
			EQUITY,
			EQUITYOPTION,
			PLATTS, // added to support Energy extension
			SPREAD,	// added to support Energy extension
			CASHFORWARD, // added to support Energy extension
			CASH, // added to support Charts
			CASHBOND, // added to support Charts
			FXRATE, // added to support Charts
			FUTUREBOND, // added to support Charts
			MUTUALFUND, // added to support Charts
			MONEYFUND, // added to support Charts
			GARVINBOND, // added to support Charts
			GAINER // added to support Charts
		}
		#endregion
		#region Public Properties and Methods
		/// <summary>
		/// IsDefined is a range test, so any new type must sit between MIN_DEFINED and MAX_DEFINED
		/// or it will read as undefined.
		/// </summary>
		private const InternalTypeId MIN_DEFINED = InternalTypeId.INDEX;
		private const InternalTypeId MAX_DEFINED = InternalTypeId.GAINER;

		// unknown instrumnet type
		public static readonly InstrumentType UNKNOWN_TYPE = 
			new InstrumentType(InternalTypeId.UNDEFINED, "Undefined instrument type"); // do not change Name
		// indexes ::
		public static readonly InstrumentType INDEX =
			new InstrumentType(InternalTypeId.INDEX, "Index"); // do not change Name
		public static readonly InstrumentType INDEXOPTION =
			new InstrumentType(InternalTypeId.INDEXOPTION , "Index Option"); // do not change Name
		// futures ::
		public static readonly InstrumentType FUTURE = 
			new InstrumentType(InternalTypeId.FUTURE, "Futures"); // do not change Name
		public static readonly InstrumentType FUTUREOPTION =
			new InstrumentType(InternalTypeId.FUTUREOPTION, "Futures Option"); // do not change Name
		// equity ::
		public static readonly InstrumentType EQUITY = 
			new InstrumentType(InternalTypeId.EQUITY, "Equity"); // do not change Name
		public static readonly InstrumentType EQUITYOPTION = 
			new InstrumentType(InternalTypeId.EQUITYOPTION, "Equity Option"); // do not change Name
		// energy, added to support Energy extension ::
		public static readonly InstrumentType PLATTS =
			new InstrumentType(InternalTypeId.PLATTS, "PLATTS"); // do not change Name
		public static readonly InstrumentType SPREAD =
			new InstrumentType(InternalTypeId.SPREAD, "Spread"); // do not change Name
		public static readonly InstrumentType CASHFORWARD =
			new InstrumentType(InternalTypeId.CASHFORWARD, "Cash Forward"); // do not change Name
		// Charts
		public static readonly InstrumentType CASH =
			new InstrumentType(InternalTypeId.CASH, "Cash"); // do not change Name
		public static readonly InstrumentType CASHBOND =
			new InstrumentType(InternalTypeId.CASHBOND, "Cash Bond"); // do not change Name
		public static readonly InstrumentType FXRATE =
			new InstrumentType(InternalTypeId.FXRATE, "FX Rate"); // do not change Name
		public static readonly InstrumentType FUTUREBOND =
			new InstrumentType(InternalTypeId.FUTUREBOND, "Future Bond"); // do not change Name
		public static readonly InstrumentType MUTUALFUND =
			new InstrumentType(InternalTypeId.MUTUALFUND, "Mutual Fund"); // do not change Name
		public static readonly InstrumentType MONEYFUND =
			new InstrumentType(InternalTypeId.MONEYFUND, "Money Fund"); // do not change Name
		public static readonly InstrumentType GARVINBOND =
			new InstrumentType(InternalTypeId.GARVINBOND, "Garvin Bond"); // do not change Name
		public static readonly InstrumentType GAINER =
			new InstrumentType(InternalTypeId.GAINER, "Gainer"); // do not change Name

		/// <summary>
		/// Only UNKNOWN_TYPE (-1) falls outside the defined range, because the constructor is
		/// private and all instances are the static fields below.
		/// </summary>
		public bool IsDefined()
		{
			return (MIN_DEFINED <= myId && myId <= MAX_DEFINED);
		}
		public bool IsOption
		{
			get { return (myId == InternalTypeId.EQUITYOPTION || 
					myId == InternalTypeId.FUTUREOPTION ||
					myId == InternalTypeId.INDEXOPTION); }
		}
		/// <summary>
		/// Equality is by id alone, so two instances with the same id are equal whatever their
		/// names; GetHashCode agrees by returning the same id.
		/// </summary>
		public override bool Equals(Object other)
		{
			InstrumentType otherId = other as InstrumentType;
			if (otherId == null)
				return false;
			return myId == otherId.myId;
		}
		public override int GetHashCode()
		{
			return (int) myId;
		}
		public override string ToString()
		{
			return myName;
		}
		/// <summary>
		/// Exposes the raw enum number, for example 4 for EQUITY and -1 for UNKNOWN_TYPE.
		/// </summary>
		public int TypeID { get { return (int) myId; } }

		private InstrumentType(InternalTypeId typeId, String typeName)
		{
			myId = typeId;
			myName = typeName;
		}
		#endregion
		#region Private Members
		private InternalTypeId myId;
		private String myName;
		#endregion
	} // InstrumentType
} // namespace DalleZo.Avalanche
