/*
 * Applies new Fibonacci extension settings as an undoable action. Perform captures the object's
 * current properties and the shared static defaults, then writes the new values only where the
 * matching flag is set. It returns a new action of the same type that holds the captured values
 * and the same flags. Performing that returned action restores the earlier state and hands back
 * yet another inverse.
 */
using System;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
    [Serializable]
    class ChangeFibonacciExtensionProperties : DoAndUndoUserAction
    {
        [SerializeReferenceOnly]
        private FibonacciExtension myObj;
        private FibonacciExtensionProperties myNewProps;
        private FibonacciExtensionProperties myNewDefaultProps;
        private bool myChangeProps;
        private bool myChangeDefaults;

        public ChangeFibonacciExtensionProperties(FibonacciExtension obj, FibonacciExtensionProperties newProps, FibonacciExtensionProperties newDefaultProps, bool changeProps, bool changeDefaults)
        {
            myObj = obj;
            myNewProps = newProps;
            myNewDefaultProps = newDefaultProps;
            myChangeProps = changeProps;
            myChangeDefaults = changeDefaults;
        }

        protected override DoAndUndoUserAction Perform()
        {
            // Both old values are captured before either assignment, even when a flag is off, so
            // the inverse can restore whichever parts this call changed.
            FibonacciExtensionProperties oldProps = myObj.Properties;
            FibonacciExtensionProperties oldDefaults = FibonacciExtension.DefaultProperties;

            if (myChangeProps) 
                myObj.Properties = myNewProps;
            if (myChangeDefaults) 
                FibonacciExtension.DefaultProperties = myNewDefaultProps;

            // Swapping in the old values with the same flags makes the inverse touch exactly the
            // parts this call touched.
            return new ChangeFibonacciExtensionProperties(myObj, oldProps, oldDefaults, myChangeProps, myChangeDefaults);
        }

        public override String GetActionName()
        {
            return "Change Fibonacci Extension Properties";
        }
    }
}
