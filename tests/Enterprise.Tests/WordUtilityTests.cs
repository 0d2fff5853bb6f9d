using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Enterprise.Tests
{
    public class WordUtilityTests
    {
        static readonly string Temp = Path.GetTempPath();

        [Fact]
        public void WithoutSettingsFileLogsAndWritesNoResult()
        {
            File.Delete(Temp + "load Word.ini");
            File.Delete(Temp + "load Word - out.ini");

            string log = Forms.Run(() => new WordUtility.WordUtility(), text => text.Contains("Ini File Not Found in Temp Folder")).Log;

            Assert.StartsWith("Application Started...", log);
            Assert.Contains("Ini File Not Found in Temp Folder", log);
            Assert.True(File.Exists(Temp + WordUtility.ExceptionDAL.Errorfilename));
            Assert.False(File.Exists(Temp + "load Word - out.ini"));
        }

        static DataTable Lines(params object[][] rows)
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "MORE", "CQTY", "FDESC", "FDESC2", "CFUNIT", "CFEXTEND" })
                table.Columns.Add(column, column.StartsWith("C") ? typeof(double) : typeof(string));
            foreach (object[] row in rows)
                table.Rows.Add(row);
            return table;
        }

        [Fact]
        public void ValidateTableBuildsTheQuoteLayout()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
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

            DataTable quote = new WordUtility.WordUtility().validateTable(lines);

            Assert.Equal(new[] { "Qty", "Description - Part Number", "Unit Sell", "Unit Total" }, quote.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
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
