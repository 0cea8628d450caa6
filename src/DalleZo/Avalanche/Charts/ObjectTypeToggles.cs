/*
 * Records which object types are switched off; every type not recorded counts as on. Only the
 * switched-off types are kept and saved, each saved under its short type name. Read rebuilds the
 * set by looking each name up in the annotation tools type catalogue.
 */
using System;
using System.Collections;
using System.Xml;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class ObjectTypeToggles : Saveable
	{
		/// <summary>
		/// Holds only the types whose toggle is false, so a new instance reports true for every
		/// type.
		/// </summary>
		private ArrayList myTypesWithToggleReset;
		public ObjectTypeToggles()
		{
			myTypesWithToggleReset = new ArrayList();
		}
		public bool this[Type key] 
		{
			get
			{
				return !myTypesWithToggleReset.Contains(key);
			}
			// The list changes only when the state really changes, so it never holds the same type
			// twice and setting the current value does nothing.
			set
			{
				if (value && myTypesWithToggleReset.Contains(key))
				{
					myTypesWithToggleReset.Remove(key);
				}
				else if (!value && !myTypesWithToggleReset.Contains(key))
				{
					myTypesWithToggleReset.Add(key);
				}
			}
		}
		public void Save(
			XmlWriter writer,
			ObjectToIdMap sharedObjects,
			ObjectPathManager pathManager)
		{
			using (XmlWriteBlock writeBlock = new XmlWriteBlock(writer, "ObjectTypeToggles"))
			{
				writer.WriteAttributeString("Version", "1");
				for (int k = 0; k < myTypesWithToggleReset.Count; ++k)
				{
					Type type = (Type)myTypesWithToggleReset[k];
					// Only the short type name is written, so Read has to resolve it through the
					// type catalogue and not by full name.
					XmlUtils.WriteAttributeOnlyElement(writer, "Type", type.Name);
				}
			}
		}
		public static ObjectTypeToggles Read(
			XmlReader reader)
		{
			ObjectTypeToggles objectTypeToggles = new ObjectTypeToggles();
			PlugInManager.TypeCatalogue typeCatalogue = PlugInManager.Instance.GetAnnotationToolsTypeCatalogue();
			using (XmlReadBlock readBlock = new XmlReadBlock(reader, "ObjectTypeToggles"))
			{
				int version = int.Parse(readBlock.GetAttribute("Version"));
				while (reader.IsEmptyElement)
				{
					string typeNameShort = XmlUtils.ReadAttributeOnlyElement(reader, "Type");
					Type type = typeCatalogue.Get(typeNameShort);
					// Each saved name becomes a switched-off type again; types not saved stay on
					// by default.
					objectTypeToggles[type] = false;
				}
			}
			return objectTypeToggles;
		}
	}
}
