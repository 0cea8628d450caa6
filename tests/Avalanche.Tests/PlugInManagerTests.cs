using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Utility.ReflectionCache;
using DalleZo.Utility.Serialization;
using Xunit;

namespace Avalanche.Tests
{
	public class PlugInManagerTests
	{
		public abstract class TestFormTemplate : FormTemplate
		{
			public override string MenuItemText { get { return GetType().Name; } }
			public override Shortcut MenuItemDefaultShortcut { get { return Shortcut.None; } }
			public override Icon Icon { get { return null; } }
			public override AvalancheForm NewForm(Kit kit) { return null; }
			public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream) { return null; }
			public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form) { }
		}

		[Order(2, 5)] public class QuotesTemplate : TestFormTemplate { }
		[Order(1, 40)] public class NewsTemplate : TestFormTemplate { [PersistentTemplateField] public string Layout = "default"; }
		public class UnorderedTemplate : TestFormTemplate { }
		[Order(2)] public class ChartsTemplate : TestFormTemplate { }

		public abstract class TestToolTemplate : ChartToolTemplate
		{
			public override string Name { get { return GetType().Name; } }
			public override ChartTool NewTool(Chart chart) { return null; }
			public override Image Image { get { return null; } }
		}

		[Order(3)] public class LineTool : TestToolTemplate { }
		[Order(1)] public class ArrowTool : TestToolTemplate { }
		[Order(2)] public class TextTool : TestToolTemplate { }

		/// <summary>
		/// Stands in for the scan of the assemblies beside the executable, which the reflection
		/// cache keeps in its manifest under the plug-in manager's name. Once inactive it lists
		/// nothing, so the next user of the cache scans again.
		/// </summary>
		private class Scan : IReflectionCacheUser
		{
			public bool Active = true;

			public string RCClassName { get { return "PlugInManager"; } }

			public RCItemInfo[] RCEnumerate()
			{
				if (!Active)
					return null;
				Type[] types = { typeof(QuotesTemplate), typeof(LineTool), typeof(NewsTemplate), typeof(UnorderedTemplate),
					typeof(ArrowTool), typeof(ChartsTemplate), typeof(TextTool), typeof(TestFormTemplate) };
				return Array.ConvertAll(types, t => new RCItemInfo(t));
			}
		}

		private static string[] Names(FormTemplate[] templates)
		{
			return Array.ConvertAll(templates, t => t.MenuItemText);
		}

		[Fact]
		public void TemplatesAreOrderedByLevelThenSubLevelAndDisabledOnesStayOut()
		{
			string manifest = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "ReflectionManifest.xml");
			string saved = File.Exists(manifest) ? File.ReadAllText(manifest) : null;
			Scan scan = new Scan();
			try
			{
				ReflectionCache.Instance.Register(scan);
				ReflectionCache.Instance.Recreate();

				PlugInManager manager = new PlugInManager();
				manager.DisableFormTemplate(typeof(NewsTemplate).FullName);
				manager.InitLists();

				// Level * 100 + SubLevel; a template without an order comes first and the abstract
				// base is not instantiated.
				Assert.Equal(new[] { "UnorderedTemplate", "ChartsTemplate", "QuotesTemplate" }, Names(manager.FormTemplates));
				Assert.Null(manager.FindFormTemplate(typeof(NewsTemplate).FullName));

				// Enabling brings the template back at the end, not at its order.
				manager.EnableFormTemplate(typeof(NewsTemplate).FullName);
				Assert.Equal(new[] { "UnorderedTemplate", "ChartsTemplate", "QuotesTemplate", "NewsTemplate" }, Names(manager.FormTemplates));
				manager.DisableFormTemplate(typeof(ChartsTemplate).FullName);
				Assert.Equal(new[] { "UnorderedTemplate", "QuotesTemplate", "NewsTemplate" }, Names(manager.FormTemplates));

				// Chart tools are ordered by level alone.
				Assert.Equal(new[] { "ArrowTool", "TextTool", "LineTool" }, Array.ConvertAll(manager.ChartToolTemplates, t => t.Name));
				Assert.Same(manager.ChartToolTemplates[2], manager.FindChartToolTemplate("LineTool"));

				// A workspace opened while a template is disabled, then the template enabled: it gets
				// the workspace's data, and a change made after that is what the workspace saves and
				// opens again.
				string news = typeof(NewsTemplate).FullName;
				PlugInManager first = new PlugInManager();
				first.InitLists();
				((NewsTemplate)first.FindFormTemplate(news)).Layout = "saved";
				string workspace = Save(first);
				PlugInManager reopened = new PlugInManager();
				reopened.DisableFormTemplate(news);
				reopened.InitLists();
				Load(reopened, workspace);
				reopened.EnableFormTemplate(news);
				NewsTemplate template = (NewsTemplate)reopened.FindFormTemplate(news);
				Assert.Equal("saved", template.Layout);
				template.Layout = "changed";
				Load(reopened, Save(reopened));
				Assert.Equal("changed", template.Layout);
				// Disabled again, the template's data is still what the workspace saves.
				reopened.DisableFormTemplate(news);
				Load(first, Save(reopened));
				Assert.Equal("changed", ((NewsTemplate)first.FindFormTemplate(news)).Layout);
			}
			finally
			{
				scan.Active = false;
				ReflectionCache.Instance.Recreate();
				if (saved != null)
					File.WriteAllText(manifest, saved);
				else
					File.Delete(manifest);
			}
		}

		/// <summary>
		/// The templates' data as a workspace file holds it.
		/// </summary>
		private static string Save(PlugInManager manager)
		{
			HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
			writer.BeginWrite();
			manager.SaveTemplatesData(writer, writer.WriteStream);
			writer.EndWrite();
			return writer.ContentAsXml;
		}

		private static void Load(PlugInManager manager, string workspace)
		{
			HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
			reader.BeginRead(workspace);
			HierarchicalXmlFormatter data = manager.LoadTemplatesData(reader, reader.ReadStream);
			reader.EndRead();
			manager.SetTemplatesData(data);
		}
	}
}
