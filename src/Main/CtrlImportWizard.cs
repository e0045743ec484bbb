/*
 * Runs a four-step import wizard. The user picks an entity type and a CSV file, an Excel file or
 * Outlook folders, maps the read columns onto entity properties, sets options, then starts the
 * import. A reader fills a DataTable and reports back through ImportDone; on success that creates
 * a fresh EntityReflectionHelper for the chosen type, adds synthetic columns for repeatable
 * contact fields and rebuilds the source and destination trees. Mapping edits write into the
 * Property objects held as destination node tags, while m_hashDest records which source columns
 * are taken, so one column feeds at most one property. Importing hands m_dtSrc and the current
 * ImportParam to the helper, whose progress and completion events are marshalled back to the UI
 * thread. Group panels are enabled step by step, which keeps buttons unusable until the data they
 * need exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Import.Main.GUI;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Outlook;
using PELDEBEX.Client.Outlook.Manager;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.License;
using PELDEBEX.Utils.Common;
using PELDEBEX.Utils.DependencyInjection;
using PELDEBEX.Utils.Win32;
using DevExpress.XtraTreeList.Columns;


namespace PELDEBEX.Client.Import.Main
{

    /// <summary>
    /// The selected index of m_cmbSrcType drives most decisions here: 0 selects the contact helper,
    /// 1 projects, 2 tasks and 3 calendar events. It also chooses the options entity type and which
    /// add-property buttons are enabled.
    /// </summary>
    public class CtrlImportWizard : XtraUserControl
    {
        /// <summary>
        /// One logger for the class, named after the declaring type found by reflection. Failures
        /// logged through it are also reported to the user or otherwise swallowed.
        /// </summary>
        private static readonly ILogger Log = AppLogger.CreateLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        #region Constructor
        /// <summary>
        /// Both services are resolved from the application-wide provider when the control is
        /// constructed. GetService returns null for an unregistered service, and only
        /// LoadOutlookFolder uses them, so a missing registration surfaces there as an exception
        /// that m_btnOpen_Click logs.
        /// </summary>
        private readonly IOutlookProfileService _outlookProfileService = ApplicationDependencyInjection.ServiceProvider.GetService<IOutlookProfileService>();
        private readonly IOutlookAgentAddressService _agentSvc = ApplicationDependencyInjection.ServiceProvider.GetService<IOutlookAgentAddressService>();

        /// <summary>
        /// Order matters: the controls must exist before ReloadContent fills them. Handlers are
        /// attached last, so InitFields selecting type index 0 does not run
        /// m_cmbSrcType_SelectedIndexChanged during construction.
        /// </summary>
        public CtrlImportWizard()
        {
            InitializeComponent();

            this.ReloadContent();
            this.RegisterEvents();
        }

        /// <summary>
        /// Returns the helper matching the selected entity type, or null for no selection. The
        /// helper fields stay null until InitImporter runs in ImportDone after a successful read,
        /// so the buttons that call this rely on their panels staying disabled until then.
        /// </summary>
        private IImporter Importer
        {
            get
            {
                if (this.m_cmbSrcType.SelectedIndex == 0)
                {
                    return this.contactHelper;
                }
                else if (this.m_cmbSrcType.SelectedIndex == 1)
                {
                    return this.projectHelper;
                }
                else if (this.m_cmbSrcType.SelectedIndex == 2)
                {
                    return this.entTskHelper;
                }
                else if (this.m_cmbSrcType.SelectedIndex == 3)
                {
                    return m_helperCalEvn;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds a new helper for the selected type and subscribes DoDone and DoProgress to it. It
        /// is called once per successful read and replaces any earlier helper of that type.
        /// </summary>
        private void InitImporter()
        {
            if (this.m_cmbSrcType.SelectedIndex == 0)
            {
                this.contactHelper = new EntityReflectionHelper<ImportedContact>();
                this.contactHelper.OnDone += new DoneDlg(this.DoDone);
                this.contactHelper.OnProgress += new ProgressDlg(this.DoProgress);
            }
            else if (this.m_cmbSrcType.SelectedIndex == 1)
            {
                this.projectHelper = new EntityReflectionHelper<ImportedProject>();
                this.projectHelper.OnDone += new DoneDlg(this.DoDone);
                this.projectHelper.OnProgress += new ProgressDlg(this.DoProgress);
            }
            else if (this.m_cmbSrcType.SelectedIndex == 2)
            {

                this.entTskHelper = new EntityReflectionHelper<ImportedTask>();
                this.entTskHelper.OnDone += new DoneDlg(this.DoDone);
                this.entTskHelper.OnProgress += new ProgressDlg(this.DoProgress);
            }
            else if (this.m_cmbSrcType.SelectedIndex == 3)
            {
                this.m_helperCalEvn = new EntityReflectionHelper<ImportedCalendarEvent>();
                this.m_helperCalEvn.OnDone += new DoneDlg(this.DoDone);
                this.m_helperCalEvn.OnProgress += new ProgressDlg(this.DoProgress);

            }
        }

        /// <summary>
        /// Wires every button, tree and link handler. The four help links share one handler, and
        /// the five add buttons share m_addProperty_Click, which tells them apart by sender. The
        /// language subscription is to a static event and is removed again in Dispose.
        /// </summary>
        private void RegisterEvents()
        {
            this.m_btnOpen.Click += new EventHandler(this.m_btnOpen_Click);
            this.m_cmbSrcType.SelectedIndexChanged += new EventHandler(this.m_cmbSrcType_SelectedIndexChanged);
            this.m_treSrc.MouseDown += new MouseEventHandler(this.m_treSrc_MouseDown);
            this.m_btnAdd.Click += new EventHandler(this.m_btnAdd_Click);
            this.m_btnClear.Click += new EventHandler(this.m_btnClear_Click);
            this.m_treDest.NodeCellStyle += new GetCustomNodeCellStyleEventHandler(this.m_treDest_NodeCellStyle);
            this.m_treSrc.NodeCellStyle += new GetCustomNodeCellStyleEventHandler(this.m_treSrc_NodeCellStyle);
            this.m_treDest.BeforeFocusNode += new BeforeFocusNodeEventHandler(this.m_treDest_BeforeFocusNode);
            this.m_treDest.CellValueChanged += new CellValueChangedEventHandler(this.m_treDest_CellValueChanged);
            this.m_addEmail.Click += new EventHandler(this.m_addProperty_Click);
            this.m_addPostAdd.Click += new EventHandler(this.m_addProperty_Click);
            this.m_addPhoneNumber.Click += new EventHandler(this.m_addProperty_Click);
            this.m_addCategory.Click += new EventHandler(this.m_addProperty_Click);
            this.m_addCompany.Click += new EventHandler(this.m_addProperty_Click);
            this.m_btnSaveMapping.Click += new EventHandler(this.m_btnSaveMapping_Click);
            this.m_btnLoadMapping.Click += new EventHandler(this.m_btnLoadMapping_Click);
            this.m_btnRemove.Click += new EventHandler(this.m_btnRemove_Click);
            this.m_btnOptions.Click += new EventHandler(this.m_btnOptions_Click);
            this.m_btnImport.Click += new EventHandler(this.m_btnImport_Click);
            this.m_btnViewImportLog.Click += new EventHandler(this.m_btnViewImportLog_Click);
            this.m_lnkHelpMapping.Click += new EventHandler(this.m_lnkHelp_Click);
            this.m_lnkHelpOptions.Click += new EventHandler(this.m_lnkHelp_Click);
            this.m_lnkHelpSource.Click += new EventHandler(this.m_lnkHelp_Click);
            this.m_lnkHelpStart.Click += new EventHandler(this.m_lnkHelp_Click);
            LanguageService.LanguageChanged += new LanguageChangedDlg(this.OnLanguageChanged);
        }

        /// <summary>
        /// Importer now points at the helper for the new type, which may not exist yet or may not
        /// match m_dtSrc, so the later panels are locked until Open reads a source again.
        /// </summary>
        private void m_cmbSrcType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // the opened source and its mapping belong to the type it was opened for
            this.DisableGroupPanels();
        }

        /// <summary>
        /// Fires when the user edits a destination cell; only Value rows are editable. The typed
        /// text becomes the property's MappedValue and is written into every row of the column that
        /// Value property maps to, normally the synthetic column from AddNewColumn, so every
        /// imported record gets the same constant. For example, typing Home into a Value row sets
        /// that column to Home in each row of the table.
        /// </summary>
        private void m_treDest_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            Property property = (Property)e.Node.Tag;
            if (property.Name == "Value")
            {
                string column = property.MappedColumn;
                property.MappedValue = e.Value as string;
                foreach (DataRow row in this.m_dtSrc.Rows)
                {
                    row[column] = e.Value;
                }
            }
        }

        /// <summary>
        /// Runs before a destination row gains focus. A Value row may be typed into but not mapped
        /// to a source column, and every other row is the reverse, so edit permission and the Add
        /// and Remove buttons flip together.
        /// </summary>
        private void m_treDest_BeforeFocusNode(object sender, BeforeFocusNodeEventArgs e)
        {
            bool isValue = ((Property)e.Node.Tag).Name == "Value";
            this.clmDest.OptionsColumn.AllowEdit = isValue;
            this.m_btnAdd.Enabled = !isValue;
            this.m_btnClear.Enabled = !isValue;
        }

        /// <summary>
        /// Picks the help text from the last character of the clicked link's control name. The four
        /// links therefore map to keys ending in g, s, e and t (m_lnkHelpMapping, m_lnkHelpOptions,
        /// m_lnkHelpSource, m_lnkHelpStart), and renaming a link changes its key. The text is
        /// formatted with the product name and shown modelessly, positioned from the parent form's
        /// right edge and height, with the main form used when the control has no parent form.
        /// </summary>
        private void m_lnkHelp_Click(object sender, EventArgs e)
        {
            string name = ((Control)sender).Name;
            char index = name[name.Length - 1];
            string helpText = string.Format(LanguageService.GetString("PELDEBEX.Client.Import.HelpIndex." + index.ToString()), LanguageService.ProductName);
            Form _parentForm = ParentForm ?? PELDEBEX.Client.Global.Global.FrmMain;
            new FrmHelpDoc(helpText, new Point(_parentForm.Width + _parentForm.Location.X + 5, _parentForm.Location.Y - 3), _parentForm.Height + 5, 250) { Owner = PELDEBEX.Client.Global.Global.FrmMain }.Show();
        }


        /// <summary>
        /// Shows the error lines kept from the last import that reported errors. The button only
        /// becomes visible in DoDoneInvoke after a failed or partly failed import and is hidden
        /// again when a new import starts.
        /// </summary>
        private void m_btnViewImportLog_Click(object sender, EventArgs e)
        {
            using (GUI.frmImportLog logForm = new GUI.frmImportLog(this.m_arrLog))
            {
                logForm.ShowDialog();
            }

        }

        /// <summary>
        /// Resets every mapping in the destination tree. The source table and any constants already
        /// written into its rows stay as they are.
        /// </summary>
        private void m_btnRemove_Click(object sender, EventArgs e)
        {
            this.ModifyToDefaultDest();
        }

        /// <summary>
        /// Clears the mapping of each top-level property and of each inner property except Value
        /// ones, and rebuilds m_hashDest from scratch. Value properties keep their synthetic
        /// column, which is registered again so it still counts as taken. Every other column
        /// becomes free for m_btnAdd_Click. Only two tree levels are visited, matching how
        /// ReloadColumnSrc and m_addProperty_Click build the tree.
        /// </summary>
        private void ModifyToDefaultDest()
        {
            this.m_hashDest = new Dictionary<string, string>();
            foreach (TreeListNode node in this.m_treDest.Nodes)
            {
                Property property = (Property)node.Tag;
                property.MappedColumn = Property.EmptyMapping;
                node[this.clmDest] = property.MappedColumn;
                foreach (TreeListNode innerNode in node.Nodes)
                {
                    Property innerProperty = (Property)innerNode.Tag;
                    if (innerProperty.Name == "Value")
                    {
                        this.m_hashDest[innerProperty.MappedColumn] = innerProperty.MappedColumn;
                        continue;
                    }
                    innerProperty.MappedColumn = Property.EmptyMapping;
                    innerNode[this.clmDest] = innerProperty.MappedColumn;
                }
            }
        }

        /// <summary>
        /// Applies a saved mapping file onto the current destination tree. It returns the inner
        /// nodes that received a column or constant, so the caller can reveal them, or null when
        /// MappingHelper.Load rejects the file for the importer's current properties. Matching is
        /// by FullName: top-level rows first, then inner rows within the matched row. Loaded
        /// entries with no row of the same FullName are ignored. It only adds to m_hashDest, so
        /// ModifyToDefaultDest must run before it.
        /// </summary>
        private ISet<TreeListNode> PreloadProperty(string fileName)
        {
            Property[] properties = this.Importer.GetProperties();
            properties = MappingHelper.Load(fileName, properties);
            if (properties == null)
            {
                PELDEBEXMessageBox.Show(LanguageService.GetString("MAPPING_NOT_COMPATIBLE"), LanguageService.GetString("MAPPING"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }

            var _hashNodes = new HashSet<TreeListNode>();
            foreach (Property loadedProperty in properties)
            {
                foreach (TreeListNode node in this.m_treDest.Nodes)
                {
                    if (((Property)node.Tag).FullName == loadedProperty.FullName)
                    {
                        string innerColumn = string.Empty;
                        Property innerProperty = null;
                        if (loadedProperty.HasInnerProperties)
                        {
                            foreach (Property loadedInner in loadedProperty.InnerProperties)
                            {
                                foreach (TreeListNode innerNode in node.Nodes)
                                {
                                    if (((Property)innerNode.Tag).FullName == loadedInner.FullName)
                                    {
                                        // A Value entry carries a constant rather than a column.
                                        // It is shown in the row and copied into every row of its
                                        // column, the same effect as typing it in
                                        // m_treDest_CellValueChanged.
                                        if (loadedInner.Name == "Value")
                                        {
                                            if (!string.IsNullOrWhiteSpace(loadedInner.MappedValue))
                                            {
                                                _hashNodes.Add(innerNode);
                                                innerNode[this.clmDest] = loadedInner.MappedValue;
                                                foreach (DataRow row in this.m_dtSrc.Rows)
                                                {
                                                    row[loadedInner.MappedColumn] = loadedInner.MappedValue;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Other inner entries name a source column. Only a
                                            // non-blank one marks the node for revealing, but the
                                            // cell is written either way so it shows what the file
                                            // holds, and the column is recorded as taken.
                                            if (!string.IsNullOrWhiteSpace(loadedInner.MappedColumn))
                                            {
                                                _hashNodes.Add(innerNode);
                                            }
                                            innerNode[this.clmDest] = loadedInner.MappedColumn;
                                            this.m_hashDest[loadedInner.MappedColumn] = loadedInner.MappedColumn;
                                        }

                                        // The tag is swapped for the loaded object, so later edits
                                        // through this row change the loaded property instead of
                                        // the one the tree was built with.
                                        innerNode.Tag = loadedInner;
                                        innerColumn = loadedInner.MappedColumn;
                                        innerProperty = loadedInner;
                                    }
                                }
                            }

                            // A property with a single inner property has that inner row hidden,
                            // so its mapping is shown on the parent row instead.
                            if (loadedProperty.InnerProperties.Length == 1 && innerProperty != null)
                            {
                                node[this.clmDest] = innerColumn;
                                node.Tag = innerProperty;
                            }
                        }
                        else if (!string.IsNullOrEmpty(loadedProperty.MappedColumn))
                        {
                            node[this.clmDest] = loadedProperty.MappedColumn;
                            this.m_hashDest[loadedProperty.MappedColumn] = loadedProperty.MappedColumn;
                        }
                        // Every matched top-level row gets the loaded object as its tag; break
                        // stops at the first row with this FullName.
                        node.Tag = loadedProperty;
                        break;
                    }
                }
            }


            return _hashNodes;
        }

        /// <summary>
        /// Steps run in this order: the file filter is set, the later panels are disabled, existing
        /// mappings are reset, and then the file is applied. The tree is collapsed and each node
        /// returned by PreloadProperty is scrolled into view, which opens its parent, before the
        /// view returns to the first row.
        /// </summary>
        private void m_btnLoadMapping_Click(object sender, EventArgs e)
        {
            this.m_dlgMapping.Filter = this.m_strSaveMappingFilter;
            this.m_dlgMapping.Title = LanguageService.GetString("LOAD_MAPPING");

            if (this.m_dlgMapping.ShowDialog(this) == DialogResult.OK)
            {
                this.DisableGroupPanels();
                this.ModifyToDefaultDest();
                ISet<TreeListNode> _hashNodes = this.PreloadProperty(this.m_dlgMapping.FileName);

                this.m_treDest.CollapseAll();
                if (_hashNodes != null)
                {
                    foreach (TreeListNode node in _hashNodes)
                    {
                       this.m_treDest.MakeNodeVisible(node);
                    }
                }
                this.m_treDest.MakeNodeVisible(this.m_treDest.Nodes[0]);
                this.EnableGroupPanel(this.m_grpMappings, true);
                // Same enabling rule as ImportDone and ReloadColumnSrc: phone, address, email and
                // company only for index 0, category for indexes 0 and 1.
                this.m_addPostAdd.Enabled = this.m_cmbSrcType.SelectedIndex == 0;
                this.m_addEmail.Enabled = this.m_cmbSrcType.SelectedIndex == 0;
                this.m_addPhoneNumber.Enabled = this.m_cmbSrcType.SelectedIndex == 0;
                this.m_addCompany.Enabled = this.m_cmbSrcType.SelectedIndex == 0;
                this.m_addCategory.Enabled = this.m_cmbSrcType.SelectedIndex <= 1;
                this.EnableGroupPanel(this.m_grpOptions, true);
                this.EnableGroupPanel(this.m_grpStart, true);
            }
        }

        /// <summary>
        /// Writes the Property array the importer returns at this moment to the chosen file through
        /// MappingHelper.Save. The .mapping extension is appended when the user types none.
        /// </summary>
        private void m_btnSaveMapping_Click(object sender, EventArgs e)
        {
            this.m_dlgSaveFile.DefaultExt = ".mapping";
            this.m_dlgSaveFile.Filter = LanguageService.GetString("CONTACT_MAPPING") + " (*.mapping)|*.mapping";
            this.m_dlgSaveFile.Title = LanguageService.GetString("LOAD_MAPPING");
            if (this.m_dlgSaveFile.ShowDialog(this) == DialogResult.OK)
            {
                MappingHelper.Save(this.m_dlgSaveFile.FileName, this.Importer.GetProperties());
            }
        }

        /// <summary>
        /// Opens the options dialog for the entity type matching the selected index, falling back
        /// to contacts for index 0 or any other value. The current parameters are handed in and
        /// replaced only when the dialog returns OK, so cancelling keeps them. Opening a new source
        /// resets them to a fresh ImportParam.
        /// </summary>
        private void m_btnOptions_Click(object sender, EventArgs e)
        {
            using (GUI.frmImportOptions optionsForm = new GUI.frmImportOptions())
            {
                Type entityType = typeof(ImportedContact);
                if (this.m_cmbSrcType.SelectedIndex == 1)
                {
                    entityType = typeof(ImportedProject);
                }
                else if (this.m_cmbSrcType.SelectedIndex == 2)
                {
                    entityType = typeof(ImportedTask);
                }
                else if (this.m_cmbSrcType.SelectedIndex == 3)
                {
                    entityType = typeof(ImportedCalendarEvent);
                }

                optionsForm.LoadImportParam(entityType, this.m_crtImportParam);
                if (optionsForm.ShowDialog() == DialogResult.OK)
                {
                    this.m_crtImportParam = optionsForm.GetOptions();
                }
            }
        }

        /// <summary>
        /// Adds one more instance of a repeatable property to the importer and to the destination
        /// tree. Phone, address and email also get a synthetic source column filled with the
        /// localized others label, and that column is registered as taken. Company and category get
        /// only the tree row. Any other sender leaves _prop null and nothing happens.
        /// </summary>
        private void m_addProperty_Click(object sender, EventArgs e)
        {
            Property _prop = null;
            string _displayName = string.Empty;
            if (sender == this.m_addPhoneNumber)
            {
                _prop = this.Importer.AddProperty(typeof(ImportPhoneNumber));
                _displayName = this.AdjustNameInnerProperty(_prop);
                this.AddNewColumn(ref this.m_dtSrc, _prop, _displayName);
                this.m_hashDest[_prop.MappedColumn] = _prop.MappedColumn;
            }
            else if (sender == this.m_addPostAdd)
            {
                _prop = this.Importer.AddProperty(typeof(ImportPostAddress));
                _displayName = this.AdjustNameInnerProperty(_prop);
                this.AddNewColumn(ref this.m_dtSrc, _prop, _displayName);
                this.m_hashDest[_prop.MappedColumn] = _prop.MappedColumn;
            }
            else if (sender == this.m_addEmail)
            {
                _prop = this.Importer.AddProperty(typeof(ImportEmailAddress));
                _displayName = this.AdjustNameInnerProperty(_prop);
                this.AddNewColumn(ref this.m_dtSrc, _prop, _displayName);
                this.m_hashDest[_prop.MappedColumn] = _prop.MappedColumn;
            }
            else if (sender == this.m_addCompany)
            {
                _prop = this.Importer.AddProperty(typeof(ImportCompany));
            }
            else if (sender == this.m_addCategory)
            {
                _prop = this.Importer.AddProperty(typeof(ImportCategory));
            }
            if (_prop == null)
            {
                return;
            }

            this.m_treDest.BeginUnboundLoad();
            try
            {
                // New top-level rows are labelled with FullName, whereas ReloadColumnSrc labels
                // its rows with DisplayName.
                TreeListNode propNode = this.m_treDest.AppendNode(new object[]
                { _prop.FullName,  string.Empty }, null, _prop);
                if (_prop.HasInnerProperties)
                {
                    foreach (Property inner in _prop.InnerProperties)
                    {
                        // The Value row shows the same label that was written into the new column;
                        // for company and category _displayName is still empty here.
                        if (inner.Name == "Value")
                        {
                            this.m_treDest.AppendNode(new object[] { inner.DisplayName, _displayName }, propNode, inner);
                            this.m_hashDest[inner.MappedColumn] = inner.MappedColumn;
                        }
                        else
                        {
                            this.m_treDest.AppendNode(new object[] { inner.DisplayName, string.Empty }, propNode, inner);
                        }
                    }

                    // A lone inner row is hidden so the parent row stands for it, which
                    // m_btnAdd_Click relies on when it maps straight into the only inner property.
                    if (propNode.HasChildren && propNode.Nodes.Count == 1)
                    {
                        propNode.Nodes[0].Visible = false;
                    }
                }
            }
            finally
            {
                // EndUnboundLoad runs even if appending throws, so the tree is not left in the
                // update state begun above.
                this.m_treDest.EndUnboundLoad();
            }
        }

        /// <summary>
        /// Appends a string column named after the property's FullName plus an underscore, so
        /// FullName X gives column X_. The property is stored in ExtendedProperties, which makes
        /// ReloadColumnSrc leave the column out of the source list. The first inner property named
        /// Value is pointed at the new column, and every existing row receives defaultValue.
        /// DataColumnCollection.Add throws DuplicateNameException if a column of that name already
        /// exists.
        /// </summary>
        private void AddNewColumn(ref DataTable table, Property property, string defaultValue)
        {
            string _columnName = property.FullName + "_";
            DataColumn _newColumn = table.Columns.Add(_columnName, typeof(string));
            _newColumn.ExtendedProperties.Add(property, property);
            if (property.HasInnerProperties)
            {
                foreach (Property innerP in property.InnerProperties)
                {
                    if (innerP.Name == "Value")
                    {
                        innerP.MappedColumn = _columnName;
                        break;
                    }
                }
            }

            foreach (DataRow row in table.Rows)
            {
                row[_newColumn] = defaultValue;
            }
        }

        /// <summary>
        /// Removes the mapping from the selected destination row. For a row with children, each
        /// non-Value inner mapping is released from m_hashDest and blanked, and the row is expanded
        /// to show the result. Then the row's own mapping is released. If m_hashDest ends up empty,
        /// the options and start panels are disabled again.
        /// </summary>
        private void m_btnClear_Click(object sender, EventArgs e)
        {
            TreeListNode node = this.m_treDest.Selection[0];
            if (node != null)
            {
                Property property = node.Tag as Property;
                if (property != null)
                {
                    if (node.HasChildren)
                    {
                        node.ExpandAll();
                        foreach (TreeListNode innerNode in node.Nodes)
                        {
                            Property innerProperty = (Property)innerNode.Tag;
                            if (!(innerProperty.Name == "Value"))
                            {
                                if (this.m_hashDest.ContainsKey(innerProperty.MappedColumn))
                                {
                                    this.m_hashDest.Remove(innerProperty.MappedColumn);
                                }
                                innerProperty.MappedColumn = Property.EmptyMapping;
                                innerNode[this.clmDest] = string.Empty;
                            }
                        }
                    }
                    if (this.m_hashDest.ContainsKey(property.MappedColumn))
                    {
                        this.m_hashDest.Remove(property.MappedColumn);
                    }

                    node[this.clmDest] = string.Empty;
                    property.MappedColumn = Property.EmptyMapping;
                    if (this.m_hashDest.Keys.Count == 0)
                    {
                        this.EnableGroupPanel(this.m_grpOptions, false);
                        this.EnableGroupPanel(this.m_grpStart, false);
                    }
                }
            }
        }

        /// <summary>
        /// Locks the import and options buttons, shows the progress bar, then hands the source
        /// table and current options to the helper. Progress and completion arrive through
        /// DoProgress and DoDone. Only an exception thrown out of ImportData itself is caught here;
        /// it is logged and reported, and the buttons are restored.
        /// </summary>
        private void m_btnImport_Click(object sender, EventArgs e)
        {
            try
            {
                this.m_btnImport.Enabled = false;
                this.m_btnOptions.Enabled = false;
                this.m_prgImport.Visible = true;
                this.m_btnViewImportLog.Visible = false;
                this.m_btnImport.Enabled = false;
                this.m_btnOptions.Enabled = false;
                this.Importer.ImportData(this.m_dtSrc, this.m_crtImportParam);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Import Failed");
                PELDEBEXMessageBox.Show(LanguageService.GetString("EXC_IMPORT_NO_LOG"), LanguageService.GetString("CONTACT_LOG"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.m_prgImport.Visible = false;
                this.m_btnImport.Enabled = true;
                this.m_btnOptions.Enabled = true;
            }
        }

        /// <summary>
        /// Paints the first selected source row light blue each time its cell style is requested.
        /// </summary>
        private void m_treSrc_NodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e)
        {
            if (e.Node == this.m_treSrc.Selection[0])
            {
                e.Appearance.BackColor = Color.LightBlue;
            }
        }

        /// <summary>
        /// Besides highlighting the selected destination row, this applies the same Value-only edit
        /// rule as m_treDest_BeforeFocusNode each time that row is painted.
        /// </summary>
        private void m_treDest_NodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e)
        {
            if (e.Node == this.m_treDest.Selection[0])
            {
                e.Appearance.BackColor = Color.LightBlue;
                Property _prop = (Property)e.Node.Tag;
                clmDest.OptionsColumn.AllowEdit = _prop.Name == "Value";
            }
        }

        /// <summary>
        /// Maps the selected source column onto the selected destination row. The source node's tag
        /// holds the DataTable column name and its cell holds the caption the user sees. The tag is
        /// what goes into MappedColumn and m_hashDest, and the caption is what the destination cell
        /// displays. A column already in m_hashDest is refused, so each source column feeds at most
        /// one property.
        /// </summary>
        private void m_btnAdd_Click(object sender, EventArgs e)
        {
            if (this.m_treSrc.Selection.Count == 0)
            {
                return;
            }

            TreeListNode _srcNode = this.m_treSrc.Selection[0];
            string _column = (string)_srcNode.Tag;
            if (!this.IsValidColumnName(_column))
            {
                PELDEBEXMessageBox.Show(LanguageService.GetString("INVALID_COLUMN_NAME", new object[] { _column }), LanguageService.GetString("INVALID_COLUMN"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            if (this.m_hashDest.ContainsKey(_column))
            {
                PELDEBEXMessageBox.Show(LanguageService.GetString("COLUMN_ALREADY_MAPPED", new object[] { _column }), LanguageService.GetString("COLUMN_MAPPED"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            TreeListNode _selectedNode = this.m_treDest.Selection[0];
            TreeListNode _destNode = this.m_treDest.Selection[0];
            Property _prop = (Property)_destNode.Tag;
            // A row with children is resolved to one inner property: the only one directly,
            // otherwise the one chosen in the field picker. Cancelling the picker or choosing
            // nothing leaves _prop null, and the method ends with nothing changed.
            if (_destNode.HasChildren)
            {
                _destNode.ExpandAll();
                if (_prop.InnerProperties.Length == 1)
                {
                    _destNode = _destNode.Nodes[0];
                    _prop = _destNode.Tag as Property;
                }
                else
                {
                    using (frmFieldPicker _picker = new frmFieldPicker(_destNode.Nodes))
                    {
                        _prop = null;
                        if (_picker.ShowDialog() == DialogResult.OK)
                        {
                            TreeListNode _field = _picker.SelectedField;
                            if (_field != null)
                            {
                                _destNode = _field;
                                _prop = _field.Tag as Property;
                            }
                        }
                    }
                }
            }

            if (_prop == null)
            {
                return;
            }

            // Remapping frees the previous column first so it can be used for another property.
            string _oldColumn = _prop.MappedColumn;
            if (!string.IsNullOrEmpty(_oldColumn))
            {
                this.m_hashDest.Remove(_oldColumn);
            }
            _prop.MappedColumn = _column;
            _destNode[this.clmDest] = _srcNode[this.clmSrc];
            this.m_hashDest[_column] = _column;
            this.EnableGroupPanel(this.m_grpOptions, true);
            this.EnableGroupPanel(this.m_grpStart, true);
            // When the mapping landed on an inner row, the parent row gets a summary. With exactly
            // one inner row it mirrors that row's text; otherwise it shows the localized
            // multiple-mapping label.
            if (_selectedNode != null && _selectedNode != _destNode)
            {
                if (_selectedNode.HasChildren && _selectedNode.Nodes.Count == 1)
                {
                    _selectedNode[this.clmDest] = _destNode[this.clmDest];
                    return;
                }
                _selectedNode[this.clmDest] = LanguageService.GetString("MULTIPLE_MAPPING");
            }
        }

        /// <summary>
        /// The pattern .+ matches any string that contains at least one character other than a
        /// newline, so an empty column name is rejected.
        /// </summary>
        private bool IsValidColumnName(string columnName)
        {
            Regex regex = new Regex(".+");
            return regex.IsMatch(columnName);
        }

        /// <summary>
        /// On any mouse press over the source tree, starts a copy drag carrying the selected row's
        /// caption. Any failure is logged and otherwise ignored.
        /// </summary>
        private void m_treSrc_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                string column = (string)this.m_treSrc.Selection[0][this.clmSrc];
                this.m_treSrc.DoDragDrop(column, DragDropEffects.Copy);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Drag of source column failed");
            }
        }

        /// <summary>
        /// First step of the wizard. It checks the licence and the two selections, then starts the
        /// reader for the chosen data source: index 2 Outlook folders, 1 Excel, 0 CSV, matching the
        /// radio items built in InitFields. Each reader reports through ShowMessage and ImportDone.
        /// importFromOutlookSucceeded is set once a read has been started, for any source, and
        /// decides whether the tail of this method resets the add buttons, options and taken
        /// columns.
        /// </summary>
        private async void m_btnOpen_Click(object sender, EventArgs e)
        {
            this.importFromOutlookSucceeded = false;
            // Projects need the project interface feature; without it nothing else is checked.
            if (this.m_cmbSrcType.SelectedIndex == 1 && !Global.Global.IsEnabled(ClientFeatureType.ProjectInterface))
            {
                string message = LanguageService.GetString("NOT_ENTITLED", new object[]
                {   EntityName.Project});
                string caption = LanguageService.GetString("LICENSE");
                PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            if (this.m_cmbDataSrc.SelectedIndex < 0 || this.m_cmbSrcType.SelectedIndex < 0)
            {
                string message = LanguageService.GetString("CHOOSE_DATA_SOURCE");
                string caption = LanguageService.GetString("NOTIF");
                PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Outlook folders are offered only for contacts and tasks. Projects and calendar
            // events stop here, which matches the type filter in LoadOutlookFolder.
            if (this.m_cmbDataSrc.SelectedIndex == 2)
            {
                if (this.m_cmbSrcType.SelectedIndex == 1 || this.m_cmbSrcType.SelectedIndex == 3)
                {
                    string message = LanguageService.GetString("NO_SUPPORT_OUTLOOK_FOLDER", new object[]
                  { EntityName.ProjectPlural.ToLower()});
                    string caption = LanguageService.GetString("NOTIF");
                    PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                IEnumerable<PELDEBEX.Client.Outlook.Model.OutlookFolder> _outlookFolders;
                // This is an async void handler, so the await must stay inside try; an exception
                // escaping an async void method cannot be caught by any caller.
                try
                {
                    _outlookFolders = await LoadOutlookFolder();
                }
                catch (Exception ex)
                {
                    Log.LogError(ex, "Loading the Outlook folders failed");
                    PELDEBEXMessageBox.Show(LanguageService.GetString("CANN_READ_FILE"), LanguageService.GetString("INFOS"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                using (FrmTreeNodeChecker _frmChecker = new FrmTreeNodeChecker())
                {
                    _frmChecker.Text = LanguageService.GetString("IMPORT.CHOOSE_FOLDERS");
                    // Each folder is wrapped in a view model together with accessors for its name,
                    // id and parent id, and the list is bound to the checker dialog.
                    var _wizComponentViewModel = _outlookFolders.Select(folder => new FrmTreeNodeChecker.TreeNodeViewModel(folder, node => ((PELDEBEX.Client.Outlook.Model.OutlookFolder)node).Name, node => ((PELDEBEX.Client.Outlook.Model.OutlookFolder)node).Id.ToString(), node => ((PELDEBEX.Client.Outlook.Model.OutlookFolder)node).ParentId.ToString())).ToList();
                    _frmChecker.Bind(_wizComponentViewModel);
                    if (_frmChecker.ShowDialog() == DialogResult.OK)
                    {
                        this.importFromOutlookSucceeded = true;
                        // Builds the text later used in the mapping panel title from the checked
                        // folders. With folders A and B the loop produces ", A, , B, ", and
                        // Substring(1) drops the leading comma, leaving " A, , B, ".
                        this.outlookFolder = string.Empty;
                        var listOutlooks = _wizComponentViewModel.Where(viewModel => viewModel.IsSelect).ToList();
                        foreach (var item in listOutlooks)
                        {
                            this.outlookFolder = this.outlookFolder + ", " + item.Name + ", ";
                        }
                        if (this.outlookFolder.Length > 1)
                        {
                            this.outlookFolder = this.outlookFolder.Substring(1);
                        }
                        // With no folder checked, OK starts no reader, but the flag is already
                        // set, so the tail of the method still runs.
                        if (listOutlooks.Count > 0)
                        {
                            this.DisableGroupPanels();

                            OutlookReader outlookReader = new OutlookReader();
                            outlookReader.WorkerCompleted += new AsyncWorker<List<PELDEBEX.Client.Outlook.Model.OutlookFolder>, DataTable>.WorkerCompletedDelegate(this.ImportDone);
                            outlookReader.WorkerProgress += new AsyncWorker<List<PELDEBEX.Client.Outlook.Model.OutlookFolder>, DataTable>.WorkerProgressDelegate(this.ShowMessage);
                            // The reader receives the folder objects unwrapped from the checked
                            // view models.
                            outlookReader.Run(listOutlooks.Select(viewModel => viewModel.NodeData as PELDEBEX.Client.Outlook.Model.OutlookFolder).ToList(), false, false, base.ParentForm);
                        }
                    }
                }
            }
            else if (this.m_cmbDataSrc.SelectedIndex == 1)
            {
                this.m_dlgOpenFile.Title = LanguageService.GetString("CONTACT_OPEN_EXCEL");
                this.m_dlgOpenFile.Filter = this.m_strOpenExcelFilter;
                if (this.m_dlgOpenFile.ShowDialog(this) == DialogResult.OK)
                {
                    // Excel must be installed before reading. Any exception while checking or
                    // starting the reader clears the flag, so the tail does not run, and is
                    // reported as an unreadable file.
                    try
                    {
                        OfficeUtils officeUtils = new OfficeUtils();
                        if (!officeUtils.IsExcelInstalled())
                        {
                            string message = LanguageService.GetString("EXCEL_REQUIRED");
                            string caption = LanguageService.GetString("WARNING");
                            PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }

                        this.importFromOutlookSucceeded = true;

                        this.DisableGroupPanels();


                        string fileName = this.m_dlgOpenFile.FileName;
                        // For a file source the title text is the file name between separators,
                        // for example ", data.csv, ".
                        this.outlookFolder = ", " + fileName + ", ";
                        ExcelReader excelReader = new ExcelReader();
                        excelReader.WorkerCompleted += new AsyncWorker<string, DataTable>.WorkerCompletedDelegate(this.ImportDone);
                        excelReader.WorkerProgress += new AsyncWorker<string, DataTable>.WorkerProgressDelegate(this.ShowMessage);
                        excelReader.Run(fileName, false, false, base.ParentForm);
                    }
                    catch
                    {
                        this.importFromOutlookSucceeded = false;
                        string message = LanguageService.GetString("CANN_READ_FILE");
                        string caption = LanguageService.GetString("INFOS");
                        PELDEBEXMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }


                }
            }
            else if (this.m_cmbDataSrc.SelectedIndex == 0)
            {
                this.m_dlgOpenFile.Title = LanguageService.GetString("CONTACT_OPEN_CSV");
                this.m_dlgOpenFile.Filter = this.m_strOpenCsvFilter;
                if (this.m_dlgOpenFile.ShowDialog(this) == DialogResult.OK)
                {
                    this.importFromOutlookSucceeded = true;
                    this.DisableGroupPanels();
                    string fileName = this.m_dlgOpenFile.FileName;
                    this.outlookFolder = ", " + fileName + ", ";
                    CSVReader csvReader = new CSVReader();
                    csvReader.WorkerCompleted += new AsyncWorker<string, DataTable>.WorkerCompletedDelegate(this.ImportDone);
                    csvReader.WorkerProgress += new AsyncWorker<string, DataTable>.WorkerProgressDelegate(this.ShowMessage);
                    csvReader.Run(fileName, false, false, base.ParentForm);
                }
            }

            // Runs only when a read was started and ImportDone has not already cleared the flag.
            // Otherwise it would wipe the taken columns that ReloadColumnSrc has just registered.
            // The add buttons stay disabled until ImportDone enables them, and the phone, address,
            // email and company buttons are shown only for CSV sources.
            if (this.importFromOutlookSucceeded)
            {
                this.m_addPhoneNumber.Enabled = false;
                this.m_addPostAdd.Enabled = false;
                this.m_addEmail.Enabled = false;
                this.m_addCompany.Enabled = false;
                this.m_addCategory.Enabled = false;
                this.m_addPhoneNumber.Visible = this.m_cmbDataSrc.SelectedIndex == 0;
                this.m_addPostAdd.Visible = this.m_cmbDataSrc.SelectedIndex == 0;
                this.m_addEmail.Visible = this.m_cmbDataSrc.SelectedIndex == 0;
                this.m_addCompany.Visible = this.m_cmbDataSrc.SelectedIndex == 0;
                this.m_crtImportParam = new ImportParam();
                this.m_hashDest = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Gets the agent URL, loads the profiles, then loads every folder of the default profile.
        /// Only contact folders are kept for index 0 and task folders for index 2; any other index
        /// yields an empty list. Exceptions from the services propagate to m_btnOpen_Click.
        /// </summary>
        private async Task<IEnumerable<PELDEBEX.Client.Outlook.Model.OutlookFolder>> LoadOutlookFolder()
        {
            var agentUrlAddress = _agentSvc.GetOutlookAgentUrlAddress();
            var profiles = await _outlookProfileService.LoadAllOutlookProfiles(agentUrlAddress);
            var folders = await _outlookProfileService.LoadAllFolders(agentUrlAddress, profiles.DefaultProfile);
            var outlookFolders = new List<PELDEBEX.Client.Outlook.Model.OutlookFolder>();

            switch (this.m_cmbSrcType.SelectedIndex)
            {
                case 0:
                    outlookFolders = folders.Where(m => m.OutlookType == OutlookType.Contact).ToList();
                    break;
                case 2:
                    outlookFolders = folders.Where(m => m.OutlookType == OutlookType.Task).ToList();
                    break;
            }

            return outlookFolders;
        }

        /// <summary>
        /// The source panel is never disabled here, so the user can always pick another type or
        /// file.
        /// </summary>
        private void DisableGroupPanels()
        {
            this.EnableGroupPanel(this.m_grpMappings, false);
            this.EnableGroupPanel(this.m_grpOptions, false);
            this.EnableGroupPanel(this.m_grpStart, false);
        }

        /// <summary>
        /// Toggles the panel's child controls, not the GroupControl itself, so the panel a control
        /// is added to in InitializeComponent decides when it is usable.
        /// </summary>
        private void EnableGroupPanel(GroupControl groupControl, bool enabled)
        {
            foreach (Control control in groupControl.Controls)
            {
                control.Enabled = enabled;
            }
        }

        /// <summary>
        /// Progress callback of the readers. From another thread it marshals with Invoke, which
        /// waits for the UI thread, reusing one cached delegate; on the UI thread it updates
        /// directly.
        /// </summary>
        private void ShowMessage(object sender, long current, long total, string message)
        {
            if (base.InvokeRequired)
            {
                if (this.messageProgressDlg == null)
                {
                    this.messageProgressDlg = new MessageProgressDlg(this.ShowMessageProgress);
                }
                base.Invoke(this.messageProgressDlg, current, total, message);
                return;
            }

            this.ShowMessageProgress(current, total, message);
        }

        /// <summary>
        /// Shows the reader progress bar running from 0 to total; both longs are narrowed to int
        /// for the control.
        /// </summary>
        private void ShowMessageProgress(long current, long total, string message)
        {
            this.m_prgLogin.Visible = true;
            this.m_prgLogin.Properties.Maximum = (int)total;
            this.m_prgLogin.Properties.Minimum = 0;
            this.m_prgLogin.EditValue = (int)current;
        }

        /// <summary>
        /// Completion callback of every reader. It always resets the taken columns and options and
        /// enables the mapping panel. Only with success and a non-null table does it create a new
        /// helper, add synthetic columns and rebuild both trees. Order matters: InitImporter must
        /// precede CheckAddReflectionTable and ReloadColumnSrc, which read Importer, and m_dtSrc
        /// must be set before ReloadColumnSrc enumerates it. Clearing the flag tells the tail of
        /// m_btnOpen_Click to skip its own reset if this ran first.
        /// </summary>
        private void ImportDone(object sender, bool success, DataTable result)
        {
            this.importFromOutlookSucceeded = false;
            this.EnableGroupPanel(this.m_grpMappings, true);
            this.m_addPostAdd.Enabled = this.m_cmbSrcType.SelectedIndex == 0;
            this.m_addEmail.Enabled = this.m_cmbSrcType.SelectedIndex == 0;
            this.m_addPhoneNumber.Enabled = this.m_cmbSrcType.SelectedIndex == 0;
            this.m_addCompany.Enabled = this.m_cmbSrcType.SelectedIndex == 0;
            this.m_addCategory.Enabled = this.m_cmbSrcType.SelectedIndex <= 1;
            this.m_hashDest = new Dictionary<string, string>();
            this.m_crtImportParam = new ImportParam();
            if (success && result != null)
            {
                InitImporter();
                this.CheckAddReflectionTable(ref result);
                this.m_dtSrc = result;
                this.ReloadColumnSrc();
            }

            // The reader progress bar is hidden on failure as well.
            this.m_prgLogin.Visible = false;
        }

        /// <summary>
        /// For contacts only, adds one synthetic column for each property that has a Value inner
        /// property, filled with the label from AdjustNameInnerProperty. Other entity types keep
        /// their table unchanged.
        /// </summary>
        private void CheckAddReflectionTable(ref DataTable table)
        {
            if (this.m_cmbSrcType.SelectedIndex == 0)
            {
                foreach (Property property in this.Importer.GetProperties())
                {
                    if (property.HasInnerProperties)
                    {
                        if (property.InnerProperties.Any(innerP => innerP.Name == "Value"))
                        {
                            this.AddNewColumn(ref table, property, this.AdjustNameInnerProperty(property));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Phone numbers, post addresses and email addresses get the localized others label as
        /// their default constant; any other property falls back to its DisplayName.
        /// </summary>
        private string AdjustNameInnerProperty(Property property)
        {
            if (property.Name == "PhoneNumbers")
            {
                return LanguageService.GetString("OTHERS");
            }
            else if (property.Name == "PostAddresses")
            {
                return LanguageService.GetString("OTHERS");
            }
            else if (property.Name == "EmailAddresses")
            {
                return LanguageService.GetString("OTHERS");
            }

            return property.DisplayName;
        }

        /// <summary>
        /// Rebuilds both trees from m_dtSrc and the importer. The source tree lists only columns
        /// without ExtendedProperties, which hides the synthetic ones; each node has the column
        /// name as tag and the caption as text, and Outlook captions go through
        /// DataHelper.GetDisplayName. The destination tree gets one row per property and one child
        /// per inner property. Each Value child shows its default label and has its column
        /// registered as taken. If the importer returns no properties, the old destination tree
        /// stays in place.
        /// </summary>
        private void ReloadColumnSrc()
        {
            this.m_treSrc.Nodes.Clear();
            this.m_treSrc.BeginUnboundLoad();
            foreach (DataColumn column in this.m_dtSrc.Columns)
            {
                if (column.ExtendedProperties.Count == 0)
                {
                    this.m_treSrc.AppendNode(new object[]
                    {
                         this.m_cmbDataSrc.SelectedIndex == 2 ? DataHelper.GetDisplayName(column.Caption) : column.Caption
                    }, null, column.ColumnName);
                }
            }

            this.m_treSrc.EndUnboundLoad();
            this.m_grpMappings.Text = LanguageService.GetString("MAPPING") + " -> " + this.outlookFolder + ", ";
            this.m_addPostAdd.Enabled = this.m_cmbSrcType.SelectedIndex == 0;
            this.m_addEmail.Enabled = this.m_cmbSrcType.SelectedIndex == 0;
            this.m_addPhoneNumber.Enabled = this.m_cmbSrcType.SelectedIndex == 0;
            this.m_addCompany.Enabled = this.m_cmbSrcType.SelectedIndex == 0;
            this.m_addCategory.Enabled = this.m_cmbSrcType.SelectedIndex <= 1;
            Property[] _props = this.Importer.GetProperties();
            if (_props == null)
            {
                return;
            }

            this.m_treDest.Nodes.Clear();
            this.m_treDest.BeginUnboundLoad();
            foreach (Property property in _props)
            {
                TreeListNode _propNode = this.m_treDest.AppendNode(new object[]
                { property.DisplayName, string.Empty }, null, property);
                if (property.HasInnerProperties)
                {
                    foreach (Property inner in property.InnerProperties)
                    {
                        if (inner.Name == "Value")
                        {
                            this.m_treDest.AppendNode(new object[] { inner.DisplayName, this.AdjustNameInnerProperty(property) }, _propNode, inner);
                            this.m_hashDest[inner.MappedColumn] = inner.MappedColumn;
                        }
                        else
                        {
                            this.m_treDest.AppendNode(new object[] { inner.DisplayName, string.Empty }, _propNode, inner);
                        }
                    }

                    // A single inner row is hidden so the parent row acts for it in m_btnAdd_Click
                    // and PreloadProperty.
                    if (_propNode.Nodes.Count == 1)
                    {
                        _propNode.Nodes[0].Visible = false;
                    }
                }
            }

            this.m_treDest.EndUnboundLoad();
        }

        /// <summary>
        /// Resets per-session state and the localized texts; all later panels start disabled until
        /// a source has been read.
        /// </summary>
        private void ReloadContent()
        {
            this.m_crtImportParam = new ImportParam();
            this.outlookFolder = string.Empty;
            this.m_hashDest = new Dictionary<string, string>();
            this.m_arrLog = new List<string>();
            this.DisableGroupPanels();
            this.InitFields();
        }

        /// <summary>
        /// Import progress from the helper. Unlike ShowMessage, this marshals with BeginInvoke, so
        /// the raising thread does not wait for the UI. The delegate is created once and reused.
        /// </summary>
        private void DoProgress(object sender, long curValue, long minValue, long maxValue, string message)
        {
            if (base.InvokeRequired)
            {
                if (this.progressDlg == null)
                {
                    this.progressDlg = new ProgressDlg(this.DoProgressInvoke);
                }
                base.BeginInvoke(this.progressDlg, sender, curValue, minValue, maxValue, message);
                return;
            }

            this.DoProgressInvoke(sender, curValue, minValue, maxValue, message);
        }

        /// <summary>
        /// The long bounds and value are narrowed to int before they are set on the import progress
        /// bar.
        /// </summary>
        private void DoProgressInvoke(object sender, long curValue, long minValue, long maxValue, string message)
        {
            this.m_prgImport.Properties.Minimum = (int)minValue;
            this.m_prgImport.Properties.Maximum = (int)maxValue;
            this.m_prgImport.EditValue = (int)curValue;
        }

        /// <summary>
        /// Import completion from the helper, queued onto the UI thread when raised elsewhere, in
        /// the same way as DoProgress.
        /// </summary>
        private void DoDone(object sender, bool success, List<string> errors)
        {
            if (base.InvokeRequired)
            {
                if (this.doneDlg == null)
                {
                    this.doneDlg = new DoneDlg(this.DoDoneInvoke);
                }
                base.BeginInvoke(this.doneDlg, sender, success, errors);
                return;
            }

            this.DoDoneInvoke(sender, success, errors);
        }

        /// <summary>
        /// Hides the progress bar, detaches both handlers from the current helper and builds the
        /// summary from the selected type's text in lower case. Removing with new delegate
        /// instances works because delegates compare equal by target and method. On failure or any
        /// reported error, the error list becomes the log behind the view-log button, an error note
        /// is appended and that button is revealed.
        /// </summary>
        private void DoDoneInvoke(object sender, bool success, List<string> errors)
        {
            this.m_prgImport.Visible = false;
            this.Importer.OnDone -= new DoneDlg(this.DoDone);
            this.Importer.OnProgress -= new ProgressDlg(this.DoProgress);
            string message = string.Format(LanguageService.GetString("IMPORT_OF_COMPLETED"), this.m_cmbSrcType.EditValue.ToString().ToLower());
            if (!success || errors.Count > 0)
            {
                if (errors != null)
                {
                    this.m_arrLog = errors;
                }
                message += LanguageService.GetString("ERR_OCCURED");
                this.m_btnViewImportLog.Visible = true;
            }

            PELDEBEXMessageBox.Show(message, LanguageService.GetString("CONTACT_IMPORT"), MessageBoxButtons.OK);

        }

        /// <summary>
        /// The handler checks InvokeRequired, so a language change raised off the UI thread is
        /// queued onto it before InitFields runs.
        /// </summary>
        private void OnLanguageChanged(object sender, string languageCode)
        {
            if (base.InvokeRequired)
            {
                base.BeginInvoke(new Action(this.InitFields));
                return;
            }
            this.InitFields();
        }

        /// <summary>
        /// Fills the combos, file filters and texts in the current language. Clearing the type
        /// items and selecting index 0 resets the entity type to the first entry. After
        /// construction, this also fires m_cmbSrcType_SelectedIndexChanged whenever the index
        /// actually changes, which disables the later panels.
        /// </summary>
        private void InitFields()
        {
            // Type of Contact
            this.m_cmbSrcType.Properties.Items.Clear();
            this.m_cmbSrcType.Properties.Items.Add(LanguageService.GetString("CONTACTS_COMPANIES", new object[] { EntityName.ContactPlural, EntityName.CompanyPlural }));
            this.m_cmbSrcType.Properties.Items.Add(EntityName.ProjectPlural);
            this.m_cmbSrcType.Properties.Items.Add(ItemName.TaskPlural);
           
            this.m_cmbSrcType.SelectedIndex = 0;

            //Select Source File
            this.m_strOpenExcelFilter = LanguageService.GetString("CONTACT_EXCEL_FILES") + " (*.*)|*.*";
            this.m_strOpenCsvFilter = LanguageService.GetString("TOOL_CSV_FILES") + " (*.csv)|*.csv";
            this.m_strSaveMappingFilter = LanguageService.GetString("CONTACT_MAPPING") + " (*.mapping)|*.mapping";
            this.m_lblSrcType.Text = LanguageService.GetString("DEST_CONTACTS");
            this.m_lblDataSrc.Text = LanguageService.GetString("DATA_SOURCE");
            // Rader Item
            this.m_cmbDataSrc.Properties.Items.Clear();

            // The item order CSV, Excel, Outlook folders gives the indexes 0, 1 and 2 that
            // m_btnOpen_Click branches on.
            this.m_cmbDataSrc.Properties.Items.AddRange(new RadioGroupItem[]
                                                        {
                                                         new RadioGroupItem(0,LanguageService.GetString("TOOL_CSV_FILES"))
                                                        ,new RadioGroupItem(1,LanguageService.GetString("CONTACT_EXCEL_FILES"))
                                                        ,new RadioGroupItem(2,LanguageService.GetString("IMPORT.FROM_OUTLOOK_FOLDER"))});
            // The Outlook folder option is disabled, with an explanatory tooltip, when the
            // installed Outlook reports a 64-bit build.
            if (new OfficeUtils().GetOutlookVersion().BitVersion == 64)
            {
                this.m_cmbDataSrc.Properties.Items[2].Enabled = false;
                this.m_cmbDataSrc.ToolTip = LanguageService.GetString("NOT_ENTITLED_STANDARD_OUTLOOK");
            }
            else
            {
                this.m_cmbDataSrc.Properties.Items[2].Enabled = true;
                this.m_cmbDataSrc.ToolTip = null;
            }
            // LinkLabel
            this.m_lnkHelpMapping.Text = LanguageService.GetString("DETAIL_PROPERTY");
            this.m_lnkHelpOptions.Text = LanguageService.GetString("DETAIL_PROPERTY");
            this.m_lnkHelpSource.Text = LanguageService.GetString("DETAIL_PROPERTY");
            this.m_lnkHelpStart.Text = LanguageService.GetString("DETAIL_PROPERTY");

            // BUtton
            this.m_btnOpen.Text = LanguageService.GetString("BTN_OPEN_FILE");

            this.m_addCategory.Text = " " + EntityName.Category;
            this.m_addCompany.Text = " " + EntityName.Company;
            this.m_addEmail.Text = " " + LanguageService.GetString("CONTACT_EMAIL");
            this.m_addPostAdd.Text = " " + LanguageService.GetString("CONTACT_ADDRESS");
            this.m_addPhoneNumber.Text = " " + LanguageService.GetString("CONTACT_PHONE_NUMBER");

            this.m_btnAdd.Text = LanguageService.GetString("BTN_ADD") + " ";
            this.m_btnClear.Text = " " + LanguageService.GetString("BTN_REMOVE");

            this.m_btnImport.Text = LanguageService.GetString("IMPORT_START");
            this.m_btnOptions.Text = LanguageService.GetString("OPTIONS");
            this.m_btnSaveMapping.Text = LanguageService.GetString("SAVE_MAPPING");
            this.m_btnLoadMapping.Text = LanguageService.GetString("LOAD_MAPPING");
            this.m_btnRemove.Text = LanguageService.GetString("CONTACT_EXPORT_LOG");
            this.m_btnViewImportLog.Text = LanguageService.GetString("IMPORT_VIEW_LOG");

            // The destination mapping column and the source column share one caption.
            this.clmDest.Caption = this.clmSrc.Caption = LanguageService.GetString("CONTACT_COLUMN_IN_CSV");
            this.clmProperty.Caption = string.Format(LanguageService.GetString("SELECT_MAPPING_FILE"), LanguageService.ProductName);
          
            // GRoupControl
            this.m_grpSource.Text = LanguageService.GetString("WIZARD.SourceFile");
            this.m_grpMappings.Text = LanguageService.GetString("MAPPING");
            this.m_grpOptions.Text = LanguageService.GetString("OPTIONS");
            this.m_grpStart.Text = LanguageService.GetString("IMPORT_START");
        }
        #endregion

        /// <summary>
        /// Detaching from the static LanguageChanged event matters: the static event holds a
        /// reference to this control, so without it the disposed control would stay reachable and
        /// keep receiving language changes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                LanguageService.LanguageChanged -= new LanguageChangedDlg(this.OnLanguageChanged);
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The Controls.Add calls decide panel membership: m_grpSource holds the
        /// type combo, data source radio, open button and reader progress bar; m_grpMappings holds
        /// both trees and the mapping buttons; m_grpOptions holds the options button; m_grpStart
        /// holds the import button, its progress bar and the log button. EnableGroupPanel toggles
        /// exactly these children.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_cmbSrcType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.m_lblSrcType = new DevExpress.XtraEditors.LabelControl();
            this.m_lblDataSrc = new DevExpress.XtraEditors.LabelControl();
            this.m_grpSource = new DevExpress.XtraEditors.GroupControl();
            this.m_prgLogin = new DevExpress.XtraEditors.ProgressBarControl();
            this.m_btnOpen = new DevExpress.XtraEditors.SimpleButton();
            this.m_cmbDataSrc = new DevExpress.XtraEditors.RadioGroup();
            this.m_lnkHelpSource = new LinkLabel();
            this.m_grpMappings = new DevExpress.XtraEditors.GroupControl();
            this.m_lnkHelpMapping = new LinkLabel();
            this.m_addCategory = new DevExpress.XtraEditors.SimpleButton();
            this.m_addCompany = new DevExpress.XtraEditors.SimpleButton();
            this.m_addEmail = new DevExpress.XtraEditors.SimpleButton();
            this.m_addPostAdd = new DevExpress.XtraEditors.SimpleButton();
            this.m_addPhoneNumber = new DevExpress.XtraEditors.SimpleButton();
            this.m_btnClear = new DevExpress.XtraEditors.SimpleButton();
            this.m_btnAdd = new DevExpress.XtraEditors.SimpleButton();
            this.m_treDest = new TreeList();
            this.clmProperty = new TreeListColumn();
            this.clmDest = new TreeListColumn();
            this.m_treSrc = new TreeList();
            this.clmSrc = new TreeListColumn();
            this.m_btnLoadMapping = new DevExpress.XtraEditors.SimpleButton();
            this.m_btnSaveMapping = new DevExpress.XtraEditors.SimpleButton();
            this.m_btnRemove = new DevExpress.XtraEditors.SimpleButton();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.repositoryItemImageComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.repositoryItemImageComboBox2 = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.m_btnOptions = new DevExpress.XtraEditors.SimpleButton();
            this.m_dlgOpenFile = new OpenFileDialog();
            this.m_grpOptions = new DevExpress.XtraEditors.GroupControl();
            this.m_lnkHelpOptions = new LinkLabel();
            this.m_grpStart = new DevExpress.XtraEditors.GroupControl();
            this.m_btnViewImportLog = new DevExpress.XtraEditors.SimpleButton();
            this.m_prgImport = new DevExpress.XtraEditors.ProgressBarControl();
            this.m_btnImport = new DevExpress.XtraEditors.SimpleButton();
            this.m_lnkHelpStart = new LinkLabel();
            this.m_dlgSaveFile = new SaveFileDialog();
            this.m_dlgMapping = new OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.m_cmbSrcType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_grpSource)).BeginInit();
            this.m_grpSource.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_prgLogin.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_cmbDataSrc.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_grpMappings)).BeginInit();
            this.m_grpMappings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_treDest)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_treSrc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_grpOptions)).BeginInit();
            this.m_grpOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_grpStart)).BeginInit();
            this.m_grpStart.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_prgImport.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // m_cmbSrcType
            // 
            this.m_cmbSrcType.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.m_cmbSrcType.Location = new Point(317, 29);
            this.m_cmbSrcType.Name = "m_cmbSrcType";
            this.m_cmbSrcType.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.m_cmbSrcType.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
            this.m_cmbSrcType.Size = new Size(185, 20);
            this.m_cmbSrcType.TabIndex = 0;
            // 
            // m_lblSrcType
            // 
            this.m_lblSrcType.Location = new Point(16, 32);
            this.m_lblSrcType.Name = "m_lblSrcType";
            this.m_lblSrcType.Size = new Size(144, 13);
            this.m_lblSrcType.TabIndex = 1;
            // 
            // m_lblDataSrc
            // 
            this.m_lblDataSrc.Location = new Point(16, 67);
            this.m_lblDataSrc.Name = "m_lblDataSrc";
            this.m_lblDataSrc.Size = new Size(139, 13);
            this.m_lblDataSrc.TabIndex = 3;
            // 
            // m_grpSource
            // 
            this.m_grpSource.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_grpSource.Controls.Add(this.m_prgLogin);
            this.m_grpSource.Controls.Add(this.m_btnOpen);
            this.m_grpSource.Controls.Add(this.m_cmbDataSrc);
            this.m_grpSource.Controls.Add(this.m_lblSrcType);
            this.m_grpSource.Controls.Add(this.m_lblDataSrc);
            this.m_grpSource.Controls.Add(this.m_cmbSrcType);
            this.m_grpSource.Controls.Add(this.m_lnkHelpSource);
            this.m_grpSource.Location = new Point(13, 15);
            this.m_grpSource.Name = "m_grpSource";
            this.m_grpSource.Size = new Size(722, 121);
            this.m_grpSource.TabIndex = 4;
            // 
            // m_prgLogin
            // 
            this.m_prgLogin.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_prgLogin.Location = new Point(317, 92);
            this.m_prgLogin.Name = "m_prgLogin";
            this.m_prgLogin.Properties.Step = 1;
            this.m_prgLogin.Size = new Size(389, 18);
            this.m_prgLogin.TabIndex = 6;
            this.m_prgLogin.Visible = false;
            // 
            // m_btnOpen
            // 
            this.m_btnOpen.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.m_btnOpen.Location = new Point(631, 60);
            this.m_btnOpen.Name = "m_btnOpen";
            this.m_btnOpen.Size = new Size(75, 23);
            this.m_btnOpen.TabIndex = 4;
            // 
            // m_cmbDataSrc
            // 
            this.m_cmbDataSrc.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.m_cmbDataSrc.Location = new Point(317, 60);
            this.m_cmbDataSrc.Name = "m_cmbDataSrc";
            this.m_cmbDataSrc.Properties.Appearance.BackColor = Color.Transparent;
            this.m_cmbDataSrc.Properties.Appearance.Options.UseBackColor = true;
            this.m_cmbDataSrc.Properties.BorderStyle = BorderStyles.NoBorder;
            this.m_cmbDataSrc.Properties.Columns = 3;
            this.m_cmbDataSrc.Size = new Size(308, 23);
            this.m_cmbDataSrc.TabIndex = 5;
            // 
            // m_lnkHelpSource
            // 
            this.m_lnkHelpSource.AutoSize = true;
            this.m_lnkHelpSource.LinkColor = Color.FromArgb(0, 0, 192);
            this.m_lnkHelpSource.Location = new Point(13, 97);
            this.m_lnkHelpSource.Name = "m_lnkHelpSource";
            this.m_lnkHelpSource.Size = new Size(68, 13);
            this.m_lnkHelpSource.TabIndex = 18;
            this.m_lnkHelpSource.TabStop = true;
            this.m_lnkHelpSource.VisitedLinkColor = Color.FromArgb(0, 0, 192);
            // 
            // m_grpMappings
            // 
            this.m_grpMappings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_grpMappings.Controls.Add(this.m_lnkHelpMapping);
            this.m_grpMappings.Controls.Add(this.m_addCategory);
            this.m_grpMappings.Controls.Add(this.m_addCompany);
            this.m_grpMappings.Controls.Add(this.m_addEmail);
            this.m_grpMappings.Controls.Add(this.m_addPostAdd);
            this.m_grpMappings.Controls.Add(this.m_addPhoneNumber);
            this.m_grpMappings.Controls.Add(this.m_btnClear);
            this.m_grpMappings.Controls.Add(this.m_btnAdd);
            this.m_grpMappings.Controls.Add(this.m_treDest);
            this.m_grpMappings.Controls.Add(this.m_treSrc);
            this.m_grpMappings.Controls.Add(this.m_btnLoadMapping);
            this.m_grpMappings.Controls.Add(this.m_btnSaveMapping);
            this.m_grpMappings.Controls.Add(this.m_btnRemove);
            this.m_grpMappings.Location = new Point(13, 151);
            this.m_grpMappings.Name = "m_grpMappings";
            this.m_grpMappings.Size = new Size(722, 366);
            this.m_grpMappings.TabIndex = 5;
            // 
            // m_lnkHelpMapping
            // 
            this.m_lnkHelpMapping.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.m_lnkHelpMapping.AutoSize = true;
            this.m_lnkHelpMapping.LinkColor = Color.FromArgb(0, 0, 192);
            this.m_lnkHelpMapping.Location = new Point(13, 339);
            this.m_lnkHelpMapping.Name = "m_lnkHelpMapping";
            this.m_lnkHelpMapping.Size = new Size(68, 13);
            this.m_lnkHelpMapping.TabIndex = 17;
            this.m_lnkHelpMapping.TabStop = true;
            this.m_lnkHelpMapping.VisitedLinkColor = Color.FromArgb(0, 0, 192);
            // 
            // m_addCategory
            // 
            this.m_addCategory.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_addCategory.Location = new Point(606, 296);
            this.m_addCategory.Name = "m_addCategory";
            this.m_addCategory.Size = new Size(100, 24);
            this.m_addCategory.TabIndex = 16;
            // 
            // m_addCompany
            // 
            this.m_addCompany.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_addCompany.Location = new Point(606, 266);
            this.m_addCompany.Name = "m_addCompany";
            this.m_addCompany.Size = new Size(100, 24);
            this.m_addCompany.TabIndex = 15;
            // 
            // m_addEmail
            // 
            this.m_addEmail.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_addEmail.Location = new Point(606, 236);
            this.m_addEmail.Name = "m_addEmail";
            this.m_addEmail.Size = new Size(100, 24);
            this.m_addEmail.TabIndex = 14;
            // 
            // m_addPostAdd
            // 
            this.m_addPostAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_addPostAdd.Location = new Point(606, 206);
            this.m_addPostAdd.Name = "m_addPostAdd";
            this.m_addPostAdd.Size = new Size(100, 24);
            this.m_addPostAdd.TabIndex = 13;
            // 
            // m_addPhoneNumber
            // 
            this.m_addPhoneNumber.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_addPhoneNumber.Location = new Point(606, 176);
            this.m_addPhoneNumber.Name = "m_addPhoneNumber";
            this.m_addPhoneNumber.Size = new Size(100, 24);
            this.m_addPhoneNumber.TabIndex = 12;
            // 
            // m_btnClear
            // 
            this.m_btnClear.Location = new Point(240, 118);
            this.m_btnClear.Name = "m_btnClear";
            this.m_btnClear.Size = new Size(61, 24);
            this.m_btnClear.TabIndex = 11;
            // 
            // m_btnAdd
            // 
            this.m_btnAdd.Location = new Point(240, 88);
            this.m_btnAdd.Name = "m_btnAdd";
            this.m_btnAdd.Size = new Size(61, 24);
            this.m_btnAdd.TabIndex = 10;
            // 
            // m_treDest
            // 
            this.m_treDest.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_treDest.Columns.AddRange(new TreeListColumn[] { this.clmProperty, this.clmDest });
            this.m_treDest.Location = new Point(317, 32);
            this.m_treDest.Name = "m_treDest";
            this.m_treDest.OptionsSelection.UseIndicatorForSelection = true;
            this.m_treDest.Size = new Size(276, 288);
            this.m_treDest.TabIndex = 9;
            // 
            // clmProperty
            // 
            this.clmProperty.FieldName = "Property";
            this.clmProperty.Name = "clmProperty";
            this.clmProperty.OptionsColumn.AllowEdit = false;
            this.clmProperty.OptionsColumn.AllowMove = false;
            this.clmProperty.OptionsColumn.AllowSize = false;
            this.clmProperty.OptionsColumn.AllowSort = false;
            this.clmProperty.OptionsColumn.ReadOnly = true;
            this.clmProperty.Visible = true;
            this.clmProperty.VisibleIndex = 0;
            // 
            // clmDest
            // 
            this.clmDest.FieldName = "MappedColumn";
            this.clmDest.Name = "clmDest";
            this.clmDest.OptionsColumn.AllowMove = false;
            this.clmDest.OptionsColumn.AllowSort = false;
            this.clmDest.Visible = true;
            this.clmDest.VisibleIndex = 1;
            // 
            // m_treSrc
            // 
            this.m_treSrc.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.m_treSrc.Appearance.FocusedRow.BackColor = SystemColors.ActiveCaption;
            this.m_treSrc.Appearance.FocusedRow.BackColor2 = SystemColors.ActiveCaption;
            this.m_treSrc.Appearance.FocusedRow.Options.UseBackColor = true;
            this.m_treSrc.Appearance.SelectedRow.BackColor = SystemColors.ActiveCaption;
            this.m_treSrc.Appearance.SelectedRow.BackColor2 = SystemColors.ActiveCaption;
            this.m_treSrc.Appearance.SelectedRow.BorderColor = SystemColors.ActiveCaptionText;
            this.m_treSrc.Appearance.SelectedRow.Options.UseBackColor = true;
            this.m_treSrc.Appearance.SelectedRow.Options.UseBorderColor = true;
            this.m_treSrc.Columns.AddRange(new TreeListColumn[] { this.clmSrc });
            this.m_treSrc.Location = new Point(16, 32);
            this.m_treSrc.Name = "m_treSrc";
            this.m_treSrc.OptionsBehavior.Editable = false;
            this.m_treSrc.OptionsSelection.UseIndicatorForSelection = true;
            this.m_treSrc.OptionsView.ShowRoot = false;
            this.m_treSrc.Size = new Size(208, 288);
            this.m_treSrc.TabIndex = 8;
            // 
            // clmSrc
            // 
            this.clmSrc.FieldName = "SourceColumn";
            this.clmSrc.Name = "clmSrc";
            this.clmSrc.OptionsColumn.AllowEdit = false;
            this.clmSrc.Visible = true;
            this.clmSrc.VisibleIndex = 0;
            // 
            // m_btnLoadMapping
            // 
            this.m_btnLoadMapping.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_btnLoadMapping.Location = new Point(317, 329);
            this.m_btnLoadMapping.Name = "m_btnLoadMapping";
            this.m_btnLoadMapping.Size = new Size(100, 23);
            this.m_btnLoadMapping.TabIndex = 2;
            // 
            // m_btnSaveMapping
            // 
            this.m_btnSaveMapping.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_btnSaveMapping.Location = new Point(423, 329);
            this.m_btnSaveMapping.Name = "m_btnSaveMapping";
            this.m_btnSaveMapping.Size = new Size(100, 23);
            this.m_btnSaveMapping.TabIndex = 1;
            // 
            // m_btnRemove
            // 
            this.m_btnRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_btnRemove.Location = new Point(529, 329);
            this.m_btnRemove.Name = "m_btnRemove";
            this.m_btnRemove.Size = new Size(64, 23);
            this.m_btnRemove.TabIndex = 0;
            // 
            // repositoryItemCheckEdit1
            // 
            this.repositoryItemCheckEdit1.AutoHeight = false;
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            // 
            // repositoryItemImageComboBox1
            // 
            this.repositoryItemImageComboBox1.AutoHeight = false;
            this.repositoryItemImageComboBox1.Items.AddRange(new ImageComboBoxItem[] {
                new ImageComboBoxItem(string.Empty, true, 0),
                new ImageComboBoxItem(string.Empty, true, 1)});
            this.repositoryItemImageComboBox1.Name = "repositoryItemImageComboBox1";
            // 
            // repositoryItemCheckEdit2
            // 
            this.repositoryItemCheckEdit2.AutoHeight = false;
            this.repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
            // 
            // repositoryItemImageComboBox2
            // 
            this.repositoryItemImageComboBox2.AutoHeight = false;
            this.repositoryItemImageComboBox2.Items.AddRange(new ImageComboBoxItem[] {
                new ImageComboBoxItem(string.Empty, true, 0),
                new ImageComboBoxItem(string.Empty, true, 1)});
            this.repositoryItemImageComboBox2.Name = "repositoryItemImageComboBox2";
            // 
            // m_btnOptions
            // 
            this.m_btnOptions.Location = new Point(16, 32);
            this.m_btnOptions.Name = "m_btnOptions";
            this.m_btnOptions.Size = new Size(126, 23);
            this.m_btnOptions.TabIndex = 7;
            // 
            // m_grpOptions
            // 
            this.m_grpOptions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_grpOptions.Controls.Add(this.m_lnkHelpOptions);
            this.m_grpOptions.Controls.Add(this.m_btnOptions);
            this.m_grpOptions.Location = new Point(13, 533);
            this.m_grpOptions.Name = "m_grpOptions";
            this.m_grpOptions.Size = new Size(722, 69);
            this.m_grpOptions.TabIndex = 9;
            // 
            // m_lnkHelpOptions
            // 
            this.m_lnkHelpOptions.AutoSize = true;
            this.m_lnkHelpOptions.LinkColor = Color.FromArgb(0, 0, 192);
            this.m_lnkHelpOptions.Location = new Point(156, 42);
            this.m_lnkHelpOptions.Name = "m_lnkHelpOptions";
            this.m_lnkHelpOptions.Size = new Size(68, 13);
            this.m_lnkHelpOptions.TabIndex = 18;
            this.m_lnkHelpOptions.TabStop = true;
            this.m_lnkHelpOptions.VisitedLinkColor = Color.FromArgb(0, 0, 192);
            // 
            // m_grpStart
            // 
            this.m_grpStart.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_grpStart.Controls.Add(this.m_btnViewImportLog);
            this.m_grpStart.Controls.Add(this.m_prgImport);
            this.m_grpStart.Controls.Add(this.m_btnImport);
            this.m_grpStart.Controls.Add(this.m_lnkHelpStart);
            this.m_grpStart.Location = new Point(13, 617);
            this.m_grpStart.Name = "m_grpStart";
            this.m_grpStart.Size = new Size(722, 70);
            this.m_grpStart.TabIndex = 10;
            // 
            // m_btnViewImportLog
            // 
            this.m_btnViewImportLog.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.m_btnViewImportLog.Location = new Point(635, 31);
            this.m_btnViewImportLog.Name = "m_btnViewImportLog";
            this.m_btnViewImportLog.Size = new Size(71, 23);
            this.m_btnViewImportLog.TabIndex = 9;
            this.m_btnViewImportLog.Visible = false;
            // 
            // m_prgImport
            // 
            this.m_prgImport.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_prgImport.Location = new Point(236, 36);
            this.m_prgImport.Name = "m_prgImport";
            this.m_prgImport.Properties.Step = 1;
            this.m_prgImport.Size = new Size(389, 18);
            this.m_prgImport.TabIndex = 8;
            this.m_prgImport.Visible = false;
            // 
            // m_btnImport
            // 
            this.m_btnImport.Location = new Point(16, 32);
            this.m_btnImport.Name = "m_btnImport";
            this.m_btnImport.Size = new Size(126, 23);
            this.m_btnImport.TabIndex = 6;
            // 
            // m_lnkHelpStart
            // 
            this.m_lnkHelpStart.AutoSize = true;
            this.m_lnkHelpStart.LinkColor = Color.FromArgb(0, 0, 192);
            this.m_lnkHelpStart.Location = new Point(156, 41);
            this.m_lnkHelpStart.Name = "m_lnkHelpStart";
            this.m_lnkHelpStart.Size = new Size(68, 13);
            this.m_lnkHelpStart.TabIndex = 19;
            this.m_lnkHelpStart.TabStop = true;
            this.m_lnkHelpStart.VisitedLinkColor = Color.FromArgb(0, 0, 192);
            // 
            // CtrlImportWizard
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_grpStart);
            this.Controls.Add(this.m_grpOptions);
            this.Controls.Add(this.m_grpMappings);
            this.Controls.Add(this.m_grpSource);
            this.Name = "CtrlImportWizard";
            this.Size = new Size(755, 700);
            ((System.ComponentModel.ISupportInitialize)(this.m_cmbSrcType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_grpSource)).EndInit();
            this.m_grpSource.ResumeLayout(false);
            this.m_grpSource.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_prgLogin.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_cmbDataSrc.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_grpMappings)).EndInit();
            this.m_grpMappings.ResumeLayout(false);
            this.m_grpMappings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_treDest)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_treSrc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageComboBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_grpOptions)).EndInit();
            this.m_grpOptions.ResumeLayout(false);
            this.m_grpOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_grpStart)).EndInit();
            this.m_grpStart.ResumeLayout(false);
            this.m_grpStart.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_prgImport.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Signature used to marshal reader progress onto ShowMessageProgress.
        /// </summary>
        private delegate void MessageProgressDlg(long current, long total, string message);

        #region Variable

        private string m_strOpenExcelFilter;
        private string m_strSaveMappingFilter;
        private string m_strOpenCsvFilter;
        /// <summary>
        /// Text appended to the mapping panel title after a source is chosen; built in
        /// m_btnOpen_Click.
        /// </summary>
        private string outlookFolder;
        /// <summary>
        /// Rows read from the source plus synthetic columns. This is the table handed to
        /// ImportData, and constants are written straight into its rows.
        /// </summary>
        private DataTable m_dtSrc;
        /// <summary>
        /// True between starting a read in m_btnOpen_Click and ImportDone; it is set for CSV, Excel
        /// and Outlook sources alike.
        /// </summary>
        private bool importFromOutlookSucceeded;
        /// <summary>
        /// One helper per entity type, replaced by InitImporter on each successful read and chosen
        /// by Importer.
        /// </summary>
        private EntityReflectionHelper<ImportedProject> projectHelper;
        private EntityReflectionHelper<ImportedContact> contactHelper;
        private EntityReflectionHelper<ImportedTask> entTskHelper;
        private EntityReflectionHelper<ImportedCalendarEvent> m_helperCalEvn;
        /// <summary>
        /// Options for the next import, reset to a new ImportParam whenever a source is opened.
        /// </summary>
        private ImportParam m_crtImportParam;
        /// <summary>
        /// Error lines of the last import that reported errors.
        /// </summary>
        private List<string> m_arrLog;
        /// <summary>
        /// Used as a set: each key is a source column name already mapped or owned by a Value
        /// property, stored with the same string as its value. m_btnAdd_Click refuses any column
        /// found here.
        /// </summary>
        private Dictionary<string, string> m_hashDest;
        /// <summary>
        /// Cached marshalling delegates, created on first use by ShowMessage, DoDone and
        /// DoProgress.
        /// </summary>
        private MessageProgressDlg messageProgressDlg;
        private DoneDlg doneDlg;
        private ProgressDlg progressDlg;
        private System.ComponentModel.IContainer components = null;

        private DevExpress.XtraEditors.ComboBoxEdit m_cmbSrcType;
        private DevExpress.XtraEditors.LabelControl m_lblSrcType;
        private DevExpress.XtraEditors.LabelControl m_lblDataSrc;
        // GroupBox
        private DevExpress.XtraEditors.GroupControl m_grpSource;
        private DevExpress.XtraEditors.RadioGroup m_cmbDataSrc;
        private DevExpress.XtraEditors.SimpleButton m_btnOpen;
        private DevExpress.XtraEditors.GroupControl m_grpMappings;
        private DevExpress.XtraEditors.SimpleButton m_btnLoadMapping;
        private DevExpress.XtraEditors.SimpleButton m_btnSaveMapping;
        private DevExpress.XtraEditors.SimpleButton m_btnRemove;
        protected DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
        protected DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox1;
        protected DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit2;
        protected DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemImageComboBox2;
        private DevExpress.XtraEditors.SimpleButton m_btnOptions;
        private DevExpress.XtraEditors.ProgressBarControl m_prgLogin;
        /// <summary>
        /// Shared by the CSV and Excel branches, which set its title and filter before each use.
        /// </summary>
        private OpenFileDialog m_dlgOpenFile;
        /// <summary>
        /// Source tree: one node per visible read column, with the column name as tag.
        /// </summary>
        private TreeList m_treSrc;
        private TreeList m_treDest;
        private DevExpress.XtraEditors.SimpleButton m_btnClear;
        private DevExpress.XtraEditors.SimpleButton m_btnAdd;
        private DevExpress.XtraEditors.SimpleButton m_addPhoneNumber;
        private DevExpress.XtraEditors.SimpleButton m_addCategory;
        private DevExpress.XtraEditors.SimpleButton m_addCompany;
        private DevExpress.XtraEditors.SimpleButton m_addEmail;
        private DevExpress.XtraEditors.SimpleButton m_addPostAdd;
        private DevExpress.XtraEditors.GroupControl m_grpOptions;
        private DevExpress.XtraEditors.GroupControl m_grpStart;
        private DevExpress.XtraEditors.SimpleButton m_btnViewImportLog;
        private DevExpress.XtraEditors.ProgressBarControl m_prgImport;
        private DevExpress.XtraEditors.SimpleButton m_btnImport;
        private SaveFileDialog m_dlgSaveFile;
        /// <summary>
        /// Used only for loading mapping files; saving goes through m_dlgSaveFile.
        /// </summary>
        private OpenFileDialog m_dlgMapping;
        private LinkLabel m_lnkHelpMapping;
        private LinkLabel m_lnkHelpSource;
        private LinkLabel m_lnkHelpOptions;
        private LinkLabel m_lnkHelpStart;
        private TreeListColumn clmProperty;
        /// <summary>
        /// For destination rows, clmDest shows the mapped column caption or constant; only Value
        /// rows allow editing it.
        /// </summary>
        private TreeListColumn clmDest;
        private TreeListColumn clmSrc;
        #endregion
    }
}
