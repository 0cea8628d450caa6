using System;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.SpreadMatrix
{
	/// <summary>
	/// Text (Fg) and background (Bg) colour of one kind of cell.
	/// </summary>
	public struct SColorPair : ILoadSave
	{
		public Color Fg;
		public Color Bg;

		public SColorPair(Color fgColor, Color bgColor)
		{
			Fg = fgColor;
			Bg = bgColor;
		}

		#region ILoadSave Members
		public void Load(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);
			Fg = (Color)adapter.Deserialize();
			Bg = (Color)adapter.Deserialize();
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(Fg, "Fg");
			adapter.Serialize(Bg, "Bg");
			adapter.Flush();
		}
		#endregion
	}
}
