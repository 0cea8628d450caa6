using DalleZo.Avalanche;
using DalleZo.Avalanche.BooleanExpressions;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RecordFunctions
{
	#region ModifierRecordDataSource

	/// <summary>
	/// A record data source than returns 
	/// the result of running a record data source through
	/// a single computation function.
	/// </summary>
	internal class ModifierRecordDataSource :
		ArithmeticResultRecordDataSource,
		QuestionablyLinear
	{
		/// <summary>
		/// Construct a modifier record data source from the given
		/// arguments.
		/// </summary>
		/// <param name="modName">The operators name.</param>
		/// <param name="input">The data source to modify.</param>
		public ModifierRecordDataSource( string modName, RecordDataSource input )
		{
			// Holds a reference on the operand until dispose releases it.
			myModName = modName;
			myOperand = input;
			myOperand.IncrementRefCount();
		}

		#region Implementation of QuestionablyLinear

		public bool IsLinear
		{
			get
			{
				// Linearity is taken entirely from the wrapped operand.
				return IsDataSourceLinear( myOperand );
			}
		}

		#endregion Implementation of QuestionablyLinear

		#region ArithmeticResultRecordDataSource members

		/// <seealso cref="ArithmeticResultRecordDataSource.GetErgonomicName"/>
		public override ErgonomicName GetErgonomicName()
		{
			ErgonomicName op = myOperand.GetErgonomicName();
			CompoundErgonomicName r = new CompoundErgonomicName();
			// The modifier name is expected to include its opening bracket, since only ")" is
			// appended, e.g. "ABS(" plus X gives "ABS(X)".
			r.Append( myModName ).Append( op ).Append( ")" );
			op.DecrementRefCount();

			return r;
		}

		/// <seealso cref="DalleZo.Avalanche.RecordSuite.RecordDataSource.GetTimeZoneOffset"/>
		public override TimeZoneOffset GetTimeZoneOffset()
		{
			// Time zone and format are passed through unchanged from the operand.
			return myOperand.GetTimeZoneOffset();
		}

		/// <seealso cref="DalleZo.Avalanche.RecordSuite.RecordDataSource.GetFormatDef"/>
		public override LiveFormatDef GetFormatDef()
		{
			LiveFormatDef result = myOperand.GetFormatDef();

			return result;
		}

		/// <seealso cref="DalleZo.Avalanche.RecordSuite.RecordDataSource.GetRecord"/>
		public override Record GetRecord()
		{
			Record operandRecord = myOperand.GetRecord();
			// A composite over the single operand record with PlusFunction, so the values pass
			// through unchanged under the new name.
			Record r = new CompositeRecord( new Record[]
		    {
		        operandRecord
		    }, RecordFunctions.PlusFunction.Instance );
			// The composite has taken what it needs from the operand record, so the local
			// reference is released and the caller owns the returned record.
			operandRecord.DecrementRefCount();

			return r;
		}

		protected override void dispose()
		{
			// Base cleanup runs before the operand reference is released.
			base.dispose();
			myOperand.DecrementRefCount();
		}

		#endregion ArithmeticResultRecordDataSource members

		#region Private Fields

		private string myModName;

		private RecordDataSource myOperand;

		#endregion Private Fields
	}

	#endregion ModifierRecordDataSource
}
