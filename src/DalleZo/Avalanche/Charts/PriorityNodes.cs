/*
 * Keeps a list of reference-counted objects, each paired with a priority, and tracks the node with
 * the highest priority as the top object. Add takes a reference on the object and Remove releases
 * one, so an object is held once per node. TopObjectChanged is raised whenever the top node is
 * chosen again, including when a removal leaves no nodes. Serialization writes nothing and
 * restores an empty list.
 */
using System;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using System.Runtime.Serialization;
using System.Collections;

namespace DalleZo.Avalanche.Charts {
    internal class PriorityNode {
        public readonly RefCounted Obj;
        public readonly VisualObjectPriority Priority;

        public PriorityNode(RefCounted obj,VisualObjectPriority priority) {
            Obj=obj;
            Priority=priority;
        }
    }

    internal class PriorityNodes : ISerializable {
        /// <summary>
        /// The top object changed.
        /// </summary>
        [NonSerializedEvent]
        public event MethodInvoker TopObjectChanged;

		/// <summary>
		/// 	Create a PriorityNodes instance.
		/// </summary>
        public PriorityNodes() {
            myNodes=new ArrayList();
        }

		/// <summary>
		/// 	De-serialization constructor.
		/// </summary>
        public PriorityNodes(SerializationInfo info,StreamingContext context) {
            myNodes=new ArrayList();
        }
        public virtual void GetObjectData(SerializationInfo info,StreamingContext context) {
        }

        public void Add(RefCounted obj,VisualObjectPriority priority) {
            Param.NotNull(obj);

            obj.IncrementRefCount();
            PriorityNode node=new PriorityNode(obj,priority);
            myNodes.Add(node);
            if (myTopNode==null) {
                myTopNode=node;
                OnNewTopNode();
            } else if (priority>myTopNode.Priority) {
                myTopNode=node;
                OnNewTopNode();
            }
        }

        public void Remove(RefCounted obj,VisualObjectPriority priority) {
            Param.NotNull(obj);

            bool contains=false;
            foreach (PriorityNode node in myNodes) {
                // Only the first node matching both object and priority is removed, so a pair
                // added twice needs two removals.
                if (node.Obj==obj && node.Priority==priority) {
                    myNodes.Remove(node);
                    obj.DecrementRefCount();
                    contains=true;
                    break;
                }
            }
            Param.Check(contains);

            // The rescan is triggered by the object alone: if the object is on top at priority 5
            // and also listed at 2, removing the 2 entry rescans, keeps the 5 node and still
            // raises the event. Ties keep the earliest node in list order.
            if (myTopNode.Obj==obj) {
                myTopNode=null;
                foreach (PriorityNode node in myNodes) {
                    if (myTopNode==null || node.Priority>myTopNode.Priority) {
                        myTopNode=node;
                    }
                }
                OnNewTopNode();
            }
        }

        public RefCounted TopObject {
            get {
                return (myTopNode.Obj);
            }
        }
        public IEnumerable GetContainedObjects() {
            // Returns a copy, so callers can keep it while the list changes; GetNodes hands out
            // the live list itself.
            ArrayList rv=new ArrayList(myNodes.Count);
            foreach (PriorityNode node in myNodes) {
                rv.Add(node.Obj);
            }
            return (rv);
        }
        public IEnumerable GetNodes() {
            return (myNodes);
        }

        public void Clear() {
            myNodes.Clear();
        }

        private void OnNewTopNode() {
            if (TopObjectChanged!=null) {
                TopObjectChanged();
            }
        }

        private ArrayList myNodes;
        private PriorityNode myTopNode;
    }
}
