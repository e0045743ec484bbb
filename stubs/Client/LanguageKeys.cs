// Stand-in for the client's language-key constant classes (absent): each constant is a key of Language.txt.
namespace PELDEBEX.Client.Language
{
    public static class LanguageConstant
    {
        public const string IMPORT_PROCESSING_RECORDS = "IMPORT_PROCESSING_RECORDS";
        public const string NOT_STARTED = "NOT_STARTED";
        public const string IN_PROGRESS = "IN_PROGRESS";
        public const string COMPLETE = "COMPLETE";
        public const string WAITING = "WAITING";
        public const string DEFERRED = "DEFERRED";
        public const string LOW = "LOW";
        public const string NORMAL = "NORMAL";
        public const string HIGH = "HIGH";
    }

    public static class LanguageResourceConstants
    {
        public const string IMPORT_EXPORT_DIALOG_OPTIONS_CONTACTLABEL = "IMPORT_EXPORT_DIALOG_OPTIONS_CONTACTLABEL";
        public const string IMPORT_GENERAL_OPTIONS_RADIO_MERGE_TITLE = "IMPORT_GENERAL_OPTIONS_RADIO_MERGE_TITLE";
        public const string IMPORT_GENERAL_OPTIONS_RADIO_OVERWRITE_TITLE = "IMPORT_GENERAL_OPTIONS_RADIO_OVERWRITE_TITLE";
        public const string IMPORT_GENERAL_OPTIONS_RADIO_KEEP_TITLE = "IMPORT_GENERAL_OPTIONS_RADIO_KEEP_TITLE";
        public const string IMPORT_EXPORT_DIALOG_OPTIONS_PROMPT = "IMPORT_EXPORT_DIALOG_OPTIONS_PROMPT";
        public const string IMPORT_EXPORT_DIALOG_OPTIONS_CHECK = "IMPORT_EXPORT_DIALOG_OPTIONS_CHECK";
        public const string IMPORT_EXPORT_DIALOG_OPTIONS_SHARECAT_PROMPT = "IMPORT_EXPORT_DIALOG_OPTIONS_SHARECAT_PROMPT";
        public const string IMPORT_EXPORT_DIALOG_OPTIONS_SHARECAT_CHECK = "IMPORT_EXPORT_DIALOG_OPTIONS_SHARECAT_CHECK";
        public const string IMPORT_EXPORT_DIALOG_OPTIONS_LINKOPTIONS_PROMPT = "IMPORT_EXPORT_DIALOG_OPTIONS_LINKOPTIONS_PROMPT";
        public const string LINKOPTIONS_BOTH = "LINKOPTIONS_BOTH";
        public const string LINK_CATEGORY_WITH = "LINK_CATEGORY_WITH";
    }
}

namespace PELDEBEX.Library.FormLibrary
{
    public static class LanguageItem
    {
        public const string S_IMPORT = "S_IMPORT";
        public const string S_LOADING = "S_LOADING";
        public const string S_LOADING_ENTITIES = "S_LOADING_ENTITIES";
        public const string S_TEMPLATE_MISSING_EXCEL = "S_TEMPLATE_MISSING_EXCEL";
        public const string S_UNKNOW_COLUMNS_EXCEL = "S_UNKNOW_COLUMNS_EXCEL";
        public const string S_PROCESSING_FOR_EACH_RECORD = "S_PROCESSING_FOR_EACH_RECORD";
        public const string S_CONTACT_NOT_EXIST = "S_CONTACT_NOT_EXIST";
        public const string S_TICKET_ID_EXIST = "S_TICKET_ID_EXIST";
        public const string S_UPDATE_COMPANY_FAIL = "S_UPDATE_COMPANY_FAIL";
        public const string S_CREATE_COMPANY_FAIL = "S_CREATE_COMPANY_FAIL";
        public const string S_CREATE_COMPANY_PORTFOLIO_DONE = "S_CREATE_COMPANY_PORTFOLIO_DONE";
    }
}

namespace PELDEBEX.Client.Framework
{
    public static class Global_Constant
    {
        public const string FrmImportWizard = "FrmImportWizard";
        public const string BtnCancelText = "BtnCancelText";
        public const string CalendarDlg = "CalendarDlg";
        public const string GeneralCurrent = "ZZ.GENERAL_CURRENT";
    }
}
