/*
 * Holds one company entry of an imported contact: the company name, a comment, an email address,
 * social profile links and a web page, all kept as plain strings.
 */
namespace PELDEBEX.Client.Import.Main
{
    public class ImportCompany
    {
        #region Property

        private string _Company;

        public string Company
        {
            get { return _Company; }
            set { _Company = value; }
        }

        private string _Comment;

        public string Comment
        {
            get { return _Comment; }
            set { _Comment = value; }
        }

        private string _EmailAddress;

        public string EmailAddress
        {
            get { return _EmailAddress; }
            set { _EmailAddress = value; }
        }

        private string _Facebook;

        public string Facebook
        {
            get { return _Facebook; }
            set { _Facebook = value; }
        }

        private string _LinkedIn;

        public string LinkedIn
        {
            get { return _LinkedIn; }
            set { _LinkedIn = value; }
        }

        private string _Twitter;

        public string Twitter
        {
            get { return _Twitter; }
            set { _Twitter = value; }
        }

        private string _WebPage;

        public string WebPage
        {
            get { return _WebPage; }
            set { _WebPage = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// EmailAddress, WebPage and Comment start as empty strings, but Company, Facebook,
        /// LinkedIn and Twitter stay null until set, so code reading this object must handle both
        /// null and empty text.
        /// </summary>
        public ImportCompany()
        {
            EmailAddress = string.Empty;
            WebPage = string.Empty;
            Comment = string.Empty;
        }

        #endregion
    }
}
