/*
 * Maps fixed integer ids to the literal texts of the category and portfolio import: control names,
 * captions, a file-dialog filter, column headers and language keys. Several values repeat the key
 * texts of FrmImportCategory's constants, so the two must be kept alike.
 */
using System.Collections.Generic;

namespace PELDEBEX.Client.Import.Main
{
    /// <summary>
    /// String table of the category and portfolio import: literals by their offset in the string heap
    /// </summary>
    internal static class StringTable
    {
        /// <summary>
        /// The collection initializer calls Add, so a repeated id would throw when the class is
        /// first used, and every later Get would then fail with TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<int, string> s_strings = new Dictionary<int, string>
        {
            { 98, "Import" },
            { 852, "txtFile" },
            { 998, "memoMsg" },
            { 2264, "PELDEBEX.Client.Import.Category.ImportFailed" },
            { 2356, "PELDEBEX.Client.Import.Category.CaptionError" },
            { 4164, "PELDEBEX.Client.Import.Category.SelectFileToImport" },
            { 4606, "PELDEBEX.Client.Import.Category.ValidationOk" },
            { 6496, "lblFile" },
            { 6728, "btnOpenFile" },
            { 6754, "Browse" },
            { 7964, "0" },
            { 8498, "ctrlProBar" },
            { 8528, "btnImpt" },
            { 12426, "PELDEBEX.Client.Import.Category.ValidationRecordErrors" },
            { 12718, "Excel file path:" },
            { 12754, "openFileDialog1" },
            { 12788, "CSV files (*.csv)|*.csv" },
            { 13012, "Import portfolio" },
            { 13048, "FrmImportPortfolio" },
            { 13088, "Project Number" },
            { 13120, "Category Name" },
            { 13150, "PELDEBEX.Client.Import.Category.MissingProjectOrCategory" },
            { 13266, "PELDEBEX.Client.Import.ProgressCount" },
            { 13342, "rows" },
            { 13354, "@" },
            { 13362, "-V" },
            { 13368, "PELDEBEX.Client.Import.Category.NoSuchProject" },
            { 13462, "Done" },
            { 13474, "Import of categories failed" },
            { 21744, "PELDEBEX.Client.Import.Category.FilePathEmpty" },
            { 21838, "PELDEBEX.Client.Import.Category.FileNotExists" },
            { 21932, "Import of portfolio failed" },
        };

        /// <summary>
        /// Indexes the dictionary directly, so an id missing from the table throws
        /// KeyNotFoundException rather than giving null. Ids are exact keys, not positions.
        /// </summary>
        internal static string Get(int id)
        {
            return s_strings[id];
        }
    }
}
