// Stand-in for the DevExpress XtraEditors repository items and editor parts (DevExpress is absent): the
// "Properties" objects of the stand-in editors, passing their settings through to the WinForms control they belong to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : ISupportInitialize
    {
        public RepositoryItem()
            : this(null)
        {
        }

        internal RepositoryItem(Control owner)
        {
            Owner = owner;
            Appearance.Changed += () =>
            {
                if (Owner != null)
                {
                    Appearance.ApplyTo(Owner);
                }
            };
        }

        public string Name { get; set; }

        /// <summary>
        /// AutoHeight is stored but never changes the control's height in this stub, whereas
        /// DevExpress sizes the editor to its content while it is on.
        /// </summary>
        public bool AutoHeight { get; set; } = true;

        public AppearanceObject Appearance { get; } = new AppearanceObject();

        internal Control Owner { get; }

        public void BeginInit()
        {
            Owner?.SuspendLayout();
        }

        public void EndInit()
        {
            Owner?.ResumeLayout();
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private readonly TextBoxBase textBox;

        internal RepositoryItemTextEdit(TextBoxBase textBox)
            : base(textBox)
        {
            this.textBox = textBox;
        }

        public bool ReadOnly
        {
            get => textBox.ReadOnly;
            set => textBox.ReadOnly = value;
        }
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        private readonly TextBox textBox;

        internal RepositoryItemMemoEdit(TextBox textBox)
            : base(textBox)
        {
            this.textBox = textBox;
        }

        public ScrollBars ScrollBars
        {
            get => textBox.ScrollBars;
            set => textBox.ScrollBars = value;
        }
    }

    public class RepositoryItemComboBox : RepositoryItem
    {
        private readonly ComboBox comboBox;
        private TextEditStyles textEditStyle;

        internal RepositoryItemComboBox(ComboBox comboBox)
            : base(comboBox)
        {
            this.comboBox = comboBox;
        }

        public ComboBox.ObjectCollection Items => comboBox.Items;

        /// <summary>
        /// Buttons added here are only listed and are never drawn or clicked, unlike DevExpress,
        /// where each editor button appears in the editor.
        /// </summary>
        public List<EditorButton> Buttons { get; } = new List<EditorButton>();

        // HideTextEditor: the value can only be picked from the list.
        public TextEditStyles TextEditStyle
        {
            get => textEditStyle;
            set
            {
                textEditStyle = value;
                comboBox.DropDownStyle = value == TextEditStyles.HideTextEditor ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
            }
        }
    }

    public class RepositoryItemImageComboBox : RepositoryItem
    {
        /// <summary>
        /// These items feed no control and their image indexes are never drawn, while DevExpress
        /// shows each item with its image.
        /// </summary>
        public List<ImageComboBoxItem> Items { get; } = new List<ImageComboBoxItem>();
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private string caption;
        private bool autoWidth;

        public RepositoryItemCheckEdit()
        {
        }

        internal RepositoryItemCheckEdit(CheckBox checkBox)
            : base(checkBox)
        {
        }

        public string Caption
        {
            get => Owner?.Text ?? caption;
            set
            {
                caption = value;
                if (Owner != null)
                {
                    Owner.Text = value;
                }
            }
        }

        public bool AutoWidth
        {
            get => Owner?.AutoSize ?? autoWidth;
            set
            {
                autoWidth = value;
                if (Owner != null)
                {
                    Owner.AutoSize = value;
                }
            }
        }
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        private readonly RadioGroup radioGroup;
        private int columns;
        private BorderStyles borderStyle;

        internal RepositoryItemRadioGroup(RadioGroup radioGroup)
            : base(radioGroup)
        {
            this.radioGroup = radioGroup;
            Items = new RadioGroupItemCollection(radioGroup.ItemsChanged);
        }

        public RadioGroupItemCollection Items { get; }

        public int Columns
        {
            get => columns;
            set
            {
                columns = value;
                radioGroup.PerformLayout();
            }
        }

        public BorderStyles BorderStyle
        {
            get => borderStyle;
            set
            {
                borderStyle = value;
                radioGroup.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }
    }

    public class RepositoryItemProgressBar : RepositoryItem
    {
        private readonly ProgressBar progressBar;

        internal RepositoryItemProgressBar(ProgressBar progressBar)
            : base(progressBar)
        {
            this.progressBar = progressBar;
        }

        public int Step
        {
            get => progressBar.Step;
            set => progressBar.Step = value;
        }

        public int Minimum
        {
            get => progressBar.Minimum;
            set => progressBar.Minimum = value;
        }

        public int Maximum
        {
            get => progressBar.Maximum;
            set => progressBar.Maximum = value;
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>
    /// DevExpress defines more border styles; only Default and NoBorder exist here, and Default
    /// gives a single-line frame.
    /// </summary>
    public enum BorderStyles
    {
        Default,
        NoBorder
    }

    public enum ButtonPredefines
    {
        Combo
    }

    /// <summary>
    /// DevExpress also has DisableTextEditor; only Standard and HideTextEditor exist here, and
    /// every style except HideTextEditor gives an editable drop-down.
    /// </summary>
    public enum TextEditStyles
    {
        Standard,
        HideTextEditor
    }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
        }

        public ButtonPredefines Kind { get; }
    }

    public class ImageComboBoxItem
    {
        public ImageComboBoxItem(string description, object value, int imageIndex)
        {
            Description = description;
            Value = value;
            ImageIndex = imageIndex;
        }

        public string Description { get; }

        public object Value { get; }

        public int ImageIndex { get; }
    }

    public class RadioGroupItem
    {
        private bool enabled = true;

        public RadioGroupItem(object value, string description)
        {
            Value = value;
            Description = description;
        }

        public object Value { get; }

        public string Description { get; }

        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                Changed?.Invoke();
            }
        }

        internal Action Changed { get; set; }
    }

    public class RadioGroupItemCollection : IEnumerable<RadioGroupItem>
    {
        private readonly List<RadioGroupItem> items = new List<RadioGroupItem>();
        private readonly Action changed;

        internal RadioGroupItemCollection(Action changed)
        {
            this.changed = changed;
        }

        public int Count => items.Count;

        public RadioGroupItem this[int index] => items[index];

        public void Clear()
        {
            items.Clear();
            changed();
        }

        public void AddRange(RadioGroupItem[] newItems)
        {
            foreach (var item in newItems)
            {
                item.Changed = changed;
            }
            items.AddRange(newItems);
            changed();
        }

        public IEnumerator<RadioGroupItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
