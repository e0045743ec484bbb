/*
 * Hosts a single CtrlImportWizard inside the form and keeps the window title in the current
 * language. The constructor builds the panel, which also sets the first title, and then subscribes
 * to LanguageService.LanguageChanged. Dispose in the designer part removes that subscription.
 */
using System;
using System.Data;
using System.Windows.Forms;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;

namespace PELDEBEX.Client.Import.Main
{
    /// <summary>
    /// Summary description for FrmImportWizard.
    /// </summary>
    [ModuleAttribute("Import.frmImportWizard", AllowMultipleInstances = false)]
    public sealed partial class FrmImportWizard : BaseForm
    {
        private CtrlImportWizard m_importCtrl;

        #region Constructors/Destructors
        public FrmImportWizard()
        {
            InitializeComponent();
            BuildImportPanel();
            RegisterHandlers();

            Language.LanguageService.LanguageChanged += new Language.LanguageChangedDlg(LanguageService_LanguageChanged);
        }


        /// <summary>
        /// Language changes may arrive on another thread, so BeginInvoke moves setText onto the
        /// form's UI thread.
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

        /// <summary>
        /// Build the CtrlImport panel
        /// </summary>
        private void BuildImportPanel()
        {
            m_importCtrl = new CtrlImportWizard();
            m_importCtrl.Dock = DockStyle.Top;
            // In WinForms, setting Anchor after Dock resets Dock to None, so the control ends up
            // anchored on all four sides and stretches with the form.
            m_importCtrl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            Controls.Add(m_importCtrl);

            // Sets the title once at build time so it is correct before any language change is
            // raised.
            setText();
        }

        private void setText()
        {
            Text = Language.LanguageService.GetString(Global_Constant.FrmImportWizard);
        }
        #endregion
    }
}
