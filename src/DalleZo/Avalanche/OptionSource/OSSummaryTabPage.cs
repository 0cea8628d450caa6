/*
 * Hosts one OSSummaryControl that fills the tab page and forwards grid, control and key handling
 * to it. One constructor builds the control from a page text, and the other restores it from a
 * formatter and stream. The page Title follows the control through its title-changed event.
 * SetOSTabPages passes the OSControl of each given OSTabPage to the summary control.
 */
using System.IO;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.Serialization;
using LibraryKits = DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Grid;

namespace DalleZo.Avalanche.OptionSource {
	/// <summary>
	/// This class is very simmilar to OSTabPage, except that in addition to all its
	/// fucntionality, include the OSSummary (which acts as the top level control).
	/// </summary>
	public class OSSummaryTabPage: OSTabPageBase {
		private OSSummaryControl myControl;

		public OSSummaryTabPage(LibraryKits::Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, string pageText): base() {
			myControl = new OSSummaryControl(kit, toiDelegate, viewSymDelegate, pageText);
			myControl.Parent = this;
			myControl.Dock = DockStyle.Fill;
			myControl.OnTitleChangedEvent += new VoidFunctionString(TitleChange);
			// Copies the control's title now, and the handler keeps later changes in step.
			Title = myControl.Title;
			TabStop = false;
		}

		public OSSummaryTabPage(LibraryKits::Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, IFormatter formatter, Stream stream): base() {
			myControl = new OSSummaryControl(kit, toiDelegate, viewSymDelegate, formatter, stream);
			myControl.Parent = this;
			myControl.Dock = DockStyle.Fill;
			myControl.OnTitleChangedEvent += new VoidFunctionString(TitleChange);
			Title = myControl.Title;
			TabStop = false;
		}

		public override bool IsSummary {
			get {
				return true;
			}
		}

		private void TitleChange(string newTitle) {
			Title = newTitle;
		}

		public override void Serialize(IFormatter formatter, Stream stream) {
			// The page title may have been set on the page itself, so it is pushed into the
			// control first so the stream holds the current title.
			myControl.Title = Title;
			myControl.Serialize(formatter, stream);
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (myControl != null) {
					myControl.Dispose();
					// Nulling the field keeps a second Dispose call from disposing the control
					// again.
					myControl = null;
				}
			}
			base.Dispose (disposing);
		}

		#region PreviewKeyDown handling
		
		public void PreviewKey(KeyEventArgs e) {
			myControl.PreviewKey(e);
		}
		
		#endregion

		public override GridControl Grid {
			get {
				return myControl.Grid;
			}
		}

		public OSSummaryControl OSSummaryControl {
			get {
				return myControl;
			}
		}

		public override Control BaseControl {
			get {
				return myControl;
			}
		}

		public void SetOSTabPages(OSTabPage[] osTabPages, bool expandedPositions) {
			if (osTabPages == null) {
				// A null array is passed on as an empty one, so the control always receives an
				// array.
				myControl.SetOSControls(new OSControl[0], expandedPositions);
				return;
			}
			// For example, three pages give three controls in the same order.
			OSControl[] osControls = new OSControl[osTabPages.Length];
			for (int k=0; k<osTabPages.Length; k++) {
				osControls[k] = osTabPages[k].OSControl;
			}
			myControl.SetOSControls(osControls, expandedPositions);
		}
	}
}
