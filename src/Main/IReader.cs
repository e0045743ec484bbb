/*
 * Contract that reads the data at a path into a DataTable.
 */
using System.Data;

namespace PELDEBEX.Client.Import.Main
{
    public interface IReader
    {
        DataTable GetData(string path);
    }
}
