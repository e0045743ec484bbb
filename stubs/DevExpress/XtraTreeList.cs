// Stand-in for the DevExpress XtraTreeList (DevExpress is absent): a multi-column tree on a System.Windows.Forms
// TreeView. Nodes keep one value per column, the focused node is the selection, an editable column gets an in-place
// text editor (click, F2 or Enter) whose posted value raises CellValueChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public delegate void GetCustomNodeCellStyleEventHandler(object sender, GetCustomNodeCellStyleEventArgs e);

    public delegate void BeforeFocusNodeEventHandler(object sender, BeforeFocusNodeEventArgs e);

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    /// <summary>
    /// Unlike DevExpress, these arguments carry no Column, so a handler cannot tell which cell of
    /// the row it is styling; the event is raised once per visible cell, each time with a fresh
    /// appearance.
    /// </summary>
    public class GetCustomNodeCellStyleEventArgs : EventArgs
    {
        public GetCustomNodeCellStyleEventArgs(TreeListNode node, AppearanceObject appearance)
        {
            Node = node;
            Appearance = appearance;
        }

        public TreeListNode Node { get; }

        public AppearanceObject Appearance { get; }
    }

    public class BeforeFocusNodeEventArgs : EventArgs
    {
        public BeforeFocusNodeEventArgs(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; }
    }

    /// <summary>
    /// DevExpress also passes the Column here; this stub passes only the node and the new value,
    /// which is always the editor's text as a string.
    /// </summary>
    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(TreeListNode node, object value)
        {
            Node = node;
            Value = value;
        }

        public TreeListNode Node { get; }

        public object Value { get; }
    }

    /// <summary>
    /// Only FocusedRow and SelectedRow exist here, out of the many appearances DevExpress offers.
    /// The focused node takes FocusedRow's back colour when that colour is set, else SelectedRow's,
    /// else the system highlight.
    /// </summary>
    public class TreeListAppearanceCollection
    {
        public AppearanceObject FocusedRow { get; } = new AppearanceObject();

        public AppearanceObject SelectedRow { get; } = new AppearanceObject();
    }

    public class TreeListOptionsBehavior
    {
        public bool Editable { get; set; } = true;
    }

    /// <summary>
    /// UseIndicatorForSelection is stored and ignored; this tree has no indicator column.
    /// </summary>
    public class TreeListOptionsSelection
    {
        public bool UseIndicatorForSelection { get; set; }
    }

    public class TreeListOptionsView
    {
        private readonly TreeView view;

        internal TreeListOptionsView(TreeView view)
        {
            this.view = view;
        }

        public bool ShowRoot
        {
            get => view.ShowRootLines;
            set => view.ShowRootLines = value;
        }
    }

    // Single selection: the focused node.
    public class TreeListMultiSelection
    {
        private readonly TreeList treeList;

        internal TreeListMultiSelection(TreeList treeList)
        {
            this.treeList = treeList;
        }

        public int Count => treeList.FocusedNode == null ? 0 : 1;

        public TreeListNode this[int index] => index == 0 ? treeList.FocusedNode : null;
    }

    public class TreeList : Control, ISupportInitialize
    {
        private const TextFormatFlags CellText = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
        private readonly TreeView view = new TreeView();
        private readonly Panel header = new Panel();
        private readonly TextBox editor = new TextBox();
        private TreeListNode editNode;
        private TreeListColumn editColumn;
        private bool syncing;

        public TreeList()
        {
            Columns = new TreeListColumnCollection(this);
            Nodes = new TreeListNodes(this, null);
            Selection = new TreeListMultiSelection(this);
            OptionsView = new TreeListOptionsView(view);
            Appearance.FocusedRow.Changed += view.Invalidate;
            Appearance.SelectedRow.Changed += view.Invalidate;

            header.Dock = DockStyle.Top;
            header.Height = 20;
            header.Paint += PaintHeader;
            view.Dock = DockStyle.Fill;
            view.DrawMode = TreeViewDrawMode.OwnerDrawText;
            view.HideSelection = false;
            view.DrawNode += DrawNode;
            view.BeforeSelect += (s, e) =>
            {
                if (!syncing && e.Node?.Tag is TreeListNode node && node != FocusedNode)
                {
                    CloseEditor(true);
                    BeforeFocusNode?.Invoke(this, new BeforeFocusNodeEventArgs(node));
                }
            };
            view.AfterSelect += (s, e) =>
            {
                if (!syncing)
                {
                    FocusedNode = e.Node?.Tag as TreeListNode;
                    view.Invalidate();
                }
            };
            view.MouseDown += ViewMouseDown;
            view.MouseUp += ViewMouseUp;
            view.KeyDown += ViewKeyDown;
            view.MouseWheel += (s, e) => CloseEditor(true);
            view.BeforeCollapse += (s, e) => CloseEditor(true);
            view.BeforeExpand += (s, e) => CloseEditor(true);
            view.ClientSizeChanged += (s, e) =>
            {
                CloseEditor(true);
                header.Invalidate();
                view.Invalidate();
            };
            editor.Visible = false;
            editor.KeyDown += EditorKeyDown;
            editor.LostFocus += (s, e) => CloseEditor(true);
            Controls.Add(view);
            Controls.Add(header);
            Controls.Add(editor);
            editor.BringToFront();
        }

        public event GetCustomNodeCellStyleEventHandler NodeCellStyle;

        public event BeforeFocusNodeEventHandler BeforeFocusNode;

        public event CellValueChangedEventHandler CellValueChanged;

        public TreeListColumnCollection Columns { get; }

        public TreeListNodes Nodes { get; }

        public TreeListMultiSelection Selection { get; }

        public TreeListAppearanceCollection Appearance { get; } = new TreeListAppearanceCollection();

        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();

        public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();

        public TreeListOptionsView OptionsView { get; }

        /// <summary>
        /// FocusedNode is internal here, unlike the public get-and-set property in DevExpress. A
        /// node gets focus only through a click, the keyboard, or by being the first root node
        /// appended while none is focused.
        /// </summary>
        internal TreeListNode FocusedNode { get; private set; }

        internal TreeView View => view;

        // Index (into a node's values) of the column drawn as the tree: the first visible one.
        internal int TreeColumnIndex => VisibleColumns().FirstOrDefault()?.AbsoluteIndex ?? 0;

        /// <summary>
        /// The tree is filled only through AppendNode; this stub has no DataSource, unlike
        /// DevExpress.
        /// </summary>
        public TreeListNode AppendNode(object[] values, TreeListNode parentNode, object tag)
        {
            var node = new TreeListNode(this, parentNode, values, tag);
            (parentNode?.Nodes ?? Nodes).Add(node);
            if (FocusedNode == null && parentNode == null)
            {
                FocusNode(node);
            }
            return node;
        }

        public void BeginUnboundLoad()
        {
            view.BeginUpdate();
        }

        public void EndUnboundLoad()
        {
            view.EndUpdate();
            view.Invalidate();
        }

        public void CollapseAll()
        {
            CloseEditor(true);
            view.CollapseAll();
        }

        public void MakeNodeVisible(TreeListNode node)
        {
            for (var shown = node; shown != null; shown = shown.ParentNode)
            {
                if (shown.Visible)
                {
                    shown.View.EnsureVisible();
                    return;
                }
            }
        }

        public void BeginInit()
        {
            SuspendLayout();
        }

        public void EndInit()
        {
            ResumeLayout();
        }

        internal void ColumnsChanged()
        {
            foreach (var node in AllNodes(Nodes))
            {
                node.UpdateView();
            }
            header.Invalidate();
            view.Invalidate();
        }

        internal void ClearNodes(TreeListNodes nodes, TreeNodeCollection viewNodes)
        {
            CloseEditor(false);
            if (AllNodes(nodes).Contains(FocusedNode))
            {
                FocusedNode = null;
            }
            syncing = true;
            try
            {
                viewNodes.Clear();
            }
            finally
            {
                syncing = false;
            }
            view.Invalidate();
        }

        private static IEnumerable<TreeListNode> AllNodes(TreeListNodes nodes)
        {
            foreach (var node in nodes)
            {
                yield return node;
                foreach (var child in AllNodes(node.Nodes))
                {
                    yield return child;
                }
            }
        }

        private List<TreeListColumn> VisibleColumns()
        {
            return Columns.Where(c => c.VisibleIndex >= 0).OrderBy(c => c.VisibleIndex).ThenBy(c => c.AbsoluteIndex).ToList();
        }

        // Columns share the width; the tree column starts where the node text starts.
        private Rectangle CellBounds(int index, int count, Rectangle row)
        {
            // Column widths cannot be set in this stub, unlike DevExpress, so every visible column
            // gets the same share. For example, 300 pixels over 3 columns gives cells starting at
            // 100 and 200, and the last cell reaches the right edge.
            int width = view.ClientSize.Width / count;
            int left = index == 0 ? row.X : index * width;
            int right = index == count - 1 ? view.ClientSize.Width : (index + 1) * width;
            return new Rectangle(left, row.Y, Math.Max(0, right - left), row.Height);
        }

        private TreeListColumn ColumnAt(int x)
        {
            var columns = VisibleColumns();
            if (columns.Count == 0 || view.ClientSize.Width <= 0)
            {
                return null;
            }
            return columns[Math.Max(0, Math.Min(columns.Count - 1, x / (view.ClientSize.Width / columns.Count)))];
        }

        private TreeListNode NodeAt(int y)
        {
            for (var shown = view.TopNode; shown != null; shown = shown.NextVisibleNode)
            {
                var bounds = shown.Bounds;
                if (y >= bounds.Top && y < bounds.Bottom)
                {
                    return shown.Tag as TreeListNode;
                }
                if (bounds.Top > y)
                {
                    break;
                }
            }
            return null;
        }

        private bool CanEdit(TreeListColumn column)
        {
            return OptionsBehavior.Editable && column.OptionsColumn.AllowEdit && !column.OptionsColumn.ReadOnly;
        }

        private void FocusNode(TreeListNode node)
        {
            if (node == FocusedNode)
            {
                return;
            }
            CloseEditor(true);
            if (node != null)
            {
                BeforeFocusNode?.Invoke(this, new BeforeFocusNodeEventArgs(node));
            }
            FocusedNode = node;
            syncing = true;
            try
            {
                view.SelectedNode = node != null && node.View.TreeView == view ? node.View : null;
            }
            finally
            {
                syncing = false;
            }
            view.Invalidate();
        }

        private void DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            var columns = VisibleColumns();
            if (!(e.Node.Tag is TreeListNode node) || columns.Count == 0)
            {
                e.DrawDefault = true;
                return;
            }
            if (e.Bounds.IsEmpty)
            {
                return;
            }
            for (int i = 0; i < columns.Count; i++)
            {
                var cell = CellBounds(i, columns.Count, e.Bounds);
                if (cell.Width <= 0)
                {
                    continue;
                }
                var appearance = new AppearanceObject();
                if (node == FocusedNode)
                {
                    var row = Appearance.FocusedRow.Options.UseBackColor ? Appearance.FocusedRow : Appearance.SelectedRow;
                    appearance.BackColor = row.Options.UseBackColor ? row.BackColor : SystemColors.Highlight;
                    appearance.BackColor2 = row.BackColor2;
                    if (Appearance.SelectedRow.Options.UseBorderColor)
                    {
                        appearance.BorderColor = Appearance.SelectedRow.BorderColor;
                    }
                }
                NodeCellStyle?.Invoke(this, new GetCustomNodeCellStyleEventArgs(node, appearance));
                var foreColor = view.ForeColor;
                if (appearance.Options.UseBackColor)
                {
                    bool gradient = !appearance.BackColor2.IsEmpty && appearance.BackColor2 != appearance.BackColor;
                    using (Brush brush = gradient
                        ? new LinearGradientBrush(cell, appearance.BackColor, appearance.BackColor2, LinearGradientMode.Vertical)
                        : new SolidBrush(appearance.BackColor))
                    {
                        e.Graphics.FillRectangle(brush, cell);
                    }
                    if (appearance.BackColor == SystemColors.Highlight)
                    {
                        foreColor = SystemColors.HighlightText;
                    }
                }
                if (appearance.Options.UseBorderColor)
                {
                    using (var pen = new Pen(appearance.BorderColor))
                    {
                        e.Graphics.DrawRectangle(pen, cell.X, cell.Y, cell.Width - 1, cell.Height - 1);
                    }
                }
                TextRenderer.DrawText(e.Graphics, Convert.ToString(node[columns[i]]), view.Font, cell, foreColor, CellText);
            }
        }

        private void PaintHeader(object sender, PaintEventArgs e)
        {
            var columns = VisibleColumns();
            e.Graphics.FillRectangle(SystemBrushes.Control, header.ClientRectangle);
            if (columns.Count == 0)
            {
                return;
            }
            int offset = view.Left + (view.BorderStyle == BorderStyle.None ? 0 : SystemInformation.Border3DSize.Width);
            int width = view.ClientSize.Width / columns.Count;
            for (int i = 0; i < columns.Count; i++)
            {
                int left = i == 0 ? 0 : offset + i * width;
                int right = i == columns.Count - 1 ? header.Width : offset + (i + 1) * width;
                var cell = new Rectangle(left, 0, right - left, header.Height);
                e.Graphics.DrawRectangle(SystemPens.ControlDark, cell.X, cell.Y, cell.Width - 1, cell.Height - 1);
                cell.Inflate(-3, 0);
                TextRenderer.DrawText(e.Graphics, columns[i].Caption, header.Font, cell, SystemColors.ControlText, CellText);
            }
        }

        private void ViewMouseDown(object sender, MouseEventArgs e)
        {
            CloseEditor(true);
            var node = NodeAt(e.Y);
            if (node != null)
            {
                FocusNode(node);
            }
            OnMouseDown(new MouseEventArgs(e.Button, e.Clicks, e.X + view.Left, e.Y + view.Top, e.Delta));
        }

        private void ViewMouseUp(object sender, MouseEventArgs e)
        {
            var node = NodeAt(e.Y);
            var column = ColumnAt(e.X);
            if (e.Button == MouseButtons.Left && node != null && node == FocusedNode && column != null && CanEdit(column)
                && (column.AbsoluteIndex != TreeColumnIndex || e.X >= node.View.Bounds.X))
            {
                ShowEditor(node, column);
            }
        }

        private void ViewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.F2 || e.KeyCode == Keys.Enter) && FocusedNode != null)
            {
                var column = VisibleColumns().FirstOrDefault(CanEdit);
                if (column != null)
                {
                    ShowEditor(FocusedNode, column);
                    e.Handled = true;
                }
            }
        }

        private void EditorKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                CloseEditor(e.KeyCode == Keys.Enter);
                view.Focus();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Every editable column gets the same plain text box here, seeded with Convert.ToString of
        /// the cell, where DevExpress would use the column's own editor.
        /// </summary>
        private void ShowEditor(TreeListNode node, TreeListColumn column)
        {
            CloseEditor(true);
            if (node.View.TreeView != view)
            {
                return;
            }
            var columns = VisibleColumns();
            var cell = CellBounds(columns.IndexOf(column), columns.Count, node.View.Bounds);
            editNode = node;
            editColumn = column;
            editor.Text = Convert.ToString(node[column]);
            editor.Location = PointToClient(view.PointToScreen(cell.Location));
            editor.Width = cell.Width;
            editor.Visible = true;
            editor.Focus();
            editor.SelectAll();
        }

        // Hides the editor; when posting a changed text, stores it in the node and raises CellValueChanged.
        private void CloseEditor(bool post)
        {
            if (editNode == null)
            {
                return;
            }
            var node = editNode;
            var column = editColumn;
            editNode = null;
            editColumn = null;
            editor.Visible = false;
            string text = editor.Text;
            if (post && text != Convert.ToString(node[column]))
            {
                node[column] = text;
                CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(node, text));
            }
        }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    /// <summary>
    /// AllowMove, AllowSize and AllowSort are stored and ignored; columns cannot be moved, sized or
    /// sorted in this stub at all.
    /// </summary>
    public class TreeListOptionsColumn
    {
        public bool AllowEdit { get; set; } = true;

        public bool AllowMove { get; set; } = true;

        public bool AllowSize { get; set; } = true;

        public bool AllowSort { get; set; } = true;

        public bool ReadOnly { get; set; }
    }

    public class TreeListColumn
    {
        private string caption;
        private int visibleIndex = -1;

        public string Name { get; set; }

        public string FieldName { get; set; }

        public string Caption
        {
            get => string.IsNullOrEmpty(caption) ? FieldName : caption;
            set
            {
                caption = value;
                TreeList?.ColumnsChanged();
            }
        }

        public bool Visible
        {
            get => visibleIndex >= 0;
            set => VisibleIndex = value ? Math.Max(visibleIndex, 0) : -1;
        }

        public int VisibleIndex
        {
            get => visibleIndex;
            set
            {
                visibleIndex = value;
                TreeList?.ColumnsChanged();
            }
        }

        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();

        internal TreeList TreeList { get; set; }

        internal int AbsoluteIndex { get; set; }
    }

    public class TreeListColumnCollection : IEnumerable<TreeListColumn>
    {
        private readonly List<TreeListColumn> columns = new List<TreeListColumn>();
        private readonly TreeList treeList;

        internal TreeListColumnCollection(TreeList treeList)
        {
            this.treeList = treeList;
        }

        public void AddRange(TreeListColumn[] newColumns)
        {
            foreach (var column in newColumns)
            {
                column.AbsoluteIndex = columns.Count;
                column.TreeList = treeList;
                columns.Add(column);
            }
            treeList.ColumnsChanged();
        }

        public IEnumerator<TreeListColumn> GetEnumerator()
        {
            return columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    // A node of the tree: one value per column (by the column's position in TreeList.Columns), a Tag and child nodes.
    public class TreeListNode
    {
        private readonly TreeList treeList;
        private object[] values;
        private bool visible = true;

        internal TreeListNode(TreeList treeList, TreeListNode parentNode, object[] values, object tag)
        {
            this.treeList = treeList;
            ParentNode = parentNode;
            this.values = (object[])values?.Clone() ?? new object[0];
            Tag = tag;
            Nodes = new TreeListNodes(treeList, this);
            View = new TreeNode { Tag = this };
            UpdateView();
        }

        public TreeListNodes Nodes { get; }

        public object Tag { get; set; }

        public bool HasChildren => Nodes.Count > 0;

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value)
                {
                    return;
                }
                visible = value;
                var siblings = ParentNode?.Nodes ?? treeList.Nodes;
                if (value)
                {
                    siblings.ViewNodes.Insert(siblings.ShownBefore(this), View);
                }
                else
                {
                    View.Remove();
                }
            }
        }

        public object this[int columnIndex]
        {
            get => columnIndex >= 0 && columnIndex < values.Length ? values[columnIndex] : null;
            set
            {
                if (columnIndex >= values.Length)
                {
                    Array.Resize(ref values, columnIndex + 1);
                }
                values[columnIndex] = value;
                UpdateView();
            }
        }

        public object this[TreeListColumn column]
        {
            get => this[column.AbsoluteIndex];
            set => this[column.AbsoluteIndex] = value;
        }

        internal TreeListNode ParentNode { get; }

        internal TreeNode View { get; }

        public void ExpandAll()
        {
            View.ExpandAll();
        }

        internal void UpdateView()
        {
            View.Text = Convert.ToString(this[treeList.TreeColumnIndex]);
            treeList.View.Invalidate();
        }
    }

    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        private readonly List<TreeListNode> nodes = new List<TreeListNode>();
        private readonly TreeList treeList;
        private readonly TreeListNode parentNode;

        internal TreeListNodes(TreeList treeList, TreeListNode parentNode)
        {
            this.treeList = treeList;
            this.parentNode = parentNode;
        }

        public int Count => nodes.Count;

        public TreeListNode this[int index] => nodes[index];

        internal TreeNodeCollection ViewNodes => parentNode == null ? treeList.View.Nodes : parentNode.View.Nodes;

        public void Clear()
        {
            treeList.ClearNodes(this, ViewNodes);
            nodes.Clear();
        }

        public IEnumerator<TreeListNode> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void Add(TreeListNode node)
        {
            nodes.Add(node);
            ViewNodes.Add(node.View);
        }

        internal int ShownBefore(TreeListNode node)
        {
            return nodes.TakeWhile(n => n != node).Count(n => n.Visible);
        }
    }
}
