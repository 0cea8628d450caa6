using System;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.StripCalculator
{
	/// <summary>
	/// Colour pairs for unselected (Normal) and selected cells.
	/// </summary>
	public struct SColorPairRecord2 : ILoadSave
	{
		public SColorPairRecord Normal;
		public SColorPairRecord Selected;

		internal SColorPairRecord Get(bool isSelected)
		{
			return isSelected ? Selected : Normal;
		}

		#region ILoadSave Members
		public void Load(IFormatter formatter, Stream stream)
		{
			Normal.Load(formatter, stream);
			Selected.Load(formatter, stream);
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			Normal.Save(formatter, stream);
			Selected.Save(formatter, stream);
		}
		#endregion
	}
}
