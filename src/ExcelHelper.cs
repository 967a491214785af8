/*
 * Writes tabular data from a DataTable or a DataGridView into a new Excel workbook through COM
 * interop and saves it to a file. Each export path starts its own Excel instance, writes a bold
 * header row followed by one row per record, saves, and quits Excel in a finally block.
 * ExportToExcel asks the user for an .xls path, calls the DataTable Export, then offers to open
 * the result. ToExcel2 runs on its own: it drops hidden grid columns, then writes rows in batches
 * of array assignments with the thread culture switched to en-US.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;

namespace torrorel
{
    public class ExcelHelper
    {
        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="dt">要导出的数据源</param>
        /// <param name="filePath">保存路径,包括文件名</param>
        public static void Export(System.Data.DataTable dt, string filePath)
        {
            // A null table is rejected, but a table with columns and no rows still produces a file
            // holding only the header row.
            if (dt == null)
            {
                throw new Exception("数据表中无数据");
            }
            // Excel cells are 1-based, so the header goes in row 1 and data starts at row 2.
            int rowIndex = 1;
            int colIndex = 1;
            int colCount = dt.Columns.Count;
            int rowCount = dt.Rows.Count;
            // A new Excel instance is started on every call, and the finally block quits it
            // whether or not writing succeeds.
            Excel.Application excelApp = new Excel.ApplicationClass();
            Excel.Workbook excelBook = excelApp.Workbooks.Add(true);


            try
            {
                for (int i = 0; i < colCount; i++)
                {
                    //创建Excel列名
                    excelApp.Cells[rowIndex, colIndex] = dt.Columns[i].ColumnName;
                    colIndex++;
                }
                //给Excel第1行加粗
                excelApp.get_Range(excelApp.Cells[rowIndex, 1], excelApp.Cells[rowIndex, colCount]).Font.Bold = true;
                //设置字体
                excelApp.get_Range(excelApp.Cells[rowIndex, 1], excelApp.Cells[rowCount + 1, colCount]).Font.Name = "Arial";
                excelApp.get_Range(excelApp.Cells[rowIndex, 1], excelApp.Cells[rowCount + 1, colCount]).Font.Size = "10";
                rowIndex++;


                // Each value is written with its own COM call, so time grows with rows × columns;
                // DBNull values become empty strings through ToString.
                for (int i = 0; i < rowCount; i++)
                {
                    colIndex = 1;
                    for (int j = 0; j < colCount; j++)
                    {
                        //创建Excel列值
                        excelApp.Cells[rowIndex, colIndex] = dt.Rows[i][j].ToString();
                        colIndex++;
                    }
                    rowIndex++;
                }
                excelApp.Cells.EntireColumn.AutoFit();
                // SaveCopyAs leaves the workbook marked unsaved, so alerts are turned off before
                // Close to keep Excel from prompting in the hidden instance.
                excelApp.DisplayAlerts = false;
                excelBook.SaveCopyAs(filePath);
                excelApp.Workbooks.Close();
            }
            catch
            {
                throw;
            }
            finally
            {
                excelApp.Quit();
                // Collecting after Quit lets the dropped COM wrappers be finalized, which releases
                // their references to the Excel process.
                System.GC.Collect();

            }


        }
        /// <summary>
        /// 选择保存路径并导出Excel文件
        /// </summary>
        /// <param name="dt">要导出Excel的DataTable</param>
        public static void ExportToExcel(System.Data.DataTable dt)
        {

            //创建一个Excel文件
            SaveFileDialog file = new SaveFileDialog();
            file.Filter = "EXCEL文件 (*.xls)|*.xls|所有文件(*.*)|*.*";
            file.ShowDialog();
            string filePath = file.FileName;

            // Only a name ending in ".xls" (any case) is exported, and a cancelled dialog gives an
            // empty name; both fall through silently. A name with no dot is compared whole,
            // because LastIndexOf returns -1.
            if (filePath == "" || filePath.Substring(filePath.LastIndexOf('.') + 1).ToLower() != "xls")
            {
            }
            else
            {
                //调用导出文件的方法
                try
                {
                    Export(dt, filePath);

                    // The prompt appears only after Export returned without an exception, so the
                    // file exists at this point.
                    if (MessageBox.Show("导出成功！是否现在打开", "提示", MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {

                        // Starting the file name as a process opens it with the program the shell
                        // associates with .xls.
                        System.Diagnostics.Process process = new System.Diagnostics.Process();
                        process.StartInfo.FileName = file.FileName;
                        process.Start();
                    }
                }
                catch (Exception ex)
                {

                    // Every export failure ends as a message box here, so the caller never sees an
                    // exception.
                    MessageBox.Show(ex.Message);
                    return;
                }

            }
        }

        /// <summary>
        /// Same flow as the DataTable overload, but headers come from HeaderText and hidden columns
        /// are included. Convert.ToString turns a null cell Value into an empty string.
        /// </summary>
        public static void Export(DataGridView dgv, string filePath)
        {
            if (dgv == null)
            {
                throw new Exception("数据表中无数据");
            }
            int rowIndex = 1;
            int colIndex = 1;
            int colCount = dgv.Columns.Count;
            int rowCount = dgv.Rows.Count;
            Excel.Application excelApp = new Excel.ApplicationClass();
            Excel.Workbook excelBook = excelApp.Workbooks.Add(true);


            try
            {
                for (int i = 0; i < colCount; i++)
                {
                    //创建Excel列名
                    excelApp.Cells[rowIndex, colIndex] = dgv.Columns[i].HeaderText;
                    colIndex++;
                }
                //给Excel第1行加粗
                excelApp.get_Range(excelApp.Cells[rowIndex, 1], excelApp.Cells[rowIndex, colCount]).Font.Bold = true;
                //设置字体
                excelApp.get_Range(excelApp.Cells[rowIndex, 1], excelApp.Cells[rowCount + 1, colCount]).Font.Name = "Arial";
                excelApp.get_Range(excelApp.Cells[rowIndex, 1], excelApp.Cells[rowCount + 1, colCount]).Font.Size = "10";
                rowIndex++;


                for (int i = 0; i < rowCount; i++)
                {
                    colIndex = 1;
                    for (int j = 0; j < colCount; j++)
                    {
                        //创建Excel列值
                        excelApp.Cells[rowIndex, colIndex] = Convert.ToString(dgv.Rows[i].Cells[j].Value);
                        colIndex++;
                    }
                    rowIndex++;
                }
                excelApp.Cells.EntireColumn.AutoFit();
                excelApp.DisplayAlerts = false;
                excelBook.SaveCopyAs(filePath);
                excelApp.Workbooks.Close();
            }
            catch
            {
                throw;
            }
            finally
            {
                excelApp.Quit();
                System.GC.Collect();

            }


        }

        public static void ToExcel2(System.Windows.Forms.DataGridView dgv)
        {
            
             for (int j = 0; j < dgv.Columns.Count; j++)
            {
                // Hidden columns are removed from the grid itself, not just skipped, so the
                // caller's grid loses them for good.
                if (!dgv.Columns[j].Visible)
                {
                    dgv.Columns.Remove(dgv.Columns[j].Name);
                    // Removal shifts later columns down one index; stepping j back rechecks the
                    // column that moved into slot j. With columns A (hidden) and B, A is removed,
                    // B moves to index 0, and j returns to 0.
                    j--;
                }
            }
            SaveFileDialog fileDialog;
            fileDialog = new SaveFileDialog();
            fileDialog.Filter = "Execl files (*.xls)|*.xls";
            fileDialog.FilterIndex = 0;
            fileDialog.RestoreDirectory = true;
            fileDialog.Title = "导出文件保存路径";
            // Nothing happens unless the user confirms the dialog.
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                string fileNameString = fileDialog.FileName;
                if (fileNameString.Length != 0)
                {
                    //调用Excel
                    System.Reflection.Missing miss = System.Reflection.Missing.Value;
                    //声明Excel类别
                    Microsoft.Office.Interop.Excel.Application excelApp;
                    Microsoft.Office.Interop.Excel.Workbook excelBook;
                    Microsoft.Office.Interop.Excel.Worksheet excelSheet;
                    Microsoft.Office.Interop.Excel.Range excelRange;
                    //宣告Excel
                    excelApp = new Microsoft.Office.Interop.Excel.ApplicationClass();
                    excelApp.Visible = false;
                    // No prompt may wait in the hidden instance, on SaveAs or on Quit.
                    excelApp.DisplayAlerts = false;
                    //解決轉入Excel後日期格式有誤的問題
                    System.Globalization.CultureInfo previousCI =
                     System.Threading.Thread.CurrentThread.CurrentCulture;
                    // en-US is set before the workbook is built so date text is read in that
                    // culture. It is put back after saving, or after an exception.
                    System.Threading.Thread.CurrentThread.CurrentCulture
                                = new System.Globalization.CultureInfo("en-US");
                    try
                    {
                        //建立活頁簿
                        excelBook = excelApp.Workbooks.Add(miss);
                        //增加工作表
                        excelSheet = (Microsoft.Office.Interop.Excel.Worksheet)excelBook.Worksheets.Add(miss, miss, miss, miss);
                        // Worksheets.Add with all arguments missing inserts a new sheet, and the
                        // header and data go into that sheet.
                        excelSheet.Name = "Sheet";
                        //增加工作表內容
                        for (int i = 0; i < dgv.ColumnCount; i++)
                        {
                            excelSheet.Cells[1, i + 1] = dgv.Columns[i].HeaderText;
                        }
                        // Assigned before the loop so excelRange holds a range to release even
                        // when the grid has no rows.
                        excelRange = excelSheet.get_Range("A2", miss);

                        //轉出Excel檔案採傳陣列方式，則會快許多
                        //宣告大小，從第二行開始，因為第一行為Header
                        //所以總行數要再加1
                        int totalCount = dgv.RowCount;
                        int rowRead = 0;
                        int batchRows = 0;
                        // Rows are copied in batches of up to 1000. For 2500 rows the batches are
                        // 1000, 1000 and 500, landing in sheet rows 2–1001, 1002–2001 and
                        // 2002–2501.
                        int page = 1000;
                        int colCounts = dgv.ColumnCount;
                        // The buffer is reused for every batch and written in one Value2 call per
                        // batch, far fewer COM calls than one per cell. Only the first batchRows
                        // rows match the target range size.
                        object[,] objData = new object[page, colCounts];
                        batchRows = page;
                        while (rowRead < totalCount)
                        {
                            // Only the last batch can be short, and batchRows then stays at that
                            // smaller size because the loop ends.
                            if (totalCount - rowRead < page)
                                batchRows = totalCount - rowRead;

                            for (int i = 0; i < batchRows; i++)
                            {
                                for (int j = 0; j < colCounts; j++)
                                {
                                    // The leading apostrophe makes Excel store each value as text, so
                                    // strings that look like numbers or dates keep their exact form. A
                                    // null cell Value, as in the new row, gives an empty cell.
                                    objData[i, j] = "'" + Convert.ToString(dgv[j, i + rowRead].Value);
                                }
                                // Pumping the message loop once per row keeps the form responsive
                                // during long exports.
                                System.Windows.Forms.Application.DoEvents();
                            }
                            //填充數組中的東西直到Excel檔案裏,A2是，從Excel的第2行開始
                            excelRange = excelSheet.get_Range(excelSheet.Cells[rowRead + 2, 1],
                                    excelSheet.Cells[rowRead + batchRows + 1, colCounts]);
                            excelRange.Value2 = objData;
                            // Advancing by batchRows, not page, makes the loop stop exactly at
                            // totalCount.
                            rowRead = rowRead + batchRows;
                        }

                        //存檔.xls
                        excelSheet.SaveAs(fileNameString,

                                         miss, miss, miss, miss, miss,
                                         Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,//預防錯誤
                                         miss, miss, miss);
                        //釋放記憶體
                        if (System.Runtime.InteropServices.Marshal.IsComObject(excelRange))
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(excelRange);
                        excelRange = null;
                        MessageBox.Show("数据已经成功导出到：" + fileDialog.FileName
                                      , "导出完成", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    finally
                    {
                        // Runs after success or failure, so the hidden Excel instance is quit and
                        // the thread culture restored even when a COM call throws.
                        excelApp.Quit();
                        System.Threading.Thread.CurrentThread.CurrentCulture = previousCI;
                        GC.Collect();//垃圾收集
                    }
                }
            }
        }

    }
}
