/*
 * Holds an immutable snapshot of up colour, down colour, plot style, line width and bar count,
 * used as the additional settings of up/down plots. Save writes it as an XML block, and the
 * reading constructor restores it from current or older blocks.
 */
using System;
using System.Xml;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using System.Drawing;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Container for property setting for Candlesticks.
	/// </summary>
	[Serializable]
	public struct UpOrDownPlotAdditionalSettings : AdditionalSettings, Saveable
    {
        /// <summary>
        /// Returned by GetName, and equal to the block name that Save writes.
        /// </summary>
        public static readonly string Name = "UpOrDownPlotSettings";

		public readonly Color UpColor;

		public readonly Color DnColor;

		public readonly PlotStyleTraditional PlotStyleTraditional;

		public readonly float LineWidth;

		public readonly int NumberOfBars;

		public UpOrDownPlotAdditionalSettings(Color upColor, Color dnColor, PlotStyleTraditional plotStyleTraditional, float lineWidth,
			int numBars)
		{
			UpColor = upColor;
			DnColor = dnColor;
			PlotStyleTraditional = plotStyleTraditional;
			LineWidth = lineWidth;
			NumberOfBars = numBars;
		}

		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, DalleZo.Utility.Undo.ObjectPathManager pathManager)
		{
			using (XmlWriteBlock block = new XmlWriteBlock(writer, "UpOrDownPlotSettings"))
			{
				// Always writes version 3; the element names differ from the plot's own block, for
				// example "UpColor" rather than "Up".
				writer.WriteAttributeString("Version", "3");

				XmlUtils.WriteColorElement(writer, "UpColor", UpColor);
				XmlUtils.WriteColorElement(writer, "DnColor", DnColor);
				XmlUtils.WriteIntElement(writer, "PlotStyleTraditional", (int) PlotStyleTraditional);
				XmlUtils.WriteFloatElement(writer, "LineWidth", LineWidth);
				XmlUtils.WriteIntElement(writer, "NumberOfBars", NumberOfBars);
			}
		}

		public UpOrDownPlotAdditionalSettings(XmlReader reader)
		{
			// "candlestick" is for backward compatibility -- file format change incremented version number
			string blockName = "UpOrDownPlotSettings";
			// Also accepts the older "CandlestickSettings" block name; any other element is handed
			// to XmlReadBlock under the current name.
			if (reader.IsStartElement("CandlestickSettings"))
				blockName = "CandlestickSettings";
			using (XmlReadBlock block = new XmlReadBlock(reader, blockName))
			{
				int version = int.Parse(block.GetAttribute("Version"));
				// Elements are read in Save's order. Example: a version 1 block takes the style
				// from "IsTraditional", gets LineWidth -1 (automatic) and gets 3 bars.
				Param.Check(1 <= version && version <= 3);

				UpColor = XmlUtils.ReadColorElement(reader, "UpColor");
				DnColor = XmlUtils.ReadColorElement(reader, "DnColor");

				if (version <= 2)
				{
					bool isTraditional = XmlUtils.ReadBoolElement(reader, "IsTraditional");
					if (isTraditional)
					{
						PlotStyleTraditional = PlotStyleTraditional.Traditional;
					}
					else
					{
						PlotStyleTraditional = PlotStyleTraditional.MarketConditions;
					}
				}
				else if (version >= 3)
				{
					// Version 3 stores the style as its enum integer.
					PlotStyleTraditional = (PlotStyleTraditional) XmlUtils.ReadIntElement(reader, "PlotStyleTraditional");
				}
				else
				{
					PlotStyleTraditional = PlotStyleTraditional.Traditional;
				}

				if (version >= 2)
				{
					LineWidth = XmlUtils.ReadFloatElement(reader, "LineWidth");
				}
				else
				{
					LineWidth = -1.0f;
				}

				if (version >= 3)
				{
					NumberOfBars = XmlUtils.ReadIntElement(reader, "NumberOfBars");
				}
				else
				{
					NumberOfBars = 3;
				}
			}
		}
		
		#region AdditionalSettings

		/// <summary>
		/// Identifies the settings type by the shared Name.
		/// </summary>
		public string GetName()
		{
			return UpOrDownPlotAdditionalSettings.Name;
		}

		#endregion AdditionalSettings

	}
}
