// Stand-in for the form library's help window and tree check dialog (PELDEBEX.Library.FormLibrary, absent),
// on System.Windows.Forms.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PELDEBEX.Library.FormLibrary
{
    // A tool window beside its owner showing a help text; links in it open in the browser.
    public class FrmHelpDoc : Form
    {
        public FrmHelpDoc(string helpText, Point location, int height, int width)
        {
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = location;
            Size = new Size(width, height);
            var text = new RichTextBox
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                DetectUrls = true,
                BorderStyle = BorderStyle.None,
                Text = helpText ?? string.Empty
            };
            text.LinkClicked += (sender, e) => Process.Start(e.LinkText);
            Controls.Add(text);
        }
    }

    // A dialog listing nodes (built from id / parent id) as a tree with check boxes.
    public class FrmTreeNodeChecker : Form
    {
        private readonly TreeView m_tree;
        private Dictionary<TreeNodeViewModel, TreeNode> m_treeNodes = new Dictionary<TreeNodeViewModel, TreeNode>();

        public FrmTreeNodeChecker()
        {
            m_tree = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true, Name = "treeNodes" };
            TreeDialog.Build(this, m_tree, new Size(360, 440));
        }

        public void Bind(IList<TreeNodeViewModel> nodes)
        {
            m_tree.BeginUpdate();
            m_tree.Nodes.Clear();
            m_treeNodes = nodes.ToDictionary(n => n, n => new TreeNode(n.Name) { Tag = n, Checked = n.IsSelect });
            var byId = new Dictionary<string, TreeNode>();
            foreach (TreeNodeViewModel node in nodes)
            {
                byId[node.Id ?? string.Empty] = m_treeNodes[node];
            }
            foreach (TreeNodeViewModel node in nodes)
            {
                if (node.ParentId != null && node.ParentId != node.Id && byId.TryGetValue(node.ParentId, out TreeNode parent))
                {
                    parent.Nodes.Add(m_treeNodes[node]);
                }
                else
                {
                    m_tree.Nodes.Add(m_treeNodes[node]);
                }
            }
            m_tree.ExpandAll();
            m_tree.EndUpdate();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (DialogResult == DialogResult.OK)
            {
                foreach (KeyValuePair<TreeNodeViewModel, TreeNode> pair in m_treeNodes)
                {
                    pair.Key.IsSelect = pair.Value.Checked;
                }
            }
        }

        public class TreeNodeViewModel
        {
            public TreeNodeViewModel(object nodeData, Func<object, string> name, Func<object, string> id, Func<object, string> parentId)
            {
                NodeData = nodeData;
                Name = name(nodeData);
                Id = id(nodeData);
                ParentId = parentId(nodeData);
            }

            public object NodeData { get; }

            public string Name { get; }

            public string Id { get; }

            public string ParentId { get; }

            public bool IsSelect { get; set; }
        }
    }

    // The layout of the stand-ins' tree dialogs: the tree fills the dialog above a row with OK and Cancel.
    internal static class TreeDialog
    {
        internal static Button Build(Form form, TreeView tree, Size size)
        {
            form.Size = size;
            form.StartPosition = FormStartPosition.CenterParent;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.ShowInTaskbar = false;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right | AnchorStyles.Top, Name = "btnOk" };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right | AnchorStyles.Top, Name = "btnCancel" };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            cancel.Location = new Point(buttons.Width - cancel.Width - 8, 6);
            ok.Location = new Point(cancel.Left - ok.Width - 6, 6);
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            form.Controls.Add(tree);
            form.Controls.Add(buttons);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            return ok;
        }
    }
}
