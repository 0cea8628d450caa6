/*
 * One raw trade with the bid and ask quoted at the time, written and read as a fixed-width text
 * line: a 25-character timestamp followed by six 10-character fields.
 */
using System;
using System.IO;

namespace DalmeVex
{
	public class Trade
	{
		public DateTime	TimeStamp;
		public float   	TradePrice;
		public int    	TradeQuantity;
		public float   	BidPrice;
		public int    	BidQuantity;
		public float   	AskPrice;
		public int    	AskQuantity;

		/// <summary>
		/// Field order is bid price, ask price, bid quantity, ask quantity, trade price, trade
		/// quantity; numbers use the current culture and are right-aligned in their widths.
		/// </summary>
		public void WriteLine(StreamWriter outputStream)
		{
			if(outputStream != null)
			{
				outputStream.WriteLine("{0,25}{1,10}{2,10}{3,10}{4,10}{5,10}{6,10}", 
					this.TimeStamp.ToString("dd/MM/yyyy HH:mm:ss:fff", System.Globalization.CultureInfo.InvariantCulture),
					this.BidPrice.ToString(),
					this.AskPrice.ToString(),
					this.BidQuantity.ToString(),
					this.AskQuantity.ToString(),
					this.TradePrice.ToString(),
					this.TradeQuantity.ToString());
			}
		}

		/// <summary>
		/// Reads one line and slices it at the fixed offsets 0, 25, 35 and onward in the same field
		/// order; returns null only for a null reader.
		/// </summary>
		public Trade ReadLine(StreamReader inputStream)
		{
			Trade newTrade = null;
			if(inputStream != null)
			{
				newTrade = new Trade();
				String input = inputStream.ReadLine();
				IFormatProvider format = new System.Globalization.DateTimeFormatInfo();

				newTrade.TimeStamp   = DateTime.ParseExact(input.Substring(0, 25), "dd/MM/yyyy HH:mm:ss:fff", format);
              	newTrade.BidPrice    = float.Parse(input.Substring(25, 10));
              	newTrade.AskPrice    = float.Parse(input.Substring(35, 10));
              	newTrade.BidQuantity = int  .Parse(input.Substring(45, 10));
              	newTrade.AskQuantity = int  .Parse(input.Substring(55, 10));
              	newTrade.TradePrice  = float.Parse(input.Substring(65, 10));
              	newTrade.TradeQuantity = int.Parse(input.Substring(75, 10));
			}
			return(newTrade);
		}
	}
}
