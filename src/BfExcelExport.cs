/*
 * Exports rows given as dictionaries into .xlsx files through Excel automation. The first row's
 * keys become the header row. Values are buffered in a two-dimensional array, which is written to
 * the worksheet in one range assignment when it fills or when a file reaches its row limit. At the
 * limit the file is saved and closed, and the next row starts a new workbook with a fresh header.
 * Callers write rows one at a time and then call FinishWrite, which saves what is left and
 * releases the Excel objects, so the exporter cannot be used again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace Evvonex.Base.Utils
{
    public class BfSheetEventArgs : EventArgs
    {
        public BfSheetEventArgs(string name,int colCnt,int rowCnt)
        {
            SheetName = name;
            ColCnt = colCnt;
            RowCnt = rowCnt;
        }

        public string SheetName
        {
            get;
            private set;
        }

        public int RowCnt
        {
            get;
            private set;
        }

        public int ColCnt
        {
            get;
            private set;
        }
    }

    public class BfRowReadArags
    {
        public BfRowReadArags(int inx, Dictionary<string, object> data)
        {
            Index = inx;
            RowData = data;
        }

        public int Index { get; set; }
        public Dictionary<string, object> RowData
        {
            get;
            private set;
        }
    }

    public class BfExcelEventArgs : EventArgs
    {
        public BfExcelEventArgs(FileInfo file)
        {
            File = file;
        }

        public FileInfo File
        {
            get;
            private set;
        }
    }

    public class BfExcelWriteEventArgs : EventArgs
    {
        public BfExcelWriteEventArgs(int inx, Dictionary<string, object> exportData)
        {
            ExportInx = inx;
            ExportData = exportData;
        }

        public int ExportInx { get; }

        public Dictionary<string, object> ExportData { get;}
    }

   public class BfExcelExportor : IDisposable
    {
        public ReadOnlyCollection<FileInfo> ExportFileList { get { return m_fileList.AsReadOnly(); } }
        public int CurrentExportCnt { get; private set; }

        public const int DEF_MAX_FILE_ROW = 300000;
        const int FILE_MAX_ROW_LIMIT = 1000000;
        const int CACHE_CELL = 102400;
        private static readonly Missing MISS = Missing.Value;
        private readonly List<FileInfo> m_fileList = new List<FileInfo>();
        private readonly object m_syncLock = new object();
        private readonly string m_filePath;
        private Excel.Application m_excel = new Excel.Application();
        private string m_colRange = string.Empty;

        private FileInfo m_currentFile;
        private Excel.Workbook m_workbook;
        private Excel.Worksheet m_worksheet;

        private object[,] m_sheetCache;
        private int m_cacheMaxRow = 0;
        private int m_cachInx = 0;
        private int m_colLen = 0;

        private int m_sheetInx = 0;
        private readonly int m_fileMaxRow = DEF_MAX_FILE_ROW;

        public event BfExcelHandler OnSaveExcel;
        public event BfExcelWriteHandler BeforeWirte;
        public event BfExcelWriteHandler AfterWirte;

        public BfExcelExportor(string filefullName)
        {
            // Strips the extension so that numbered suffixes and ".xlsx" can be added later:
            // "out\report.xlsx" becomes "out\report".
            m_filePath = Path.Combine(Path.GetDirectoryName(filefullName), Path.GetFileNameWithoutExtension(filefullName));
        }

        public BfExcelExportor(string filefullName, int filemaxrow) : this(filefullName)
        {
            // Limits outside 1 to 999999 are ignored, and the default of 300000 rows stays.
            if (0 < filemaxrow && FILE_MAX_ROW_LIMIT > filemaxrow)
            {
                m_fileMaxRow = filemaxrow;
            }
        }

        /// <summary>
        /// Both counters advance: the cache index counts buffered rows, and the sheet index counts
        /// rows on the sheet, header included. Every row must have at least the column count of the
        /// row that created the cache.
        /// </summary>
        private void AddToSheetCache(object[] data)
        {
            for (var i = 0; i < m_colLen; i++)
            {
                this.m_sheetCache[m_cachInx, i] = data[i]?.ToString();
            }
            m_cachInx++;
            m_sheetInx++;
        }

        private void AddWorkbook()
        {
            var filePath = m_filePath;
            if (CurrentExportCnt > 0)
            {
                // The suffix is one more than the number of rows already exported, not a file
                // number. With the default limit, the first file holds the header plus 299999
                // rows, so the second file is named with "_300000".
                filePath += "_" + (CurrentExportCnt + 1);
            }
            m_currentFile = new FileInfo(filePath + ".xlsx");
            m_workbook = m_excel.Workbooks.Add(Type.Missing);
            m_worksheet = m_workbook.Worksheets.Add(MISS, m_workbook.ActiveSheet);
            m_worksheet.Name = "export_" + (CurrentExportCnt + 1);
            while (m_workbook.Worksheets.Count > 1)
            {
                ((Excel.Worksheet)m_workbook.Worksheets[1]).Delete();
            }
        }

        /// <summary>
        /// Turns a 1-based column count into letters: 1 gives "A", 27 gives "AA" (26 divides once,
        /// remainder 0) and 53 gives "BA". Zero is treated as "A".
        /// </summary>
        private static string ChangeToExcelColRange(int colLen)
        {
            if (colLen == 0)
            {
                return "A";
            }
            colLen--;
            var divisor = colLen / 26;
            var m = colLen % 26;
            var cNow = (char)(65 + m);
            var result = string.Empty;
            if (divisor > 0)
            {
                result = ChangeToExcelColRange(divisor);
            }
            result = result + cNow;
            return result;
        }

        private void SaveWorkSheet()
        {
            // The range covers only the buffered rows. With 10 columns and a full cache of 10240
            // rows, the first flush is A1:J10240 and the next starts at row 10241.
            var start = "A" + (m_sheetInx - m_cachInx + 1);
            var end = m_colRange + m_sheetInx.ToString();
            var range = m_worksheet.Range[start, end];
            // Text format keeps Excel from reinterpreting the values, which are already strings.
            range.NumberFormat = "@";
            range.Value2 = m_sheetCache;
            m_sheetCache = null;
            m_cachInx = 0;
        }

        private void SaveWorkbook()
        {
            m_currentFile.Refresh();
            m_currentFile.Directory.Create();
            // Any existing file of the same name is removed first, so SaveAs writes a new file in
            // its place.
            m_currentFile.Delete();
            m_workbook.SaveAs(m_currentFile.FullName, MISS, MISS, MISS, MISS, MISS, Excel.XlSaveAsAccessMode.xlNoChange, MISS, MISS, MISS, Type.Missing, Type.Missing);
            m_workbook.Close(false, MISS, MISS);
            Marshal.ReleaseComObject(m_workbook);
            m_currentFile.Refresh();
            m_fileList.Add(m_currentFile);
            // Resetting the sheet index makes the next write open a new workbook with a header
            // row.
            m_sheetInx = 0;
            OnSaveExcel?.Invoke(this, new BfExcelEventArgs(m_currentFile));
            m_currentFile = null;
            m_workbook = null;
        }

        public void WirteToWorksheet(Dictionary<string, object> row)
        {
            lock (m_syncLock)
            {
                if (m_cachInx == 0)
                {
                    m_colLen = row.Count;
                    // The column count fixes the cache height: 8 columns give 102400 / 8 = 12800
                    // rows. Rows must not be empty, or this divides by zero.
                    m_cacheMaxRow = CACHE_CELL / m_colLen;
                    m_colRange = ChangeToExcelColRange(m_colLen);
                    m_sheetCache = new object[m_cacheMaxRow, m_colLen];
                }
                if (m_sheetInx == 0)
                {
                    AddWorkbook();
                    var headRow = row.Keys.ToArray();
                    AddToSheetCache(headRow);
                }
                // The counter rises before the events, so ExportInx is 1-based. Values are read
                // after BeforeWirte, so changes a handler makes to existing values are written.
                CurrentExportCnt++;

                var eventargs = new BfExcelWriteEventArgs(CurrentExportCnt, row);
                BeforeWirte?.Invoke(this, eventargs);

                AddToSheetCache(row.Values.ToArray());
                AfterWirte?.Invoke(this, eventargs);

                // Flushes on a full cache or a full file; only the second case also saves and
                // closes the workbook.
                if (m_cachInx >= m_cacheMaxRow || m_sheetInx >= m_fileMaxRow)
                {
                    SaveWorkSheet();
                    if (m_sheetInx >= m_fileMaxRow)
                    {
                        SaveWorkbook();
                    }
                }
            }
        }

        public void FinishWrite()
        {
            // With no open workbook, no rows are pending and only disposal remains.
            if (m_workbook != null)
            {
                // A cache that a flush has just emptied has nothing to write; writing it would
                // blank the last row.
                if (m_cachInx > 0)
                {
                    SaveWorkSheet();
                }
                SaveWorkbook();
            }
            Dispose();
        }

        #region IDisposable Support
        private bool bDisposed = false;
        ~BfExcelExportor()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // Only an explicit Dispose closes an open workbook unsaved, quits Excel and releases
                // the COM objects. The finalizer path just marks the object disposed, and any
                // release error is ignored.
                if (!bDisposed & disposing)
                {
                    Excel.Application excel = this.m_excel;
                    this.m_excel = null;
                    if (m_workbook != null)
                    {
                        m_workbook.Close(false, MISS, MISS);
                        Marshal.ReleaseComObject(m_workbook);
                    }
                    if (excel != null)
                    {
                        Marshal.ReleaseComObject(excel.Workbooks);
                        excel.Quit();
                        Marshal.ReleaseComObject(excel);
                        // The sheets and ranges used above hold Excel too; collecting them lets it end.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }
            }
            catch
            {
            }
            bDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
