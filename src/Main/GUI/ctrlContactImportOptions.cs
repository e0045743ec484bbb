/*
 * Lets the user edit the contact import settings held in an ImportParam. LoadOptions keeps the
 * parameter object and copies its settings into the check boxes and radio groups: duplicate
 * handling, category sharing, conflict handling and category link targets. GetOptions writes the
 * control states back into that same object and returns it, so LoadOptions has to run first.
 * InitOptionsUI sets all localized text when the control is built and again whenever
 * LanguageService raises LanguageChanged. If a parameter is already held, it then runs GetOptions
 * followed by LoadOptions, which also applies the category permission check again.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Config;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.Client.Access.Cache.Shared;

namespace PELDEBEX.Client.Import.Main.GUI
{
    /// <summary>
    /// This is the control that's used within the import options dialog to allow the user
    /// to choose Ctct-specific import options.
    /// </summary>
    public class ctrlContactImportOptions : ctrlBaseOptionsControl
    {
        #region Member Variables

        /// <summary>
        /// Created by InitializeComponent and disposed in Dispose together with everything else it
        /// holds.
        /// </summary>
        private IContainer components;
        protected DevExpress.XtraEditors.LabelControl m_lblAllowDuplicate;
        protected DevExpress.XtraEditors.CheckEdit m_chkAllowDuplicateContact;
        protected DevExpress.XtraEditors.LabelControl m_lblAlreadyExists;
        protected DevExpress.XtraEditors.RadioGroup m_rdoAlreadyExists;
        protected DevExpress.XtraEditors.CheckEdit m_chkShareCategories;
        protected DevExpress.XtraEditors.LabelControl m_lblShareCategories;
        protected DevExpress.XtraEditors.LabelControl m_lblLinkOptions;
        protected DevExpress.XtraEditors.RadioGroup m_rdoLinkOptions;
        /// <summary>
        /// The label m_lblAllowDuplicate serves both this check box and m_chkAllowDuplicateContact.
        /// </summary>
        protected DevExpress.XtraEditors.CheckEdit m_chkAllowDuplicateCompany;

        #endregion

        #region Construction and Finalization

        /// <summary>
        /// Creates a new instance of type ctrlContactImportOptions.
        /// </summary>
        public ctrlContactImportOptions()
        {
            // Must come before InitOptionsUI, which writes text and radio items into the controls
            // created here.
            InitializeComponent();
            
            // If no parameter has been loaded yet, InitOptionsUI skips its reload step and only
            // sets text.
            InitOptionsUI();
           
            // Dispose removes this handler again; until then the event holds a reference to this
            // control.
            LanguageService.LanguageChanged += new LanguageChangedDlg(LanguageService_LanguageChanged);
        }

        #region IDispose members

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        /// <param name="disposing">True if the resources are being explicitely
        /// disposed and False if they are being disposed by the finalizer thread.</param>
        protected override void Dispose(bool disposing)
        {
	        // Only an explicit Dispose removes the language handler and disposes components; the
	        // finalizer path leaves managed objects alone.
	        if(disposing)
	        {
                // A new delegate instance still removes the handler, because delegates compare
                // equal by target and method.
                LanguageService.LanguageChanged -= new LanguageChangedDlg(LanguageService_LanguageChanged);
		        if(components != null)
		        {
			        components.Dispose();
		        }
	        }
        	
	        base.Dispose(disposing);
        }

        #endregion
        #endregion

        #region Public Methods

        /// <summary>
        /// Loads the dialog controls based on information provided in the given
        /// parameter.
        /// </summary>
        /// <param name="importParam">Must not be null.</param>
        public override void LoadOptions(ImportParam importParam) 
        {
            m_importParam = importParam;

            // Each control starts out holding the parameter's current value.
            m_chkAllowDuplicateContact.Checked = m_importParam.AllowDuplicateContact;
            m_chkAllowDuplicateCompany.Checked = m_importParam.AllowDuplicateCompany;
            m_chkShareCategories.Checked = m_importParam.ShareCategories;
            // The enum value is used directly as a position. This round-trips only while Merge,
            // Update and Keep equal 0, 1 and 2, the positions GetOptions maps back.
            m_rdoAlreadyExists.SelectedIndex = (int) m_importParam.ImportOption;

            // Link options are matched by position, not by the item values 3, 1 and 2. Any value
            // other than Both or Contact selects the third item (companies).
            if (m_importParam.LinkOption == ContactLinkOption.Both)
            {
                m_rdoLinkOptions.SelectedIndex = 0;
            } 
            else if (m_importParam.LinkOption == ContactLinkOption.Contact)
            {
                m_rdoLinkOptions.SelectedIndex = 1;
            }
            else
            {
                m_rdoLinkOptions.SelectedIndex = 2;
            }

            // If the user doesn't have the 'change category' permission, don't give
            // him the option of sharing the category.
            if (PermissionDB.IsAuthorized(new ContactItem
                {
                    OwnerId = Global.Global.LoginUserId
                }, AccessRight.ChangeCategories))
            {
                // Repeats the assignment already made a few lines up, so a permitted user keeps
                // the loaded value.
                m_chkShareCategories.Checked = m_importParam.ShareCategories;
            }
            else
            {
                // The flag is cleared on both the check box and the parameter. A caller that reads
                // the parameter without calling GetOptions then also sees false.
                m_lblShareCategories.Visible = false;
                m_chkShareCategories.Checked = false;
                m_chkShareCategories.Visible = false;
                m_importParam.ShareCategories = false;        
            }
        }

        /// <summary>
        /// Returns an instance of the import options based on the dialog controls.
        /// </summary>
        /// <returns></returns>
        public override ImportParam GetOptions() 
        {
            // Writes into the object kept by LoadOptions; calling this before LoadOptions has no
            // parameter to write to.
            m_importParam.AllowDuplicateContact = m_chkAllowDuplicateContact.Checked;
            m_importParam.AllowDuplicateCompany = m_chkAllowDuplicateCompany.Checked;
            m_importParam.ShareCategories = m_chkShareCategories.Checked;

            // If the selected index is outside 0 to 2 (for example -1 with nothing selected),
            // ImportOption keeps its previous value.
            if (m_rdoAlreadyExists.SelectedIndex == 0)
            {
                m_importParam.ImportOption = ContactImportOption.Merge;
            } 
            else if (m_rdoAlreadyExists.SelectedIndex == 1)
            {
                m_importParam.ImportOption = ContactImportOption.Update;
            }

            // This is a separate if rather than an else-if. It behaves the same, because only one
            // index can be selected at a time.
            if (m_rdoAlreadyExists.SelectedIndex == 2)
            {
                m_importParam.ImportOption = ContactImportOption.Keep;
            }

            // The same position mapping as LoadOptions: 0 is Both, 1 is Contact, 2 is Company. Any
            // other index leaves LinkOption unchanged.
            if (m_rdoLinkOptions.SelectedIndex == 0)
            {
                m_importParam.LinkOption = ContactLinkOption.Both;
            } 
            else if (m_rdoLinkOptions.SelectedIndex == 1)
            {
                m_importParam.LinkOption = ContactLinkOption.Contact;
            }

            if (m_rdoLinkOptions.SelectedIndex == 2)
            {
                m_importParam.LinkOption = ContactLinkOption.Company;
            }

            return m_importParam;
        }

        #endregion

        #region Private Methods

        #region Event Handlers
        /// <summary>
        /// Notification received when the language changed.
        /// </summary>
        /// <param name="languageCode"></param>
        private void LanguageService_LanguageChanged(System.Object sender, string languageCode)
        {
            // Marshal to the UI thread if needed.
            if (InvokeRequired)
            {
                // BeginInvoke queues the rebuild on the UI thread and returns immediately, so the
                // text may change after this handler has finished.
                BeginInvoke(new Action(InitOptionsUI));
            }
            else
            {
                InitOptionsUI();
            }
        }
        #endregion

        /// <summary>
        /// Initializes the dialog based on the current localization properties.
        /// </summary>
        private void InitOptionsUI() 
        {
            // Entity names are lower-cased before they are inserted into the localized format
            // strings.
            m_lblAlreadyExists.Text = LanguageService.GetString
                (LanguageResourceConstants.IMPORT_EXPORT_DIALOG_OPTIONS_CONTACTLABEL,
                EntityName.ContactPlural.ToLower(), LanguageService.ProductName);

            // Clearing first keeps repeated language changes from stacking duplicate radio items.
            m_rdoAlreadyExists.Properties.Items.Clear();
            // The item order must stay Merge, Overwrite, Keep, because LoadOptions and GetOptions
            // work by position.
            m_rdoAlreadyExists.Properties.Items.AddRange(new RadioGroupItem[]
            {
                new RadioGroupItem(0, LanguageService.GetString
                (LanguageResourceConstants.IMPORT_GENERAL_OPTIONS_RADIO_MERGE_TITLE,
                EntityName.ContactPlural.ToLower())),
                new RadioGroupItem(1, LanguageService.GetString
                (LanguageResourceConstants.IMPORT_GENERAL_OPTIONS_RADIO_OVERWRITE_TITLE,
                EntityName.ContactPlural.ToLower())),
                new RadioGroupItem(2, LanguageService.GetString
                (LanguageResourceConstants.IMPORT_GENERAL_OPTIONS_RADIO_KEEP_TITLE,
                EntityName.ContactPlural.ToLower()))
            });

            m_lblAllowDuplicate.Text = LanguageService.GetString
                (LanguageResourceConstants.IMPORT_EXPORT_DIALOG_OPTIONS_PROMPT,
                EntityName.ContactPlural.ToLower());
            m_chkAllowDuplicateContact.Properties.Caption = LanguageService.GetString
                (LanguageResourceConstants.IMPORT_EXPORT_DIALOG_OPTIONS_CHECK,
                EntityName.ContactPlural.ToLower());
            // Uses the same resource string as the contact check box, with the company plural
            // inserted instead.
            m_chkAllowDuplicateCompany.Properties.Caption = LanguageService.GetString
                (LanguageResourceConstants.IMPORT_EXPORT_DIALOG_OPTIONS_CHECK,
                EntityName.CompanyPlural.ToLower());

            m_lblShareCategories.Text = LanguageService.GetString
                (LanguageResourceConstants.IMPORT_EXPORT_DIALOG_OPTIONS_SHARECAT_PROMPT,
                EntityName.CategoryPlural.ToLower());
            m_chkShareCategories.Properties.Caption = LanguageService.GetString
                (LanguageResourceConstants.IMPORT_EXPORT_DIALOG_OPTIONS_SHARECAT_CHECK,
                EntityName.CategoryPlural.ToLower(), LanguageService.ProductName);

            // Only the category plural is passed here; the contact and company names appear in the
            // radio items below.
            m_lblLinkOptions.Text = LanguageService.GetString
                (LanguageResourceConstants.IMPORT_EXPORT_DIALOG_OPTIONS_LINKOPTIONS_PROMPT,
                EntityName.CategoryPlural.ToLower());
           
            // Same clear-then-add pattern as above. The item values 3, 1 and 2 match the
            // designer's, but the selection code only uses positions 0 to 2.
            m_rdoLinkOptions.Properties.Items.Clear();
            m_rdoLinkOptions.Properties.Items.AddRange(new RadioGroupItem[]
            {
                new RadioGroupItem(3, LanguageService.GetString
                (LanguageResourceConstants.LINKOPTIONS_BOTH,
                EntityName.CategoryPlural.ToLower(),
                EntityName.ContactPlural.ToLower(),
                EntityName.CompanyPlural.ToLower())),
                new RadioGroupItem(1, LanguageService.GetString
                (LanguageResourceConstants.LINK_CATEGORY_WITH,
                EntityName.CategoryPlural.ToLower(),
                EntityName.ContactPlural.ToLower())),
                new RadioGroupItem(2, LanguageService.GetString
                (LanguageResourceConstants.LINK_CATEGORY_WITH,
                EntityName.CategoryPlural.ToLower(),
                EntityName.CompanyPlural.ToLower()))
            });

            // Skipped while no parameter is loaded, for example during construction.
            if (m_importParam != null)
            {
                // GetOptions first captures the current control states into the parameter.
                // LoadOptions then pushes them back into the rebuilt controls and checks the
                // ChangeCategories permission again.
                LoadOptions(GetOptions());
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() 
        {
            this.m_lblAllowDuplicate = new LabelControl();
            this.m_chkAllowDuplicateContact = new CheckEdit();
            this.m_lblAlreadyExists = new LabelControl();
            this.m_rdoAlreadyExists = new RadioGroup();
            this.m_chkShareCategories = new CheckEdit();
            this.m_lblShareCategories = new LabelControl();
            this.m_lblLinkOptions = new LabelControl();
            this.m_rdoLinkOptions = new RadioGroup();
            this.m_chkAllowDuplicateCompany = new CheckEdit();
            
            ((System.ComponentModel.ISupportInitialize)(this.m_chkAllowDuplicateContact.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_rdoAlreadyExists.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chkShareCategories.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_rdoLinkOptions.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chkAllowDuplicateCompany.Properties)).BeginInit();
            
            this.SuspendLayout();
            
            // 
            // m_lblAllowDuplicate
            // 
            this.m_lblAllowDuplicate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_lblAllowDuplicate.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.m_lblAllowDuplicate.Location = new System.Drawing.Point(16, 128);
            this.m_lblAllowDuplicate.Name = "m_lblAllowDuplicate";
            this.m_lblAllowDuplicate.Size = new System.Drawing.Size(214, 13);
            this.m_lblAllowDuplicate.TabIndex = 54;
            this.m_lblAllowDuplicate.Text = "Allow duplicate contacts:";
            // 
            // m_chkAllowDuplicateContact
            // 
            this.m_chkAllowDuplicateContact.Location = new System.Drawing.Point(18, 148);
            this.m_chkAllowDuplicateContact.Name = "m_chkAllowDuplicateContact";
            this.m_chkAllowDuplicateContact.Properties.Caption = "When an existing contact conflicts";
            this.m_chkAllowDuplicateContact.Size = new System.Drawing.Size(263, 20);
            this.m_chkAllowDuplicateContact.TabIndex = 52;
            // 
            // m_lblAlreadyExists
            // 
            this.m_lblAlreadyExists.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_lblAlreadyExists.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.m_lblAlreadyExists.Location = new System.Drawing.Point(16, 18);
            this.m_lblAlreadyExists.Name = "m_lblAlreadyExists";
            this.m_lblAlreadyExists.Size = new System.Drawing.Size(317, 13);
            this.m_lblAlreadyExists.TabIndex = 53;
            this.m_lblAlreadyExists.Text = "When this information contains contacts that already exist in Ctct:";
            // 
            // m_rdoAlreadyExists
            // 
            this.m_rdoAlreadyExists.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_rdoAlreadyExists.Location = new System.Drawing.Point(16, 38);
            this.m_rdoAlreadyExists.Name = "m_rdoAlreadyExists";
            this.m_rdoAlreadyExists.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.m_rdoAlreadyExists.Properties.Appearance.Options.UseBackColor = true;
            this.m_rdoAlreadyExists.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_rdoAlreadyExists.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new RadioGroupItem(0, "Merge conflicting information into a single contact"),
            new RadioGroupItem(1, "Overwrite Ctct contact with information contact being imported"),
            new RadioGroupItem(2, "Keep Ctct contact and do not import information contact")});
            this.m_rdoAlreadyExists.Size = new System.Drawing.Size(440, 84);
            this.m_rdoAlreadyExists.TabIndex = 51;
            // 
            // m_chkShareCategories
            // 
            this.m_chkShareCategories.Location = new System.Drawing.Point(18, 230);
            this.m_chkShareCategories.Name = "m_chkShareCategories";
            this.m_chkShareCategories.Properties.Caption = "Share categories with other database users";
            this.m_chkShareCategories.Size = new System.Drawing.Size(436, 20);
            this.m_chkShareCategories.TabIndex = 55;
            // 
            // m_lblShareCategories
            // 
            this.m_lblShareCategories.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_lblShareCategories.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.m_lblShareCategories.Location = new System.Drawing.Point(16, 210);
            this.m_lblShareCategories.Name = "m_lblShareCategories";
            this.m_lblShareCategories.Size = new System.Drawing.Size(170, 13);
            this.m_lblShareCategories.TabIndex = 56;
            this.m_lblShareCategories.Text = "If new categories are imported:";
            // 
            // m_lblLinkOptions
            // 
            this.m_lblLinkOptions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_lblLinkOptions.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.m_lblLinkOptions.Location = new System.Drawing.Point(16, 264);
            this.m_lblLinkOptions.Name = "m_lblLinkOptions";
            this.m_lblLinkOptions.Size = new System.Drawing.Size(235, 13);
            this.m_lblLinkOptions.TabIndex = 59;
            this.m_lblLinkOptions.Text = "When importing category links with contacts:";
            // 
            // m_rdoLinkOptions
            // 
            this.m_rdoLinkOptions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_rdoLinkOptions.Location = new System.Drawing.Point(16, 284);
            this.m_rdoLinkOptions.Name = "m_rdoLinkOptions";
            this.m_rdoLinkOptions.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.m_rdoLinkOptions.Properties.Appearance.Options.UseBackColor = true;
            this.m_rdoLinkOptions.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_rdoLinkOptions.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new RadioGroupItem(3, "Link to both contacts and companies"),
            new RadioGroupItem(1, "Link to contacts only"),
            new RadioGroupItem(2, "Link to companies only")});
            this.m_rdoLinkOptions.Size = new System.Drawing.Size(440, 80);
            this.m_rdoLinkOptions.TabIndex = 58;
            //
            // m_allowDuplicateCompanyCheckBox
            //
            this.m_chkAllowDuplicateCompany.Location = new System.Drawing.Point(18, 173);
            this.m_chkAllowDuplicateCompany.Name = "m_allowDuplicateCompanyCheckBox";
            this.m_chkAllowDuplicateCompany.Properties.Caption = "When an existing company conflicts";
            this.m_chkAllowDuplicateCompany.Size = new System.Drawing.Size(263, 20);
            this.m_chkAllowDuplicateCompany.TabIndex = 60;

            // 
            // ctrlContactImportOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_chkAllowDuplicateCompany);
            this.Controls.Add(this.m_lblLinkOptions);
            this.Controls.Add(this.m_rdoLinkOptions);
            this.Controls.Add(this.m_lblShareCategories);
            this.Controls.Add(this.m_chkShareCategories);
            this.Controls.Add(this.m_lblAllowDuplicate);
            this.Controls.Add(this.m_chkAllowDuplicateContact);
            this.Controls.Add(this.m_lblAlreadyExists);
            this.Controls.Add(this.m_rdoAlreadyExists);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "ctrlContactImportOptions";
            this.Size = new System.Drawing.Size(472, 377);
            ((System.ComponentModel.ISupportInitialize)(this.m_chkAllowDuplicateContact.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_rdoAlreadyExists.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chkShareCategories.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_rdoLinkOptions.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_chkAllowDuplicateCompany.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
            
        }
        #endregion
    }
}
