// Stand-in for the DevExpress XtraEditors controls (DevExpress is absent): small working controls on
// System.Windows.Forms, each subclassing the closest WinForms control so that layout, text and events just work.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
        public XtraForm()
        {
            IconOptions = new FormIconOptions(this);
        }

        public FormIconOptions IconOptions { get; }
    }

    public class FormIconOptions
    {
        private readonly Form form;

        internal FormIconOptions(Form form)
        {
            this.form = form;
        }

        public bool ShowIcon
        {
            get => form.ShowIcon;
            set => form.ShowIcon = value;
        }
    }

    public class XtraUserControl : UserControl
    {
    }

    public class SimpleButton : Button
    {
    }

    /// <summary>
    /// Only Default and Vertical exist here; the DevExpress enumeration also has None and
    /// Horizontal.
    /// </summary>
    public enum LabelAutoSizeMode
    {
        Default,
        Vertical
    }

    public class LabelControl : Label
    {
        private LabelAutoSizeMode autoSizeMode;

        public LabelControl()
        {
            AutoSize = true;
            Appearance = new AppearanceObject();
            Appearance.Changed += () => Appearance.ApplyTo(this);
        }

        public AppearanceObject Appearance { get; }

        // Default grows the label to its text; Vertical keeps the width and wraps, growing the height.
        public LabelAutoSizeMode AutoSizeMode
        {
            get => autoSizeMode;
            set
            {
                autoSizeMode = value;
                AutoSize = value == LabelAutoSizeMode.Default;
                FitHeight();
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            FitHeight();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            FitHeight();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            FitHeight();
        }

        private void FitHeight()
        {
            if (autoSizeMode != LabelAutoSizeMode.Vertical || Width <= Padding.Horizontal)
            {
                return;
            }
            var text = TextRenderer.MeasureText(Text, Font, new Size(Width - Padding.Horizontal, int.MaxValue), TextFormatFlags.WordBreak);
            int height = Math.Max(text.Height, Font.Height) + Padding.Vertical;
            if (height != Height)
            {
                Height = height;
            }
        }
    }

    /// <summary>
    /// TextEdit here has no EditValue, and its content is reached only through the WinForms Text
    /// property; DevExpress editors hold their value in EditValue as well.
    /// </summary>
    public class TextEdit : TextBox
    {
        public TextEdit()
        {
            Properties = new RepositoryItemTextEdit(this);
        }

        public RepositoryItemTextEdit Properties { get; }
    }

    public class MemoEdit : TextEdit
    {
        public MemoEdit()
        {
            Multiline = true;
            Properties = new RepositoryItemMemoEdit(this);
            Properties.ScrollBars = ScrollBars.Vertical;
        }

        public new RepositoryItemMemoEdit Properties { get; }
    }

    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            Properties = new RepositoryItemComboBox(this);
        }

        public RepositoryItemComboBox Properties { get; }

        /// <summary>
        /// EditValue is read-only in this stub, unlike DevExpress editors, where it can be set; it
        /// gives the selected item, or the typed text when no item is selected.
        /// </summary>
        public object EditValue => SelectedIndex >= 0 ? SelectedItem : Text;
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties = new RepositoryItemCheckEdit(this);
        }

        public RepositoryItemCheckEdit Properties { get; }
    }

    // A panel of radio buttons, one per item, laid out in Properties.Columns columns (0: one column).
    // The selection is the value of the checked item, so it survives a rebuild of the items.
    public class RadioGroup : Panel
    {
        private readonly List<RadioButton> buttons = new List<RadioButton>();
        private object editValue;
        private System.Windows.Forms.ToolTip toolTip;
        private string toolTipText;

        public RadioGroup()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BorderStyle = BorderStyle.FixedSingle;
            Properties = new RepositoryItemRadioGroup(this);
        }

        public RepositoryItemRadioGroup Properties { get; }

        /// <summary>
        /// The DevExpress RadioGroup exposes the selected item's value as a public EditValue; here
        /// that value is private and is reached only through SelectedIndex, which gives -1 when no
        /// item matches.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                for (int i = 0; i < Properties.Items.Count; i++)
                {
                    if (editValue != null && Equals(Properties.Items[i].Value, editValue))
                    {
                        return i;
                    }
                }
                return -1;
            }
            set
            {
                editValue = value >= 0 && value < Properties.Items.Count ? Properties.Items[value].Value : null;
                UpdateChecks();
            }
        }

        public string ToolTip
        {
            get => toolTipText;
            set
            {
                toolTipText = value;
                ApplyToolTip();
            }
        }

        internal void ItemsChanged()
        {
            SuspendLayout();
            foreach (var button in buttons)
            {
                Controls.Remove(button);
                button.Dispose();
            }
            buttons.Clear();
            foreach (var item in Properties.Items)
            {
                var button = new RadioButton { Text = item.Description, Enabled = item.Enabled };
                button.CheckedChanged += (s, e) =>
                {
                    if (((RadioButton)s).Checked)
                    {
                        editValue = item.Value;
                    }
                };
                buttons.Add(button);
                Controls.Add(button);
            }
            UpdateChecks();
            ApplyToolTip();
            ResumeLayout(true);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (buttons.Count == 0)
            {
                return;
            }
            int columns = Properties.Columns > 0 ? Properties.Columns : 1;
            int rows = (buttons.Count + columns - 1) / columns;
            var area = DisplayRectangle;
            int width = area.Width / columns;
            int height = area.Height / rows;
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].Bounds = new Rectangle(area.X + i % columns * width, area.Y + i / columns * height, width, height);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                toolTip?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void UpdateChecks()
        {
            int selected = SelectedIndex;
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].Checked = i == selected;
            }
        }

        private void ApplyToolTip()
        {
            if (toolTip == null && toolTipText == null)
            {
                return;
            }
            toolTip ??= new System.Windows.Forms.ToolTip();
            toolTip.SetToolTip(this, toolTipText);
            foreach (var button in buttons)
            {
                toolTip.SetToolTip(button, toolTipText);
            }
        }
    }

    // Without its caption the group draws only its frame.
    public class GroupControl : GroupBox, ISupportInitialize
    {
        private bool showCaption = true;

        public bool ShowCaption
        {
            get => showCaption;
            set
            {
                showCaption = value;
                Invalidate();
            }
        }

        public void BeginInit()
        {
            SuspendLayout();
        }

        public void EndInit()
        {
            ResumeLayout(false);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (showCaption)
            {
                base.OnPaint(e);
                return;
            }
            ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Etched);
        }
    }

    public class ProgressBarControl : ProgressBar
    {
        public ProgressBarControl()
        {
            Properties = new RepositoryItemProgressBar(this);
        }

        public RepositoryItemProgressBar Properties { get; }

        // Any value convertible to a number (the designer writes a string), kept within Minimum..Maximum.
        public object EditValue
        {
            get => Value;
            set
            {
                int position = value == null ? Minimum : Convert.ToInt32(value, CultureInfo.InvariantCulture);
                Value = Math.Min(Maximum, Math.Max(Minimum, position));
            }
        }
    }
}
