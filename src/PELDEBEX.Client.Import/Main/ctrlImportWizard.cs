/*
 * A user control that walks through four steps to import contacts, projects, tasks or appointments
 * from a CSV file, an Excel workbook or checked Outlook folders. Browse starts a background reader
 * whose progress and completion come back through reader_WorkerProgress and
 * reader_WorkerCompleted. On completion the resulting DataTable becomes m_importedData, an
 * importer for the selected type is created, and PopulateUI lists source columns on the left and
 * entity properties on the right. Map and Clear write column names into each Property's
 * MappedColumn and track used columns in m_mappedNodes. Import then hands the table and options to
 * the importer, whose events are marshalled back to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using log4net;
using Redemption;
using PELDEBEX.Client.Entity;
using PELDEBEX.Client.Import.Main.GUI;
using PELDEBEX.Framework;
using PELDEBEX.ServerCluster.License;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Outlook;
using PELDEBEX.Library.FormLibrary;

namespace PELDEBEX.Client.Import.Main
{
	public class ctrlImportWizard : DevExpress.XtraEditors.XtraUserControl
	{
		/// <summary>
		/// One logger per class type; the import click and the drag-start handler write caught
		/// exceptions to it.
		/// </summary>
		private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#region Members

		/// <summary>
		/// Dialog filters use the "description|pattern" form; the Excel pattern *.xls* matches both
		/// .xls and .xlsx files.
		/// </summary>
		const string ExcelExtensionFilter = "MS Excel Worksheet (*.xls*)|*.xls*";
		const string CSVExtensionFilter = "CSV File (*.csv)|*.csv";
		const string XMLExtensionFilter = "XML File (*.xml)|*.xml";
		private System.ComponentModel.IContainer components = null;
		DevExpress.XtraEditors.LabelControl m_lblEntityType;
		DevExpress.XtraEditors.LabelControl m_lblSource;
		private DevExpress.XtraEditors.GroupControl m_grpSource;
		private DevExpress.XtraEditors.RadioGroup m_rdoSource;
		private DevExpress.XtraEditors.SimpleButton m_cmdBrowse;
		private DevExpress.XtraEditors.GroupControl m_grpMappings;
		private DevExpress.XtraTreeList.Columns.TreeListColumn m_colName;
		private DevExpress.XtraTreeList.Columns.TreeListColumn m_colImportedField;
		private DevExpress.XtraEditors.SimpleButton m_cmdLoadMappings;
		private DevExpress.XtraEditors.SimpleButton m_cmdSaveMapping;
        private DevExpress.XtraEditors.SimpleButton m_cmdClearMappings;
		private DevExpress.XtraEditors.SimpleButton m_cmdAdvancedOptions;
		private DevExpress.XtraEditors.ProgressBarControl m_prgLoading;
		private System.Windows.Forms.OpenFileDialog m_openFileDialog;
		private DevExpress.XtraTreeList.Columns.TreeListColumn m_colImportedFields;
		protected DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
		protected DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox1;
		protected DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit2;
		protected DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox2;
		private DevExpress.XtraEditors.SimpleButton m_cmdMap;
		private DevExpress.XtraEditors.SimpleButton m_cmdClearMap;
		private DevExpress.XtraTreeList.TreeList m_tlstImportedFields;
		private DevExpress.XtraTreeList.TreeList m_tlstInfoFlo;
		private DevExpress.XtraEditors.SimpleButton m_cmdAddPhone;
		private DevExpress.XtraEditors.SimpleButton m_cmdAddCategory;
		private DevExpress.XtraEditors.SimpleButton m_cmdAddCompany;
		private DevExpress.XtraEditors.SimpleButton m_cmdAddEmail;
		private DevExpress.XtraEditors.SimpleButton m_cmdAddAddress;
		private DevExpress.XtraEditors.GroupControl m_grpImportOptions;
		private DevExpress.XtraEditors.GroupControl m_grpImport;
		private DevExpress.XtraEditors.SimpleButton m_cmdLog;
		private DevExpress.XtraEditors.ProgressBarControl m_progressBar;
		private DevExpress.XtraEditors.SimpleButton m_cmdImport;
		private System.Windows.Forms.SaveFileDialog m_saveFileDialog;
		private System.Windows.Forms.OpenFileDialog m_openMappingsFileDialog;
		/// <summary>
		/// The folder picker is kept between Browse clicks so its checked folders persist. It is
		/// built lazily by InitPicker and disposed when the entity type changes.
		/// </summary>
		Library.Outlook.frmRDOCheckedFolderPicker m_frmPicker = null;
		
		/// <summary>
		/// Text inserted into the step 2 caption: either the quoted file path or a comma-separated
		/// list of quoted folder names.
		/// </summary>
		string m_importSource;
		/// <summary>
		/// Each entity type has its own importer field. Only the one for the current combo index is
		/// created, by InitImporter, after data has loaded.
		/// </summary>
		EntityReflectionHelper<ImportedProject> m_projectImporter = null;
		EntityReflectionHelper<ImportedContact> m_contactImporter = null;
		EntityReflectionHelper<ImportedTask> m_taskImporter = null;
		EntityReflectionHelper<ImportedAppointment> m_calendarImporter = null;
		/// <summary>
		/// Options from the Advanced Options dialog, passed with the table to ImportData. They are
		/// reset to defaults whenever a new source starts loading or finishes loading.
		/// </summary>
		ImportParam m_importParam = null;
		/// <summary>
		/// Rows read from the chosen source. Label columns added by AddLabelColumn live here too
		/// and are marked through ExtendedProperties.
		/// </summary>
		DataTable m_importedData = null;
		/// <summary>
		/// Shown by the View Log dialog; replaced by the error list the importer reports when it
		/// finishes.
		/// </summary>
		List<string> m_errors = null;
		
		/// <summary>
		/// Set when a read is started and cleared when the reader completes. The tail of
		/// m_cmdBrowse_Click uses it to reset state only if a read actually began.
		/// </summary>
		bool m_ifReloading = false;

		/// <summary>
		/// Used as a set of source column names that are already taken, so key and value are always
		/// equal. It blocks mapping one column twice and holds the generated label columns.
		/// </summary>
		Dictionary<string, string> m_mappedNodes = null;

		/// <summary>
		/// Signature used to marshal reader progress onto the UI thread through Invoke.
		/// </summary>
		private delegate void OnProgressDlg(long current, long total, string message);
		/// <summary>
		/// These three delegates are created on the first cross-thread call and then reused.
		/// </summary>
		private OnProgressDlg m_prgDlg = null;
		private DoneDlg m_done = null;
		private ProgressDlg m_progress = null;
		private DevExpress.XtraEditors.ComboBoxEdit m_cmbImportType;
		private System.Windows.Forms.LinkLabel m_lnkHelp2;
		private System.Windows.Forms.LinkLabel m_lnkHelp1;
		private System.Windows.Forms.LinkLabel m_lnkHelp3;
		private System.Windows.Forms.LinkLabel m_lnkHelp4;
		#endregion

		#region Properties

		/// <summary>
		/// Maps combo index 0 to 3 onto the matching importer. It returns null for any other index,
		/// and also while InitImporter has not yet created the importer for the current index.
		/// Callers such as LoadMappings, GetProperties and ImportData therefore depend on data
		/// having been loaded for the current type.
		/// </summary>
		IImporter Importer
		{
			get
			{
				if (m_cmbImportType.SelectedIndex == 0)
					return m_contactImporter;
				else if (m_cmbImportType.SelectedIndex == 1)
					return m_projectImporter;
				else if (m_cmbImportType.SelectedIndex == 2)
					return m_taskImporter;
				else if (m_cmbImportType.SelectedIndex == 3)
					return m_calendarImporter;
				else
					return null;
			}
		}

		#endregion

		#region Init

		/// <summary>
		/// Order matters: InitControls sets SelectedIndex to 0 before InitEvents subscribes
		/// m_cmbImportType_SelectedIndexChanged, so that handler does not run during construction.
		/// </summary>
		public ctrlImportWizard()
		{
			InitializeComponent();
			InitControls();
			InitEvents();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-style layout with four group boxes, one per wizard step. BeginInit/EndInit and
		/// Suspend/ResumeLayout apply the property settings as one batch. Event wiring lives in
		/// InitEvents, not here.
		/// </summary>
		private void InitializeComponent()
		{
			m_cmbImportType = new DevExpress.XtraEditors.ComboBoxEdit();
			m_lblEntityType = new DevExpress.XtraEditors.LabelControl();
			m_lblSource = new DevExpress.XtraEditors.LabelControl();
			m_grpSource = new DevExpress.XtraEditors.GroupControl();
			m_prgLoading = new DevExpress.XtraEditors.ProgressBarControl();
			m_cmdBrowse = new DevExpress.XtraEditors.SimpleButton();
			m_rdoSource = new DevExpress.XtraEditors.RadioGroup();
			m_lnkHelp1 = new System.Windows.Forms.LinkLabel();
			m_grpMappings = new DevExpress.XtraEditors.GroupControl();
			m_lnkHelp2 = new System.Windows.Forms.LinkLabel();
			m_cmdAddCategory = new DevExpress.XtraEditors.SimpleButton();
			m_cmdAddCompany = new DevExpress.XtraEditors.SimpleButton();
			m_cmdAddEmail = new DevExpress.XtraEditors.SimpleButton();
			m_cmdAddAddress = new DevExpress.XtraEditors.SimpleButton();
			m_cmdAddPhone = new DevExpress.XtraEditors.SimpleButton();
			m_cmdClearMap = new DevExpress.XtraEditors.SimpleButton();
			m_cmdMap = new DevExpress.XtraEditors.SimpleButton();
			m_tlstInfoFlo = new DevExpress.XtraTreeList.TreeList();
			m_colName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			m_colImportedField = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			m_tlstImportedFields = new DevExpress.XtraTreeList.TreeList();
			m_colImportedFields = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			m_cmdLoadMappings = new DevExpress.XtraEditors.SimpleButton();
			m_cmdSaveMapping = new DevExpress.XtraEditors.SimpleButton();
			m_cmdClearMappings = new DevExpress.XtraEditors.SimpleButton();
			repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			repositoryItemImageComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
			repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			repositoryItemImageComboBox2 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
			m_cmdAdvancedOptions = new DevExpress.XtraEditors.SimpleButton();
			m_openFileDialog = new System.Windows.Forms.OpenFileDialog();
			m_grpImportOptions = new DevExpress.XtraEditors.GroupControl();
			m_lnkHelp3 = new System.Windows.Forms.LinkLabel();
			m_grpImport = new DevExpress.XtraEditors.GroupControl();
			m_cmdLog = new DevExpress.XtraEditors.SimpleButton();
			m_progressBar = new DevExpress.XtraEditors.ProgressBarControl();
			m_cmdImport = new DevExpress.XtraEditors.SimpleButton();
			m_lnkHelp4 = new System.Windows.Forms.LinkLabel();
			m_saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			m_openMappingsFileDialog = new System.Windows.Forms.OpenFileDialog();
			((System.ComponentModel.ISupportInitialize)(m_cmbImportType.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(m_grpSource)).BeginInit();
			m_grpSource.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(m_prgLoading.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(m_rdoSource.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(m_grpMappings)).BeginInit();
			m_grpMappings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(m_tlstInfoFlo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(m_tlstImportedFields)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(repositoryItemCheckEdit1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(repositoryItemImageComboBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(repositoryItemCheckEdit2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(repositoryItemImageComboBox2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(m_grpImportOptions)).BeginInit();
			m_grpImportOptions.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(m_grpImport)).BeginInit();
			m_grpImport.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(m_progressBar.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// m_cmbImportType
			// 
			m_cmbImportType.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			m_cmbImportType.Location = new System.Drawing.Point(340, 34);
			m_cmbImportType.Name = "m_cmbImportType";
			m_cmbImportType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			m_cmbImportType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			m_cmbImportType.Size = new System.Drawing.Size(377, 20);
			m_cmbImportType.TabIndex = 0;
			// 
			// m_lblEntityType
			// 
			m_lblEntityType.Location = new System.Drawing.Point(10, 37);
			m_lblEntityType.Name = "m_lblEntityType";
			m_lblEntityType.Size = new System.Drawing.Size(144, 13);
			m_lblEntityType.TabIndex = 1;
			m_lblEntityType.Text = "Select what entities to import:";
			// 
			// m_lblSource
			// 
			m_lblSource.Location = new System.Drawing.Point(10, 69);
			m_lblSource.Name = "m_lblSource";
			m_lblSource.Size = new System.Drawing.Size(139, 13);
			m_lblSource.TabIndex = 3;
			m_lblSource.Text = "Select source to import from:";
			// 
			// m_grpSource
			// 
			m_grpSource.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			m_grpSource.Controls.Add(m_prgLoading);
			m_grpSource.Controls.Add(m_cmdBrowse);
			m_grpSource.Controls.Add(m_rdoSource);
			m_grpSource.Controls.Add(m_lblEntityType);
			m_grpSource.Controls.Add(m_lblSource);
			m_grpSource.Controls.Add(m_cmbImportType);
			m_grpSource.Controls.Add(m_lnkHelp1);
			m_grpSource.Location = new System.Drawing.Point(13, 15);
			m_grpSource.Name = "m_grpSource";
			m_grpSource.Size = new System.Drawing.Size(722, 130);
			m_grpSource.TabIndex = 4;
			m_grpSource.Text = "Step 1 - set data source for import";
			// 
			// m_prgLoading
			// 
			m_prgLoading.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			m_prgLoading.Location = new System.Drawing.Point(10, 98);
			m_prgLoading.Name = "m_prgLoading";
			m_prgLoading.Properties.Step = 1;
			m_prgLoading.Size = new System.Drawing.Size(707, 18);
			m_prgLoading.TabIndex = 6;
			m_prgLoading.Visible = false;
			// 
			// m_cmdBrowse
			// 
			m_cmdBrowse.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			m_cmdBrowse.Location = new System.Drawing.Point(642, 65);
			m_cmdBrowse.Name = "m_cmdBrowse";
			m_cmdBrowse.Size = new System.Drawing.Size(75, 23);
			m_cmdBrowse.TabIndex = 4;
			m_cmdBrowse.Text = "Browse...";
			// 
			// m_rdoSource
			// 
			m_rdoSource.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			m_rdoSource.Location = new System.Drawing.Point(340, 67);
			m_rdoSource.Name = "m_rdoSource";
			m_rdoSource.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
			m_rdoSource.Properties.Appearance.Options.UseBackColor = true;
			m_rdoSource.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			m_rdoSource.Properties.Columns = 3;
			m_rdoSource.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
				new DevExpress.XtraEditors.Controls.RadioGroupItem(0, "CSV file"),
				new DevExpress.XtraEditors.Controls.RadioGroupItem(1, "Excel file"),
				new DevExpress.XtraEditors.Controls.RadioGroupItem(2, "MS Outlook")});
			m_rdoSource.Size = new System.Drawing.Size(289, 23);
			m_rdoSource.TabIndex = 5;
			// 
			// m_lnkHelp1
			// 
			m_lnkHelp1.AutoSize = true;
			m_lnkHelp1.LinkColor = System.Drawing.Color.FromArgb(0, 0, 192);
			m_lnkHelp1.Location = new System.Drawing.Point(10, 103);
			m_lnkHelp1.Name = "m_lnkHelp1";
			m_lnkHelp1.Size = new System.Drawing.Size(68, 13);
			m_lnkHelp1.TabIndex = 18;
			m_lnkHelp1.TabStop = true;
			m_lnkHelp1.Text = "What is this?";
			m_lnkHelp1.VisitedLinkColor = System.Drawing.Color.FromArgb(0, 0, 192);
			// 
			// m_grpMappings
			// 
			m_grpMappings.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			m_grpMappings.Controls.Add(m_lnkHelp2);
			m_grpMappings.Controls.Add(m_cmdAddCategory);
			m_grpMappings.Controls.Add(m_cmdAddCompany);
			m_grpMappings.Controls.Add(m_cmdAddEmail);
			m_grpMappings.Controls.Add(m_cmdAddAddress);
			m_grpMappings.Controls.Add(m_cmdAddPhone);
			m_grpMappings.Controls.Add(m_cmdClearMap);
			m_grpMappings.Controls.Add(m_cmdMap);
			m_grpMappings.Controls.Add(m_tlstInfoFlo);
			m_grpMappings.Controls.Add(m_tlstImportedFields);
			m_grpMappings.Controls.Add(m_cmdLoadMappings);
			m_grpMappings.Controls.Add(m_cmdSaveMapping);
			m_grpMappings.Controls.Add(m_cmdClearMappings);
			m_grpMappings.Location = new System.Drawing.Point(13, 160);
			m_grpMappings.Name = "m_grpMappings";
			m_grpMappings.Size = new System.Drawing.Size(722, 405);
			m_grpMappings.TabIndex = 5;
			m_grpMappings.Text = "Step 2- set field mappings for imported data";
			// 
			// m_lnkHelp2
			// 
			m_lnkHelp2.AutoSize = true;
			m_lnkHelp2.LinkColor = System.Drawing.Color.FromArgb(0, 0, 192);
			m_lnkHelp2.Location = new System.Drawing.Point(7, 381);
			m_lnkHelp2.Name = "m_lnkHelp2";
			m_lnkHelp2.Size = new System.Drawing.Size(68, 13);
			m_lnkHelp2.TabIndex = 17;
			m_lnkHelp2.TabStop = true;
			m_lnkHelp2.Text = "What is this?";
			m_lnkHelp2.VisitedLinkColor = System.Drawing.Color.FromArgb(0, 0, 192);
			// 
			// m_cmdAddCategory
			// 
			m_cmdAddCategory.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			m_cmdAddCategory.Location = new System.Drawing.Point(646, 326);
			m_cmdAddCategory.Name = "m_cmdAddCategory";
			m_cmdAddCategory.Size = new System.Drawing.Size(71, 24);
			m_cmdAddCategory.TabIndex = 16;
			m_cmdAddCategory.Text = "+ Category";
			// 
			// m_cmdAddCompany
			// 
			m_cmdAddCompany.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			m_cmdAddCompany.Location = new System.Drawing.Point(646, 296);
			m_cmdAddCompany.Name = "m_cmdAddCompany";
			m_cmdAddCompany.Size = new System.Drawing.Size(71, 24);
			m_cmdAddCompany.TabIndex = 15;
			m_cmdAddCompany.Text = "+ Company";
			// 
			// m_cmdAddEmail
			// 
			m_cmdAddEmail.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			m_cmdAddEmail.Location = new System.Drawing.Point(646, 266);
			m_cmdAddEmail.Name = "m_cmdAddEmail";
			m_cmdAddEmail.Size = new System.Drawing.Size(71, 24);
			m_cmdAddEmail.TabIndex = 14;
			m_cmdAddEmail.Text = "+ Email";
			// 
			// m_cmdAddAddress
			// 
			m_cmdAddAddress.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			m_cmdAddAddress.Location = new System.Drawing.Point(646, 236);
			m_cmdAddAddress.Name = "m_cmdAddAddress";
			m_cmdAddAddress.Size = new System.Drawing.Size(71, 24);
			m_cmdAddAddress.TabIndex = 13;
			m_cmdAddAddress.Text = "+ Address";
			// 
			// m_cmdAddPhone
			// 
			m_cmdAddPhone.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			m_cmdAddPhone.Location = new System.Drawing.Point(646, 206);
			m_cmdAddPhone.Name = "m_cmdAddPhone";
			m_cmdAddPhone.Size = new System.Drawing.Size(71, 24);
			m_cmdAddPhone.TabIndex = 12;
			m_cmdAddPhone.Text = "+ Phone";
			// 
			// m_cmdClearMap
			// 
			m_cmdClearMap.Location = new System.Drawing.Point(240, 159);
			m_cmdClearMap.Name = "m_cmdClearMap";
			m_cmdClearMap.Size = new System.Drawing.Size(61, 24);
			m_cmdClearMap.TabIndex = 11;
			m_cmdClearMap.Text = "<< Clear";
			// 
			// m_cmdMap
			// 
			m_cmdMap.Location = new System.Drawing.Point(240, 119);
			m_cmdMap.Name = "m_cmdMap";
			m_cmdMap.Size = new System.Drawing.Size(61, 24);
			m_cmdMap.TabIndex = 10;
			m_cmdMap.Text = "Map >>";
			// 
			// m_tlstInfoFlo
			// 
			m_tlstInfoFlo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			m_tlstInfoFlo.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
				m_colName,
				m_colImportedField});
			m_tlstInfoFlo.Location = new System.Drawing.Point(317, 39);
			m_tlstInfoFlo.Name = "m_tlstInfoFlo";
			m_tlstInfoFlo.OptionsSelection.UseIndicatorForSelection = true;
			m_tlstInfoFlo.Size = new System.Drawing.Size(323, 311);
			m_tlstInfoFlo.TabIndex = 9;
			// 
			// m_colName
			// 
			m_colName.Caption = "InfoFlo Name";
			m_colName.FieldName = "Name";
			m_colName.Name = "m_colName";
			m_colName.OptionsColumn.AllowEdit = false;
			m_colName.OptionsColumn.AllowMove = false;
			m_colName.OptionsColumn.AllowSize = false;
			m_colName.OptionsColumn.AllowSort = false;
			m_colName.OptionsColumn.ReadOnly = true;
			m_colName.Visible = true;
			m_colName.VisibleIndex = 0;
			// 
			// m_colImportedField
			// 
			m_colImportedField.Caption = "Imported Field";
			m_colImportedField.FieldName = "ImportedField";
			m_colImportedField.Name = "m_colImportedField";
			m_colImportedField.OptionsColumn.AllowMove = false;
			m_colImportedField.OptionsColumn.AllowSort = false;
			m_colImportedField.Visible = true;
			m_colImportedField.VisibleIndex = 1;
			// 
			// m_tlstImportedFields
			// 
			m_tlstImportedFields.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			m_tlstImportedFields.Appearance.FocusedRow.BackColor = System.Drawing.SystemColors.ActiveCaption;
			m_tlstImportedFields.Appearance.FocusedRow.BackColor2 = System.Drawing.SystemColors.ActiveCaption;
			m_tlstImportedFields.Appearance.FocusedRow.Options.UseBackColor = true;
			m_tlstImportedFields.Appearance.SelectedRow.BackColor = System.Drawing.SystemColors.ActiveCaption;
			m_tlstImportedFields.Appearance.SelectedRow.BackColor2 = System.Drawing.SystemColors.ActiveCaption;
			m_tlstImportedFields.Appearance.SelectedRow.BorderColor = System.Drawing.SystemColors.ActiveCaptionText;
			m_tlstImportedFields.Appearance.SelectedRow.Options.UseBackColor = true;
			m_tlstImportedFields.Appearance.SelectedRow.Options.UseBorderColor = true;
			m_tlstImportedFields.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
				m_colImportedFields});
			m_tlstImportedFields.Location = new System.Drawing.Point(10, 39);
			m_tlstImportedFields.Name = "m_tlstImportedFields";
			m_tlstImportedFields.OptionsBehavior.Editable = false;
			m_tlstImportedFields.OptionsSelection.UseIndicatorForSelection = true;
			m_tlstImportedFields.OptionsView.ShowRoot = false;
			m_tlstImportedFields.Size = new System.Drawing.Size(208, 311);
			m_tlstImportedFields.TabIndex = 8;
			// 
			// m_colImportedFields
			// 
			m_colImportedFields.Caption = "Imported Fields";
			m_colImportedFields.FieldName = "ImportedFields";
			m_colImportedFields.Name = "m_colImportedFields";
			m_colImportedFields.OptionsColumn.AllowEdit = false;
			m_colImportedFields.Visible = true;
			m_colImportedFields.VisibleIndex = 0;
			// 
			// m_cmdLoadMappings
			// 
			m_cmdLoadMappings.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			m_cmdLoadMappings.Location = new System.Drawing.Point(420, 371);
			m_cmdLoadMappings.Name = "m_cmdLoadMappings";
			m_cmdLoadMappings.Size = new System.Drawing.Size(97, 23);
			m_cmdLoadMappings.TabIndex = 2;
			m_cmdLoadMappings.Text = "&Load Mappings...";
			// 
			// m_cmdSaveMapping
			// 
			m_cmdSaveMapping.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			m_cmdSaveMapping.Location = new System.Drawing.Point(523, 371);
			m_cmdSaveMapping.Name = "m_cmdSaveMapping";
			m_cmdSaveMapping.Size = new System.Drawing.Size(106, 23);
			m_cmdSaveMapping.TabIndex = 1;
			m_cmdSaveMapping.Text = "&Save Mappings...";
			// 
			// m_cmdClearMappings
			// 
			m_cmdClearMappings.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			m_cmdClearMappings.Location = new System.Drawing.Point(635, 371);
			m_cmdClearMappings.Name = "m_cmdClearMappings";
			m_cmdClearMappings.Size = new System.Drawing.Size(82, 23);
			m_cmdClearMappings.TabIndex = 0;
			m_cmdClearMappings.Text = "Clear All";
			// 
			// repositoryItemCheckEdit1
			// 
			repositoryItemCheckEdit1.AutoHeight = false;
			repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
			// 
			// repositoryItemImageComboBox1
			// 
			repositoryItemImageComboBox1.AutoHeight = false;
			repositoryItemImageComboBox1.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
				new DevExpress.XtraEditors.Controls.ImageComboBoxItem("1", true, 0),
				new DevExpress.XtraEditors.Controls.ImageComboBoxItem("0", true, 1)});
			repositoryItemImageComboBox1.Name = "repositoryItemImageComboBox1";
			// 
			// repositoryItemCheckEdit2
			// 
			repositoryItemCheckEdit2.AutoHeight = false;
			repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
			// 
			// repositoryItemImageComboBox2
			// 
			repositoryItemImageComboBox2.AutoHeight = false;
			repositoryItemImageComboBox2.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
				new DevExpress.XtraEditors.Controls.ImageComboBoxItem("1", true, 0),
				new DevExpress.XtraEditors.Controls.ImageComboBoxItem("0", true, 1)});
			repositoryItemImageComboBox2.Name = "repositoryItemImageComboBox2";
			// 
			// m_cmdAdvancedOptions
			// 
			m_cmdAdvancedOptions.Location = new System.Drawing.Point(10, 41);
			m_cmdAdvancedOptions.Name = "m_cmdAdvancedOptions";
			m_cmdAdvancedOptions.Size = new System.Drawing.Size(126, 23);
			m_cmdAdvancedOptions.TabIndex = 7;
			m_cmdAdvancedOptions.Text = "&Advanced Options...";
			// 
			// m_grpImportOptions
			// 
			m_grpImportOptions.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			m_grpImportOptions.Controls.Add(m_lnkHelp3);
			m_grpImportOptions.Controls.Add(m_cmdAdvancedOptions);
			m_grpImportOptions.Location = new System.Drawing.Point(13, 580);
			m_grpImportOptions.Name = "m_grpImportOptions";
			m_grpImportOptions.Size = new System.Drawing.Size(722, 72);
			m_grpImportOptions.TabIndex = 9;
			m_grpImportOptions.Text = "Step 3 - set import options (optional)";
			// 
			// m_lnkHelp3
			// 
			m_lnkHelp3.AutoSize = true;
			m_lnkHelp3.LinkColor = System.Drawing.Color.FromArgb(0, 0, 192);
			m_lnkHelp3.Location = new System.Drawing.Point(142, 51);
			m_lnkHelp3.Name = "m_lnkHelp3";
			m_lnkHelp3.Size = new System.Drawing.Size(68, 13);
			m_lnkHelp3.TabIndex = 18;
			m_lnkHelp3.TabStop = true;
			m_lnkHelp3.Text = "What is this?";
			m_lnkHelp3.VisitedLinkColor = System.Drawing.Color.FromArgb(0, 0, 192);
			// 
			// m_grpImport
			// 
			m_grpImport.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			m_grpImport.Controls.Add(m_cmdLog);
			m_grpImport.Controls.Add(m_progressBar);
			m_grpImport.Controls.Add(m_cmdImport);
			m_grpImport.Controls.Add(m_lnkHelp4);
			m_grpImport.Location = new System.Drawing.Point(13, 669);
			m_grpImport.Name = "m_grpImport";
			m_grpImport.Size = new System.Drawing.Size(722, 72);
			m_grpImport.TabIndex = 10;
			m_grpImport.Text = "Step 4 - start the import process";
			// 
			// m_cmdLog
			// 
			m_cmdLog.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			m_cmdLog.Location = new System.Drawing.Point(635, 41);
			m_cmdLog.Name = "m_cmdLog";
			m_cmdLog.Size = new System.Drawing.Size(82, 23);
			m_cmdLog.TabIndex = 9;
			m_cmdLog.Text = "&View Log";
			m_cmdLog.Visible = false;
			// 
			// m_progressBar
			// 
			m_progressBar.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			m_progressBar.Location = new System.Drawing.Point(142, 46);
			m_progressBar.Name = "m_progressBar";
			m_progressBar.Properties.Step = 1;
			m_progressBar.Size = new System.Drawing.Size(487, 18);
			m_progressBar.TabIndex = 8;
			m_progressBar.Visible = false;
			// 
			// m_cmdImport
			// 
			m_cmdImport.Location = new System.Drawing.Point(10, 41);
			m_cmdImport.Name = "m_cmdImport";
			m_cmdImport.Size = new System.Drawing.Size(126, 23);
			m_cmdImport.TabIndex = 6;
			m_cmdImport.Text = "Import";
			// 
			// m_lnkHelp4
			// 
			m_lnkHelp4.AutoSize = true;
			m_lnkHelp4.LinkColor = System.Drawing.Color.FromArgb(0, 0, 192);
			m_lnkHelp4.Location = new System.Drawing.Point(142, 51);
			m_lnkHelp4.Name = "m_lnkHelp4";
			m_lnkHelp4.Size = new System.Drawing.Size(68, 13);
			m_lnkHelp4.TabIndex = 19;
			m_lnkHelp4.TabStop = true;
			m_lnkHelp4.Text = "What is this?";
			m_lnkHelp4.VisitedLinkColor = System.Drawing.Color.FromArgb(0, 0, 192);
			// 
			// ctrlImportWizard
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(m_grpImport);
			this.Controls.Add(m_grpImportOptions);
			this.Controls.Add(m_grpMappings);
			this.Controls.Add(m_grpSource);
			this.Name = "ctrlImportWizard";
			this.Size = new System.Drawing.Size(755, 755);
			((System.ComponentModel.ISupportInitialize)(m_cmbImportType.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(m_grpSource)).EndInit();
			m_grpSource.ResumeLayout(false);
			m_grpSource.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(m_prgLoading.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(m_rdoSource.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(m_grpMappings)).EndInit();
			m_grpMappings.ResumeLayout(false);
			m_grpMappings.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(m_tlstInfoFlo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(m_tlstImportedFields)).EndInit();
			((System.ComponentModel.ISupportInitialize)(repositoryItemCheckEdit1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(repositoryItemImageComboBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(repositoryItemCheckEdit2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(repositoryItemImageComboBox2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(m_grpImportOptions)).EndInit();
			m_grpImportOptions.ResumeLayout(false);
			m_grpImportOptions.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(m_grpImport)).EndInit();
			m_grpImport.ResumeLayout(false);
			m_grpImport.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(m_progressBar.Properties)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Each successful load gets a fresh importer for the current type, replacing any earlier
		/// one together with the properties added to it. OnDone and OnProgress are subscribed here;
		/// OnImportDone unsubscribes them.
		/// </summary>
		void InitImporter()
		{
			if (m_cmbImportType.SelectedIndex == 0)
			{
				m_contactImporter = new EntityReflectionHelper<ImportedContact>();
				m_contactImporter.OnDone += new DoneDlg(m_importer_OnDone);
				m_contactImporter.OnProgress += new ProgressDlg(m_importer_OnProgress);
			}
			else if (m_cmbImportType.SelectedIndex == 1)
			{
				m_projectImporter = new EntityReflectionHelper<ImportedProject>();
				m_projectImporter.OnDone += new DoneDlg(m_importer_OnDone);
				m_projectImporter.OnProgress += new ProgressDlg(m_importer_OnProgress);
			}
			else if (m_cmbImportType.SelectedIndex == 2)
			{
				m_taskImporter = new EntityReflectionHelper<ImportedTask>();
				m_taskImporter.OnDone += new DoneDlg(m_importer_OnDone);
				m_taskImporter.OnProgress += new ProgressDlg(m_importer_OnProgress);
			}
			else if (m_cmbImportType.SelectedIndex == 3)
			{
				m_calendarImporter = new EntityReflectionHelper<ImportedAppointment>();
				m_calendarImporter.OnDone += new DoneDlg(m_importer_OnDone);
				m_calendarImporter.OnProgress += new ProgressDlg(m_importer_OnProgress);
			}
		}
		#endregion

        #region GUI Events

        /// <summary>
        /// All five "+" buttons share m_cmdAddProperty_Click, which dispatches on sender. All four
        /// help links share m_lnkHelp_Click, which uses the control's Name as the help key.
        /// </summary>
        void InitEvents()
        {
            m_cmbImportType.SelectedIndexChanged += new EventHandler(m_cmbImportType_SelectedIndexChanged);
            m_cmdBrowse.Click += new EventHandler(m_cmdBrowse_Click);
            m_tlstImportedFields.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_tlstImportedFields_MouseDown);
            m_cmdMap.Click += new System.EventHandler(this.m_cmdMap_Click);
            m_cmdClearMap.Click += new System.EventHandler(this.m_cmdClearMap_Click);
            m_tlstInfoFlo.NodeCellStyle += new DevExpress.XtraTreeList.GetCustomNodeCellStyleEventHandler(this.m_tlstInfoFlo_NodeCellStyle);
            m_tlstImportedFields.NodeCellStyle += new DevExpress.XtraTreeList.GetCustomNodeCellStyleEventHandler(this.m_tlstImportedFields_NodeCellStyle);
            m_tlstInfoFlo.BeforeFocusNode += new DevExpress.XtraTreeList.BeforeFocusNodeEventHandler(this.m_tlstInfoFlo_BeforeFocusNode);
            m_cmdAddPhone.Click += new System.EventHandler(this.m_cmdAddProperty_Click);
            m_cmdAddAddress.Click += new System.EventHandler(this.m_cmdAddProperty_Click);
            m_cmdAddEmail.Click += new System.EventHandler(this.m_cmdAddProperty_Click);
            m_cmdAddCompany.Click += new System.EventHandler(this.m_cmdAddProperty_Click);
            m_cmdAddCategory.Click += new System.EventHandler(this.m_cmdAddProperty_Click);
            m_cmdSaveMapping.Click += new EventHandler(m_cmdSaveMappings_Click);
            m_cmdLoadMappings.Click += new EventHandler(m_cmdLoadMappings_Click);
            m_cmdClearMappings.Click += new EventHandler(m_cmdClearMappings_Click);
            m_cmdAdvancedOptions.Click += new EventHandler(m_cmdAdvancedOptions_Click);
            m_cmdImport.Click += new EventHandler(m_cmdImport_Click);
            m_cmdLog.Click += new EventHandler(m_cmdLog_Click);
            m_tlstInfoFlo.CellValueChanged += new DevExpress.XtraTreeList.CellValueChangedEventHandler(this.m_tlstInfoFlo_CellValueChanged); ;

            m_lnkHelp1.Click += new EventHandler(m_lnkHelp_Click);
            m_lnkHelp2.Click += new EventHandler(m_lnkHelp_Click);
            m_lnkHelp3.Click += new EventHandler(m_lnkHelp_Click);
            m_lnkHelp4.Click += new EventHandler(m_lnkHelp_Click);
        }

        /// <summary>
        /// When the cell of a Label node is edited, the typed text is written into every row of the
        /// label column bound to that property. Every imported record then carries that label.
        /// </summary>
        void m_tlstInfoFlo_CellValueChanged(object sender, DevExpress.XtraTreeList.CellValueChangedEventArgs e)
        {
            Property p = (Property)e.Node.Tag;

            // Only Label nodes can be edited (see BeforeFocusNode). For other nodes the cell just
            // shows the mapped column name and must not touch the data.
            if (p.Name == "Label")
            {
                string mappedColumn = p.MappedColumn;

                foreach (DataRow row in m_importedData.Rows)
                {
                    row[mappedColumn] = e.Value;
                }
            }
        }

        /// <summary>
        /// Runs before focus moves. A Label node makes the Imported Field cell editable and
        /// disables Map/Clear; any other node reverses both.
        /// </summary>
        void m_tlstInfoFlo_BeforeFocusNode(object sender, DevExpress.XtraTreeList.BeforeFocusNodeEventArgs e)
        {
            Property p = (Property)e.Node.Tag;
            bool allowLabelEdit = p.Name == "Label";

            m_colImportedField.OptionsColumn.AllowEdit = allowLabelEdit;

            m_cmdMap.Enabled = !allowLabelEdit;
            m_cmdClearMap.Enabled = !allowLabelEdit;
        }

        /// <summary>
        /// The help text key is "Import.Wizard.Help." plus the link's Name, so each link needs its
        /// own language string. The window opens 5 px to the right of the parent form and 3 px
        /// above its top, 5 px taller than the form and 250 wide. It is modeless and owned by the
        /// main form.
        /// </summary>
        void m_lnkHelp_Click(object sender, EventArgs e)
        {
            string key = (sender as Control).Name;
            string helpText = PELDEBEX.Client.Language.LanguageService.GetString("Import.Wizard.Help." + key);

            Library.FormLibrary.frmHelpDoc dlg = new Library.FormLibrary.frmHelpDoc(helpText, new System.Drawing.Point(this.ParentForm.Width + this.ParentForm.Location.X + 5, this.ParentForm.Location.Y - 3), this.ParentForm.Height + 5, 250);
            dlg.Owner = Global.Global.FrmMain;
            dlg.Show();
        }

        /// <summary>
        /// Shows m_errors, which is empty until an import reports errors.
        /// </summary>
        void m_cmdLog_Click(object sender, EventArgs e)
        {
            using (PELDEBEX.Client.Import.Main.GUI.frmLog dlg = new GUI.frmLog(m_errors))
            {
                dlg.ShowDialog();
            }
        }

        void m_cmdClearMappings_Click(object sender, EventArgs e)
        {
            ClearMappings();
        }

        /// <summary>
        /// Starts a new set, then empties the mapping on each root node and on each non-label
        /// child. Label children keep their generated label column and are put back into the set,
        /// so those columns stay reserved. Only two tree levels are walked.
        /// </summary>
        private void ClearMappings()
        {
            m_mappedNodes = new Dictionary<string, string>();

            //clear property values
            foreach (DevExpress.XtraTreeList.Nodes.TreeListNode node in m_tlstInfoFlo.Nodes)
            {
                Property p = (Property)node.Tag;
                p.MappedColumn = Property.EmptyMapping;
                node[m_colImportedField] = p.MappedColumn;

                foreach (DevExpress.XtraTreeList.Nodes.TreeListNode child in node.Nodes)
                {
                    Property innerProperty = (Property)child.Tag;

                    if (innerProperty.Name == "Label")
                        m_mappedNodes[innerProperty.MappedColumn] = innerProperty.MappedColumn;
                    else
                    {
                        innerProperty.MappedColumn = Property.EmptyMapping;
                        child[m_colImportedField] = innerProperty.MappedColumn;
                    }
                }
            }
        }

        /// <summary>
        /// MappingHelper.Load fills the importer's properties from the file and returns null on
        /// failure, which shows a message. Each loaded property is matched to a root node by
        /// FullName. Matching child nodes take the loaded inner mapping, and their Tag is replaced
        /// so later Map/Clear calls act on the loaded objects.
        /// </summary>
        void LoadMappings(string filename)
        {
            Property[] props = this.Importer.GetProperties();

            props = MappingHelper.Load(filename, props);

            if (props == null)
                Library.FormLibrary.PELDEBEXMessageBox.Show(
                    PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.frmImportWizard.LoadMappingsMessage"),
                    PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.frmImportWizard.LoadMappingsMessage.Caption"),
                    MessageBoxButtons.OK);
            else
            {
                //set property values
                foreach (Property p in props)
                {
                    foreach (DevExpress.XtraTreeList.Nodes.TreeListNode node in m_tlstInfoFlo.Nodes)
                    {
                        Property loadedProperty = (Property)node.Tag;

                        if (loadedProperty.FullName == p.FullName)
                        {
                            string mappedColumn = string.Empty;
                            Property propLabel = null;

                            if (p.HasInnerProperties)
                            {
                                foreach (Property innerProp in p.InnerProperties)
                                {
                                    foreach (DevExpress.XtraTreeList.Nodes.TreeListNode loadedPropNode in node.Nodes)
                                    {
                                        Property loadedInnerProp = (Property)loadedPropNode.Tag;

                                        if (loadedInnerProp.FullName == innerProp.FullName)
                                        {
                                            loadedPropNode[m_colImportedField] = innerProp.MappedColumn;
                                            loadedPropNode.Tag = innerProp;

                                            // Each mapped column from the file is reserved so Map
                                            // refuses it afterwards.
                                            m_mappedNodes[innerProp.MappedColumn] = innerProp.MappedColumn;

                                            mappedColumn = innerProp.MappedColumn;
                                            propLabel = innerProp;
                                        }
                                    }
                                }

                                // A root with a single inner property has its only child hidden
                                // (see PopulateUI), so the root row shows that child's mapping.
                                if (p.InnerProperties.Length == 1 && propLabel != null)
                                {
                                    node[m_colImportedField] = mappedColumn;
                                    node.Tag = propLabel;
                                }
                            }
                            else
                            {
                                // Unmapped simple properties are skipped so an empty name is not
                                // reserved in the set.
                                if (!string.IsNullOrEmpty(p.MappedColumn))
                                {
                                    node[m_colImportedField] = p.MappedColumn;
                                    m_mappedNodes[p.MappedColumn] = p.MappedColumn;
                                }
                            }

                            node.Tag = p;

                            // FullName matched, so stop scanning the remaining roots for this
                            // property.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Steps 2 to 4 are disabled while loading. ClearMappings runs first so columns reserved by
        /// the previous mapping are released before the file's mappings are applied.
        /// </summary>
        void m_cmdLoadMappings_Click(object sender, EventArgs e)
        {
            m_openMappingsFileDialog.Filter = XMLExtensionFilter;
            m_openMappingsFileDialog.Title = PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.frmImportWizard.Title1");

            if (m_openMappingsFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                enableControls(m_grpMappings, false);
                enableControls(m_grpImportOptions, false);
                enableControls(m_grpImport, false);

                ClearMappings();
                LoadMappings(m_openMappingsFileDialog.FileName);

                enableControls(m_grpMappings, true);

                // Address, email, phone and company can be added only for index 0; category for
                // indexes 0 and 1.
                m_cmdAddAddress.Enabled = m_cmbImportType.SelectedIndex == 0;
                m_cmdAddEmail.Enabled = m_cmbImportType.SelectedIndex == 0;
                m_cmdAddPhone.Enabled = m_cmbImportType.SelectedIndex == 0;
                m_cmdAddCompany.Enabled = m_cmbImportType.SelectedIndex == 0;
                m_cmdAddCategory.Enabled = m_cmbImportType.SelectedIndex <= 1;

                enableControls(m_grpImportOptions, true);
                enableControls(m_grpImport, true);
            }
        }

        /// <summary>
        /// Writes the current importer's properties, including their MappedColumn values, to the
        /// chosen XML file.
        /// </summary>
        void m_cmdSaveMappings_Click(object sender, EventArgs e)
        {
            m_saveFileDialog.DefaultExt = "*.xml";
            m_saveFileDialog.Filter = "XML File | *.xml";
            m_saveFileDialog.Title = PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.frmImportWizard.Title1");

            if (m_saveFileDialog.ShowDialog(this) == DialogResult.OK)
                MappingHelper.Save(m_saveFileDialog.FileName, this.Importer.GetProperties());
        }

        /// <summary>
        /// The entity type follows the combo index and falls back to ImportedContact for index 0 or
        /// any other value. The current options are shown in the dialog and replaced only on OK, so
        /// Cancel keeps them.
        /// </summary>
        void m_cmdAdvancedOptions_Click(object sender, EventArgs e)
        {
            using (Main.GUI.frmImportOptions dlg = new GUI.frmImportOptions())
            {
                Type t = typeof(ImportedContact);

                if (m_cmbImportType.SelectedIndex == 1)
                    t = typeof(ImportedProject);
                else if (m_cmbImportType.SelectedIndex == 2)
                    t = typeof(ImportedTask);
                else if (m_cmbImportType.SelectedIndex == 3)
                    t = typeof(ImportedAppointment);

                dlg.LoadOptions(t, m_importParam);

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    m_importParam = dlg.GetOptions();
            }
        }

        /// <summary>
        /// Asks the importer for a new property of the chosen type. Phone, address and email also
        /// get a label column filled with the default label, and that column is reserved so Map
        /// cannot pick it. Company and category get no label column. The node is then appended
        /// showing FullName, while PopulateUI shows DisplayName.
        /// </summary>
        void m_cmdAddProperty_Click(object sender, EventArgs e)
        {
            Property p = null;
            string defaultLabel = string.Empty;

            if (sender == m_cmdAddPhone)
            {
                p = this.Importer.AddProperty(typeof(PhoneNumber));
                defaultLabel = GetDefaultLabel(p);

                AddLabelColumn(ref m_importedData, p, defaultLabel);
                m_mappedNodes[p.MappedColumn] = p.MappedColumn;
            }
            else if (sender == m_cmdAddAddress)
            {
                p = this.Importer.AddProperty(typeof(PostAddress));
                defaultLabel = GetDefaultLabel(p);
                
                AddLabelColumn(ref m_importedData, p, defaultLabel);
                m_mappedNodes[p.MappedColumn] = p.MappedColumn;
            }
            else if (sender == m_cmdAddEmail)
            {
                p = this.Importer.AddProperty(typeof(EmailAddress));
                defaultLabel = GetDefaultLabel(p);
                
                AddLabelColumn(ref m_importedData, p, defaultLabel);
                m_mappedNodes[p.MappedColumn] = p.MappedColumn;
            }
            else if (sender == m_cmdAddCompany)
                p = this.Importer.AddProperty(typeof(Company));
            else if (sender == m_cmdAddCategory)
                p = this.Importer.AddProperty(typeof(Category));

            // Any other sender leaves p null and adds nothing.
            if (p == null) return;

            // Batches the node additions so the tree redraws once, at EndUnboundLoad.
            m_tlstInfoFlo.BeginUnboundLoad();

            DevExpress.XtraTreeList.Nodes.TreeListNode rootNode = m_tlstInfoFlo.AppendNode(new object[] { p.FullName, string.Empty }, null, p);

            if (p.HasInnerProperties)
            {
                foreach (Property innerProp in p.InnerProperties)
                {
                    if (innerProp.Name == "Label")
                    {
                        m_tlstInfoFlo.AppendNode(new object[] { innerProp.DisplayName, defaultLabel }, rootNode, innerProp);
                        // The label child shows the default label, and its generated column stays
                        // reserved.
                        m_mappedNodes[innerProp.MappedColumn] = innerProp.MappedColumn;
                    }
                    else
                    {
                        m_tlstInfoFlo.AppendNode(new object[] { innerProp.DisplayName, string.Empty }, rootNode, innerProp);
                    }
                }

                //collapse root node if it has only one child
                if (rootNode.HasChildren && rootNode.Nodes.Count == 1)
                    rootNode.Nodes[0].Visible = false;
            }

            m_tlstInfoFlo.EndUnboundLoad();
        }

        /// <summary>
        /// Adds a string column named FullName + "_Label"; for a property with FullName "X1" it is
        /// "X1_Label". DataColumnCollection.Add throws if that name already exists. The property is
        /// stored in the column's ExtendedProperties, and PopulateUI uses that to keep the column
        /// out of the source list.
        /// </summary>
        void AddLabelColumn(ref DataTable data, Property p, string defaultLabel)
        {
            string labelColumn = p.FullName + "_Label";

            //create column
            DataColumn newColumn = data.Columns.Add(labelColumn, typeof(string));

            //associate property with column
            newColumn.ExtendedProperties.Add(p, p);

            //set property label column mapping
            if (p.HasInnerProperties)
            {
                // Binds the first inner "Label" property to the new column, so the import reads
                // labels from it.
                foreach (Property innerProp in p.InnerProperties)
                {
                    if (innerProp.Name == "Label")
                    {
                        innerProp.MappedColumn = labelColumn;
                        break;
                    }
                }
            }

            //populate default label for each row
            foreach (DataRow row in data.Rows)
            {
                row[newColumn] = defaultLabel;
            }
        }				                

		/// <summary>
		/// Clears the mapping of the selected property node. If it has children, it expands them
		/// and clears each non-label child, releasing its column from the set. It then clears the
		/// node itself. Steps 3 and 4 are disabled once the set is empty.
		/// </summary>
		void m_cmdClearMap_Click(object sender, EventArgs e)
		{
			DevExpress.XtraTreeList.Nodes.TreeListNode mappedField = m_tlstImportedFields.Selection[0];
			string mappedColumnName = (string)mappedField.Tag;

			DevExpress.XtraTreeList.Nodes.TreeListNode selectedNode = m_tlstInfoFlo.Selection[0];
			Property p = selectedNode.Tag as Property;

			if (selectedNode != null && p != null)
			{
				//check for child nodes
				if (selectedNode.HasChildren)
				{
					selectedNode.ExpandAll();

					foreach (DevExpress.XtraTreeList.Nodes.TreeListNode child in selectedNode.Nodes)
					{
						Property innerProperty = child.Tag as Property;

						//skip labels
						if (innerProperty.Name == "Label")
							continue;

						if (m_mappedNodes.ContainsKey(innerProperty.MappedColumn))
							m_mappedNodes.Remove(innerProperty.MappedColumn);

						innerProperty.MappedColumn = Property.EmptyMapping;
						child[m_colImportedField] = string.Empty;
					}
				}

                if (m_mappedNodes.ContainsKey(p.MappedColumn))
                    m_mappedNodes.Remove(p.MappedColumn);

				selectedNode[m_colImportedField] = string.Empty;
				p.MappedColumn = Property.EmptyMapping;

				//if no other node was mapped, disable import button
				if (m_mappedNodes.Keys.Count == 0)
				{
					enableControls(m_grpImportOptions, false);
					enableControls(m_grpImport, false);
				}
			}
		}

		/// <summary>
		/// Disables Import and Advanced Options, shows the progress bar, hides View Log, then
		/// passes the whole table and the options to the current importer. Progress and results
		/// arrive through m_importer_OnProgress and m_importer_OnDone.
		/// </summary>
		void m_cmdImport_Click(object sender, EventArgs e)
		{
			try
			{
				m_cmdImport.Enabled = false;
				m_cmdAdvancedOptions.Enabled = false;

				m_progressBar.Visible = true;
				m_cmdLog.Visible = false;

				//disable import/advanced buttons
				m_cmdImport.Enabled = false;
				m_cmdAdvancedOptions.Enabled = false;
				
				this.Importer.ImportData(m_importedData, m_importParam);
			}
			catch (Exception ex)
			{
				// If the call throws, the error is logged and the user is told, and the bar and
				// buttons are restored so the import can be retried.
				m_logger.Error("Error in m_cmdImport_Click: ", ex);
				PELDEBEXMessageBox.Show("Import has encountered an error.", "Import", MessageBoxButtons.OK);
				m_progressBar.Visible = false;
				m_cmdImport.Enabled = true;
				m_cmdAdvancedOptions.Enabled = true;
			}
		}

		/// <summary>
		/// Paints the first selected source-column node light blue.
		/// </summary>
		void m_tlstImportedFields_NodeCellStyle(object sender, DevExpress.XtraTreeList.GetCustomNodeCellStyleEventArgs e)
		{
			if (e.Node == m_tlstImportedFields.Selection[0])
				e.Appearance.BackColor = System.Drawing.Color.LightBlue;
		}

		/// <summary>
		/// Paints the first selected property node and keeps the cell's editability in step with
		/// BeforeFocusNode: only Label nodes are editable.
		/// </summary>
		void m_tlstInfoFlo_NodeCellStyle(object sender, DevExpress.XtraTreeList.GetCustomNodeCellStyleEventArgs e)
		{
			if (e.Node == m_tlstInfoFlo.Selection[0])
			{
				e.Appearance.BackColor = System.Drawing.Color.LightBlue;

				Property p = (Property)e.Node.Tag;

				m_colImportedField.OptionsColumn.AllowEdit = (p.Name == "Label");
			}
		}

		/// <summary>
		/// The source column name comes from the selected node's Tag, which is the
		/// DataColumn.ColumnName, while the cell shows the Caption. Invalid and already-mapped
		/// names are refused with a message.
		/// </summary>
		void m_cmdMap_Click(object sender, EventArgs e)
		{
			DevExpress.XtraTreeList.Nodes.TreeListNode mappedField = m_tlstImportedFields.Selection[0];
			string mappedColumnName = (string)mappedField.Tag;

			// The pattern allows letters, digits, whitespace, commas and hyphens, so "Home Phone,
			// 2" passes while "Phone#" or "e_mail" fail.
			if (!IsFieldNameValid(mappedColumnName))
			{
                PELDEBEXMessageBox.Show(
                    string.Format("'{0}' field contains invalid characters.\r\nField name should not contain !, @, #, $, %, ^, &, *, (, ), ? characters.\r\nPlease rename this field and re-open the Import Wizard.", mappedColumnName), 
                    "Mapping", 
                    MessageBoxButtons.OK);
				return;
			}

			if (m_mappedNodes.ContainsKey(mappedColumnName))
			{
				PELDEBEXMessageBox.Show(
					string.Format("'{0}' field was already mapped. Please select a different field in 'Imported Fields' list.", mappedColumnName),
					"Mapping",
					MessageBoxButtons.OK);

				return;
			}

			DevExpress.XtraTreeList.Nodes.TreeListNode selectedRoot = m_tlstInfoFlo.Selection[0];

			//get selected node
			DevExpress.XtraTreeList.Nodes.TreeListNode selectedNode = m_tlstInfoFlo.Selection[0];
			Property p = selectedNode.Tag as Property;

			if (selectedNode != null)
			{
				//check for child nodes
				if (selectedNode.HasChildren)
				{
					// A root with one inner property maps directly to its hidden child. With more
					// children, frmFieldPicker chooses the target; Cancel or no choice leaves p
					// null and nothing changes.
					selectedNode.ExpandAll();

					//skip 'Label' property, since is automatically completed
					if (p.InnerProperties.Length == 1)
					{
						selectedNode = selectedNode.Nodes[0];
						p = selectedNode.Tag as Property;
					}
					else
					{
						//inner properties flow
						using (frmFieldPicker inf = new frmFieldPicker(selectedNode.Nodes))
						{
							if (inf.ShowDialog() != DialogResult.OK)
								p = null;
							else
							{
								DevExpress.XtraTreeList.Nodes.TreeListNode selected = inf.SelectedField;
								if (selected != null)
								{
									selectedNode = selected;
									p = selected.Tag as Property;
								}
								else
									p = null;
							}
						}
					}
				}
				
				if (p != null)
				{
					//update stored mapping
					string oldMappedColumnName = selectedNode[m_colImportedField].ToString();
					// Frees the column previously shown on the target node so it can be mapped
					// elsewhere.
					if (!string.IsNullOrEmpty(oldMappedColumnName))
					{
						//remove old mapping
						m_mappedNodes.Remove(oldMappedColumnName);
					}

                    // Records the mapping on the Property, shows the column caption, reserves the
                    // name, and enables steps 3 and 4.
                    p.MappedColumn = mappedColumnName;
					selectedNode[m_colImportedField] = mappedField[m_colImportedFields];
					m_mappedNodes[mappedColumnName] = mappedColumnName;

					enableControls(m_grpImportOptions, true);
					enableControls(m_grpImport, true);

					//update root node text field
					if (selectedRoot != null && selectedRoot != selectedNode)
					{
						// A root with one child mirrors the child's column; a root with several
						// children shows a language string instead.
						if (selectedRoot.HasChildren && selectedRoot.Nodes.Count == 1)
						{
							selectedRoot[m_colImportedField] = selectedNode[m_colImportedField];
						}
						else
						{
                            selectedRoot[m_colImportedField] = PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.frmImportWizard.ExpandMessage");
						}
					}
				}
			}
		}

		/// <summary>
		/// The pattern is anchored at both ends, so the whole name must match. An empty string also
		/// matches because of the * quantifier.
		/// </summary>
		private bool IsFieldNameValid(string tag)
		{
			Regex r = new Regex("^[a-zA-Z0-9\\s,-]*$");
			return r.IsMatch(tag);
		}

		/// <summary>
		/// Starts a copy drag carrying the selected node's displayed caption. Any exception, such
		/// as an empty selection, is logged and ignored.
		/// </summary>
		void m_tlstImportedFields_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				DevExpress.XtraTreeList.Nodes.TreeListNode node = m_tlstImportedFields.Selection[0];
				string tag = (string)node[m_colImportedFields];
				m_tlstImportedFields.DoDragDrop(tag, DragDropEffects.Copy);
			}
			catch (Exception ex)
			{
				m_logger.Error(ex);
			}
		}

		void m_cmbImportType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The picker is built for one Outlook item type (contacts or tasks), so it is dropped
			// here and rebuilt by InitPicker on the next Browse.
			m_frmPicker?.Dispose();
			m_frmPicker = null;

			// the loaded data and its mapping belong to the type it was loaded for
			enableControls(m_grpMappings, false);
			enableControls(m_grpImportOptions, false);
			enableControls(m_grpImport, false);
		}

		/// <summary>
		/// Checks run in order: the licence feature for projects (index 1), then that both a source
		/// and a type are selected. Only after those does it branch by source. m_ifReloading starts
		/// false, so the reset at the end runs only if a read started.
		/// </summary>
		void m_cmdBrowse_Click(object sender, EventArgs e)
		{
			m_ifReloading = false;

            string caption = PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.Caption");
            string message;

			if (m_cmbImportType.SelectedIndex == 1 &&
				!PELDEBEX.Client.Global.Global.IsEnabled(ClientFeatureType.ProjectImport))
            {
                message = PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.Message3");
                PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			else if (m_rdoSource.SelectedIndex < 0 ||
				m_cmbImportType.SelectedIndex < 0)
            {
                message = PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.Message1");
                PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			else
			{
				//import from Outlook
				if (m_rdoSource.SelectedIndex == 2)
				{
					// Projects (index 1) and index 3 have no Outlook picker, so they are refused
					// here with a message.
					if (m_cmbImportType.SelectedIndex == 1 ||
						m_cmbImportType.SelectedIndex == 3)
                    {
                        message = PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.Message2");
                        PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

						return;
					}

					InitPicker();

					if (m_frmPicker == null)
						return;

					if (m_frmPicker.ShowDialog() == DialogResult.OK)
					{
						m_ifReloading = true;
						// With folders "A" and "B" checked, the loop builds ", 'A', 'B'", and
						// Substring(1) leaves " 'A', 'B'", including its leading space.
						m_importSource = string.Empty;
						foreach (RDOFolder folder in m_frmPicker.CheckedFolders)
							m_importSource += ", " + string.Format("'{0}'", (folder as IRDOFolder2).Name);
						if (m_importSource.Length > 1)
							m_importSource = m_importSource.Substring(1);

						// The reader starts only if some folder is checked. m_ifReloading is still
						// set even when none is.
						if (m_frmPicker.CheckedFolders.Count > 0)
						{
							enableControls(m_grpMappings, false);
							enableControls(m_grpImportOptions, false);
							enableControls(m_grpImport, false);

							OutlookReader reader = new OutlookReader();
							reader.WorkerCompleted += new PELDEBEX.Library.FormLibrary.AsyncWorker<List<Redemption.RDOFolder>, DataTable>.WorkerCompletedDelegate(reader_WorkerCompleted);
							reader.WorkerProgress += new PELDEBEX.Library.FormLibrary.AsyncWorker<List<Redemption.RDOFolder>, DataTable>.WorkerProgressDelegate(reader_WorkerProgress);
							reader.Run(m_frmPicker.CheckedFolders, false, false, base.ParentForm);
							
						}
					}
				}
				else if (m_rdoSource.SelectedIndex == 1)
				{
					m_openFileDialog.Title = PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.frmImportWizard.Title2");
					m_openFileDialog.Filter = ExcelExtensionFilter;

					if (m_openFileDialog.ShowDialog(this) == DialogResult.OK)
					{
                        try
                        {
                            // Excel must be installed before the workbook can be read. If the
                            // check or the reader start throws, the catch clears m_ifReloading so
                            // the reset below is skipped.
                            bool isExcelInstalled = Library.Outlook.ExcelOps.IsExcelInstalled();
                            if (!isExcelInstalled)
                            {
                                message = PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.Message4");
                                PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                                return;
                            }

                            m_ifReloading = true;
                            enableControls(m_grpMappings, false);
                            enableControls(m_grpImportOptions, false);
                            enableControls(m_grpImport, false);

                            string filePath = m_openFileDialog.FileName;
                            m_importSource = string.Format("'{0}'", filePath);

                            ExcelReader reader = new ExcelReader();
                            reader.WorkerCompleted += new PELDEBEX.Library.FormLibrary.AsyncWorker<string, DataTable>.WorkerCompletedDelegate(reader_WorkerCompleted);
                            reader.WorkerProgress += new PELDEBEX.Library.FormLibrary.AsyncWorker<string, DataTable>.WorkerProgressDelegate(reader_WorkerProgress);
                            reader.Run(filePath, false, false, base.ParentForm);
                        }
                        catch
                        {
                            m_ifReloading = false;
                            message = PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.Message5");
                            PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
					}
				}
				else if (m_rdoSource.SelectedIndex == 0)
				{
					m_openFileDialog.Title = PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.frmImportWizard.Title3");
					m_openFileDialog.Filter = CSVExtensionFilter;

					if (m_openFileDialog.ShowDialog(this) == DialogResult.OK)
					{
						m_ifReloading = true;
						enableControls(m_grpMappings, false);
						enableControls(m_grpImportOptions, false);
						enableControls(m_grpImport, false);

						string filePath = m_openFileDialog.FileName;
						m_importSource = string.Format("'{0}'", filePath);

						CSVReader reader = new CSVReader();
						reader.WorkerCompleted += new PELDEBEX.Library.FormLibrary.AsyncWorker<string, DataTable>.WorkerCompletedDelegate(reader_WorkerCompleted);
						reader.WorkerProgress += new PELDEBEX.Library.FormLibrary.AsyncWorker<string, DataTable>.WorkerProgressDelegate(reader_WorkerProgress);
						reader.Run(filePath, false, false, base.ParentForm);
					}
				}
			}

			// A read is under way, so all "+" buttons stay disabled until reader_WorkerCompleted
			// re-enables them by type. Address, email, phone and company are visible only for CSV
			// sources (index 0); category stays visible. Options and reserved columns start fresh.
			if (m_ifReloading)
			{
				m_cmdAddAddress.Enabled = false;
				m_cmdAddEmail.Enabled = false;
				m_cmdAddPhone.Enabled = false;
				m_cmdAddCompany.Enabled = false;
				m_cmdAddCategory.Enabled = false;
				
				m_cmdAddAddress.Visible = m_rdoSource.SelectedIndex == 0;
				m_cmdAddEmail.Visible = m_rdoSource.SelectedIndex == 0;
				m_cmdAddPhone.Visible = m_rdoSource.SelectedIndex == 0;
				m_cmdAddCompany.Visible = m_rdoSource.SelectedIndex == 0;
				
				m_importParam = new ImportParam();
				m_mappedNodes = new Dictionary<string, string>();
			}
		}

		/// <summary>
		/// Sets Enabled on each direct child of the group to the flag; true enables, false
		/// disables.
		/// </summary>
		void enableControls(DevExpress.XtraEditors.GroupControl groupControl, bool isDisabled)
		{
			foreach (Control ctl in groupControl.Controls)
				ctl.Enabled = isDisabled;
		}

		/// <summary>
		/// The reader may report from a worker thread. Invoke blocks the worker until the UI thread
		/// has updated the bar.
		/// </summary>
		void reader_WorkerProgress(object sender, long current, long total, string message)
		{
			if (base.InvokeRequired)
			{
				if (m_prgDlg == null)
					m_prgDlg = new OnProgressDlg(OnProgress);
				base.Invoke(m_prgDlg, current, total, message);
			}
			else
				OnProgress(current, total, message);
		}

		/// <summary>
		/// Maximum is set before EditValue so the new value falls inside the range. Both longs are
		/// cast to int.
		/// </summary>
		void OnProgress(long current, long total, string message)
		{
			m_prgLoading.Visible = true;
			m_prgLoading.Properties.Maximum = (int)total;
			m_prgLoading.Properties.Minimum = 0;
			m_prgLoading.EditValue = (int)current;
		}

		/// <summary>
		/// Runs on success and on failure. It re-enables step 2, sets the "+" buttons by type, and
		/// resets the options and reserved set. Steps 3 and 4 stay disabled until a Map succeeds.
		/// </summary>
		void reader_WorkerCompleted(object sender, bool ifSuccessful, DataTable ret)
		{
			m_ifReloading = false;
			enableControls(m_grpMappings, true);
			m_cmdAddAddress.Enabled = m_cmbImportType.SelectedIndex == 0;
			m_cmdAddEmail.Enabled = m_cmbImportType.SelectedIndex == 0;
			m_cmdAddPhone.Enabled = m_cmbImportType.SelectedIndex == 0;
			m_cmdAddCompany.Enabled = m_cmbImportType.SelectedIndex == 0;
			m_cmdAddCategory.Enabled = m_cmbImportType.SelectedIndex <= 1;
			
			m_mappedNodes = new Dictionary<string, string>();
			m_importParam = new ImportParam();

			if (ifSuccessful && ret != null)
			{
				// Order matters: InitImporter must come first because AddLabelColumns and
				// PopulateUI read this.Importer. Label columns must exist before PopulateUI so
				// they are excluded from the source list. On failure the previous table and trees
				// are left unchanged.
				InitImporter();
				AddLabelColumns(ref ret);
				m_importedData = ret;
				PopulateUI();
			}

			m_prgLoading.Visible = false;
		}

		/// <summary>
		/// Only contacts (index 0) get label columns: one per property that has an inner "Label"
		/// property.
		/// </summary>
		void AddLabelColumns(ref DataTable ret)
		{
			if (m_cmbImportType.SelectedIndex == 0)
			{
				Property[] props = this.Importer.GetProperties();

				foreach (Property p in props)
				{
					if (p.HasInnerProperties)
					{
						foreach (Property innerProp in p.InnerProperties)
						{
							if (innerProp.Name == "Label")
							{
								AddLabelColumn(ref ret, p, GetDefaultLabel(p));
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Picks the default label by property Name. Any other property falls back to its
		/// DisplayName.
		/// </summary>
		private string GetDefaultLabel(Property p)
		{
			if (p.Name == "PostAddress")
				return PELDEBEX.Client.Entity.Labels.GetAddressDefaultLabel();
			else if (p.Name == "PhoneNumber")
				return PELDEBEX.Client.Entity.Labels.GetPhoneDefaultLabel();
			else if (p.Name == "EmailAddress")
				return PELDEBEX.Client.Entity.Labels.GetEmailDefaultLabel();
			else
				return p.DisplayName;
		}

		/// <summary>
		/// The source list shows each column's Caption with its ColumnName in the Tag. Columns with
		/// ExtendedProperties, meaning the label columns, are left out. The property tree is
		/// rebuilt from the importer.
		/// </summary>
		void PopulateUI()
		{
			m_tlstImportedFields.Nodes.Clear();
			m_tlstImportedFields.BeginUnboundLoad();

			foreach (DataColumn col in m_importedData.Columns)
			{
				if (col.ExtendedProperties.Count == 0) //only if DataColumn was not assigned to an InfoFloProperty object
					m_tlstImportedFields.AppendNode(new object[] { col.Caption }, null, col.ColumnName);
			}

			m_tlstImportedFields.EndUnboundLoad();

			m_grpMappings.Text = string.Format(PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.frmImportWizard.Step2"), m_importSource);
			m_cmdAddAddress.Enabled = m_cmbImportType.SelectedIndex == 0;
			m_cmdAddEmail.Enabled = m_cmbImportType.SelectedIndex == 0;
			m_cmdAddPhone.Enabled = m_cmbImportType.SelectedIndex == 0;
			m_cmdAddCompany.Enabled = m_cmbImportType.SelectedIndex == 0;
			m_cmdAddCategory.Enabled = m_cmbImportType.SelectedIndex <= 1;

			Property[] props = null;
			props = this.Importer.GetProperties();

			if (props == null)
				return;

			m_tlstInfoFlo.Nodes.Clear();
			m_tlstInfoFlo.BeginUnboundLoad();

			foreach (Property root in props)
			{
				DevExpress.XtraTreeList.Nodes.TreeListNode rootNode = m_tlstInfoFlo.AppendNode(new object[] { root.DisplayName, string.Empty }, null, root);

				if (root.HasInnerProperties)
				{
					foreach (Property innerProp in root.InnerProperties)
					{
						if (innerProp.Name == "Label")
						{
							//pre-select default value
							m_tlstInfoFlo.AppendNode(new object[] { innerProp.DisplayName, GetDefaultLabel(root) }, rootNode, innerProp);
							// reader_WorkerCompleted has just reset the set, so at first it holds
							// only these label columns.
							m_mappedNodes[innerProp.MappedColumn] = innerProp.MappedColumn;
						}
						else
						{
							m_tlstInfoFlo.AppendNode(new object[] { innerProp.DisplayName, string.Empty }, rootNode, innerProp);
						}
					}

					//collapse root node if it has only one child
					if (rootNode.Nodes.Count == 1)
						rootNode.Nodes[0].Visible = false;
				}
			}

			m_tlstInfoFlo.EndUnboundLoad();
		}

		/// <summary>
		/// An existing picker is reused. Contacts get a contact-folder picker and tasks a
		/// task-folder picker. Other types leave it null, and m_cmdBrowse_Click then returns
		/// without reading.
		/// </summary>
		void InitPicker()
		{
			if (m_frmPicker != null)
				return;

			if (m_cmbImportType.SelectedIndex == 0)
			{
				//imports only from Outlook Contact Folders
				m_frmPicker = new Library.Outlook.frmRDOCheckedFolderPicker(Library.Outlook.OutlookItemType.olContactItem);
			}
			else if (m_cmbImportType.SelectedIndex == 1)
			{
				m_frmPicker = null;
				//NOT YET AVAILABLE
			}
			else if (m_cmbImportType.SelectedIndex == 2)
			{
				//imports only from Outlook Task Folders
				m_frmPicker = new Library.Outlook.frmRDOCheckedFolderPicker(Library.Outlook.OutlookItemType.olTaskItem);
			}
			else if (m_cmbImportType.SelectedIndex == 3)
			{
				m_frmPicker = null;
				//NOT YET AVAILABLE
			}
		}
		#endregion

		#region Init

		/// <summary>
		/// Item 0 joins the contact and company entity names through a language format string, item
		/// 1 is the project entity name and item 2 is tasks. Steps 2 to 4 stay disabled until data
		/// has loaded.
		/// </summary>
		void InitControls()
		{
			m_cmbImportType.Properties.Items.Add(
                string.Format(PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.frmImportWizard.ContactsOrCompanies"),
                PELDEBEX.Client.Config.EntityName.BusinessEntityContactName,
                PELDEBEX.Client.Config.EntityName.BusinessEntityCompanyName));
			m_cmbImportType.Properties.Items.Add(PELDEBEX.Client.Config.EntityName.BusinessEntityProjectName);
			m_cmbImportType.Properties.Items.Add(PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.frmImportWizard.Tasks"));
			m_cmbImportType.SelectedIndex = 0;

			m_importParam = new ImportParam();
			m_importSource = string.Empty;
			m_mappedNodes = new Dictionary<string, string>();
			m_errors = new List<string>();

			enableControls(m_grpMappings, false);
			enableControls(m_grpImportOptions, false);
			enableControls(m_grpImport, false);
		}

		#endregion

		#region Importer Events

		/// <summary>
		/// Importer progress is marshalled with BeginInvoke, so the import thread does not wait for
		/// the UI, unlike the reader path.
		/// </summary>
		void m_importer_OnProgress(object sender, long curValue, long minValue, long maxValue, string message)
		{
			if (this.InvokeRequired)
			{
				if (m_progress == null)
					m_progress = new ProgressDlg(OnImportProgress);

				BeginInvoke(m_progress, new object[] { sender, curValue, minValue, maxValue, message });
			}
			else
				OnImportProgress(sender, curValue, minValue, maxValue, message);
		}

		/// <summary>
		/// Casts the longs to int for the DevExpress progress bar.
		/// </summary>
		void OnImportProgress(object sender, long curValue, long minValue, long maxValue, string message)
		{
			m_progressBar.Properties.Minimum = (int)minValue;
			m_progressBar.Properties.Maximum = (int)maxValue;
			m_progressBar.EditValue = (int)curValue;
		}

		/// <summary>
		/// Completion is marshalled the same non-blocking way and handled by OnImportDone.
		/// </summary>
		void m_importer_OnDone(object sender, bool ifSuccessful, List<string> errors)
		{
			if (this.InvokeRequired)
			{
				if (m_done == null)
					m_done = new DoneDlg(OnImportDone);

				BeginInvoke(m_done, sender, ifSuccessful, errors);
			}
			else
				OnImportDone(sender, ifSuccessful, errors);
		}

		/// <summary>
		/// Hides the bar and unsubscribes both handlers from the current importer. Delegate removal
		/// matches on target and method, so new instances work with -=. The message inserts the
		/// lower-cased entity type text. On failure or errors the list is stored and View Log is
		/// shown.
		/// </summary>
		void OnImportDone(object sender, bool ifSuccessful, List<string> errors)
		{
			m_progressBar.Visible = false;

			this.Importer.OnDone -= new DoneDlg(m_importer_OnDone);
			this.Importer.OnProgress -= new ProgressDlg(m_importer_OnProgress);

            string message = string.Format(PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.frmImportWizard.CompleteMessage"),
                m_cmbImportType.EditValue.ToString().ToLower());

			if (!ifSuccessful || errors.Count > 0)
			{
				if (errors != null)
					m_errors = errors;

                message += PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.frmImportWizard.ViewLog");
				m_cmdLog.Visible = true;
			}

            PELDEBEXMessageBox.Show(message, PELDEBEX.Client.Language.LanguageService.GetString("ImportWizard.frmImportWizard.CompleteMessage.Caption"), MessageBoxButtons.OK);
		}
		#endregion
	}
}
