/*
 * Holds the direction-colouring settings as a value type and persists them as one named-value
 * group. Save writes all six fields under the group name "Direction", and Load reads the same
 * names back. CreateDefault supplies the starting values, because a plain default struct would
 * have null cell names and empty colours.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.StripCalculator
{
	/// <summary>
	/// Direction colouring: which cells are painted and flashed ("All cells", "(none)" or a column
	/// header) and the colours of an up, down, zero or undefined change.
	/// </summary>
	public struct SDirectionRecord : ILoadSave
	{
		public string PaintCellName;
		public string FlashCellName;
		public Color ChangeUp, ChangeDown, ChangeZero, ChangeUndefined;

		public static SDirectionRecord CreateDefault()
		{
			SDirectionRecord r = new SDirectionRecord();
			r.PaintCellName = "All cells";
			r.FlashCellName = "All cells";
			r.ChangeUp = Color.Green;
			r.ChangeDown = Color.Red;
			r.ChangeZero = Color.Black;
			r.ChangeUndefined = Color.Black;
			return r;
		}

		#region ILoadSave Members
		/// <summary>
		/// Load overwrites the fields of this struct in place. It must be called on the variable
		/// itself, because calling it on a copy, such as a boxed ILoadSave, changes only that copy.
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);
			// The keys read here must match the keys Save writes. Each Get result is cast
			// directly, so the stored values must be a string or a Color.
			NamedValues nV = (NamedValues)adapter.Deserialize();
			PaintCellName = (string)nV.Get("PaintCellName");
			FlashCellName = (string)nV.Get("FlashCellName");
			ChangeUp = (Color)nV.Get("ChangeUp");
			ChangeDown = (Color)nV.Get("ChangeDown");
			ChangeZero = (Color)nV.Get("ChangeZero");
			ChangeUndefined = (Color)nV.Get("ChangeUndefined");
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);
			NamedValues nV = new NamedValues("Direction");
			nV.Add("PaintCellName", PaintCellName);
			nV.Add("FlashCellName", FlashCellName);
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
