/*
 * Holds one font per cell type and keeps the same four UniFont objects in place. Clone and Set
 * copy settings into them through SetFont instead of swapping objects, so a font obtained from Get
 * reflects later Set calls. Load replaces the objects with newly read fonts and accepts two stream
 * layouts, while Save always writes the keyed layout.
 */
using System;
using System.Data;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.DrawingResourceKit;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;



namespace DalleZo.Avalanche.QuotesPlugIn
{
	public class FontRecord : IDisposable, ILoadSave
	{
		/// <summary>
		/// Each slot is created up front, so the getters never return null before Load.
		/// </summary>
		private UniFont myAlternate = new UniFont();
		private UniFont myDefault = new UniFont();
		private UniFont myTitle = new UniFont();
		private UniFont myHeader = new UniFont();

		public FontRecord()
		{
		}
		
		public FontRecord Clone()
		{
			FontRecord cln = new FontRecord();
			cln.Alternate.SetFont(Alternate);
			cln.Default.SetFont(Default);
			cln.Title.SetFont(Title);
			cln.Header.SetFont(Header);
			return cln;
		}

		public void Dispose()
		{
			if (myAlternate!=null) myAlternate.Dispose();
			if (myDefault!=null) myDefault.Dispose();
			if (myTitle!=null) myTitle.Dispose();
			if (myHeader!=null) myHeader.Dispose();
		}

		public UniFont Alternate
		{
			get { return myAlternate; }
		}

		public UniFont Default
		{
			get { return myDefault; }
		}

		public UniFont Title
		{
			get { return myTitle; }
		}

		public UniFont Header
		{
			get { return myHeader; }
		}
		
		/// <summary>
		/// Unlisted cell types fall back to the default font.
		/// </summary>
		internal UniFont Get(ECellType cellType)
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
		/// Copies val's settings into the existing object; unlisted cell types change nothing.
		/// </summary>
		internal void Set(ECellType cellType, UniFont val)
		{
			switch (cellType)
			{
				case ECellType.Alternate: Alternate.SetFont(val); break;
				case ECellType.Default: Default.SetFont(val); break;
				case ECellType.Title: Title.SetFont(val); break;
				case ECellType.Header: Header.SetFont(val); break;
			}
		}
		
		
		// Load and Save
		
		private UniFont loadFont(IFormatter formatter, Stream stream)
		{
			// The first value decides the layout. A NamedValues entry holds the family name, size
			// and style by key. Anything else is read as the family name string, followed by a
			// float size and an int style as separate entries.
			object o = formatter.Deserialize(stream);
			if (!(o is NamedValues))
			{
				string n = (string)o;
				float s = (float)formatter.Deserialize(stream);
				int iStyle = (int)formatter.Deserialize(stream);
				return new UniFont(n, s, (FontStyle)iStyle);
			}
			else
			{
				NamedValues nv = (NamedValues)o;
				string n = nv.GetString("FamilyName");
				float s = nv.GetFloat("Size");
				FontStyle fs = (FontStyle)nv["Style"];
				return new UniFont(n, s, fs);
			}
		}

		private void saveFont(IFormatter formatter, Stream stream, UniFont font)
		{
			// Fonts are written only in the keyed layout, which the second branch of loadFont
			// reads back.
			NamedValues nv = new NamedValues("FontInfo");
			nv["FamilyName"] = font.FamilyName;
			nv["Size"] = font.Size;
			nv["Style"] = font.Style;
			formatter.Serialize(stream, nv);
		}
		
		public void Load(IFormatter formatter, Stream stream)
		{
			if (myAlternate!=null) myAlternate.Dispose();
			myAlternate = loadFont(formatter, stream);
			if (myDefault!=null) myDefault.Dispose();
			myDefault = loadFont(formatter, stream);
			if (myTitle!=null) myTitle.Dispose();
			myTitle = loadFont(formatter, stream);
			if (myHeader!=null) myHeader.Dispose();
			myHeader = loadFont(formatter, stream);
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			saveFont(formatter, stream, Alternate);
			saveFont(formatter, stream, Default);
			saveFont(formatter, stream, Title);
			saveFont(formatter, stream, Header);
		}
	}
}
