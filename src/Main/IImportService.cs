/*
 * Contract for importing a DataTable as a Task, taking an ImportProgress reporter and a
 * CancellationToken.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace PELDEBEX.Client.Import.Main
{
    public interface IImportService
    {
        Task Import(DataTable dataTable, IProgress<ImportProgress> progress, CancellationToken token);
    }
}
