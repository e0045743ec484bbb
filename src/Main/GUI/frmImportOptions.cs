/*
 * Dialog that holds three hidden option panels, one each for contacts, projects and tasks, and
 * shows the one matching the element type being imported. LoadImportParam loads the given
 * ImportParam into that panel, makes it visible and sizes the form around it. OK and Cancel set
 * DialogResult and close the form, and GetOptions then reads the edited settings back from the
 * chosen panel. So LoadImportParam must be called with a supported type before GetOptions. Window
 * and button texts come from LanguageService and are refreshed whenever the language changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.Utils;
using PELDEBEX.Client.Language;



namespace PELDEBEX.Client.Import.Main.GUI
{
    public class frmImportOptions : XtraForm
    {
        /// <summary>
        /// Panel chosen by LoadImportParam; it stays null until a supported element type has been
        /// loaded.
        /// </summary>
        private ctrlBaseOptionsControl _control;
        private System.ComponentModel.IContainer components = null;
        private ctrlContactImportOptions ctrlContactImportOptions1;
        private SimpleButton btnCancel;
        private SimpleButton btnOk;
        private CtrlProjectImportOptions ctrlProjectImportOptions1;
        private ctrlTaskImportOptions ctrlTaskImportOptions1;

        public frmImportOptions()
        {
            InitializeComponent();

            // This is not the designer method: it only applies the localized texts, and it can run
            // only once the designer has created the buttons.
            IntializeComponent();

            SetEventHandlers();
        }

        private void IntializeComponent()
        {
            SetLanguageTexts();
        }

        private void SetEventHandlers()
        {
            btnOk.Click += BtnOkOnClick;
            btnCancel.Click += BtnCancelOnClick;

            LanguageService.LanguageChanged += OnLanguageChanged;
        }

        private void BtnCancelOnClick(object sender, EventArgs eventArgs)
        {
            // ShowDialog returns this value, which is how the caller tells a confirmed dialog from
            // a cancelled one.
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void BtnOkOnClick(object sender, EventArgs eventArgs)
        {
            DialogResult = DialogResult.OK;
            this.Close();
        }

        internal void LoadImportParam(Type modelElementType, ImportParam importOptions)
        {
            // Types are compared exactly, so a subclass or any other type selects no panel, leaves
            // _control unchanged and keeps the form size.
            if (modelElementType == typeof(ImportedContact))
            {
                ctrlContactImportOptions1.LoadOptions(importOptions);
                _control = ctrlContactImportOptions1;
            }
            else if (modelElementType == typeof(ImportedProject))
            {
                ctrlProjectImportOptions1.LoadOptions(importOptions);
                _control = ctrlProjectImportOptions1;
            }
            else if (modelElementType == typeof(ImportedTask))
            {
                ctrlTaskImportOptions1.LoadOptions(importOptions);
                _control = ctrlTaskImportOptions1;
            }
            if (_control != null)
            {
                _control.Visible = true;
                // The form height adds 85 pixels below the panel for the button row; for example,
                // the 575 by 386 project panel gives a 575 by 471 form.
                Size = new Size(_control.Width, _control.Height + 85);
            }
        }

        internal ImportParam GetOptions()
        {
            // Needs a prior LoadImportParam with a supported type; otherwise _control is null and
            // this call throws.
            return _control.GetOptions();
        }

        private void OnLanguageChanged(object sender, string language)
        {
            if (InvokeRequired)
            {
                // Runs the text update on the form's own thread when the event arrives from
                // another one.
                BeginInvoke((Action)SetLanguageTexts);
                return;
            }

            SetLanguageTexts();
        }

        private void SetLanguageTexts()
        {
            Text = LanguageService.GetString("474_FrmimportOptionsTitle");
            btnOk.Text = LanguageService.GetString("LBL_FORM10");
            btnCancel.Text = LanguageService.GetString("LBL_FORM9");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unhooking stops the event from keeping the disposed dialog alive and calling
                // into it.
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
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.ctrlProjectImportOptions1 = new CtrlProjectImportOptions();
            this.ctrlTaskImportOptions1 = new ctrlTaskImportOptions();
            this.ctrlContactImportOptions1 = new ctrlContactImportOptions();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(418, 490);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Abbrechen";
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(337, 489);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "Ok";
            // 
            // ctrlProjectImportOptions1
            // 
            this.ctrlProjectImportOptions1.Location = new System.Drawing.Point(0, 0);
            this.ctrlProjectImportOptions1.Name = "ctrlProjectImportOptions1";
            this.ctrlProjectImportOptions1.Size = new System.Drawing.Size(575, 386);
            this.ctrlProjectImportOptions1.TabIndex = 3;
            this.ctrlProjectImportOptions1.Visible = false;
            // 
            // ctrlTaskImportOptions1
            // 
            this.ctrlTaskImportOptions1.Location = new System.Drawing.Point(0, 0);
            this.ctrlTaskImportOptions1.Name = "ctrlTaskImportOptions1";
            this.ctrlTaskImportOptions1.Size = new System.Drawing.Size(505, 150);
            this.ctrlTaskImportOptions1.TabIndex = 4;
            this.ctrlTaskImportOptions1.Visible = false;
            // 
            // ctrlContactImportOptions1
            // 
            this.ctrlContactImportOptions1.Dock = System.Windows.Forms.DockStyle.Top;
            this.ctrlContactImportOptions1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.ctrlContactImportOptions1.Location = new System.Drawing.Point(0, 0);
            this.ctrlContactImportOptions1.Name = "ctrlContactImportOptions1";
            this.ctrlContactImportOptions1.Size = new System.Drawing.Size(505, 352);
            this.ctrlContactImportOptions1.TabIndex = 0;
            this.ctrlContactImportOptions1.Visible = false;
            // 
            // frmImportOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(505, 525);
            this.Controls.Add(this.ctrlProjectImportOptions1);
            this.Controls.Add(this.ctrlTaskImportOptions1);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.ctrlContactImportOptions1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.IconOptions.ShowIcon = false;
            this.Location = new System.Drawing.Point(15, 15);
            this.Name = "frmImportOptions";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

#endregion
    }
}
