/*
 * Shows the import options for project plans and moves them between an ImportParam and the
 * controls. LoadOptions stores the given ImportParam and copies its values into the radio group
 * and check boxes. GetOptions writes the controls back into that same object and returns it, so
 * LoadOptions must run before GetOptions. All captions come from LanguageService: LanguageLoad
 * runs once in the constructor and again on each LanguageChanged event until Dispose unsubscribes.
 * The share-categories option is shown only when the logged-in user may insert a project item they
 * own.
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
using PELDEBEX.Client.Access.Cache.Shared;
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
    /// Summary description for CtrlProjectImportOptions.
    /// </summary>
    public class CtrlProjectImportOptions : ctrlBaseOptionsControl
    {
        /// <summary>
        /// This label and m_chkShareCategories are hidden together by LoadOptions when the user
        /// lacks the insert right.
        /// </summary>
        protected DevExpress.XtraEditors.LabelControl m_lblShareCategories;
        protected DevExpress.XtraEditors.CheckEdit m_chkShareCategories;
        protected DevExpress.XtraEditors.LabelControl m_lblAlreadyExists;
        protected DevExpress.XtraEditors.RadioGroup m_rdoAlreadyExists;
        protected DevExpress.XtraEditors.LabelControl m_lblPermissions;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// These three boxes map one to one onto AllowEditStatus, AllowEditPercentComplete and
        /// AllowEditAll of the ImportParam.
        /// </summary>
        private DevExpress.XtraEditors.CheckEdit m_chkEditStatus;
        private DevExpress.XtraEditors.CheckEdit m_chkEditAll;
        private DevExpress.XtraEditors.CheckEdit m_chkEditComplete;
        private Label label1;
        private DevExpress.XtraEditors.GroupControl m_grpItemPanel;
        /// <summary>
        /// Each child must be a CheckEdit whose Tag is an ItemPanel flag, because LoadOptions,
        /// GetOptions and LanguageLoad all cast every child that way and would throw on any other
        /// control.
        /// </summary>
        private System.Windows.Forms.FlowLayoutPanel flpItemPanel;

        public CtrlProjectImportOptions()
        {
            ConstructorProlog();

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Must follow InitializeComponent, since LanguageLoad writes to the controls created
            // there.
            LanguageLoad();
            LanguageService.LanguageChanged += new LanguageChangedDlg(LanguageService_LanguageChanged);

        }

        public override void LoadOptions(ImportParam importParam)
        {
            m_importParam = importParam;

            // The ImportOption integer becomes a radio index: 1 selects the first item (index 0),
            // 2 selects the second (index 1), and any other value is used as the index unchanged.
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
            m_chkEditStatus.Checked = m_importParam.AllowEditStatus;
            m_chkEditComplete.Checked = m_importParam.AllowEditPercentComplete;
            m_chkEditAll.Checked = m_importParam.AllowEditAll;
            foreach (CheckEdit chk in flpItemPanel.Controls)
            {
                // A box is checked when its flag bit is set in AllowItemPanels. For example, if
                // AllowItemPanels holds flags A and B, only the boxes tagged A or B are checked.
                chk.Checked = ((ItemPanel)chk.Tag & m_importParam.AllowItemPanels) == 0 ? false : true;
            }
            // The permission test uses a throwaway ProjectItem owned by the current login, so it
            // asks whether this user may insert their own project item.
            if (PermissionDB.IsAuthorized(new ProjectItem() { OwnerId = Global.Global.LoginUserId }, AccessRight.Insert))
            {
                m_chkShareCategories.Checked = m_importParam.ShareCategories;
            }
            else
            {
                m_lblShareCategories.Visible = false;
                m_chkShareCategories.Checked = false;
                m_chkShareCategories.Visible = false;

                // Clearing the stored value keeps the parameter consistent with the hidden box.
                // Because the box stays unchecked, GetOptions will also write false.
                m_importParam.ShareCategories = false;
            }
        }

        public override ImportParam GetOptions()
        {
            m_importParam.ShareCategories = m_chkShareCategories.Checked;

            int iIndex = m_rdoAlreadyExists.SelectedIndex;
            // Reads the index, not the item values 1 and 2. Index 0 gives Update, and any other
            // index gives Keep.
            if (iIndex == 0)
            {
                m_importParam.ImportOption = ContactImportOption.Update;
            }
            else
            {
                m_importParam.ImportOption = ContactImportOption.Keep;
            }
            m_importParam.AllowEditStatus = m_chkEditStatus.Checked;
            m_importParam.AllowEditPercentComplete = m_chkEditComplete.Checked;
            m_importParam.AllowEditAll = m_chkEditAll.Checked;
            // Clearing the mask first means an unchecked box removes a flag that LoadOptions had
            // set. Without it, the OR below could only add flags.
            m_importParam.AllowItemPanels = 0;
            foreach (CheckEdit chk in flpItemPanel.Controls)
            {
                if (chk.Checked)
                {
                    m_importParam.AllowItemPanels |= (ItemPanel)chk.Tag;
                }
            }

            return m_importParam;
        }

        private void LanguageService_LanguageChanged(object sender, string languageCode)
        {
            // LanguageChanged may be raised on another thread, so the reload is posted to the UI
            // thread instead of touching the controls directly.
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
            m_lblShareCategories.Text
                = LanguageService.GetString("IDS_CTRLPROJECT_IMPORT_SHARE_SCHEDULE", EntityName.CategoryPlural.ToLower());

            m_chkShareCategories.Properties.Caption
                = LanguageService.GetString("IDS_CTRLPROJECT_IMPORT_SHARE_SCHEDULE_SITUATION", EntityName.CategoryPlural.ToLower(), LanguageService.ProductName);

            m_lblAlreadyExists.Text
                = LanguageService.GetString("IDS_CTUI_IMPORTWIZARD_OPTION_ALREADYEXIST", EntityName.ProjectPlural.ToLower(), LanguageService.ProductName);

            // Clearing first lets this run repeatedly without duplicating the two radio items.
            m_rdoAlreadyExists.Properties.Items.Clear();
            m_rdoAlreadyExists.Properties.Items.AddRange(
                new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
                    new DevExpress.XtraEditors.Controls.RadioGroupItem( 1, 
                        LanguageService.GetString("IDS_CTUI_IMPORTWIZARD_OPTION_PROJECTALREADYEXIST_UPDATE", EntityName.ProjectPlural.ToLower()) ),
                    new DevExpress.XtraEditors.Controls.RadioGroupItem( 2, 
                        LanguageService.GetString("IDS_CTUI_IMPORTWIZARD_OPTION_PROJECTALREADYEXIST_SKIP", EntityName.ProjectPlural.ToLower()) )
            } );

            m_lblPermissions.Text = LanguageService.GetString("IDS_IMPORT_OPTION_PERMISSIONS", LanguageService.GetString("IDS_COMMON_PERMISSION").ToLower());

            // Items permission
            m_chkEditStatus.Text = LanguageService.GetString("IDS_IMPORT_OPTION_STATUS");
            m_chkEditComplete.Text = LanguageService.GetString("IDS_IMPORT_OPTION_PERCENTCOMPLETE");
            m_chkEditAll.Text = LanguageService.GetString("IDS_IMPORT_OPTION_ALLINFORMATION");

            // ItemPanel permission
            label1.Text = LanguageService.GetString("IDS_IMPORT_OPTION_EDITTABLEINFORMATION");
            foreach (CheckEdit chk in flpItemPanel.Controls)
            {
                // The resource key is built from the flag's enum name, so a flag named X reads
                // IDS_ITEMPANEL_X.
                chk.Text = LanguageService.GetString($"IDS_ITEMPANEL_{((ItemPanel)chk.Tag).ToString()}");
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A new delegate over the same method compares equal to the subscribed one, so
                // this removes it. Otherwise the event would still reach this control after
                // disposal.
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
            this.m_lblShareCategories = new DevExpress.XtraEditors.LabelControl();
            this.m_chkShareCategories = new DevExpress.XtraEditors.CheckEdit();
            this.m_lblAlreadyExists = new DevExpress.XtraEditors.LabelControl();
            this.m_rdoAlreadyExists = new DevExpress.XtraEditors.RadioGroup();
            this.m_lblPermissions = new DevExpress.XtraEditors.LabelControl();
            this.m_chkEditStatus = new DevExpress.XtraEditors.CheckEdit();
            this.m_chkEditAll = new DevExpress.XtraEditors.CheckEdit();
            this.m_chkEditComplete = new DevExpress.XtraEditors.CheckEdit();
            this.label1 = new Label();
            this.m_grpItemPanel = new DevExpress.XtraEditors.GroupControl();
            this.flpItemPanel = new FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.m_chkShareCategories.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_rdoAlreadyExists.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chkEditStatus.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chkEditAll.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chkEditComplete.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_grpItemPanel)).BeginInit();
            m_grpItemPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_lblShareCategories
            // 
            this.m_lblShareCategories.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.m_lblShareCategories.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_lblShareCategories.Appearance.Options.UseFont = true;
            this.m_lblShareCategories.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.m_lblShareCategories.Location = new System.Drawing.Point(19, 323);
            this.m_lblShareCategories.Name = "m_lblShareCategories";
            this.m_lblShareCategories.Size = new System.Drawing.Size(170, 13);
            this.m_lblShareCategories.TabIndex = 62;
            this.m_lblShareCategories.Text = "Category permissions when imported";
            // 
            // m_chkShareCategories
            // 
            this.m_chkShareCategories.Location = new System.Drawing.Point(22, 346);
            this.m_chkShareCategories.Name = "m_chkShareCategories";
            this.m_chkShareCategories.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_chkShareCategories.Properties.Appearance.Options.UseFont = true;
            this.m_chkShareCategories.Properties.Caption = "Keep schedule's categories same as schedule in Project plan (disable Category hie" +
                "rarchy editing for imported schedule)";
            this.m_chkShareCategories.Size = new System.Drawing.Size(446, 20);
            this.m_chkShareCategories.TabIndex = 61;
            // 
            // m_lblAlreadyExists
            // 
            this.m_lblAlreadyExists.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.m_lblAlreadyExists.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_lblAlreadyExists.Appearance.Options.UseFont = true;
            this.m_lblAlreadyExists.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.m_lblAlreadyExists.Location = new System.Drawing.Point(16, 18);
            this.m_lblAlreadyExists.Name = "m_lblAlreadyExists";
            this.m_lblAlreadyExists.Size = new System.Drawing.Size(315, 13);
            this.m_lblAlreadyExists.TabIndex = 59;
            this.m_lblAlreadyExists.Text = "If already existing project plans:";
            // 
            // m_rdoAlreadyExists
            // 
            this.m_rdoAlreadyExists.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.m_rdoAlreadyExists.Location = new System.Drawing.Point(16, 34);
            this.m_rdoAlreadyExists.Name = "m_rdoAlreadyExists";
            this.m_rdoAlreadyExists.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.m_rdoAlreadyExists.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_rdoAlreadyExists.Properties.Appearance.Options.UseBackColor = true;
            this.m_rdoAlreadyExists.Properties.Appearance.Options.UseFont = true;
            this.m_rdoAlreadyExists.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_rdoAlreadyExists.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(1, "Update every contact regardless of duplicates"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(2, "Update every contact except contact duplicates")});
            this.m_rdoAlreadyExists.Size = new System.Drawing.Size(519, 57);
            this.m_rdoAlreadyExists.TabIndex = 57;
            // 
            // m_lblPermissions
            // 
            this.m_lblPermissions.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.m_lblPermissions.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_lblPermissions.Appearance.Options.UseFont = true;
            this.m_lblPermissions.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.m_lblPermissions.Location = new System.Drawing.Point(16, 97);
            this.m_lblPermissions.Name = "m_lblPermissions";
            this.m_lblPermissions.Size = new System.Drawing.Size(325, 13);
            this.m_lblPermissions.TabIndex = 74;
            this.m_lblPermissions.Text = "Item permissions:";
            // 
            // m_chkEditStatus
            // 
            this.m_chkEditStatus.Location = new System.Drawing.Point(18, 120);
            this.m_chkEditStatus.Name = "m_chkEditStatus";
            this.m_chkEditStatus.Properties.AutoWidth = true;
            this.m_chkEditStatus.Properties.Caption = "Status";
            this.m_chkEditStatus.Size = new System.Drawing.Size(180, 20);
            this.m_chkEditStatus.TabIndex = 75;
            // 
            // m_chkEditAll
            // 
            this.m_chkEditAll.Location = new System.Drawing.Point(18, 170);
            this.m_chkEditAll.Name = "m_chkEditAll";
            this.m_chkEditAll.Properties.Caption = "All information";
            this.m_chkEditAll.Size = new System.Drawing.Size(517, 20);
            this.m_chkEditAll.TabIndex = 77;
            // 
            // m_chkEditComplete
            // 
            this.m_chkEditComplete.Location = new System.Drawing.Point(18, 145);
            this.m_chkEditComplete.Name = "m_chkEditComplete";
            this.m_chkEditComplete.Properties.AutoWidth = true;
            this.m_chkEditComplete.Properties.Caption = "Percent complete";
            this.m_chkEditComplete.Size = new System.Drawing.Size(233, 20);
            this.m_chkEditComplete.TabIndex = 76;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 210);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(265, 13);
            this.label1.TabIndex = 78;
            this.label1.Text = "Show and edit the following item sub-information:";
            // 
            // m_grpItemPanel
            // 
            this.m_grpItemPanel.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_grpItemPanel.Controls.Add(this.flpItemPanel);
            this.m_grpItemPanel.Location = new System.Drawing.Point(16, 235);
            this.m_grpItemPanel.Name = "m_grpItemPanel";
            this.m_grpItemPanel.ShowCaption = false;
            this.m_grpItemPanel.Size = new System.Drawing.Size(519, 67);
            this.m_grpItemPanel.TabIndex = 79;
            //
            // flpItemPanel
            //
            this.flpItemPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpItemPanel.Location = new System.Drawing.Point(2, 2);
            this.flpItemPanel.Name = "flpItemPanel";
            flpItemPanel.Size = new System.Drawing.Size(515, 63);
            flpItemPanel.TabIndex = 0;
            // 
            // CtrlProjectImportOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_grpItemPanel);
            this.Controls.Add(this.m_chkEditStatus);
            this.Controls.Add(this.m_chkEditAll);
            this.Controls.Add(this.m_chkEditComplete);
            this.Controls.Add(this.m_lblPermissions);
            this.Controls.Add(this.m_lblShareCategories);
            this.Controls.Add(this.m_chkShareCategories);
            this.Controls.Add(this.m_lblAlreadyExists);
            this.Controls.Add(this.m_rdoAlreadyExists);
            this.Name = "CtrlProjectImportOptions";
            this.Size = new System.Drawing.Size(569, 382);
            ((System.ComponentModel.ISupportInitialize)(this.m_chkShareCategories.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_rdoAlreadyExists.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chkEditStatus.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chkEditAll.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chkEditComplete.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_grpItemPanel)).EndInit();
            m_grpItemPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
