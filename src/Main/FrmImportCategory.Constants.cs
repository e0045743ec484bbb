/*
 * Private keys for FrmImportCategory: seven for its prompts, validation results and errors, plus
 * the server-setting key of the default import category. Some constant names differ from their key
 * text: StringFilePathNeeded holds FilePathEmpty, StringTheFileXDoesNotExist holds FileNotExists,
 * and StringErrorOccurred holds ImportFailed.
 */
namespace PELDEBEX.Client.Import.Main
{
    public partial class FrmImportCategory
    {
        private const string StringSelectFileToImport = "PELDEBEX.Client.Import.Category.SelectFileToImport";
        private const string StringCaptionError = "PELDEBEX.Client.Import.Category.CaptionError";
        private const string StringValidationRecordErrors = "PELDEBEX.Client.Import.Category.ValidationRecordErrors";
        private const string StringValidationOk = "PELDEBEX.Client.Import.Category.ValidationOk";
        private const string StringFilePathNeeded = "PELDEBEX.Client.Import.Category.FilePathEmpty";
        private const string StringTheFileXDoesNotExist = "PELDEBEX.Client.Import.Category.FileNotExists";
        private const string StringErrorOccurred = "PELDEBEX.Client.Import.Category.ImportFailed";

        /// <summary>
        /// Key of the server setting that holds the default category of the import
        /// </summary>
        private const string SettingDefaultImport = "PELDEBEX.Client.Import.DefaultImportCategory";
    }
}
