using System;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.StripCalculator
{
	/// <summary>
	/// Border kits of the four cell types. Each setter stores a clone, so the record owns its kits.
	/// </summary>
	public class BorderKitRecord : IDisposable, ILoadSave
	{
		private IBorderKit myAlternate = null;
		private IBorderKit myDefault = null;
		private IBorderKit myTitle = null;
		private IBorderKit myHeader = null;

		public BorderKitRecord()
		{
		}

		public BorderKitRecord Clone()
		{
			BorderKitRecord clone = new BorderKitRecord();
			clone.Alternate = Alternate;
			clone.Default = Default;
			clone.Title = Title;
			clone.Header = Header;
			return clone;
		}

		public void Dispose()
		{
			if (myAlternate != null) myAlternate.Dispose();
			if (myDefault != null) myDefault.Dispose();
			if (myTitle != null) myTitle.Dispose();
			if (myHeader != null) myHeader.Dispose();
		}

		private static IBorderKit replace(IBorderKit old, IBorderKit value)
		{
			Param.NotNull(value);
			IBorderKit clone = value.Clone();
			if (old != null) old.Dispose();
			return clone;
		}

		public IBorderKit Alternate
		{
			get { return myAlternate; }
			set { myAlternate = replace(myAlternate, value); }
		}

		public IBorderKit Default
		{
			get { return myDefault; }
			set { myDefault = replace(myDefault, value); }
		}

		public IBorderKit Title
		{
			get { return myTitle; }
			set { myTitle = replace(myTitle, value); }
		}

		public IBorderKit Header
		{
			get { return myHeader; }
			set { myHeader = replace(myHeader, value); }
		}

		/// <summary>
		/// Cell types other than the four listed get the Default border.
		/// </summary>
		internal IBorderKit Get(ECellType cellType)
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
			using (LoadSaveSerializer serializer = new LoadSaveSerializer(formatter, stream))
			{
				Dispose();
				myAlternate = (IBorderKit)serializer.Load();
				myDefault = (IBorderKit)serializer.Load();
				myTitle = (IBorderKit)serializer.Load();
				myHeader = (IBorderKit)serializer.Load();
			}
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			using (LoadSaveSerializer serializer = new LoadSaveSerializer(formatter, stream))
			{
				serializer.Save(myAlternate);
				serializer.Save(myDefault);
				serializer.Save(myTitle);
				serializer.Save(myHeader);
			}
		}
		#endregion
	}
}
