#region using

using System;
using DalleZo.Avalanche.Expressions;
using DalleZo.Utility.Serialization;

#endregion using

namespace DalleZo.Avalanche.Utility
{
    #region Typdefs

    #endregion Typdefs

    /// <summary>
    /// A simple live-format definition source.
    /// </summary>
    [Serializable]
    public class SimpleLiveFormatDef : SimpleStatusSource, LiveFormatDef
    {
        #region Methods

        /// <summary>Create a new simple live-format definition source.</summary>
        /// <param name="def">The format definition of the live-format definition source.</param>
        /// <param name="status">The initial status code of the live-format definition source.</param>
        public SimpleLiveFormatDef(FormatDefinition def, StatusCode status) :
            base(status, new SimpleStatusDescription(status))
        {
            // Reference count starts at 1 for the creator; each further holder calls
            // IncrementRefCount and every holder must call DecrementRefCount once.
            myFormatDefinition = def;
            SubscribeToValueDisplayFormatChanges();
            myRefCount = 1;
        }

        #endregion Methods

        #region LiveFormatDef Implementation

        #region IsSnapShot

        #region Accessors

        /// <summary>
        /// Returns true if the format def is a snapshot of a live def.
        /// </summary>
        public bool IsSnapshot
        {
            // The setter ignores the value, so IsSnapshot stays false whatever is assigned.
            get { return false; }   // Always false for a SimpleLiveFormatDef.
            set { }
        }

        #endregion Accessors

        #endregion IsSnapShot

        #region FormatDef

        #region Accessors

        /// <summary>
        /// Force a live source to redraw immediately.
        /// </summary>
        /// <remarks>
        /// Only live sources will implement a Refresh method; static sources will simply ignore any 
        /// calls made to this method.
        /// </remarks>
        public void Refresh()
        {
            // Ignore.
        }

        /// <summary>
        /// Get or set the FormatDefinition of a LiveFormatDef instance.
        /// </summary>
        /// <value>The FormatDefinition for a chart control to use.</value>
        public FormatDefinition FormatDef
        {
            get { return myFormatDefinition; }
            set
            {
                // Raises FormatDefChanged only when a different instance is assigned; setting the
                // same reference again is silent.
                if (!ReferenceEquals(myFormatDefinition, value))
                {
                    myFormatDefinition = value;
                    if (FormatDefChanged != null)
                        FormatDefChanged(this); // Post FormatDefChanged event.
                }
            }
        }

        #endregion Accessors

        #region FormatDefChanged

        #region Events

        /// <summary>
        /// Event to signal a FormatDef change.
        /// </summary>
        [NonSerializedEvent]
        public event FormatDefChanged FormatDefChanged;

        /// <summary>
        /// Event handler for OnFormatDefinitionChanged.
        /// </summary>
        private void OnFormatDefinitionChanged()
        {
            if (FormatDefChanged != null)
                FormatDefChanged(this); // Post FormatDefChanged event.
        }

        #endregion Events

        #endregion FormatDefChanged

        #region Manage FormatDefinition changes.

        #region Methods

        /// <summary>Subscribe to FormatDefinition changes.</summary>
        private void SubscribeToValueDisplayFormatChanges()
        {
            // Subscribes to a static Changed event on FormatDefinition, so this instance stays
            // reachable and keeps raising FormatDefChanged until the count drops to zero.
            FormatDefinition.Changed += OnFormatDefinitionChanged;
        }

        /// <summary>Unsubscribe from FormatDefinition changes.</summary>
        private void UnsubscribeFromValueDisplayFormatChanges()
        {
            FormatDefinition.Changed -= OnFormatDefinitionChanged;
        }

        #endregion Methods

        #endregion Manage FormatDefinition changes.

        #endregion FormatDef

        #endregion LiveFormatDef Implementation

        #region IRefCount Implementation

        /// <summary>Add a reference to this instance.</summary>
        public void IncrementRefCount() { myRefCount++; }

        /// <summary>
        /// When the <see cref="RefCount"/> count reaches zero, the object may dispose of internal 
        /// structures and perform some cleanup.
        /// </summary>
        public void DecrementRefCount()
        {
            // Unsubscribes only on the exact transition to zero; extra decrements push the count
            // negative and do nothing further, and an increment after reaching zero does not
            // subscribe again.
            myRefCount--;
            if (myRefCount == 0)
                UnsubscribeFromValueDisplayFormatChanges();
        }

        /// <summary>
        /// Returns the number of outstanding references to this instance.
        /// </summary>
        public int RefCount { get { return GetRefCount(); } }

        /// <summary>
        /// Returns the number of outstanding references to this instance.
        /// </summary>
        public int GetRefCount() { return myRefCount; }

        /// <summary>
        /// The number of outstanding references to this live formatdef.
        /// </summary>
        [NonSerialized] private int myRefCount;

        #endregion IRefCount Implementation

        /// <summary>
        /// Our formatdefinition.
        /// </summary>
        private FormatDefinition myFormatDefinition;
    }

}
