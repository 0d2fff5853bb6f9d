/*
 * Checks WordUtility's IniFile against small files in the temp folder. It covers three things: how
 * repeated keys are stored, that sections and keys match without regard to case, and how Write
 * puts keys into their sections on disk.
 */
using System.IO;
using System.Linq;
using WordUtility;
using Xunit;

namespace Enterprise.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void RepeatedKeysKeepFileOrderAndMatchInAnyCase()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { "; a comment", "[load Word]", "ErrorLogLocation=/logs", "Datalocation = /data ",
                "ExcelFileName=a.xlsx", "WordFileName=a.docx", "ExcelFileName=b.xlsx", "WordFileName=b.docx" });
            // The ";" argument marks comment lines, so "; a comment" produces no key.
            IniFile ini = new IniFile(path, ";");
            // The file is gone before any lookup, so every value below comes from what the
            // constructor loaded. A second IniFile on the deleted path gives an empty dictionary.
            File.Delete(path);

            // Keys are "[section]key" in file order, and a repeat gets "~2". Section names keep
            // the case written in the file.
            Assert.Equal(new[] { "[load Word]ErrorLogLocation", "[load Word]Datalocation", "[load Word]ExcelFileName", "[load Word]WordFileName",
                "[load Word]ExcelFileName~2", "[load Word]WordFileName~2" }, ini.dictionary.Keys.ToArray());
            Assert.Equal(new[] { "a.xlsx", "b.xlsx" }, ini.GetAllValues("LOAD WORD", "excelfilename"));
            Assert.Equal("/data", ini.GetValue("load Word", "DATALOCATION"));
            // A missing key gives "", and a default passed as the third argument comes back
            // instead.
            Assert.Equal("", ini.GetValue("load Word", "Missing"));
            Assert.Equal("x", ini.GetValue("other", "ErrorLogLocation", "x"));
            Assert.Empty(ini.GetAllValues("load Word", "Missing"));
            Assert.Empty(new IniFile(path, ";").dictionary);
        }

        [Fact]
        public void WriteSetsKeysInTheirSectionsOnDisk()
        {
            // As ProcessLogout writes the result file.
            string path = Path.GetTempFileName();
            IniFile ini = new IniFile(path, ";");
            ini.Write("Error", "N", "load Word");
            ini.Write("ERRORLOG", "Log_1.txt", "WORD");
            // A different case of the section and key still replaces Error=N, so the file keeps
            // one Error line under "[load Word]".
            ini.Write("Error", "Y", "LOAD WORD");
            ini.Write("Extra", "1", "load Word");

            Assert.Equal(new[] { "[load Word]", "Error=Y", "Extra=1", "[WORD]", "ERRORLOG=Log_1.txt" }, File.ReadAllLines(path));
            Assert.Equal("Y", new IniFile(path, ";").GetValue("load Word", "Error"));
            File.Delete(path);
        }
    }
}
