/*
 * Pairs two BorderKitRecord objects, one for normal cells and one for selected cells, with the
 * same clone-on-set ownership as the inner record. Load and Save stream normal first, then
 * selected.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.DrawingResourceKit;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;



namespace DalleZo.Avalanche.QuotesPlugIn
{
	public class BorderKitRecord2 : IDisposable, ILoadSave
	{
		private BorderKitRecord myNormal;
		private BorderKitRecord mySelected;

		/// <summary>
		/// Both records are created empty here, so Load can call into them without null checks.
		/// </summary>
		public BorderKitRecord2()
		{
			myNormal = new BorderKitRecord();
			mySelected = new BorderKitRecord();
		}
		
		public BorderKitRecord2 Clone()
		{
			BorderKitRecord2 cln = new BorderKitRecord2();
			cln.Normal = Normal;
			cln.Selected = Selected;
			return cln;
		}

		public void Dispose()
		{
			if (myNormal!=null) myNormal.Dispose();
			if (mySelected!=null) mySelected.Dispose();
		}
		
		public BorderKitRecord Normal
		{
			get { return myNormal; }
			set
			{
				Param.NotNull(value);
				if (myNormal!=null) myNormal.Dispose();
				myNormal = value.Clone();
			}
		}

		public BorderKitRecord Selected
		{
			get { return mySelected; }
			set
			{
				Param.NotNull(value);
				if (mySelected!=null) mySelected.Dispose();
				mySelected = value.Clone();
			}
		}

		/// <summary>
		/// Picks the selected or the normal record from the flag.
		/// </summary>
		internal BorderKitRecord Get(bool isSelected)
		{
			return isSelected ? Selected : Normal;
		}

		internal void Set(bool isSelected, BorderKitRecord val)
		{
			if (isSelected) Selected = val;
			else Normal = val;
		}
		
		// Load and Save
		public void Load(IFormatter formatter, Stream stream)
		{
			myNormal.Load(formatter, stream);
			mySelected.Load(formatter, stream);

			// Only the normal header is tested. When it is a BorderKitGradient, both headers are
			// replaced by BorderKitHeader objects, with false for normal and true for selected.
			if (myNormal.Header is BorderKitGradient)
			{
				myNormal.Header.Dispose();
				myNormal.Header = new BorderKitHeader(false);
				mySelected.Header.Dispose();
				mySelected.Header = new BorderKitHeader(true);
			}
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			myNormal.Save(formatter, stream);
			mySelected.Save(formatter, stream);
		}
	}
}
