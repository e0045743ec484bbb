/*
 * Carries one progress report for an import: a percentage, a MessageType, message text, whether
 * the import is finished, and its ImportResult. It is marked Serializable and has plain get/set
 * properties with no checks, so Percent is not limited to 0–100 and any field may be left at its
 * default.
 */
using System;

namespace PELDEBEX.Client.Import.Main
{
    [Serializable]
    public class ImportProgress
    {
        int _percent;
        MessageType _messageType;
        string _message;
        bool _isFinish;
        ImportResult _importResult;

        public int Percent
        {
            get
            {
                return _percent;
            }

            set
            {
                _percent = value;
            }
        }

        /// <summary>
        /// The progress reporter treats any value other than Info as an error.
        /// </summary>
        public MessageType MessageType
        {
            get
            {
                return _messageType;
            }

            set
            {
                _messageType = value;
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

        public bool IsFinish
        {
            get
            {
                return _isFinish;
            }

            set
            {
                _isFinish = value;
            }
        }

        public ImportResult ImportResult
        {
            get
            {
                return _importResult;
            }

            set
            {
                _importResult = value;
            }
        }
    }
}
