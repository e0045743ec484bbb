using DevExpress.XtraEditors;

namespace PELDEBEX.Client.Import.Main.GUI
{
    /// <summary>
    /// Base of the controls that edit the import options of one kind of entity in the import options dialog
    /// </summary>
    public abstract class ctrlBaseOptionsControl : XtraUserControl
    {
        /// <summary>
        /// Holds the default instance from ConstructorProlog until LoadOptions replaces it. The
        /// task options control fills and returns this same object.
        /// </summary>
        protected ImportParam m_importParam;

        /// <summary>
        /// Starts the control with default import options, until LoadOptions gives it the current ones
        /// </summary>
        protected void ConstructorProlog()
        {
            m_importParam = new ImportParam();
        }

        public abstract void LoadOptions(ImportParam importParam);

        public abstract ImportParam GetOptions();
    }
}
