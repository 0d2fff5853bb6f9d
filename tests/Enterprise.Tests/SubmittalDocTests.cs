extern alias submittal;
using System.IO;
using Xunit;
using SubmittalDoc = submittal::Submittal_Document.SubmittalDoc;

namespace Enterprise.Tests
{
    public class SubmittalDocTests
    {
        static readonly string Temp = Path.GetTempPath();

        [Fact]
        public void UnknownActionIsAnInvalidFile()
        {
            File.WriteAllLines(Temp + "SubmittalDoc.ini", new[] { "[SubmittalDoc]", "Action=unknown" });

            string log = Forms.Run(() => new SubmittalDoc(), text => text.Contains("Invalid file..!")).Log;

            File.Delete(Temp + "SubmittalDoc.ini");
            Assert.Contains("Reading SubmittalDoc.ini file.", log);
            Assert.Contains("Invalid file..!", log);
        }
    }
}
