using System;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.SpreadMatrix
{
	/// <summary>
	/// Colour pairs of the four cell types. Load and Save keep the order Alternate, Default, Title,
	/// Header.
	/// </summary>
	public struct SColorPairRecord : ILoadSave
	{
		public SColorPair Alternate;
		public SColorPair Default;
		public SColorPair Title;
		public SColorPair Header;

		/// <summary>
		/// Cell types other than the four listed read the Default pair.
		/// </summary>
		internal SColorPair Get(ECellType cellType)
		{
			switch (cellType)
			{
				case ECellType.Alternate:	return Alternate;
				case ECellType.Title:		return Title;
				case ECellType.Header:		return Header;
				default:					return Default;
			}
		}

		#region ILoadSave Members
		public void Load(IFormatter formatter, Stream stream)
		{
			Alternate.Load(formatter, stream);
			Default.Load(formatter, stream);
			Title.Load(formatter, stream);
			Header.Load(formatter, stream);
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			Alternate.Save(formatter, stream);
			Default.Save(formatter, stream);
			Title.Save(formatter, stream);
			Header.Save(formatter, stream);
		}
		#endregion
	}
}
