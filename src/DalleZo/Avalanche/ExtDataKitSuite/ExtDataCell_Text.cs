/*
 * Holds one text cell. ToString, ObjValue and Value all return the constructor's string unchanged,
 * so a null text stays null in all three.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtDataCell_Text : ExtDataCellBase
	{
        public ExtDataCell_Text(int rowIndex, ushort colIndex, string text)
            : base(rowIndex, colIndex)
		{
			myText = text;
		}

		public override string ToString()
		{
			return myText;
		}

        public override object ObjValue { get { return myText; } }
        public string Value { get { return myText; } }

		string myText;
	}
}
