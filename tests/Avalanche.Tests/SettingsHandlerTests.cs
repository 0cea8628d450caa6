using System;
using System.IO;
using System.Runtime.Serialization;
using DalleZo.Avalanche;
using DalleZo.Utility.ReflectionCache;
using DalleZo.Utility.Serialization;
using Xunit;

namespace Avalanche.Tests
{
	public class SettingsHandlerTests
	{
		/// <summary>
		/// A part that keeps one string in the workspace, the way the expression shortcuts do.
		/// </summary>
		public class NoteSettings : SettingsHandler
		{
			public static string Note = "";

			private static void SaveSettings(IFormatter formatter, Stream stream)
			{ formatter.Serialize(stream, Note); }

			private static void LoadSettings(IFormatter formatter, Stream stream)
			{ Note = (string)formatter.Deserialize(stream); }

			private static void ResetSettings()
			{ Note = ""; }
		}

		/// <summary>
		/// Stands in for the scan of the assemblies beside the executable.
		/// </summary>
		private class Scan : IReflectionCacheUser
		{
			public string RCClassName { get { return "SettingsHandler"; } }

			public RCItemInfo[] RCEnumerate()
			{
				return new RCItemInfo[] { new RCItemInfo(typeof(NoteSettings)) };
			}
		}

		[Fact]
		public void WorkspaceSettingsOfPartsAreSavedReadAndAppliedAfterAReset()
		{
			ReflectionCache.Instance.GetRCItems(new Scan());
			NoteSettings.Note = "macros of page 1";

			// Written and read in the workspace's settings block, as the start-up class does.
			HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
			writer.BeginWrite("AvalancheData");
			writer.BeginWriteBlock("SettingsData");
			SettingsHandler.Instance.SaveData(writer, writer.WriteStream);
			writer.EndWriteBlock();
			writer.EndWrite();
			string xml = writer.ContentAsXml;

			SettingsHandler.Instance.ResetData();
			Assert.Equal("", NoteSettings.Note);

			HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
			reader.BeginRead(xml);
			int n = reader.BeginReadBlock();
			SettingsHandler.MyHashtable data = SettingsHandler.LoadData(reader, reader.ReadStream);
			reader.EndReadBlock(n);
			reader.EndRead();
			// Reading alone applies nothing; the settings come into force with SetData.
			Assert.Equal("", NoteSettings.Note);
			SettingsHandler.Instance.SetData(data);
			Assert.Equal("macros of page 1", NoteSettings.Note);
		}
	}
}
