// Part of the Office stand-ins (stubs/Microsoft.Office.Interop.Excel and .Word): their PDF export,
// handed to LibreOffice (soffice --headless --convert-to pdf, Debian's libreoffice-calc-nogui and
// libreoffice-writer-nogui).
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.Office.Interop
{
    internal static class LibreOffice
    {
        /// <summary>
        /// Converts a document into a PDF at target: write puts the document, as a file of the
        /// given extension, at the path it is handed.
        /// </summary>
        public static void ConvertToPdf(string extension, Action<string> write, string target)
        {
            string folder = Path.Combine(Path.GetTempPath(), "soffice-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string source = Path.Combine(folder, "document" + extension);
                write(source);
                ProcessStartInfo start = new ProcessStartInfo("soffice")
                {
                    Arguments = "-env:UserInstallation=file://" + folder + "/profile --headless --convert-to pdf --outdir \"" + folder + "\" \"" + source + "\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                using (Process process = Process.Start(start))
                {
                    process.StandardOutput.ReadToEnd();
                    string errors = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    string pdf = Path.Combine(folder, Path.GetFileNameWithoutExtension(source) + ".pdf");
                    if (!File.Exists(pdf))
                        throw new IOException("LibreOffice did not convert " + target + ": " + errors);
                    File.Copy(pdf, target, true);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
