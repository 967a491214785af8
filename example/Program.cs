/*
 * Fills a three-row table, shows it in a grid that fills a window, and wires two buttons to export
 * either the table or the grid through ExcelHelper; Application.Run blocks until the window
 * closes.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace torrorel.Example
{
    static class Program
    {
        /// <summary>
        /// Windows Forms and the dialogs the exports open need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            var table = new DataTable();
            table.Columns.Add("编号");
            table.Columns.Add("名称");
            table.Columns.Add("数量", typeof(int));
            table.Rows.Add("001", "螺丝", 120);
            table.Rows.Add("002", "螺母", 75);
            table.Rows.Add("003", "垫圈", 9);

            var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, DataSource = table };
            var exportTable = new Button { Text = "导出表格", Dock = DockStyle.Bottom };
            var exportGrid = new Button { Text = "导出网格", Dock = DockStyle.Bottom };
            exportTable.Click += (s, e) => ExcelHelper.ExportToExcel(table);
            exportGrid.Click += (s, e) => ExcelHelper.ToExcel2(grid);

            var form = new Form { Text = "ExcelHelper 示例", Width = 480, Height = 320 };
            // Added first, the grid is laid out after the two bottom-docked buttons and fills the
            // space they leave.
            form.Controls.Add(grid);
            form.Controls.Add(exportTable);
            form.Controls.Add(exportGrid);
            Application.Run(form);
        }
    }
}
