/*
 * Lets the user pick a data source, a report, observations and attribute values from the shared
 * ZEDataManager, and assembles them into a ZEDataSymbol. Every manager request is answered by an
 * event handled here, and each handler sends the next request in a chain: sources, reports,
 * observations, attributes plus per-observation information, attribute values, conversions.
 * requestsCount counts requests in flight. The ZE panel is disabled when a request goes out and
 * enabled again when the count returns to zero or an error arrives. In edit mode myEditSymbol
 * holds a clone whose saved choices the handlers restore along the chain; any user selection
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DalleZo.Avalanche.ExtDataKitSuite.DataDirectService;
using DalleZo.Avalanche.ExtDataKitSuite;
using System.ServiceModel;
using System.Xml;
using System.IO;


namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public partial class ZEDataSelectionControl : UserControl
	{
		/// <summary>
		/// Reading builds a new ZEDataSymbol from the text boxes, the selected source and report,
		/// the chosen attribute values and the observation mappings. Writing starts edit mode from
		/// a clone of the given symbol.
		/// </summary>
		public ZEDataSymbol ZeDataSymbol
		{
			get
			{
				ZEDataSymbol zeSymbol = new ZEDataSymbol();
				// Each attribute taken from myAttributeValues carries only the single value the
				// user picked, not the full list of values.
				zeSymbol.Attributes = myAttributeValues.Values.ToList();
				zeSymbol.Category = tbCategory.Text;
				zeSymbol.DataReport = mySelectedDataReport;
				zeSymbol.DataSource = mySelectedDataSource;
				zeSymbol.Description = tbDescription.Text;
				zeSymbol.Name = tbSymbol.Text;
				zeSymbol.ObservationMapping = myMappings.Values.ToList();
				return zeSymbol;
			}
			set
			{
				
				// The clone leaves the caller's symbol untouched while the handlers read and
				// replace mapping data. The disabled name box keeps the edited symbol's name
				// fixed.
				myEditSymbol = value.Clone();
				tbSymbol.Enabled = false;
				tbSymbol.Text = myEditSymbol.Name;
				tbCategory.Text = myEditSymbol.Category;
				tbDescription.Text = myEditSymbol.Description;
				// Keyed by observation Key; two mappings with the same key make ToDictionary throw
				// ArgumentException.
				myMappings = myEditSymbol.ObservationMapping.ToDictionary(m=> m.Observation.Key);
				// Has an effect only if sources are already in the combo; otherwise
				// BindDataSources calls it when the source list arrives.
				SelectEditDataSource();

			}
		}
		 


		/// <summary>
		/// Attribute Value to attribute with the full list of values still available; rebuilt on
		/// every attribute-values reply.
		/// </summary>
		Dictionary<String, ZEDataAttribute> myAttributes = new Dictionary<String, ZEDataAttribute>();
		/// <summary>
		/// Attribute Value to the original attribute the user has fixed; clearing uses it to put
		/// the attribute back into lbAttributes.
		/// </summary>
		Dictionary<String, ZEDataAttribute> mySetAttributes = new Dictionary<String, ZEDataAttribute>();
		/// <summary>
		/// Attribute Value to a copy holding only the chosen value; sent as the filter on later
		/// requests and exported through ZeDataSymbol.
		/// </summary>
		Dictionary<String, ZEDataAttribute> myAttributeValues = new Dictionary<String, ZEDataAttribute>();

		ZEDataSymbol myEditSymbol;
		/// <summary>
		/// Conversion name to conversion, taken from the latest numerator (true) conversions reply;
		/// the next field does the same for the denominator (false).
		/// </summary>
		Dictionary<string, ZEDataConversion> myNumeratorConversions;
		Dictionary<string, ZEDataConversion> myDenominatorConversions;
		/// <summary>
		/// Incremented before each manager request and decremented in the matching handler.
		/// Example: an observations reply listing 3 observations subtracts 1, then adds 1 for
		/// attributes and 3 for information, so 4 replies must arrive before the panel is enabled.
		/// </summary>
		int requestsCount;

		public ZEDataSelectionControl()
		{
			InitializeComponent();
			InitializeServiceEvents();
			cbDataSources.SelectedIndexChanged += new EventHandler(cbDataSources_SelectedIndexChanged);
			// The aggregation combo is bound to every ZEObservationAggregation in All and shows
			// each one's DisplayName.
			cbAggregationMethod.DataSource = ZEObservationAggregation.All.ToList();
			cbAggregationMethod.DisplayMember = "DisplayName";

			if (myEditSymbol != null && myEditSymbol.ObservationMapping.Count > 0)
			{
				var observation = myEditSymbol.ObservationMapping.First();
				if (observation.Observation != null && observation.Observation.DataInformation != null)
				{
					cbAggregationMethod.SelectedItem = observation.Observation.DataInformation.ObservationAggregarion;
				}
			}


		}

		void cbDataSources_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// A disabled panel disables all its children (the source, attribute and option controls
		/// and the buttons); the symbol, category and description boxes sit outside it.
		/// </summary>
		private void EnableZEControls(bool enable)
		{
			pnlZEControls.Enabled = enable;
		}


		
		/// <summary>
		/// Subscribes nine handlers to the singleton manager; Dispose removes the same nine, so any
		/// new subscription needs a matching removal there. Then it starts the chain. Cached
		/// sources are bound at once. If none are cached, it requests them when connected;
		/// otherwise it calls Connect, and ConnectedEvent carries on.
		/// </summary>
		private void InitializeServiceEvents()
		{
			ZEDataManager zeManager = ZEDataManager.Instance;
			zeManager.ZEDataAllAttributesReceivedEvent += new ZEDataAllAttributesReceivedDelegate(zeManager_ZEDataAllAttributesReceivedEvent);
			zeManager.ZEDataAttributeValuesReceivedEvent += new ZEDataAttributeValuesReceivedDelegate(zeManager_ZEDataAttributeValuesReceivedEvent);
			zeManager.ZEDataObservationsReceivedEvent += new ZEDataObservationsReceivedDelegate(zeManager_ZEDataObservationsReceivedEvent);
			zeManager.ZEDataReportsReceivedEvent += new ZEDataReportsReceivedDelegate(zeManager_ZEDataReportsReceivedEvent);
			zeManager.ZEDataSourcesReceivedEvent += new ZEDataSourcesReceivedDelegate(zeManager_ZEDataSourcesReceivedEvent);
			zeManager.ZEInformationReceivedEvent += new ZEInformationReceivedDelegate(zeManager_ZeInformationReceivedEvent);
			zeManager.ZEDataReceivedEvent += new ZEDataReceived(zeManager_ZEDataReceivedEvent);
			zeManager.ConnectedEvent += new ZEDataConnectedDelegate(zeManager_ConnectedEvent);
			zeManager.ZEDataConversionsReceivedEvent += new ZEConversionsReceivedDelegate(zeManager_ZEDataConversionsReceivedEvent);
			if (zeManager.DataSources == null || zeManager.DataSources.Count == 0)
			{
				if (zeManager.ConnectionStatus == DalleZo.Avalanche.KitSupport.EConnectionStatus.Connected)
				{
					EnableZEControls(false);
					requestsCount++;
					zeManager.RequestDataSources(null);
				}
				else
					zeManager.Connect();
			}
			else
				BindDataSources(zeManager.DataSources.Values.ToList());
		}

		/// <summary>
		/// userData is the bool passed to RequestConversion: true fills the numerator combo, false
		/// the denominator. The combo lists the observation's current value, when set, followed by
		/// every conversion name in the reply. Example: current "A" and reply names "B", "C" give
		/// the items A, B, C.
		/// </summary>
		void zeManager_ZEDataConversionsReceivedEvent(List<ZEDataConversion> zeConversions, Exception error, object userData)
		{
			if (error == null)
			{
				requestsCount--;
				List<string> supportedConversions = new List<string>();
				bool isNum = (bool)userData;
				if (isNum)
				{
					if (myObservation != null && myObservation.DataInformation != null && myObservation.DataInformation.Numerator != null)
					{
						supportedConversions.Add(myObservation.DataInformation.Numerator);
					}
					// Duplicate conversion names make ToDictionary throw ArgumentException.
					myNumeratorConversions = zeConversions.ToDictionary(c => c.Name);
					supportedConversions.AddRange(zeConversions.Select(c => c.Name));
					// Binding the list selects its first item. In edit mode the saved numerator
					// then replaces that selection, and SetNumerator copies the result into every
					// mapping.
					cbNumerator.DataSource = supportedConversions;

					if (myEditSymbol != null && myEditSymbol.ObservationMapping.Count > 0)
					{
						var observation = myEditSymbol.ObservationMapping.First();
						if (observation.Observation != null && observation.Observation.DataInformation != null)
						{
							cbNumerator.SelectedItem = observation.Observation.DataInformation.Numerator;
						}
					}
					
					SetNumerator();
				}
				else
				{
					if (myObservation != null && myObservation.DataInformation != null && myObservation.DataInformation.Denominator != null)
					{
						supportedConversions.Add(myObservation.DataInformation.Denominator);
					}
					myDenominatorConversions = zeConversions.ToDictionary(c => c.Name);
					supportedConversions.AddRange(zeConversions.Select(c => c.Name));
					// Same steps as the numerator branch; SetDenominator then writes only to
					// mappings that already have a denominator.
					cbDenominator.DataSource = supportedConversions;
					
					if (myEditSymbol != null && myEditSymbol.ObservationMapping.Count > 0)
					{
						var observation = myEditSymbol.ObservationMapping.First();
						if (observation.Observation != null && observation.Observation.DataInformation != null)
						{
							cbDenominator.SelectedItem = observation.Observation.DataInformation.Denominator;
						}
					}
					
					SetDenominator();
				}
				if (requestsCount == 0)
				{
					EnableZEControls(true);
				}

			}
			else
			{
				EnableZEControls(true);
			}

		}


		/// <summary>
		/// The reply counts as answered even when the XML fails to parse or format, because the
		/// catch swallows the exception and the count check still runs.
		/// </summary>
		void zeManager_ZEDataReceivedEvent(string xml, Exception error, object userdata)
		{
			if (error == null)
			{
				XmlDocument doc = new XmlDocument();
				requestsCount--;
				try
				{
					doc.LoadXml(xml);
					xml = beautifyXML(doc);
				}
				catch
				{

				}


				if (requestsCount == 0)
				{
					EnableZEControls(true);
				}
			}
			else
			{
				EnableZEControls(true);
			}
		}

		/// <summary>
		/// Continues start-up after Connect with the same branch as InitializeServiceEvents;
		/// errorMessage is not examined.
		/// </summary>
		void zeManager_ConnectedEvent(string errorMessage)
		{
			ZEDataManager zeManager = ZEDataManager.Instance;
			if (zeManager.DataSources == null || zeManager.DataSources.Count == 0)
			{
				requestsCount++;
				zeManager.RequestDataSources(null);
			}
			else
				BindDataSources(zeManager.DataSources.Values.ToList());
		}

		/// <summary>
		/// userData is the observation Key passed with RequestZEInformation and selects the
		/// mapping. In edit mode myMappings is rebuilt from the saved symbol and the received
		/// information is not stored, so the saved information is kept. Only the reply that brings
		/// the count to zero shows the combined information, applies the aggregation and requests
		/// conversions.
		/// </summary>
		void zeManager_ZeInformationReceivedEvent(ZEDataInformation zeInformation, Exception error, object userData)
		{
			if (error == null)
			{
				if (myEditSymbol != null)
				{
					myMappings = myEditSymbol.ObservationMapping.ToDictionary(m => m.Observation.Key);
				}
				requestsCount--;
				ZEObservationMapping mapping;
				if (!myMappings.TryGetValue((string)userData, out mapping))
					return;
				if (myEditSymbol == null)
				{
					mapping.Observation.DataInformation = zeInformation;
				}
				if (requestsCount == 0)
				{
					// Combines the information of every mapping; see IntersectInformation for how
					// the date range is formed.
					var info = IntersectInformation(myMappings.Values.Select(o => o.Observation.DataInformation));
					if (myEditSymbol != null && myEditSymbol.ObservationMapping.Count > 0)
					{
						var editObservation = myEditSymbol.ObservationMapping.First();
						if (editObservation.Observation != null && editObservation.Observation.DataInformation != null)
						{
							cbAggregationMethod.SelectedItem = editObservation.Observation.DataInformation.ObservationAggregarion;
						}
					}
					SetObservationAggregation();
					SetInformation(info);
					// A conversion is requested only for a numerator or denominator that is set.
					// The bool tells the conversions handler which combo to fill.
					if (mapping.Observation.DataInformation.Numerator != null)
					{
						requestsCount++;
						ZEDataManager.Instance.RequestConversion(zeInformation.Numerator, true);
					}
					if (mapping.Observation.DataInformation.Denominator != null)
					{
						requestsCount++;
						ZEDataManager.Instance.RequestConversion(zeInformation.Denominator, false);
					}
					// With no conversion requested, the count is still zero here, so the panel is
					// enabled now.
					if (requestsCount == 0)
					{
						EnableZEControls(true);
					}

				}
			}
			else
			{
				// On error the reply is no longer pending and the panel is enabled again.
				requestsCount--;
				EnableZEControls(true);
			}
		}

		/// <summary>
		/// null hides the three value labels and blanks their text. Otherwise the date range and
		/// interval are shown, and the commodity text is left as it stands.
		/// </summary>
		private void SetInformation(ZEDataInformation information)
		{
			lblDateValue.Visible = lblIntervalValue.Visible = lblCommodityValue.Visible = (information != null);
			if (information != null)
			{
				lblDateValue.Text = string.Format("[{0}-{1}]", information.MinDate.ToShortDateString(), information.MaxDate.ToShortDateString());
				lblIntervalValue.Text = information.TimeInterval.ToString();
			}
			else
			{
				lblDateValue.Text = string.Empty;
				lblIntervalValue.Text = string.Empty;
				lblCommodityValue.Text = string.Empty;
			}
		}

		/// <summary>
		/// Copies the first information through its copy constructor, then sets MinDate to the
		/// earliest MinDate and MaxDate to the latest MaxDate across all entries. Example: ranges
		/// day 10–20 and day 15–30 give day 10–30. Every other field comes from the first entry. An
		/// empty sequence or a null first entry returns null.
		/// </summary>
		private ZEDataInformation IntersectInformation(IEnumerable<ZEDataInformation> dataInformationList)
		{
			if (dataInformationList.FirstOrDefault() == null) return null;
			ZEDataInformation first = dataInformationList.First();
			ZEDataInformation intersection = new ZEDataInformation(first);

			DateTime maxMax = dataInformationList.Max(o => o.MaxDate);
			DateTime minMin = dataInformationList.Min(o => o.MinDate);
			intersection.MinDate = minMin;
			intersection.MaxDate = maxMax;

			return intersection;


		}

		/// <summary>
		/// Binding may already reselect the edit symbol's source. SelectDataSource then requests
		/// reports for whichever source is selected, or enables the panel again when none is.
		/// </summary>
		void zeManager_ZEDataSourcesReceivedEvent(List<ZEDataSource> dataSources, Exception error, object userData)
		{
			if (error == null)
			{
				BindDataSources(dataSources);
				requestsCount--;
				SelectDataSource();
				cbDataSources.Enabled = true;
				if (requestsCount == 0)
				{
					EnableZEControls(true);
				}
			}
			else
			{
				EnableZEControls(true);
			}
		}

		/// <summary>
		/// Binding reselects the edit symbol's report when one matches; SelectDataReport then
		/// requests observations for the selected report.
		/// </summary>
		void zeManager_ZEDataReportsReceivedEvent(List<ZEDataReport> dataReports, Exception error, object userData)
		{
			if (error == null)
			{
				requestsCount--;
				BindDataReports(dataReports);
				SelectDataReport();
				cbReports.Enabled = true;		
				if (requestsCount == 0)
				{
					EnableZEControls(true);
				}
			}
			else
			{
				EnableZEControls(true);
			}
		}

		protected ZEDataSource mySelectedDataSource { get; set; }
		protected ZEDataReport mySelectedDataReport { get; set; }
		/// <summary>
		/// The first observation of the latest observations reply; attribute and attribute-value
		/// requests use it as the representative observation.
		/// </summary>
		protected ZEDataObservation myObservation { get; set; }


		/// <summary>
		/// Observation Key to mapping. It is replaced as a whole on binding, on each observations
		/// reply, in edit mode and after the Map dialog.
		/// </summary>
		protected Dictionary<String, ZEObservationMapping> myMappings { get; set; }

		/// <summary>
		/// In edit mode the saved symbol's observations replace the received list. The first
		/// observation drives the request for all attributes. Each observation gets its Key, source
		/// name and type, and then one information request tagged with that Key.
		/// </summary>
		void zeManager_ZEDataObservationsReceivedEvent(List<ZEDataObservation> dataObservations, Exception error, object userData)
		{
			// Reset before the error check, so a failed reply leaves no mappings.
			myMappings = new Dictionary<string, ZEObservationMapping>();
			List<ZEDataObservation> observations = (myEditSymbol != null) ? myEditSymbol.ObservationMapping.Select(o => o.Observation).ToList() : dataObservations;
			if (error == null)
			{
				requestsCount--;
				if (observations.Count > 
					0)
				{
					myObservation = observations.First();
					requestsCount++;
					ZEDataManager.Instance.RequestAllAttributes(mySelectedDataSource, mySelectedDataReport, myObservation, null);
				}

				foreach (var observation in observations)
				{

					// The Key is both the dictionary key and the userData the information handler
					// uses to find this observation's mapping.
					observation.Key = ZEDataInformation.CreateKey(mySelectedDataSource, mySelectedDataReport, observation);
					observation.DataSourceName = this.mySelectedDataSource.Name;

					// The observation type is copied only when the record manager knows this
					// source and observation value; otherwise it is left unchanged.
					ZEDataObservationInfo info = ZEDataRecordManager.Instance.GetObservationInfo(mySelectedDataSource.Name, observation.Value);
					if (info != null)
					{
						observation.ObservationType = info.CSType;
					}

					requestsCount++;

					ZEDataManager.Instance.RequestZEInformation(mySelectedDataSource, mySelectedDataReport, observation, new List<ZEDataAttribute>(), observation.Key);
				}

				// Each mapping starts with a null second argument; duplicate keys make
				// ToDictionary throw ArgumentException.
				myMappings = observations.ToDictionary(o => o.Key, o => new ZEObservationMapping(o, null));

				if (requestsCount == 0)
				{
					EnableZEControls(true);
				}
			}
			else
			{
				EnableZEControls(true);
			}
		}


		/// <summary>
		/// userData chooses the mode. A refresh, sent after the user sets or clears an attribute,
		/// rebuilds the narrowed value lists for attributes still unset and can auto-set some of
		/// them. A first load, sent after all attributes arrive, resets every choice and, in edit
		/// mode, restores the saved ones. Both modes then re-request each observation's information
		/// filtered by the chosen values.
		/// </summary>
		void zeManager_ZEDataAttributeValuesReceivedEvent(List<ZEDataAttribute> dataAttributes, Exception error, object userData)
		{
			// Cleared before the error check, so a failed reply leaves no values to show.
			myAttributes.Clear();
			if (error == null)
			{

				requestsCount--;
				AttributeValuesReceivedOptions options = userData as AttributeValuesReceivedOptions;

				if (options != null && options.IsRefresh)
				{
					var attributes = dataAttributes;
					foreach (ZEDataAttribute attr in lbAttributes.Items)
					{
						foreach (var attrVal in attributes)
						{
							if (attr.Value == attrVal.Value)
							{
								// Attributes are matched on Value; the new copy takes label and
								// value from the list item and the value list from the reply.
								ZEDataAttribute zeAttr = new ZEDataAttribute(attr.ToLabelValue());
								zeAttr.AttributeValues = attrVal.AttributeValues;
								myAttributes.Add(attr.Value, zeAttr);
								break;
							}
						}
					}

					if (options.IsAutoSet)
					{
						List<ZEDataAttribute> autoSetAttributes = new List<ZEDataAttribute>();
						foreach (var attr in lbAttributes.Items)
						{
							// The indexer throws KeyNotFoundException if an attribute still in the
							// list had no match in the reply.
							var myAttribute = myAttributes[((ZEDataAttribute)attr).Value];
							// Example: after filtering, an attribute left with exactly 1 value is
							// set automatically; one left with 2 values waits for the user.
							if (myAttribute.AttributeValues.Count == 1)
							{
								autoSetAttributes.Add(myAttribute);
							}
						}
						if (autoSetAttributes.Count > 0)
						{
							foreach (var autoSetAttribute in autoSetAttributes)
							{
								// Add throws ArgumentException if this attribute Value is already
								// among the chosen values.
								myAttributeValues.Add(autoSetAttribute.Value, autoSetAttribute);
								// The tree shows the attribute name as parent and its value as
								// child; Tag links the node back to the attribute for clearing.
								TreeNode node = tvAttributes.Nodes.Add(autoSetAttribute.Name);
								node.Tag = autoSetAttribute;
								var fullAttribute = myAttributes[autoSetAttribute.Value];
								node.Nodes.Add(fullAttribute.AttributeValues.First().Name);
								mySetAttributes.Add(autoSetAttribute.Value, autoSetAttribute);
								lbAttributeValues.Items.Clear();
								ZEDataAttribute toRemove = null;
								foreach (var item in lbAttributes.Items)
								{
									if (item is ZEDataAttribute && (item as ZEDataAttribute).Name == autoSetAttribute.Name)
									{
										toRemove = (item as ZEDataAttribute);
										break;
									}
								}
								if (toRemove != null)
								{
									lbAttributes.Items.Remove(toRemove);
								}
							}
						}
					}
					// Shows the new, narrower value list for whichever attribute is still
					// selected.
					RefreshAttributeValues();
				}
				else
				{
					List<ZEDataAttribute> oldLbItems = new List<ZEDataAttribute>();
					foreach (ZEDataAttribute attr in lbAttributes.Items)
					{
						oldLbItems.Add(attr);
					}

					List<ZEDataAttribute> attributes = dataAttributes;
					if (oldLbItems != null && attributes != null)
					{
						foreach (var attr in oldLbItems)
						{
							foreach (var attrVal in attributes)
							{
								if (attr.Value == attrVal.Value)
								{
									ZEDataAttribute zeAttr = new ZEDataAttribute(attr.ToLabelValue());
									zeAttr.AttributeValues = attrVal.AttributeValues;
									myAttributes.Add(attr.Value, zeAttr);
									break;
								}
							}
						}
					}
					// A first load wipes every choice before the edit symbol's choices are
					// restored.
					mySetAttributes.Clear();
					myAttributeValues.Clear();
					lbAttributeValues.Items.Clear();
					tvAttributes.Nodes.Clear();
					lbAttributes.Enabled = true;
					lbAttributeValues.Enabled = true;
					tvAttributes.Enabled = true;
					btnAutoSetAttribute.Enabled = true;
					btnClearAttribute.Enabled = true;

					// Each saved attribute with at least one value is set to its first value and
					// removed from the list. The refresh without auto-set then narrows the
					// remaining values.
					if (myEditSymbol != null)
					{
						foreach (var editAttr in myEditSymbol.Attributes)
						{
							ZEDataAttributeValue attrValue = editAttr.AttributeValues.FirstOrDefault();
							if (attrValue != null)
							{
								ZEDataAttribute zeAttr = new ZEDataAttribute(editAttr.ToLabelValue());
								zeAttr.AttributeValues = new List<ZEDataAttributeValue>() { attrValue };
								myAttributeValues.Add(editAttr.Value, zeAttr);
								TreeNode node = tvAttributes.Nodes.Add(zeAttr.Name);
								node.Tag = editAttr;
								node.Nodes.Add(attrValue.Value);
								mySetAttributes.Add(editAttr.Value, editAttr);
								lbAttributeValues.Items.Clear();
								ZEDataAttribute toRemove = null;
								foreach (var item in lbAttributes.Items)
								{
									if ((item as ZEDataAttribute).Name == editAttr.Name)
									{
										toRemove = (item as ZEDataAttribute);
										break;
									}
								}
								lbAttributes.Items.Remove(toRemove);
							}
						}
						RefreshAttributes(false);
					}
				}

				// One information request per mapped observation, each adding to the count, so the
				// panel stays disabled until all are answered.
				foreach (var observation in myMappings.Values.Select(m => m.Observation))
				{
					requestsCount++;
					ZEDataManager.Instance.RequestZEInformation(mySelectedDataSource, mySelectedDataReport, observation, myAttributeValues.Values.ToList(), observation.Key);
				}
			}
			if (requestsCount == 0)
			{
				EnableZEControls(true);
			}
		}



		/// <summary>
		/// Decrements before the error check. A success refills lbAttributes from scratch and asks
		/// for the values of every attribute with both options false, which is the first-load path
		/// of the values handler.
		/// </summary>
		void zeManager_ZEDataAllAttributesReceivedEvent(List<ZEDataAttribute> dataAttributes, Exception error, object userData)
		{
			requestsCount--;
			if (error == null)
			{
				ClearAttributeLists();
				foreach (var attribute in dataAttributes)
				{
					lbAttributes.Items.Add(attribute);
				}
				{
					AttributeValuesReceivedOptions data = new AttributeValuesReceivedOptions(false, false);
					requestsCount++;
					ZEDataManager.Instance.RequestAttributeValues(mySelectedDataSource, mySelectedDataReport, myObservation, dataAttributes, data);
				}
			}
			else
			{
				EnableZEControls(true);
			}
		}

		/// <summary>
		/// The list box, value list, tree and all three dictionaries are cleared together so they
		/// stay in step.
		/// </summary>
		private void ClearAttributeLists()
		{
			lbAttributes.Items.Clear();
			lbAttributeValues.Items.Clear();
			tvAttributes.Nodes.Clear();
			myAttributes.Clear();
			myAttributeValues.Clear();
			mySetAttributes.Clear();
		}

		private DataDirectService.interval GetInterval(string granularity)
		{
			switch (granularity)
			{
				case "hourly": return DataDirectService.interval.Hourly;
				case "daily": return DataDirectService.interval.Daily;
				case "annual": return DataDirectService.interval.Annual;
				case "minute": return DataDirectService.interval.Minute;
				case "monthly": return DataDirectService.interval.Monthly;
				case "quaterly": return DataDirectService.interval.Quarterly;
				case "weekly": return DataDirectService.interval.Weekly;
				default: throw new NotImplementedException();
			}
		}

		#region ClearUI

		void ClearUIForDataSource()
		{
			cbReports.Items.Clear();
			ClearUIForReport();
		}

		void ClearUIForReport()
		{
			ClearUIForObservation();
			lbAttributes.Enabled = false;
			lbAttributeValues.Enabled = false;
			tvAttributes.Enabled = false;
		}

		void ClearUIForObservation()
		{
			lbAttributes.Items.Clear();
			lbAttributeValues.Items.Clear();
			tvAttributes.Nodes.Clear();
			lbAttributes.Enabled = false;
			lbAttributeValues.Enabled = false;
			tvAttributes.Enabled = false;
		}

		#endregion



		/// <summary>
		/// Writes the document back out with four-space indentation and platform newlines. A
		/// processing instruction in first position is removed from the document itself, not only
		/// from the output.
		/// </summary>
		private string beautifyXML(XmlDocument doc)
		{

			StringBuilder sb = new StringBuilder();
			var settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = ("    ");
			settings.NewLineChars = Environment.NewLine;
			settings.NewLineHandling = NewLineHandling.Replace;
			using (XmlWriter xmlWriter = XmlWriter.Create(sb, settings))
			{
				if (doc.ChildNodes[0] is XmlProcessingInstruction)
				{
					doc.RemoveChild(doc.ChildNodes[0]);
				}

				doc.Save(xmlWriter);
				return sb.ToString();
			}

		}

		private void btnTryAdvQuery_Click(object sender, EventArgs e)
		{
			EnableZEControls(false);

		}


		/// <summary>
		/// A user choice ends edit mode, so later replies stop restoring the saved symbol's
		/// choices.
		/// </summary>
		private void cbDataSources_SelectionChangeCommitted(object sender, EventArgs e)
		{
			myEditSymbol = null;
			SelectDataSource();
		}

		/// <summary>
		/// Mappings are reset, the combo is refilled, and an edit symbol's source is reselected if
		/// present.
		/// </summary>
		private void BindDataSources(List<ZEDataSource> list)
		{
			myMappings = new Dictionary<String, ZEObservationMapping>();
			cbDataSources.Items.Clear();
			foreach (var o in list)
			{
				cbDataSources.Items.Add(o);
			}
			SelectEditDataSource();
		}

		/// <summary>
		/// Sources are matched by Name, so a newly received source object with the same name is
		/// found. With no match nothing is selected and no request is made.
		/// </summary>
		private void SelectEditDataSource()
		{
			if (myEditSymbol != null)
			{
				ZEDataSource src = null;
				foreach (ZEDataSource ds in cbDataSources.Items)
				{
					if (ds.Name == myEditSymbol.DataSource.Name)
					{
						src = ds;
						break;
					}
				}
				if (src != null)
				{
					cbDataSources.SelectedItem = src;
					SelectDataSource();
				}
			}
		}

		/// <summary>
		/// Clears all attribute state, records the source, disables the panel and requests its
		/// reports. With nothing selected it only enables the panel.
		/// </summary>
		private void SelectDataSource()
		{
			if (cbDataSources.SelectedItem is ZEDataSource)
			{
				ClearAttributeLists();
				mySelectedDataSource = cbDataSources.SelectedItem as ZEDataSource;
				EnableZEControls(false);
				requestsCount++;
				ZEDataManager.Instance.RequestDataReports(cbDataSources.SelectedItem as ZEDataSource, null);
			}
			else
				EnableZEControls(true);

		}

		/// <summary>
		/// Fills the combo without requesting anything; SelectDataReport sends the request. The
		/// edit symbol's report is matched by Name.
		/// </summary>
		private void BindDataReports(List<ZEDataReport> list)
		{
			cbReports.Items.Clear();
			myMappings = new Dictionary<String, ZEObservationMapping>();
			foreach (var o in list)
			{
				cbReports.Items.Add(o);
			}

			if (myEditSymbol != null)
			{
				ZEDataReport dataReport = null;
				foreach (ZEDataReport report in cbReports.Items)
				{
					if (report.Name == myEditSymbol.DataReport.Name)
					{
						dataReport = report;
						break;
					}
				}
				if (dataReport != null)
				{
					cbReports.SelectedItem = dataReport;
				}
			}
		}

		/// <summary>
		/// Requests observations for the selected source and report; with no report selected it
		/// only enables the panel.
		/// </summary>
		private void SelectDataReport()
		{
			if (cbReports.SelectedItem is ZEDataReport)
			{
				mySelectedDataReport = cbReports.SelectedItem as ZEDataReport;
				EnableZEControls(false);
				requestsCount++;
				ZEDataManager.Instance.RequestDataObservations(cbDataSources.SelectedItem as ZEDataSource, cbReports.SelectedItem as ZEDataReport, null);
			}
			else
				EnableZEControls(true);
		}

		private void cbReports_SelectionChangeCommitted(object sender, EventArgs e)
		{
			myEditSymbol = null;
			SelectDataReport();
		}

		/// <summary>
		/// The manager is a singleton, so its events would keep this control reachable and its
		/// handlers running after disposal. A new delegate to the same method on this instance
		/// removes the earlier subscription.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			ZEDataManager zeManager = ZEDataManager.Instance;
			zeManager.ZEDataAllAttributesReceivedEvent -= new ZEDataAllAttributesReceivedDelegate(zeManager_ZEDataAllAttributesReceivedEvent);
			zeManager.ZEDataAttributeValuesReceivedEvent -= new ZEDataAttributeValuesReceivedDelegate(zeManager_ZEDataAttributeValuesReceivedEvent);
			zeManager.ZEDataObservationsReceivedEvent -= new ZEDataObservationsReceivedDelegate(zeManager_ZEDataObservationsReceivedEvent);
			zeManager.ZEDataReportsReceivedEvent -= new ZEDataReportsReceivedDelegate(zeManager_ZEDataReportsReceivedEvent);
			zeManager.ZEDataSourcesReceivedEvent -= new ZEDataSourcesReceivedDelegate(zeManager_ZEDataSourcesReceivedEvent);
			zeManager.ZEInformationReceivedEvent -= new ZEInformationReceivedDelegate(zeManager_ZeInformationReceivedEvent);
			zeManager.ZEDataReceivedEvent -= new ZEDataReceived(zeManager_ZEDataReceivedEvent);
			zeManager.ConnectedEvent -= new ZEDataConnectedDelegate(zeManager_ConnectedEvent);
			zeManager.ZEDataConversionsReceivedEvent -= new ZEConversionsReceivedDelegate(zeManager_ZEDataConversionsReceivedEvent);
			base.Dispose(disposing);
		}

		private void btnAutoSetAttribute_Click(object sender, EventArgs e)
		{
			// A user action ends edit mode before the chosen value is applied.
			myEditSymbol = null;
			AutoSet();
		}

		private void lbAttributes_SelectedIndexChanged(object sender, EventArgs e)
		{
			RefreshAttributeValues();
		}

		/// <summary>
		/// Does nothing when no attribute is selected or its values have not arrived yet; otherwise
		/// lists the values held in myAttributes.
		/// </summary>
		private void RefreshAttributeValues()
		{
			ZEDataAttribute attr = lbAttributes.SelectedItem as ZEDataAttribute;
			if (attr == null) return;
			if (!myAttributes.ContainsKey(attr.Value))
			{
				return;
			}
			lbAttributeValues.Items.Clear();
			foreach (var v in myAttributes[attr.Value].AttributeValues)
			{
				lbAttributeValues.Items.Add(v);
			}
		}

		private void lbAttributeValues_DoubleClick(object sender, EventArgs e)
		{
			// Double-clicking a value applies it the same way as the set button.
			myEditSymbol = null;
			AutoSet();
		}

		/// <summary>
		/// Works whether the attribute node or its value node is selected. The attribute goes back
		/// into the list, its choice is dropped, and a refresh without auto-set widens the
		/// remaining value lists again.
		/// </summary>
		private void btnClearAttribute_Click(object sender, EventArgs e)
		{
			myEditSymbol = null;

			TreeNode node = tvAttributes.SelectedNode;
			if (node == null) return;
			if (node.Parent != null)
			{
				node = node.Parent;
			}
			ZEDataAttribute attribute = node.Tag as ZEDataAttribute;
			if (!mySetAttributes.ContainsKey(attribute.Value))
			{
				return;
			}

			myAttributeValues.Remove(mySetAttributes[attribute.Value].Value);
			lbAttributes.Items.Add(mySetAttributes[attribute.Value]);
			mySetAttributes.Remove(attribute.Value);
			tvAttributes.Nodes.Remove(node);
			RefreshAttributes(false);

		}

		/// <summary>
		/// Needs both an attribute and a value selected. The chosen value becomes a one-value copy,
		/// a tree node is added with the original attribute as Tag, and the attribute leaves the
		/// list. The refresh with auto-set then also sets any attribute narrowed to a single value.
		/// </summary>
		private void AutoSet()
		{
			if (lbAttributes.SelectedItem == null || lbAttributeValues.SelectedItem == null) return;
			ZEDataAttribute attribute = lbAttributes.SelectedItem as ZEDataAttribute;
			ZEDataAttributeValue attributeValue = lbAttributeValues.SelectedItem as ZEDataAttributeValue;
			ZEDataAttribute zeAttribute = new ZEDataAttribute(attribute.ToLabelValue());
			zeAttribute.AttributeValues = new List<ZEDataAttributeValue>() { attributeValue };
			myAttributeValues.Add(attribute.Value, zeAttribute);
			TreeNode node = tvAttributes.Nodes.Add(zeAttribute.Name);
			node.Tag = attribute;
			node.Nodes.Add(attributeValue.Value);
			mySetAttributes.Add(attribute.Value, attribute);
			lbAttributeValues.Items.Clear();
			lbAttributes.Items.Remove(attribute);
			RefreshAttributes(true);
		}

		/// <summary>
		/// Sends the chosen values as the filter, with refresh true, and disables the panel until
		/// the reply arrives.
		/// </summary>
		private void RefreshAttributes(bool autoSet)
		{
			List<ZEDataAttribute> attributeList = myAttributeValues.Values.ToList();
			AttributeValuesReceivedOptions data = new AttributeValuesReceivedOptions(true, autoSet);
			EnableZEControls(false);
			requestsCount++;
			ZEDataManager.Instance.RequestAttributeValues(mySelectedDataSource, mySelectedDataReport, myObservation, attributeList, data);
		}

		/// <summary>
		/// On OK the dialog's mappings replace myMappings, keyed by observation Key; Cancel keeps
		/// the current ones.
		/// </summary>
		private void btnMap_Click(object sender, EventArgs e)
		{
			using (ObservationMappingForm mappingForm = new ObservationMappingForm(myMappings.Values.ToList()))
			{
				if (mappingForm.ShowDialog() == DialogResult.OK)
				{
					myMappings = mappingForm.ObservationMapping.ToDictionary(m => m.Observation.Key);
				}
			}
		}

		private void pnlZEControls_Paint(object sender, PaintEventArgs e)
		{

		}

		private void cbAggregationMethod_SelectionChangeCommitted(object sender, EventArgs e)
		{
			SetObservationAggregation();
		}

		/// <summary>
		/// Writes the combo selection into every mapping, or null if the selection is not a
		/// ZEObservationAggregation; each mapping needs non-null Observation.DataInformation.
		/// </summary>
		private void SetObservationAggregation()
		{
			foreach (var mapping in myMappings.Values)
			{
				mapping.Observation.DataInformation.ObservationAggregarion = cbAggregationMethod.SelectedItem as ZEObservationAggregation;
			}
		}

		private void cbNumerator_SelectionChangeCommitted(object sender, EventArgs e)
		{
			SetNumerator();
		}

		private void cbDenominator_SelectionChangeCommitted(object sender, EventArgs e)
		{
			SetDenominator();
		}

		/// <summary>
		/// Copies the selected numerator into every mapping, which needs non-null
		/// Observation.DataInformation; a non-string selection writes null.
		/// </summary>
		private void SetNumerator()
		{
			string numerator = cbNumerator.SelectedItem as string;
			foreach (var mapping in myMappings.Values)
			{
				mapping.Observation.DataInformation.Numerator = numerator;
			}
		}

		/// <summary>
		/// Only mappings that already have a denominator receive the new one; the others keep null.
		/// </summary>
		private void SetDenominator()
		{
			string denominator = cbDenominator.SelectedItem as string;
			foreach (var mapping in myMappings.Values)
			{
				if (mapping.Observation != null && mapping.Observation.DataInformation != null && mapping.Observation.DataInformation.Denominator != null)
				{
					mapping.Observation.DataInformation.Denominator = denominator;
				}
			}
		}


        
	}
}
