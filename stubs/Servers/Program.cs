// Stand-in servers (stubs/Servers) for the servers the program reaches and that can't be had here:
// the FS kit's market-data server (DataServer), its XML-RPC directory services (DirectoryServices)
// and the entitlement server (EntitlementServer). They run on the addresses and ports that the
// program's own setting files name, and answer from MarketData.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;

namespace StandInServers
{
	/// <summary>
	/// mono Servers.exe [SETTINGS FOLDER] [DATA FILE]: reads DirectoryParameters.xml ("quantum" is
	/// the data server, the other services are the directory) and EnablementsParameters.xml from
	/// the settings folder (default: beside Servers.exe), the data from DATA FILE (default:
	/// MarketData.txt beside Servers.exe), and serves until it is stopped.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string folder = args.Length > 0 ? args[0] : MarketData.Folder;
			MarketData data = MarketData.Load(args.Length > 1 ? args[1] : MarketData.DefaultPath);

			Dictionary<string, string[]> directory = ReadServices(Path.Combine(folder, "DirectoryParameters.xml"), "Directory");
			Dictionary<string, string[]> enablements = ReadServices(Path.Combine(folder, "EnablementsParameters.xml"), "Enablements");
			string[] quantum, entitlement;
			if (!directory.TryGetValue("quantum", out quantum) || !enablements.TryGetValue("parameters", out entitlement))
			{
				Console.Error.WriteLine("The setting files in " + folder + " name no quantum server or no entitlement server.");
				return 1;
			}

			DataServer dataServer = new DataServer(data, IPAddress.Parse(quantum[0]), int.Parse(quantum[1]));
			Console.WriteLine("Market-data server on " + quantum[0] + ":" + dataServer.Port);

			foreach (IGrouping<string, string[]> host in directory.Where(s => s.Key != "quantum").Select(s => s.Value).GroupBy(s => s[0]))
			{
				new XmlRpcServer(host.Key, host.Select(s => int.Parse(s[1])), new DirectoryServices(data, directory).Methods);
				Console.WriteLine("Directory services on " + host.Key + ", ports " + string.Join(", ", host.Select(s => s[1]).Distinct()));
			}

			new XmlRpcServer(entitlement[0], new int[] { int.Parse(entitlement[1]) }, new EntitlementServer(data).Methods);
			Console.WriteLine("Entitlement server on " + entitlement[0] + ":" + entitlement[1]);

			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		/// <summary>
		/// The children of the root element (which must have the given name): element name to
		/// { address, port }.
		/// </summary>
		private static Dictionary<string, string[]> ReadServices(string file, string rootName)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(file);
			Dictionary<string, string[]> services = new Dictionary<string, string[]>();
			if (doc.DocumentElement.Name != rootName)
				return services;
			foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
				services[e.Name] = new string[] { e.GetAttribute("address"), e.GetAttribute("port") };
			return services;
		}
	}
}
