using Word = Microsoft.Office.Interop.Word;

namespace Submittal_Document.App_Code
{
    public static class ConvertWordToPDF
    {
        /// <summary>
        /// Opens the document at source in Word and saves it at target in the given format.
        /// </summary>
        public static string ConvertToPdf(string source, string target, Word.WdSaveFormat format)
        {
            object missing = System.Reflection.Missing.Value;
            object fileName = target;
            object fileFormat = format;
            Word.Application wordApp = new Word.Application();
            Word.Document doc = wordApp.Documents.Open(source);
            doc.SaveAs2(ref fileName, ref fileFormat);
            doc.Close(ref missing, ref missing, ref missing);
            wordApp.Quit(ref missing, ref missing, ref missing);
            return target;
        }
    }
}
