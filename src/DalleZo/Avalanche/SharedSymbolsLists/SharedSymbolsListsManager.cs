/*
 * Keeps the user's shared symbol lists in memory and sends changes as SharedSymbolsListOperation
 * objects through one queue that runs a single operation at a time. Most public methods look up a
 * list in Lists by Id or name, build a command and argument string, attach a result handler and
 * call PostOperation. When the running operation completes, its result handler updates Lists and
 * raises change events, and CurrentOp_OperationCompleted starts the next queued operation. A
 * failed operation marked SkipNextOnFailure drops the one queued right behind it, which SaveList
 * relies on to pair a delete with its re-add. SetCredentials comes before InitialLoad, since every
 * operation is built from the stored username and password.
 */
using System;
using System.Collections.Generic;
using DalleZo.Utility;
using System.Windows.Forms;

namespace DalleZo.Avalanche.SharedSymbolsLists
{
    public class SharedSymbolsListsManager
    {
        /// <summary>
        /// Created on the first read of Instance and reused afterwards.
        /// </summary>
        private static SharedSymbolsListsManager ourManager = null;
        /// <summary>
        /// FIFO of operations waiting for myCurrentOp to finish; PostOperation appends and
        /// CurrentOp_OperationCompleted takes from the front.
        /// </summary>
        private List<SharedSymbolsListOperation> myPendingOperations = new List<SharedSymbolsListOperation>();
        private SSListChanged myChanged;
        private SSListChanged myRenamed;
        private SSListChanged myRemoved;
        private VoidFunction myInitialLoadCompleted;
        private string myUsername;
        private string myPassword;
        /// <summary>
        /// The running operation, or null when the queue is idle; PostOperation starts a new
        /// operation directly only while this is null.
        /// </summary>
        private SharedSymbolsListOperation myCurrentOp = null;
        private bool myInitialLoadComplete = false;
        /// <summary>
        /// Never null: it starts empty, and the handlers that add or remove a list build a new
        /// array instead of resizing this one.
        /// </summary>
        private SharedSymbolsList[] myLists = new SharedSymbolsList[0];
        /// <summary>
        /// Upper bound on the symbols SaveList sends; only SaveList reads it here.
        /// </summary>
        public static int Max_SSL_Size = 40;

        public static SharedSymbolsListsManager Instance
        {
            get
            {
                if (ourManager == null)
                {
                    ourManager = new SharedSymbolsListsManager();
                }
                return ourManager;
            }
        }

        /// <summary>
        /// Custom accessors keep handlers in private fields, so the Fire methods and
        /// RenameListLocal can raise them directly.
        /// </summary>
        public event SSListChanged ListChangedEvent
        {
            add { myChanged += value; }
            remove { myChanged -= value; }
        }

        public event SSListChanged ListRenamedEvent
        {
            add { myRenamed += value; }
            remove { myRenamed -= value; }
        }

        public event SSListChanged ListRemovedEvent
        {
            add { myRemoved += value; }
            remove { myRemoved -= value; }
        }

        /// <summary>
        /// Cleanup runs first, so nothing queued with the old credentials executes after the
        /// switch. Lists and the load flag stay reset until InitialLoad succeeds again.
        /// </summary>
        public void SetCredentials(string username, string password)
        {
            Cleanup();
            myUsername = username;
            myPassword = password;
            myLists = new SharedSymbolsList[0];
            myInitialLoadComplete = false;
        }

        /// <summary>
        /// On failure the handler does nothing, so InitialLoadComplete stays false and
        /// InitialLoadCompleted is not raised.
        /// </summary>
        public void InitialLoad()
        {
            SharedSymbolsListOperation op = new SharedSymbolsListOperation(myUsername, myPassword, "portfolios", null, null, null, false, null);
            op.OperationCompleted += OnInitialLoad_OperationCompleted;
            PostOperation(op);
        }

        /// <summary>
        /// Does nothing when no list is dirty or the user cancels. Otherwise it queues a save for
        /// every dirty list and shows a modal dialog while the saves run.
        /// </summary>
        public void SaveUnsavedListsOnAppExit()
        {
            List<SharedSymbolsList> dirtyLists = new List<SharedSymbolsList>();
            foreach (SharedSymbolsList list in myLists)
            {
                if (list.IsDirty)
                {
                    dirtyLists.Add(list);
                }
            }

            if (0 == dirtyLists.Count) return; // no unsaved lists
            if (DialogResult.Cancel == MessageBox.Show("There are unsaved Shared Symbol Lists. Would you like to save them now?",
                                                       "Shared Symbol Lists", MessageBoxButtons.OKCancel)) return; // user cancel

            using (AutoCloseMessageBox autoCloseDlg = new AutoCloseMessageBox())
            {
                autoCloseDlg.MessageText = "Saving Shared Symbol Lists";
                // Only the last save gets the dialog's OperationCompleted and the others get no
                // callback. Because the queue runs in posting order, that save's operations are
                // the last of this batch to run.
                for (int i = 0; i < dirtyLists.Count-1; i++)
                {
                    SaveList(dirtyLists[i].Id, null);
                }

                this.SaveList(dirtyLists[dirtyLists.Count-1].Id, autoCloseDlg.OperationCompleted);

                // Called after all saves are queued; the first may already have started inside
                // PostOperation.
                autoCloseDlg.ShowDialog();
            }
        }

        public event VoidFunction InitialLoadCompleted
        {
            add { myInitialLoadCompleted += value; }
            remove { myInitialLoadCompleted -= value; }
        }

        /// <summary>
        /// Empties the queue first. It then detaches from the running operation before aborting it,
        /// so a completion raised by Abort cannot reach CurrentOp_OperationCompleted and start a
        /// queued operation.
        /// </summary>
        public void Cleanup()
        {
            myPendingOperations.Clear();
            if (myCurrentOp != null)
            {
                myCurrentOp.OperationCompleted -= this.CurrentOp_OperationCompleted;
                myCurrentOp.Abort();
                myCurrentOp = null;
            }
        }

        /// <summary>
        /// An unknown listId returns without posting anything, so onComplete is not passed on. The
        /// handler uses only the first list in the reply.
        /// </summary>
        public void RefreshList(string listId, EventHandler onComplete)
        {
            int pos = -1;
            for (int i = 0; i < myLists.Length; i++)
            {
                if (myLists[i].Id == listId)
                {
                    pos = i; break;
                }
            }
            if (pos < 0) return;
            SharedSymbolsListOperation op = new SharedSymbolsListOperation(myUsername, myPassword, "portfolio", "id=" + myLists[pos].Id, null, onComplete, false, null);
            op.OperationCompleted += OnRefreshList_OperationCompleted;
            PostOperation(op);
        }

        /// <summary>
        /// The handler replaces Lists with freshly parsed lists, which start clean.
        /// </summary>
        public void RefreshAllLists(EventHandler onComplete)
        {
            SharedSymbolsListOperation op = new SharedSymbolsListOperation(myUsername, myPassword, "portfolios", null, null, onComplete, false, null);
            op.OperationCompleted += OnRefreshAllLists_OperationCompleted;
            PostOperation(op);
        }

        public void AddList(string listName, string[] symbols, EventHandler onComplete)
        {
            AddList(listName, symbols, onComplete, -1, false);
        }

        /// <summary>
        /// A position of -1 marks a new list to append when the reply arrives. SaveList passes the
        /// list's index and skipExistingCheck true, since its name is already in Lists. Without the
        /// skip, an existing name returns without posting and onComplete is not passed on.
        /// </summary>
        private void AddList(string listName, string[] symbols, EventHandler onComplete, int position, bool skipExistingCheck)
        {
            if (!skipExistingCheck)
            {
                int pos = -1;
                for (int i = 0; i < myLists.Length; i++)
                {
                    if (myLists[i].Name == listName)
                    {
                        pos = i; break;
                    }
                }
                if (pos >= 0) return; // already exists, do not add
            }
            // The name and each symbol are escaped separately before joining, so a comma inside a
            // symbol goes out as %2C and cannot split the list. The name My List with symbols ES
            // and CL gives portfolio.name=My%20List&addSymbols=ES,CL; an empty symbol array omits
            // addSymbols.
            string args = "portfolio.name=" + Uri.EscapeDataString(listName);
            if (symbols.Length > 0)
            {
                args += "&addSymbols=";
                string[] escapedSymbols = new string[symbols.Length];
                for (int i = 0; i < symbols.Length; i++)
                {
                    escapedSymbols[i] = Uri.EscapeDataString(symbols[i]);
                }
                args += string.Join(",", escapedSymbols);
            }
            SharedSymbolsListOperation op = new SharedSymbolsListOperation(myUsername, myPassword, "addPortfolio", args, position, onComplete);
            op.OperationCompleted += OnAddList_OperationCompleted;
            PostOperation(op);
        }

        /// <summary>
        /// Saving deletes the stored list and then adds it again under the same name with the
        /// current symbols.
        /// </summary>
        public void SaveList(string listId, EventHandler onComplete)
        {
            int pos = -1;
            for (int i = 0; i < myLists.Length; i++)
            {
                if (myLists[i].Id == listId)
                {
                    pos = i; break;
                }
            }
            if (pos < 0) return;
            string listName = myLists[pos].Name;
            // Null slots are skipped, and collection stops at Max_SSL_Size: with 50 non-null
            // symbols, only the first 40 are sent.
            List<string> symbols = new List<string>();
            for (int i = 0; i < myLists[pos].Symbols.Length; i++)
            {
                if (myLists[pos].Symbols[i] != null)
                {
                    symbols.Add(myLists[pos].Symbols[i]);
                }
                if (symbols.Count >= Max_SSL_Size) break;
            }
            // The delete and add are posted one after the other with nothing in between, so the
            // delete's SkipNextOnFailure drops the add if the delete fails. onComplete goes to the
            // delete as its failure callback and to the add as its completion callback.
            DeleteListBeforeAdd(listId, onComplete);
            AddList(listName, symbols.ToArray(), onComplete, pos, true);
        }

        public void DeleteListBeforeAdd(string listId, EventHandler onFailure)
        {
            int pos = -1;
            for (int i = 0; i < myLists.Length; i++)
            {
                if (myLists[i].Id == listId)
                {
                    pos = i; break;
                }
            }
            if (pos < 0) return;
            // onComplete is null here, so the passed onFailure is the only caller callback; the
            // result handler ignores the outcome.
            SharedSymbolsListOperation op = new SharedSymbolsListOperation(myUsername, myPassword, "deletePortfolio", "id=" + myLists[pos].Id, myLists[pos].Id, null, onFailure);
            op.SkipNextOnFailure = true;
            op.OperationCompleted += OnDeleteListBeforeAdd_OperationCompleted;
            PostOperation(op);
        }

        /// <summary>
        /// Tag is built as index:Id, such as 3:abc. The handler can then find the list by index and
        /// still by Id if the array has changed since.
        /// </summary>
        private void AddExistingList(string listId, string[] symbols, EventHandler onComplete)
        {
            int pos = -1;
            for (int i = 0; i < myLists.Length; i++)
            {
                if (myLists[i].Id == listId)
                {
                    pos = i; break;
                }
            }
            if (pos < 0) return;
            string args = "portfolio.name=" + Uri.EscapeDataString(myLists[pos].Name);
            if (symbols.Length > 0)
            {
                args += "&addSymbols=";
                string[] escapedSymbols = new string[symbols.Length];
                for (int i = 0; i < symbols.Length; i++)
                {
                    escapedSymbols[i] = Uri.EscapeDataString(symbols[i]);
                }
                args += string.Join(",", escapedSymbols);
            }
            SharedSymbolsListOperation op = new SharedSymbolsListOperation(myUsername, myPassword, "addPortfolio", args, pos+":"+listId, onComplete);
            op.OperationCompleted += OnAddExistingList_OperationCompleted;
            PostOperation(op);
        }

        /// <summary>
        /// Only the first list with that name is deleted. Lists changes only after the delete
        /// reports Ok, when the handler removes the entry whose Id matches Tag.
        /// </summary>
        public void DeleteListByName(string listName, EventHandler onComplete)
        {
            int pos = -1;
            for (int i = 0; i < myLists.Length; i++)
            {
                if (myLists[i].Name == listName)
                {
                    pos = i; break;
                }
            }
            if (pos < 0) return;
            SharedSymbolsListOperation op = new SharedSymbolsListOperation(myUsername, myPassword, "deletePortfolio", "id=" + myLists[pos].Id, myLists[pos].Id, onComplete);
            op.OperationCompleted += OnDeleteList_OperationCompleted;
            PostOperation(op);
        }

        public void DeleteListById(string listId, EventHandler onComplete)
        {
            DeleteListById(listId, onComplete, null, false);
        }

        public void DeleteListById(string listId, EventHandler onComplete, bool skipNextOnFailure)
        {
            DeleteListById(listId, onComplete, null, skipNextOnFailure);
        }

        /// <summary>
        /// skipNextOnFailure lets a caller make a failed delete drop the operation queued right
        /// behind it.
        /// </summary>
        public void DeleteListById(string listId, EventHandler onComplete, EventHandler onFailure, bool skipNextOnFailure)
        {
            int pos = -1;
            for (int i = 0; i < myLists.Length; i++)
            {
                if (myLists[i].Id == listId)
                {
                    pos = i; break;
                }
            }
            if (pos < 0) return;
            SharedSymbolsListOperation op = new SharedSymbolsListOperation(myUsername, myPassword, "deletePortfolio", "id=" + myLists[pos].Id,
                                                                           myLists[pos].Id, onComplete, onFailure);
            op.SkipNextOnFailure = skipNextOnFailure;
            op.OperationCompleted += OnDeleteList_OperationCompleted;
            PostOperation(op);
        }

        /// <summary>
        /// Changes only local state: the Name setter marks the list dirty, and the new name goes
        /// out only with a later SaveList or RenameList. Returns false without renaming when
        /// another list already has newName; an unknown listId returns true with nothing renamed.
        /// </summary>
        public bool RenameListLocal(string listId, string newName)
        {
            SharedSymbolsList renamedList = null;
            foreach (SharedSymbolsList list in myLists)
            {
                if (list.Name == newName && list.Id != listId)
                {
                    return false;
                }
                else if (list.Id == listId)
                {
                    renamedList = list;
                }
            }

            if (renamedList != null)
            {
                renamedList.Name = newName;
                if (myRenamed != null)
                {
                    myRenamed(listId, null);
                }
            }
            return true;
        }

        /// <summary>
        /// The handler applies the name from the reply and clears only the name baseline, so
        /// unsaved symbol edits keep the list dirty.
        /// </summary>
        public void RenameList(string listId, string newName, EventHandler onComplete)
        {
            int pos = -1;
            for (int i = 0; i < myLists.Length; i++)
            {
                if (myLists[i].Id == listId)
                {
                    pos = i; break;
                }
            }
            if (pos < 0) return;
            SharedSymbolsListOperation op = new SharedSymbolsListOperation(myUsername, myPassword, "updatePortfolio", "id=" + myLists[pos].Id + "&portfolio.name=" + Uri.EscapeDataString(newName), myLists[pos].Id, onComplete);
            op.OperationCompleted += OnRenameList_OperationCompleted;
            PostOperation(op);
        }

        /// <summary>
        /// The result handlers below call this with a null initiator.
        /// </summary>
        public void FireListChanged(string listId, object initiator)
        {
            if (myChanged != null)
            {
                myChanged(listId, initiator);
            }
        }

        public void FireListRenamed(string listId, object initiator)
        {
            if (myRenamed != null)
            {
                myRenamed(listId, initiator);
            }
        }

        public void FireListRemoved(string listId, object initiator)
        {
            if (myRemoved != null)
            {
                myRemoved( listId, initiator);
            }
        }

        public bool InitialLoadComplete
        {
            get { return myInitialLoadComplete; }
        }

        public SharedSymbolsList[] Lists
        {
            get { return myLists; }
        }

        /// <summary>
        /// True when the running operation or any queued one reports ShouldCompleteBeforeShutdown.
        /// </summary>
        public bool HasPendingOperationsBeforeShutdown
        {
            get
            {
                if (myCurrentOp != null && myCurrentOp.ShouldCompleteBeforeShutdown) return true;

                for (int i = 0; i < myPendingOperations.Count; i++)
                {
                    if (myPendingOperations[i].ShouldCompleteBeforeShutdown) return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Starts op at once when idle, otherwise appends it; the queue advances only from
        /// CurrentOp_OperationCompleted. Callers attach their result handler before posting, so
        /// with an ordinary event that handler runs before the queue moves on.
        /// </summary>
        private void PostOperation(SharedSymbolsListOperation op)
        {
            if (myCurrentOp == null)
            {
                myCurrentOp = op;
                myCurrentOp.OperationCompleted += this.CurrentOp_OperationCompleted;
                myCurrentOp.Execute();
            }
            else
            {
                myPendingOperations.Add(op);
            }
        }

        /// <summary>
        /// Works on myCurrentOp and ignores sender. A failed operation with SkipNextOnFailure
        /// removes the head of the queue before the next one starts. With delete then add queued, a
        /// failed delete drops the add and whatever follows it runs; a success, or a failure
        /// without the flag, just starts the next operation.
        /// </summary>
        private void CurrentOp_OperationCompleted(object sender, EventArgs e)
        {
            bool removeNextOnFailure = false;
            if ( myCurrentOp != null )
            {
                removeNextOnFailure = myCurrentOp.SkipNextOnFailure && (myCurrentOp.StatusCode == StatusCode.Error);
                myCurrentOp.OperationCompleted -= this.CurrentOp_OperationCompleted;
                myCurrentOp.Abort();
                myCurrentOp = null;
            }
            if ( myPendingOperations.Count > 0 )
            {
                if (removeNextOnFailure)
                {
                    myPendingOperations.RemoveAt(0);
                }
            }
            if ( myPendingOperations.Count > 0 )
            {                
                myCurrentOp = myPendingOperations[0];
                myPendingOperations.RemoveAt(0);
                myCurrentOp.OperationCompleted += this.CurrentOp_OperationCompleted;
                myCurrentOp.Execute();
            }
        }

        /// <summary>
        /// Detaches itself because it serves a single operation; Lists is replaced only on Ok.
        /// </summary>
        private void OnInitialLoad_OperationCompleted(object sender, EventArgs e)
        {
            SharedSymbolsListOperation ssloperation = sender as SharedSymbolsListOperation;
            ssloperation.OperationCompleted -= this.OnInitialLoad_OperationCompleted;
            if (ssloperation.StatusCode == StatusCode.Ok)
            {
                myLists = (ssloperation.Response as SSLPortfoliosResponse).Lists;
                myInitialLoadComplete = true;
                if (myInitialLoadCompleted != null)
                {
                    myInitialLoadCompleted();
                }
            }
        }

        /// <summary>
        /// Only the first returned list is used. Its name and symbols are copied into the local
        /// object with the same Id, and SetClean then drops the baselines those setters recorded,
        /// so the list reads clean. Without a match, no event is raised.
        /// </summary>
        private void OnRefreshList_OperationCompleted(object sender, EventArgs e)
        {
            SharedSymbolsListOperation ssloperation = sender as SharedSymbolsListOperation;
            if (ssloperation == null) return;
            if (ssloperation.StatusCode == StatusCode.Ok)
            {
                SharedSymbolsList[] sslists = (ssloperation.Response as SSLPortfoliosResponse).Lists;
                if (sslists == null || sslists.Length < 1) return;                
                for (int i = 0; i < myLists.Length; i++)
                {
                    if (myLists[i].Id == sslists[0].Id)
                    {
                        myLists[i].Name = sslists[0].Name;
                        myLists[i].Symbols = sslists[0].Symbols;
                        myLists[i].SetClean();
                        FireListChanged(myLists[i].Id, null);
                        break;
                    }
                }
            }
        }

        private void OnRenameList_OperationCompleted(object sender, EventArgs e)
        {
            SharedSymbolsListOperation ssloperation = sender as SharedSymbolsListOperation;
            if (ssloperation.StatusCode == StatusCode.Ok)
            {
                SharedSymbolsList[] sslists = (ssloperation.Response as SSLPortfoliosResponse).Lists;
                if (sslists.Length < 1) return;
                for (int i = 0; i < myLists.Length; i++)
                {
                    if (myLists[i].Id == sslists[0].Id)
                    {
                        myLists[i].Name = sslists[0].Name;
                        myLists[i].SetNameClean();
                        FireListChanged(myLists[i].Id, null);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the whole array and raises ListChangedEvent once per returned list; lists
        /// missing from the reply leave Lists.
        /// </summary>
        private void OnRefreshAllLists_OperationCompleted(object sender, EventArgs e)
        {
            SharedSymbolsListOperation ssloperation = sender as SharedSymbolsListOperation;
            if (ssloperation.StatusCode == StatusCode.Ok)
            {
                SharedSymbolsList[] sslists = (ssloperation.Response as SSLPortfoliosResponse).Lists;
                myLists = sslists;
                for (int i = 0; i < myLists.Length; i++)
                {
                    FireListChanged(myLists[i].Id, null); // force refresh
                }
            }
        }

        /// <summary>
        /// Tag is cast to int and is expected to be the position given in AddList. A negative value
        /// appends the first returned list as a new object; otherwise the existing slot takes its
        /// Id from the operation's ListId and is marked clean.
        /// </summary>
        private void OnAddList_OperationCompleted(object sender, EventArgs e)
        {
            SharedSymbolsListOperation ssloperation = sender as SharedSymbolsListOperation;
            if (ssloperation.StatusCode == StatusCode.Ok)
            {
                SharedSymbolsList[] sslists = (ssloperation.Response as SSLPortfoliosResponse).Lists;
                if (sslists.Length < 1) return;
                int pos = (int)ssloperation.Tag;
                if (pos < 0)
                {
                    // new list
                    List<SharedSymbolsList> templists = new List<SharedSymbolsList>(myLists);
                    templists.Add(sslists[0]);
                    myLists = templists.ToArray();
                }
                else
                {
                    myLists[pos].Id = ssloperation.ListId;
                    myLists[pos].SetClean();
                }
            }
        }

        /// <summary>
        /// Removes the list whose Id equals Tag from a copy and swaps in the copy, so arrays handed
        /// out earlier by Lists keep their contents. A missing match changes nothing.
        /// </summary>
        private void OnDeleteList_OperationCompleted(object sender, EventArgs e)
        {
            SharedSymbolsListOperation ssloperation = sender as SharedSymbolsListOperation;
            if (ssloperation.StatusCode == StatusCode.Ok)
            {
                SharedSymbolsList matchingList = null;
                for (int i = 0; i < myLists.Length; i++)
                {
                    if (myLists[i].Id == (string)ssloperation.Tag)
                    {
                        matchingList = myLists[i]; break;
                    }
                }
                if (matchingList == null) return;
                List<SharedSymbolsList> templists = new List<SharedSymbolsList>(myLists);
                templists.Remove(matchingList);
                myLists = templists.ToArray();
            }
        }

        private void OnDeleteListBeforeAdd_OperationCompleted(object sender, EventArgs e)
        {
            // Do not do anything on success or failure since SkipNextOnFailure is already set.
        }

        /// <summary>
        /// Splits Tag at the colon into an index and an Id, and stops unless there are exactly two
        /// parts. The index is tried first, and a search by Id covers a list that has moved. The
        /// saved list takes the reply's Id and symbols and is marked clean, and the event carries
        /// the new Id.
        /// </summary>
        private void OnAddExistingList_OperationCompleted(object sender, EventArgs e)
        {
            SharedSymbolsListOperation ssloperation = sender as SharedSymbolsListOperation;
            if (ssloperation.StatusCode == StatusCode.Ok)
            {
                string[] tags = ((string)ssloperation.Tag).Split(new char[] { ':' });
                if (tags.Length != 2) return;
                int posInLists = int.Parse(tags[0]);
                string listId = tags[1];
                SharedSymbolsList[] sslists = (ssloperation.Response as SSLPortfoliosResponse).Lists;
                if (sslists.Length < 1) return;
                SharedSymbolsList savedList = null;
                if (myLists[posInLists].Id == listId)
                {
                    savedList = myLists[posInLists];
                }
                else
                {
                    foreach (SharedSymbolsList list in myLists)
                    {
                        if (list.Id == listId)
                        {
                            savedList = list;
                            break;
                        }
                    }
                }
                if (savedList == null) return;
                savedList.Id = sslists[0].Id;
                savedList.Symbols = sslists[0].Symbols;
                savedList.SetClean();
                FireListChanged(savedList.Id, null);
            }
        }
    }
}
