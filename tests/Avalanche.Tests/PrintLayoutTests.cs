using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;
using DalleZo.Avalanche.Printing;
using Xunit;

namespace Avalanche.Tests
{
	public class PrintLayoutTests
	{
		/// <summary>
		/// A window that prints a number of pages and records the area it is given for each. There
		/// is no printer here (Mono's PrintDocument.Print refuses to run without one), so its own
		/// print dialog runs the document's events as a print engine does, on a bitmap page, and
		/// then cancels the real job.
		/// </summary>
		private class Target : IPrintable, ICustomPrinting
		{
			public int Pages;
			public readonly List<Rectangle> Areas = new List<Rectangle>();
			public readonly List<Rectangle> PageMargins = new List<Rectangle>();

			public DialogResult ShowCustomPrintDialog(PrintDocument doc)
			{
				// Added after the manager's own handler, so it sees each page's margins as well.
				doc.PrintPage += OnPage;
				BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
				PrintEventArgs begin = new PrintEventArgs();
				typeof(PrintDocument).GetMethod("OnBeginPrint", flags).Invoke(doc, new object[] { begin });
				using (Bitmap page = new Bitmap(850, 1100))
				using (Graphics g = Graphics.FromImage(page))
				{
					PrintPageEventArgs e;
					do
					{
						e = new PrintPageEventArgs(g, new Rectangle(100, 100, 650, 900), new Rectangle(0, 0, 850, 1100), null);
						typeof(PrintDocument).GetMethod("OnPrintPage", flags).Invoke(doc, new object[] { e });
					}
					while (e.HasMorePages && !e.Cancel && Areas.Count < 10);
				}
				typeof(PrintDocument).GetMethod("OnEndPrint", flags).Invoke(doc, new object[] { new PrintEventArgs() });
				doc.PrintPage -= OnPage;
				return DialogResult.Cancel;
			}

			private void OnPage(object sender, PrintPageEventArgs e)
			{
				PageMargins.Add(e.MarginBounds);
			}

			public DialogResult ShowCustomPrintOptionsDialog(PrintDocument doc) { return DialogResult.OK; }
			public bool HasDataToPrint(WSPrintFlags wsPrintFlags) { return true; }
			public void BeginPrint(WSPrintEventArgs e) { }
			public void EndPrint(WSPrintEventArgs e) { }
			public void CreateSnapshot(WSPrintFlags wsPrintFlags) { }
			public void DropSnapshot() { }

			public void PrintPage(WSPrintPageEventArgs e)
			{
				Areas.Add(e.MarginBounds);
				e.HasMorePages = Areas.Count < Pages;
			}
		}

		private class TargetWithHeader : Target, IPrintableHeader
		{
			public string PrintHeaderText(PrintHeaderTextPosition p) { return p.ToString(); }
		}

		[Fact]
		public void PagesLeaveRoomForTheFooterAndTheHeader()
		{
			Target plain = new Target { Pages = 3 };
			PrintManager.PrintNow(plain);
			Assert.Equal(3, plain.Areas.Count);
			Rectangle margins = plain.PageMargins[0];
			Rectangle area = plain.Areas[0];
			int footer = margins.Height - area.Height;
			// The footer band takes two lines at the bottom; the target keeps the top and width.
			Assert.True(footer > 0);
			Assert.Equal(margins.Location, area.Location);
			Assert.Equal(margins.Width, area.Width);
			Assert.All(plain.Areas, a => Assert.Equal(area, a));

			TargetWithHeader headed = new TargetWithHeader { Pages = 1 };
			PrintManager.PrintNow(headed);
			Rectangle headedArea = Assert.Single(headed.Areas);
			// A header takes two more lines at the top, so the area is as far below the top
			// margin as the footer is high, and shorter by both.
			Assert.Equal(margins.Top + footer, headedArea.Top);
			Assert.Equal(margins.Height - 2 * footer, headedArea.Height);
			Assert.Equal(margins.Left, headedArea.Left);
		}
	}
}
