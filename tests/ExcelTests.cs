/*
 * Tests the Excel export and reader on real .xlsx files in fresh temporary folders, and checks
 * saved files with ClosedXML. Export builds a three-row report that the read tests reuse as their
 * input. Each call that ends a workbook is expected to throw ArgumentException after its work is
 * done. So each test asserts that throw first and then checks what was written or read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;
using Xunit;

namespace Evvonex.Base.Utils.Tests
{
    public class ExcelTests
    {
        /// <summary>
        /// Writes three rows with a limit of four rows a file (header included), so the last row
        /// saves the file; the release of the workbook then throws, as there is no COM here.
        /// </summary>
        private static FileInfo Export(string dir, List<int> exportInx)
        {
            var exportor = new BfExcelExportor(Path.Combine(dir, "report.xlsx"), 4);
            exportor.BeforeWirte += (sender, args) => exportInx.Add(args.ExportInx);
            // Record.Exception catches the throw so that the caller can still open the file that
            // was saved before it.
            var error = Record.Exception(() =>
            {
                for (var i = 1; i <= 3; i++)
                {
                    // The price is the string "1.50", so the export test can show that a text cell
                    // keeps the trailing zero instead of becoming the number 1.5.
                    exportor.WirteToWorksheet(new Dictionary<string, object> { { "name", "item" + i }, { "price", "1.50" } });
                }
            });
            Assert.IsType<ArgumentException>(error);
            return new FileInfo(Path.Combine(dir, "report.xlsx"));
        }

        private static string NewDir()
        {
            // The folder is not created here; the blank-header test creates it itself because it
            // saves a workbook into it directly.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void ExportWritesHeaderAndTextValuesWhenTheLimitIsReached()
        {
            var exportInx = new List<int>();
            var file = Export(NewDir(), exportInx);

            // BeforeWirte fires once per written row, and ExportInx counts those rows from 1.
            Assert.Equal(new[] { 1, 2, 3 }, exportInx);
            using (var book = new XLWorkbook(file.FullName))
            {
                // Header plus three rows fit the limit, so there is a single sheet.
                var sheet = Assert.Single(book.Worksheets);
                Assert.Equal("export_1", sheet.Name);
                Assert.Equal("name", sheet.Cell(1, 1).GetString());
                Assert.Equal("price", sheet.Cell(1, 2).GetString());
                // Row 4 is the third data row: row 1 is the header, taken from the dictionary keys
                // in insertion order (name, then price).
                Assert.Equal("item3", sheet.Cell(4, 1).GetString());
                Assert.Equal(XLDataType.Text, sheet.Cell(4, 2).DataType);
                Assert.Equal("1.50", sheet.Cell(4, 2).GetString());
                // No empty or extra row follows the last data row.
                Assert.Equal(4, sheet.LastRowUsed().RowNumber());
            }
        }

        [Fact]
        public void FinishWriteRightAfterAFlushKeepsTheLastRow()
        {
            // 10240 columns make a cache of 10 rows, which the header and nine rows fill.
            var file = Path.Combine(NewDir(), "full.xlsx");
            var exportor = new BfExcelExportor(file);
            for (var i = 1; i <= 9; i++)
            {
                var row = new Dictionary<string, object>();
                for (var c = 0; c < 10240; c++)
                {
                    // Only the first column holds a value; the null columns still count towards
                    // the column total.
                    row.Add("c" + c, c == 0 ? "item" + i : null);
                }
                exportor.WirteToWorksheet(row);
            }
            // The ninth row has just filled and flushed the cache, so FinishWrite starts with an
            // empty cache. The check below shows that the last row still reached the file before
            // the throw.
            Assert.Throws<ArgumentException>(() => exportor.FinishWrite());

            using (var book = new XLWorkbook(file))
            {
                // Row 10 is the ninth data row, under the header in row 1.
                Assert.Equal("item9", book.Worksheet(1).Cell(10, 1).GetString());
            }
        }

        [Fact]
        public void ReadKeepsTheRowsOfASheetWithBlankHeaders()
        {
            var file = Path.Combine(NewDir(), "blank.xlsx");
            // The folder is made first because this workbook is saved into it directly rather than
            // through the export.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var book = new XLWorkbook())
            {
                var sheet = book.Worksheets.Add("data");
                // Only A1 has a header, B is empty, and C2 holds a value under a blank header.
                sheet.Cell(1, 1).Value = "name";
                sheet.Cell(2, 1).Value = "a";
                sheet.Cell(2, 3).Value = "c";
                book.SaveAs(file);
            }
            var helper = BfExcelUtils.GetExcelHelper(new FileInfo(file));
            var read = new List<string>();
            helper.OnReadRow += (sender, args) => read.Add((string)args.RowData["name"]);

            Assert.Throws<ArgumentException>(() => helper.Open());
            // The row is still handed on despite the blank headers, with "name" mapped to "a".
            Assert.Equal(new[] { "a" }, read);
        }

        [Fact]
        public void ReadHandsOnRowsAndKeepsTheRowsWhoseHandlerFails()
        {
            var helper = BfExcelUtils.GetExcelHelper(Export(NewDir(), new List<int>()));
            var read = new List<string>();
            var sheets = new List<string>();
            // For the exported file this gives "3x2": three data rows under the header and two
            // columns.
            helper.OnOpenSheet += (sender, args) => sheets.Add(args.SheetName + ":" + args.RowCnt + "x" + args.ColCnt);
            helper.OnReadRow += (sender, args) =>
            {
                // Index counts data rows from 1, so 2 is the row that holds item2.
                if (args.Index == 2)
                {
                    throw new InvalidOperationException("bad row");
                }
                read.Add(args.Index + "=" + args.RowData["name"] + "/" + args.RowData["price"]);
            };

            Assert.Throws<ArgumentException>(() => helper.Open());

            Assert.Equal(new[] { "export_1:3x2" }, sheets);
            // The failure in row 2 does not stop the read; rows 1 and 3 still arrive.
            Assert.Equal(new[] { "1=item1/1.50", "3=item3/1.50" }, read);
            Assert.Equal(2, helper.SuccessDataCnt);
            Assert.Equal(1, helper.ErrorDataCnt);
            // The failed row is kept as its dictionary plus an "errorMsg" entry that holds the
            // handler's message.
            var error = (Dictionary<string, object>)Assert.Single(helper.ErrorData);
            Assert.Equal("item2", error["name"]);
            Assert.Equal("bad row", error["errorMsg"]);
        }

        [Fact]
        public void ReadOfAMissingFileThrows()
        {
            // GetExcelHelper checks the file itself and throws before any Open.
            Assert.Throws<BfException>(() => BfExcelUtils.GetExcelHelper(new FileInfo(Path.Combine(NewDir(), "none.xlsx"))));
        }
    }
}
