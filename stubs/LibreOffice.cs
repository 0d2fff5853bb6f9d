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
        /// Converts the document at source into a PDF at target.
        /// </summary>
        public static void ConvertToPdf(string source, string target)
        {
            string folder = Path.Combine(Path.GetTempPath(), "soffice-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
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
                        throw new IOException("LibreOffice did not convert " + source + ": " + errors);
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
