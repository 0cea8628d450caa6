using System;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.UniversalGDI;

namespace DalleZo.Avalanche.StripCalculator
{
	/// <summary>
	/// Fonts of the four cell types. The record owns its UniFont objects.
	/// </summary>
	public class FontRecord : IDisposable, ILoadSave
	{
		private UniFont myAlternate = new UniFont();
		private UniFont myDefault = new UniFont();
		private UniFont myTitle = new UniFont();
		private UniFont myHeader = new UniFont();

		public FontRecord()
		{
		}

		/// <summary>
		/// The clone gets its own UniFont objects set from this record's fonts.
		/// </summary>
		public FontRecord Clone()
		{
			FontRecord clone = new FontRecord();
			clone.Alternate.SetFont(Alternate);
			clone.Default.SetFont(Default);
			clone.Title.SetFont(Title);
			clone.Header.SetFont(Header);
			return clone;
		}

		public void Dispose()
		{
			myAlternate.Dispose();
			myDefault.Dispose();
			myTitle.Dispose();
			myHeader.Dispose();
		}

		public UniFont Alternate { get { return myAlternate; } }
		public UniFont Default { get { return myDefault; } }
		public UniFont Title { get { return myTitle; } }
		public UniFont Header { get { return myHeader; } }

		/// <summary>
		/// Cell types other than the four listed get the Default font.
		/// </summary>
		internal UniFont Get(ECellType cellType)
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
		private static void loadFont(IFormatter formatter, Stream stream, UniFont font)
		{
			NamedValues nV = (NamedValues)formatter.Deserialize(stream);
			font.SetFont(nV.GetString("FamilyName"), nV.GetFloat("Size"), (FontStyle)nV["Style"]);
		}

		private static void saveFont(IFormatter formatter, Stream stream, UniFont font)
		{
			NamedValues nV = new NamedValues("FontInfo");
			nV["FamilyName"] = font.FamilyName;
			nV["Size"] = font.Size;
			nV["Style"] = font.Style;
			formatter.Serialize(stream, nV);
		}

		public void Load(IFormatter formatter, Stream stream)
		{
			loadFont(formatter, stream, myAlternate);
			loadFont(formatter, stream, myDefault);
			loadFont(formatter, stream, myTitle);
			loadFont(formatter, stream, myHeader);
		}

		public void Save(IFormatter formatter, Stream stream)
		{
			saveFont(formatter, stream, myAlternate);
			saveFont(formatter, stream, myDefault);
			saveFont(formatter, stream, myTitle);
			saveFont(formatter, stream, myHeader);
		}
		#endregion
	}
}
