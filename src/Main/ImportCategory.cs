/*
 * Holds one category name read from an import source; ImportedContact and ImportedProject collect
 * these in lists.
 */
namespace PELDEBEX.Client.Import.Main
{
    public class ImportCategory
    {
        #region Property

        private string _Category;

        public string Category
        {
            get { return _Category; }
            set { _Category = value; }
        }

        #endregion

        #region Constructor

        public ImportCategory()
        {
        }

        #endregion
    }
}
