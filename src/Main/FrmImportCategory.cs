/*
 * Shows a dialog where the user picks a CSV file and a target category, then runs a category
 * import on a worker task. On the first full paint it reads a saved default-category setting,
 * falling back to the root category, and shows that category's path. The Change button opens a
 * category selector and saves the choice back as the same setting. The import button creates a
 * fresh ImportCategoryService, subscribes to its OnDone and runs ImportData off the UI thread, and
 * completion is marshalled back to show errors or validation messages. uiCategoryId is the state
 * that the paint, change and import paths share.
 */
using System;
using System.Collections.Generic;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using PELDEBEX.ServerCluster.Server;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Icon;
using System.Drawing;
using PELDEBEX.Library.FormLibrary;
using Microsoft.Extensions.Logging;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Client.Import.Main
{
    [Module("Import.FrmImportCategory", AllowMultipleInstances = false)]
    public partial class FrmImportCategory : BaseForm
    {
        private static readonly ILogger logger = AppLogger.CreateLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Replaced on every import click; Done unsubscribes from it when that import reports back.
        /// </summary>
        private ImportCategoryService importService;

        /// <summary>
        /// Created once on the first cross-thread completion and reused for each later BeginInvoke.
        /// </summary>
        private DoneDlg doneDlg;

        /// <summary>
        /// Stays Guid.Empty until FullyPainted or a Change selection sets it, and ImportAction
        /// passes it to the service.
        /// </summary>
        private Guid uiCategoryId;
    
        public FrmImportCategory()
        {
            // Must run first, because RegisterEventHandler attaches to buttons that only exist
            // after this call.
            InitializeComponent();
            InitializeFormSettings();
            RegisterEventHandler();
        }

        /// <summary>
        /// btnChange is wired in InitializeComponent instead. The LanguageChanged subscription is
        /// removed again in Dispose.
        /// </summary>
        private void RegisterEventHandler() {
            LanguageService.LanguageChanged += LanguageService_LanguageChanged;
            this.btnBrowse.Click += btnBrowse_Click;
            this.btnImport.Click += btnImport_Click;
            this.FullyPainted += FrmImportCategory_FullyPainted;
        }

        private void FrmImportCategory_FullyPainted(object sender, EventArgs e) {
            // A missing setting or a null value means no default was ever saved, so the root
            // category is used.
            ServerSetting setting = ServerProvider.Server.ServerSettingDB.Get(SettingDefaultImport);
            CategoryItem cat;
            if (setting == null || setting.Value == null)
            {
                cat = CategoryDB.GetCategoryRoot();
            }
            else {
                // The stored value is the XML form of a Guid written by btnChange_Click.
                Guid id = XmlDataClass.FromXml<Guid>(setting.Value);
                cat = CategoryDB.CategoryFromCategoryId(id);
            }
            uiCategoryId = cat.Id;
            Label_Path.Text= cat.FullPathWithoutAllCategories;
        }

        private void InitializeFormSettings() {
            // Builds the window icon from the Category image in the shared icon list by converting
            // the bitmap to an icon handle.
            this.Icon = System.Drawing.Icon.FromHandle(new Bitmap(ControlIconList.ImageList.Images[ControlIconList.Category]).GetHicon());
            SetDataToControl();
        }

        private void LanguageService_LanguageChanged(object sender, string languageCode)
        {
            // LanguageChanged may be raised on a non-UI thread, so the refresh is posted to the UI
            // thread without waiting.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(SetDataToControl));
            }
            else { 
                SetDataToControl();
            }
        }

        private void SetDataToControl()
        {
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            openFileDialog.Title = LanguageService.GetString(StringSelectFileToImport);
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                txtFilePath.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// OnDone can fire on the worker thread, so this posts Done to the UI thread with arguments
        /// in Done's parameter order, or calls it directly when already on that thread.
        /// </summary>
        private void DoneInvoker(object sender, bool isSuccess, List<string> msgs)
        {
            if (this.InvokeRequired)
            {
                if (doneDlg == null)
                {
                    doneDlg = new DoneDlg(Done);
                }
                this.BeginInvoke(doneDlg, new object[] { sender,isSuccess,msgs});
            }
            else {
                Done(sender, isSuccess, msgs);
            }
        }

        private void Done(object sender, bool isSuccess, List<string> msgs)
        {
            // Detaches first so this service instance no longer reaches the form once its import
            // has reported.
            importService.OnDone -= DoneInvoker;
            if (!isSuccess)
            {
                // On failure only the first message is shown, so a failed import is expected to
                // supply at least one.
                PELDEBEXMessageBox.Show(msgs[0], LanguageService.GetString(StringCaptionError), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // On success a non-empty list holds record validation errors. For example, msgs
            // ["a","b"] gives a header line followed by "a" and "b", one per line.
            if (msgs.Count > 0)
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine(LanguageService.GetString(StringValidationRecordErrors));
                foreach (var m in msgs)
                {
                    sb.AppendLine($"{m}");
                }

                txtValidationMsg.Text = sb.ToString();
            }
            else
            {
                txtValidationMsg.Text = LanguageService.GetString(StringValidationOk);
            }
        }

        private async void btnImport_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtFilePath.Text))
            {
                PELDEBEXMessageBox.Show(LanguageService.GetString(StringFilePathNeeded), LanguageService.GetString(StringCaptionError), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (!System.IO.File.Exists(txtFilePath.Text))
            {
                PELDEBEXMessageBox.Show(LanguageService.GetString(StringTheFileXDoesNotExist), LanguageService.GetString(StringCaptionError), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // Kept disabled until the task finishes so a second import cannot start alongside the
            // first.
            btnImport.Enabled = false;
            importService = new ImportCategoryService();
            importService.OnDone += DoneInvoker;
            try
            {
                // The path is read here on the UI thread, so the worker never touches the text
                // box.
                string filePath = txtFilePath.Text;
                // Awaiting the task rethrows any exception from ImportAction into the catch below,
                // while the finally re-enables the button either way.
                await System.Threading.Tasks.Task.Factory.StartNew(() => { ImportAction(filePath); });
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error");
                PELDEBEXMessageBox.Show(LanguageService.GetString(StringErrorOccurred), LanguageService.GetString(StringCaptionError), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            finally
            {
                btnImport.Enabled = true;
            }
        }

        private void btnChange_Click(object sender, EventArgs e)
        {
            // Creates the category selector module from its registered key and centres it over the
            // main form before showing it modally.
            IModule module = ModuleInfoCollection.InstanceOf()["EntityModule.FrmCategorySelect.Frm-EntityModule.FrmCategorySelect"]
                .CreateModule(
                    new LoadOptionsArgs(true, false, false, false, false, null, null, null, null, null), false);
            PELDEBEX.Library.FormLibrary.Common.CenterFormStartPosition((Form)module, Global.Global.FrmMain);
            // A cancelled selector is disposed without changing the category or the setting.
            if (module.ShowUI(true, null, false) != DialogResult.OK)
            {
                module.Dispose();
                return;
            }
            var args = (ParameterEventArgs<System.Collections.Generic.IList<IEntityItem>>)
                Actions.PerformAction(module, "GetSelected", this, null);
            module.Dispose();
            // Only the first selected item is used. Its id is saved as XML under the same key that
            // FrmImportCategory_FullyPainted reads, so it becomes the default next time.
            if (args.Value.Count > 0)
            {
                IEntityItem selectedItem = args.Value[0];
                uiCategoryId = selectedItem.Id;
                var cat = CategoryDB.CategoryFromCategoryId(uiCategoryId);
                Label_Path.Text = cat.FullPathWithoutAllCategories;
                ServerSetting setting = new ServerSetting();
                setting.Key = SettingDefaultImport;
                setting.Value = XmlDataClass.ToXml(cat.Id);
                ServerProvider.Server.ServerSettingDB.SaveOrUpdate(setting);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the subscription so LanguageService no longer calls into this form once
                // it is disposed.
                LanguageService.LanguageChanged -= LanguageService_LanguageChanged;

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.btnBrowse = new DevExpress.XtraEditors.SimpleButton();
            this.label1 = new DevExpress.XtraEditors.LabelControl();
            this.progressBarControl1 = new CtrlProgressBar();
            this.btnImport = new DevExpress.XtraEditors.SimpleButton();
            this.txtFilePath = new DevExpress.XtraEditors.TextEdit();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.Label_Path = new DevExpress.XtraEditors.LabelControl();
            this.btnChange = new DevExpress.XtraEditors.SimpleButton();
            this.txtValidationMsg = new DevExpress.XtraEditors.MemoEdit();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtFilePath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtValidationMsg.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(306, 14);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 6;
            this.btnBrowse.Text = "Browse";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Excel file path:";
            // 
            // progressBarControl1
            // 
            this.progressBarControl1.EditValue = "50";
            this.progressBarControl1.Location = new System.Drawing.Point(45, 94);
            this.progressBarControl1.Name = "progressBarControl1";
            this.progressBarControl1.Properties.Step = 1;
            this.progressBarControl1.Size = new System.Drawing.Size(305, 18);
            this.progressBarControl1.TabIndex = 10;
            // 
            // btnImport
            // 
            this.btnImport.Location = new System.Drawing.Point(134, 121);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(126, 23);
            this.btnImport.TabIndex = 9;
            this.btnImport.Text = "Validate & Import";
            // 
            // txtFilePath
            // 
            this.txtFilePath.Location = new System.Drawing.Point(93, 16);
            this.txtFilePath.Name = "txtFilePath";
            this.txtFilePath.Size = new System.Drawing.Size(205, 20);
            this.txtFilePath.TabIndex = 11;
            // 
            // openFileDialog
            // 
            this.openFileDialog.FileName = "*.csv";
            this.openFileDialog.Filter = "CSV files (*.csv)|*.csv";
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(12, 54);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(75, 13);
            this.labelControl1.TabIndex = 13;
            this.labelControl1.Text = "Default category:";
            // 
            // Label_Path
            // 
            this.Label_Path.Location = new System.Drawing.Point(93, 54);
            this.Label_Path.Name = "Label_Path";
            this.Label_Path.Size = new System.Drawing.Size(6, 13);
            this.Label_Path.TabIndex = 14;
            this.Label_Path.Text = "All Category";
            // 
            // btnChange
            // 
            this.btnChange.Location = new System.Drawing.Point(306, 49);
            this.btnChange.Name = "btnChange";
            this.btnChange.Size = new System.Drawing.Size(75, 23);
            this.btnChange.TabIndex = 15;
            this.btnChange.Text = "Change";
            this.btnChange.Click += new System.EventHandler(this.btnChange_Click);
            // 
            // txtValidationMsg
            // 
            this.txtValidationMsg.Location = new System.Drawing.Point(10, 159);
            this.txtValidationMsg.Name = "txtValidationMsg";
            this.txtValidationMsg.Size = new System.Drawing.Size(371, 140);
            this.txtValidationMsg.TabIndex = 16;
            // 
            // FrmImportCategory
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(393, 307);
            this.Controls.Add(this.txtValidationMsg);
            this.Controls.Add(this.btnChange);
            this.Controls.Add(this.Label_Path);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.txtFilePath);
            this.Controls.Add(this.progressBarControl1);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmImportCategory";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Import categories";
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtFilePath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtValidationMsg.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        System.ComponentModel.IContainer components;
        private SimpleButton btnBrowse;
        private LabelControl label1;
        private CtrlProgressBar progressBarControl1;
        private SimpleButton btnImport;
        private TextEdit txtFilePath;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private LabelControl labelControl1;
        private LabelControl Label_Path;
        private SimpleButton btnChange;
        private MemoEdit txtValidationMsg;


        #endregion

        /// <summary>
        /// Runs on the task started by btnImport_Click. It passes the progress bar control to the
        /// service and reads uiCategoryId as it stands at that moment.
        /// </summary>
        private void ImportAction(string filePath)
        {
            importService.ImportData(filePath, uiCategoryId, progressBarControl1);
        }
    }
}
