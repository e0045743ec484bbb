/*
 * Sizes m_importCtrl to the client area once, on Load, and not on later resizes.
 */
namespace PELDEBEX.Client.Import.Main
{
    public sealed partial class FrmImportWizard
    {
        private void RegisterHandlers()
        {
            Load += (sender, e) => m_importCtrl.Size = ClientSize;
        }
    }
}
