using System;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.SpreadMatrix
{
	/// <summary>
	/// Horizontal and vertical grid lines of the grid.
	/// </summary>
	public struct SGridLinesRecord : ILoadSave
	{
		public SLineRecord Horizontal;
		public SLineRecord Vertical;

		public static SGridLinesRecord CreateDefault()
		{
			SGridLinesRecord r = new SGridLinesRecord();
			r.Horizontal = SLineRecord.CreateDefault();
			r.Vertical = SLineRecord.CreateDefault();
			return r;
		}

		#region ILoadSave Members
		public void Load(IFormatter formatter, Stream stream)
		{
			Horizontal.Load(formatter, stream);
			Vertical.Load(formatter, stream);
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			Horizontal.Save(formatter, stream);
			Vertical.Save(formatter, stream);
		}
		#endregion
	}
}
