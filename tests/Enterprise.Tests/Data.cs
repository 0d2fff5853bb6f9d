/*
 * Helpers shared by the tests. Folder makes a unique temp folder, and Dbf writes dBASE III tables
 * in the layout that the DbaseTable reader parses back. Sqlite and PdfText run the sqlite3 and
 * pdftotext command-line tools and return what they print. Root finds the solution folder, and
 * Get, Set and Call reach a form's non-public instance members through reflection. Nothing here
 * deletes the folders or files it creates.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Enterprise.Tests
{
    /// <summary>
    /// Test data: folders, dBASE tables, the Items database, and the forms' private state.
    /// </summary>
    static class Data
    {
        public static string Folder()
        {
            // Eight hex digits of a new GUID keep the folders of different tests apart.
            string folder = Path.Combine(Path.GetTempPath(), "enterprise-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes a dBASE III table; a field is "NAME:type:length[:decimals]" (types C, N, L, D).
        /// </summary>
        public static void Dbf(string path, string[] fields, params object[][] rows)
        {
            // Each spec splits into name, type, length and optional decimals; the length must
            // parse as an integer.
            var specs = fields.Select(f => f.Split(':')).ToArray();
            // One leading byte per record holds the deletion flag. For example, "NAME:C:20" plus
            // "CALC:C:20" gives 1 + 20 + 20 = 41.
            int recordLength = 1 + specs.Sum(s => int.Parse(s[2]));
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                // Version byte 3, then the three header bytes kept for the last update.
                writer.Write(new byte[] { 3, 124, 1, 1 });
                // BinaryWriter writes the Int32 record count little-endian at offset 4, where
                // DbaseTable reads it.
                writer.Write(rows.Length);
                // A 32-byte file header, 32 bytes per field descriptor and the 0x0D terminator;
                // two fields give 32 + 64 + 1 = 97.
                writer.Write((short)(32 + 32 * specs.Length + 1));
                writer.Write((short)recordLength);
                // Pads the file header to 32 bytes: 4 + 4 + 2 + 2 + 20.
                writer.Write(new byte[20]);
                foreach (string[] spec in specs)
                {
                    // Each descriptor is 32 bytes: an 11-byte NUL-padded name, the type byte, 4
                    // reserved bytes, the length, the decimals and 14 reserved bytes.
                    writer.Write(Encoding.ASCII.GetBytes(spec[0].PadRight(11, '\0')));
                    writer.Write((byte)spec[1][0]);
                    writer.Write(new byte[4]);
                    writer.Write((byte)int.Parse(spec[2]));
                    writer.Write((byte)(spec.Length > 3 ? int.Parse(spec[3]) : 0));
                    writer.Write(new byte[14]);
                }
                writer.Write((byte)0x0D);
                foreach (object[] row in rows)
                {
                    // A space marks a live record; the reader skips records flagged with '*'.
                    writer.Write((byte)' ');
                    for (int i = 0; i < specs.Length; i++)
                    {
                        int length = int.Parse(specs[i][2]);
                        object value = row[i];
                        // Null becomes all spaces, which the reader turns into DBNull for N and D
                        // fields and "" for C. Booleans become T or F, dates yyyyMMdd, and other
                        // values invariant text, so 2.5 becomes "2.5".
                        string text = value == null ? "" : value is bool b ? (b ? "T" : "F") : value is DateTime d ? d.ToString("yyyyMMdd")
                            : Convert.ToString(value, CultureInfo.InvariantCulture);
                        // Numbers are right-aligned and everything else left-aligned; 7 in
                        // "ZONE:N:4" is written as "   7".
                        text = specs[i][1] == "N" ? text.PadLeft(length) : text.PadRight(length);
                        // Values longer than the field are cut to its length. Each row needs at
                        // least one value per field, or row[i] throws.
                        writer.Write(Encoding.ASCII.GetBytes(text.Substring(0, length)));
                    }
                }
                // The 0x1A end-of-file byte follows the records; the reader stops by the record
                // count and never looks at it.
                writer.Write((byte)0x1A);
            }
        }

        /// <summary>
        /// Creates the Items database from 003_SubmittalDocument/Items.sql, as the README does.
        /// </summary>
        public static void ItemsDatabase(string path)
        {
            // The script path goes inside single quotes within the sqlite3 .read command.
            Sqlite(path, ".read '" + Path.Combine(Root, "003_SubmittalDocument", "Items.sql") + "'");
        }

        /// <summary>
        /// What the sqlite3 shell prints for a command on the database.
        /// </summary>
        public static string Sqlite(string path, string command)
        {
            // Standard output is read to the end before WaitForExit, so a long output cannot fill
            // the pipe and stall the tool.
            ProcessStartInfo start = new ProcessStartInfo("sqlite3", "\"" + path + "\" \"" + command + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Trimming drops the last newline, so a query gives rows joined by "\n" with "|"
                // between columns, as in "1|Pump".
                return output.Trim();
            }
        }

        public static string Root
        {
            get
            {
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up one folder at a time until a folder holds Enterprise.sln. Above the
                // root, GetDirectoryName returns null and Path.Combine throws.
                while (!File.Exists(Path.Combine(folder, "Enterprise.sln")))
                    folder = Path.GetDirectoryName(folder);
                return folder;
            }
        }

        /// <summary>
        /// The text of a PDF, as pdftotext (poppler-utils) reads it.
        /// </summary>
        public static string PdfText(string path, string options = "-layout")
        {
            // The output file "-" makes pdftotext write its text to standard output.
            ProcessStartInfo start = new ProcessStartInfo("pdftotext", options + " \"" + path + "\" -") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// The font size in points of the first occurrence of each word in a PDF: the height of its
        /// box from pdftotext -bbox, over Helvetica's ascent plus descent (0.718 + 0.207).
        /// </summary>
        public static double[] PdfFontSizes(string path, params string[] words)
        {
            string boxes = PdfText(path, "-bbox");
            // Matches the first word element with exactly this text and captures its yMin and
            // yMax. The word is put into the pattern unescaped.
            return words.Select(word => Regex.Match(boxes, "yMin=\"([0-9.]+)\" xMax=\"[0-9.]+\" yMax=\"([0-9.]+)\">" + word + "</word>"))
                .Select(box => Math.Round((double.Parse(box.Groups[2].Value, CultureInfo.InvariantCulture) - double.Parse(box.Groups[1].Value, CultureInfo.InvariantCulture)) / 0.925))
                .ToArray();
        }

        public static object Get(object form, string field)
        {
            // BindingFlags.NonPublic finds only non-public fields declared on the form's own
            // class. Any other name gives null here and then a NullReferenceException.
            return form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        public static void Set(object form, string field, object value)
        {
            form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, value);
        }

        public static object Call(object form, string method, params object[] arguments)
        {
            // The arguments are passed as one array. A method name with overloads makes GetMethod
            // throw AmbiguousMatchException.
            return form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, arguments);
        }
    }
}
