/*
 * Shows the single task import option, what to do when a task already exists, and moves it between
 * an ImportParam and a two-item radio group. LoadOptions stores the ImportParam and selects a
 * radio item from its ImportOption. GetOptions writes the selection back into that same object, so
 * LoadOptions must come first. Captions come from LanguageService and are reloaded on each
 * LanguageChanged event until Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using PELDEBEX.Client.Framework.ItemData.Proxy ;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.PropertyEditor;
using PELDEBEX.Client.Log;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Language;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using PELDEBEX.Client.Utils.DependencyInjection;
using PELDEBEX.Client.MetaData.Loader;
using PELDEBEX.Client.Config;
using PELDEBEX.ServerCluster.Entity ;
using PELDEBEX.ServerCluster.MetaData ;
using PELDEBEX.ServerCluster.Object ;
using PELDEBEX.ServerCluster.Utils ;

namespace PELDEBEX.Client.Import.Main.GUI
{
    /// <summary>
    /// Summary description for CtrlTaskImportOptions.
    /// </summary>
    public class ctrlTaskImportOptions : ctrlBaseOptionsControl
    {
        protected DevExpress.XtraEditors.LabelControl m_lblAlreadyExists;
        protected DevExpress.XtraEditors.RadioGroup m_rdoAlreadyExists;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ctrlTaskImportOptions()
        {
            //
            // Required for Windows Form Designer support
            //
            ConstructorProlog();
            // InitializeComponent must come before LanguageLoad, which sets text on the controls
            // it creates.
            InitializeComponent();
            LanguageLoad();
            // Subscribing keeps the captions in step with later language switches; Dispose removes
            // this handler again.
            LanguageService.LanguageChanged += new LanguageChangedDlg(LanguageService_LanguageChanged);
        }

        public override void LoadOptions(ImportParam importParam)
        {
            m_importParam = importParam;
            // Maps the ImportOption integer to a radio index: 1 gives 0, 2 gives 1, and any other
            // value passes through unchanged as the index.
            int iIndex = (int)m_importParam.ImportOption;
            if (iIndex == 1)
            {
                iIndex = 0;
            }
            else if (iIndex == 2)
            {
                iIndex = 1;
            }
            m_rdoAlreadyExists.SelectedIndex = iIndex;
        }

        public override ImportParam GetOptions()
        {
            // Index 0 gives Update and every other index gives Keep. Only ImportOption is changed;
            // all other ImportParam fields keep what LoadOptions received.
            int iIndex = m_rdoAlreadyExists.SelectedIndex;
            if (iIndex == 0)
            {
                m_importParam.ImportOption = ContactImportOption.Update;
            }
            else
            {
                m_importParam.ImportOption = ContactImportOption.Keep;
            }
            return m_importParam;
        }

        private void LanguageService_LanguageChanged(object sender, string languageCode)
        {
            // The event may arrive off the UI thread, so BeginInvoke queues LanguageLoad there
            // without blocking the sender.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(LanguageLoad));
            }
            else
            {
                LanguageLoad();
            }
        }
        /// <summary>
        /// 实现语言包的自动加载
        /// </summary>
        private void LanguageLoad()
        {
            // Reuses the project-wizard resource keys and fills in the plural task name, so the
            // same texts read in terms of tasks.
            m_lblAlreadyExists.Text
                = LanguageService.GetString("IDS_CTUI_IMPORTWIZARD_OPTION_ALREADYEXIST", ItemName.TaskPlural.ToLower(), LanguageService.ProductName);

            // Items are cleared before being re-added so each language reload leaves exactly two
            // choices.
            m_rdoAlreadyExists.Properties.Items.Clear();
            m_rdoAlreadyExists.Properties.Items.AddRange(
                new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
                    new DevExpress.XtraEditors.Controls.RadioGroupItem( 1, 
                        LanguageService.GetString("IDS_CTUI_IMPORTWIZARD_OPTION_PROJECTALREADYEXIST_UPDATE", ItemName.TaskPlural.ToLower()) ),
                    new DevExpress.XtraEditors.Controls.RadioGroupItem( 2, 
                        LanguageService.GetString("IDS_CTUI_IMPORTWIZARD_OPTION_PROJECTALREADYEXIST_SKIP", ItemName.TaskPlural.ToLower()) )
            } );
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the handler added in the constructor. Equal delegates over the same
                // method and target match, so a fresh delegate works here.
                LanguageService.LanguageChanged -= new LanguageChangedDlg(LanguageService_LanguageChanged);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_lblAlreadyExists = new DevExpress.XtraEditors.LabelControl();
            this.m_rdoAlreadyExists = new DevExpress.XtraEditors.RadioGroup();
            ((System.ComponentModel.ISupportInitialize)(this.m_rdoAlreadyExists.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // m_lblAlreadyExists
            // 
            this.m_lblAlreadyExists.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.m_lblAlreadyExists.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.m_lblAlreadyExists.Location = new System.Drawing.Point(16, 18);
            this.m_lblAlreadyExists.Name = "m_lblAlreadyExists";
            this.m_lblAlreadyExists.Size = new System.Drawing.Size(315, 13);
            this.m_lblAlreadyExists.TabIndex = 61;
            this.m_lblAlreadyExists.Text = "If  already existing filtered tasks:";
            // 
            // m_rdoAlreadyExists
            // 
            this.m_rdoAlreadyExists.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.m_rdoAlreadyExists.Location = new System.Drawing.Point(16, 37);
            this.m_rdoAlreadyExists.Name = "m_rdoAlreadyExists";
            this.m_rdoAlreadyExists.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.m_rdoAlreadyExists.Properties.Appearance.Options.UseBackColor = true;
            this.m_rdoAlreadyExists.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_rdoAlreadyExists.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(1, "Update every task regardless of duplicates"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(2, "Update every task except task duplicates")});
            this.m_rdoAlreadyExists.Size = new System.Drawing.Size(425, 57);
            this.m_rdoAlreadyExists.TabIndex = 60;
            // 
            // CtrlTaskImportOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_lblAlreadyExists);
            this.Controls.Add(this.m_rdoAlreadyExists);
            this.Name = "CtrlTaskImportOptions";
            this.Size = new System.Drawing.Size(472, 105);
            ((System.ComponentModel.ISupportInitialize)(this.m_rdoAlreadyExists.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
