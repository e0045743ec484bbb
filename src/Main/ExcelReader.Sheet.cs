/*
 * Passes the first worksheet's used-range values, as a 2-D object array, to Process.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace PELDEBEX.Client.Import.Main;

public partial class ExcelReader
{
    private void ReadSheet(Excel.Workbook workBook)
    {
        var workSheet = (Excel.Worksheet)workBook.Worksheets[1];
        Process((object[,])workSheet.UsedRange.Value2);
    }
}
