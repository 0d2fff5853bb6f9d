// Stand-in for Microsoft Excel and its interop assembly: there is no Office and no COM here. Only
// the members that the programs call, working on the file itself with ClosedXML (an .xls is read
// in through ExcelDataReader); PDF export goes through LibreOffice.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using ClosedXML.Excel;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat { xlOpenXMLWorkbook = 51 }
    public enum XlSaveAsAccessMode { xlNoChange = 1 }
    public enum XlSaveConflictResolution { xlLocalSessionChanges = 2 }
    public enum XlFixedFormatType { xlTypePDF = 0 }

    public class Application
    {
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; } = true;
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit() { }
    }

    public class Workbooks
    {
        /// <summary>
        /// A new workbook made from the file at Template.
        /// </summary>
        public Workbook Add(object Template)
        {
            return Open(Convert.ToString(Template));
        }

        public Workbook Open(string Filename)
        {
            if (!Path.GetExtension(Filename).Equals(".xls", StringComparison.OrdinalIgnoreCase))
                return new Workbook(new XLWorkbook(Filename));
            XLWorkbook book = new XLWorkbook();
            using (FileStream stream = File.Open(Filename, FileMode.Open, FileAccess.Read))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    IXLWorksheet sheet = book.AddWorksheet(reader.Name);
                    for (int row = 1; reader.Read(); row++)
                        for (int column = 0; column < reader.FieldCount; column++)
                            if (reader.GetValue(column) != null)
                                sheet.Cell(row, column + 1).Value = reader.GetValue(column);
                }
                while (reader.NextResult());
            }
            return new Workbook(book);
        }
    }

    public class Workbook
    {
        internal readonly XLWorkbook Book;

        internal Workbook(XLWorkbook book)
        {
            Book = book;
        }

        public Sheets Sheets => new Sheets(this);
        public Sheets Worksheets => Sheets;

        internal void Save(string filename)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Book.SaveAs(stream);
                File.WriteAllBytes(filename, stream.ToArray());
            }
        }

        public void ExportAsFixedFormat(XlFixedFormatType Type, object Filename)
        {
            LibreOffice.ConvertToPdf(".xlsx", Save, Convert.ToString(Filename));
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            Book.Dispose();
        }
    }

    public class Sheets
    {
        private readonly Workbook book;

        internal Sheets(Workbook book)
        {
            this.book = book;
        }

        /// <summary>
        /// The sheet at a position counted from 1.
        /// </summary>
        [IndexerName("Sheet")]
        public Worksheet this[object Index] => get_Item(Index);

        public Worksheet get_Item(object Index)
        {
            return new Worksheet(book, book.Book.Worksheet(Convert.ToInt32(Index)));
        }
    }

    public interface _Worksheet
    {
        string Name { get; }
        Range UsedRange { get; }
    }

    public class Worksheet : _Worksheet
    {
        private readonly Workbook book;
        private readonly IXLWorksheet sheet;

        internal Worksheet(Workbook book, IXLWorksheet sheet)
        {
            this.book = book;
            this.sheet = sheet;
        }

        public string Name => sheet.Name;
        public Range UsedRange => new Range(sheet.RangeUsed() ?? sheet.Range("A1"));

        /// <summary>
        /// Range[address, missing]: the cells at an A1 address.
        /// </summary>
        public SheetRanges Range => new SheetRanges(sheet);

        /// <summary>
        /// Saves the sheet's workbook at Filename, in Open XML whatever the name's extension.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, object AccessMode, object ConflictResolution, object AddToMru, object TextCodepage)
        {
            book.Save(Convert.ToString(Filename));
        }
    }

    public class SheetRanges
    {
        private readonly IXLWorksheet sheet;

        internal SheetRanges(IXLWorksheet sheet)
        {
            this.sheet = sheet;
        }

        public Range this[object Cell1, object Cell2] => new Range(sheet.Range(Convert.ToString(Cell1)));
    }

    public class Range
    {
        private readonly IXLRange range;

        internal Range(IXLRange range)
        {
            this.range = range;
        }

        /// <summary>
        /// Text that starts with "=" is a formula; anything else is a value.
        /// </summary>
        public object Formula
        {
            set
            {
                string text = value as string;
                if (text != null && text.StartsWith("="))
                    range.FormulaA1 = text.Substring(1);
                else
                    range.Value = value;
            }
        }
    }
}
