// Stand-in for the DevExpress.Utils appearance types (DevExpress is absent): colours and font that a control
// or a tree cell applies; setting a value switches its Use* option on, as the module's callers expect.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    /// <summary>
    /// Only back colour, second back colour, border colour and font are kept here, while the
    /// DevExpress AppearanceObject also carries fore colour, text options and more; ApplyTo passes
    /// only back colour and font to a control.
    /// </summary>
    public class AppearanceObject
    {
        private Color backColor;
        private Color backColor2;
        private Color borderColor;
        private Font font;

        public AppearanceObject()
        {
            Options = new AppearanceOptions(this);
        }

        internal event Action Changed;

        public AppearanceOptions Options { get; }

        public Color BackColor
        {
            get => backColor;
            set
            {
                backColor = value;
                Options.UseBackColor = true;
            }
        }

        public Color BackColor2
        {
            get => backColor2;
            set
            {
                backColor2 = value;
                OnChanged();
            }
        }

        public Color BorderColor
        {
            get => borderColor;
            set
            {
                borderColor = value;
                Options.UseBorderColor = true;
            }
        }

        public Font Font
        {
            get => font;
            set
            {
                font = value;
                Options.UseFont = true;
            }
        }

        internal void OnChanged()
        {
            Changed?.Invoke();
        }

        internal void ApplyTo(Control control)
        {
            if (Options.UseBackColor)
            {
                control.BackColor = BackColor;
            }
            if (Options.UseFont && Font != null)
            {
                control.Font = Font;
            }
        }
    }

    public class AppearanceOptions
    {
        private readonly AppearanceObject owner;
        private bool useBackColor;
        private bool useBorderColor;
        private bool useFont;

        internal AppearanceOptions(AppearanceObject owner)
        {
            this.owner = owner;
        }

        public bool UseBackColor
        {
            get => useBackColor;
            set
            {
                useBackColor = value;
                owner.OnChanged();
            }
        }

        public bool UseBorderColor
        {
            get => useBorderColor;
            set
            {
                useBorderColor = value;
                owner.OnChanged();
            }
        }

        public bool UseFont
        {
            get => useFont;
            set
            {
                useFont = value;
                owner.OnChanged();
            }
        }
    }
}
