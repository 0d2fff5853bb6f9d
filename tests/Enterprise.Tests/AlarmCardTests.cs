extern alias alarm;
using System.IO;
using Xunit;
using ExcelUtility = alarm::AlarmCard.ExcelUtility;

namespace Enterprise.Tests
{
    public class AlarmCardTests
    {
        static readonly string Temp = Path.GetTempPath();

        [Fact]
        public void WithoutSettingsFileLogsAndWritesNoResult()
        {
            File.Delete(Temp + "Load Excel.ini");
            File.Delete(Temp + "Load Excel - Out.ini");

            string log = Forms.Run(() => new ExcelUtility(), text => text.Contains("Ini File Not Found in Temp Folder"));

            Assert.StartsWith("Application Started...", log);
            Assert.Contains("Ini File Not Found in Temp Folder", log);
            Assert.True(File.Exists(Temp + alarm::WordUtility.ExceptionDAL.Errorfilename));
            Assert.False(File.Exists(Temp + "Load Excel - Out.ini"));
        }
    }
}
