/*
 * Holds per-PlotStyle additional settings in a DictionaryBase and writes them to and reads them
 * from XML. For each style, Save writes the style element, a Type element holding the settings'
 * name, and then the settings' own content. Read reverses this: it looks the name up in
 * AdditionalSettingsCatalogue and invokes that type's XmlReader constructor.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Xml;

using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts {
  [Serializable]
  public class PlotStyleAdditionalSettings : DictionaryBase, Saveable {
    public PlotStyleAdditionalSettings() {
    }

    /// <summary>
    /// Copies references only, so the new instance shares the same settings objects with
    /// otherSettings.
    /// </summary>
    public PlotStyleAdditionalSettings(PlotStyleAdditionalSettings otherSettings) {
      foreach (Object obj in otherSettings.Dictionary.Keys) {
        Dictionary[obj] = otherSettings.Dictionary[obj];
      }
    }

    public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, DalleZo.Utility.Undo.ObjectPathManager pathManager) {
      using (XmlWriteBlock block = new XmlWriteBlock(writer, "PlotStyleAdditionalSettings")) {
        writer.WriteAttributeString("Version", "1");

        foreach (PlotStyle style in Dictionary.Keys) {
          PlotStyle.SavePlotStyle(writer, "PlotStyle", style);
          AdditionalSettings settings = this[style];
          // Each value is cast to Saveable two lines below, so the check runs before that cast.
          Param.Check(settings is Saveable);

          String name = settings.GetName();
          // Read passes this name to AdditionalSettingsCatalogue.Get, so it must contain a
          // registered key for the entry to load again.
          XmlUtils.WriteAttributeOnlyElement(writer, "Type", name);

          ((Saveable)settings).Save(writer, sharedObjects, pathManager);
        }
      }
    }

    public static PlotStyleAdditionalSettings Read(XmlReader reader) {
      PlotStyleAdditionalSettings settings = new PlotStyleAdditionalSettings();
      using (XmlReadBlock block = new XmlReadBlock(reader, "PlotStyleAdditionalSettings")) {
        int version = int.Parse(block.GetAttribute("Version"));

        while (reader.IsEmptyElement) {
          PlotStyle style = PlotStyle.ReadPlotStyle(reader, "PlotStyle");

          String type = XmlUtils.ReadAttributeOnlyElement(reader, "Type");
          Type settingsType = AdditionalSettingsCatalogue.Get(type);
          // A name the catalogue does not know is rejected here, before any reflection is tried.
          Param.NotNull(settingsType);
          // Only types with a constructor that takes an XmlReader are built; for any other type,
          // no entry is added for this style.
          ConstructorInfo info = settingsType.GetConstructor(new Type[] { typeof(XmlReader) });
          if (info != null) {
            AdditionalSettings obj = (AdditionalSettings)info.Invoke(new Object[] { reader });
            settings[style] = obj;
          }
        }
      }
      return settings;
    }

    public bool Contains(PlotStyle key) {
      return Dictionary.Contains(key);
    }

    public AdditionalSettings this[PlotStyle key] {
      get {
        return (AdditionalSettings)Dictionary[key];
      }
      // Assigning null removes the key, so the dictionary never holds null. Reading a missing key
      // returns null, because the underlying Hashtable returns null.
      set {
        if (value == null) {
          Dictionary.Remove(key);
        } else {
          Dictionary[key] = value;
        }
      }
    }
  }
}
