/*
 * Base for external-data symbols that are persisted through the EasyXml reader and writer. Create
 * reads a Prefix node to pick the concrete subclass, and that subclass then reads its own fields.
 * NameComparer orders symbols by Name. Category and Description can be set to null but always read
 * back as an empty string.
 */
using System.Collections;

using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public abstract class ExtDataSymbolBase : IEasyXmlTarget
	{
		public const string ZEPrefix = "ZE@";
		public const string ExtDataPrefix = "XD@";

		private string myCategory;
		private string myDescription;

		public abstract string DisplayName { get; }
		public abstract string DisplayPath { get; }
		public abstract string DisplayAttributes { get; }

		public virtual string Name { get; set; }
		public string Category 
		{ 
			get { return myCategory == null ? string.Empty : myCategory; }
			set { myCategory = value; }
		}
		public string Description
		{
			get { return myDescription == null ? string.Empty : myDescription; }
			set { myDescription = value; }
		}

		public virtual void Write(EasyXmlWriter wr)
		{
			if (this as ExtDataSymbol != null)
			{
				((ExtDataSymbol) this).Write(wr);
			}
			else if (this as ZEDataSymbol != null)
			{
				((ZEDataSymbol) this).Write(wr);
			}
		}

		public abstract void Read(EasyXmlReader rd);

		/// <summary>
		/// A missing Prefix node defaults to ExtDataPrefix, so data without one loads as an
		/// ExtDataSymbol. Any prefix other than the two constants yields null, which callers must
		/// handle.
		/// </summary>
		public static ExtDataSymbolBase Create(EasyXmlReader rd)
		{
			string prefix = rd.SafeReadNode("Prefix", ExtDataPrefix);
			
			if (prefix == ExtDataPrefix)
			{
				return new ExtDataSymbol(rd);
			}
			else if (prefix == ZEPrefix)
			{
				return new ZEDataSymbol(rd);
			}
			return null;
		}

		public static readonly IComparer NameComparer = new ExtDataSymbolNameComparer();
		private class ExtDataSymbolNameComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return string.Compare((x as ExtDataSymbolBase).Name, (y as ExtDataSymbolBase).Name);
			}
		}
	}
}
