using System;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.SpreadMatrix
{
	/// <summary>
	/// Colour and width of one direction of grid lines; a width of 0 turns the lines off.
	/// </summary>
	public struct SLineRecord : ILoadSave
	{
		public Color Color;
		public int Width;

		public static SLineRecord CreateDefault()
		{
			SLineRecord r = new SLineRecord();
			r.Color = Color.LightGray;
			r.Width = 1;
			return r;
		}

		#region ILoadSave Members
		public void Load(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);
			Color = (Color)adapter.Deserialize();
			Width = (int)adapter.Deserialize();
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
			adapter.Serialize(Color, "Color");
			adapter.Serialize(Width, "Width");
			adapter.Flush();
		}
		#endregion
	}
}
