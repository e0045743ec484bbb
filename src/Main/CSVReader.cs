/*
 * Background worker that reports one loading step and then loads the CSV at the given path into a
 * DataTable through CSVReaderUtils.
 */
using System.Data;
using Microsoft.Extensions.Logging;
using PELDEBEX.Library.FormLibrary;
using static PELDEBEX.Client.Language.LanguageService;

namespace PELDEBEX.Client.Import.Main;

public class CSVReader : AsyncWorker<string, DataTable>
{
    private DataTable _dataTable;

    protected override DataTable _Run(string path)
    {
        m_logger.LogDebug("# Enter CSVReader._Run");
        OnWorkerProgress(0,
            1,
            GetString(LanguageItem.S_LOADING, PELDEBEX.Client.Config.EntityName.ContactPlural.ToLower()));
        return GetData(path);
    }

    public DataTable GetData(string path)
    {
        // Null when parsing failed, because the utility has already shown the error and returned
        // null.
        _dataTable = CSVReaderUtils.GetData(path);

        return _dataTable;
    }
}
