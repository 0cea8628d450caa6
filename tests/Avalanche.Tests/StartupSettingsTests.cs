using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AvalancheUI;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.QuantumKitSuite;
using DalleZo.Utility.ReflectionCache;
using Xunit;

namespace Avalanche.Tests
{
	public class StartupSettingsTests
	{
		/// <summary>
		/// Stands in for the scan of the assemblies beside the executable: the kit creator methods
		/// of the program, cached under the kit factory's name.
		/// </summary>
		private class KitCreatorScan : IReflectionCacheUser
		{
			public string RCClassName { get { return "KitFactory"; } }

			public RCItemInfo[] RCEnumerate()
			{
				List<RCItemInfo> items = new List<RCItemInfo>();
				foreach (MethodInfo method in typeof(ApplicationMain).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					if (method.IsDefined(typeof(KitCreatorMethodAttribute), false))
						items.Add(new RCMemberInfo(typeof(ApplicationMain), method.Name));
				return items.ToArray();
			}
		}

		private static readonly string[] ourSettingFiles = { "KitConfig.xml", "EnablementsParameters.xml", "DirectoryParameters.xml" };

		[Fact]
		public void ShippedSettingFilesPointTheStartAtThisMachine()
		{
			// The build puts the setting files beside the program; here the executable is the test
			// host, so they are copied beside it for the test.
			string exeFolder = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
			List<string> copied = new List<string>();
			try
			{
				foreach (string name in ourSettingFiles)
				{
					string target = Path.Combine(exeFolder, name);
					if (!File.Exists(target))
					{
						File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), target);
						copied.Add(target);
					}
				}

				// KitConfig.xml: the kits offered, each with a creator method, and the one created
				// without asking.
				ReflectionCache.Instance.GetRCItems(new KitCreatorScan());
				KitFactory factory = new KitFactory();
				Assert.False(factory.IsError, factory.ErrorMessage);
				Assert.Equal(new string[] { "FS", "ES", "XD", "MK" }, factory.DefinedKitIDs);
				Assert.Equal("FS", factory.DefaultKitId);

				// EnablementsParameters.xml: the sign-in goes to the entitlement server it names.
				EnablementsParametersConfigReader enablements = new EnablementsParametersConfigReader("EnablementsParameters.xml");
				Assert.True(enablements.ReadParameters());
				Assert.Equal("127.0.0.1", enablements.ServerAddress);
				Assert.Equal(8701, enablements.ServerPort);

				// DirectoryParameters.xml: every service of the FS kit is on this machine.
				QuantumParametersConfigReader directory = new QuantumParametersConfigReader("DirectoryParameters.xml");
				Assert.True(directory.ReadParameters());
				int port = 8702;
				foreach (string service in new string[] { "quantum", "symsearch", "flash", "rights", "options", "exactsymbols" })
				{
					ServiceParameters parameters = directory.GetParameters(service);
					Assert.Equal("127.0.0.1", parameters.ServerAddress);
					Assert.Equal(port++, parameters.ServerPort);
				}
			}
			finally
			{
				foreach (string file in copied)
					File.Delete(file);
			}
		}

		[Fact]
		public void SettingFilesThatBeginWithAnXmlDeclarationAreRead()
		{
			string exeFolder = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
			string enablementsFile = Path.Combine(exeFolder, "StartupSettingsTests.Enablements.xml");
			string directoryFile = Path.Combine(exeFolder, "StartupSettingsTests.Directory.xml");
			const string declaration = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
			try
			{
				File.WriteAllText(enablementsFile, declaration + "<Enablements><parameters address=\"127.0.0.1\" port=\"8701\"/></Enablements>");
				File.WriteAllText(directoryFile, declaration + "<Directory><quantum address=\"127.0.0.1\" port=\"8702\"/></Directory>");

				EnablementsParametersConfigReader enablements = new EnablementsParametersConfigReader(Path.GetFileName(enablementsFile));
				Assert.True(enablements.ReadParameters());
				Assert.Equal("127.0.0.1", enablements.ServerAddress);
				QuantumParametersConfigReader directory = new QuantumParametersConfigReader(Path.GetFileName(directoryFile));
				Assert.True(directory.ReadParameters());
				Assert.Equal(8702, directory.GetParameters("quantum").ServerPort);
			}
			finally
			{
				File.Delete(enablementsFile);
				File.Delete(directoryFile);
			}
		}
	}
}
