using System.Windows.Forms;
using System.IO;
using DalleZo.Avalanche.KitSupport;
using System.Runtime.Serialization;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.Grid;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Tab page that hosts an OptionWorksControl and saves and restores it. One constructor builds
	/// a control showing the plain page, with the given title. The other reads a NamedValues record
	/// from a stream and rebuilds the control from the saved "State" string, with "Title"
	/// defaulting to "***". Serialize writes the same two keys and takes State from the control's
	/// GetState. Visibility changes are passed on to the control, which detaches its browser while
	/// hidden.
	/// </summary>
	public class OptionWorksTabPage : OSTabPageBase
	{
        /// <summary>Creates a new instance</summary>
        public OptionWorksTabPage(Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, string pageText)
        {
            myControl = new OptionWorksControl(null);

            myControl.Parent = this;
            myControl.Dock = DockStyle.Fill;

            myDataSource = new OptionWorksDataSource(myControl);
            myControl.DataSource = myDataSource;

            TitleChange(pageText);
        }

        public OptionWorksTabPage(Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, IFormatter formatter, Stream stream)
        {
            // The stream must hold a NamedValues record, because any other object becomes null
            // here and is then used directly.
            NamedValues named_values = formatter.Deserialize(stream) as NamedValues;

            string state_info = named_values.SafeGetString("State", null);

            // The saved state text is appended to the page address, so it must be in the form that
            // query text takes.
            myControl = new OptionWorksControl(state_info);

            myControl.Parent = this;
            myControl.Dock = DockStyle.Fill;

            myDataSource = new OptionWorksDataSource(myControl);
            myControl.DataSource = myDataSource;

            TitleChange(named_values.SafeGetString("Title", "***"));
        }

        #region OSTabPageBase overrides

        override public bool IsSummary
        {
            get
            {
                return false;
            }
        }

        override public bool IsSpecial
        {
            get
            {
                return true;
            }
        }

        private void TitleChange(string newTitle)
        {
            Title = newTitle;
        }

        override public void Serialize(IFormatter formatter, Stream stream)
        {
            NamedValues named_values = new NamedValues("OptionWorksTabPage");

            named_values.Add("Title", Title);
            // GetState returns null while the page is still loading or when the script call fails,
            // so State can be written as null.
            named_values.Add("State", myControl.GetState());

            formatter.Serialize(stream, named_values);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (myControl != null)
                {
                    myControl.Dispose();
                    myControl = null;
                }
            }

            base.Dispose(disposing);
        }

        public void PreviewKey(KeyEventArgs e)
        {
            //nothing to do here
        }

        /// <summary>
        /// The page has no grid.
        /// </summary>
        override public GridControl Grid
        {
            get { return null; }
        }

        public OptionWorksControl OptionWorksControl
        {
            get { return myControl; }
        }

        override public Control BaseControl
        {
            get
            {
                return myControl;
            }
        }

        public override void OnParentChangingVisibility(bool goingVisible)
        {
            // Passed on so the browser is removed from the panel while hidden and added back when
            // shown.
            myControl.OnParentChangingVisibility(goingVisible);
        }

        #endregion OSTabPageBase overrides

        private OptionWorksControl myControl;
        private OptionWorksDataSource myDataSource;
    }
}
