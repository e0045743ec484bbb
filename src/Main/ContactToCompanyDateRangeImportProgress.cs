/*
 * Collects import progress reports into four growing text logs and raises ProgressChanged after
 * each report. Report formats the incoming ImportProgress as one line, appends it to the full log
 * and to a summary clipped to its last _maxShortSize characters, and does the same for the two
 * error logs when the report is not Info. Init clears all state and is run by the constructor;
 * calling it again later starts the logs fresh.
 */
using System;

namespace PELDEBEX.Client.Import.Main
{
    public class ContactToCompanyDateRangeImportProgress : IProgress<ImportProgress>
    {
        public event EventHandler<ImportProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// Character cap applied to both summary logs; the full Message and ErrorMessage logs are
        /// never clipped.
        /// </summary>
        readonly int _maxShortSize;

        ImportProgress _lastImportProgress;
        string _message;
        string _messageSummary;
        string _errorMessage;
        string _errorMessageSummary;

        public ImportProgress LastImportProgress
        {
            get
            {
                return _lastImportProgress;
            }

            private set
            {
                _lastImportProgress = value;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }

            private set
            {
                _message = value;
            }
        }

        public string MessageSummary
        {
            get
            {
                return _messageSummary;
            }

            private set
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

            private set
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

            private set
            {
                _errorMessageSummary = value;
            }
        }

        public ContactToCompanyDateRangeImportProgress(int maxShortSize = 10000)
        {
            _maxShortSize = maxShortSize;
            Init();
        }

        public void Init()
        {
            LastImportProgress = null;
            Message = "";
            MessageSummary = "";
            ErrorMessage = "";
            ErrorMessageSummary = "";
        }

        public void Report(ImportProgress value)
        {
            LastImportProgress = value;

            string message = ReportBuiltMessage(value);

            // Every line is prefixed with a newline, so each log begins with an empty line after
            // Init.
            string newMessage = this.Message + Environment.NewLine + message;
            string newMessageSummary = this.MessageSummary + Environment.NewLine + message;

            // Keeps only the tail: with a cap of 10000 and a 10050-character summary, the first 50
            // characters are dropped so the newest lines survive.
            if (newMessageSummary.Length > _maxShortSize)
                newMessageSummary = newMessageSummary.Substring(newMessageSummary.Length - _maxShortSize);

            string newErrorMessage;
            string newErrorMessageSummary;
            // Any type other than Info counts as an error line and is also added to the error
            // logs; Info leaves them unchanged.
            if (value.MessageType != MessageType.Info)
            {
                newErrorMessage = this.ErrorMessage + Environment.NewLine + message;
                newErrorMessageSummary =
                    this.ErrorMessageSummary + Environment.NewLine + message;

                if (newErrorMessageSummary.Length > _maxShortSize)
                    newErrorMessageSummary =
                        newErrorMessageSummary.Substring(
                            newErrorMessageSummary.Length - _maxShortSize);
            }
            else
            {
                newErrorMessage = this.ErrorMessage;
                newErrorMessageSummary = this.ErrorMessageSummary;
            }

            // The logs are stored only after all four new values are built, and are then copied
            // into the event args.
            Message = newMessage;
            MessageSummary = newMessageSummary;
            ErrorMessage = newErrorMessage;
            ErrorMessageSummary = newErrorMessageSummary;

            var eventArg = new ImportProgressChangedEventArgs()
            {
                ImportProgress = LastImportProgress,
                Message = Message,
                MessageSummary = MessageSummary,
                ErrorMessage = ErrorMessage,
                ErrorMessageSummary = ErrorMessageSummary,
            };

            // Handlers run synchronously on the caller's thread; with no subscribers nothing is
            // raised.
            ProgressChanged?.Invoke(this, eventArg);
        }

        /// <summary>
        /// Produces "[Type] Percent% - Message", e.g. an Info report at 40 with text Loading gives
        /// "[Info] 40% - Loading".
        /// </summary>
        string ReportBuiltMessage(ImportProgress importProgress)
        {
            var message = string.Format("[{0}] {1}% - {2}", importProgress.MessageType,
                importProgress.Percent, importProgress.Message);

            return message;
        }
    }
}
