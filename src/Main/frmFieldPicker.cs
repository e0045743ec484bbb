/*
 * A small modal dialog that lets the user pick one node from a TreeListNodes collection. It lists
 * each node's first cell in a combo box. After the dialog closes, the caller reads SelectedField,
 * which maps the chosen text back to a node. Button texts and the title follow LanguageService,
 * and Dispose removes the language subscription.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Nodes;

using PELDEBEX.Client.Framework;

namespace PELDEBEX.Client.Import.Main
{
    /// <summary>
    /// Summary description for frmFieldPicker.
    /// </summary>
    public class frmFieldPicker : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Null when the parameterless constructor is used. The combo is then empty, so
        /// SelectedField returns null before it would read this.
        /// </summary>
        private TreeListNodes m_nodes;

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private DevExpress.XtraEditors.ComboBoxEdit cbFields;
        private DevExpress.XtraEditors.SimpleButton btnOk;
        private DevExpress.XtraEditors.LabelControl labelControl1;

        /// <summary>
        /// Builds only the designer controls. No items, handlers or translated text are added here,
        /// since only the node-taking constructor sets them up.
        /// </summary>
        public frmFieldPicker()
        {
            InitializeComponent();
        }

        public frmFieldPicker(TreeListNodes nodes)
        {
            InitializeComponent();
            m_nodes = nodes;
            // Fills the combo and sets the texts before the handlers are attached.
            BuildColumns();
            RegisterHandlers();
        }

        private void RegisterHandlers()
        {
            btnCancel.Click += new EventHandler(BtnCancel_Click);
            btnOk.Click += new EventHandler(BtnOk_Click);
            Language.LanguageService.LanguageChanged += new Language.LanguageChangedDlg(LanguageService_LanguageChanged);
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void BuildColumns()
        {
            if (m_nodes != null)
            {
                foreach (TreeListNode node in m_nodes)
                {
                    // Duplicate first-cell values are added as separate items, but SelectedField
                    // resolves any of them to the first matching node.
                    cbFields.Properties.Items.Add(node[0]);
                }
            }
            // Runs even when no nodes were given, so the texts are translated in either case.
            setText();
        }

        public TreeListNode SelectedField
        {
            get
            {
                // An index of -1 means nothing is chosen, for example after Cancel without picking
                // an item.
                if (cbFields.SelectedIndex < 0)
                    return null;

                // Matching is by the displayed string, not by the item's position, so the item
                // order does not need to match the node order.
                string sel_text = cbFields.Properties.Items[cbFields.SelectedIndex].ToString();
                foreach (TreeListNode node in m_nodes)
                {
                    if (sel_text == node[0].ToString())
                        return node;
                }
                return null;
            }
        }

        /// <summary>
        /// Marshals setText onto the UI thread when the change is raised from another thread.
        /// </summary>
        void LanguageService_LanguageChanged(object sender, string message)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(setText));
            }
            else
            {
                setText();
            }
        }

        private void setText()
        {
            Text = Language.LanguageService.GetString(GlobalImport.FrmFieldPicker);
            btnCancel.Text = Language.LanguageService.GetString(Global_Constant.BtnCancelText);
            btnOk.Text = Language.LanguageService.GetString(GlobalImport.CtrlFieldPickerID);
            labelControl1.Text = Language.LanguageService.GetString(GlobalImport.LabContactInfoID);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Mirrors the subscription in RegisterHandlers. Removing it stops the language
                // service from calling setText on a disposed dialog.
                Language.LanguageService.LanguageChanged -= new Language.LanguageChangedDlg(LanguageService_LanguageChanged);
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
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.cbFields = new DevExpress.XtraEditors.ComboBoxEdit();
            ((System.ComponentModel.ISupportInitialize)(this.cbFields.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(138, 112);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(57, 112);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "Ok";
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(12, 12);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(188, 13);
            this.labelControl1.TabIndex = 4;
            this.labelControl1.Text = "&Please select the mapping for this field.";
            // 
            // cbFields
            // 
            this.cbFields.Location = new System.Drawing.Point(12, 48);
            this.cbFields.Name = "cbFields";
            this.cbFields.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbFields.Size = new System.Drawing.Size(201, 20);
            this.cbFields.TabIndex = 0;
            // 
            // frmFieldPicker
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(225, 147);
            this.Controls.Add(this.cbFields);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmFieldPicker";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Field Selection";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.cbFields.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
