using System;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace DalleZo.Avalanche.Charts.Expressions
{

	/// <summary>
	/// A <see cref="DalleZo.Avalanche.Expressions.ImplicitTypeCoverter"/> that produces an <see cref="DalleZo.Avalanche.TimeSeriesSuite.Studies.EnumValue"/> from a string.
	/// </summary>
	/// <seealso cref="DalleZo.Avalanche.Expressions.ImplicitTypeCoverter"/>
	public class EnumValueImplicitConverter : ImplicitTypeCoverter
	{
		// members =================================================================================

		private string myEnumName;

		// constructors ============================================================================

		/// <summary>
		/// Constructs an instance and returns it.
		/// </summary>
		/// <param name="enumName"></param>
		public EnumValueImplicitConverter(string enumName)
		{
			// The name is stored unchecked and becomes both the EnumValue's enum name and this
			// converter's discriminator.
			myEnumName = enumName;
		}

		// methods =================================================================================

		/// <summary>
		/// Answers the type to which this <see cref="DalleZo.Avalanche.Expressions.ImplicitTypeCoverter"/> converts.
		/// </summary>
		/// <seealso cref="DalleZo.Avalanche.Expressions.ImplicitTypeCoverter"/>
		public Type GetTargetType()
		{
			return typeof(EnumValue);
		}

		/// <summary>
		/// Answers the type from which this <see cref="DalleZo.Avalanche.Expressions.ImplicitTypeCoverter"/> converts.
		/// </summary>
		/// <seealso cref="DalleZo.Avalanche.Expressions.ImplicitTypeCoverter"/>
		public Type GetSourceType()
		{
			// The source is a bare symbol or identifier token, so a user can write an enum member
			// unquoted in a formula.
			return typeof(SymbolOrIdentifierTokenImpl);
		}

		/// <summary>
		/// Converts an object from the type from which this <see cref="DalleZo.Avalanche.Expressions.ImplicitTypeCoverter"/> converts to the
		/// type to which this <see cref="DalleZo.Avalanche.Expressions.ImplicitTypeCoverter"/> converts.
		/// </summary>
		/// <seealso cref="DalleZo.Avalanche.Expressions.ImplicitTypeCoverter"/>
		public object Convert(object o)
		{
			SymbolOrIdentifierTokenImpl token = (SymbolOrIdentifierTokenImpl) o;
			// No check is made here that the token names a real member; that is done when the
			// study function is called, where a bad name raises an ExpressionException.
			return new EnumValue(myEnumName, token.Value);
		}

		/// <summary>
		/// Answers the discriminator of the target type of this <see cref="DalleZo.Avalanche.Expressions.ImplicitTypeCoverter"/>.
		/// </summary>
		/// <remarks>
		/// <see cref="DalleZo.Avalanche.Expressions.ImplicitTypeCoverter">ImplicitTypeConverter</see> usually decide the
		/// discriminator for the target type they handle based on the target type's type itself.
		/// When the target type is a enum, the discriminator is decided based on which enum it is,
		/// so overriders should behave that way as well.
		/// </remarks>
		/// <seealso cref="DalleZo.Avalanche.Expressions.ImplicitTypeCoverter"/>
		public string GetDiscriminator()
		{
			// Returning the enum name rather than a type-based value lets one converter exist per
			// enum, matching the discriminators from the study functions.
			return myEnumName;
		}
	}
}
