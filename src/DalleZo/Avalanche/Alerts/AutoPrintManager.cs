/*
 * Queues news stories and prints them on a dedicated STA thread through one PrintDocument. Each
 * story starts on a new page and every page gets a header, page number and footer. PrintStory
 * turns a story whose body is complete into an entry at once; otherwise it subscribes to the
 * story's updates, takes a reference and asks the alerts news facet for the body, queuing the
 * entry once the body is complete. Entries sit in a list guarded by lock(this), and each add
 * signals the worker, which calls Print only when no job is running. SetPrinterData must run
 * first, since PrintStory drops stories while no document exists.
 */
using System;
using System.Collections;
using System.Threading;
using System.Drawing;
using System.Drawing.Printing;
using AvalancheResources;
using DalleZo.Utility;
using DalleZo.Avalanche.News;

namespace DalleZo.Avalanche.Alerts
{
	/// <summary>
	/// This class acts as a print queue for the Auto Print functionality
	/// </summary>
	public class AutoPrintManager: IDisposable
	{
		// Data Members
		private const int MAX_STORIES_IN_QUEUE=20;

		// Printer Settings
		private PrintDocument myPrintDocument;
		/// <summary>
		/// Body font is a clone of the font given to SetPrinterData, and the headline font is
		/// derived from it. Each replacement in SetPrinterData disposes the previous font first.
		/// </summary>
		private Font myFont;
		private Font myHeadlineFont, myHeaderFooterFont;

		/// <summary>
		/// Story being printed across consecutive PrintPage calls. It is null between stories,
		/// which tells OnPrintPage to take the head of the queue.
		/// </summary>
		private StoryEntry myCurrentEntry;

		private Thread myPrintThread;
		/// <summary>
		/// Entries ready to print, oldest first, holding at most MAX_STORIES_IN_QUEUE as checked in
		/// PrintStory.
		/// </summary>
		private ArrayList myStories=new ArrayList();

		/// <summary>
		/// Set when the worker calls Print and cleared when the last page of the last queued entry
		/// is drawn or Print throws. While it is set, a running job keeps printing new entries
		/// itself.
		/// </summary>
		private volatile bool myPrinting=false;

		// these stories are waiting for their bodies to get updated
		private ArrayList myUpdatingStories=new ArrayList();

		// thread control events
		AutoResetEvent myStoryAdded=new AutoResetEvent(false);
		/// <summary>
		/// Dispose sets myStopThread and then waits on myThreadStopped, which the worker sets after
		/// leaving its loop.
		/// </summary>
		AutoResetEvent myStopThread=new AutoResetEvent(false);
		AutoResetEvent myThreadStopped=new AutoResetEvent(false);

		// Methods
		public AutoPrintManager()
		{
			myPrintThread = new Thread(new ThreadStart(PrintThread));
			// The apartment state is set before Start because it cannot be changed once the thread
			// runs.
			myPrintThread.SetApartmentState(ApartmentState.STA);
			myPrintThread.Start();
		}

		// IDisposable Method
		public void Dispose()
		{
			// Dispose blocks until the worker exits, including any Print call already in progress,
			// before it tears down the document.
			myStopThread.Set();
			myThreadStopped.WaitOne();

			if(myPrintDocument!=null)
			{
				myPrintDocument.PrintPage-=new PrintPageEventHandler(OnPrintPage);
				myPrintDocument.Dispose();
				myPrintDocument=null;
			}

			// Stories still waiting for a body hold the reference taken in PrintStory, and
			// DecrementRefCount here balances it.
			foreach(NewsStory story in myUpdatingStories)
				story.DecrementRefCount();

			myUpdatingStories.Clear();
			myStories.Clear();
		}

		/// <summary>
		/// Sets printer params
		/// </summary>
		/// <param name="printerName">Name of printer to print to</param>
		/// <param name="paperSourceKind">Type of source paper comes from</param>
		/// <param name="paperKind">Kind of paper</param>
		/// <param name="margins">Default page margins</param>
		/// <param name="landscape">Landscape flag</param>
		/// <param name="printFont">Default print font</param>
		public void SetPrinterData(string printerName, PaperSourceKind paperSourceKind, PaperKind paperKind, Margins margins, bool landscape, Font printFont)
		{
			// An empty name, or one matching no installed printer exactly, falls back to the
			// default printer reported by a fresh PrintDocument, provided any printer is
			// installed.
			if(  printerName==null 
				 || printerName==""		)
			{
				if(PrinterSettings.InstalledPrinters.Count>0)
					printerName=(new System.Drawing.Printing.PrintDocument()).PrinterSettings.PrinterName;
			}
			else
			{
				int i;
				// i ends equal to the printer count when no installed name matches. The comparison
				// is ordinal and case-sensitive.
				for(i=0; i<PrinterSettings.InstalledPrinters.Count; i++)
				{
					if(printerName==PrinterSettings.InstalledPrinters[i])
						break;
				}
				if(i>=PrinterSettings.InstalledPrinters.Count)
				{
					if(PrinterSettings.InstalledPrinters.Count>0)
						printerName=(new System.Drawing.Printing.PrintDocument()).PrinterSettings.PrinterName;
				}
			}

			// The name can only be empty here when none was given and no printer is installed. A
			// null document then makes PrintStory drop every story.
			if(    printerName==null
				  || printerName==""		)
			{
				myPrintDocument=null;
				return;
			}

			myPrintDocument=new PrintDocument();
			myPrintDocument.PrinterSettings.PrinterName=printerName;

			try
			{
				// Querying paper sources and sizes can throw for some printers. A failure is only
				// traced, and the printer's defaults remain.
				foreach(PaperSource source in myPrintDocument.PrinterSettings.PaperSources)
				{
					if(source.Kind==paperSourceKind)
					{
						myPrintDocument.DefaultPageSettings.PaperSource=source;
						break;
					}
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error getting Paper Sources for the printer "+printerName+": "+ex.Message);
			}

			try
			{
				foreach(PaperSize size in myPrintDocument.PrinterSettings.PaperSizes)
				{
					if(size.Kind==paperKind)
					{
						myPrintDocument.DefaultPageSettings.PaperSize=size;
						break;
					}
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error getting Paper Sizes for the printer "+printerName+": "+ex.Message);
			}

			myPrintDocument.DefaultPageSettings.Landscape=landscape;
			myPrintDocument.DefaultPageSettings.Margins=margins;

			lock(this)
			{
				if(myFont!=null)
					myFont.Dispose();

				myFont=(Font)printFont.Clone();

				if(myHeadlineFont!=null)
					myHeadlineFont.Dispose();

				// Example: a 10pt regular print font gives a 12pt bold headline font. The
				// header/footer font is fixed at 7pt bold Courier New whatever printFont is.
				myHeadlineFont=new Font(myFont.FontFamily, myFont.Size+2, myFont.Style | FontStyle.Bold);

				if(myHeaderFooterFont!=null)
					myHeaderFooterFont.Dispose();

				myHeaderFooterFont=new Font("Courier New", 7, FontStyle.Bold);
			}

			myPrintDocument.PrintPage+=new PrintPageEventHandler(OnPrintPage);
		}

		/// <summary>
		/// Put a story in the print queue
		/// </summary>
		/// <param name="story">Story to print</param>
		public void PrintStory(NewsStory story)
		{
			int numStories;
			lock(this)
			{
				// The count is only read under the lock. Stories are silently dropped once 20
				// entries wait or when no printer document exists.
				numStories=myStories.Count;
			}

			if(numStories>=MAX_STORIES_IN_QUEUE || myPrintDocument==null)
				return;

			if(story.IsBodyComplete)
			{
				// A complete but empty body produces no entry and no page.
				if(story.Body!=null && story.Body.Text.Length>0)
				{
					// The headnote is the company name, " News: ", then the service, story number
					// and time fields, marked GMT. It prints at the top left of every page of this
					// story.
					StoryEntry entry=new StoryEntry( (string)story[StandardNewsFields.HEADLINE], 
																					 story.Body.Text, 
																					 CompanyInfo.CompanyName+" News: "+story[StandardNewsFields.SERVICE]+" "+story[StandardNewsFields.STORY_NUM]+" "+story[StandardNewsFields.TIME]+" (GMT)");
					
					lock(this)
					{
						myStories.Add(entry);
						// Several adds before the worker wakes collapse into one auto-reset
						// signal. One signal is enough because a running job keeps printing while
						// entries remain.
						myStoryAdded.Set();						
					}
				}
			}
			else
			{
				// The handler is attached before the body is requested, so an update raised during
				// GetNewsBodyFor still reaches it. The reference is released in OnNewsBodyUpdated
				// or Dispose.
				story.newsStoryUpdatedEvent+=new NewsStoryUpdatedDelegate(OnNewsBodyUpdated);
				story.IncrementRefCount();
				// register to receive story updates and wait for the body
				lock(this)
				{
					myUpdatingStories.Add(story);
				}

				// With no facet, no request is made, and the story stays in myUpdatingStories
				// until an update arrives or Dispose runs.
				if(AlertsManager.Instance.AlertsNewsFacet!=null)
					AlertsManager.Instance.AlertsNewsFacet.GetNewsBodyFor(story);
			}
		}

		private void OnNewsBodyUpdated(NewsStory story, EventArgs args)
		{
			// Partial updates are ignored, and the handler stays attached until the body is
			// complete.
			if(!story.IsBodyComplete)
				return;
			story.newsStoryUpdatedEvent-=new NewsStoryUpdatedDelegate(OnNewsBodyUpdated);

			if(story.Body!=null && story.Body.Text.Length>0)
			{
				StoryEntry entry=new StoryEntry( (string)story[StandardNewsFields.HEADLINE], 
					story.Body.Text, 
					CompanyInfo.CompanyName+" News: "+story[StandardNewsFields.SERVICE]+" "+story[StandardNewsFields.STORY_NUM]+" "+story[StandardNewsFields.TIME]+" (GMT)");

				lock(this)
				{
					myStories.Add(entry);
					myStoryAdded.Set();
				}
			}

			myUpdatingStories.Remove(story);
			story.DecrementRefCount();
		}

		private void PrintThread()
		{
			// WaitAny returns the index of the signalled handle. Index 0 (stop) ends the loop and
			// index 1 (story added) runs one pass; stop comes first, so it wins when both are set.
			while(WaitHandle.WaitAny(new WaitHandle[] {myStopThread, myStoryAdded}) != 0)
			{
				// While a job runs, the signal is simply consumed, because OnPrintPage takes new
				// entries into the same job.
				if(!myPrinting)
				{
					lock(this)
					{
						if(myStories.Count==0)
							continue;
					}
					if(myPrintDocument!=null)
					{
						try
						{
							// Print blocks this thread while OnPrintPage renders every page.
							// OnPrintPage clears myPrinting when the queue empties, and the catch
							// clears it when Print throws.
							myPrinting=true;
							myPrintDocument.Print();
						}
						catch(Exception)
						{
							myPrinting=false;
						}
					}
				}
			}

			myThreadStopped.Set();
		}

		private void OnPrintPage(object sender, PrintPageEventArgs e)
		{
			// The queue is non-empty here because Print starts only with entries queued. Another
			// page is requested after a finished story only when entries remain.
			if(myCurrentEntry==null)
			{
				lock(this)
				{
					myCurrentEntry=(StoryEntry)myStories[0];
					myStories.RemoveAt(0);
				}
			}


			// Height of one header/footer line, measured on "H". The body area leaves two such
			// lines at top and bottom. Example: a margin height of 900 and a line height of 12
			// give a body area starting at Top+24 and 852 high.
			SizeF stringSize2=e.Graphics.MeasureString("H", myHeaderFooterFont);
			int textHeadersHeight=(int)stringSize2.Height;

			Rectangle stringRect=new Rectangle(e.MarginBounds.Left, e.MarginBounds.Top+2*textHeadersHeight, e.MarginBounds.Width, e.MarginBounds.Height-4*textHeadersHeight);

			// NoHeader is set once the headline is drawn, so only a story's first page shows it.
			// Later pages give the whole area to the body.
			if(!myCurrentEntry.NoHeader)
			{
				// The headline is measured with the margin width so that wrapped lines count, and
				// the body is pushed down by that height.
				int headlineHeight=(int)e.Graphics.MeasureString(myCurrentEntry.Headline, myHeadlineFont, e.MarginBounds.Width).Height;

				e.Graphics.DrawString(myCurrentEntry.Headline, myHeadlineFont, Brushes.Black, stringRect);
				
				stringRect.Y+=headlineHeight;
				stringRect.Height-=headlineHeight;
				
				myCurrentEntry.NoHeader=true;
			}

			Rectangle printRect=stringRect;
			StringFormat format=new StringFormat();
			format.Trimming=StringTrimming.Word;
			format.FormatFlags=StringFormatFlags.LineLimit;

			int numberOfCharsInRect;
			int numberOfLinesInRect;

			// LineLimit means only whole lines are counted, so numberOfCharsInRect is exactly what
			// was drawn.
			e.Graphics.MeasureString(myCurrentEntry.Body,
				myFont, new SizeF(printRect.Width, printRect.Height), format,
				out numberOfCharsInRect, out numberOfLinesInRect);

			e.Graphics.DrawString(myCurrentEntry.Body,
				myFont, Brushes.Black, printRect, format);

			// Text that did not fit is carried to the next page. Example: a 5000-character body
			// with 1800 fitting leaves the last 3200 characters as Body.
			if(numberOfCharsInRect < myCurrentEntry.Body.Length)
			{
				myCurrentEntry.Body=myCurrentEntry.Body.Substring(numberOfCharsInRect);
				myCurrentEntry.HasMorePages=true;
			}
			else
			{
				myCurrentEntry.HasMorePages=false;
			}

			StringFormat rightAlignmentFormat=new StringFormat();
			rightAlignmentFormat.Alignment=StringAlignment.Far;
			// The header row sits at the top margin, with the headnote on the left and the page
			// number right-aligned in the same rectangle.
			Rectangle headersRect=new Rectangle(e.MarginBounds.Left, e.MarginBounds.Top, e.MarginBounds.Width, textHeadersHeight);

			e.Graphics.DrawString(myCurrentEntry.Headnote, myHeaderFooterFont, Brushes.Black, headersRect);
			e.Graphics.DrawString("Page "+myCurrentEntry.PageNo, myHeaderFooterFont, Brushes.Black, headersRect, rightAlignmentFormat);

			Rectangle footersRect=new Rectangle(e.MarginBounds.Left, e.MarginBounds.Bottom-textHeadersHeight, e.MarginBounds.Width, textHeadersHeight);

			e.Graphics.DrawString(CompanyInfo.FullProductName+" - A Product of Contoso Ltd", myHeaderFooterFont, Brushes.Black, footersRect);
			e.Graphics.DrawString(DateTime.Now.ToString("D")+" "+DateTime.Now.ToString("hh:mm tt"), myHeaderFooterFont, Brushes.Black, footersRect, rightAlignmentFormat);
			// A rule is drawn two units above the footer row.
			e.Graphics.DrawLine(Pens.Black, e.MarginBounds.Left, e.MarginBounds.Bottom-textHeadersHeight-2, e.MarginBounds.Right, e.MarginBounds.Bottom-textHeadersHeight-2);

			myCurrentEntry.PageNo++;
			// Another page is requested by default, so one print job spans all queued stories. The
			// request is withdrawn only when this story is done and nothing waits.
			e.HasMorePages=true;

			if(!myCurrentEntry.HasMorePages)
			{
				myCurrentEntry=null;
				lock(this)
				{
					// Checking and clearing under the queue lock means a concurrent add is either
					// seen here and printed in this job, or its signal starts a new job after
					// Print returns.
					if(myStories.Count==0)
					{
						e.HasMorePages=false;
						myPrinting=false;
					}
				}
			}

		}

		/// <summary>
		/// Holds per-story print state. Body shrinks as pages print, PageNo counts from 1, NoHeader
		/// marks the headline as printed, and HasMorePages tells OnPrintPage to keep the entry for
		/// another page.
		/// </summary>
		private class StoryEntry
		{
			private string myHeadline="";
			private string myBody="";
			private string myHeadnote="";
			public bool NoHeader=false;
			public bool HasMorePages=false;
			public int PageNo=1;

			public StoryEntry(string headline, string body, string headnote)
			{
				myHeadline=headline;
				myBody=body;
				myHeadnote=headnote;
			}

			public string Headline
			{
				get {return myHeadline;}
			}

			public string Body
			{
				get {return myBody;}
				set {myBody=value;}
			}

			public string Headnote
			{
				get {return myHeadnote;}
			}
		}

	}
}
