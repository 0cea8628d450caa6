/*
 * Dialog that applies a news filter picking stories by service and story number. It takes either
 * one service/number pair or a comma-separated list of services, each followed by numbers. Static
 * fields remember the last entries across all instances, and GetSearchParams and SetSearchParams
 * turn them into and out of NamedValues. On Search, GenerateFilter starts from the facet's default
 * filter and sets its SERVICE_NUM criteria. The filter is then handed to
 * AvalancheFormFactory.Instance.Change for the form passed in. Parse errors show a warning and
 * keep the dialog open.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Utility.News;
using DalleZo.Avalanche.News;
using AvalancheResources;
using DalleZo.Utility.Serialization;

namespace Avalanche.Application.News {
  public class SearchByStoryNumberDialog : System.Windows.Forms.Form {
    #region Private Members
    private NewsFacet myNewsFacet;
    private AvalancheForm myForm;
    /// <summary>
    /// These static fields are shared by every instance and are updated only inside GenerateFilter,
    /// or by SetSearchParams.
    /// </summary>
    private static string ourLastService = "";
    private static int ourLastNumber = -1;
    private static bool ourUseMultiple = false;
    private static string ourMultipleText = "";
    #endregion

    #region Controls
    private Label label1;
    private TextBox myStoryNumberEdit;
    private ComboBox myServicesComboBox;
    private Label label2;
    private Button mySearchButton;
    private Button myCancelButton;
    private GroupBox groupBox1;
    private GroupBox groupBox2;
    private CheckBox myMultipleCheckBox;
    private Label label3;
    private TextBox myMultipleTextBox;
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;
    #endregion

    #region Persist and Restore
    public static void SetSearchParams(NamedValues nvs) {
      // A null argument resets all four values to their defaults, which SetDefaultSearchParams
      // relies on. The keys must match those written by GetSearchParams.
      if (nvs == null) nvs = new NamedValues("tmp");
      ourLastService = nvs.SafeGetString("LastService", "");
      ourLastNumber = nvs.SafeGetInt32("LastNumber", -1);
      ourUseMultiple = nvs.SafeGetBoolean("UseMultiple", false);
      ourMultipleText = nvs.SafeGetString("MultipleText", "");
    }
    public static NamedValues GetSearchParams() {
      NamedValues nvs = new NamedValues("SearchByStoryNumberParams");
      nvs["LastService"] = ourLastService;
      nvs["LastNumber"] = ourLastNumber;
      nvs["UseMultiple"] = ourUseMultiple;
      nvs["MultipleText"] = ourMultipleText;
      return nvs;
    }
    public static void SetDefaultSearchParams() {
      SetSearchParams(null);
    }
    #endregion

    #region Ctors
    /// <summary>
    /// A space as startCharacter means no start character was given.
    /// </summary>
    public SearchByStoryNumberDialog(AvalancheForm form, NewsServerInfo newsServerInfo, NewsFacet facet)
      : this(form, newsServerInfo, facet, ' ') {
    }
    public SearchByStoryNumberDialog(AvalancheForm form, NewsServerInfo newsServerInfo, NewsFacet facet, char startCharacter) {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      myServicesComboBox.Items.AddRange(NewsHelpers.GetNewsServiceNames(newsServerInfo));
      // The remembered service is preferred. Otherwise the first item of the sorted list is
      // selected.
      if (ourLastService.Length > 0) myServicesComboBox.SelectedItem = ourLastService;
      else if (myServicesComboBox.Items.Count > 0) myServicesComboBox.SelectedIndex = 0;
      // A non-space start character goes into the number box with the caret after it, and switches
      // the dialog to single mode.
      if (startCharacter != ' ') {
        ourUseMultiple = false;
        myStoryNumberEdit.Text = "" + startCharacter;
        myStoryNumberEdit.SelectionStart = 1;
      } else if (ourLastNumber >= 0) {
        myStoryNumberEdit.Text = "" + ourLastNumber;
      }
      if (ourMultipleText != "") {
        myMultipleTextBox.Text = ourMultipleText;
      }
      // Setting Checked to true fires CheckedChanged, which sets the same enabled states. A
      // false-to-false assignment fires nothing, so the multiple text box must be disabled here
      // explicitly.
      if (ourUseMultiple) {
        myServicesComboBox.Enabled = false;
        myStoryNumberEdit.Enabled = false;
        myMultipleCheckBox.Checked = true;
      } else {
        myMultipleCheckBox.Checked = false;
        myMultipleTextBox.Enabled = false;
      }

      myForm = form;
      myNewsFacet = facet;
    }
    #endregion

    #region Dispose()
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        GC.SuppressFinalize(this);
      }
      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      label1 = new Label();
      myStoryNumberEdit = new TextBox();
      myServicesComboBox = new ComboBox();
      label2 = new Label();
      mySearchButton = new Button();
      myCancelButton = new Button();
      groupBox1 = new GroupBox();
      groupBox2 = new GroupBox();
      myMultipleTextBox = new TextBox();
      label3 = new Label();
      myMultipleCheckBox = new CheckBox();
      groupBox1.SuspendLayout();
      groupBox2.SuspendLayout();
      SuspendLayout();
      // 
      // label1
      // 
      label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      label1.Location = new Point(16, 24);
      label1.Name = "label1";
      label1.Size = new Size(48, 16);
      label1.TabIndex = 2;
      label1.Text = "Service";
      // 
      // myStoryNumberEdit
      // 
      myStoryNumberEdit.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      myStoryNumberEdit.Location = new Point(288, 24);
      myStoryNumberEdit.MaxLength = 6;
      myStoryNumberEdit.Name = "myStoryNumberEdit";
      myStoryNumberEdit.Size = new Size(104, 20);
      myStoryNumberEdit.TabIndex = 0;
      myStoryNumberEdit.Text = "";
      myStoryNumberEdit.KeyPress += new KeyPressEventHandler(onStoryNumberKeyPress);
      // 
      // myServicesComboBox
      // 
      myServicesComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      myServicesComboBox.DropDownWidth = 90;
      myServicesComboBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      myServicesComboBox.Location = new Point(72, 24);
      myServicesComboBox.Name = "myServicesComboBox";
      myServicesComboBox.Size = new Size(96, 21);
      myServicesComboBox.Sorted = true;
      myServicesComboBox.TabIndex = 1;
      // 
      // label2
      // 
      label2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      label2.Location = new Point(208, 24);
      label2.Name = "label2";
      label2.Size = new Size(80, 16);
      label2.TabIndex = 3;
      label2.Text = "Story Number";
      // 
      // mySearchButton
      // 
      mySearchButton.DialogResult = DialogResult.OK;
      mySearchButton.Location = new Point(136, 200);
      mySearchButton.Name = "mySearchButton";
      mySearchButton.TabIndex = 9;
      mySearchButton.Text = "&Search";
      mySearchButton.Click += new EventHandler(onSearchButtonClick);
      // 
      // myCancelButton
      // 
      myCancelButton.DialogResult = DialogResult.Cancel;
      myCancelButton.Location = new Point(216, 200);
      myCancelButton.Name = "myCancelButton";
      myCancelButton.TabIndex = 10;
      myCancelButton.Text = "&Cancel";
      myCancelButton.Click += new EventHandler(onCancelButtonClick);
      // 
      // groupBox1
      // 
      groupBox1.Controls.AddRange(new Control[] {
                                                    label1,	myServicesComboBox,	label2,myStoryNumberEdit});
      groupBox1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
      groupBox1.Location = new Point(8, 8);
      groupBox1.Name = "groupBox1";
      groupBox1.Size = new Size(408, 56);
      groupBox1.TabIndex = 4;
      groupBox1.TabStop = false;
      groupBox1.Text = "Single Service / Story Number ";
      // 
      // groupBox2
      // 
      groupBox2.Controls.AddRange(new Control[] {
                                                    myMultipleTextBox, label3,	myMultipleCheckBox});
      groupBox2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
      groupBox2.Location = new Point(8, 72);
      groupBox2.Name = "groupBox2";
      groupBox2.Size = new Size(408, 112);
      groupBox2.TabIndex = 8;
      groupBox2.TabStop = false;
      groupBox2.Text = "Multiple Service / Story Number      ";
      // 
      // myMultipleTextBox
      // 
      myMultipleTextBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      myMultipleTextBox.Location = new Point(16, 56);
      myMultipleTextBox.Name = "myMultipleTextBox";
      myMultipleTextBox.Size = new Size(376, 20);
      myMultipleTextBox.TabIndex = 6;
      myMultipleTextBox.Text = "";
      myMultipleTextBox.KeyPress += new KeyPressEventHandler(onMultipleServiceNumberKeyPress);
      // 
      // label3
      // 
      label3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      label3.Location = new Point(16, 88);
      label3.Name = "label3";
      label3.Size = new Size(376, 16);
      label3.TabIndex = 7;
      label3.Text = "Example: PGA 3 5 125, PGB 1243, ODJ 1880 1735";
      // 
      // myMultipleCheckBox
      // 
      myMultipleCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      myMultipleCheckBox.Location = new Point(16, 24);
      myMultipleCheckBox.Name = "myMultipleCheckBox";
      myMultipleCheckBox.Size = new Size(376, 24);
      myMultipleCheckBox.TabIndex = 5;
      myMultipleCheckBox.Text = "Search by Multiple Service / Story Number";
      myMultipleCheckBox.CheckedChanged += new EventHandler(myMultipleCheckBox_CheckedChanged);
      // 
      // SearchByStoryNumberDialog
      // 
      AcceptButton = mySearchButton;
      AutoScaleBaseSize = new Size(5, 13);
      CancelButton = myCancelButton;
      ClientSize = new Size(426, 239);
      Controls.AddRange(new Control[] {
                                        groupBox2, groupBox1,
                                        mySearchButton,
                                        myCancelButton});
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "SearchByStoryNumberDialog";
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Search by Fixed Story Number";
      groupBox1.ResumeLayout(false);
      groupBox2.ResumeLayout(false);
      ResumeLayout(false);

    }
    #endregion

    private void onStoryNumberKeyPress(object sender, KeyPressEventArgs e) {
      char c = e.KeyChar;
      // Only digits and backspace (code 8) get through. With MaxLength 6 the largest entry is
      // 999999, so int.Parse in GenerateFilter cannot overflow.
      if (!char.IsDigit(c) && c != 8) {
        e.Handled = true;
      }
    }

    private void onMultipleServiceNumberKeyPress(object sender, KeyPressEventArgs e) {
      char c = e.KeyChar;
      // Letters, digits, spaces, commas and backspace get through, which covers the "PGA 3 5, PGB
      // 1243" format.
      if (!char.IsLetterOrDigit(c) && c != ' ' && c != ',' && c != 8) {
        e.Handled = true;
      }
    }

    private void onSearchButtonClick(object sender, System.EventArgs e) {
      // Because the Search button carries DialogResult.OK, setting None here keeps the dialog open
      // when the active mode's fields are empty.
      if ((!myMultipleCheckBox.Checked && (myServicesComboBox.Text.Length == 0 || myStoryNumberEdit.Text.Length == 0)) ||
          (myMultipleCheckBox.Checked && myMultipleTextBox.Text.Length == 0)) {
        DialogResult = DialogResult.None;
      } else {
        try {
          // GenerateFilter throws ParsingException from Parse on bad multiple-service text. The
          // message is shown and None keeps the dialog open for correction.
          AvalancheFormFactory.Instance.Change(myForm, new OnNewsCollectionChanged(GenerateFilter()), "Apply Filter");
        } catch (ParsingException ex) {
          MessageBox.Show(this, ex.Message, "Parsing Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
          DialogResult = DialogResult.None;
        }
      }
    }

    private void onCancelButtonClick(object sender, System.EventArgs e) {
        Close();
    }

    private NewsFilter GenerateFilter() {
      bool useMultiple = myMultipleCheckBox.Checked;
      // The mode is stored before parsing. In multiple mode, the text is stored only after Parse
      // succeeds.
      ourUseMultiple = useMultiple;
      NewsFilter filter = myNewsFacet.CreateDefaultFilter();
      if (!useMultiple) {
        string service = myServicesComboBox.Text;
        ourLastService = service;
        int number = int.Parse(myStoryNumberEdit.Text);
        ourLastNumber = number;
        // The number is non-negative because only digits can be typed, so the uint cast keeps its
        // value.
        filter[StandardNewsAttributes.SERVICE_NUM] = new Object[] { new ServiceAndNumberID(service, (uint) number) };
      } else {
        String text = myMultipleTextBox.Text;
        Object[] serviceAndNumberIDs = Parse(text).ToArray();
        ourMultipleText = text;
        filter[StandardNewsAttributes.SERVICE_NUM] = serviceAndNumberIDs;
      }
      return filter;
    }

    private void myMultipleCheckBox_CheckedChanged(object sender, EventArgs e) {
      if (myMultipleCheckBox.Checked) {
        myServicesComboBox.Enabled = false;
        myStoryNumberEdit.Enabled = false;
        myMultipleTextBox.Enabled = true;
      } else {
        myServicesComboBox.Enabled = true;
        myStoryNumberEdit.Enabled = true;
        myMultipleTextBox.Enabled = false;
      }
    }

    private ArrayList Parse(String str) {
      ArrayList newsCriterias = new ArrayList();
      // Each comma-separated group is a service name followed by space-separated numbers. "PGA 3
      // 5, ODJ 1880" gives (PGA,3), (PGA,5) and (ODJ,1880). Empty groups and empty parts from
      // repeated spaces are skipped.
      foreach (String serviceAndNumbers in str.Split(',')) {
        if (serviceAndNumbers.Trim().Length == 0) continue; // to allow comma at the end
        String[] parts = serviceAndNumbers.Trim().Split(' ');
        String service = null;
        String reqService = parts[0].Trim().ToUpper();
        // The service is matched against the combo items, trimmed and ignoring case, and the
        // item's own spelling is used. So "pga" resolves to the listed "PGA".
        foreach (String serv in myServicesComboBox.Items) {
          if (serv.Trim().ToUpper() == reqService) {
            service = serv;
            break;
          }
        }
        if (service == null) {
          throw new ParsingException("Wrong service name or service is not enabled: " + parts[0]);
        }
        bool justServicePresent = true;
        for (int i = 1; i < parts.Length; i++) {
          String numStr = parts[i].Trim();
          if (numStr.Length == 0) continue;
          int number = -1;
          try {
            // A failed parse, from letters or a value too large for int, is swallowed and leaves
            // -1, so the check below reports it as a wrong story number.
            number = int.Parse(numStr);
          } catch {
          }
          if (number < 0) {
            throw new ParsingException("Wrong story number " + numStr + " for service " + parts[0]);
          }
          justServicePresent = false;
          newsCriterias.Add(new ServiceAndNumberID(service, (uint) number));
        }
        // A group holding only a service name, such as "PGB", is rejected.
        if (justServicePresent) {
          throw new ParsingException("No story number for service " + parts[0]);
        }
      }
      return newsCriterias;
    }
  }
}
