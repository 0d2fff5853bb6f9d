/*
 * Tests a utility that fills a Word template from dBase tables, driven by an ini file in the temp
 * folder. Each run test writes "load Word.ini" naming a data folder, a mapping workbook and a
 * template. It then runs the utility through the Forms helper and checks "load Word - out.ini",
 * the error log and the rewritten docx. QuoteData builds the fixture shared by the fill,
 * missing-workbook and PDF tests. Lines feeds validateTable directly to check its row layout. The
 * run tests all write the same temp ini names.
 */
extern alias submittal;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;
using ConvertWordToPDF = submittal::Submittal_Document.App_Code.ConvertWordToPDF;
using DataTable = System.Data.DataTable;

namespace Enterprise.Tests
{
    public class WordUtilityTests
    {
        /// <summary>
        /// GetTempPath ends with a directory separator, so plain concatenation such as Temp + "load
        /// Word.ini" forms a valid path.
        /// </summary>
        static readonly string Temp = Path.GetTempPath();

        [Fact]
        public void WithoutSettingsFileLogsAndWritesNoResult()
        {
            // The error log name is passed as a delegate, so it is read only when the helper calls
            // it.
            Forms.RunWithoutSettings(() => new WordUtility.WordUtility(), "load Word.ini", "load Word - out.ini", () => WordUtility.ExceptionDAL.Errorfilename);
        }

        static Paragraph Line(params string[] runs)
        {
            // Preserve keeps the spaces at the edges of runs such as "Quote for " and " today";
            // without it they could be trimmed and the joined paragraph would not match the
            // expected text.
            return new Paragraph(runs.Select(text => new Run(new Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })));
        }

        /// <summary>
        /// A data folder with a header table, a line-item table, quote.xlsx mapping them (one table
        /// name with a space after it) and the quote.docx template, with placeholders in its text,
        /// its header and one for the table.
        /// </summary>
        static string QuoteData()
        {
            string folder = Data.Folder();
            // The header table has one record supplying the NAME and CITY values that the map
            // binds to placeholders.
            Data.Dbf(Path.Combine(folder, "HEAD.dbf"), new[] { "NAME:C:20", "CITY:C:20" }, new object[] { "Acme Corp", "Springfield" });
            // The line items are a heading, a "+" row, a priced part, an S -1 / S 1 pair around a
            // hidden part, and a Y grand total; the expected table in the fill test omits the "+"
            // row and the hidden part.
            Data.Dbf(Path.Combine(folder, "LINES.dbf"), new[] { "MORE:C:1", "CQTY:N:6", "FDESC:C:30", "FDESC2:C:30", "CFUNIT:N:10:2", "CFEXTEND:N:10:2" },
                new object[] { "M", 0, "Main heading", "", 0, 0 }, new object[] { "P", 2, "", "+HEAD section", 0, 0 },
                new object[] { "P", 2, "", "Pump P-1", 10.5, 21 }, new object[] { "S", -1, "", "", 0, 0 }, new object[] { "P", 1, "", "hidden", 1, 1 },
                new object[] { "S", 1, "", "", 0, 0 }, new object[] { "Y", 0, "", "Grand Total", 0, 1236.5 });
            using (XLWorkbook book = new XLWorkbook())
            {
                book.AddWorksheet("Quote");
                // The first Map row is headings. "HEAD " carries a trailing space, and the mapping
                // must still resolve to HEAD. The Field value "table" maps the whole LINES table
                // to the <<TABLE>> paragraph.
                book.AddWorksheet("Map").Cell("A1").InsertData(new[] { new[] { "Table", "Field", "", "Placeholder" },
                    new[] { "HEAD ", "NAME", "", "<<NAME>>" }, new[] { "HEAD", "CITY", "", "<<CITY>>" }, new[] { "LINES", "table", "", "<<TABLE>>" } });
                book.SaveAs(Path.Combine(folder, "quote.xlsx"));
            }
            using (WordprocessingDocument document = WordprocessingDocument.Create(Path.Combine(folder, "quote.docx"), DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = document.AddMainDocumentPart();
                HeaderPart header = main.AddNewPart<HeaderPart>();
                header.Header = new Header(Line("City: <<CITY>>"));
                // "<<na" and "me>>" split the placeholder across two runs and lower-case it, yet
                // the fill test expects "Acme Corp" in its place.
                main.Document = new Document(new Body(Line("Quote for ", "<<na", "me>>", " today"), Line("<<TABLE>>"), Line("Thank you"),
                    new SectionProperties(new HeaderReference { Type = HeaderFooterValues.Default, Id = main.GetIdOfPart(header) })));
            }
            return folder;
        }

        [Fact]
        public void FillsTheTemplateFromDbaseTables()
        {
            string folder = QuoteData();
            File.WriteAllLines(Temp + "load Word.ini", new[] { "[load Word]", "ErrorLogLocation=" + folder, "Datalocation=" + folder,
                "ExcelFileName=quote.xlsx", "WordFileName=quote.docx" });

            // The predicate never matches, and after a clean run the test expects the form to have
            // closed.
            var run = Forms.Run(() => new WordUtility.WordUtility(), text => false);

            Assert.True(run.Closed);
            // The second line of the output ini carries the error flag.
            Assert.Equal("Error=N", File.ReadAllLines(Temp + "load Word - out.ini")[1]);
            using (WordprocessingDocument document = WordprocessingDocument.Open(Path.Combine(folder, "quote.docx"), false))
            {
                Body body = document.MainDocumentPart.Document.Body;
                // The <<TABLE>> paragraph is expected to be left empty, with the single table
                // placed in the body.
                Assert.Equal(new[] { "Quote for Acme Corp today", "", "Thank you" }, body.Elements<Paragraph>().Select(p => p.InnerText));
                Assert.Equal("City: Springfield", document.MainDocumentPart.HeaderParts.Single().Header.InnerText);
                Table table = body.Elements<Table>().Single();
                // For example, the priced part gives 2, 10.50 and 21.00, and the S 1 row shows
                // only its quantity. The grand total shows 1236.5 as 1,236.50.
                Assert.Equal(new[] { "Qty|Description - Part Number|Unit Sell|Unit Total", "|Main heading||", "2|Pump P-1|10.50|21.00", "1|||", "|Grand Total||1,236.50" },
                    table.Elements<TableRow>().Select(row => string.Join("|", row.Elements<TableCell>().Select(cell => cell.InnerText))));
            }
        }

        [Fact]
        public void AMissingWorkbookIsAnErrorAndTheOthersAreFilled()
        {
            string folder = QuoteData();
            // The ini lists two workbook/template pairs. The first pair does not exist, so the
            // test expects one error while the second pair is still filled.
            File.WriteAllLines(Temp + "load Word.ini", new[] { "[load Word]", "ErrorLogLocation=" + folder, "Datalocation=" + folder,
                "ExcelFileName=gone.xlsx", "WordFileName=gone.docx", "ExcelFileName=quote.xlsx", "WordFileName=quote.docx" });

            // When an error occurred, the form is expected to stay open, so the predicate matches
            // on the output-ini message instead.
            var run = Forms.Run(() => new WordUtility.WordUtility(), text => text.Contains("Writing Load Excel - Out.ini"));

            Assert.False(run.Closed);
            Assert.Equal("Error=Y", File.ReadAllLines(Temp + "load Word - out.ini")[1]);
            // The file name and the message are joined with no space between them.
            Assert.Contains("gone.xlsxExcel File Not Found in Given Path", File.ReadAllText(Path.Combine(folder, WordUtility.ExceptionDAL.Errorfilename)));
            using (WordprocessingDocument document = WordprocessingDocument.Open(Path.Combine(folder, "quote.docx"), false))
                Assert.Contains("Acme Corp", document.MainDocumentPart.Document.Body.InnerText);
        }

        [Fact]
        public void ConvertWordToPdfKeepsTheText()
        {
            string folder = QuoteData();
            // The conversion runs on the unfilled template, so the PDF keeps the placeholders,
            // with the split runs joined into "<<name>>".
            string pdf = ConvertWordToPDF.ConvertToPdf(Path.Combine(folder, "quote.docx"), Path.Combine(folder, "quote.pdf"),
                Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatPDF);

            string text = Data.PdfText(pdf);
            Assert.Contains("Quote for <<name>> today", text);
            Assert.Contains("City: <<CITY>>", text);
        }

        static DataTable Lines(params object[][] rows)
        {
            DataTable table = new DataTable();
            // Columns starting with C (CQTY, CFUNIT, CFEXTEND) are doubles, and the rest are
            // strings; integer values in the rows are converted on Add.
            foreach (string column in new[] { "MORE", "CQTY", "FDESC", "FDESC2", "CFUNIT", "CFEXTEND" })
                table.Columns.Add(column, column.StartsWith("C") ? typeof(double) : typeof(string));
            foreach (object[] row in rows)
                table.Rows.Add(row);
            return table;
        }

        [Fact]
        public void ValidateTableBuildsTheQuoteLayout()
        {
            // Invariant culture fixes the "," thousands separator and "." decimal point in the
            // expected strings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // The rows cover each MORE code and the hidden ranges: S -1 to S 1, and S -11 to S 11.
            // Each closing S row still shows its quantity, and the "+" rows are dropped.
            DataTable lines = Lines(
                new object[] { "M", 0, "Main text", "", 0, 0 },
                new object[] { "P", 2, "", "Part A", 10.125, 1234.5 },
                new object[] { "P", 0, "", "Part no qty", 5, 5 },
                new object[] { "S", -1, "", "hide start", 0, 0 },
                new object[] { "P", 1, "", "hidden part", 1, 1 },
                new object[] { "S", 1, "", "hide end", 0, 0 },
                new object[] { "S", -11, "", "", 0, 0 },
                new object[] { "A", 0, "", "hidden too", 0, 0 },
                new object[] { "S", 11, "", "", 0, 0 },
                new object[] { "S", 99, "", "marker", 0, 0 },
                new object[] { "Y", 0, "", "Grand Total", 0, 2.345 },
                new object[] { "y", 0, "", "Tax Rate", 0, 8.25 },
                new object[] { "C", 0, "", "Freight/Shipping", 0, 15 },
                new object[] { "A", 3, "", "Note line", 4, 5 },
                new object[] { "Q", 3, "", "Option", 7.5, 0 },
                new object[] { "", 0, "", "Other", 0, 12 },
                new object[] { "P", 1, "", "+HEADER", 1, 1 },
                new object[] { "P", 1, "", "+NOTE something", 1, 1 });

            // validateTable is called directly, with no ini file or form.
            DataTable quote = new WordUtility.WordUtility().validateTable(lines);

            Assert.Equal(new[] { "Qty", "Description - Part Number", "Unit Sell", "Unit Total" }, quote.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // A zero-quantity part loses its qty and prices. A 3, 3 is dropped, Q keeps only its
            // unit price, y is shown as a percent, and an empty code shows its extended value.
            // 10.125 gives 10.12 and 2.345 gives 2.34.
            Assert.Equal(new[]
            {
                "Qty|Description - Part Number|Unit Sell|Unit Total",
                "|Main text||",
                "2|Part A|10.12|1,234.50",
                "|Part no qty||",
                "1|hide end||",
                "11|||",
                "|Grand Total||2.34",
                "|Tax Rate||8.25%",
                "|Freight/Shipping||15.00",
                "|Note line||",
                "|Option|7.50|",
                "|Other||12.00",
            }, quote.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }
    }
}
