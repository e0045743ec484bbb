// Stand-in for the client's category-select module "EntityModule.FrmCategorySelect" (absent): a dialog
// with the server's categories as a tree; the action "GetSelected" hands back the picked categories.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;

namespace PELDEBEX.Client.Framework
{
    [Module("EntityModule.FrmCategorySelect")]
    internal sealed class FrmCategorySelect : BaseForm
    {
        private readonly TreeView m_tree;
        private TreeNode m_selected;

        public FrmCategorySelect()
        {
            Name = "FrmCategorySelect";
            Text = PELDEBEX.Client.Config.EntityName.Category;
            m_tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, Name = "treeCategories" };
            Button ok = PELDEBEX.Library.FormLibrary.TreeDialog.Build(this, m_tree, new Size(340, 440));
            m_tree.NodeMouseDoubleClick += (sender, e) => ok.PerformClick();
            // Mono's TreeView forgets its selection once the dialog has closed: keep the last one picked.
            m_tree.AfterSelect += (sender, e) => m_selected = e.Node;
        }

        public override void LoadOptions(LoadOptionsArgs args)
        {
            m_tree.CheckBoxes = args != null && !args.SingleSelection;
            m_tree.BeginUpdate();
            m_tree.Nodes.Clear();
            IList<CategoryItem> categories = CategoryDB.ReadAll();
            var nodes = categories.ToDictionary(c => c.Id, c => new TreeNode(c.Name) { Tag = c });
            foreach (CategoryItem category in categories.OrderBy(c => c.Name))
            {
                TreeNodeCollection parent = nodes.TryGetValue(category.ParentId, out TreeNode parentNode) && category.ParentId != category.Id
                    ? parentNode.Nodes
                    : m_tree.Nodes;
                parent.Add(nodes[category.Id]);
            }
            m_tree.ExpandAll();
            m_tree.SelectedNode = m_tree.Nodes.Count > 0 ? m_tree.Nodes[0] : null;
            m_tree.EndUpdate();
        }

        public override object PerformAction(string action, object sender, object args)
        {
            if (action != "GetSelected")
            {
                return base.PerformAction(action, sender, args);
            }
            IEnumerable<TreeNode> picked = m_tree.CheckBoxes
                ? All(m_tree.Nodes).Where(n => n.Checked)
                : new[] { m_selected }.Where(n => n != null);
            return new ParameterEventArgs<IList<IEntityItem>>(picked.Select(n => (IEntityItem)n.Tag).ToList());
        }

        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (TreeNode child in All(node.Nodes))
                {
                    yield return child;
                }
            }
        }
    }
}
