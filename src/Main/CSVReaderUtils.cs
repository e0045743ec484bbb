/*
 * Parses a CSV file into a DataTable whose columns come from the header row, with one DataRow per
 * record. Any failure is logged, shown to the user in a message box and turned into a null result.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using CsvHelper;
using Microsoft.Extensions.Logging;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Utils.Common;
using static PELDEBEX.Client.Language.LanguageService;

namespace PELDEBEX.Client.Import.Main;

public static class CSVReaderUtils
{
    private static readonly ILogger s_logger = AppLogger.CreateLogger(System.Reflection.MethodBase.GetCurrentMethod()
        ?.DeclaringType);

    public static DataTable? GetData(string path)
    {
        var result = new DataTable();
        try
        {
            using var reader = new StreamReader(path);
            using var csv = new CsvReader(reader, CultureInfo.InvariantCulture, false);
            // Read must come before ReadHeader, which takes the column names from the record just
            // read.
            csv.Read();
            csv.ReadHeader();

            foreach (var column in csv.HeaderRecord)
            {
                result.Columns.Add(column);
            }

            while (csv.Read())
            {
                var dataRow = result.NewRow();
                foreach (DataColumn column in result.Columns)
                {
                    // Columns are added without a type, so their DataType is string and every
                    // field is read as text by its header name.
                    dataRow[column.ColumnName] = csv.GetField(column.DataType, column.ColumnName);
                }

                result.Rows.Add(dataRow);
            }
        }
        catch (Exception e)
        {
            s_logger.LogError(e, "# CSVReaderUtils.GetData Error:");
            PELDEBEXMessageBox.Show(e.Message, GetString(LanguageItem.S_IMPORT),
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            result = null;
        }

        return result;
    }
}
