/*
 * Edits the alert notification settings (window, sound and e-mail) and the printer and font used
 * for news autoprint. SetData fills the controls from a NotificationParams and GetData builds a
 * new one from them. Printer page settings are kept in a private PrintDocument, which SetData
 * writes, the page setup dialog edits and GetData reads back. The Sound and Sound Once checkboxes
 * share one rule that locks window notification while a looping sound is chosen. The Test and Send
 * Test E-Mail buttons each toggle between starting and stopping, and closing the dialog stops a
 * looping sound, cancels an unfinished test send and disposes the print document.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using UtilityLibrary.Old;

namespace DalleZo.Avalanche.Alerts;

public class AlertsOptionsDialog : Form
{
	private Button btnOK;

	private Button btnCancel;

	private GroupBox groupBox1;

	private TextBox txtEmailAddress;

	private TextBox txtUserName;

	private TextBox txtPort;

	private TextBox txtHostName;

	private Label label7;

	private Label label6;

	private Label label5;

	private Label label4;

	private Button btnTest;

	private Button btnBrowse;

	private TextBox txtSoundFilename;

	private Label label1;

	private CheckBox chkEmailNotification;

	private CheckBox chkSoundNotification;

	private CheckBox chkWindowNotification;

	private GroupBox groupBox2;

	private Label label8;

	private ComboBox cbPrinters;

	private Button btnPrinterPageSettings;

	private PrintDocument myPrintDocument;

	private Label label9;

	private FontPickerControl fpFont;

	private Button btnSendTestEMail;

	private CheckBox chkSoundOnce;

	private Container components;

	/// <summary>
	/// True from the start of a test send until it is aborted or TestEMailCallback runs. The
	/// callback and the Closing handler both check it.
	/// </summary>
	private bool mySendingTestMail;

	/// <summary>
	/// True only while a looping test sound plays. One-shot playback leaves it false, so OnClosing
	/// and the Test button do nothing for it.
	/// </summary>
	private bool myPlayingSound;

	public AlertsOptionsDialog()
	{
		InitializeComponent();
		// SetData's IndexOf check against these items decides whether a saved printer is still
		// installed.
		foreach (string installedPrinter in PrinterSettings.InstalledPrinters)
		{
			cbPrinters.Items.Add(installedPrinter);
		}
		// SetData falls back to this document's printer name, the system default printer.
		myPrintDocument = new PrintDocument();
	}

	public NotificationParams GetData()
	{
		// CreateDefault supplies values for fields this dialog does not show, and the printer
		// values that remain when no real printer is selected.
		NotificationParams result = NotificationParams.CreateDefault();
		result.NotifyWindow = chkWindowNotification.Checked;
		result.NotifySound = chkSoundNotification.Checked;
		result.NotifyEmail = chkEmailNotification.Checked;
		result.SoundFile = txtSoundFilename.Text;
		result.SoundOnce = chkSoundOnce.Checked;
		result.EmailHostName = txtHostName.Text;
		try
		{
			// Empty, non-numeric or out-of-range text such as "70000" stores port 0.
			result.EmailPort = ushort.Parse(txtPort.Text.Trim());
		}
		catch
		{
			result.EmailPort = 0;
		}
		result.EmailUser = txtUserName.Text;
		result.EmailAddress = txtEmailAddress.Text;
		result.PrintFont = fpFont.SelectedFont;
		// The printer and page fields are copied only for a real printer. Otherwise the values
		// from CreateDefault remain.
		if (cbPrinters.Enabled && cbPrinters.Text.Trim() != "")
		{
			result.PrinterName = cbPrinters.Text;
			result.PaperSourceKind = myPrintDocument.DefaultPageSettings.PaperSource.Kind;
			result.PaperKind = myPrintDocument.DefaultPageSettings.PaperSize.Kind;
			result.Landscape = myPrintDocument.DefaultPageSettings.Landscape;
			result.Margins = myPrintDocument.DefaultPageSettings.Margins;
		}
		return result;
	}

	/// <summary>
	/// Meant to be called once after construction. The page settings go into myPrintDocument rather
	/// than into controls, so GetData returns them as saved unless the user changes them under Page
	/// settings.
	/// </summary>
	public void SetData(NotificationParams pars)
	{
		chkWindowNotification.Checked = pars.NotifyWindow;
		// Sound Once is set before Sound, or turning Sound on would find Sound Once still off and
		// force window notification on over its saved value.
		chkSoundOnce.Checked = pars.SoundOnce;
		chkSoundNotification.Checked = pars.NotifySound;
		chkEmailNotification.Checked = pars.NotifyEmail;
		txtSoundFilename.Text = pars.SoundFile;
		// A looping sound with sound notification on locks the window checkbox, matching the rule
		// in chkSoundOnce_CheckedChanged.
		if (!pars.SoundOnce && pars.NotifySound)
		{
			chkWindowNotification.Enabled = false;
		}
		txtHostName.Text = pars.EmailHostName;
		txtPort.Text = pars.EmailPort.ToString();
		txtUserName.Text = pars.EmailUser;
		txtEmailAddress.Text = pars.EmailAddress;
		fpFont.SelectedFont = pars.PrintFont;
		// A saved printer is used only if it is still installed. Otherwise the system default
		// printer is used, and with no printers the placeholder entry disables the printer
		// controls.
		if (pars.PrinterName.Trim() != "" && cbPrinters.Items.IndexOf(pars.PrinterName) >= 0)
		{
			cbPrinters.Text = pars.PrinterName;
		}
		else if (PrinterSettings.InstalledPrinters.Count != 0)
		{
			cbPrinters.Text = myPrintDocument.PrinterSettings.PrinterName;
		}
		else
		{
			cbPrinters.Enabled = false;
			// The combo is a DropDownList, so the placeholder is added as an item first; setting
			// Text then selects that item.
			cbPrinters.Items.Add("No printers installed");
			cbPrinters.Text = "No printers installed";
			btnPrinterPageSettings.Enabled = false;
		}
		// With the printer controls disabled, page settings are left untouched.
		if (!cbPrinters.Enabled)
		{
			return;
		}
		// The printer name must be set before reading PaperSources and PaperSizes, because those
		// lists belong to the selected printer.
		myPrintDocument.PrinterSettings.PrinterName = cbPrinters.Text;
		// If no source of the saved kind exists on this printer, the document's default source
		// stays.
		foreach (PaperSource paperSource in myPrintDocument.PrinterSettings.PaperSources)
		{
			if (paperSource.Kind == pars.PaperSourceKind)
			{
				myPrintDocument.DefaultPageSettings.PaperSource = paperSource;
				break;
			}
		}
		foreach (PaperSize paperSize in myPrintDocument.PrinterSettings.PaperSizes)
		{
			if (paperSize.Kind == pars.PaperKind)
			{
				myPrintDocument.DefaultPageSettings.PaperSize = paperSize;
				break;
			}
		}
		myPrintDocument.DefaultPageSettings.Landscape = pars.Landscape;
		myPrintDocument.DefaultPageSettings.Margins = pars.Margins;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		btnOK = new System.Windows.Forms.Button();
		btnCancel = new System.Windows.Forms.Button();
		groupBox1 = new System.Windows.Forms.GroupBox();
		chkSoundOnce = new System.Windows.Forms.CheckBox();
		btnSendTestEMail = new System.Windows.Forms.Button();
		txtEmailAddress = new System.Windows.Forms.TextBox();
		txtUserName = new System.Windows.Forms.TextBox();
		txtPort = new System.Windows.Forms.TextBox();
		txtHostName = new System.Windows.Forms.TextBox();
		label7 = new System.Windows.Forms.Label();
		label6 = new System.Windows.Forms.Label();
		label5 = new System.Windows.Forms.Label();
		label4 = new System.Windows.Forms.Label();
		btnTest = new System.Windows.Forms.Button();
		btnBrowse = new System.Windows.Forms.Button();
		txtSoundFilename = new System.Windows.Forms.TextBox();
		label1 = new System.Windows.Forms.Label();
		chkEmailNotification = new System.Windows.Forms.CheckBox();
		chkSoundNotification = new System.Windows.Forms.CheckBox();
		chkWindowNotification = new System.Windows.Forms.CheckBox();
		groupBox2 = new System.Windows.Forms.GroupBox();
		fpFont = new FontPickerControl();
		label9 = new System.Windows.Forms.Label();
		btnPrinterPageSettings = new System.Windows.Forms.Button();
		cbPrinters = new System.Windows.Forms.ComboBox();
		label8 = new System.Windows.Forms.Label();
		groupBox1.SuspendLayout();
		groupBox2.SuspendLayout();
		SuspendLayout();
		btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
		btnOK.Location = new System.Drawing.Point(248, 432);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(88, 24);
		btnOK.TabIndex = 14;
		btnOK.Text = "OK";
		btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
		btnCancel.Location = new System.Drawing.Point(344, 432);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(88, 24);
		btnCancel.TabIndex = 15;
		btnCancel.Text = "Cancel";
		groupBox1.Controls.Add(chkSoundOnce);
		groupBox1.Controls.Add(btnSendTestEMail);
		groupBox1.Controls.Add(txtEmailAddress);
		groupBox1.Controls.Add(txtUserName);
		groupBox1.Controls.Add(txtPort);
		groupBox1.Controls.Add(txtHostName);
		groupBox1.Controls.Add(label7);
		groupBox1.Controls.Add(label6);
		groupBox1.Controls.Add(label5);
		groupBox1.Controls.Add(label4);
		groupBox1.Controls.Add(btnTest);
		groupBox1.Controls.Add(btnBrowse);
		groupBox1.Controls.Add(txtSoundFilename);
		groupBox1.Controls.Add(label1);
		groupBox1.Controls.Add(chkEmailNotification);
		groupBox1.Controls.Add(chkSoundNotification);
		groupBox1.Controls.Add(chkWindowNotification);
		groupBox1.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		groupBox1.Location = new System.Drawing.Point(8, 8);
		groupBox1.Name = "groupBox1";
		groupBox1.Size = new System.Drawing.Size(424, 304);
		groupBox1.TabIndex = 20;
		groupBox1.TabStop = false;
		groupBox1.Text = "Alerts Notification";
		chkSoundOnce.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		chkSoundOnce.Location = new System.Drawing.Point(96, 96);
		chkSoundOnce.Name = "chkSoundOnce";
		chkSoundOnce.Size = new System.Drawing.Size(112, 24);
		chkSoundOnce.TabIndex = 25;
		chkSoundOnce.Text = "Sound Once";
		chkSoundOnce.CheckedChanged += new System.EventHandler(chkSoundOnce_CheckedChanged);
		btnSendTestEMail.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		btnSendTestEMail.Location = new System.Drawing.Point(216, 272);
		btnSendTestEMail.Name = "btnSendTestEMail";
		btnSendTestEMail.Size = new System.Drawing.Size(104, 24);
		btnSendTestEMail.TabIndex = 38;
		btnSendTestEMail.Text = "Send Test E-Mail";
		btnSendTestEMail.Click += new System.EventHandler(btnSendTestEMail_Click);
		txtEmailAddress.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		txtEmailAddress.Location = new System.Drawing.Point(216, 240);
		txtEmailAddress.Name = "txtEmailAddress";
		txtEmailAddress.Size = new System.Drawing.Size(192, 21);
		txtEmailAddress.TabIndex = 37;
		txtEmailAddress.Text = "";
		txtUserName.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		txtUserName.Location = new System.Drawing.Point(216, 216);
		txtUserName.Name = "txtUserName";
		txtUserName.Size = new System.Drawing.Size(192, 21);
		txtUserName.TabIndex = 36;
		txtUserName.Text = "";
		txtPort.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		txtPort.Location = new System.Drawing.Point(216, 192);
		txtPort.Name = "txtPort";
		txtPort.Size = new System.Drawing.Size(56, 21);
		txtPort.TabIndex = 35;
		txtPort.Text = "";
		txtHostName.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		txtHostName.Location = new System.Drawing.Point(216, 168);
		txtHostName.Name = "txtHostName";
		txtHostName.Size = new System.Drawing.Size(192, 21);
		txtHostName.TabIndex = 34;
		txtHostName.Text = "";
		label7.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		label7.Location = new System.Drawing.Point(16, 240);
		label7.Name = "label7";
		label7.Size = new System.Drawing.Size(200, 21);
		label7.TabIndex = 33;
		label7.Text = "E-mail Address of Recipient:";
		label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		label6.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		label6.Location = new System.Drawing.Point(16, 216);
		label6.Name = "label6";
		label6.Size = new System.Drawing.Size(200, 21);
		label6.TabIndex = 32;
		label6.Text = "E-mail Address of Sender:";
		label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		label5.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		label5.Location = new System.Drawing.Point(16, 192);
		label5.Name = "label5";
		label5.Size = new System.Drawing.Size(200, 21);
		label5.TabIndex = 31;
		label5.Text = "Port:";
		label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		label4.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		label4.Location = new System.Drawing.Point(16, 168);
		label4.Name = "label4";
		label4.Size = new System.Drawing.Size(200, 21);
		label4.TabIndex = 30;
		label4.Text = "Mail Server Address (SMTP):";
		label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		btnTest.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		btnTest.Location = new System.Drawing.Point(336, 96);
		btnTest.Name = "btnTest";
		btnTest.Size = new System.Drawing.Size(72, 24);
		btnTest.TabIndex = 29;
		btnTest.Text = "Test";
		btnTest.Click += new System.EventHandler(btnTest_Click);
		btnBrowse.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		btnBrowse.Location = new System.Drawing.Point(256, 96);
		btnBrowse.Name = "btnBrowse";
		btnBrowse.Size = new System.Drawing.Size(72, 24);
		btnBrowse.TabIndex = 28;
		btnBrowse.Text = "Browse...";
		btnBrowse.Click += new System.EventHandler(btnBrowse_Click);
		txtSoundFilename.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		txtSoundFilename.Location = new System.Drawing.Point(144, 64);
		txtSoundFilename.Name = "txtSoundFilename";
		txtSoundFilename.Size = new System.Drawing.Size(264, 21);
		txtSoundFilename.TabIndex = 24;
		txtSoundFilename.Text = "";
		label1.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		label1.Location = new System.Drawing.Point(96, 66);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(48, 16);
		label1.TabIndex = 23;
		label1.Text = "File:";
		chkEmailNotification.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		chkEmailNotification.Location = new System.Drawing.Point(16, 142);
		chkEmailNotification.Name = "chkEmailNotification";
		chkEmailNotification.Size = new System.Drawing.Size(64, 24);
		chkEmailNotification.TabIndex = 22;
		chkEmailNotification.Text = "E-Mail";
		chkSoundNotification.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		chkSoundNotification.Location = new System.Drawing.Point(16, 62);
		chkSoundNotification.Name = "chkSoundNotification";
		chkSoundNotification.Size = new System.Drawing.Size(72, 24);
		chkSoundNotification.TabIndex = 21;
		chkSoundNotification.Text = "Sound";
		chkSoundNotification.CheckedChanged += new System.EventHandler(chkSoundNotification_CheckedChanged);
		chkWindowNotification.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		chkWindowNotification.Location = new System.Drawing.Point(16, 24);
		chkWindowNotification.Name = "chkWindowNotification";
		chkWindowNotification.Size = new System.Drawing.Size(160, 24);
		chkWindowNotification.TabIndex = 20;
		chkWindowNotification.Text = "Window Notification";
		groupBox2.Controls.Add(fpFont);
		groupBox2.Controls.Add(label9);
		groupBox2.Controls.Add(btnPrinterPageSettings);
		groupBox2.Controls.Add(cbPrinters);
		groupBox2.Controls.Add(label8);
		groupBox2.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		groupBox2.Location = new System.Drawing.Point(8, 320);
		groupBox2.Name = "groupBox2";
		groupBox2.Size = new System.Drawing.Size(424, 104);
		groupBox2.TabIndex = 21;
		groupBox2.TabStop = false;
		groupBox2.Text = "News AutoPrint";
		fpFont.BoldVisible = true;
		fpFont.FaceNameVisible = true;
		fpFont.FixedSizeFontsOnly = true;
		fpFont.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		fpFont.FontSizeVisible = true;
		fpFont.ItalicVisible = true;
		fpFont.Location = new System.Drawing.Point(80, 64);
		fpFont.MaxSize = 24;
		fpFont.MinSize = 6;
		fpFont.Name = "fpFont";
		fpFont.SelectedFont = new System.Drawing.Font("Courier New", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		fpFont.Size = new System.Drawing.Size(256, 24);
		fpFont.TabIndex = 14;
		label9.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		label9.Location = new System.Drawing.Point(16, 68);
		label9.Name = "label9";
		label9.Size = new System.Drawing.Size(56, 16);
		label9.TabIndex = 3;
		label9.Text = "Font:";
		label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		btnPrinterPageSettings.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		btnPrinterPageSettings.Location = new System.Drawing.Point(320, 24);
		btnPrinterPageSettings.Name = "btnPrinterPageSettings";
		btnPrinterPageSettings.Size = new System.Drawing.Size(88, 24);
		btnPrinterPageSettings.TabIndex = 2;
		btnPrinterPageSettings.Text = "Page settings";
		btnPrinterPageSettings.Click += new System.EventHandler(btnPrinterPageSettings_Click);
		cbPrinters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		cbPrinters.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		cbPrinters.Location = new System.Drawing.Point(80, 26);
		cbPrinters.Name = "cbPrinters";
		cbPrinters.Size = new System.Drawing.Size(232, 21);
		cbPrinters.TabIndex = 1;
		cbPrinters.SelectedIndexChanged += new System.EventHandler(cbPrinters_SelectedIndexChanged);
		label8.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		label8.Location = new System.Drawing.Point(16, 28);
		label8.Name = "label8";
		label8.Size = new System.Drawing.Size(56, 16);
		label8.TabIndex = 0;
		label8.Text = "Printer:";
		label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		AcceptButton = btnOK;
		AutoScaleBaseSize = new System.Drawing.Size(5, 14);
		CancelButton = btnCancel;
		ClientSize = new System.Drawing.Size(442, 463);
		Controls.Add(groupBox2);
		Controls.Add(groupBox1);
		Controls.Add(btnOK);
		Controls.Add(btnCancel);
		Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "AlertsOptionsDialog";
		ShowInTaskbar = false;
		StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		Text = "Alerts  Options";
		Closing += new System.ComponentModel.CancelEventHandler(AlertsOptionsDialog_Closing);
		groupBox1.ResumeLayout(false);
		groupBox2.ResumeLayout(false);
		ResumeLayout(false);
	}

	protected override void OnClosing(CancelEventArgs e)
	{
		// A looping sound keeps playing asynchronously, so it is stopped before the dialog goes
		// away.
		if (myPlayingSound)
		{
			StopSound();
		}
		base.OnClosing(e);
	}

	private void btnTest_Click(object sender, EventArgs e)
	{
		// A click does one of three things: it stops a looping sound, plays the file once when
		// Sound Once is checked, or starts a loop and changes the caption to "Stop".
		if (myPlayingSound)
		{
			StopSound();
			myPlayingSound = false;
			btnTest.Text = "Test";
		}
		else if (chkSoundOnce.Checked)
		{
			// One-shot playback does not set myPlayingSound, so the button keeps its "Test"
			// caption.
			StartSound(loop: false);
		}
		else
		{
			myPlayingSound = StartSound(loop: true);
			if (myPlayingSound)
			{
				btnTest.Text = "Stop";
			}
		}
	}

	private void StopSound()
	{
		// A null sound name with SND_PURGE stops whatever PlaySound is currently playing.
		WindowsAPI.PlaySound(null, IntPtr.Zero, WindowsAPI.SNDFLAGS.SND_FILENAME | WindowsAPI.SNDFLAGS.SND_NOWAIT | WindowsAPI.SNDFLAGS.SND_PURGE | WindowsAPI.SNDFLAGS.SND_ASYNC);
	}

	private bool StartSound(bool loop)
	{
		// PlaySound returns nonzero on success. On failure, such as a missing file, the Test
		// button is not switched to "Stop".
		return WindowsAPI.PlaySound(txtSoundFilename.Text, IntPtr.Zero, WindowsAPI.SNDFLAGS.SND_FILENAME | WindowsAPI.SNDFLAGS.SND_NOWAIT | WindowsAPI.SNDFLAGS.SND_PURGE | WindowsAPI.SNDFLAGS.SND_ASYNC | (loop ? WindowsAPI.SNDFLAGS.SND_LOOP : ((WindowsAPI.SNDFLAGS)0))) != 0;
	}

	/// <summary>
	/// For example, with Sound checked and Sound Once unchecked, window notification is checked and
	/// disabled. If Sound Once is then checked, the box is enabled again but stays checked.
	/// </summary>
	private void chkSoundOnce_CheckedChanged(object sender, EventArgs e)
	{
		// A looping sound (Sound Once off) with sound notification on forces window notification
		// on and locks it. Any other combination unlocks it.
		if (!chkSoundOnce.Checked && chkSoundNotification.Checked)
		{
			chkWindowNotification.Checked = true;
			chkWindowNotification.Enabled = false;
		}
		else
		{
			chkWindowNotification.Enabled = true;
		}
	}

	private void chkSoundNotification_CheckedChanged(object sender, EventArgs e)
	{
		// Both checkboxes share one rule, so either change recomputes it.
		chkSoundOnce_CheckedChanged(null, null);
	}

	/// <summary>
	/// The folder is "My DalleZo Workspaces\Sounds" under the user's Personal folder.
	/// </summary>
	private string GetUserDefaultSoundsFolder()
	{
		// The folder is created if absent so the file dialog can start in it.
		DirectoryInfo directoryInfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My DalleZo Workspaces\\Sounds");
		if (!directoryInfo.Exists)
		{
			directoryInfo.Create();
		}
		return directoryInfo.FullName;
	}

	private void btnBrowse_Click(object sender, EventArgs e)
	{
		using OpenFileDialog openFileDialog = new OpenFileDialog();
		openFileDialog.InitialDirectory = GetUserDefaultSoundsFolder();
		openFileDialog.Filter = "Wave files (*.wav)|*.wav";
		if (openFileDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
		{
			txtSoundFilename.Text = openFileDialog.FileName;
		}
	}

	private void btnPrinterPageSettings_Click(object sender, EventArgs e)
	{
		using (PageSetupDialog pageSetupDialog = new PageSetupDialog())
		{
			// Turning off AllowPrinter keeps the choice of printer in cbPrinters, so the dialog
			// only edits the pages of the printer already chosen there.
			pageSetupDialog.AllowPrinter = false;
			// The page setup dialog edits myPrintDocument's DefaultPageSettings, which GetData
			// reads back.
			pageSetupDialog.Document = myPrintDocument;
			pageSetupDialog.ShowDialog(this);
		}
	}

	private void btnSendTestEMail_Click(object sender, EventArgs e)
	{
		// The button toggles: a second click while sending aborts the test mail.
		if (mySendingTestMail)
		{
			mySendingTestMail = false;
			AlertsManager.Instance.CancelTestEMail();
			btnSendTestEMail.Text = "Send Test E-Mail";
			return;
		}
		mySendingTestMail = true;
		// Port text that does not parse is sent as port 0, the same fallback that GetData uses.
		ushort portNumber = 0;
		try
		{
			portNumber = ushort.Parse(txtPort.Text);
		}
		catch
		{
		}
		// The flag is set before this call, so the callback treats the send as in progress. The
		// button caption changes afterwards so a second click can abort.
		AlertsManager.Instance.SendTestEMail(txtHostName.Text, portNumber, txtUserName.Text, txtEmailAddress.Text, TestEMailCallback);
		btnSendTestEMail.Text = "Abort Sending";
	}

	private void TestEMailCallback(bool success, string message)
	{
		// After an abort the flag is already false, so a late callback shows nothing.
		if (mySendingTestMail)
		{
			mySendingTestMail = false;
			btnSendTestEMail.Text = "Send Test E-Mail";
			if (success)
			{
				MessageBox.Show(this, "E-Mail message sent successfully");
			}
			else
			{
				MessageBox.Show(this, message);
			}
		}
	}

	private void cbPrinters_SelectedIndexChanged(object sender, EventArgs e)
	{
		// The disabled combo holds only the "No printers installed" placeholder, which is no
		// printer.
		if (cbPrinters.Enabled)
		{
			// Changing the printer name here changes which paper sources and sizes the page setup
			// dialog offers.
			myPrintDocument.PrinterSettings.PrinterName = cbPrinters.Text;
		}
	}

	/// <summary>
	/// The Closing event is raised by base.OnClosing, so by this point the override has already
	/// stopped any looping sound. The print document is disposed on every close, whether the user
	/// chose OK or Cancel.
	/// </summary>
	private void AlertsOptionsDialog_Closing(object sender, CancelEventArgs e)
	{
		myPrintDocument.Dispose();
		if (mySendingTestMail)
		{
			// Cancels an unfinished test send when the dialog is closed in the middle of it.
			AlertsManager.Instance.CancelTestEMail();
		}
	}
}
