/*
 * One trade tagged with the side it traded against, stored as a comma-separated line of side name,
 * timestamp, price and quantity.
 */
using System;
using System.IO;
using System.Globalization;

namespace DalmeVex
{
	/// <summary>
	/// IncrementSeries counts every value other than Bid, Unk included, on the ask side.
	/// </summary>
	public enum enumTradeClassification
	{
		Unk,
		Bid,
		Ask
	}

	public class CategorizedTrade
	{
		public enumTradeClassification TradeType;
		public float   Price        = 0;
		public int     Quantity     = 0;
		public DateTime      TimeStamp;

		public void WriteLine(StreamWriter outputStream)
		{
			if(outputStream != null)
			{
				outputStream.WriteLine("{0},{1},{2},{3}", 
					Enum.GetName(typeof(enumTradeClassification), this.TradeType), 
					this.TimeStamp.ToString(),
					this.Price.ToString(CultureInfo.InvariantCulture),this.Quantity.ToString());
			}
		}
		/// <summary>
		/// Returns null only for a null reader or at end of stream; a line whose fields fail to
		/// parse still returns an item holding the fields parsed before the failure.
		/// </summary>
		public static CategorizedTrade ReadLine(StreamReader inputStream)
		{
			CategorizedTrade newItem = null;
			if(inputStream != null)
			{
				string input = inputStream.ReadLine();

				if(input != null)
				{
					newItem = new CategorizedTrade();

					string[] splitArray = input.Split(",".ToCharArray());

					try
					{
						newItem.TradeType = (enumTradeClassification)Enum.Parse(typeof(enumTradeClassification), splitArray[0], true);
						newItem.TimeStamp = DateTime.Parse(splitArray[1]);
						newItem.Price     = float.Parse(splitArray[2], CultureInfo.InvariantCulture);
						newItem.Quantity  = int.Parse(splitArray[3]);
					} 
					catch(FormatException)
					{
					}
					catch(Exception)
					{
					}
				}
			}
			return(newItem);
		}

	}
}
