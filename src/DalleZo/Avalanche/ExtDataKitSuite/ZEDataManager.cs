using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;

using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.ExtDataKitSuite.DataDirectService;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// The one connection of the program to the economic data service: signs in with the settings
	/// saved in ZEConnection.xml, then asks for data sources, reports, observations, attributes,
	/// report information, unit conversions and report data. Every request is asynchronous; its
	/// answer comes back through the matching event, on the thread that made the request when that
	/// thread has a message loop, with the userData the request was given.
	/// </summary>
	public class ZEDataManager
	{
		private const string SETTINGS_FILE_NAME = "ZEConnection.xml";

		#region Events

		public event ZEDataConnectedDelegate ConnectedEvent;
		public event ZEDataSourcesReceivedDelegate ZEDataSourcesReceivedEvent;
		public event ZEDataReportsReceivedDelegate ZEDataReportsReceivedEvent;
		public event ZEDataObservationsReceivedDelegate ZEDataObservationsReceivedEvent;
		public event ZEDataAllAttributesReceivedDelegate ZEDataAllAttributesReceivedEvent;
		public event ZEDataAttributeValuesReceivedDelegate ZEDataAttributeValuesReceivedEvent;
		public event ZEInformationReceivedDelegate ZEInformationReceivedEvent;
		public event ZEConversionsReceivedDelegate ZEDataConversionsReceivedEvent;
		public event ZEDataReceived ZEDataReceivedEvent;

		#endregion

		private static ZEDataManager ourInstance;

		private ZEConnectionSettings mySettings;
		private DataDirectServiceClient myClient;
		private string myAccessToken;
		private EConnectionStatus myConnectionStatus = EConnectionStatus.NotConnected;
		private Dictionary<string, ZEDataSource> myDataSources;

		private ZEDataManager()
		{
			mySettings = LoadSettings();
		}

		/// <summary>
		/// Created on first access, with the saved settings.
		/// </summary>
		public static ZEDataManager Instance
		{
			get
			{
				if (ourInstance == null)
					ourInstance = new ZEDataManager();
				return ourInstance;
			}
		}

		/// <summary>
		/// The account and service addresses; setting new ones saves them and drops the current
		/// connection.
		/// </summary>
		public ZEConnectionSettings Settings
		{
			get { return mySettings; }
			set
			{
				mySettings = value;
				SaveSettings(value);
				Disconnect();
			}
		}

		public EConnectionStatus ConnectionStatus
		{
			get { return myConnectionStatus; }
		}

		/// <summary>
		/// The data sources by name, as last received; null before the first answer.
		/// </summary>
		public Dictionary<string, ZEDataSource> DataSources
		{
			get { return myDataSources; }
		}

		#region Settings

		/// <summary>
		/// The settings of ZEConnection.xml, or null when there is no such file.
		/// </summary>
		public static ZEConnectionSettings LoadSettings()
		{
			string text = TextConfigRW.Load(SETTINGS_FILE_NAME);
			if (string.IsNullOrEmpty(text))
				return null;
			return ZEConnectionSettings.Deserialize(XElement.Parse(text));
		}

		public static void SaveSettings(ZEConnectionSettings settings)
		{
			XElement root = new XElement("ZEConnection");
			settings.Serialize(root);
			TextConfigRW.Save(root.ToString(), SETTINGS_FILE_NAME);
		}

		#endregion

		#region Connection

		/// <summary>
		/// Signs in to the service; ConnectedEvent then reports null, or the reason it failed.
		/// </summary>
		public void Connect()
		{
			if (mySettings == null || string.IsNullOrEmpty(mySettings.QueryURL))
			{
				myConnectionStatus = EConnectionStatus.NotConnected;
				fireConnected("No connection settings for the data service");
				return;
			}
			myConnectionStatus = EConnectionStatus.Connecting;
			myClient = CreateClient(mySettings.QueryURL);
			myClient.getAccessTokenForAccountCompleted += delegate(object sender, getAccessTokenForAccountCompletedEventArgs e)
			{
				if (e.Error != null || e.Cancelled)
				{
					myConnectionStatus = EConnectionStatus.NotConnectedBadCredentials;
					fireConnected(e.Error != null ? e.Error.Message : "Sign-in cancelled");
					return;
				}
				myAccessToken = e.Result;
				myConnectionStatus = EConnectionStatus.Connected;
				fireConnected(null);
			};
			myClient.getAccessTokenForAccountAsync(mySettings.UserName, mySettings.Password, mySettings.CompanyID, null);
		}

		public void Disconnect()
		{
			if (myClient != null)
			{
				myClient.Abort();
				myClient = null;
			}
			myAccessToken = null;
			myDataSources = null;
			myConnectionStatus = EConnectionStatus.NotConnected;
		}

		/// <summary>
		/// A client that talks SOAP over plain HTTP to the address; answers may be large.
		/// </summary>
		private static DataDirectServiceClient CreateClient(string url)
		{
			BasicHttpBinding binding = new BasicHttpBinding();
			if (url.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
				binding.Security.Mode = BasicHttpSecurityMode.Transport;
			binding.MaxReceivedMessageSize = int.MaxValue;
			binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
			binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
			return new DataDirectServiceClient(binding, new EndpointAddress(url));
		}

		private void fireConnected(string errorMessage)
		{
			if (ConnectedEvent != null)
				ConnectedEvent(errorMessage);
		}

		/// <summary>
		/// The signed-in client; throws when Connect has not succeeded.
		/// </summary>
		private DataDirectServiceClient client
		{
			get
			{
				if (myClient == null || myAccessToken == null)
					throw new InvalidOperationException("Not connected to the data service");
				return myClient;
			}
		}

		#endregion

		#region Requests

		public void RequestDataSources(object userData)
		{
			DataDirectServiceClient c;
			if (!tryClient(out c, ex => fire(ZEDataSourcesReceivedEvent, null, ex, userData)))
				return;
			object box = userDataBox(userData);
			EventHandler<retrieveAllDataSourcesCompletedEventArgs> handler = null;
			handler = delegate(object sender, retrieveAllDataSourcesCompletedEventArgs e)
			{
				if (e.UserState != box) return;
				c.retrieveAllDataSourcesCompleted -= handler;
				List<ZEDataSource> sources = null;
				if (e.Error == null && !e.Cancelled)
				{
					sources = e.Result.Select(lv => new ZEDataSource(lv)).ToList();
					myDataSources = new Dictionary<string, ZEDataSource>();
					foreach (ZEDataSource source in sources)
						myDataSources[source.Name] = source;
				}
				fire(ZEDataSourcesReceivedEvent, sources, failure(e), userData);
			};
			c.retrieveAllDataSourcesCompleted += handler;
			c.retrieveAllDataSourcesAsync(myAccessToken, box);
		}

		public void RequestDataReports(ZEDataSource dataSource, object userData)
		{
			DataDirectServiceClient c;
			if (!tryClient(out c, ex => fire(ZEDataReportsReceivedEvent, null, ex, userData)))
				return;
			object box = userDataBox(userData);
			EventHandler<retrieveDataReportsCompletedEventArgs> handler = null;
			handler = delegate(object sender, retrieveDataReportsCompletedEventArgs e)
			{
				if (e.UserState != box) return;
				c.retrieveDataReportsCompleted -= handler;
				List<ZEDataReport> reports = ok(e) ? e.Result.Select(lv => new ZEDataReport(lv)).ToList() : null;
				fire(ZEDataReportsReceivedEvent, reports, failure(e), userData);
			};
			c.retrieveDataReportsCompleted += handler;
			c.retrieveDataReportsAsync(myAccessToken, dataSource.Value, box);
		}

		public void RequestDataObservations(ZEDataSource dataSource, ZEDataReport dataReport, object userData)
		{
			DataDirectServiceClient c;
			if (!tryClient(out c, ex => fire(ZEDataObservationsReceivedEvent, null, ex, userData)))
				return;
			object box = userDataBox(userData);
			EventHandler<retrieveObservationsCompletedEventArgs> handler = null;
			handler = delegate(object sender, retrieveObservationsCompletedEventArgs e)
			{
				if (e.UserState != box) return;
				c.retrieveObservationsCompleted -= handler;
				List<ZEDataObservation> observations = ok(e) ? e.Result.Select(lv => new ZEDataObservation(lv)).ToList() : null;
				fire(ZEDataObservationsReceivedEvent, observations, failure(e), userData);
			};
			c.retrieveObservationsCompleted += handler;
			c.retrieveObservationsAsync(myAccessToken, dataSource.Value, dataReport.Value, box);
		}

		public void RequestAllAttributes(ZEDataSource dataSource, ZEDataReport dataReport, ZEDataObservation observation, object userData)
		{
			DataDirectServiceClient c;
			if (!tryClient(out c, ex => fire(ZEDataAllAttributesReceivedEvent, null, ex, userData)))
				return;
			object box = userDataBox(userData);
			EventHandler<retrieveAllAttributesCompletedEventArgs> handler = null;
			handler = delegate(object sender, retrieveAllAttributesCompletedEventArgs e)
			{
				if (e.UserState != box) return;
				c.retrieveAllAttributesCompleted -= handler;
				List<ZEDataAttribute> attributes = ok(e) ? e.Result.Select(lv => new ZEDataAttribute(lv)).ToList() : null;
				fire(ZEDataAllAttributesReceivedEvent, attributes, failure(e), userData);
			};
			c.retrieveAllAttributesCompleted += handler;
			c.retrieveAllAttributesAsync(myAccessToken, dataSource.Value, dataReport.Value, observation.Value, box);
		}

		/// <summary>
		/// The values each attribute can take, given the values already chosen for the attributes
		/// passed in.
		/// </summary>
		public void RequestAttributeValues(ZEDataSource dataSource, ZEDataReport dataReport, ZEDataObservation observation, List<ZEDataAttribute> attributes, object userData)
		{
			DataDirectServiceClient c;
			if (!tryClient(out c, ex => fire(ZEDataAttributeValuesReceivedEvent, null, ex, userData)))
				return;
			object box = userDataBox(userData);
			EventHandler<retrieveAttributeValuesCompletedEventArgs> handler = null;
			handler = delegate(object sender, retrieveAttributeValuesCompletedEventArgs e)
			{
				if (e.UserState != box) return;
				c.retrieveAttributeValuesCompleted -= handler;
				List<ZEDataAttribute> values = ok(e) ? e.Result.Select(ra => new ZEDataAttribute(ra)).ToList() : null;
				fire(ZEDataAttributeValuesReceivedEvent, values, failure(e), userData);
			};
			c.retrieveAttributeValuesCompleted += handler;
			c.retrieveAttributeValuesAsync(myAccessToken, dataSource.Value, dataReport.Value, observation.Value,
				attributes.Select(a => a.ToReportAttribute()).ToArray(), box);
		}

		/// <summary>
		/// The date range, interval, category, units and aggregation of an observation for the
		/// chosen attribute values.
		/// </summary>
		public void RequestZEInformation(ZEDataSource dataSource, ZEDataReport dataReport, ZEDataObservation observation, List<ZEDataAttribute> attributes, object userData)
		{
			DataDirectServiceClient c;
			if (!tryClient(out c, ex => fireInformation(null, ex, userData)))
				return;
			object box = userDataBox(userData);
			dataSource source = new dataSource
			{
				name = dataSource.Value,
				dataReport = dataReport.Value,
				observation = observation.Value,
				attributes = attributes.Select(a => a.ToReportAttribute()).ToArray()
			};
			EventHandler<retrieveReportInformationCompletedEventArgs> handler = null;
			handler = delegate(object sender, retrieveReportInformationCompletedEventArgs e)
			{
				if (e.UserState != box) return;
				c.retrieveReportInformationCompleted -= handler;
				ZEDataInformation info = null;
				Exception error = failure(e);
				if (error == null)
				{
					try
					{
						info = ToInformation(e.Result);
					}
					catch (Exception ex)
					{
						error = ex;
					}
				}
				fireInformation(info, error, userData);
			};
			c.retrieveReportInformationCompleted += handler;
			c.retrieveReportInformationAsync(myAccessToken, source, box);
		}

		/// <summary>
		/// The units a unit converts to; the answer carries isNumerator as its userData.
		/// </summary>
		public void RequestConversion(string unit, bool isNumerator)
		{
			object userData = isNumerator;
			DataDirectServiceClient c;
			if (!tryClient(out c, ex => fireConversions(null, ex, userData)))
				return;
			object box = userDataBox(userData);
			EventHandler<retrieveUnitConversionCompletedEventArgs> handler = null;
			handler = delegate(object sender, retrieveUnitConversionCompletedEventArgs e)
			{
				if (e.UserState != box) return;
				c.retrieveUnitConversionCompleted -= handler;
				List<ZEDataConversion> conversions = ok(e) ? e.Result.Select(lv => new ZEDataConversion(lv)).ToList() : null;
				fireConversions(conversions, failure(e), userData);
			};
			c.retrieveUnitConversionCompleted += handler;
			c.retrieveUnitConversionAsync(myAccessToken, unit, box);
		}

		/// <summary>
		/// The values of the symbol's observations from startDate to endDate (empty for no bound):
		/// a row a date and a column an observation, in the order of the symbol's mappings. The
		/// answer goes to the callback, with the error when there is one.
		/// </summary>
		public void RequestReportData(ZEDataSymbol symbol, DateTime startDate, DateTime endDate, Action<mainData, Exception> received)
		{
			DataDirectServiceClient c;
			if (!tryClient(out c, ex => received(null, ex)))
				return;
			object box = new object();
			EventHandler<getReportDataCompletedEventArgs> handler = null;
			handler = delegate(object sender, getReportDataCompletedEventArgs e)
			{
				if (e.UserState != box) return;
				c.getReportDataCompleted -= handler;
				received(ok(e) ? e.Result : null, failure(e));
			};
			c.getReportDataCompleted += handler;
			string[] observations = symbol.ObservationMapping.Where(m => m != null).Select(m => m.Observation.Value).ToArray();
			c.getReportDataAsync(myAccessToken, symbol.DataSource.Value, symbol.DataReport.Value, observations,
				formatDate(startDate), formatDate(endDate), box);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Every request gets its own state object, so that an answer reaches only the handler of
		/// its own request.
		/// </summary>
		private static object userDataBox(object userData)
		{
			return new object[] { userData };
		}

		private bool tryClient(out DataDirectServiceClient c, Action<Exception> fail)
		{
			try
			{
				c = client;
				return true;
			}
			catch (InvalidOperationException ex)
			{
				c = null;
				fail(ex);
				return false;
			}
		}

		private static bool ok(AsyncCompletedEventArgs e)
		{
			return e.Error == null && !e.Cancelled;
		}

		private static Exception failure(AsyncCompletedEventArgs e)
		{
			if (e.Error != null)
				return e.Error;
			if (e.Cancelled)
				return new OperationCanceledException("The request to the data service was cancelled");
			return null;
		}

		private static string formatDate(DateTime d)
		{
			return d == default(DateTime) ? "" : d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// An unknown interval name is an error.
		/// </summary>
		internal static ZEDataInformation ToInformation(reportInformation ri)
		{
			return new ZEDataInformation
			{
				MinDate = ri.minDate,
				MaxDate = ri.maxDate,
				TimeInterval = (ZETimeInterval)Enum.Parse(typeof(ZETimeInterval), ri.timeInterval, true),
				ObservationCategory = ri.observationCategory,
				Numerator = ri.numerator,
				Denominator = ri.denominator,
				ObservationAggregarion = ZEObservationAggregation.FromZEAggregationType(ri.aggregation)
			};
		}

		private static void fire(Delegate handlers, object items, Exception error, object userData)
		{
			if (handlers != null)
				handlers.DynamicInvoke(items, error, userData);
		}

		private void fireInformation(ZEDataInformation info, Exception error, object userData)
		{
			if (ZEInformationReceivedEvent != null)
				ZEInformationReceivedEvent(info, error, userData);
		}

		private void fireConversions(List<ZEDataConversion> conversions, Exception error, object userData)
		{
			if (ZEDataConversionsReceivedEvent != null)
				ZEDataConversionsReceivedEvent(conversions, error, userData);
		}

		#endregion
	}
}
