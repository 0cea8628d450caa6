/*
 * Keeps undo and redo histories as serialized packages, so each undo or redo runs on a fresh
 * deserialized copy of the stored action. Execute runs a UserAction, serializes the UndoAction it
 * returns onto the undo list, and clears the redo list. Undo and Redo pop the top entry, run it,
 * and push the serialized result onto the other list. While a composite action is open, Execute
 * runs actions at once and adds their undo actions to it; ending the composite executes it as one
 * action. Each Serialize and Deserialize builds a fresh selector chain over the shared
 * ObjectPathManager and SimpleObjectKeyMap.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace DalleZo.Utility.Undo {
	// Utility class to take advantage of the .net serialization
	// to do cleaner undo/redo.

	// NOTE: Any UserAction the UndoBuffer executes directly must
	// be serializable. However, there are times when you will
	// want to execute a UserAction that is not actually serializable
	// because it will be inserted in a CompositeAction. In this case,
	// the CompositeAction will be serialized but the internal UserActions
	// need not be.

	public sealed class UndoBuffer {

		const uint GR_GDIOBJECTS = 0;
		const uint GR_USEROBJECTS = 1;

		#region GetGuiResources

		[DllImport("user32.dll")]
		private static extern uint GetGuiResources(IntPtr processHandle, uint flags);

		#endregion
		#region Events

		public event UserActionExecuted UserActionExecuted;
		public event UndoActionExecuted UndoActionExecuted;
		public event RedoActionExecuted RedoActionExecuted;
		public event UndoBufferCleared UndoBufferCleared;
		public event ExceptionRaised ExceptionRaised;

		#endregion
		#region context imbue

		/// <summary>
		/// Starts empty; ImbueContext swaps in the caller's dictionary itself rather than merging,
		/// and that object is passed to later serializations or combined with the caller's context.
		/// </summary>
		private IDictionary myStreamingContext = new ListDictionary();

		/// <summary>
		/// Imbue a serialization context for use <b>all</b> serialization/deserialization operations executed by the UndoBuffer
		/// </summary>
		public void ImbueContext(IDictionary context) {
			myStreamingContext = context;
		}

		public IDictionary GetImbuedContext() {
			return myStreamingContext;
		}

		#endregion
		#region Serialize/Deserialize

		public DalleZo.Utility.Serialization.PackagedObjects Serialize(object o) {
			// The reference-only selector is chained behind the events selector; passing false
			// makes it handle both reference-only and lifetime fields.
			SerializeReferencesOnlySurrogateSelector ss = new SerializeReferencesOnlySurrogateSelector(myPathManager, myPersistentObjects, false);
			DalleZo.Utility.Serialization.NonSerializedEventsSurrogateSelector nsss = new DalleZo.Utility.Serialization.NonSerializedEventsSurrogateSelector();
			nsss.ChainSelector(ss);
			return DalleZo.Utility.Serialization.ObjectPackager.Serialize(o, nsss, GetImbuedContext());
		}

		public DalleZo.Utility.Serialization.PackagedObjects Serialize(object o, IDictionary context) {
			SerializeReferencesOnlySurrogateSelector ss = new SerializeReferencesOnlySurrogateSelector(myPathManager, myPersistentObjects, false);
			DalleZo.Utility.Serialization.NonSerializedEventsSurrogateSelector nsss = new DalleZo.Utility.Serialization.NonSerializedEventsSurrogateSelector();
			nsss.ChainSelector(ss);
			// The caller's context is copied first and the imbued one after it; a key present in
			// both makes Combine throw.
			return DalleZo.Utility.Serialization.ObjectPackager.Serialize(o, nsss, Combine(context, GetImbuedContext()));
		}

		public object Deserialize(DalleZo.Utility.Serialization.PackagedObjects q, out DeserializationFinalizationPackage deserializationFinalizationPackage) {
			SerializeReferencesOnlySurrogateSelector ss = new SerializeReferencesOnlySurrogateSelector(myPathManager, myPersistentObjects, false);
			DalleZo.Utility.Serialization.NonSerializedEventsSurrogateSelector nsss = new DalleZo.Utility.Serialization.NonSerializedEventsSurrogateSelector();
			RefCountedSurrogateSelector rcss = new RefCountedSurrogateSelector();
			rcss.ChainSelector(nsss);
			nsss.ChainSelector(ss);
			object result = DalleZo.Utility.Serialization.ObjectPackager.Deserialize(q, rcss, GetImbuedContext());
			// The counts are left standing and the selector is returned as the finalization
			// package for the caller to finish, unlike the overloads without this out parameter,
			// which call DecrementAll at once.
			deserializationFinalizationPackage = rcss;
			return result;
		}

		public object Deserialize(DalleZo.Utility.Serialization.PackagedObjects q, IDictionary context, out DeserializationFinalizationPackage deserializationFinalizationPackage) {
			return Deserialize(q, context, true, out deserializationFinalizationPackage);
		}

		public object Deserialize(DalleZo.Utility.Serialization.PackagedObjects q, IDictionary context, bool combineWithImbuedContext, out DeserializationFinalizationPackage deserializationFinalizationPackage) {
			SerializeReferencesOnlySurrogateSelector ss = new SerializeReferencesOnlySurrogateSelector(myPathManager, myPersistentObjects, false);
			DalleZo.Utility.Serialization.NonSerializedEventsSurrogateSelector nsss = new DalleZo.Utility.Serialization.NonSerializedEventsSurrogateSelector();
			RefCountedSurrogateSelector rcss = new RefCountedSurrogateSelector();
			rcss.ChainSelector(nsss);
			nsss.ChainSelector(ss);
			// With combineWithImbuedContext false, the caller's context is used alone.
			object result = DalleZo.Utility.Serialization.ObjectPackager.Deserialize(q, rcss, combineWithImbuedContext ? Combine(context, GetImbuedContext()) : context);
			deserializationFinalizationPackage = rcss;
			return result;
		}

		public object Deserialize(DalleZo.Utility.Serialization.PackagedObjects q) {
			SerializeReferencesOnlySurrogateSelector ss = new SerializeReferencesOnlySurrogateSelector(myPathManager, myPersistentObjects, false);
			DalleZo.Utility.Serialization.NonSerializedEventsSurrogateSelector nsss = new DalleZo.Utility.Serialization.NonSerializedEventsSurrogateSelector();
			RefCountedSurrogateSelector rcss = new RefCountedSurrogateSelector();
			rcss.ChainSelector(nsss);
			nsss.ChainSelector(ss);
			object result = DalleZo.Utility.Serialization.ObjectPackager.Deserialize(q, rcss, GetImbuedContext());
			rcss.DecrementAll();
			return result;
		}

		public object Deserialize(DalleZo.Utility.Serialization.PackagedObjects q, IDictionary context) {
			return Deserialize(q, context, true);
		}

		public object Deserialize(DalleZo.Utility.Serialization.PackagedObjects q, IDictionary context, bool combineWithImbuedContext) {
			SerializeReferencesOnlySurrogateSelector ss = new SerializeReferencesOnlySurrogateSelector(myPathManager, myPersistentObjects, false);
			DalleZo.Utility.Serialization.NonSerializedEventsSurrogateSelector nsss = new DalleZo.Utility.Serialization.NonSerializedEventsSurrogateSelector();
			RefCountedSurrogateSelector rcss = new RefCountedSurrogateSelector();
			rcss.ChainSelector(nsss);
			nsss.ChainSelector(ss);
			object result = DalleZo.Utility.Serialization.ObjectPackager.Deserialize(q, rcss, combineWithImbuedContext ? Combine(context, GetImbuedContext()) : context);
			rcss.DecrementAll();
			return result;
		}

		/// <summary>
		/// Copies d1 then d2 into a new ListDictionary; {a:1} and {b:2} give {a:1, b:2}, while a
		/// key present in both makes the second Add throw ArgumentException.
		/// </summary>
		private static IDictionary Combine(IDictionary d1, IDictionary d2) {
			ListDictionary result = new ListDictionary();
			{
				IDictionaryEnumerator ie = d1.GetEnumerator();
				while (ie.MoveNext()) result.Add(ie.Key, ie.Value);
			}
			{
				IDictionaryEnumerator ie = d2.GetEnumerator();
				while (ie.MoveNext()) result.Add(ie.Key, ie.Value);
			}
			return result;
		}

		#endregion
		#region UseDummyUndoBuffer (for performance improvements when Avalanche performs loads of un-undoable actions)

		/// <summary>
		/// Static, so it affects every UndoBuffer; nothing here sets it back to false.
		/// </summary>
		private static bool ourIsDummyBuffer = false;

		/// <summary>
		/// Call this to make the UndoBuffer do nothing but nothing.
		/// This is to performance improve at initialization time when Avalanche does
		/// tons of actions - which obviously can't be undone.
		/// </summary>
		public static void UseDummyUndoBuffer() {
			// Afterwards Execute still runs actions and fires its event but stores no undo
			// entries.
			ourIsDummyBuffer = true;
		}

		#endregion
		#region BeforeGlobalAction/AfterGlobalAction/BeginGlobalAction/EndGlobalAction

		#region events

		public event EventHandler BeforeGlobalAction;
		public event EventHandler AfterGlobalAction;

		internal void OnBeforeGlobalAction() {
			// The counter lets global actions nest: BeforeGlobalAction fires only on the step from
			// 0 to 1 and AfterGlobalAction only when the count falls back to 0, so two nested
			// global actions raise each event once.
			if (myGlobalActionCounter == 0 && BeforeGlobalAction != null)
				BeforeGlobalAction(this, null);
			++myGlobalActionCounter;
		}

		internal void OnAfterGlobalAction() {
			// Must pair with an earlier OnBeforeGlobalAction to keep the count balanced.
			--myGlobalActionCounter;
			if (myGlobalActionCounter == 0 && AfterGlobalAction != null)
				AfterGlobalAction(this, null);
		}

		#endregion
		#region globalactions

		private int myGlobalActionCounter = 0;

		// Global actions allow special event handling to occur.

		public void BeginGlobalAction(string actionName) {
			// The before event fires ahead of pushing the composite, and EndGlobalAction executes
			// the composite before the after event.
			OnBeforeGlobalAction();
			BeginCompositeAction(actionName);
			this.CurrentCompositeAction.IsGlobalAction = true;
		}

		public void EndGlobalAction() {
			EndCompositeAction();
			OnAfterGlobalAction();
		}

		public void EndGlobalAction(string actionName) {
			EndCompositeAction(actionName);
			OnAfterGlobalAction();
		}

		public bool IsGlobalActionActive {
			get { return myGlobalActionCounter > 0; }
		}

		#endregion
		#endregion
		#region Execution in progress property

		private bool myExecutionInProgress = false;

		public bool ActionExecutionInProgress {
			get { return myExecutionInProgress; }
		}

		#endregion
		#region CompositeAction handling

		/// <summary>
		/// Keeps the name beside the serialized data so the top-name queries need not deserialize.
		/// </summary>
		private sealed class PackagedAction {
			public readonly DalleZo.Utility.Serialization.PackagedObjects StreamContents;
			public readonly string ActionName;
			public PackagedAction(DalleZo.Utility.Serialization.PackagedObjects streamContents, string actionName) {
				this.StreamContents = streamContents;
				this.ActionName = actionName;
			}
		}

		/// <summary>
		/// Both lists act as stacks whose last element is the top.
		/// </summary>
		private ArrayList myUndoActions = new ArrayList();
		private ArrayList myRedoActions = new ArrayList();
		/// <summary>
		/// Execute removes the oldest undo entry before adding a 21st; Undo and Redo only move
		/// entries between the lists and Execute empties the redo list, so the undo list never
		/// grows past this.
		/// </summary>
		private const int ACTION_MEMORY_LIMIT = 20;
		private CompositeActionStack myCompositeActionStack = new CompositeActionStack();

		public void BeginCompositeAction(string actionName) {
			myCompositeActionStack.Push(actionName);
			if (ActionRecorder.IsRecording) ActionRecorder.Get.RecordBeginCompositeAction(actionName);
		}

		public void EndCompositeAction() {
			EndCompositeAction(null);
		}

		public void EndCompositeAction(string actionName) {
			// Popping before Execute matters: a nested composite then runs inside its parent and
			// lands among the parent's undo actions, while the outermost one goes to the undo
			// list.
			CompositeAction ca = myCompositeActionStack.Pop();
			if (actionName != null) ca.SetActionName(actionName);
			if (ActionRecorder.IsRecording) ActionRecorder.Get.BlockRecordingUntilEndCompositeAction();
			// An empty composite is discarded, so nothing is stored and no event fires.
			if (ca.ActionCount > 0) Execute(ca);
			if (ActionRecorder.IsRecording) ActionRecorder.Get.RecordEndCompositeAction(actionName);
		}

		public bool IsCompositeActionActive {
			get { return myCompositeActionStack.Count > 0; }
		}

		public CompositeAction CurrentCompositeAction {
			get { return myCompositeActionStack.Peek(); }
		}

		#endregion
		#region UserAction execution

		public void ExecuteIfNotPartOfOtherAction(UserAction action) {
			// Silently skips the action when Execute, Undo or Redo is already running, for
			// instance when called from inside PerformUserAction.
			if (!myExecutionInProgress) {
				Execute(action);
			}
		}

		public void Execute(UserAction action) {
			DateTime executeStartTime = DateTime.Now;
			Param.Check(myExecutionInProgress == false);
			Param.NotNull(action);
			Param.Check(action.GetType().IsSerializable);
			action.GetActionName();

			// With RecordAfterExecuteAttribute on the action's type, the recorder logs the action
			// after it runs instead of before, and only if it returned an undo action or, at top
			// level, threw.
			bool recordAfterExecute = action.GetType().GetCustomAttributes(typeof(RecordAfterExecuteAttribute), false).Length > 0;

			// Inside a composite the action runs directly: no in-progress flag, no redo clearing
			// and no exception handling, and a null undo action is simply dropped.
			if (IsCompositeActionActive) {
				if (ActionRecorder.IsRecording && !recordAfterExecute) {
					ActionRecorder.Get.RecordExecute(action);
				}
				UndoAction ud = action.PerformUserAction();
				if (ud == null) {
					return;
				}
				if (!ourIsDummyBuffer) this.CurrentCompositeAction.AddUndoAction(ud);
				if (ActionRecorder.IsRecording) {
					if (recordAfterExecute) ActionRecorder.Get.RecordExecute(action);
				}
				return;
			}

			try {
				myExecutionInProgress = true;
				// Redo history is cleared before the action runs, so it is lost even if the action
				// throws or returns null.
				myRedoActions.Clear();
				if (ActionRecorder.IsRecording && !recordAfterExecute) {
					ActionRecorder.Get.RecordExecute(action);
				}
				UndoAction ua = null;
				bool hadException = false;
				try {
					ua = action.PerformUserAction();
				} catch (Exception e) {
					hadException = true;
					if (ActionRecorder.IsRecording) {
						if (recordAfterExecute) ActionRecorder.Get.RecordExecute(action);
						ActionRecorder.Get.RecordThrownException(e);
						if (ExceptionRaised != null) {
							bool swallow;
							ExceptionRaised(e, out swallow);
							if (!swallow) throw;
						}
					} else
						throw;
				}
				if (ActionRecorder.IsRecording) {
					// A null undo action without an exception is logged as a cancellation, unless
					// the action is logged after execution.
					if (ua == null && !recordAfterExecute && !hadException) {
						ActionRecorder.Get.RecordActionCancellation(action.GetActionName());
					} else if (ua != null) {
						if (recordAfterExecute) ActionRecorder.Get.RecordExecute(action);
					}
				}
				if (ua == null) {
					myExecutionInProgress = false;
					return;
				}

				if (!ourIsDummyBuffer) {
					Param.NotNull(ua);
					Param.Check(ua.GetType().IsSerializable);
					DalleZo.Utility.Serialization.PackagedObjects s = Serialize(ua);
					// At 20 entries the oldest one, at index 0, is removed before appending, so
					// the count stays at 20.
					if (myUndoActions.Count == ACTION_MEMORY_LIMIT) myUndoActions.RemoveAt(0);
					myUndoActions.Add(new PackagedAction(s, ua.GetActionName()));
				}

				// Fires only for top-level actions that returned an undo action, in dummy mode
				// too.
				if (UserActionExecuted != null) UserActionExecuted(this, action);
			} finally {
				// Resets the flag on every exit path, including rethrown exceptions.
				myExecutionInProgress = false;
			}
		}

		#endregion
		#region Buffer clearing and state

		public void ClearAllActions() {
			// Leaves open composite actions and the path manager untouched.
			myUndoActions.Clear();
			myRedoActions.Clear();
			if (UndoBufferCleared != null) UndoBufferCleared(this);
		}

		// Clear the top objects that are known to be referenced
		// This should be done when issuing a MasterBlackJack - first
		// a ClearTopObjects, then hand everything over explicitly
		// via AddTopObject
		public void ClearTopObjects() {
			// Later Serialize and Deserialize calls build their selectors from this field, so from
			// then on they use the new manager.
			myPathManager = new ObjectPathManager();
		}

		public bool CanUndo() {
			return !(myUndoActions.Count == 0);
		}

		public bool CanRedo() {
			return !(myRedoActions.Count == 0);
		}

		public string GetTopUndoActionName() {
			Param.Check(CanUndo());
			PackagedAction ps = myUndoActions[myUndoActions.Count - 1] as PackagedAction;
			return ps.ActionName;
		}

		public string GetTopRedoActionName() {
			Param.Check(CanRedo());
			PackagedAction ps = myRedoActions[myRedoActions.Count - 1] as PackagedAction;
			return ps.ActionName;
		}

		public void Undo() {
			// Requires no running Execute, Undo or Redo and a non-empty undo list.
			Param.Check(myExecutionInProgress == false);
			Param.Check(CanUndo());
			try {
				myExecutionInProgress = true;
				PackagedAction ps = myUndoActions[myUndoActions.Count - 1] as PackagedAction;
				// The entry is removed before it runs, so if the undo throws, the entry is in
				// neither list.
				myUndoActions.RemoveAt(myUndoActions.Count - 1);
				DalleZo.Utility.Serialization.PackagedObjects s = ps.StreamContents;
				// This overload calls DecrementAll itself once deserializing ends.
				UndoAction ua = (UndoAction)Deserialize(s);
				if (ActionRecorder.IsRecording) ActionRecorder.Get.RecordUndo(ua.GetActionName());
				UserAction ud = null;
				try {
					ud = ua.PerformUndoAction();
				} catch (Exception e) {
					if (ActionRecorder.IsRecording) {
						ActionRecorder.Get.RecordThrownException(e);
						if (ExceptionRaised != null) {
							bool swallow;
							ExceptionRaised(e, out swallow);
							if (!swallow) throw;
						}
					} else
						throw;
				}
				// A swallowed exception leaves ud null; there is then no redo action to store.
				if (ud == null) return;
				s = Serialize(ud);
				// Not checked against ACTION_MEMORY_LIMIT, since the two lists together never hold
				// more than the limit.
				myRedoActions.Add(new PackagedAction(s, ud.GetActionName()));
				if (UndoActionExecuted != null) UndoActionExecuted(this, ua);
			} finally {
				myExecutionInProgress = false;
			}
		}

		public void Redo() {
			Param.Check(myExecutionInProgress == false);
			Param.Check(CanRedo());
			try {
				myExecutionInProgress = true;
				PackagedAction ps = myRedoActions[myRedoActions.Count - 1] as PackagedAction;
				// Mirrors Undo: the entry leaves the redo list first, and its undo action is
				// appended without the limit check.
				myRedoActions.RemoveAt(myRedoActions.Count - 1);
				DalleZo.Utility.Serialization.PackagedObjects s = ps.StreamContents;
				UserAction ua = (UserAction)Deserialize(s);
				if (ActionRecorder.IsRecording) ActionRecorder.Get.RecordRedo(ua.GetActionName());
				UndoAction ud = null;
				try {
					ud = ua.PerformUserAction();
				} catch (Exception e) {
					if (ActionRecorder.IsRecording) {
						ActionRecorder.Get.RecordThrownException(e);
						if (ExceptionRaised != null) {
							bool swallow;
							ExceptionRaised(e, out swallow);
							if (!swallow) throw;
						}
					} else
						throw;
				}
				if (ud == null) return;
				s = Serialize(ud);
				myUndoActions.Add(new PackagedAction(s, ud.GetActionName()));
				if (RedoActionExecuted != null) RedoActionExecuted(this, ua);
			} finally {
				myExecutionInProgress = false;
			}
		}

		#endregion
		#region deserialization finalization
		public void ReturnReadFormatter(System.Runtime.Serialization.IFormatter f) {
			// The formatter's selector must be a RefCountedSurrogateSelector, whose counts are
			// then released with DecrementAll.
			RefCountedSurrogateSelector r = f.SurrogateSelector as RefCountedSurrogateSelector;
			Param.NotNull(r);
			r.DecrementAll();
		}
		#endregion
		#region Top object handling

		public void AddTopObject(DomObject o) {
			// Adds a top object to the current path manager; ClearTopObjects drops all of them by
			// replacing the manager.
			myPathManager.AddTopObject(o);
		}

		public bool IsObjectReachable(DomObject o) {
			return myPathManager.IsObjectReachable(o);
		}

		public ObjectPathManager PathManager {
			get { return myPathManager; }
		}

		#endregion
		#region Singleton Access

		/// <summary>
		/// Created at type initialization; the public constructor still allows other instances,
		/// which share the static dummy flag.
		/// </summary>
		static UndoBuffer ourUndoBuffer = new UndoBuffer();

		public UndoBuffer() {
		}

		public static UndoBuffer Get {
			get {
				return ourUndoBuffer;
			}
		}

		#endregion

		/// <summary>
		/// Shared by every selector this instance builds: reference-only fields become paths
		/// through the manager, and lifetime fields become keys through the map.
		/// </summary>
		ObjectPathManager myPathManager = new ObjectPathManager();
		SimpleObjectKeyMap myPersistentObjects = new SimpleObjectKeyMap();
		/// <summary>
		/// A registered object is written as its key wherever it fills a lifetime-tagged field, and
		/// the key resolves back to it on read.
		/// </summary>
		public void RegisterObjectKeyMapping(string key, object obj) {
			myPersistentObjects.Register(key, obj);
		}
	}
}
