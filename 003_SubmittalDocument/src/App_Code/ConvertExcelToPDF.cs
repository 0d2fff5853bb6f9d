using Excel = Microsoft.Office.Interop.Excel;

namespace Submittal_Document.App_Code
{
    public static class ConvertExcelToPDF
    {
        /// <summary>
        /// Opens the workbook at source in Excel and exports it as a PDF at target.
        /// </summary>
        public static string ConvertToPdf(string source, string target)
        {
            Excel.Application excelApp = new Excel.Application();
            excelApp.DisplayAlerts = false;
            Excel.Workbook workbook = excelApp.Workbooks.Open(source);
            workbook.ExportAsFixedFormat(Excel.XlFixedFormatType.xlTypePDF, target);
            workbook.Close(false);
            excelApp.Quit();
            return target;
        }
    }
}
