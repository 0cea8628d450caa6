using System;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.SpreadMatrix
{
	/// <summary>
	/// Border kits for unselected (Normal) and selected cells.
	/// </summary>
	public class BorderKitRecord2 : IDisposable, ILoadSave
	{
		private BorderKitRecord myNormal = new BorderKitRecord();
		private BorderKitRecord mySelected = new BorderKitRecord();

		public BorderKitRecord2()
		{
		}

		public BorderKitRecord2 Clone()
		{
			BorderKitRecord2 clone = new BorderKitRecord2();
			clone.Normal = Normal;
			clone.Selected = Selected;
			return clone;
		}

		public void Dispose()
		{
			myNormal.Dispose();
			mySelected.Dispose();
		}

		/// <summary>
		/// Stores a clone of the value, so assigning a record's own Normal to its Selected gives two
		/// independent sets of kits.
		/// </summary>
		public BorderKitRecord Normal
		{
			get { return myNormal; }
			set { Param.NotNull(value); BorderKitRecord clone = value.Clone(); myNormal.Dispose(); myNormal = clone; }
		}

		public BorderKitRecord Selected
		{
			get { return mySelected; }
			set { Param.NotNull(value); BorderKitRecord clone = value.Clone(); mySelected.Dispose(); mySelected = clone; }
		}

		internal BorderKitRecord Get(bool isSelected)
		{
			return isSelected ? Selected : Normal;
		}

		#region ILoadSave Members
		public void Load(IFormatter formatter, Stream stream)
		{
			myNormal.Load(formatter, stream);
			mySelected.Load(formatter, stream);
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			myNormal.Save(formatter, stream);
			mySelected.Save(formatter, stream);
		}
		#endregion
	}
}
