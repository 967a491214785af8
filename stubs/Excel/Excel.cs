// Stand-in for Excel's automation interface (Microsoft.Office.Interop.Excel) on machines without
// Excel or COM. It holds only the members that ExcelHelper calls; NPOI keeps the workbook and
// writes it as an .xls file.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
        public bool DisplayAlerts { get; set; }
        public bool Visible { get; set; }

        /// <summary>All cells of the active sheet of the active workbook.</summary>
        public Range Cells { get { return Workbooks.Active.Active.Cells; } }

        public Range get_Range(object Cell1, object Cell2)
        {
            return Workbooks.Active.Active.get_Range(Cell1, Cell2);
        }

        public void Quit()
        {
            Workbooks.Close();
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Workbooks
    {
        internal Workbook Active { get; private set; }

        /// <summary>A new workbook with one sheet "Sheet1", made the active one.</summary>
        public Workbook Add(object Template)
        {
            return Active = new Workbook();
        }

        public void Close()
        {
            Active = null;
        }
    }

    public class Workbook
    {
        internal readonly HSSFWorkbook Book = new HSSFWorkbook();
        readonly Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();
        internal Worksheet Active { get; private set; }
        public Sheets Worksheets { get; }

        public Workbook()
        {
            Worksheets = new Sheets(this);
            Book.CreateSheet("Sheet1");
            Activate(0);
        }

        internal Worksheet Activate(int index)
        {
            Book.SetActiveSheet(index);
            Book.SetSelectedTab(index);
            return Active = new Worksheet(this, Book.GetSheetAt(index));
        }

        /// <summary>One shared cell style a font, since an .xls holds at most 4,000 styles.</summary>
        internal ICellStyle Style(bool bold, string name, double size)
        {
            string key = bold + "|" + name + "|" + size;
            ICellStyle style;
            if (!styles.TryGetValue(key, out style))
            {
                IFont font = Book.CreateFont();
                font.IsBold = bold;
                font.FontName = name;
                font.FontHeightInPoints = size;
                style = Book.CreateCellStyle();
                style.SetFont(font);
                styles[key] = style;
            }
            return style;
        }

        public void SaveCopyAs(object Filename)
        {
            using (FileStream file = File.Create((string)Filename))
            {
                Book.Write(file);
            }
        }
    }

    public class Sheets
    {
        readonly Workbook book;

        internal Sheets(Workbook book)
        {
            this.book = book;
        }

        /// <summary>Inserts a new sheet before the active one and makes it active.</summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            int index = book.Book.ActiveSheetIndex;
            ISheet sheet = book.Book.CreateSheet("Sheet" + (book.Book.NumberOfSheets + 1));
            book.Book.SetSheetOrder(sheet.SheetName, index);
            return book.Activate(index);
        }
    }

    public class Worksheet
    {
        internal readonly Workbook Book;
        internal readonly ISheet Sheet;

        internal Worksheet(Workbook book, ISheet sheet)
        {
            Book = book;
            Sheet = sheet;
        }

        public string Name
        {
            set { Book.Book.SetSheetName(Book.Book.GetSheetIndex(Sheet), value); }
        }

        public Range Cells
        {
            get { return new Range(this, 1, 1, SpreadsheetVersion.EXCEL97.MaxRows, SpreadsheetVersion.EXCEL97.MaxColumns); }
        }

        /// <summary>The rectangle from Cell1 (a Range or an address such as "A2") to Cell2 (a Range, or Missing for one cell).</summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            Range first = Cell1 as Range;
            if (first == null)
            {
                CellReference at = new CellReference((string)Cell1);
                first = new Range(this, at.Row + 1, at.Col + 1, at.Row + 1, at.Col + 1);
            }
            Range last = Cell2 as Range ?? first;
            return new Range(this, Math.Min(first.Top, last.Top), Math.Min(first.Left, last.Left),
                Math.Max(first.Bottom, last.Bottom), Math.Max(first.Right, last.Right));
        }

        internal ICell Cell(int row, int column)
        {
            IRow line = Sheet.GetRow(row - 1) ?? Sheet.CreateRow(row - 1);
            return line.GetCell(column - 1) ?? line.CreateCell(column - 1);
        }

        /// <summary>A leading apostrophe keeps the rest as text; other text that reads as a number becomes one.</summary>
        internal void Put(int row, int column, object value)
        {
            ICell cell = Cell(row, column);
            string text = Convert.ToString(value);
            double number;
            if (text.StartsWith("'"))
                cell.SetCellValue(text.Substring(1));
            else if (double.TryParse(text, out number))
                cell.SetCellValue(number);
            else
                cell.SetCellValue(text);
        }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, object AccessMode, object ConflictResolution,
            object AddToMru, object TextCodepage)
        {
            Book.SaveCopyAs(Filename);
        }
    }

    public class Range
    {
        readonly Worksheet sheet;
        internal readonly int Top, Left, Bottom, Right;

        internal Range(Worksheet sheet, int top, int left, int bottom, int right)
        {
            this.sheet = sheet;
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        /// <summary>1-based from the top-left cell: get gives that cell's Range, set stores a value in it.</summary>
        public object this[int row, int column]
        {
            get { return new Range(sheet, Top + row - 1, Left + column - 1, Top + row - 1, Left + column - 1); }
            set { sheet.Put(Top + row - 1, Left + column - 1, value); }
        }

        public Font Font { get { return new Font(this); } }

        public Range EntireColumn
        {
            get { return new Range(sheet, 1, Left, SpreadsheetVersion.EXCEL97.MaxRows, Right); }
        }

        /// <summary>Fills the range from the array's top-left corner, as far as both reach.</summary>
        public object Value2
        {
            set
            {
                object[,] data = (object[,])value;
                for (int i = 0; i < Math.Min(Bottom - Top + 1, data.GetLength(0)); i++)
                    for (int j = 0; j < Math.Min(Right - Left + 1, data.GetLength(1)); j++)
                        sheet.Put(Top + i, Left + j, data[i, j]);
            }
        }

        /// <summary>Sets each used column's width to fit its longest text.</summary>
        public void AutoFit()
        {
            int used = 0;
            for (int r = sheet.Sheet.FirstRowNum; r <= sheet.Sheet.LastRowNum; r++)
            {
                IRow line = sheet.Sheet.GetRow(r);
                if (line != null) used = Math.Max(used, line.LastCellNum);
            }
            for (int c = Left; c <= Math.Min(Right, used); c++)
                sheet.Sheet.AutoSizeColumn(c - 1);
        }

        /// <summary>Gives every cell of the range the font with the given parts changed.</summary>
        internal void SetFont(bool? bold, string name, double? size)
        {
            for (int r = Top; r <= Bottom; r++)
                for (int c = Left; c <= Right; c++)
                {
                    ICell cell = sheet.Cell(r, c);
                    IFont font = cell.CellStyle.GetFont(sheet.Book.Book);
                    cell.CellStyle = sheet.Book.Style(bold ?? font.IsBold, name ?? font.FontName, size ?? font.FontHeightInPoints);
                }
        }
    }

    public class Font
    {
        readonly Range range;

        internal Font(Range range)
        {
            this.range = range;
        }

        public object Bold { set { range.SetFont(Convert.ToBoolean(value), null, null); } }
        public object Name { set { range.SetFont(null, Convert.ToString(value), null); } }
        public object Size { set { range.SetFont(null, null, Convert.ToDouble(value)); } }
    }
}
