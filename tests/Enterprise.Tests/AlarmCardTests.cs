/*
 * Tests the Excel loader behind ExcelUtility from start to finish, in a fresh temp folder per
 * test. Each test writes "Load Excel.ini" into the shared temp folder, runs the form on its own UI
 * thread through Forms.Run and then checks four things: the run log, the exact lines of "Load
 * Excel - Out.ini", the error log and the cells of the filled workbooks. CardData supplies two
 * dBASE tables and two workbooks whose "Map" sheet pairs a table and field with a target cell. The
 * last test reuses the same workbook for the Submittal PDF converter.
 */
extern alias alarm;
extern alias submittal;
using System;
using System.IO;
using ClosedXML.Excel;
using Xunit;
using ConvertExcelToPDF = submittal::Submittal_Document.App_Code.ConvertExcelToPDF;
using ExcelUtility = alarm::AlarmCard.ExcelUtility;

namespace Enterprise.Tests
{
    public class AlarmCardTests
    {
        static readonly string Temp = Path.GetTempPath();

        [Fact]
        public void WithoutSettingsFileLogsAndWritesNoResult()
        {
            // The error log's name is read only after the form has run, because the form sets it
            // during the run.
            Forms.RunWithoutSettings(() => new ExcelUtility(), "Load Excel.ini", "Load Excel - Out.ini", () => alarm::WordUtility.ExceptionDAL.Errorfilename);
        }

        /// <summary>
        /// A data folder with two dBASE tables, card.xlsx, whose second sheet maps them to cells,
        /// and card.xls, which maps them to B2, B3 and B9.
        /// </summary>
        static string CardData()
        {
            string folder = Data.Folder();
            // CALC holds the text "=2*3"; FillsTheWorkbookFromDbaseTables expects B4 to end up
            // holding the formula 2*3 rather than that text.
            Data.Dbf(Path.Combine(folder, "SITE.dbf"), new[] { "NAME:C:20", "CALC:C:20" }, new object[] { "Main Plant", "=2*3" });
            // The first record is written as spaces, which the dBASE reader returns as DBNull. The
            // second record holds 7, and the test expects B3 to end up as 7.0.
            Data.Dbf(Path.Combine(folder, "ZONES.dbf"), new[] { "ZONE:N:4" }, new object[] { null }, new object[] { 7 });
            using (XLWorkbook book = new XLWorkbook())
            {
                book.AddWorksheet("Card").Cell("A2").Value = "Name";
                IXLWorksheet map = book.AddWorksheet("Map");
                // The header row comes first, then one mapping per row. SITE.NAME is listed twice,
                // so one field has to fill both B2 and B9.
                map.Cell("A1").InsertData(new[] { new[] { "Table", "Field", "Cell" }, new[] { "SITE", "NAME", "B2" }, new[] { "ZONES", "ZONE", "B3" },
                    new[] { "SITE", "CALC", "B4" }, new[] { "SITE", "NAME", "B9" } });
                book.SaveAs(Path.Combine(folder, "card.xlsx"));
            }
            // card.xls is a checked-in file under the solution folder, which Data.Root finds by
            // walking upwards. Only its "Map" rows for B2, B3 and B9 are used.
            File.Copy(Path.Combine(Data.Root, "tests", "Enterprise.Tests", "data", "card.xls"), Path.Combine(folder, "card.xls"));
            return folder;
        }

        [Fact]
        public void FillsTheWorkbookFromDbaseTables()
        {
            string folder = CardData();
            // ExcelFileName appears twice; IniFile keeps repeated keys in file order, so both
            // workbooks are loaded in one run.
            File.WriteAllLines(Temp + "Load Excel.ini", new[] { "[Load Excel]", "ErrorLogLocation=" + folder, "Datalocation=" + folder, "Project=PRJ-77",
                "ExcelFileName=card.xlsx", "ExcelFileName=card.xls" });

            // The stop condition never holds, so Run returns only when the form closes itself or
            // after its 120-second limit.
            var run = Forms.Run(() => new ExcelUtility(), text => false);

            Assert.True(run.Closed);
            // Assert.Equal on arrays, so the result file must have exactly these lines in this
            // order.
            IniLines("Load Excel - Out.ini", "[Excel Load]", "Error=N", "[Excel]", "ERRORLOG=" + alarm::WordUtility.ExceptionDAL.Errorfilename);
            using (XLWorkbook book = new XLWorkbook(Path.Combine(folder, "card.xlsx")))
            {
                IXLWorksheet card = book.Worksheet(1);
                Assert.Equal("Main Plant", card.Cell("B2").Value);
                Assert.Equal(7.0, card.Cell("B3").Value);
                Assert.Equal("2*3", card.Cell("B4").FormulaA1);
                Assert.Equal("Main Plant", card.Cell("B9").Value);
            }
            // Saved in Open XML format under its own name.
            using (XLWorkbook book = new XLWorkbook(File.OpenRead(Path.Combine(folder, "card.xls"))))
            {
                IXLWorksheet card = book.Worksheet(1);
                Assert.Equal("Main Plant", card.Cell("B2").Value);
                Assert.Equal(7.0, card.Cell("B3").Value);
                Assert.Equal("Main Plant", card.Cell("B9").Value);
            }
        }

        [Fact]
        public void MissingOrWrongWorkbooksAreErrors()
        {
            string folder = CardData();
            File.WriteAllLines(Temp + "Load Excel.ini", new[] { "[Load Excel]", "ErrorLogLocation=" + folder, "Datalocation=" + folder,
                "ExcelFileName=gone.xlsx", "ExcelFileName=list.csv" });

            // On errors the form stays open, so polling stops once the log reports writing the
            // result file.
            var run = Forms.Run(() => new ExcelUtility(), text => text.Contains("Writing Load Excel - Out.ini"));

            Assert.False(run.Closed);
            // The file name runs straight into the message with no space between them, and the
            // message ends with the data folder.
            Assert.Contains("gone.xlsxExcel File Not Found in Given Path " + folder, run.Log);
            Assert.Contains("Please choose .xls or .xlsx file only.", run.Log);
            string log = File.ReadAllText(Path.Combine(folder, alarm::WordUtility.ExceptionDAL.Errorfilename));
            Assert.Contains("gone.xlsxExcel File Not Found", log);
            Assert.Contains("Please choose .xls or .xlsx file only.", log);
            Assert.Contains("Error=Y", File.ReadAllText(Temp + "Load Excel - Out.ini"));
        }

        [Fact]
        public void ConvertExcelToPdfKeepsTheCellsText()
        {
            string folder = CardData();
            // ConvertToPdf returns the path of the PDF it wrote, which pdftotext then reads.
            string pdf = ConvertExcelToPDF.ConvertToPdf(Path.Combine(folder, "card.xlsx"), Path.Combine(folder, "card.pdf"));

            Assert.Contains("Name", Data.PdfText(pdf));
        }

        static void IniLines(string name, params string[] lines)
        {
            // Temp ends with a path separator, so plain concatenation gives the full path of the
            // file.
            Assert.Equal(lines, File.ReadAllLines(Temp + name));
        }
    }
}
