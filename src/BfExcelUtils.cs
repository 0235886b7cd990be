/*
 * Reads every worksheet of an Excel workbook through Excel COM interop, using the first row of
 * each sheet's used range as column names and handing each later row to OnReadRow subscribers as a
 * name-to-value dictionary. Open drives the whole run: it resets the counters and lists, raises
 * open and close events for the workbook and each sheet, and releases the COM objects and quits
 * Excel in finally blocks. A row whose handler throws counts as an error and is kept in ErrorData
 * by default; successful rows are kept only when AutoRecordSuccessData is set. Read failures and
 * handler exceptions go to OnError instead of being thrown, but a missing file throws BfException.
 */
using Evvonex.Base.Utils;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Evvonex.Base.Utils
{
    public delegate void BfExcelHandler(object sender, BfExcelEventArgs args);
    public delegate void BfExcelWriteHandler(object sender, BfExcelWriteEventArgs args);
    public delegate void BfSheetHandler(object sender, BfSheetEventArgs args);
    public delegate void BfSheetReadHandler(object sender, BfRowReadArags args);
    public class BfExcelUtils
    {
        /// <summary>
        /// The constructor is private, so this factory is the only way to get an instance; Open
        /// checks the file's existence again because it may be gone by then.
        /// </summary>
        public static BfExcelUtils GetExcelHelper(FileInfo file)
        {
            if (!file.Exists)
            {
                throw new BfException("文件不存在");
            }
            return new BfExcelUtils { ExcelFile = file };
        }
        /// <summary>
        /// By default failed rows are kept and successful rows are not.
        /// </summary>
        private BfExcelUtils()
        {
            AutoRecordSuccessData = false;
            AutoRecordErrorData = true;
            TotalDataCnt = 0;
            SuccessDataCnt = 0;
            ErrorDataCnt = 0;
            ErrorData = new List<object>();
            SuccessData = new List<object>();
        }


        public event BfExcelHandler OnOpenExcel;
        public event BfExcelHandler OnCloseExcel;
        public event BfSheetHandler OnOpenSheet;
        public event BfSheetHandler OnCloseSheet;
        /// <summary>
        /// A handler that throws marks that row as an error instead of stopping the read.
        /// </summary>
        public event BfSheetReadHandler OnReadRow;
        public event ErrorEventHandler OnError;
        /// <summary>
        /// Counts data rows, which are used-range rows minus the header row, summed over all
        /// sheets, whether or not their handlers succeed.
        /// </summary>
        public int TotalDataCnt { get; private set; }
        public int SuccessDataCnt { get; private set; }
        public int ErrorDataCnt { get; private set; }
        public List<object> SuccessData { get; private set; }
        public List<object> ErrorData { get; private set; }

        [JsonIgnore]
        public bool AutoRecordSuccessData { get; set; }
        [JsonIgnore]
        public bool AutoRecordErrorData { get; set; }
        [JsonIgnore]
        public FileInfo ExcelFile { get; private set; }

        /// <summary>
        /// Exceptions from OnError handlers are swallowed, so reporting an error never throws back
        /// into the reading loop.
        /// </summary>
        private void ErrorEvent(Exception ex)
        {
            try
            {
                OnError?.Invoke(this, new ErrorEventArgs(ex));
            }
            catch
            {
            }
        }
        /// <summary>
        /// Only Open and Close map to a handler, and any exception from that handler is sent to
        /// OnError.
        /// </summary>
        private void ExcelEvent(ExcelOperation op, BfExcelEventArgs args)
        {
            BfExcelHandler evt = null;
            switch (op)
            {
                case ExcelOperation.Open:
                    evt = OnOpenExcel;
                    break;
                case ExcelOperation.Close:
                    evt = OnCloseExcel;
                    break;
                default:
                    break;
            }
            try
            {
                evt?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                ErrorEvent(ex);
            }
        }
        private void SheetEvent(ExcelOperation op, BfSheetEventArgs args)
        {
            BfSheetHandler evt = null;
            switch (op)
            {
                case ExcelOperation.Open:
                    evt = OnOpenSheet;
                    break;
                case ExcelOperation.Close:
                    evt = OnCloseSheet;
                    break;
                default:
                    break;
            }
            try
            {
                evt?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                ErrorEvent(ex);
            }
        }
        private void ReadRowEvent(int inx, Dictionary<string, object> rowData)
        {
            try
            {
                OnReadRow?.Invoke(this, new BfRowReadArags(inx, rowData));
                // This line runs only after every handler returns without throwing, so with no
                // subscribers every row counts as a success.
                SuccessDataCnt++;
                if (AutoRecordSuccessData)
                {
                    // The stored dictionary is the same object the handlers received, including
                    // any changes they made to it.
                    SuccessData.Add(rowData);
                }
            }
            catch (Exception ex)
            {
                ErrorDataCnt++;
                if (AutoRecordErrorData)
                {
                    // The error text is added to that same row dictionary, so ErrorData entries
                    // carry an extra errorMsg key alongside the column values.
                    rowData.Add("errorMsg", ex.Message);
                    ErrorData.Add(rowData);
                }
                ErrorEvent(ex);
            }
        }
        /// <summary>
        /// Fills cols in place with the header cells, where an empty header becomes an empty
        /// string, and then raises one ReadRowEvent per data row.
        /// </summary>
        private void ReadRow(string[] cols, Range range)
        {
            try
            {
                //读取列名
                for (int i = 0; i < cols.Length; i++)
                {
                    dynamic col = range.Cells[1, i + 1];
                    cols[i] = col != null && col.Value != null ? col.Value.ToString() : string.Empty;
                }
                //读取数据
                for (int i = 1; i < range.Rows.Count; i++)
                {
                    var rowData = new Dictionary<string, object>();
                    for (int j = 0; j < cols.Length; j++)
                    {
                        dynamic range_val = range.Cells[i + 1, j + 1];
                        // Empty cells are stored as an empty string, not null.
                        dynamic range_data = string.Empty;
                        if (range_val != null && range_val.Value != null) range_data = range_val.Value;
                        // Because this assigns through the indexer, a later column with the same
                        // header replaces the value of an earlier one.
                        rowData[cols[j]] = range_data;
                    }
                    ReadRowEvent(i, rowData);
                }
            }
            catch (Exception e)
            {
                // An exception here stops the rest of this sheet; rows already delivered keep
                // their counts.
                ErrorEvent(e);
            }
            finally
            {
                GC.WaitForPendingFinalizers();
                Marshal.ReleaseComObject(range);
            }
        }

        public void Open()
        {
            // The lists are replaced, not cleared, so a list taken from an earlier run still holds
            // that run's rows.
            SuccessData = new List<object>();
            ErrorData = new List<object>();
            TotalDataCnt = 0;
            SuccessDataCnt = 0;
            ErrorDataCnt = 0;
            if (!ExcelFile.Exists)
            {
                throw new BfException("文件不存在!");
            }
            BfExcelEventArgs excelopen_evt = new BfExcelEventArgs(ExcelFile);
            // Each call starts its own Excel instance.
            Application excelRead = new Application();
            Workbook workbook = null;
            try
            {
                workbook = excelRead.Workbooks.Open(ExcelFile.FullName);
                ExcelEvent(ExcelOperation.Open, excelopen_evt);
                foreach (Worksheet sheet in workbook.Sheets)
                {
                    Range sheetRange = sheet.UsedRange;
                    string[] cols = new string[sheetRange.Columns.Count];
                    // The header row is excluded, so a sheet whose used range has only one row
                    // reports zero data rows.
                    int rowCount = sheetRange.Rows.Count - 1;
                    BfSheetEventArgs sheet_evt = new BfSheetEventArgs(sheet.Name, sheetRange.Columns.Count, rowCount);
                    SheetEvent(ExcelOperation.Open, sheet_evt);
                    ReadRow(cols, sheetRange);
                    // This is added after ReadRow returns, so the whole row count is included even
                    // when that sheet's read stopped early.
                    TotalDataCnt += rowCount;
                    // The sheet is released before its close event; sheet_evt still carries the
                    // name and sizes for handlers.
                    Marshal.ReleaseComObject(sheet);
                    SheetEvent(ExcelOperation.Close, sheet_evt);
                }
            }
            catch (Exception ex)
            {
                // A failure while opening the workbook or going through the sheets skips any
                // remaining sheets.
                ErrorEvent(ex);
            }
            finally
            {
                if (workbook != null)
                {
                    workbook.Close();
                    Marshal.ReleaseComObject(workbook);
                }
                excelRead.Quit();
                Marshal.ReleaseComObject(excelRead);
                // The Workbooks, Sheets, Rows, Columns and cells read above hold Excel too;
                // collecting them lets it end.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // The close event comes last, after Excel has quit, even when errors occurred, and
                // it reuses the open event's arguments.
                ExcelEvent(ExcelOperation.Close, excelopen_evt);
            }
        }
        /// <summary>
        /// Runs Open on a task; the missing-file exception surfaces through the returned task, and
        /// the counters change on another thread while it runs.
        /// </summary>
        public Task OpenSync()
        {
            return Task.Factory.StartNew(() => Open());
        }
        private enum ExcelOperation
        {
            Open,
            Close
        }
    }
}
