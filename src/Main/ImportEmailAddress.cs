/*
 * Holds one imported email address and its optional label; ImportedContact.GetEmailAddresses drops
 * entries with empty or invalid addresses and gives unlabelled ones a generated label.
 */
namespace PELDEBEX.Client.Import.Main
{
    public class ImportEmailAddress
    {
        #region Property

        private string _EmailAddress;

        public string EmailAddress
        {
            get { return _EmailAddress; }
            set { _EmailAddress = value; }
        }

        private string _Label;

        public string Label
        {
            get { return _Label; }
            set { _Label = value; }
        }

        #endregion

        #region Constructor

        public ImportEmailAddress()
        {
        }

        #endregion
    }
}
