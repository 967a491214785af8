/*
 * Exports go to a fresh temp folder per test and are read back with NPOI to compare row text,
 * fonts and cell types. Jobs that show a save dialog or message boxes run under Answering, where a
 * timer types the file name, dismisses each box and records its caption. xUnit makes a new
 * instance for each test, so dir and captions start empty, and Dispose deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

// The jobs open dialogs and message boxes, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torrorel.Tests
{
    public class ExcelHelperTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test keeps the empty-folder check in
        /// ExportToExcelIgnoresANameWithoutXls from seeing other tests' files.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly List<string> captions = new List<string>();

        public void Dispose()
        {
            // Recursive, so the exported files go with the folder.
            Directory.Delete(dir, true);
        }

        static DataTable Table()
        {
            var table = new DataTable();
            table.Columns.Add("名称");
            table.Columns.Add("数量", typeof(int));
            table.Rows.Add("螺丝", 120);
            table.Rows.Add("螺母", 75);
            return table;
        }

        /// <summary>
        /// The middle column is hidden, and codes are zero-padded, so "001" shows whether an export
        /// keeps it as text or turns it into the number 1.
        /// </summary>
        static DataGridView Grid(int rows)
        {
            var grid = new DataGridView { AllowUserToAddRows = false };
            grid.Columns.Add("code", "编号");
            grid.Columns.Add("secret", "内部");
            grid.Columns.Add("name", "名称");
            grid.Columns["secret"].Visible = false;
            for (int i = 1; i <= rows; i++)
                grid.Rows.Add(i.ToString("000"), "x" + i, "物品" + i);
            return grid;
        }

        // Runs a job while a timer answers its dialogs as a user would: the save dialog with
        // fileName, each message box with Cancel, or OK where it has no Cancel.
        void Answering(string fileName, Action job)
        {
            // The timer ticks on the UI thread's message loop, which keeps running inside a modal
            // dialog, so the handler can reach the dialog the job is blocked on.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The list is copied first because each click closes a form and changes OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    // A box whose text holds "*" is skipped, which leaves the file name box.
                    var name = form.Controls.OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && !c.Text.Contains("*"));
                    var buttons = form.Controls.OfType<Button>().ToList();
                    if (name != null)
                    {
                        name.Text = fileName;
                        ((Button)form.AcceptButton).PerformClick();
                        // The save dialog is not a message box, so its caption is not recorded.
                        continue;
                    }
                    captions.Add(form.Text);
                    (buttons.FirstOrDefault(b => b.Text == "Cancel") ?? buttons.First(b => b.Text == "OK")).PerformClick();
                }
            };
            // Started before the job, since the job does not return until its dialogs close;
            // finally stops the timer even when the job throws.
            timer.Start();
            try { job(); }
            finally { timer.Dispose(); }
        }

        static ISheet Read(string path)
        {
            // The workbook is read in full when it is built, so the sheet can still be read after
            // the stream is closed.
            using (var file = File.OpenRead(path))
                return new HSSFWorkbook(file).GetSheetAt(0);
        }

        static string Row(ISheet sheet, int index)
        {
            // A cell that is present but empty shows as nothing between commas, as in "2,,物品2".
            return string.Join(",", sheet.GetRow(index).Cells.Select(c => c.ToString()));
        }

        [Fact]
        public void ExportTableWritesBoldArialHeaderAndRows()
        {
            string path = Path.Combine(dir, "table.xls");
            ExcelHelper.Export(Table(), path);

            ISheet sheet = Read(path);
            IFont header = sheet.GetRow(0).GetCell(0).CellStyle.GetFont(sheet.Workbook);
            Assert.True(header.IsBold);
            Assert.Equal("Arial", header.FontName);
            Assert.Equal(10, header.FontHeightInPoints);
            Assert.False(sheet.GetRow(1).GetCell(0).CellStyle.GetFont(sheet.Workbook).IsBold);
            Assert.Equal(new[] { "名称,数量", "螺丝,120", "螺母,75" }, Enumerable.Range(0, 3).Select(r => Row(sheet, r)));
            // A last row index of 2 means the header plus the two data rows and nothing after
            // them.
            Assert.Equal(2, sheet.LastRowNum);
        }

        [Fact]
        public void ExportRejectsNullTable()
        {
            string path = Path.Combine(dir, "null.xls");
            // A null table fails with this message before any file is made.
            Exception error = Assert.Throws<Exception>(() => ExcelHelper.Export((DataTable)null, path));
            Assert.Equal("数据表中无数据", error.Message);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void ExportToExcelSavesThePickedFileAndOffersToOpenIt()
        {
            string path = Path.Combine(dir, "picked.xls");
            Answering(path, () => ExcelHelper.ExportToExcel(Table()));

            Assert.Equal("螺母,75", Row(Read(path), 2));
            // The timer answers the one message box with Cancel, so the file is not opened.
            Assert.Equal(new[] { "提示" }, captions);
        }

        [Fact]
        public void ExportToExcelIgnoresANameWithoutXls()
        {
            // A name ending in .txt gives no file and no message box.
            Answering(Path.Combine(dir, "table.txt"), () => ExcelHelper.ExportToExcel(Table()));

            Assert.Empty(Directory.GetFiles(dir));
            Assert.Empty(captions);
        }

        [Fact]
        public void ExportGridWritesHeaderTextAndHiddenColumns()
        {
            string path = Path.Combine(dir, "grid.xls");
            DataGridView grid = Grid(2);
            grid.Rows[1].Cells["secret"].Value = null;
            grid.AllowUserToAddRows = true;
            // Export keeps the hidden column and turns "001" into 1, while the new-row placeholder
            // adds no row.
            ExcelHelper.Export(grid, path);

            ISheet sheet = Read(path);
            Assert.Equal(new[] { "编号,内部,名称", "1,x1,物品1", "2,,物品2" }, Enumerable.Range(0, 3).Select(r => Row(sheet, r)));
        }

        [Fact]
        public void ToExcel2DropsHiddenColumnsAndKeepsValuesAsText()
        {
            string path = Path.Combine(dir, "grid2.xls");
            DataGridView grid = Grid(2);
            grid.Rows[1].Cells["name"].Value = null;
            grid.AllowUserToAddRows = true;
            Answering(path, () => ExcelHelper.ToExcel2(grid));

            ISheet sheet = Read(path);
            // ToExcel2 removes the hidden column from the grid itself, leaving two of the three.
            Assert.Equal(2, grid.Columns.Count);
            Assert.Equal("Sheet", sheet.SheetName);
            Assert.Equal(new[] { "编号,名称", "001,物品1", "002," }, Enumerable.Range(0, 3).Select(r => Row(sheet, r)));
            // "001" stays a string cell, and the null name leaves an empty cell after "002,".
            Assert.Equal(CellType.String, sheet.GetRow(1).GetCell(0).CellType);
            Assert.Equal(new[] { "导出完成" }, captions);
        }

        [Fact]
        public void ToExcel2PutsTheCultureBackWhenSavingFails()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("zh-CN");
            // The missing folder makes the save throw, which passes through Answering; the culture
            // set before the call must be back afterwards.
            Assert.Throws<DirectoryNotFoundException>(() => Answering(Path.Combine(dir, "missing", "grid.xls"), () => ExcelHelper.ToExcel2(Grid(1))));
            Assert.Equal("zh-CN", System.Threading.Thread.CurrentThread.CurrentCulture.Name);
        }

        [Fact]
        public void ToExcel2WritesEveryRowOfManyBatchesOnce()
        {
            string path = Path.Combine(dir, "big.xls");
            Answering(path, () => ExcelHelper.ToExcel2(Grid(1500)));

            ISheet sheet = Read(path);
            // A last row index of 1500 is the header plus 1500 rows, and the loop checks each one,
            // so a row written twice or skipped shows up.
            Assert.Equal(1500, sheet.LastRowNum);
            for (int r = 1; r <= 1500; r++)
                Assert.Equal(r.ToString("000") + ",物品" + r, Row(sheet, r));
        }
    }
}
