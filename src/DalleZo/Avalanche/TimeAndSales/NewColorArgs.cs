using System;
using System.Drawing;

namespace DalleZo.Avalanche.TimeAndSales
{
	/// <summary>
	/// The colour a colour picker changed to.
	/// </summary>
	public class NewColorArgs : EventArgs
	{
		public readonly Color Color;

		public NewColorArgs(Color color)
		{
			Color = color;
		}
	}
}
