/*
 * Four public keys sharing the IMPORT. prefix. Callers read them by constant name, so changing a
 * value changes what every caller looks up.
 */
namespace PELDEBEX.Client.Import.Main
{
    /// <summary>
    /// Language keys of the import module
    /// </summary>
    public static class GlobalImport
    {
        public const string FrmFieldPicker = "IMPORT.FrmFieldPicker";
        public const string CtrlFieldPickerID = "IMPORT.CtrlFieldPicker";
        public const string LabContactInfoID = "IMPORT.LabContactInfo";
        public const string MessageFailedImportNoRecord = "IMPORT.MessageFailedImportNoRecord";
    }
}
