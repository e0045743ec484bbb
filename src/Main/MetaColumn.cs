/*
 * Wraps a single column name given to the constructor; the name can be changed later through
 * ColumnName and is not validated.
 */
namespace PELDEBEX.Client.Import.Main
{
    public class MetaColumn
    {
        #region Property

        private string _ColumnName;
        public string ColumnName
        {
            get { return _ColumnName; }
            set { _ColumnName = value; }
        }

        #endregion

        #region Constructor

        public MetaColumn(string columnName)
        {
            ColumnName = columnName;
        }

        #endregion
    }
}
