/*
 * Contract that turns the file at a given path into a DataTable.
 */
using System.Data;

namespace PELDEBEX.Client.Import.Main
{
    public interface IFileDataService
    {
        DataTable GetDataFromFile(string filePath);
    }
}
