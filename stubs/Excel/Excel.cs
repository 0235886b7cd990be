/*
 * Stand-in for Microsoft.Office.Interop.Excel, the automation objects of Excel. Excel is a host
 * program that can't run here, so this holds only the members that BfExcelExport.cs and
 * BfExcelUtils.cs call. The workbook lives in memory and ClosedXML reads and writes the .xlsx file.
 *
 * Known limit: both callers release these objects with Marshal.ReleaseComObject, which accepts only
 * COM objects. Mono on Linux has no COM, so these managed objects can't be COM objects and that
 * call throws ArgumentException ("Value must be a Com object"). The export therefore writes and
 * closes its file and then throws; the reader hands on the rows of the first sheet and then throws.
 */
using System;
using System.Collections;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        /// <summary>
        /// A new workbook has one sheet, "Sheet1", which is its active sheet.
        /// </summary>
        public Workbook Add(object template)
        {
            var book = new XLWorkbook();
            book.Worksheets.Add("Sheet1").SetTabActive();
            return new Workbook(book);
        }

        public Workbook Open(string filename)
        {
            return new Workbook(new XLWorkbook(filename));
        }
    }

    public class Workbook
    {
        private readonly XLWorkbook m_book;

        internal Workbook(XLWorkbook book)
        {
            m_book = book;
            Worksheets = new Sheets(book);
        }

        public Sheets Worksheets { get; }

        public Sheets Sheets
        {
            get { return Worksheets; }
        }

        public object ActiveSheet
        {
            get { return new Worksheet(m_book.Worksheets.First(s => s.TabActive)); }
        }

        public void SaveAs(object filename, object fileFormat, object password, object writeResPassword, object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage, object textVisualLayout, object local)
        {
            m_book.SaveAs((string)filename);
        }

        public void Close(object saveChanges = null, object filename = null, object routeWorkbook = null)
        {
            m_book.Dispose();
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly XLWorkbook m_book;

        internal Sheets(XLWorkbook book)
        {
            m_book = book;
        }

        public int Count
        {
            get { return m_book.Worksheets.Count; }
        }

        /// <summary>
        /// Counted from 1, as in Excel.
        /// </summary>
        public Worksheet this[int index]
        {
            get { return new Worksheet(m_book.Worksheet(index)); }
        }

        /// <summary>
        /// Puts a new sheet after <paramref name="after"/> (or first when it is missing) and makes
        /// it the active sheet.
        /// </summary>
        public Worksheet Add(object before, object after)
        {
            var position = after is Worksheet sheet ? sheet.Sheet.Position + 1 : 1;
            var added = m_book.Worksheets.Add("Sheet" + (m_book.Worksheets.Count + 1), position);
            added.SetTabActive();
            return new Worksheet(added);
        }

        public IEnumerator GetEnumerator()
        {
            return m_book.Worksheets.Select(s => new Worksheet(s)).GetEnumerator();
        }
    }

    public class Worksheet
    {
        internal Worksheet(IXLWorksheet sheet)
        {
            Sheet = sheet;
        }

        internal IXLWorksheet Sheet { get; }

        public string Name
        {
            get { return Sheet.Name; }
            set { Sheet.Name = value; }
        }

        /// <summary>
        /// The whole sheet; Range["A1", "J100"] is that block.
        /// </summary>
        public Range Range
        {
            get { return new Range(Sheet.AsRange()); }
        }

        /// <summary>
        /// The block from A1 to the last used row and column.
        /// </summary>
        public Range UsedRange
        {
            get
            {
                var lastRow = Sheet.LastRowUsed()?.RowNumber() ?? 1;
                var lastCol = Sheet.LastColumnUsed()?.ColumnNumber() ?? 1;
                return new Range(Sheet.Range(1, 1, lastRow, lastCol));
            }
        }

        public void Delete()
        {
            Sheet.Delete();
        }
    }

    public class Range
    {
        private const string TEXT_FORMAT = "@";
        private readonly IXLRange m_range;

        internal Range(IXLRange range)
        {
            m_range = range;
        }

        /// <summary>
        /// Two addresses ("A1", "J100") give that block of the sheet; a row and a column counted
        /// from 1 give that one cell of this range.
        /// </summary>
        public Range this[object cell1, object cell2]
        {
            get
            {
                if (cell1 is string)
                {
                    return new Range(m_range.Worksheet.Range(cell1 + ":" + cell2));
                }
                return new Range(m_range.Cell(Convert.ToInt32(cell1), Convert.ToInt32(cell2)).AsRange());
            }
        }

        public Range Cells
        {
            get { return this; }
        }

        public RangeLines Rows
        {
            get { return new RangeLines(m_range.RowCount()); }
        }

        public RangeLines Columns
        {
            get { return new RangeLines(m_range.ColumnCount()); }
        }

        /// <summary>
        /// "@" keeps the values written later as text.
        /// </summary>
        public object NumberFormat
        {
            set { m_range.Style.NumberFormat.Format = value.ToString(); }
        }

        /// <summary>
        /// Fills the block from the array's top-left corner; rows of the array below the block are
        /// left out.
        /// </summary>
        public object Value2
        {
            set
            {
                var data = (object[,])value;
                var rows = Math.Min(m_range.RowCount(), data.GetLength(0));
                var cols = Math.Min(m_range.ColumnCount(), data.GetLength(1));
                for (var r = 0; r < rows; r++)
                {
                    for (var c = 0; c < cols; c++)
                    {
                        var cell = m_range.Cell(r + 1, c + 1);
                        if (data[r, c] is string text && cell.Style.NumberFormat.Format == TEXT_FORMAT)
                        {
                            cell.SetValue(text).SetDataType(XLDataType.Text);
                        }
                        else
                        {
                            cell.Value = data[r, c];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The value of the first cell, or null when it is empty.
        /// </summary>
        public object Value
        {
            get
            {
                var cell = m_range.FirstCell();
                return cell.IsEmpty() ? null : cell.Value;
            }
        }
    }

    /// <summary>
    /// The rows or the columns of a range; the callers read their count.
    /// </summary>
    public class RangeLines
    {
        internal RangeLines(int count)
        {
            Count = count;
        }

        public int Count { get; }
    }
}
