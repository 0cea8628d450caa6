/*
 * Finds the active option-source form and, from it, its active data source and the control that
 * owns that source, as static read-only lookups. Each property builds on the one before it: form,
 * then data source, then a typed cast to a regular or summary source, then that source's parent
 * control. A missing link at any step gives null rather than an exception. Nothing is cached, so
 * every access reads the active form again.
 */
using System.Windows.Forms;
using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.OptionSource
{
    internal class ActiveOS
    {
        public static OSForm Form
        {
            get
            {
                // The as cast gives null when there is no active form or it is not an OSForm.
                return AvalancheFormBase.ActiveAvalancheForm as OSForm;
            }
        } 

        public static IOSDataSource IDataSource
        {
            get
            {
                if ( Form == null ) return null;
                else return Form.ActiveDataSource;
            }
        }

        public static OSDataSource DataSource
        {
            get
            {
                // Gives null when the active source is a summary source or any other IOSDataSource
                // implementation.
                return IDataSource as OSDataSource;
            }
        }

        public static OSSummaryDataSource SummaryDataSource
        {
            get
            {
                return IDataSource as OSSummaryDataSource;
            }
        }

        public static OSControl Control
        {
            get
            {
                if ( DataSource == null ) return null;
                else return DataSource.ParentOSControl;
            }
        }

        public static OSSummaryControl SummaryControl
        {
            get
            {
                if ( SummaryDataSource == null ) return null;
                else return SummaryDataSource.ParentOSSummaryControl;
            }
        }

        public static Control BaseControl
        {
            get
            {
                // The regular control is checked before the summary control.
                if (Control != null)
                    return Control;
                else if (SummaryControl != null)
                    return SummaryControl;
                return null;
            }
        }
    }
}
