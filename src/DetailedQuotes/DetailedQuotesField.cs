/*
 * Wraps one record field at a display index of a parent data source and caches its current value
 * as a display string and as a number. RefreshData reads the value from the parent's symbol
 * package and converts it according to the field's declared type, so Parent must be set before
 * RefreshData runs. DetailedQuotesDataSource sets Parent when it creates fields. The serialization
 * hooks read and write nothing; the data source saves fields by name and index instead.
 */
using System;

using DalleZo.Avalanche;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using System.Runtime.Serialization;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.RecordFunctions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using System.Drawing.Design;

namespace DetailedQuotes
{
	/// <summary>
	/// A DetailedQuotesField wraps a RecordField for display.
	/// </summary>
	[SerializableAttribute]
	public class DetailedQuotesField : IDisposable, ISerializable
	{
		private DetailedQuotesDataSource myParent;

		public DetailedQuotesField(
			DetailedQuotesDataSource parent,
			int index,
			DalleZo.Avalanche.RecordSuite.RecordField recordField) : this(index, recordField)
		{
			Param.NotNull(parent);
			myParent = parent;
		}

		/// <summary>
		/// Leaves Parent null; callers assign it afterwards, as the data source does with an object
		/// initializer.
		/// </summary>
		public DetailedQuotesField(
			int index,
			DalleZo.Avalanche.RecordSuite.RecordField recordField)
		{
			this.Index = index;
			RecordField = recordField;
		}

		/// <summary>
		/// Index stays 0 until AddField or the data source's indexer sets it.
		/// </summary>
		public DetailedQuotesField(
			DalleZo.Avalanche.RecordSuite.RecordField recordField)
		{
			RecordField = recordField;
		}


		/// <summary>
		/// Restores nothing, so a deserialized field has no RecordField, index 0 and no parent.
		/// </summary>
		public DetailedQuotesField(SerializationInfo info, StreamingContext context)
		{
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}

		public DalleZo.Avalanche.RecordSuite.RecordField RecordField { get; set; }

		public string RecordName
		{
			get
			{
				if (RecordField == null) return null;
				return RecordField.Name;
			}
		}

		/// <summary>
		/// Returns the full caption, or the abbreviated one when useShortName is true, and null
		/// when there is no record field.
		/// </summary>
		public string GetRecordDisplayName(bool useShortName)
		{
			if (RecordField == null) return null;
			if (useShortName == false)
			{
				return RecordField.Caption;
			}
			else
			{
				return RecordField.AbbreviatedCaption;
			}
		}

		public string RecordValueAsString { get; set; }

		public double RecordValueAsDouble { get; set; }

		internal DetailedQuotesDataSource Parent { get { return myParent; } set { myParent = value; } }

		public int Index { get; set; }

		public void Dispose()
		{
		}

		/// <summary>
		/// Copies only the index and the record field. The clone has no parent and no cached values
		/// until a parent is set and RefreshData runs.
		/// </summary>
		public DetailedQuotesField Clone()
		{
			return new DetailedQuotesField(Index, RecordField);
		}

		public void RefreshData()
		{
			// Without a symbol package, the cached values reset to null and 0.
			if(myParent.Symbol != null)
			{
				object data;
				// A failed read is treated like no data, so the cached values are left unchanged.
				try
				{
					 data = myParent.Symbol.ReadField(RecordField);
				}
				catch(Exception)
				{
					 data = null;
				}
				// Each branch converts the value by its declared type. Undefined values become an
				// empty string and NaN. Defined values get formatted text and, where numeric, a
				// double. Types not listed here leave the cached values unchanged.
				if(data != null)
				{
					if(RecordField.FieldType.Equals(typeof(DalleZo.Avalanche.Price)))
					{
						if(!DalleZo.Avalanche.Value.IsDefined((DalleZo.Avalanche.Price)data))
						{
							RecordValueAsString = string.Empty;
							RecordValueAsDouble = Double.NaN;
						}
						else
						{
							RecordValueAsString = myParent.Symbol.Format((DalleZo.Avalanche.Price)data);
							RecordValueAsDouble = ((DalleZo.Avalanche.Price)data).AsDouble;
						}
					}
					else if(RecordField.FieldType.Equals(typeof(DateTime)))
					{
						if(!DalleZo.Avalanche.Value.IsDefined((DateTime)data))
						{
							RecordValueAsString = string.Empty;
							RecordValueAsDouble = Double.NaN;
						}
						else
						{
							RecordValueAsString = Utils.FormatDateTime((DateTime)data, myParent.Symbol);
							// The numeric value of a DateTime is its tick count.
							RecordValueAsDouble = ((DateTime)data).Ticks;
						}
					}
					else if(RecordField.FieldType.Equals(typeof(int)))
					{
						if(!DalleZo.Avalanche.Value.IsDefined((int)data))
						{
							RecordValueAsString = string.Empty;
							RecordValueAsDouble = Double.NaN;
						}
						else
						{
							RecordValueAsString = ((int)data).ToString();
							RecordValueAsDouble = (int)data;
						}
					}
					else if (RecordField.FieldType.Equals(typeof(string)))
					{
						if (String.IsNullOrEmpty((string)data))
						{
							RecordValueAsString = string.Empty;
							RecordValueAsDouble = Double.NaN;
						}
						RecordValueAsString = (string)data;
						RecordValueAsDouble = Double.NaN;
					}
					else if(RecordField.FieldType.Equals(typeof(bool)))
					{
						RecordValueAsString = ((bool)data).ToString();
						// True becomes 1.0 and false becomes 0.0.
						RecordValueAsDouble = Convert.ToDouble((bool)data);
					}
					else if(RecordField.FieldType.Equals(typeof(double)))
					{
						if(!DalleZo.Avalanche.Value.IsDefined((double)data))
						{
							RecordValueAsString = string.Empty;
							RecordValueAsDouble = Double.NaN;
						}
						else
						{
							RecordValueAsString = ((double)data).ToString();
							RecordValueAsDouble = (double)data;
						}
					}
					else if(RecordField.FieldType.Equals(typeof(Date)))
					{
						if(!DalleZo.Avalanche.Value.IsDefined((Date)data))
						{
							RecordValueAsString = string.Empty;
							RecordValueAsDouble = Double.NaN;
						}
						else
						{
							RecordValueAsString =  ((Date)data).ToString();
							// Date values likewise use the tick count of their DateTime
							// conversion.
							RecordValueAsDouble = (((Date)data).ToDateTime().Ticks);
						}
					}
					else if (RecordField.FieldType.Equals(typeof(long)))
					{
						if(!DalleZo.Avalanche.Value.IsDefined((Int64)data))
						{
							RecordValueAsString = string.Empty;
							RecordValueAsDouble = Double.NaN;
						}
						else
						{
							RecordValueAsString = ((Int64)data).ToString();
							RecordValueAsDouble = ((Int64)data);
						}
					}
					else if (RecordField.FieldType.Equals(typeof(char)))
					{
						if(!DalleZo.Avalanche.Value.IsDefined((char)data))
						{
							RecordValueAsString = string.Empty;
							RecordValueAsDouble = Double.NaN; 
						}
						else
						{
							RecordValueAsString = Convert.ToChar(data).ToString();
							RecordValueAsDouble = Double.NaN; 
						}
					}
					else if (RecordField.FieldType.Equals(typeof(DalleZo.Avalanche.SymbolName)))
					{
						SymbolName sn = (SymbolName)data;
						if (string.IsNullOrEmpty(sn.Value))
						{
							RecordValueAsString = string.Empty;
							RecordValueAsDouble = Double.NaN;
						}
						else
						{
							// The standard SYMBOL field shows the package's short ergonomic name
							// instead of the raw symbol name.
							if (this.RecordField.Name == DalleZo.Avalanche.RecordSuite.StandardRecordFields.SYMBOL.Name)
							{
								RecordValueAsString = myParent.Symbol.ShortErgonomicName;

								RecordValueAsDouble = Double.NaN;
							}
							else
							{
								RecordValueAsString = ((SymbolName)data).ToString();

								RecordValueAsDouble = Double.NaN;
							}
						}
					}
					else if (RecordField.FieldType.Equals(typeof(DalleZo.Avalanche.InstrumentType)))
					{
						if(!DalleZo.Avalanche.Value.IsDefined((InstrumentType)data))
						{
							RecordValueAsString = string.Empty;
							RecordValueAsDouble = Double.NaN;
						}
						else
						{
							RecordValueAsString = ((DalleZo.Avalanche.InstrumentType)data).ToString();
							RecordValueAsDouble = Double.NaN;							
						}
					}
					else if(RecordField.FieldType.Equals(typeof(DalleZo.Avalanche.TGreek)))
					{
						if(!DalleZo.Avalanche.Value.IsDefined((TGreek)data))
						{
							RecordValueAsString = string.Empty;
							RecordValueAsDouble = Double.NaN;
						}
						else
						{
							RecordValueAsString = myParent.Symbol.Format((DalleZo.Avalanche.TGreek)data);
							RecordValueAsDouble = ((DalleZo.Avalanche.TGreek)data).DoubleValue;
						}
					}
					else if(RecordField.FieldType == typeof(DalleZo.Avalanche.TVolatility))
					{
						if(!DalleZo.Avalanche.Value.IsDefined((TVolatility)data))
						{
							RecordValueAsString = string.Empty;
							RecordValueAsDouble = Double.NaN;
						}
						else
						{
							RecordValueAsString = ((DalleZo.Avalanche.TVolatility)data).ToString();
							RecordValueAsDouble = ((DalleZo.Avalanche.TVolatility)data).DoubleValue;
						}
					}
					else if(RecordField.FieldType == typeof(DalleZo.Avalanche.TCurrency))
					{
						if(!DalleZo.Avalanche.Value.IsDefined((TCurrency)data))
						{
							RecordValueAsString = string.Empty;
							RecordValueAsDouble = Double.NaN;
						}
						else
						{
							RecordValueAsString = myParent.Symbol.Format((DalleZo.Avalanche.TCurrency)data);
							RecordValueAsDouble = ((DalleZo.Avalanche.TCurrency)data).DoubleValue;
						}
					}
				}
			}
			else
			{
				RecordValueAsString = null;
				RecordValueAsDouble = 0;
			}
		}
	}
}
