/*
 * Hosts one or more quote controls side by side, separated by draggable vertical splitters, and
 * keeps their widths, order, selection and saved state in step. Each change to the list of
 * controls (insert, remove, auto-size, manual resize) goes through the undo buffer as an action
 * object, which calls the private helpers that edit the two lists and the length aligner and then
 * re-lay out the children. The aligner holds the widths and left positions, and alignControls
 * turns them into child bounds after every change. Serialize and the stream constructor write and
 * read the same block layout, and the first control's theme sets how the splitters look.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.QuotesPlugIn
{
	/// <summary>
	/// Children are kept in two parallel lists: the quote controls in left-to-right order, and one
	/// splitter fewer than controls, where splitter i sits between control i and control i+1.
	/// </summary>
	public class QControlSet : Control, DomObjectContainer, DomObject
	{
		#region Constructor(s) and Destructor

		/// <summary>
		/// Creates a set with one new control made through the shared kit and delegates, and makes
		/// it active.
		/// </summary>
		public QControlSet(Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, SendSymbolLinkDelegateType sendSymbolLinkDelegate)
		{
			TabStop				= false;

			myKit				= kit;
			myToiDelegate		= toiDelegate;
			myViewSymDelegate	= viewSymDelegate;
			mySendSymbolLinkDelegate = sendSymbolLinkDelegate;

			appendQControl();
			myActiveControlIndex	= 0;
		}

		/// <summary>
		/// Accepts two stream layouts: a single bare control, whose next node is named "DataSource"
		/// or "QControl", is wrapped as a one-control set, or a full "QControlSet" block carrying a
		/// parameter record followed by each control in order.
		/// </summary>
		public QControlSet(Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, SendSymbolLinkDelegateType sendSymbolLinkDelegate, IFormatter formatter, Stream stream)
		{
			TabStop				= false;

			myKit				= kit;
			myToiDelegate		= toiDelegate;
			myViewSymDelegate	= viewSymDelegate;
			mySendSymbolLinkDelegate = sendSymbolLinkDelegate;

			HierarchicalReadAdapter hra = new HierarchicalReadAdapter(formatter, stream);

			if (hra.PeekNodeName() == "DataSource" || hra.PeekNodeName() == "QControl")
			{
				appendQControl(formatter, stream);
				myActiveControlIndex = 0;
			}
			else if (hra.PeekNodeName() == "QControlSet")
			{
				hra.Formatter.BeginReadBlock();

				NamedValues pr = hra.Deserialize() as NamedValues;

				int qControlCount		= pr.GetInt32("QControlCount");
				int activeQControlIndex	= pr.GetInt32("ActiveQControlIndex");

				for (int i = 0; i < qControlCount; i++)
				{
					// Controls are added directly here rather than through insertQControlAt, so
					// the aligner is not given per-index inserts; its layout comes entirely from
					// the saved AlignmentInfo below. A splitter is added for every control after
					// the first, giving count-1 splitters.
					myQControls.Add(createQControl(hra.Formatter, hra.ReadStream));
					if (i > 0)
					{
						myVSplitters.Add(createVSplitter());
					}
				}

				myActiveControlIndex	= activeQControlIndex;
				myAligner.SetValues(pr.GetNamedValues("AlignmentInfo"));

				hra.Formatter.EndReadBlock();
			}

			hra.Flush();

			// Lays out the children once after either branch, with the control list, splitters and
			// aligner already filled.
			alignControls();
		}

		/// <summary>
		/// Writes the same layout the stream constructor reads: a "QControlSet" block with a Params
		/// record (control count, active index, aligner values under "AlignmentInfo") followed by
		/// each control in list order.
		/// </summary>
		public void Serialize(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter hwa = new HierarchicalWriteAdapter(formatter, stream);

			hwa.Formatter.BeginWriteBlock("QControlSet");

			NamedValues pr = new NamedValues("Params");

			pr["QControlCount"]		= QControlCount;
			pr["ActiveQControlIndex"]	= myActiveControlIndex;
			
			pr.Add(myAligner.GetValues("AlignmentInfo"));

			hwa.Formatter.Serialize(pr);

			foreach (QControl qc in myQControls)
			{
				qc.Serialize(hwa.Formatter, hwa.WriteStream);
			}

			hwa.Formatter.EndWriteBlock();

			hwa.Flush();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				GC.SuppressFinalize(this);
			}

			if (disposing)
			{
				// Each control is unhooked from this set's event handlers and detached before it
				// is disposed, and then the list is emptied.
				foreach (QControl qc in myQControls)
				{
					dropQControl(qc);
				}
				myQControls.Clear();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Exposes the controls keyed by their position as strings, "0", "1", and so on, in
		/// left-to-right order.
		/// </summary>
		void DomObjectContainer.GetDomSubObjects(DomObjectCollection collection)
		{
			int idx = 0;
			foreach (QControl qc in myQControls)
			{
				collection.Add((idx++).ToString(), qc);
			}
		}

		#endregion Constructor(s) and Destructor

		#region Kit Support 

		/// <summary>
		/// The active control sees the key first. Only a Tab it leaves unhandled cycles the focus
		/// between controls, forward or with Shift backward, wrapping at the ends: with 3 controls,
		/// Tab from index 2 goes to 0, and Shift+Tab from 0 goes to 2.
		/// </summary>
		public void PreviewKey(KeyEventArgs e)
		{
			if (ActiveQControl != null) ActiveQControl.PreviewKey(e);

			if (!e.Handled && e.KeyCode == Keys.Tab && QControlCount > 1)
			{
				int currentIndex	= ActiveQControlIndex;
				int lastIndex		= QControlCount - 1;

				bool goForward		= !e.Shift;

				int newIndex;

				if (goForward)
				{
					newIndex			= currentIndex + 1;
					if (newIndex > lastIndex) newIndex = 0;
				}
				else
				{
					newIndex			= currentIndex - 1;
					if (newIndex < 0) newIndex = lastIndex;
				}

				ActiveQControlIndex = newIndex;

				e.Handled			= true;
			}
		}

		#endregion Kit Support

		#region QControl Access and Event Generation

		public int QControlCount
		{
			get {return myQControls.Count;}
		}
		/// <summary>
		/// With exactly one control it is returned whatever the stored index is. Otherwise an index
		/// of -1 means no control is active and yields null.
		/// </summary>
		public QControl ActiveQControl
		{
			get
			{
				if (QControlCount == 1) return myQControls[0] as QControl;
				if (myActiveControlIndex < 0) return null;
				return myQControls[myActiveControlIndex] as QControl;
			}
		}
		public int ActiveQControlIndex
		{
			get {return myActiveControlIndex;}
			// Setting the same value does nothing, so callers that need Select to run again reset
			// the field to -1 first, as the undo actions do.
			set
			{
				if (myActiveControlIndex == value) return;
				myActiveControlIndex = value;
				ActiveQControl.Select();
			}
		}

		public QControl[] AllQControls
		{
			get {return myQControls.ToArray(typeof(DalleZo.Avalanche.QuotesPlugIn.QControl)) as DalleZo.Avalanche.QuotesPlugIn.QControl[];}
		}

		public QDataSource ActiveDataSource
		{
			get
			{
				QControl activeControl = ActiveQControl;
				if (activeControl == null) return null;
				return activeControl.DataSource;
			}
		}

		/// <summary>
		/// Returns one data source for each control, in the same order as the controls.
		/// </summary>
		public QDataSource[] AllDataSources
		{
			get 
			{
				QDataSource[] result = new QDataSource[QControlCount];

				int idx = 0;
				foreach (QControl qc in myQControls)
				{
					result[idx++] = qc.DataSource;
				}

				return result;
			}
		}

		public event QControlSetEventHandler ActiveDataSourceChanged;
		private void fireActiveDataSourceChanged()
		{
			if (ActiveDataSourceChanged != null)
			{
				ActiveDataSourceChanged(this);
			}
		}

		public int IndexOf(QControl qc)
		{
			for (int idx = 0; idx < QControlCount; idx++)
			{
				if ((myQControls[idx] as QControl) == qc) return idx;
			}
			return -1;
		}

		/// <summary>
		/// Linear scan returning the first control whose data source is the given one, or -1 when
		/// none matches.
		/// </summary>
		public int IndexOf(QDataSource ds)
		{
			for (int idx = 0; idx < QControlCount; idx++)
			{
				if ((myQControls[idx] as QControl).DataSource == ds) return idx;
			}
			return -1;
		}

		/// <summary>
		/// Both insert methods go through the undo buffer, so the insert can be undone, and the new
		/// control becomes the active one.
		/// </summary>
		public void InsertQControlAt(int index)
		{
			UndoBuffer.Get.Execute(new InsertQControlAction(this, index));
		}

		public void AppendQControl()
		{
			UndoBuffer.Get.Execute(new InsertQControlAction(this, QControlCount));
		}

		/// <summary>
		/// An index outside the list is refused, and so is removing the last remaining control, so
		/// the set always keeps at least one.
		/// </summary>
		public bool CanRemoveQControlAt(int index)
		{
			if (index < 0 || index >= QControlCount) return false;
			if (QControlCount <= 1) return false;
			return true;
		}

		public bool RemoveQControlAt(int index)
		{
			if (!CanRemoveQControlAt(index)) return false;
			UndoBuffer.Get.Execute(new RemoveQControlAction(this, index));
			return true;
		}

		/// <summary>
		/// The gap between neighbouring controls is the aligner's middle spacing, which is also the
		/// width given to each splitter. Changing it re-lays out at once.
		/// </summary>
		private int VSplitLineWidth
		{
			get {return myAligner.MidSpacing;}
			set
			{
				if (myAligner.MidSpacing == value) return;
				myAligner.MidSpacing = value;
				alignControls();
			}
		}

		/// <summary>
		/// With no splitters yet, the colour comes from the first control's theme, so a new
		/// splitter takes the current colour.
		/// </summary>
		private Color VSplitLineColor
		{
			get 
			{
				if (myVSplitters.Count > 0) return (myVSplitters[0] as MyVSplitter).BackColor;
				return Theme.SplitterColor;
			}
			set 
			{
				foreach (MyVSplitter sp in myVSplitters)
				{
					sp.BackColor = value;
				}
			}
		}

		internal void fixShowLongErgonomicName(bool val)
		{
            foreach (QControl qc in myQControls)
            {
                qc.fixShowLongErgonomicName(val);
            }
		}

		#endregion QControl Access and Event Generation

		#region Focus Management

		/// <summary>
		/// Focus given to the container itself is passed on to the active control.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			QControl qc = ActiveQControl;
			if (qc != null && !qc.Focused) qc.Select();
			base.OnGotFocus (e);
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc (ref m);
		}
		#endregion Focus Management

		#region Multiple QControl Manipulation

		private int[] getQControlWidths()
		{
			int[] result = new int[myQControls.Count];
			int idx = 0;
			foreach (QControl qc in myQControls)
			{
				result[idx++] = qc.Width;
			}
			return result;
		}

		private int[] getQControlOptimalWidths()
		{
			int[] result = new int[myQControls.Count];
			int idx = 0;
			foreach (QControl qc in myQControls)
			{
				result[idx++] = qc.OptimalWidth;
			}
			return result;
		}

		private void setQControlWidths(int[] widths)
		{
			myAligner.Lengths = widths;
			alignControls();
		}

		/// <summary>
		/// Each control gets the aligner's position and length for its index and the full client
		/// height, and its tab order follows its list index. Splitter idx is placed at the right
		/// edge of control idx: a control at x=0 with length 100 puts its splitter at x=100 with
		/// width VSplitLineWidth. Layout is suspended so all bounds are applied in one pass.
		/// </summary>
		private void alignControls()
		{
			SuspendLayout();
			int[] lengths = myAligner.Lengths;
			int[] positions = myAligner.Positions;

			int height = this.ClientSize.Height;
			int top = 0;

			for (int idx = 0; idx < myQControls.Count; idx++)
			{
				QControl qc = myQControls[idx] as QControl;
				Rectangle qcBounds = new Rectangle(positions[idx], top, lengths[idx], height);
				qc.Bounds = qcBounds;
				qc.TabIndex = idx;

				if (idx < myVSplitters.Count)
				{
					Rectangle sBounds = new Rectangle(qcBounds.Right, top, VSplitLineWidth, height);
					MyVSplitter sp = myVSplitters[idx] as MyVSplitter;
					sp.Bounds = sBounds;
				}
			}
			ResumeLayout(true);
		}

		#endregion Multiple QControl Manipulation

		#region Multiple Split Support

		/// <summary>
		/// Keeps the aligner and splitter list in step with the control list: the aligner gets a
		/// slot at the same index, and a splitter is added whenever there is more than one control.
		/// Splitters are interchangeable, so only their count matters before alignControls places
		/// them.
		/// </summary>
		private void insertQControlAt(int index, QControl qc)
		{
			myQControls.Insert(index, qc);
			myAligner.InsertAt(index);
			if (myQControls.Count > 1)
			{
				insertVSplitterAt(index == 0 ? 0 : index - 1);
			}
			alignControls();
		}
		/// <summary>
		/// A new control copies its left neighbour, or the first control when inserted at the
		/// front. It is built from scratch only when the set is empty.
		/// </summary>
		private void insertQControlAt(int index)
		{
			if (myQControls.Count == 0)
			{
				insertQControlAt(index, createQControl());
			}
			else
			{
				if (index == 0)
				{
					insertQControlAt(index, createQControl(myQControls[0] as QControl));
				}
				else
				{
					insertQControlAt(index, createQControl(myQControls[index-1] as QControl));
				}
			}
		}
		/// <summary>
		/// The active index is clamped to the new last index, so removing the rightmost active
		/// control moves the selection one step left. The control is disposed, not kept, so undo
		/// rebuilds it from serialized content.
		/// </summary>
		private void removeQControlAt(int index)
		{
			QControl qc = myQControls[index] as QControl;
			myQControls.RemoveAt(index);
			myAligner.RemoveAt(index);
			if (myActiveControlIndex >= myQControls.Count) myActiveControlIndex = myQControls.Count - 1;
			if (myVSplitters.Count > 0)
			{
				removeVSplitterAt(index == 0 ? 0 : index - 1);
			}
			qc.Dispose();
			alignControls();
		}

		/// <summary>
		/// Captures one control as an XML string so a removal can be undone. deserializeQControlAt
		/// reads the same string back and inserts the rebuilt control at the given index.
		/// </summary>
		private string serializeQControlAt(int index)
		{
			HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
			QControl qc = myQControls[index] as QControl;

			formatter.BeginWrite();
			qc.Serialize(formatter, formatter.WriteStream);
			formatter.EndWrite();

			return formatter.ContentAsXml;
		}

		private void deserializeQControlAt(int index, string content)
		{
			HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
			formatter.ContentAsXml	= content;

			formatter.BeginRead();
			QControl qc = createQControl(formatter, formatter.ReadStream);
			formatter.EndRead();

			insertQControlAt(index, qc);
		}

		private void appendQControl()
		{
			insertQControlAt(myQControls.Count);
		}

		private void appendQControl(IFormatter formatter, Stream stream)
		{
			insertQControlAt(myQControls.Count, createQControl(formatter, stream));
		}

		/// <summary>
		/// Every created control is parented here and wired to the activation, deactivation and
		/// theme handlers. unlinkQControl removes the same handlers.
		/// </summary>
		private void linkQControl(QControl qc)
		{
			qc.Parent = this;

			qc.Activated	+= new QControlEventHandler(QControl_Activated);
			qc.Deactivated	+= new QControlEventHandler(QControl_Deactivated);
			qc.ThemeChanged	+= new QControlEventHandler(QControl_ThemeChanged);
		}
		private void unlinkQControl(QControl qc)
		{
			qc.Activated	-= new QControlEventHandler(QControl_Activated);
			qc.Deactivated	-= new QControlEventHandler(QControl_Deactivated);
			qc.ThemeChanged	-= new QControlEventHandler(QControl_ThemeChanged);

			qc.Parent		= null;
		}

		private QControl createQControl()
		{
			QControl result = new QControl(myKit, myToiDelegate, myViewSymDelegate, mySendSymbolLinkDelegate);
			linkQControl(result);
			return result;
		}
		private QControl createQControl(IFormatter formatter, Stream stream)
		{
			QControl result = new QControl(myKit, myToiDelegate, myViewSymDelegate, mySendSymbolLinkDelegate, formatter, stream);
			linkQControl(result);
			return result;
		}
		private QControl createQControl(QControl basedOn)
		{
			QControl result = new QControl(basedOn);
			linkQControl(result);
			return result;
		}

		private void dropQControl(QControl qc)
		{
			unlinkQControl(qc);
			qc.Dispose();
		}

		private void insertVSplitterAt(int index)
		{
			myVSplitters.Insert(index, createVSplitter());
		}
		private void appendVSplitter()
		{
			insertVSplitterAt(myVSplitters.Count);
		}
		private void removeVSplitterAt(int index)
		{
			MyVSplitter sp = myVSplitters[index] as MyVSplitter;
			myVSplitters.RemoveAt(index);
			dropVSplitter(sp);
		}

		/// <summary>
		/// Splitter events are routed to the resize and auto-size handlers. The colour is read
		/// before the splitter is parented and added, so it matches the existing splitters or the
		/// theme.
		/// </summary>
		private MyVSplitter createVSplitter()
		{
			MyVSplitter sp = new MyVSplitter();
			sp.AutoSizeRequest		+= new MyVSplitterEventHandler(OnVSplitter_AutoSizeRequest);
			sp.BeginManualResize	+= new MyVSplitterEventHandler(OnVSplitter_BeginManualResize);
			sp.ManualSizeRequest	+= new MyVSplitterDxEventHandler(OnVSplitter_ManualSizeRequest);
			sp.EndManualResize		+= new MyVSplitterEventHandler(OnVSplitter_EndManualResize);
			sp.BackColor = VSplitLineColor;
			sp.Parent = this;
			return sp;
		}

		private void dropVSplitter(MyVSplitter s)
		{
			s.AutoSizeRequest		-= new MyVSplitterEventHandler(OnVSplitter_AutoSizeRequest);
			s.BeginManualResize		-= new MyVSplitterEventHandler(OnVSplitter_BeginManualResize);
			s.ManualSizeRequest		-= new MyVSplitterDxEventHandler(OnVSplitter_ManualSizeRequest);
			s.EndManualResize		-= new MyVSplitterEventHandler(OnVSplitter_EndManualResize);
			s.Parent = null;
			s.Dispose();
		}


		#endregion Multiple Split Support

		#region Undo Support Types

		/// <summary>
		/// Undo of an insert removes the control at the same index and restores the previous
		/// selection. Both directions reset the active index to -1 so the setter cannot skip
		/// selecting the control.
		/// </summary>
		[Serializable]
		private class InsertQControlAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private QControlSet myQControlSet;
			private int myInsertionIndex;
			private int myPrevSelectedIndex;

			public InsertQControlAction(QControlSet qControlSet, int insertionIndex)
			{
				myQControlSet = qControlSet;
				myInsertionIndex = insertionIndex;
				myPrevSelectedIndex = qControlSet.ActiveQControlIndex;
			}

			public string GetActionName()
			{
				return "Split Board";
			}

			public UndoAction PerformUserAction()
			{
				myQControlSet.insertQControlAt(myInsertionIndex);
				myQControlSet.myActiveControlIndex = -1;
				myQControlSet.ActiveQControlIndex = myInsertionIndex;
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myQControlSet.removeQControlAt(myInsertionIndex);
				myQControlSet.myActiveControlIndex = -1;
				myQControlSet.ActiveQControlIndex = myPrevSelectedIndex;
				return this;
			}
		}

		/// <summary>
		/// The removed control's XML is captured only on the first perform and reused on later
		/// redos. Undo re-inserts it at the removal index but does not change the selection.
		/// </summary>
		[Serializable]
		private class RemoveQControlAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private QControlSet myQControlSet;
			private int myRemovalIndex;
			private MyStringHolder myContent;
			private int myPrevSelectedIndex;

			public RemoveQControlAction(QControlSet qControlSet, int removalIndex)
			{
				myQControlSet = qControlSet;
				myRemovalIndex = removalIndex;
				myPrevSelectedIndex = qControlSet.ActiveQControlIndex;
			}

			public string GetActionName()
			{
				return "Remove Split";
			}

			public UndoAction PerformUserAction()
			{
				if (myContent == null) myContent = new MyStringHolder(myQControlSet.serializeQControlAt(myRemovalIndex));
				myQControlSet.removeQControlAt(myRemovalIndex);
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myQControlSet.deserializeQControlAt(myRemovalIndex, myContent.Content);
				return this;
			}
		}

		/// <summary>
		/// Perform applies the new lengths. Undo prefers the saved weights over the saved lengths,
		/// and the callers in this class pass weights with null previous lengths.
		/// </summary>
		[Serializable]
		private class ChangeSplitWidthsAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private QControlSet myQControlSet;
			private string myActionName;
			private int[] myPrvLengths;
			private double[] myPrvWeights;
			private int[] myNxtLengths;

			public ChangeSplitWidthsAction(QControlSet qControlSet, string actionName, double[] prvWeights, int[] prvLengths, int[] nxtLengths)
			{
				myQControlSet	= qControlSet;
				myActionName	= actionName;
				myPrvWeights	= prvWeights;
				myPrvLengths	= prvLengths;
				myNxtLengths	= nxtLengths;
			}

			public string GetActionName()
			{
				return myActionName;
			}

			public UndoAction PerformUserAction()
			{
				myQControlSet.myAligner.Lengths = myNxtLengths;
				myQControlSet.alignControls();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				if (myPrvWeights != null) myQControlSet.myAligner.Weights = myPrvWeights;
				else if (myPrvLengths != null) myQControlSet.myAligner.Lengths = myPrvLengths;
				myQControlSet.alignControls();
				return this;
			}
		}

		#endregion Undo Support Types

		#region Multi Split State

		private Kit						myKit;
		private AddTabOptionsMenuItems	myToiDelegate;
		private ViewSymbolMenuItems		myViewSymDelegate;
		private SendSymbolLinkDelegateType mySendSymbolLinkDelegate;

		/// <summary>
		/// Holds QControl instances only. Every other list and the aligner's slots follow these
		/// indexes.
		/// </summary>
		private ArrayList				myQControls				= new ArrayList();
		private QLengthAligner			myAligner				= new QLengthAligner(0, 5, 0);

		/// <summary>
		/// Index of the active control, or -1 while an undo action is forcing a reselect.
		/// </summary>
		private int						myActiveControlIndex;
		private ArrayList				myVSplitters			= new ArrayList();
		/// <summary>
		/// Set between the begin and end of a splitter drag. The weights taken at the start are
		/// what undo restores.
		/// </summary>
		private bool					myInManualResize;
		private double[]				mySavedWeights;

		#endregion Multi Split State

		#region Events From QControl

		/// <summary>
		/// Activation of any child makes it the active one and tells listeners that the active data
		/// source changed.
		/// </summary>
		private void QControl_Activated(QControl source)
		{
			ActiveQControlIndex = IndexOf(source);
			fireActiveDataSourceChanged();
		}

		private void QControl_Deactivated(QControl source)
		{
		}

		#endregion Events From QControl

		#region Resize

		/// <summary>
		/// The aligner's total length follows the client width before the controls are re-laid out.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);

			myAligner.TotalLength = ClientSize.Width;
			alignControls();
		}

		#endregion Resize

		#region Events From Splitters

		/// <summary>
		/// Sizes the control at index to its optimal width and fits its columns, grouped as one
		/// composite undo step. When the width already matches, nothing is recorded. The aligner is
		/// changed before Execute, and the inner action's perform sets the same lengths again,
		/// while its undo restores the weights saved at the start.
		/// </summary>
		public void AutoSizeQControl(int index)
		{
			double[] savedWeights		= myAligner.Weights;
			QControl qc					= myQControls[index] as QControl;

			int optimalWidth			= qc.OptimalWidth;
			int prvWidth				= myAligner.Lengths[index];

			if (optimalWidth != prvWidth)
			{
				UndoBuffer.Get.BeginCompositeAction("Auto Size Split");
				myAligner.SetLength(index, optimalWidth);
				alignControls();
				qc.DataSource.BestFitColumns();
				UndoBuffer.Get.Execute(new ChangeSplitWidthsAction(this, "Auto Size Split (inner)",  savedWeights, null, myAligner.Lengths));
				UndoBuffer.Get.EndCompositeAction();
			}
		}

		public void AutoSizeAllQControls()
		{
			double[] savedWeights		= myAligner.Weights;

			// The inner action is executed inside the composite, so undo restores the saved
			// weights for this change.
			UndoBuffer.Get.BeginCompositeAction("Auto Size All Splits");
			// The optimal widths are set first and the total length is set afterwards, so the
			// aligner receives the new lengths together with the current client width.
			myAligner.Lengths			= getQControlOptimalWidths();
			myAligner.TotalLength		= ClientSize.Width;

			alignControls();
			foreach (QControl qc in myQControls)
			{
				qc.DataSource.BestFitColumns();
			}
			UndoBuffer.Get.Execute(new ChangeSplitWidthsAction(this, "Auto Size All Splits (inner)",  savedWeights, null, myAligner.Lengths));
			UndoBuffer.Get.EndCompositeAction();
		}

		/// <summary>
		/// Splitter i sits to the right of control i, so its auto-size request sizes control i.
		/// </summary>
		private void OnVSplitter_AutoSizeRequest(MyVSplitter source)
		{
			int index = myVSplitters.IndexOf(source);
			AutoSizeQControl(index);
		}
		
		private void OnVSplitter_BeginManualResize(MyVSplitter source)
		{
			myInManualResize = true;
			mySavedWeights = myAligner.Weights;
		}

		/// <summary>
		/// A drag moves the splitter's left-hand control edge by dx pixels, and a zero delta is
		/// ignored. No undo step is recorded per move; the whole drag becomes one step at its end.
		/// </summary>
		private void OnVSplitter_ManualSizeRequest(MyVSplitter source, int dx)
		{
			if (dx == 0) return;
			int index = myVSplitters.IndexOf(source);

			myAligner.ChangeLengthBy(index, dx);
			alignControls();
		}

		/// <summary>
		/// Records the drag as a single "Resize Split" action only if a begin was seen, then clears
		/// the saved state.
		/// </summary>
		private void OnVSplitter_EndManualResize(MyVSplitter source)
		{
			if (myInManualResize)
			{
				UndoBuffer.Get.Execute(new ChangeSplitWidthsAction(this, "Resize Split", mySavedWeights, null, myAligner.Lengths));
				myInManualResize = false;
				mySavedWeights = null;
			}
		}

		#endregion Events From Splitters

		#region Theme Events

		/// <summary>
		/// The first control's theme stands for the whole set.
		/// </summary>
		private ThemeRecord Theme
		{
			get {return (myQControls[0] as QControl).Theme;}
		}

		/// <summary>
		/// Only theme changes from the first control update the splitter width and colour, which
		/// matches the Theme property.
		/// </summary>
		private void QControl_ThemeChanged(QControl source)
		{
			if (IndexOf(source) != 0)	return;

			VSplitLineWidth = source.Theme.SplitterWidth;
			VSplitLineColor = source.Theme.SplitterColor;
		}

		#endregion Theme Events

		#region MenuItem METHODS 
		/// <summary>
		/// Every item acts on the active control. Remove is disabled when only one control is left,
		/// and Auto Size is disabled for the rightmost control, which has no splitter on its right.
		/// </summary>
		public MenuItem[] GetSplitMenuItems(QDataSource ds) // my split menu 
		{
			MenuItem		miInsertBefore		= new MenuItem("Insert Before", new EventHandler(miSplitInsertBefore_Click));
			MenuItem		miInsertAfter		= new MenuItem("Insert After", new EventHandler(miSplitInsertAfter_Click));

			MenuItem		miRemove			= new MenuItem("Remove", new EventHandler(miSplitRemove_Click));
			miRemove.Enabled					= CanRemoveQControlAt(myActiveControlIndex);

			MenuItem		miAutoSize			= new MenuItem("Auto Size", new EventHandler(miSplitAutoSize_Click));
			miAutoSize.Enabled					= ActiveQControlIndex < (QControlCount - 1);
			MenuItem		miAutoSizeAll		= new MenuItem("Auto Size All", new EventHandler(miSplitAutoSizeAll_Click));

			MenuItem		miSplitManip		= new MenuItem("Split");
			miSplitManip.MenuItems.AddRange(new MenuItem[]{miInsertBefore, miInsertAfter, miRemove, new MenuItem("-"), miAutoSize, miAutoSizeAll});

			return new MenuItem[]{miSplitManip};
		}

		/// <summary>
		/// Insert Before puts the new control at the active index, pushing the active one right.
		/// Insert After uses the index one past it.
		/// </summary>
		private void miSplitInsertBefore_Click(object sender, System.EventArgs e)
		{
			InsertQControlAt(myActiveControlIndex);
		}

		private void miSplitInsertAfter_Click(object sender, System.EventArgs e)
		{
			InsertQControlAt(myActiveControlIndex + 1);
		}

		private void miSplitRemove_Click(object sender, System.EventArgs e)
		{
			RemoveQControlAt(myActiveControlIndex);
		}

		private void miSplitAutoSize_Click(object sender, System.EventArgs e)
		{
			AutoSizeQControl(myActiveControlIndex);
		}

		private void miSplitAutoSizeAll_Click(object sender, System.EventArgs e)
		{
			AutoSizeAllQControls();
		}
		#endregion MenuItem METHODS 
	}
}
