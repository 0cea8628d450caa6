using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.DDE;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DDELib;
using win32;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class DDEServerTests
	{
		private static readonly string Item = DDEItemEncoder.Encode(
			ValueLinkSource.GetRecordFieldLinkString("IBM", StandardRecordFields.LAST.Name, null, null));

		/// <summary>
		/// The DDE server as the program builds it (service FSDDE, topic Quote), started, with a
		/// kit whose IBM record holds a last price.
		/// </summary>
		private static DDEDataProvider StartServer()
		{
			MessageQueuePoster.Init();
			FuturesTestKit kit = new FuturesTestKit();
			kit.Add("IBM").Set(StandardRecordFields.LAST, new Price(120.5));
			RecordAnalyticsManager.Instance.BaseKit = kit;
			DDEDataProvider provider = new DDEDataProvider("FSDDE", "Quote");
			provider.Enabled = DdeEnablements.Enabled;
			Assert.True(provider.Start());
			return provider;
		}

		/// <summary>
		/// What DDEML does for a client: calls the server's callback with string handles.
		/// </summary>
		private static IntPtr Call(DDEServer dde, uint type, int format, int conversation, string topic, string name)
		{
			return dde.DDECallback(type, (uint)format, (IntPtr)conversation, Handle(dde, topic), Handle(dde, name), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
		}

		private static IntPtr Handle(DDEServer dde, string name)
		{
			return DDEML.DdeCreateStringHandle(dde.DDEHandle, name, DDEML.CP_WINUNICODE);
		}

		[Fact]
		public void ClientsLinkingAFieldItemGetTheSymbolsValueAsTextAndAsXlTable()
		{
			using (DDEDataProvider provider = StartServer())
			{
				DDEServer dde = provider.DDE;
				Assert.Equal((IntPtr)1, Call(dde, DDEML.XTYP_CONNECT, 0, 0, "Quote", "FSDDE"));
				Call(dde, DDEML.XTYP_CONNECT_CONFIRM, 0, 7, "Quote", "FSDDE");
				Assert.Equal(1, provider.Connections);
				Assert.Equal((IntPtr)1, Call(dde, DDEML.XTYP_ADVSTART, (int)ClipboardFormat.CF_TEXT, 7, "Quote", Item));

				IntPtr text = Call(dde, DDEML.XTYP_REQUEST, (int)ClipboardFormat.CF_TEXT, 7, "Quote", Item);
				Assert.Equal(120.5.ToString(), Marshal.PtrToStringAnsi(text));

				// XlTable: a table record of one row and column, then a float record of 8 bytes.
				int xlTable = DataFormats.GetFormat("XlTable").Id;
				IntPtr table = Call(dde, DDEML.XTYP_ADVREQ, xlTable, 7, "Quote", Item);
				short[] words = new short[6];
				Marshal.Copy(table, words, 0, 6);
				Assert.Equal(new short[] { 16, 4, 1, 1, 1, 8 }, words);
				Assert.Equal(120.5, BitConverter.Int64BitsToDouble(Marshal.ReadInt64(table, 12)));
			}
		}

		[Fact]
		public void ConnectionsNeedTheServiceAndTopicAndSharedLinksLastUntilTheLastClientStops()
		{
			using (DDEDataProvider provider = StartServer())
			{
				DDEServer dde = provider.DDE;
				Assert.Equal(IntPtr.Zero, Call(dde, DDEML.XTYP_CONNECT, 0, 0, "Quote", "OTHER"));
				Assert.Equal(IntPtr.Zero, Call(dde, DDEML.XTYP_CONNECT, 0, 0, "News", "FSDDE"));
				Call(dde, DDEML.XTYP_CONNECT_CONFIRM, 0, 7, "Quote", "FSDDE");
				Call(dde, DDEML.XTYP_CONNECT_CONFIRM, 0, 8, "Quote", "FSDDE");

				int text = (int)ClipboardFormat.CF_TEXT;
				Call(dde, DDEML.XTYP_ADVSTART, text, 7, "Quote", Item);
				Call(dde, DDEML.XTYP_ADVSTART, text, 8, "Quote", Item);
				Call(dde, DDEML.XTYP_ADVSTOP, text, 7, "Quote", Item);
				Assert.Equal(120.5.ToString(), Marshal.PtrToStringAnsi(Call(dde, DDEML.XTYP_REQUEST, text, 8, "Quote", Item)));

				// Without the DDE enablement clients get a notice instead of the value.
				provider.Enabled = DdeEnablements.Disabled;
				Assert.Equal("DDE not enabled", Marshal.PtrToStringAnsi(Call(dde, DDEML.XTYP_REQUEST, text, 8, "Quote", Item)));
				provider.Enabled = DdeEnablements.Enabled;
				Assert.Equal(120.5.ToString(), Marshal.PtrToStringAnsi(Call(dde, DDEML.XTYP_REQUEST, text, 8, "Quote", Item)));

				Call(dde, DDEML.XTYP_ADVSTOP, text, 8, "Quote", Item);
				Assert.Equal(IntPtr.Zero, Call(dde, DDEML.XTYP_REQUEST, text, 8, "Quote", Item));

				Call(dde, DDEML.XTYP_DISCONNECT, 0, 7, "Quote", "FSDDE");
				Assert.Equal(1, provider.Connections);
			}
		}

		/// <summary>
		/// The program run for DDE alone, as its start shows the server window, in an application
		/// domain of its own (closing the window ends the application's message loop).
		/// </summary>
		public class DdeAlone : MarshalByRefObject
		{
			public bool Run()
			{
				DDEform.CreateInstance("FSDDE", "Quote");
				DDEform.Instance.DDEStart();
				DDEform.Instance.AutoStop = true;
				DDEform.Instance.Show();
				// The user closes the window.
				Timer user = new Timer();
				user.Interval = 200;
				user.Tick += delegate
				{
					user.Stop();
					DDEform.Instance.Close();
				};
				user.Start();
				System.Windows.Forms.Application.Run();
				return DDEform.Instance.IsDisposed;
			}
		}

		[Fact]
		public void ClosingTheServerWindowOfTheDdeAloneProgramEndsIt()
		{
			AppDomain domain = AppDomain.CreateDomain("dde", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
			try
			{
				Assert.True(((DdeAlone)domain.CreateInstanceAndUnwrap(typeof(DdeAlone).Assembly.FullName, typeof(DdeAlone).FullName)).Run());
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}
	}
}
