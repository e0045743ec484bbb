/*
 * Background worker that opens a workbook through Excel COM interop and fills a DataTable whose
 * column names come from the first row. GetData resets the table and calls ReadFile, which opens
 * the workbook with default options and passes it to ReadSheet. ReadFile then closes the workbook
 * without saving and releases the COM reference. Process turns a two-dimensional value array into
 * columns and rows and reports progress per row. Errors are logged rather than thrown, and a
 * failed file read leaves the table null.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Config;
using PELDEBEX.Library.FormLibrary;
using Excel = Microsoft.Office.Interop.Excel;
using static PELDEBEX.Client.Language.LanguageService;


namespace PELDEBEX.Client.Import.Main;

public partial class ExcelReader : AsyncWorker<string, DataTable>
{
    /// <summary>
    /// One Excel application instance is started per reader and reused for every file it opens.
    /// </summary>
    private readonly Excel.Application _excelApp;
    private DataTable _dataTable;

    public ExcelReader()
    {
        _excelApp = new Excel.ApplicationClass();
        _dataTable = new DataTable();
    }

    protected override DataTable _Run(string path)
    {
        m_logger.LogDebug("# Enter ExcelReader._Run");
        OnWorkerProgress(0,
            1,
            GetString(LanguageItem.S_LOADING, EntityName.ContactPlural.ToLower()));
        return GetData(path);
    }

    public DataTable GetData(string path)
    {
        _dataTable = new DataTable();

        try
        {
            ReadFile(path);
        }
        catch (Exception ex)
        {
            m_logger.LogError(ex, "# Error ExcelReader.GetData:");
        }

        return _dataTable;
    }

    private void ReadFile(string fileName)
    {
        try
        {
            var workBook = _excelApp.Workbooks.Open(fileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing);
            ReadSheet(workBook);
            workBook.Close(false, fileName, Type.Missing);
            Marshal.ReleaseComObject(workBook);
        }
        catch (Exception ex)
        {
            m_logger.LogError(ex, "# Error ExcelReader.ReadFile:");
            // Discards any partly filled table, so GetData returns null for a file that failed to
            // open or read.
            _dataTable = null;
        }
    }

    private void Process(object[,] valueArray)
    {
        try
        {
            // Bounds are read from the array instead of assumed, so both zero- and one-based
            // arrays work; the first row holds the headers.
            var lowerBoundRow = valueArray.GetLowerBound(0);
            var lowerBoundColumn = valueArray.GetLowerBound(1);
            var upperBoundRow = valueArray.GetUpperBound(0);
            var upperBoundColumn = valueArray.GetUpperBound(1);

            //Lay tieu de cot
            for (var j = lowerBoundColumn; j <= upperBoundColumn; j++)
            {
                try
                {
                    var columnName = Convert.ToString(valueArray[lowerBoundRow, j]);
                    if (!string.IsNullOrEmpty(columnName))
                    {
                        // Blank headers are skipped, and a repeated name makes Add throw, so that
                        // column is logged and left out.
                        _dataTable.Columns.Add(columnName, typeof(object));
                    }
                }
                catch (Exception ex)
                {
                    m_logger.LogError(ex, "# Error ExcelReader.Process - Header:");
                }
            }

            for (var i = lowerBoundRow + 1; i <= upperBoundRow; ++i)
            {
                var dataRow = new ArrayList();
                try
                {
                    for (var j = lowerBoundColumn; j <= upperBoundColumn; j++)
                    {
                        var columnName = Convert.ToString(valueArray[lowerBoundRow, j]);
                        // Keeps a cell only when its header is the next column of the table, so
                        // the row stays aligned. With headers A, blank and B, A gives IndexOf 0
                        // against a count of 0 and is kept. The blank header gives -1 against 1
                        // and is dropped, and B gives 1 against 1 and is kept. A second A gives 0
                        // against 1 and is dropped too.
                        if (_dataTable.Columns.IndexOf(columnName) == dataRow.Count)
                        {
                            dataRow.Add(valueArray[i, j]);
                        }
                    }

                    _dataTable.Rows.Add(dataRow.ToArray());
                    OnWorkerProgress(i, upperBoundRow,
                        GetString(LanguageItem.S_LOADING_ENTITIES, EntityName.Contact.ToLower(), i, upperBoundRow));
                }
                catch (Exception ex)
                {
                    // A failing row is logged and left out, and the remaining rows are still read.
                    m_logger.LogError(ex, "# Error ExcelReader.Process - Detail:");
                }
            }
        }
        catch (Exception ex)
        {
            m_logger.LogError(ex, "# Error ExcelReader.Process:");
        }
    }
}
