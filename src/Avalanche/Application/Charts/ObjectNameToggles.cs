/*
 * Keeps on/off flags for names by recording only the names switched off, so any name not in the
 * list reads as on and a new instance reports every name as on. The setter adds or removes a name
 * only when its state changes, so each name is held at most once.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Avalanche.Application.Charts
{
    [Serializable]
    public class ObjectNameToggles
    {
        private ArrayList myNamesWithToggleReset;

        public ObjectNameToggles()
        {
            myNamesWithToggleReset = new ArrayList();
        }

        public bool this[string key]
        {
            get
            {
                // Contains compares by object equality, so string keys match by value.
                return (myNamesWithToggleReset.Contains(key)) ? false : true;
            }
            set
            {
                if (value == true && myNamesWithToggleReset.Contains(key))
                {
                    myNamesWithToggleReset.Remove(key);
                }
                else if (value == false && !myNamesWithToggleReset.Contains(key))
                {
                    myNamesWithToggleReset.Add(key);
                }
            }
        }

        public override bool Equals(object obj)
        {
            if ( !(obj is ObjectNameToggles) )
            {
                return false;
            }

            ObjectNameToggles other = (ObjectNameToggles)obj;

            // Checking both directions makes this a set comparison: two instances are equal when
            // they hold the same switched-off names, in any order.
            foreach ( string name in other.myNamesWithToggleReset )
            {
                if ( !myNamesWithToggleReset.Contains(name) )
                {
                    return false;
                }
            }
            foreach ( string name in myNamesWithToggleReset )
            {
                if ( !other.myNamesWithToggleReset.Contains(name) )
                {
                    return false;
                }
            }
                        
            return true;
        }
    }
}
