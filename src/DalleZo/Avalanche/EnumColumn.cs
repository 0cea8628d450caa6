/*
 * A column backed by an enum value, whose display name is derived from the value's name unless it
 * is set explicitly.
 */
using System;

namespace DalleZo.Avalanche
{
	public class EnumColumn<T> : ColumnImpl
		where T : System.IConvertible
	{
		private T myValue;
		private string myColumnName;
		public EnumColumn()
		{
		}
		public EnumColumn(T value)
		{
			myValue=value;
			myColumnName="";
		}
		public EnumColumn(T value,string columnName)
		{
			myValue=value;
			myColumnName=columnName;
		}
		public T EnumValue
		{
			get
			{
				return myValue;
			}
			set
			{
				myValue=value;
				// Clearing the display name makes ColumnName derive it again from the new value.
				myColumnName="";
			}
		}
		public override string FieldName
		{
			get
			{
				return myValue.ToString();
			}
			set
			{
				// Parsing is by name and case-sensitive, and it throws for a name the enum does
				// not define.
				myValue=(T)System.Enum.Parse(typeof(T),value);
			}
		}
		public override string ColumnName
		{
			get
			{
				if(string.IsNullOrEmpty(myColumnName))
				{
					string result=myValue.ToString();
					int index=1;
					for(;index<result.Length;index++)
					{
						// Example: LastTradePrice becomes Last Trade Price, and Ask10 becomes Ask
						// 1 0. The extra index step skips past the character that was just shifted
						// right.
						if(char.IsUpper(result[index]) || char.IsDigit(result,index))
						{
							result=result.Substring(0,index)+" "+result.Substring(index,result.Length-index);
							index++;
						}
					}
					myColumnName=result;
				}
				return myColumnName;
			}
			set
			{
				myColumnName=value;
			}
		}
		public override string ToString()
		{
			return this.ColumnName;
		}
	}
}
