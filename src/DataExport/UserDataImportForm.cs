/*
 * A modal dialog that imports user data from a zip archive holding up to three XML entries:
 * expression shortcuts, external data and time templates. CheckFile scans the archive whenever the
 * chosen path changes and enables only the data types that are present, rejecting archives with
 * any other file. Import saves the current state of the three managers, feeds each selected entry
 * to its manager together with a conflict callback, and then either saves the result or reloads
 * the saved state. The three resolver methods open a per-conflict dialog until the user picks a
 * remembered default, and a cancel in any of them rolls back the whole import.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using DalleZo.Avalanche.ExtDataKitSuite;
using DalleZo.Avalanche.Expressions;
using System.Linq;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DataExport
{

    public class UserDataImportForm : Form
    {
        private byte[] myBuffer = new byte[4096];
        /// <summary>
        /// Import saves to this file and RollBack reloads from it, so time templates are restored
        /// from the snapshot written at the start of Import.
        /// </summary>
        private String timeTemplatesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"DalleZo Workstation Data\TimeTemplates.xml");

        /// <summary>
        /// Set by a resolver when its dialog is dismissed without OK. Import checks it after each
        /// entry and resets it at the end.
        /// </summary>
        private bool isCancel;

        /// <summary>
        /// The remembered answer for each kind of conflict. It is only applied without asking once
        /// the matching myIsDefault... flag is true. Neither the answers nor the flags are reset
        /// between imports, so a default chosen once lasts for the form's lifetime.
        /// </summary>
        private ExpressionShortcutConflictSolution myDefaultExpressionShortcutSolution = ExpressionShortcutConflictSolution.Skip;
        private ExternalDataConflictSolution myDefaultExternalDataSolution = ExternalDataConflictSolution.Skip;
        private TimeTemplatesConflictSolution myDefaultTimeTemplateSolution = TimeTemplatesConflictSolution.Skip;

        private bool myIsDefaultExpressionShortcutAction = false;
        private bool myIsDefaultExternalDataAction = false;
        private bool myIsDefaultTimeTemplateAction = false;

        #region constructor

        /// <summary>
        /// The designer layout is built here so that the public constructor can chain to it.
        /// </summary>
        private UserDataImportForm()
        {
            InitializeComponent();
        }

        public UserDataImportForm(String filePath, bool isExternalDataChecked = true, bool isExpressionShortcutsChecked = true, bool isTimeTemplatesChecked = true) : this()
        {
            userDataImportControl1.FilePath = filePath;
            // The archive is checked before the handler is attached, so the initial path is
            // validated exactly once, here.
            CheckFile(filePath);
            userDataImportControl1.SetCheckStates(isExternalDataChecked, isExpressionShortcutsChecked, isTimeTemplatesChecked);
            userDataImportControl1.FileNameChangedEvent += new FileNameChangedDelegate(userDataImportControl1_FileNameChangedEvent);
        }

        private void userDataImportControl1_FileNameChangedEvent(string fileName)
        {
            CheckFile(fileName);
        }

        #endregion

        /// <summary>
        /// Every import option is disabled first, so an option is only enabled if the scan finds
        /// its entry. For example, an archive holding only ExternalData.Xml enables external data
        /// alone. Directory entries are skipped. Names are compared exactly, so a differently cased
        /// name such as "externaldata.xml" counts as unexpected and rejects the whole file.
        /// </summary>
        public void CheckFile(String filePath)
        {

            userDataImportControl1.EnableExpressionShortcutImport = userDataImportControl1.EnableExternalDataImport = userDataImportControl1.EnableTimeTemplatesImport = false;

            Stream fs = null;
            try
            {
                fs = File.OpenRead(userDataImportControl1.FilePath);
                ZipFile zipFile = new ZipFile(fs);
                // ZipFile must not close fs, because the finally block closes it.
                zipFile.IsStreamOwner = false;
                foreach (ZipEntry entry in zipFile)
                {
                    if (entry.IsFile)
                    {
                        String name = entry.Name;
                        switch (name)
                        {
                            case "ExpressionShortcuts.Xml":
                                userDataImportControl1.EnableExpressionShortcutImport = true;
                                break;
                            case "ExternalData.Xml":
                                userDataImportControl1.EnableExternalDataImport = true;
                                break;
                            case "TimeTemplates.Xml":
                                userDataImportControl1.EnableTimeTemplatesImport = true;
                                break;
                            default:
                                // A ZipException routes an unknown entry through the same "not
                                // valid" path as a corrupt archive.
                                throw new ZipException("Unexpected file in zip");
                        }
                    }
                }
            }
            catch (ZipException)
            {
                MessageBox.Show("Selected file is not valid import file", "Error");
                btnImport.Enabled = false;
                return;
            }
            catch (Exception)
            {
                MessageBox.Show("Selected file is not valid import file", "Error");
                btnImport.Enabled = false;
                return;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }

            // Only reached when the scan finished without an exception.
            btnImport.Enabled = true;
        }

        /// <summary>
        /// The import runs as snapshot, then apply, then commit or restore. The managers' state is
        /// saved first so that RollBack's Load calls return to exactly the state that existed
        /// before this import began.
        /// </summary>
        public void Import()
        {
            Stream fs = null;
            try
            {
                MacroManager.Instance.SaveUserMacros();
                ExtDataSymbolRepository.Instance.Save();
                TimeTemplatesManager.Instance.SaveTemplatesData(timeTemplatesPath);

                // The archive is opened after the snapshot, so a missing file fails before any
                // entry has been applied. For that reason the FileNotFoundException handler does
                // not roll back.
                fs = File.OpenRead(userDataImportControl1.FilePath);
                ZipFile zipFile = new ZipFile(fs);
                zipFile.IsStreamOwner = false;

                // Names of the entries the user selected. Entries in the archive that are not in
                // this list are ignored.
                List<string> importedFiles = new List<string>();
                if (userDataImportControl1.ImportExpressionShortcuts)
                {
                    importedFiles.Add("ExpressionShortcuts.Xml");
                }

                if (userDataImportControl1.ImportExternalDataConfig)
                {
                    importedFiles.Add("ExternalData.Xml");
                }

                if (userDataImportControl1.ImportTimeTemplates)
                {
                    importedFiles.Add("TimeTemplates.Xml");
                }

                // An early return here leaves isCancel unchanged. It can only be false at this
                // point, because nothing has run a resolver yet.
                if (importedFiles.Count == 0)
                {
                    MessageBox.Show("Select at least one type of data to import", "Warning");
                    return;
                }

                foreach (ZipEntry entry in zipFile)
                {
                    if (entry.IsFile)
                    {
                        String name = entry.Name;
                        if (importedFiles.Contains(name))
                        {
                            Stream zipStream = zipFile.GetInputStream(entry);
                            StreamReader sr = new StreamReader(zipStream);
                            String result = sr.ReadToEnd();

                            switch (name)
                            {
                                case "ExpressionShortcuts.Xml":
                                    // The manager calls the resolver for each conflicting record.
                                    // A cancel there sets isCancel before control returns.
                                    MacroManager.Instance.Import(result, MacroConflictResolver);
                                    break;

                                case "ExternalData.Xml":
                                    ExtDataSymbolRepository.Instance.Import(result, ExternalDataConflictResolver);
                                    break;

                                case "TimeTemplates.Xml":
                                    TimeTemplatesManager.Instance.Import(result, TimeTemplateResolver);
                                    break;
                            }

                            // Stops at the first cancelled entry. Entries already applied are
                            // undone by RollBack below.
                            if (isCancel)
                            {
                                break;
                            }
                        }
                    }
                }

                if (isCancel)
                {
                    RollBack();
                    MessageBox.Show("Import canceled by user");
                }
                else
                {
                    MessageBox.Show("Import completed successfully", "Success");
                    // On success the merged state is saved, and it becomes the new baseline on
                    // disk.
                    MacroManager.Instance.SaveUserMacros();
                    ExtDataSymbolRepository.Instance.Save();
                    TimeTemplatesManager.Instance.SaveTemplatesData(timeTemplatesPath);
                }
            }
            catch (FileNotFoundException ex)
            {
                MessageBox.Show("Import failed. " + ex.Message, "Error");
            }
            catch (ZipException)
            {
                RollBack();
                MessageBox.Show("Import failed. Selected file is not valid import file", "Error");
            }
            catch (Exception)
            {
                RollBack();
                MessageBox.Show("Import failed", "Error");
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
            isCancel = false;
        }

        /// <summary>
        /// The dialog is shown whenever no default has been remembered. It is also shown when the
        /// remembered default is Rename, so Rename is never applied silently. The dialog receives
        /// the current record names and the last default. An OK answer may store a new default,
        /// while any other result cancels the import.
        /// </summary>
        private ExpressionShortcutConflictSolution MacroConflictResolver(MacroRecord originalRecord, MacroRecord recordToAdd)
        {
            if (!myIsDefaultExpressionShortcutAction || myDefaultExpressionShortcutSolution == ExpressionShortcutConflictSolution.Rename)
            {
                using (ExpressionShortcutConflictResolverForm f = new ExpressionShortcutConflictResolverForm(originalRecord, recordToAdd, MacroManager.Instance.Records.Select(r => r.Name), myDefaultExpressionShortcutSolution))
                {
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        myIsDefaultExpressionShortcutAction = f.IsDefaultAction;
                        if (myIsDefaultExpressionShortcutAction)
                        {
                            myDefaultExpressionShortcutSolution = f.ConflictSolution;
                        }
                        return f.ConflictSolution;
                    }
                    else
                    {
                        isCancel = true;
                        return ExpressionShortcutConflictSolution.Cancel;
                    }
                }
            }
            else
            {
                return myDefaultExpressionShortcutSolution;
            }
        }

        /// <summary>
        /// Reloads all three stores from what Import saved at its start, including stores that were
        /// not selected for import. Errors during reload are swallowed, so a failed restore still
        /// lets Import show its message.
        /// </summary>
        private void RollBack()
        {
            try
            {
                MacroManager.Instance.LoadUserMacros();
                ExtDataSymbolRepository.Instance.Load();
                TimeTemplatesManager.Instance.LoadTemplatesData(timeTemplatesPath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Follows the same rules as MacroConflictResolver, using the external data defaults and
        /// the repository's symbol names from GetSymbols(true).
        /// </summary>
        private ExternalDataConflictSolution ExternalDataConflictResolver(ExtDataSymbolBase originalExternalData, ExtDataSymbolBase externalDataToAdd)
        {
            if (!myIsDefaultExternalDataAction || myDefaultExternalDataSolution == ExternalDataConflictSolution.Rename)
            {
                using (ExternalDataConflictResolverForm f = new ExternalDataConflictResolverForm(originalExternalData, externalDataToAdd, ExtDataSymbolRepository.Instance.GetSymbols(true).Select(r => r.Name), myDefaultExternalDataSolution))
                {
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        myIsDefaultExternalDataAction = f.IsDefaultAction;
                        if (myIsDefaultExternalDataAction)
                        {
                            myDefaultExternalDataSolution = f.ConflictSolution;
                        }
                        return f.ConflictSolution;
                    }
                    else
                    {
                        isCancel = true;
                        return ExternalDataConflictSolution.Cancel;
                    }
                }
            }
            else
            {
                return myDefaultExternalDataSolution;
            }
        }

        /// <summary>
        /// Follows the same rules as MacroConflictResolver, using the time template defaults and
        /// the names of the templates currently loaded.
        /// </summary>
        private TimeTemplatesConflictSolution TimeTemplateResolver(TimeTemplate originalTimeTemplate, TimeTemplate timeTemplateToAdd)
        {
            if (!myIsDefaultTimeTemplateAction || myDefaultTimeTemplateSolution == TimeTemplatesConflictSolution.Rename)
            {
                using (TimeTemplatesConflictResolverForm f = new TimeTemplatesConflictResolverForm(originalTimeTemplate, timeTemplateToAdd, TimeTemplatesManager.Instance.TimeTemplates.Select(r => r.Name), myDefaultTimeTemplateSolution))
                {
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        myIsDefaultTimeTemplateAction = f.IsDefaultAction;
                        if (myIsDefaultTimeTemplateAction)
                        {
                            myDefaultTimeTemplateSolution = f.ConflictSolution;
                        }
                        return f.ConflictSolution;
                    }
                    else
                    {
                        isCancel = true;
                        return TimeTemplatesConflictSolution.Cancel;
                    }
                }
            }
            else
            {
                return myDefaultTimeTemplateSolution;
            }
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            // Import reports its own outcome and leaves the dialog open, so another import can be
            // tried.
            Import();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Designer disposal pattern: components are only disposed on an explicit Dispose call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a fixed-size dialog. The import control fills the upper panel, and the Import and
        /// Close buttons sit in a bottom-docked panel, anchored to the lower right.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnImport = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.userDataImportControl1 = new DataExport.UserDataImportControl();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnImport
            // 
            this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnImport.Location = new System.Drawing.Point(240, 5);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(75, 23);
            this.btnImport.TabIndex = 4;
            this.btnImport.Text = "Import";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(321, 5);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnClose);
            this.panel1.Controls.Add(this.btnImport);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 114);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(404, 36);
            this.panel1.TabIndex = 6;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.userDataImportControl1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(404, 114);
            this.panel2.TabIndex = 7;
            // 
            // userDataImportControl1
            // 
            this.userDataImportControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userDataImportControl1.FilePath = "";
            this.userDataImportControl1.Location = new System.Drawing.Point(0, 0);
            this.userDataImportControl1.Name = "userDataImportControl1";
            this.userDataImportControl1.Size = new System.Drawing.Size(404, 114);
            this.userDataImportControl1.TabIndex = 5;
            // 
            // UserDataImportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(404, 150);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserDataImportForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import Data";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Designer-created controls. userDataImportControl1 holds the path and the per-type check
        /// states and enable flags that CheckFile and Import read and write.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Button btnImport;
        private Button btnClose;
        private Panel panel1;
        private Panel panel2;
        private UserDataImportControl userDataImportControl1;
    }
}
