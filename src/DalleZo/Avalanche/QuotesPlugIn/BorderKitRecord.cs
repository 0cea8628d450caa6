/*
 * Keeps one border kit per cell type (alternate, default, title, header) and owns each one. Every
 * setter disposes the kit it replaces and stores a clone of the given value, never the caller's
 * object. Get and Set map an ECellType to the matching slot. Load and Save stream the four kits in
 * the fixed order alternate, default, title, header, so both must keep that order.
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
	public class BorderKitRecord : IDisposable, ILoadSave
	{
		/// <summary>
		/// All four slots start null until a setter or Load fills them.
		/// </summary>
		private IBorderKit myAlternate = null;
		private IBorderKit myDefault = null;
		private IBorderKit myTitle = null;
		private IBorderKit myHeader = null;

		public BorderKitRecord()
		{
		}
		
		/// <summary>
		/// Goes through the setters, so the copy holds its own clones rather than sharing kits with
		/// this record.
		/// </summary>
		public BorderKitRecord Clone()
		{
			BorderKitRecord cln = new BorderKitRecord();
			cln.Alternate = Alternate;
			cln.Default = Default;
			cln.Title = Title;
			cln.Header = Header;
			return cln;
		}

		/// <summary>
		/// Slots that are still null are skipped.
		/// </summary>
		public void Dispose()
		{
			if (myAlternate!=null) myAlternate.Dispose();
			if (myDefault!=null) myDefault.Dispose();
			if (myTitle!=null) myTitle.Dispose();
			if (myHeader!=null) myHeader.Dispose();
		}
		
		public IBorderKit Alternate
		{
			get { return myAlternate; }
			// The old kit is disposed before the clone is stored; the caller keeps ownership of
			// value.
			set
			{
				Param.NotNull(value);
				if (myAlternate!=null) myAlternate.Dispose();
				myAlternate = value.Clone();
			}
		}

		public IBorderKit Default
		{
			get { return myDefault; }
			set
			{
				Param.NotNull(value);
				if (myDefault!=null) myDefault.Dispose();
				myDefault = value.Clone();
			}
		}

		public IBorderKit Title
		{
			get { return myTitle; }
			set
			{
				Param.NotNull(value);
				if (myTitle!=null) myTitle.Dispose();
				myTitle = value.Clone();
			}
		}

		public IBorderKit Header
		{
			get { return myHeader; }
			set
			{
				Param.NotNull(value);
				if (myHeader!=null) myHeader.Dispose();
				myHeader = value.Clone();
			}
		}

		/// <summary>
		/// A cell type outside the four listed falls back to the default kit.
		/// </summary>
		internal IBorderKit Get(ECellType cellType)
		{
			switch (cellType)
			{
				case ECellType.Alternate: return Alternate;
				case ECellType.Default:   return Default;
				case ECellType.Title:     return Title;
				case ECellType.Header:    return Header;
				default: return Default; 
			}
		}

		/// <summary>
		/// Unlisted cell types are ignored, leaving every slot unchanged.
		/// </summary>
		internal void Set(ECellType cellType, IBorderKit val)
		{
			switch (cellType)
			{
				case ECellType.Alternate: Alternate = val; break;
				case ECellType.Default: Default = val; break;
				case ECellType.Title: Title = val; break;
				case ECellType.Header: Header = val; break;
			}
		}
		
		// Load and Save
		public void Load(IFormatter formatter, Stream stream)
		{
			// Each old kit is disposed before its replacement is read, and the reads follow the
			// order Save writes.
			using (LoadSaveSerializer serializer = new LoadSaveSerializer(formatter, stream))
			{
				if (myAlternate!=null) myAlternate.Dispose();
				myAlternate = (IBorderKit)serializer.Load();
				if (myDefault!=null) myDefault.Dispose();
				myDefault = (IBorderKit)serializer.Load();
				if (myTitle!=null) myTitle.Dispose();
				myTitle = (IBorderKit)serializer.Load();
				if (myHeader!=null) myHeader.Dispose();
				myHeader = (IBorderKit)serializer.Load();
			}
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			using (LoadSaveSerializer serializer = new LoadSaveSerializer(formatter, stream))
			{
				serializer.Save(Alternate);
				serializer.Save(Default);
				serializer.Save(Title);
				serializer.Save(Header);
			}
		}
	}
}
