/*
 * Shows the messages from an import as read-only text in a dialog whose only button closes it.
 * Both constructors build the controls, hook the button and LanguageChanged, then set the title
 * and button text from LanguageService; Dispose removes that handler again.
 */
using System;
using System.Collections.Generic;
using DevExpress.XtraEditors;
using PELDEBEX.Client.Language;

namespace PELDEBEX.Client.Import.Main.GUI
{
    public class frmImportLog : XtraForm
    {
        private System.ComponentModel.IContainer components = null;
        private MemoEdit memoErrors;
        private SimpleButton btnOk;

        public frmImportLog()
        {
            // InitializeComponent must run first, because the handler wiring and the text lookups
            // use btnOk, which it creates.
            InitializeComponent();
            SetEventHandlers();
            SetLanguageTexts();
        }

        public frmImportLog(List<string> errors)
        {
            InitializeComponent();
            SetEventHandlers();
            SetLanguageTexts();
            // Each entry is preceded by a line break, so the text opens with an empty line:
            // entries "a" and "b" give NewLine + "a" + NewLine + "b". A null or empty list leaves
            // the memo blank.
            var errorString = string.Empty;
            if (errors != null)
            {
                foreach (var e in errors)
                {
                    errorString = errorString + Environment.NewLine + e;
                }
            }

            memoErrors.Text = errorString;
        }

        private void SetEventHandlers()
        {
            btnOk.Click += OnBtnOkClicked;
            LanguageService.LanguageChanged += OnLanguageChanged;
        }

        private void OnBtnOkClicked(object sender, EventArgs e)
        {
            Close();
        }

        private void OnLanguageChanged(object sender, string language)
        {
            // The event may be raised on a thread other than the form's; BeginInvoke queues the
            // text update on the UI thread without blocking the sender.
            if (InvokeRequired)
            {
                BeginInvoke((Action)SetLanguageTexts);
                return;
            }

            SetLanguageTexts();
        }

        private void SetLanguageTexts()
        {
            Text = LanguageService.GetString("476_FrmimportLogTitle");
            btnOk.Text = LanguageService.GetString("LBL_FORM10");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unhooking stops the event from keeping the disposed form alive and calling into
                // it on later language changes.
                LanguageService.LanguageChanged -= OnLanguageChanged;
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.memoErrors = new DevExpress.XtraEditors.MemoEdit();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.memoErrors.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // memoErrors
            // 
            this.memoErrors.Dock = System.Windows.Forms.DockStyle.Top;
            this.memoErrors.Location = new System.Drawing.Point(0, 0);
            this.memoErrors.Name = "memoErrors";
            this.memoErrors.Properties.ReadOnly = true;
            this.memoErrors.Properties.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.memoErrors.Size = new System.Drawing.Size(585, 318);
            this.memoErrors.TabIndex = 0;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(498, 344);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "Ok";
            // 
            // frmImportLog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(585, 379);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.memoErrors);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmImportLog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Log des Letzten Imports";
            ((System.ComponentModel.ISupportInitialize)(this.memoErrors.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
