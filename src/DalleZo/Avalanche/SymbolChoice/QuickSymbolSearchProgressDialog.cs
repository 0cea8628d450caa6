/*
 * Runs one instrument search for a query while showing progress, and closes itself with OK once
 * the search succeeds. The constructor starts the search and listens for a single status change.
 * Success stores the hits; a failure shows the error in a tooltip and, off the posting thread,
 * retries after a second through the message queue poster. Closing or cancelling stops and
 * releases any live search and sets a flag that stops a queued retry.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DalleZo.Utility;

namespace DalleZo.Avalanche.SymbolChoice
{
	internal class QuickSymbolSearchProgressDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnCancel;
		internal FinderFeedback ffSymbol;
		private System.Windows.Forms.ToolTip myToolTip;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;


		private InstrumentSearchFacet	myFacet;
		private	string					myQuery;
		private LiveInstrumentSearch	mySearch;
		/// <summary>
		/// Start as empty arrays, so GetResults and GetInstruments never return null, even if the
		/// dialog is cancelled before any hit arrives.
		/// </summary>
		private string[]				myHits= new string[ 0 ];
		private SearchedInstrument[]	myInstrumentHits= new SearchedInstrument[ 0 ];
		private bool					myClosed= false;


		public 
		QuickSymbolSearchProgressDialog(
			InstrumentSearchFacet	facet,
			string					query
			)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			myFacet= facet;
			myQuery= query;

			mySearch= myFacet.GetInstrumentSearchFor( myQuery );
			ffSymbol.SetStatus( StatusCode.Downloading );
			mySearch.StatusChangedEvent+= new StatusChanged( OnSearchStatusChanged );
		}


		public string[]
		GetResults( )
		{
			return myHits;
		}


		public SearchedInstrument[]
		GetInstruments( )
		{
			return myInstrumentHits;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				GC.SuppressFinalize(this);
			}
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new System.Windows.Forms.Button();
			this.ffSymbol = new FinderFeedback();
			this.myToolTip= new System.Windows.Forms.ToolTip();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(64, 44);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 24);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// ffSymbol
			//
			this.ffSymbol.Location = new System.Drawing.Point(60, 12);
			this.ffSymbol.Name = "ffSymbol";
			this.ffSymbol.Size = new System.Drawing.Size(80, 18);
			this.btnCancel.TabIndex = 5;
			//
			// QuickSymbolSearchProgressDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(200, 78);
			this.Controls.AddRange( new System.Windows.Forms.Control[]
				{
					this.ffSymbol,
					this.btnCancel
				} );
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "QuickSymbolSearchProgress";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Symbol Search";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.ResumeLayout(false);

		}
		#endregion


		// Callbacks

		private void
		OnSearchStatusChanged(
			StatusSource	source
			)
		{
			// Each subscription serves one status change only; any code other than Ok is handled
			// as a failure.
			source.StatusChangedEvent-= new StatusChanged( OnSearchStatusChanged );

			if( source.StatusCode== StatusCode.Ok )
			{
				myToolTip.SetToolTip( ffSymbol, "" );
				myInstrumentHits= mySearch.Hits;
				ArrayList	hits= new ArrayList( );
				foreach( SearchedInstrument hit in mySearch.Hits )
				{
					hits.Add( hit.Symbol );
				}
				// With no hits the query itself is returned, e.g. query XYZ gives [XYZ], while
				// GetInstruments stays empty.
				if( hits.Count > 0)
				{
					myHits= (string[])hits.ToArray( typeof( string ) );
				}
				else
				{
					myHits= new string[]{ myQuery };
				}
				mySearch.DecrementRefCount( );
				mySearch= null;
				DialogResult= DialogResult.OK;
				Close( );
			}
			else
			{
				ffSymbol.SetStatus( StatusCode.Error );
				myToolTip.SetToolTip( ffSymbol, source.StatusDescription.ToString( ) );
				mySearch.DecrementRefCount( );
				mySearch= null;

				// The retry waits one second and is posted rather than called directly; on the
				// posting thread no retry is scheduled, and the dialog stays on the error until
				// cancelled.
				if( !DalleZo.Utility.MessageQueuePoster.IsPostingThread )
				{
					Thread.Sleep( 1000 );
					DalleZo.Utility.MessageQueuePoster.Post( new VoidFunction( RestartSearch ) );
				}
			}
		}


		private void
		RestartSearch( )
		{
			// A retry queued before the dialog closed must not start a new search.
			if( myClosed )
			{
				return;
			}
			mySearch= myFacet.GetInstrumentSearchFor( myQuery );
			ffSymbol.SetStatus( StatusCode.Downloading );
			myToolTip.SetToolTip( ffSymbol, "" );
			mySearch.StatusChangedEvent+= new StatusChanged( OnSearchStatusChanged );
		}


		private void
		OnClosing(
			object							sender,
			System.ComponentModel.CancelEventArgs	e
			)
		{
			// Set first so that a pending RestartSearch sees it.
			myClosed= true;
			if( mySearch!= null )
			{
				mySearch.StatusChangedEvent-= new StatusChanged( OnSearchStatusChanged );
				mySearch.CancelSearch( );
				mySearch.DecrementRefCount( );
				mySearch= null;
			}
		}
	}
}
