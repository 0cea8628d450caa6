/*
 * Reads and writes the weather map catalogue as XML and runs maintenance over it. Parse loads a
 * WeatherMaps document whose Keys hold Key entries and whose Category elements hold WeatherMap
 * entries, each with optional Overlays; element names match case-insensitively, unknown elements
 * are skipped, and only records reporting IsValid are kept. SaveInfoToXmlDocument writes the same
 * layout back, so ReadFromFile and SaveToFile round-trip a collection. The size update methods
 * download every map or key image, copy its real size into the record and report progress through
 * an optional callback.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Xml;
using DalleZo.Utility;

namespace DalleZo.Avalanche.WeatherMapSuite
{
	internal class WeatherMapInfoUtility
	{
		public static WeatherMapInfoCollection Parse(Stream s)
		{
			XmlTextReader xr = new XmlTextReader(s);
			// External resolution is switched off on both reader and document so loading never
			// fetches DTDs or entities referenced by the input.
			xr.XmlResolver = null;

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(xr);

			return CreateInfoFromXmlDocument(doc);
		}

		public static WeatherMapInfoCollection ReadFromFile(string fileName)
		{
			FileStream fs = null;
			try
			{
				// The file is opened read-only with read sharing, and the finally block closes it
				// whether Parse returns or throws.
				fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				return Parse(fs);
			}
			finally
			{
				if(fs != null)
					fs.Close();
			}
		}

		public static void SaveToStream(WeatherMapInfoCollection wmCollection, Stream s, Encoding encoding)
		{
			XmlDocument xmlDoc = SaveInfoToXmlDocument(wmCollection);
			XmlTextWriter xw = new XmlTextWriter(s, encoding);

			xmlDoc.Save(xw);
		}

		/// <summary>
		/// Writes only what SaveInfoToXmlDocument emits, in the form the parser reads.
		/// </summary>
		public static void SaveToFile(WeatherMapInfoCollection wmCollection, string fName)
		{
			XmlDocument xmlDoc = SaveInfoToXmlDocument(wmCollection);
			xmlDoc.Save(fName);
		}
		
		public static WeatherMapInfoCollection GetEnabledCollection(WeatherMapInfoCollection fullCollection)
		{
			// Each record is kept only if IsEnabled approves it through EnablementsHandler;
			// nothing is removed from fullCollection here.
			String[] allNames = fullCollection.GetAllNames();

			WeatherMapInfoCollection resultCollection = new WeatherMapInfoCollection();
			WeatherMapInfoRecord rec;
			foreach(string name in allNames)
			{
				rec = fullCollection[name];
				if(IsEnabled(rec))
					resultCollection.Add(rec);
			}
			return resultCollection;
		}

		/// <summary>
		/// Does nothing; the single-argument update overloads pass it as the callback, so they run
		/// without output.
		/// </summary>
		public static void DbgDispMsg(String msg)
		{
		}

		public static void UpdateMapSizeInfo(WeatherMapInfoCollection wmCollection)
		{
			UpdateMapSizeInfo(wmCollection, new InfoCallback(DbgDispMsg));
		}

		public static void UpdateMapSizeInfo(WeatherMapInfoCollection wmCollection, InfoCallback dispMsg)
		{
			string err = null;

			string[] wmNames = wmCollection.GetAllNames();
			
			if(dispMsg != null)
				dispMsg("Updating size info for " + wmNames.Length + " maps");

			// Totals for the final report: with 5 maps where 4 downloads succeed and 1 has a new
			// size, it reads Total maps = 5, Checked = 4, Updated = 1; failed downloads only lower
			// Checked.
			int totalCnt = wmNames.Length;
			int downloadedCnt = 0;
			int updatedCnt = 0;

			foreach(string name in wmNames)
			{
				WeatherMapInfoRecord rec = wmCollection[name];

				//download image
				Image img = HttpDownloader.DownloadImage(rec.Url, out err);
				// A null image is treated as a failed download: the reason comes back in err, the
				// record keeps its old size and the loop goes on to the next map.
				if(img != null)
				{
					downloadedCnt++;
					if(dispMsg != null)
						dispMsg(downloadedCnt + ". Processing " + rec.Url);

					if(!rec.DefaultSize.Equals(img.Size))
					{
						updatedCnt++;

						//update the size in the record
						rec.DefaultSize = img.Size;
					}

					// The image is only needed for its size, so it is disposed right after the
					// comparison.
					img.Dispose();
				}
				else
				{
					if(dispMsg != null)
					{
						dispMsg("Error downloading image: " + rec.Url);
						if(err != null)
							dispMsg("\t" + err);
					}
				}
			}

			if(dispMsg != null)
			{
				dispMsg(
					"Completed:\n" +
					"Total maps = " + totalCnt + "\n" + 
					"Checked = " +	downloadedCnt + "\n" +
					"Updated = " +	updatedCnt
					);
			}
		}

		public static void UpdateMapKeySizeInfo(WeatherMapInfoCollection wmCollection)
		{
			UpdateMapKeySizeInfo(wmCollection, new InfoCallback(DbgDispMsg));
		}

		/// <summary>
		/// Same procedure as UpdateMapSizeInfo for the entries in Keys, indexed by position, but
		/// without the closing summary message.
		/// </summary>
		public static void UpdateMapKeySizeInfo(WeatherMapInfoCollection wmCollection, InfoCallback dispMsg)
		{
			string err = null;
			int totalCnt = wmCollection.Keys.Count;
			int downloadedCnt = 0;
			int updatedCnt = 0;

			if (dispMsg != null)
				dispMsg("Updating size info for " + totalCnt + " map keys");

			for (int i = 0; i < totalCnt; i++)
			{
				WeatherMapKeyInfoRecord rec = wmCollection.Keys[i];

				//download image
				Image img = HttpDownloader.DownloadImage(rec.Url, out err);
				if (img != null)
				{
					downloadedCnt++;
					if (dispMsg != null)
						dispMsg(downloadedCnt + ". Processing " + rec.Url);

					if (!rec.DefaultSize.Equals(img.Size))
					{
						updatedCnt++;

						//update the size in the record
						rec.DefaultSize = img.Size;
					}

					img.Dispose();
				}
				else
				{
					if (dispMsg != null)
					{
						dispMsg("Error downloading image: " + rec.Url);
						if (err != null)
							dispMsg("\t" + err);
					}
				}
			}
		}

		public static void UpdateAllSizeInfo(WeatherMapInfoCollection wmCollection)
		{
			UpdateAllSizeInfo(wmCollection, new InfoCallback(DbgDispMsg));
		}

		public static void UpdateAllSizeInfo(WeatherMapInfoCollection wmCollection, InfoCallback dispMsg)
		{
			// Maps are updated before keys; the single Completed message comes after both.
			UpdateMapSizeInfo(wmCollection, dispMsg);
			UpdateMapKeySizeInfo(wmCollection, dispMsg);
			if(dispMsg != null)
				dispMsg("Completed");
		}

		private static bool IsNodeName(XmlNode node, string name)
		{
			// Names compare after ToUpper, so width, WIDTH and Width all match.
			return node.Name.ToUpper() == name.ToUpper();
		}

		private static bool HasChildNode(XmlNode node, string subNodeName)
		{
			foreach(XmlNode sub in node.ChildNodes)
			{
				if(IsNodeName(sub, subNodeName))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Removes only the first matching child and returns at once, leaving later children with
		/// the same name in place.
		/// </summary>
		private static bool RemoveChildNode(XmlNode node, string subNodeName)
		{
			foreach (XmlNode sub in node.ChildNodes)
			{
				if (IsNodeName(sub, subNodeName))
				{
					node.RemoveChild(sub);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Width and Height must both parse to positive numbers, otherwise Size.Empty is returned:
		/// Width 640 with Height missing leaves h at -1 and gives Empty, and any parse failure
		/// resets both to -1 and stops the scan.
		/// </summary>
		private static Size ParseSizeNode(XmlNode sizeNode)
		{
			int w = -1;
			int h= -1;

			foreach(XmlNode sub in sizeNode)
			{
				try
				{
					if(IsNodeName(sub, "Width"))
					{
						w = int.Parse(sub.InnerText);
					}
					else if(IsNodeName(sub, "Height"))
					{
						h = int.Parse(sub.InnerText);
					}
				}
				catch
				{
					w = h = -1;
					break;
				}
			}

			if(w <= 0 || h <= 0)
				return Size.Empty;

			return new Size(w,h);
		}

		/// <summary>
		/// The text is trimmed and read with the invariant culture; null, empty or non-numeric text
		/// yields defaultValue, so " 12 " gives 12 and "abc" gives the default.
		/// </summary>
		private static int safeParseInt(string strInt, int defaultValue)
		{
			try			
			{
				return int.Parse(strInt.Trim(), System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Anything bool.Parse rejects, including null, counts as false; the saved form from
		/// bool.ToString, True or False, reads back unchanged.
		/// </summary>
		private static bool safeParseBool(string strBool)
		{
			try			
			{
				return bool.Parse(strBool);
			}
			catch
			{
				return false;
			}
		}

		private static WeatherMapOverlayInfoRecord ParseOverlayNode(XmlNode overlayNode)
		{
			string name = null;
			string url = null;
			// Missing or unreadable Layer and RefreshIntervalInMinutes fall back to 10 and
			// SkipTopPixels to 0; Mandatory stays false when its attribute is absent.
			int layer = 10;
			int refreshIntervalInMinutes = 10;
			int skipTopPixels = 0;
			bool mandatory = false;
		
			name = overlayNode.Attributes["Name"].Value;
			XmlAttribute nestMandatoryAtt = overlayNode.Attributes["Mandatory"];
			if (nestMandatoryAtt != null)
				mandatory = safeParseBool(nestMandatoryAtt.Value);
			
			foreach(XmlNode sub in overlayNode.ChildNodes)
			{
				if(IsNodeName(sub, "Url"))
				{
					url = sub.InnerText;
				}
				else if(IsNodeName(sub, "Layer"))
				{
					layer = safeParseInt(sub.InnerText, 10);
				}
				else if(IsNodeName(sub, "RefreshIntervalInMinutes"))
				{
					refreshIntervalInMinutes = safeParseInt(sub.InnerText, 10);
				}
				else if (IsNodeName(sub, "SkipTopPixels"))
				{
					skipTopPixels = safeParseInt(sub.InnerText, 0);
				}
			}

			// An overlay without a Url child is dropped by returning null, which ParseOverlaysNode
			// skips.
			if(name == null || url == null)
				return null;

			return new WeatherMapOverlayInfoRecord(name, url, layer, refreshIntervalInMinutes, skipTopPixels, mandatory);
		}

		private static WeatherMapOverlayInfoRecordCollection ParseOverlaysNode(string mapName, XmlNode overlaysNode)
		{
			WeatherMapOverlayInfoRecordCollection resultColl = new WeatherMapOverlayInfoRecordCollection(mapName);

			foreach(XmlNode sub in overlaysNode.ChildNodes)
			{
				if(IsNodeName(sub, "Overlay"))
				{
					WeatherMapOverlayInfoRecord overlayInfo = ParseOverlayNode(sub);
					if(overlayInfo != null)
						resultColl.Add(overlayInfo);
				}
			}

			// An Overlays element with no usable Overlay entries yields null rather than an empty
			// collection, so the map is built as if it had none.
			if(resultColl.IsEmpty)
				return null;

			return resultColl;
		}


		private static WeatherMapInfoCollection CreateInfoFromXmlDocument(XmlDocument doc)
		{
			WeatherMapInfoCollection result = new WeatherMapInfoCollection();

			// Only top-level WeatherMaps elements are read; Keys and Category elements inside may
			// come in any number and order, and their contents all go into the one result.
			foreach(XmlNode root in doc.ChildNodes)
			{
				if(IsNodeName(root, "WeatherMaps"))
				{
					foreach(XmlNode node in root)
					{
						//parse keys
						if(IsNodeName(node, "Keys"))
						{
							XmlNode keysNode = node;

							foreach(XmlNode child in keysNode)
							{
								if(IsNodeName(child, "Key"))
								{
									string name = null;
									string url = null;
									Size size = Size.Empty;

									//get name from the Key attributes
									name = child.Attributes["Name"].Value;

									//parse subnodes
									foreach(XmlNode sub in child.ChildNodes)
									{
										if(IsNodeName(sub, "Url"))
										{
											url = sub.InnerText;
										}
										else if(IsNodeName(sub, "Size"))
										{
											// When Size appears more than once, the last one wins;
											// the same holds for every repeated child element in
											// these loops.
											size = ParseSizeNode(sub);
										}
									}

									WeatherMapKeyInfoRecord key = new WeatherMapKeyInfoRecord(name, url, size);
									if(key.IsValid)
										result.Keys.Add(key);
								}
							}

						}
						else if(IsNodeName(node, "Category"))
						{
							//get category name
							XmlNode catNode = node;
							foreach(XmlNode child in catNode.ChildNodes)
							{
								if( IsNodeName(child, "WeatherMap"))
								{
									string name = null;
									string catName = null;
									string enablement = null;
									string url = null;
									Size size = Size.Empty;
									string refresh = null;
									string key = null;
									WeatherMapOverlayInfoRecordCollection overlays = null;

									//get name from the WeatherMap attributes & Category attribute
									name = child.Attributes["Name"].Value;
									// The category name comes from the enclosing Category
									// element's Name attribute, so each WeatherMap takes the
									// category it is nested in.
									catName = catNode.Attributes["Name"].Value;

									//parse subnodes
									foreach(XmlNode sub in child.ChildNodes)
									{
										if(IsNodeName(sub, "Enablement"))
										{
											enablement = sub.InnerText;
										}
										else if (IsNodeName(sub, "Url"))
										{
											url = sub.InnerText;
										}
										else if(IsNodeName(sub, "Size"))
										{
											size = ParseSizeNode(sub);
										}
										else if(IsNodeName(sub, "RefreshGMT"))
										{
											refresh = sub.InnerText;
										}
										else if(IsNodeName(sub, "Key"))
										{
											key = sub.InnerText;
										}
										else if(IsNodeName(sub, "Overlays"))
										{
											overlays = ParseOverlaysNode(name, sub);
										}
									}

									WeatherMapInfoRecord wm = new WeatherMapInfoRecord(name, catName, enablement, url, size, refresh, key, overlays);
									// Records failing IsValid are dropped without notice, so one
									// malformed entry leaves the rest of the file usable.
									if(wm.IsValid)
										result.Add(wm);
								}
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Keys are written first, then one Category element per name from GetAllCategories with
		/// its maps; Key and Overlays elements appear only when the map has them, so an absent key
		/// parses back as null.
		/// </summary>
		private static XmlDocument SaveInfoToXmlDocument(WeatherMapInfoCollection wmCollection)
		{
			XmlDocument xmlDoc = new XmlDocument();

			XmlNode root = xmlDoc.CreateNode(XmlNodeType.Element, "WeatherMaps", "");

			/////////////////////////////////////////
			//save keys
			XmlNode keysNode = xmlDoc.CreateNode(XmlNodeType.Element, "Keys", "");

			for (int i = 0; i < wmCollection.Keys.Count; i++)
			{
				WeatherMapKeyInfoRecord keyRec = wmCollection.Keys[i];

				XmlNode keyNode = xmlDoc.CreateNode(XmlNodeType.Element, "Key", "");

				XmlAttribute keyName = xmlDoc.CreateAttribute("Name");
				keyName.Value = keyRec.Name;
				keyNode.Attributes.Append(keyName);

				//key url element
				XmlNode urlNode = xmlDoc.CreateNode(XmlNodeType.Element, "Url", "");
				urlNode.InnerText = keyRec.Url;
				keyNode.AppendChild(urlNode);

				//key size element
				XmlNode sizeNode = xmlDoc.CreateNode(XmlNodeType.Element, "Size", "");
				XmlNode widthNode = xmlDoc.CreateNode(XmlNodeType.Element, "Width", "");
				widthNode.InnerText = keyRec.DefaultSize.Width.ToString();
				sizeNode.AppendChild(widthNode);
				XmlNode heightNode = xmlDoc.CreateNode(XmlNodeType.Element, "Height", "");
				heightNode.InnerText = keyRec.DefaultSize.Height.ToString();
				sizeNode.AppendChild(heightNode);

				keyNode.AppendChild(sizeNode);

				keysNode.AppendChild(keyNode);
			}

			root.AppendChild(keysNode);

			/////////////////////////////////////////
			//save maps
			string[] cats = wmCollection.GetAllCategories();

			foreach(string cat in cats)
			{
				//create category node
				XmlNode catNode = xmlDoc.CreateNode(XmlNodeType.Element, "Category", "");

				XmlAttribute catName = xmlDoc.CreateAttribute("Name");
				catName.Value = cat;
				catNode.Attributes.Append(catName);

				//save maps for this category
				string[] CatMapNames = wmCollection.GetAllNamesForCategory(cat);
				foreach(string name in CatMapNames)
				{
					WeatherMapInfoRecord map = wmCollection[name];

					XmlNode mapNode = xmlDoc.CreateNode(XmlNodeType.Element, "WeatherMap", "");

					XmlAttribute mapName = xmlDoc.CreateAttribute("Name");
					mapName.Value = name;
					mapNode.Attributes.Append(mapName);

					//enablement element
					XmlNode enablement = xmlDoc.CreateNode(XmlNodeType.Element, "Enablement", "");
					enablement.InnerText = map.EnablementCode;
					mapNode.AppendChild(enablement);

					//url element
					XmlNode urlNode = xmlDoc.CreateNode(XmlNodeType.Element, "Url", "");
					urlNode.InnerText = map.Url;
					mapNode.AppendChild(urlNode);

					//refresh element
					XmlNode refreshNode = xmlDoc.CreateNode(XmlNodeType.Element, "RefreshGMT", "");
					refreshNode.InnerText = map.RefreshGMT;
					mapNode.AppendChild(refreshNode);

					//size element
					XmlNode sizeNode = xmlDoc.CreateNode(XmlNodeType.Element, "Size", "");
					XmlNode widthNode = xmlDoc.CreateNode(XmlNodeType.Element, "Width", "");
					widthNode.InnerText = map.DefaultSize.Width.ToString();
					sizeNode.AppendChild(widthNode);
					XmlNode heightNode = xmlDoc.CreateNode(XmlNodeType.Element, "Height", "");
					heightNode.InnerText = map.DefaultSize.Height.ToString();
					sizeNode.AppendChild(heightNode);

					mapNode.AppendChild(sizeNode);
					
					//key element
					if ((map.Key != null) && (map.Key.Length > 0))
					{
						XmlNode keyNode = xmlDoc.CreateNode(XmlNodeType.Element, "Key", "");
						keyNode.InnerText = map.Key;
						mapNode.AppendChild(keyNode);
					}

					//overlays element, in the form ParseOverlayNode reads
					if (map.HasOverlays)
					{
						XmlNode overlaysNode = xmlDoc.CreateNode(XmlNodeType.Element, "Overlays", "");
						for (int i = 0; i < map.Overlays.Count; i++)
						{
							WeatherMapOverlayInfoRecord overlay = map.Overlays[i];
							XmlNode overlayNode = xmlDoc.CreateNode(XmlNodeType.Element, "Overlay", "");

							XmlAttribute overlayName = xmlDoc.CreateAttribute("Name");
							overlayName.Value = overlay.Name;
							overlayNode.Attributes.Append(overlayName);
							XmlAttribute mandatory = xmlDoc.CreateAttribute("Mandatory");
							mandatory.Value = overlay.IsMandatory.ToString();
							overlayNode.Attributes.Append(mandatory);

							// safeParseInt reads with the invariant culture, so the numbers are written
							// with it too.
							XmlNode overlayUrl = xmlDoc.CreateNode(XmlNodeType.Element, "Url", "");
							overlayUrl.InnerText = overlay.Url;
							overlayNode.AppendChild(overlayUrl);
							XmlNode layerNode = xmlDoc.CreateNode(XmlNodeType.Element, "Layer", "");
							layerNode.InnerText = overlay.Layer.ToString(System.Globalization.CultureInfo.InvariantCulture);
							overlayNode.AppendChild(layerNode);
							XmlNode intervalNode = xmlDoc.CreateNode(XmlNodeType.Element, "RefreshIntervalInMinutes", "");
							// The stored interval is in milliseconds and is written as whole
							// minutes, truncating: 600000 ms gives 10, 90000 ms gives 1.
							intervalNode.InnerText = (overlay.RefreshIntervalMs / (60 * 1000)).ToString(System.Globalization.CultureInfo.InvariantCulture);
							overlayNode.AppendChild(intervalNode);
							XmlNode skipNode = xmlDoc.CreateNode(XmlNodeType.Element, "SkipTopPixels", "");
							skipNode.InnerText = overlay.SkipTopPixels.ToString(System.Globalization.CultureInfo.InvariantCulture);
							overlayNode.AppendChild(skipNode);

							overlaysNode.AppendChild(overlayNode);
						}
						mapNode.AppendChild(overlaysNode);
					}

					catNode.AppendChild(mapNode);
				}

				root.AppendChild(catNode);
			}

			// The root is attached last, after all its children are built.
			xmlDoc.AppendChild(root);
			return xmlDoc;
		}

			

		private static bool IsEnabled(WeatherMapInfoRecord rec)
		{
			if(rec == null)
				return false;

			return EnablementsHandler.Instance.AllowWeatherMap(rec.EnablementCode);
		}
	}

}
