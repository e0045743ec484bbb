/*
 * Reads an import file into a DataTable, picking the CSV or Excel reader by the file's extension,
 * and rejects a missing file or any other format with an ApplicationException.
 */
using System;
using System.Data;
using System.IO;
using PELDEBEX.Utils.Common; // Für StringUtils

namespace PELDEBEX.Client.Import.Main
{
    public class FileDataService : IFileDataService
    {
        public DataTable GetDataFromFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new ApplicationException("Dateiname ist ungültig!");
            }

            // GetExtension keeps the leading dot, which is why the comparisons below include it; a
            // path with no extension falls through to the final else.
            string extension = Path.GetExtension(filePath);

            if (StringUtils.EqualsInvariant(extension, ".csv"))
            {
                CSVReader reader = new CSVReader();
                return reader.GetData(filePath);
            }
            else if (StringUtils.EqualsInvariant(extension, ".xls") || StringUtils.EqualsInvariant(extension, ".xlsx"))
            {
                ExcelReader reader = new ExcelReader();
                return reader.GetData(filePath);
            }
            else
            {
                throw new ApplicationException("Bitte wählen Sie als Dateiformat Excel oder CSV!");
            }
        }
    }
}
