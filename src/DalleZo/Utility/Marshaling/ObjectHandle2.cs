/*
 * Holds one object in a MarshalByRefObject so remoting clients reach it by reference, setting it
 * through the constructor or SetContainedValue.
 */
using System;
using System.Runtime.Remoting.Lifetime;

namespace DalleZo.Utility.Marshaling {
    
    public class ObjectHandle2: MarshalByRefObject {
        object myVal;

        public ObjectHandle2() { }

        [SC.ParametersChecked]
        public ObjectHandle2(Object val) {
            myVal = val;
        }

        /// <summary>
        /// Returning null gives this object an infinite remoting lifetime instead of a timed lease.
        /// </summary>
        public override Object InitializeLifetimeService() {
            return null;
        }

        public Object GetContainedValue() {
            return myVal;
        }

        [SC.ParametersChecked]
        public void SetContainedValue(Object val) {
            myVal = val;
        }
    }
}
