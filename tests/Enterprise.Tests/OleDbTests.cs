/*
 * Calls the programs' OLE DB reads and writes directly on forms that are created but never run. It
 * covers ExcelUtility.GetDataFromDb on a dBASE table, WordUtility.ReadExcel on an .xlsx and an
 * .xls sheet, and SubmittalDoc's private item methods. Those methods, reached through reflection,
 * work against an Items database built by sqlite3. Each test makes its own folder, and errors are
 * logged to the folder set in the form's ErrorLogLocation field.
 */
extern alias alarm;
extern alias submittal;
using System;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;
using ExcelUtility = alarm::AlarmCard.ExcelUtility;
using SubmittalDoc = submittal::Submittal_Document.SubmittalDoc;

namespace Enterprise.Tests
{
    /// <summary>
    /// The programs' reads and writes through OLE DB, on files made here.
    /// </summary>
    public class OleDbTests
    {
        [Fact]
        public void GetDataFromDbReadsDbaseTypesAndLogsBadTables()
        {
            string folder = Data.Folder();
            // The first record fills all four types. The second has a blank name, null QTY and
            // DUE, and false for ACTIVE.
            Data.Dbf(Path.Combine(folder, "SITE.dbf"), new[] { "NAME:C:20", "QTY:N:8:2", "ACTIVE:L:1", "DUE:D:8" },
                new object[] { "North  ", 2.5, true, new DateTime(2026, 1, 31) },
                new object[] { " ", null, false, null });
            ExcelUtility form = new ExcelUtility();
            Data.Set(form, "ErrorLogLocation", folder);

            // "site" still finds SITE.dbf because the table file is looked up without regard to
            // case.
            DataTable table = form.GetDataFromDb("site", folder);

            Assert.Equal(new[] { typeof(string), typeof(double), typeof(bool), typeof(DateTime) }, table.Columns.Cast<DataColumn>().Select(c => c.DataType));
            // Trailing spaces of "North  " are trimmed, and the N field written as "
            // 2.50"-style padded text parses back to 2.5.
            Assert.Equal(new object[] { "North", 2.5, true, new DateTime(2026, 1, 31) }, table.Rows[0].ItemArray);
            // A blank text field reads as "". Blank number and date fields read as DBNull, and F
            // reads as false rather than null.
            Assert.Equal(new object[] { "", DBNull.Value, false, DBNull.Value }, table.Rows[1].ItemArray);
            Assert.False((bool)Data.Get(form, "errorflag"));

            // A missing table gives an empty table rather than an exception, and sets errorflag.
            // The log names the .dbf file that was looked for.
            Assert.Equal(0, form.GetDataFromDb("MISSING", folder).Rows.Count);
            Assert.True((bool)Data.Get(form, "errorflag"));
            // A name containing ';' is turned down before any read and logged as "Invalid table
            // name".
            Assert.Equal(0, form.GetDataFromDb("SITE;drop", folder).Rows.Count);
            string log = File.ReadAllText(Path.Combine(folder, alarm::WordUtility.ExceptionDAL.Errorfilename));
            Assert.Contains("MISSING.dbf", log);
            Assert.Contains("Invalid table name: SITE;drop", log);
        }

        [Fact]
        public void ReadExcelReadsTheNamedSheet()
        {
            string folder = Data.Folder();
            string xlsx = Path.Combine(folder, "quote.xlsx");
            using (XLWorkbook book = new XLWorkbook())
            {
                book.AddWorksheet("Quote").Cell("A1").Value = "Quote";
                IXLWorksheet map = book.AddWorksheet("Map");
                map.Cell("A1").Value = "Table";
                map.Cell("D1").Value = "Placeholder";
                map.Cell("A2").Value = "HEAD";
                map.Cell("B2").Value = "NAME";
                map.Cell("D2").Value = "<<NAME>>";
                book.SaveAs(xlsx);
            }
            WordUtility.WordUtility form = new WordUtility.WordUtility();
            Data.Set(form, "ErrorLogLocation", folder);

            DataTable sheet = form.ReadExcel(xlsx, ".xlsx", "Map");
            // Columns are named F1 to F4 rather than from row 1, so the header row comes back as
            // data. D is the last used column, which gives four columns.
            Assert.Equal(new[] { "F1", "F2", "F3", "F4" }, sheet.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("Table", sheet.Rows[0][0]);
            Assert.Equal("<<NAME>>", sheet.Rows[1][3]);

            DataTable xls = form.ReadExcel(Path.Combine(Data.Root, "tests", "Enterprise.Tests", "data", "card.xls"), ".xls", "Map");
            // The checked-in .xls has three used columns on its "Map" sheet.
            Assert.Equal(new[] { "F1", "F2", "F3" }, xls.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "Table", "Field", "Cell" }, xls.Rows[0].ItemArray);
            Assert.Equal(new[] { "SITE", "NAME", "B2" }, xls.Rows[1].ItemArray);
            Assert.False((bool)Data.Get(form, "errorflag"));
        }

        [Fact]
        public void SubmittalDocKeepsItemsAndReadsItsLists()
        {
            string folder = Data.Folder();
            Data.ItemsDatabase(Path.Combine(folder, "Items.accdb"));
            Data.Dbf(Path.Combine(folder, "list.dbf"), new[] { "LCT:N:4", "PARTNUM:C:20" },
                new object[] { 3, "C" }, new object[] { 1, "A" }, new object[] { 2, "B" });
            string xlsx = Path.Combine(folder, "import.xlsx");
            using (XLWorkbook book = new XLWorkbook())
            {
                IXLWorksheet sheet = book.AddWorksheet("Sheet1");
                sheet.Cell("A1").Value = "PartNumber";
                sheet.Cell("B1").Value = "Manufacturer";
                sheet.Cell("A2").Value = "P-1";
                sheet.Cell("B2").Value = "Acme";
                book.SaveAs(xlsx);
            }
            // Written before the form is created, in the temp folder where SubmittalDoc reads its
            // database and list settings.
            File.WriteAllLines(Path.GetTempPath() + "SubmittalDoc.ini", new[] { "[SubmittalDoc]",
                "DocumentDatabasedbconnProvider=Microsoft.ACE.OLEDB.12.0;", "DocumentDatabasePath=" + folder + "/", "DocumentDatabaseName=Items.accdb",
                "DocumentDatabasedbconndbfProvider=VFPOLEDB.1;Data Source={0};", "DataLocation=" + folder, "DocumentDatabaseDbfFileName=list" });
            SubmittalDoc form = new SubmittalDoc();
            object[] item = { "Acme", "P 100", "P-100", "First", "\\docs\\", "p100.pdf", "1", "2", "0", "", "", "", "", "", "" };

            // A part number with no Items record gives key 0.
            Assert.Equal(0, Data.Call(form, "SelectAnItem", "P-100"));
            Assert.True((bool)Data.Call(form, "AddNewItem", item));
            // Looking the part up in lower case still finds "P-100".
            int key = (int)Data.Call(form, "SelectAnItem", "p-100");
            Assert.True(key > 0);
            item[3] = "Second";
            // UpdateItem takes the key followed by the same fifteen values that AddNewItem took.
            Assert.True((bool)Data.Call(form, "UpdateItem", new object[] { key }.Concat(item).ToArray()));
            // Still one row, with the same key and the new description.
            Assert.Equal(key + "|Second", Data.Sqlite(Path.Combine(folder, "Items.accdb"), "select key, Description from Items"));

            // The records were written with LCT 3, 1, 2, so getting A, B, C back shows the list is
            // ordered by LCT.
            Assert.Equal(new[] { "A", "B", "C" }, form.ReadDBFUsingOleDB(folder).Rows.Cast<DataRow>().Select(r => r["PARTNUM"]));
            DataTable import = form.ReadExcel(xlsx);
            Assert.Equal("Acme", import.Rows.Cast<DataRow>().Single()["Manufacturer"]);
            // Other tests write the same settings file, so it is removed.
            File.Delete(Path.GetTempPath() + "SubmittalDoc.ini");
        }
    }
}
