// Stand-in for the Excel COM interop (Microsoft.Office.Interop.Excel; Excel is absent): Application, Workbooks,
// Workbook, Worksheets, Worksheet and Range that read the workbook file with ExcelDataReader and give a sheet's used
// range as Excel's Value2 does (1-based object[,], numbers and dates as double, empty cells as null).
// The workbook is a COM object, as Excel's is, because ExcelReader hands it to Marshal.ReleaseComObject, which refuses
// any other object: Open wraps one native IUnknown (QueryInterface answers itself, AddRef and Release count nothing)
// in a Workbook through Marshal.GetTypedObjectForIUnknown. That runs no constructor, so Open hands the sheets in after,
// and they are kept beside the workbook in a table keyed by it: mono runs Workbook's methods on the plain
// System.__ComObject behind it, which has no room for fields, so Workbook has none (an auto-property is one too).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
    public interface Application
    {
        Workbooks Workbooks { get; }
    }

    public class ApplicationClass : Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
    }

    public class Workbooks
    {
        // The options after the file name are Excel's optional Open arguments; the reader needs none of them.
        public Workbook Open(string filename, params object[] options)
        {
            var sheets = new List<Worksheet>();
            using (var stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = string.Equals(Path.GetExtension(filename), ".csv", StringComparison.OrdinalIgnoreCase)
                ? ExcelReaderFactory.CreateCsvReader(stream)
                : ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        for (var i = 0; i < row.Length; i++)
                        {
                            row[i] = reader.GetValue(i);
                        }

                        rows.Add(row);
                    }

                    sheets.Add(new Worksheet(rows));
                }
                while (reader.NextResult());
            }

            var workbook = (Workbook)Marshal.GetTypedObjectForIUnknown(Unknown, typeof(Workbook));
            workbook.Load(sheets);
            return workbook;
        }

        private delegate int QueryInterfaceMethod(IntPtr self, ref Guid iid, out IntPtr result);

        private delegate int CountMethod(IntPtr self);

        private static readonly QueryInterfaceMethod QueryInterface = (IntPtr self, ref Guid iid, out IntPtr result) =>
        {
            result = self;
            return 0;
        };

        private static readonly CountMethod Count = self => 1;

        private static readonly IntPtr Unknown = CreateUnknown();

        // The object's first word points at its vtable: QueryInterface, AddRef, Release.
        private static IntPtr CreateUnknown()
        {
            var vtable = Marshal.AllocHGlobal(3 * IntPtr.Size);
            Marshal.WriteIntPtr(vtable, Marshal.GetFunctionPointerForDelegate(QueryInterface));
            Marshal.WriteIntPtr(vtable, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(Count));
            Marshal.WriteIntPtr(vtable, 2 * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(Count));
            var unknown = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(unknown, vtable);
            return unknown;
        }
    }

    [ComImport, Guid("6a9d1c1e-3f4b-4c2a-9e57-2b8f0d4c7a15")]
    public class ComObject
    {
    }

    public class Workbook : ComObject
    {
        private static readonly ConditionalWeakTable<Workbook, List<Worksheet>> SheetsOf =
            new ConditionalWeakTable<Workbook, List<Worksheet>>();

        internal void Load(List<Worksheet> sheets)
        {
            SheetsOf.Add(this, sheets);
        }

        public Sheets Worksheets
        {
            get { return new Sheets(SheetsOf.GetOrCreateValue(this)); }
        }

        // The file was read and closed in Open; closing the workbook drops its sheets. Nothing is ever saved.
        public void Close(object saveChanges, object filename, object routeWorkbook)
        {
            SheetsOf.Remove(this);
        }
    }

    public class Sheets
    {
        private readonly List<Worksheet> _sheets;

        internal Sheets(List<Worksheet> sheets)
        {
            _sheets = sheets;
        }

        // Excel counts sheets from 1.
        public Worksheet this[int index]
        {
            get { return _sheets[index - 1]; }
        }
    }

    public class Worksheet
    {
        internal Worksheet(List<object[]> rows)
        {
            UsedRange = new Range(UsedCells(rows));
        }

        public Range UsedRange { get; }

        // The bounding box of the non-empty cells, 1-based like Excel's arrays; an empty sheet gives one empty cell (A1).
        private static object[,] UsedCells(List<object[]> rows)
        {
            int top = int.MaxValue, left = int.MaxValue, bottom = -1, right = -1;
            for (var r = 0; r < rows.Count; r++)
            {
                for (var c = 0; c < rows[r].Length; c++)
                {
                    rows[r][c] = ToValue2(rows[r][c]);
                    if (rows[r][c] != null)
                    {
                        top = Math.Min(top, r);
                        left = Math.Min(left, c);
                        bottom = Math.Max(bottom, r);
                        right = Math.Max(right, c);
                    }
                }
            }

            if (bottom < 0)
            {
                top = left = bottom = right = 0;
            }

            var cells = (object[,])Array.CreateInstance(typeof(object),
                new[] { bottom - top + 1, right - left + 1 }, new[] { 1, 1 });
            for (var r = top; r <= bottom && r < rows.Count; r++)
            {
                for (var c = left; c <= right && c < rows[r].Length; c++)
                {
                    cells[r - top + 1, c - left + 1] = rows[r][c];
                }
            }

            return cells;
        }

        private static object ToValue2(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string text:
                    return text.Length == 0 ? null : text;
                case bool _:
                    return value;
                case DateTime date:
                    return date.ToOADate();
                case TimeSpan time:
                    return time.TotalDays;
                case IConvertible number:
                    return Convert.ToDouble(number, CultureInfo.InvariantCulture);
                default:
                    return value;
            }
        }
    }

    public class Range
    {
        internal Range(object[,] value2)
        {
            Value2 = value2;
        }

        public object Value2 { get; }
    }
}
