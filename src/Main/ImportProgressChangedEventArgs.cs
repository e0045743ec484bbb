/*
 * Snapshot passed with ProgressChanged: the ImportProgress just reported, plus the full and
 * summary logs of all messages and of error messages as they stood after that report. It does not
 * derive from EventArgs, and its properties are publicly settable with no checks.
 */
namespace PELDEBEX.Client.Import.Main
{
    public class ImportProgressChangedEventArgs
    {
        ImportProgress _importProgress;
        string _message;
        string _messageSummary;
        string _errorMessage;
        string _errorMessageSummary;

        public ImportProgress ImportProgress
        {
            get
            {
                return _importProgress;
            }

            set
            {
                _importProgress = value;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                _message = value;
            }
        }

        /// <summary>
        /// The summary versions hold only the most recent characters, up to the reporter's cap,
        /// while the full versions keep everything.
        /// </summary>
        public string MessageSummary
        {
            get
            {
                return _messageSummary;
            }

            set
            {
                _messageSummary = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            set
            {
                _errorMessage = value;
            }
        }

        public string ErrorMessageSummary
        {
            get
            {
                return _errorMessageSummary;
            }

            set
            {
                _errorMessageSummary = value;
            }
        }
    }
}
