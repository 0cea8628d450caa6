/*
 * Supplies a format definition that never changes: its status is always Ok, it is never a
 * snapshot, Refresh does nothing and the change event is never raised here.
 */
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
    public class EmptyLiveFormatDef : RefCountedStatusSource, LiveFormatDef
    {
        FormatDefinition myFormatDef;

        public EmptyLiveFormatDef()
            : base(DalleZo.Avalanche.StatusCode.Ok, new SimpleStatusDescription("Ok"))
        {
            myFormatDef = FormatDefinition.Create(2, 1, 1);
        }

        #region LiveFormatDef
        public FormatDefinition FormatDef { get { return myFormatDef; } }
        /// <summary>
        /// The setter discards the value, so the getter reports false regardless.
        /// </summary>
        public bool IsSnapshot { set { } get { return false; } }
        public void Refresh()
        {
        }
        public event FormatDefChanged FormatDefChanged;
        #endregion

        #region RefCounting
        /// <summary>
        /// Dropping the reference on release lets the definition be collected.
        /// </summary>
        protected override void dispose()
        {
            myFormatDef = null;
        }
        #endregion
    }
}
