using System;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.SpreadMatrix
{
	/// <summary>
	/// Direction colouring: whether cells are painted and flashed by the direction of the last
	/// change, and the colours of an up, down, zero or undefined change.
	/// </summary>
	public struct SDirectionRecord : ILoadSave
	{
		public bool Paint;
		public bool Flash;
		public Color ChangeUp, ChangeDown, ChangeZero, ChangeUndefined;

		public static SDirectionRecord CreateDefault()
		{
			SDirectionRecord r = new SDirectionRecord();
			r.Paint = true;
			r.Flash = true;
			r.ChangeUp = Color.Green;
			r.ChangeDown = Color.Red;
			r.ChangeZero = Color.Black;
			r.ChangeUndefined = Color.Black;
			return r;
		}

		#region ILoadSave Members
		public void Load(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);
			NamedValues nV = (NamedValues)adapter.Deserialize();
			Paint = (bool)nV.Get("Paint");
			Flash = (bool)nV.Get("Flash");
			ChangeUp = (Color)nV.Get("ChangeUp");
			ChangeDown = (Color)nV.Get("ChangeDown");
			ChangeZero = (Color)nV.Get("ChangeZero");
			ChangeUndefined = (Color)nV.Get("ChangeUndefined");
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
			NamedValues nV = new NamedValues("Direction");
			nV.Add("Paint", Paint);
			nV.Add("Flash", Flash);
			nV.Add("ChangeUp", ChangeUp);
			nV.Add("ChangeDown", ChangeDown);
			nV.Add("ChangeZero", ChangeZero);
			nV.Add("ChangeUndefined", ChangeUndefined);
			adapter.Serialize(nV, "Direction");
			adapter.Flush();
		}
		#endregion
	}
}
