/*
 * Lets the user pick an import file and choose which of three kinds of user data to import. Each
 * choice is kept in a private flag mirrored by a checkbox, and the public getter reports it only
 * while that checkbox is enabled. Disabling a category therefore shows it unchecked and reads
 * false, while the flag keeps the user's choice for when it is re-enabled. Choosing a file through
 * the dialog raises FileNameChangedEvent.
 */
using System;
using System.Windows.Forms;

namespace DataExport
{
  public partial class UserDataImportControl : UserControl
  {
    bool myImportExpressionShortcuts;
    bool myImportExternalDataConfig;
    bool myImportTimeTemplates;

    public string FilePath
    {
      // The box is read-only, so its text changes only through this setter or the Change dialog.
      get { return tbPath.Text.Trim(); }
      set { tbPath.Text = value; }
    }

    public bool ImportExpressionShortcuts
    {
      get
      {
        // Reports false while the checkbox is disabled, even if the stored flag is true.
        return myImportExpressionShortcuts && EnableExpressionShortcutImport;
      }

      set
      {
        myImportExpressionShortcuts = value; 
        // Reads back through the getter so a disabled checkbox stays unchecked; setting Checked
        // fires the CheckedChanged handler, which stores the value only when enabled.
        cbImportExpressionShortcuts.Checked = ImportExpressionShortcuts;
      }
    }

    public bool ImportExternalDataConfig
    {
      get
      {
        return myImportExternalDataConfig && EnableExternalDataImport;
      }

      set
      {
        myImportExternalDataConfig = value;
        cbImportExternalDataConfig.Checked = ImportExternalDataConfig;
      }
    }

    public bool ImportTimeTemplates
    {
      get
      {
        return myImportTimeTemplates && EnableTimeTemplatesImport;
      }

      set
      {
        myImportTimeTemplates = value;
        cbImportTimeTemplates.Checked = ImportTimeTemplates;
      }
    }

    public bool EnableExpressionShortcutImport
    {
      get
      {
        return cbImportExpressionShortcuts.Enabled;
      }
      set
      {
        cbImportExpressionShortcuts.Enabled = value;
        // Enabled must change first so the getter sees the new state: with the flag true,
        // disabling shows unchecked and re-enabling shows checked again.
        cbImportExpressionShortcuts.Checked = ImportExpressionShortcuts;
      }
    }

    public bool EnableExternalDataImport
    {
      get
      {
        return cbImportExternalDataConfig.Enabled;
      }
      set
      {
        cbImportExternalDataConfig.Enabled = value;
        cbImportExternalDataConfig.Checked = ImportExternalDataConfig;
      }
    }

    public bool EnableTimeTemplatesImport
    {
      get
      {
        return cbImportTimeTemplates.Enabled;
      }
      set
      {
        cbImportTimeTemplates.Enabled = value;
        cbImportTimeTemplates.Checked = ImportTimeTemplates;
      }
    }

    public void SetCheckStates(bool externalData, bool expressionShortcuts, bool timeTemplates)
    {
      ImportExpressionShortcuts = expressionShortcuts;
      ImportExternalDataConfig = externalData;
      ImportTimeTemplates = timeTemplates;
    }

    public UserDataImportControl()
    {
      InitializeComponent();
      // Seeds the flags from the designer defaults, all checked, so they start in step with the
      // boxes.
      myImportExpressionShortcuts = cbImportExpressionShortcuts.Checked;
      myImportExternalDataConfig = cbImportExternalDataConfig.Checked;
      myImportTimeTemplates = cbImportTimeTemplates.Checked;
    }

    private void btnChange_Click(object sender, EventArgs e)
    {
      using (var f = new OpenFileDialog())
      {
        f.Filter = @"Zip Files (*.zip)|*.zip|All Files (*.*)|*.*";
        if (f.ShowDialog() == DialogResult.OK)
        {
          tbPath.Text = f.FileName;
          // Raised only when the dialog returns OK, and with the untrimmed file name.
          OnFileNameChanged(f.FileName);
        }
          
      }
    }

    public event FileNameChangedDelegate FileNameChangedEvent;

    protected void OnFileNameChanged(string fileName)
    {
      if (FileNameChangedEvent != null)
        FileNameChangedEvent(fileName);
    }

    private void cbImportExpressionShortcuts_CheckedChanged(object sender, EventArgs e)
    {
      // Ignores changes made while disabled, such as the forced uncheck above, so the remembered
      // choice survives.
      if (EnableExpressionShortcutImport)
        myImportExpressionShortcuts = cbImportExpressionShortcuts.Checked;
    }

    private void cbImportExternalDataConfig_CheckedChanged(object sender, EventArgs e)
    {
      if (EnableExternalDataImport)
        myImportExternalDataConfig = cbImportExternalDataConfig.Checked;
    }

    private void cbImportTimeTemplates_CheckedChanged(object sender, EventArgs e)
    {
      if (EnableTimeTemplatesImport)
        myImportTimeTemplates = cbImportTimeTemplates.Checked;
    }
  }
}
