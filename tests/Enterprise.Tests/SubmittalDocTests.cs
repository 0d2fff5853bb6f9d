/*
 * Runs SubmittalDoc.exe under mono as a separate process for each action its settings file names:
 * add/edit, create submittal doc, view and importlist. Where a run needs one, a local FTP, SMTP or
 * web server is started through python3. Results are checked through sqlite3 for the Items
 * database, pdftotext for the PDFs, and the text and log files left in the temp folder. Folder and
 * ListFolder build the database, the source PDFs and a dBASE list, and Settings and ListSettings
 * give the SubmittalDoc.ini lines that Run writes before each start. The last two tests call
 * static methods and run the form in-process instead.
 */
extern alias submittal;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ClosedXML.Excel;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;
using SubmittalDoc = submittal::Submittal_Document.SubmittalDoc;

namespace Enterprise.Tests
{
    public class SubmittalDocTests
    {
        static readonly string Temp = Path.GetTempPath();

        /// <summary>
        /// A folder with the Items database and two documents: docs/pumps/p100.pdf (3 pages) and
        /// docs/valves/v200.pdf (2 pages), in lower case as the create loop reads them.
        /// </summary>
        static string Folder()
        {
            string folder = Data.Folder();
            Data.ItemsDatabase(Path.Combine(folder, "Items.accdb"));
            Pdf(Path.Combine(folder, "docs", "pumps", "p100.pdf"), "Pump", 3);
            Pdf(Path.Combine(folder, "docs", "valves", "v200.pdf"), "Valve", 2);
            return folder;
        }

        static void Pdf(string path, string text, int pages)
        {
            // Creates any missing folders on the path, such as docs/pumps.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Disposing the Document closes it, which finishes the PDF file.
            using (Document document = new Document(PageSize.Letter))
            {
                PdfWriter.GetInstance(document, new FileStream(path, FileMode.Create));
                document.Open();
                for (int page = 1; page <= pages; page++)
                {
                    // iText ignores NewPage while the current page is empty, so the loop gives
                    // exactly the requested number of pages.
                    document.NewPage();
                    // Each page reads "<text> sheet <n>", the lines that the assertions look for.
                    document.Add(new Paragraph(text + " sheet " + page));
                }
            }
        }

        static string[] Settings(string folder, string action, params string[] more)
        {
            // Lines in more are appended after these shared keys.
            return new[] { "[SubmittalDoc]", "Action=" + action, "DocumentDatabasedbconnProvider=Microsoft.ACE.OLEDB.12.0;",
                "DocumentDatabasePath=" + folder + "/", "DocumentDatabaseName=Items.accdb", "SubmittalDocumentDataHighLevelPath=" + folder + "/docs" }.Concat(more).ToArray();
        }

        /// <summary>
        /// Starts SubmittalDoc.exe as the host does, with the settings file in the temp folder, and
        /// waits until it closes itself; returns how long it ran. A failed run leaves its window
        /// open: given the failure, it is closed once its run log holds that text.
        /// </summary>
        static TimeSpan Run(string[] settings, string failure = null)
        {
            File.WriteAllLines(Temp + "SubmittalDoc.ini", settings);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SubmittalDoc.exe");
            Stopwatch watch = Stopwatch.StartNew();
            using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false }))
            {
                // Without failure text this loop is skipped. With it, the loop polls every 200 ms
                // until the program exits, 120 s pass or the run log contains that text.
                while (failure != null && !process.HasExited && watch.Elapsed.TotalSeconds < 120
                    && !(File.Exists(Temp + "SubmittalDocLog.txt") && File.ReadAllText(Temp + "SubmittalDocLog.txt").Contains(failure)))
                    Thread.Sleep(200);
                // A failed run leaves its window open, so it is killed; WaitForExit then returns
                // at once.
                if (failure != null && !process.HasExited)
                    process.Kill();
                // After the assertion, the elapsed time covers the whole run, including the wait.
                Assert.True(process.WaitForExit(120000), "SubmittalDoc did not close itself");
                return watch.Elapsed;
            }
        }

        static Process Server(string arguments, int port, string output)
        {
            // Each line the server prints is appended to output; for the SMTP server that file is
            // the received mail.
            Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            server.OutputDataReceived += (sender, e) => File.AppendAllText(output, e.Data + "\n");
            server.BeginOutputReadLine();
            // Tries to connect up to 100 times, sleeping 100 ms after each failure, so it waits
            // about 10 s. The server is returned even if the port never opens.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                try { new TcpClient("127.0.0.1", port).Close(); break; }
                catch (SocketException) { }
            return server;
        }

        [Fact]
        public void AddEditKeepsTheItemAndSendsItsPdf()
        {
            string folder = Folder();
            string ftp = Path.Combine(folder, "ftp");
            Directory.CreateDirectory(Path.Combine(ftp, "up"));
            string mail = Path.Combine(folder, "mail.txt");
            string[] item = { "PartNumber=PUMP-100", "Manufacturer=Acme", "DisplayPtNum=P 100", "LowlevelDataPath=/pumps/", "DocumentFileName=p100.pdf",
                "StartPageNo=2", "PageCount=2", "companycode=ACM", "company=Acme Inc" };
            // Old result PDFs are deleted because the test expects to find exactly one.
            foreach (string file in Directory.GetFiles(Temp, "Submittal_*.pdf"))
                File.Delete(file);
            // pyftpdlib gets a user with write permission rooted at the ftp folder. aiosmtpd runs
            // with -u so its output reaches the mail file line by line.
            using (Process ftpServer = Server("-m pyftpdlib -i 127.0.0.1 -p 2121 -u user -P pass -w -d " + ftp, 2121, Path.Combine(folder, "ftp.log")))
            using (Process smtpServer = Server("-u -m aiosmtpd -n -l 127.0.0.1:25", 25, mail))
            {
                TimeSpan ran = Run(Settings(folder, "add/edit", item.Concat(new[] { "Description=Pump", "Optionshowresult=yes",
                    "FTP=yes", "ftpsite=127.0.0.1:2121", "ftpacct=user", "ftppswrd=pass", "ftpsubfolder=up",
                    "Upload=yes", "smtp=127.0.0.1", "smtpacct=me@example.com", "smtppswd=secret", "sendto=you@example.com" }).ToArray()));
                ftpServer.Kill();
                smtpServer.Kill();
                // Per the comment below, the window closes 15 s after its work, which sets the
                // lower bound.
                Assert.InRange(ran.TotalSeconds, 14, 60);
            }

            // One row whose start page and page count come from the settings, 2 and 2.
            Assert.Equal("1|PUMP-100|Pump|/pumps/|p100.pdf|2|2", Data.Sqlite(Path.Combine(folder, "Items.accdb"),
                "select key, ItemPartNo, Description, SourcePath, DocumentName, DocStartPageNumber, PageCount from Items"));
            string pdf = Directory.GetFiles(Temp, "Submittal_*.pdf").Single();
            string text = Data.PdfText(pdf);
            // Start page 2 with a count of 2 takes source sheets 2 and 3. Each page is stamped
            // "Manufacturer - DisplayPtNum" and numbered again from Page 1.
            Assert.Equal(new[] { "Acme - P 100", "Pump sheet 2", "Page 1", "Acme - P 100", "Pump sheet 3", "Page 2" },
                text.Split('\n').Select(line => line.Trim()).Where(line => line != ""));
            // The text file is named companycode_PartNumber and holds the item's settings.
            Assert.Contains("PartNumber=PUMP-100", File.ReadAllText(Temp + "ACM_PUMP-100.txt"));
            // The uploaded copy has exactly the bytes of the local PDF, under the
            // companycode_PartNumber name.
            Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(Path.Combine(ftp, "up", "ACM_PUMP-100.pdf")));
            Assert.True(File.Exists(Path.Combine(ftp, "up", "ACM_PUMP-100.txt")));
            string sent = File.ReadAllText(mail);
            // The subject joins company, company code, part, manufacturer, display number, file
            // name, start page and count with "~".
            Assert.Contains("Subject: Acme Inc~ACM~PUMP-100~Acme~P 100~p100.pdf~2~2", sent);
            Assert.Contains("filename=" + Path.GetFileName(pdf), sent);

            // A second add/edit with the same part number updates the row, so the key stays 1.
            Run(Settings(folder, "add/edit", item.Concat(new[] { "Description=Pump, revised", "Optionshowresult=no" }).ToArray()));
            Assert.Equal("1|Pump, revised", Data.Sqlite(Path.Combine(folder, "Items.accdb"), "select key, Description from Items"));

            // A web source that takes longer to fetch than the 15 s after which the window closes.
            HttpListener slow = new HttpListener();
            // Listens on port 8001; the single BeginGetContext answers only the first request.
            slow.Prefixes.Add("http://127.0.0.1:8001/");
            slow.Start();
            slow.BeginGetContext(result =>
            {
                HttpListenerContext context = slow.EndGetContext(result);
                // The 18-second delay is longer than the 15 s before the window closes. Finding
                // the sheets afterwards shows the run waits for the download.
                Thread.Sleep(18000);
                byte[] bytes = File.ReadAllBytes(Path.Combine(folder, "docs", "pumps", "p100.pdf"));
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }, null);
            // The earlier result is deleted so that Single finds the PDF of this run.
            File.Delete(pdf);
            Run(Settings(folder, "add/edit", "PartNumber=PUMP-100", "LowlevelDataPath=http://127.0.0.1:8001/p100.pdf", "Optionshowresult=yes"));
            slow.Stop();
            Assert.Contains("Pump sheet 3", Data.PdfText(Directory.GetFiles(Temp, "Submittal_*.pdf").Single()));
        }

        /// <summary>
        /// Items for both documents, and a list of five lines ordered by LCT: the pump, the valve
        /// (its line links a copy on the web server that RunList starts), two parts with no Items
        /// record (a short one, and the tail of the pump's number) and a line shown in the table
        /// of contents only.
        /// </summary>
        static string ListFolder()
        {
            // The source PDFs come from Folder, and the list records below are written in LCT
            // order 3, 1, 4, 5, 2.
            string folder = Folder();
            // The web copy uses upper-case "Valves" and "V200.pdf", matching the IMAGEHTTP link
            // below.
            Pdf(Path.Combine(folder, "web", "Valves", "V200.pdf"), "Valve", 2);
            // Only the pump and the valve get Items rows, so GH and MP-100 have none.
            Data.Sqlite(Path.Combine(folder, "Items.accdb"), "insert into Items(ItemPartNo, Manufacturer, DisplayPtNum, SourcePath, DocumentName) values" +
                "('PUMP-100', 'Acme', 'P 100', '/pumps/', 'p100.pdf'), ('V-200', 'Valvco', 'V 200', '/valves/', 'v200.pdf')");
            Data.Dbf(Path.Combine(folder, "list.dbf"), new[] { "WORKNUM:C:10", "LCT:N:4", "MORE:C:1", "PARTNUM:C:20", "IMAGE:C:60", "IMAGEHTTP:C:60",
                "FDESC:C:60", "FDESC2:C:60", "IMAGECSTPT:L:1", "TOC:L:1", "BOM:C:1", "NOCUTSHEET:L:1", "IMAGESTRPG:N:4", "IMAGEPGCNT:N:4" },
                new object[] { "J1", 3, "P", "GH", "", "", "Ghost 300|Missing part", "", true, false, "", false, null, null },
                new object[] { "J1", 1, "P", "PUMP-100", "", "", "Pump 100|Centrifugal pump", "", true, false, "", false, null, null },
                new object[] { "J1", 4, "P", "NOTE-400", "", "", "Note 400|Listed only", "", false, true, "", false, null, null },
                new object[] { "J1", 5, "P", "MP-100", "", "", "Tail 100|Missing part", "", true, false, "", false, null, null },
                new object[] { "J1", 2, "P", "V-200", "", "http://127.0.0.1:8000/Valves/V200.pdf", "Valve 200|Gate valve", "", true, false, "", false, null, null });
            // Missing-file reports and the run log from earlier runs are deleted so the assertions
            // see only this run.
            foreach (string file in Directory.GetFiles(Temp, "Submittal_*.txt").Concat(new[] { Temp + "SubmittalDocLog.txt" }))
                File.Delete(file);
            return folder;
        }

        /// <summary>
        /// Runs create or view on the list while a web server serves the valve's linked copy.
        /// </summary>
        static void RunList(string folder, string action)
        {
            // Serves the web folder on port 8000 for the valve's IMAGEHTTP link.
            using (Process web = Server("-m http.server 8000 --bind 127.0.0.1 -d " + Path.Combine(folder, "web"), 8000, Path.Combine(folder, "web.log")))
            {
                Run(ListSettings(folder, action));
                web.Kill();
            }
        }

        static string[] ListSettings(string folder, string action, string list = "list")
        {
            // Adds the list's dBASE settings, the output path and the cover and table-of-contents
            // options to the shared keys.
            return Settings(folder, action, "DocumentDatabasedbconndbfProvider=VFPOLEDB.1;Data Source={0};", "DataLocation=" + folder,
                "DocumentDatabaseDbfFileName=" + list, "PDFfilenameout=" + folder + "/out.pdf", "Date=December 14, 2026", "ProjectNum=PRJ-77",
                "Company=Acme Mechanical", "ClientNane=City Hospital", "Title=East Wing", "CutsheetNoType=Y", "IncludeAllItems=No",
                "Show_Top_Part_Number=Yes", "Show_Page_Number=Yes", "show_Partnumber=Yes", "show_Manufacturer=Yes", "CreateTxtforMissingFiles=Yes");
        }

        static string[] Lines(string text)
        {
            // Splits at newlines and at pdftotext's form feeds and collapses the runs of spaces
            // that -layout adds. "Pump 100    Centrifugal pump    2" becomes "Pump 100 Centrifugal
            // pump 2", and empty lines are dropped.
            return text.Split('\n', '\f').Select(line => string.Join(" ", line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))).Where(line => line != "").ToArray();
        }

        /// <summary>
        /// Whole documents are used because IMAGESTRPG and IMAGEPGCNT are blank. Numbering starts
        /// at Page 2, matching the contents entries 2 and 5.
        /// </summary>
        static readonly string[] ItemPages = { "Acme - P 100", "Pump sheet 1", "Page 2", "Acme - P 100", "Pump sheet 2", "Page 3", "Acme - P 100", "Pump sheet 3", "Page 4",
            "Valvco - V 200", "Valve sheet 1", "Page 5", "Valvco - V 200", "Valve sheet 2", "Page 6" };

        [Fact]
        public void CreateSubmittalDocMergesCoverContentsAndItems()
        {
            string folder = ListFolder();

            RunList(folder, "create submittal doc");

            // The cover lines come first, then the contents. NOTE-400 is listed without a page
            // number, and GH and MP-100 do not appear.
            Assert.Equal(new[] { "December 14, 2026", "Project No. PRJ-77", "Acme Mechanical", "Equipment Submittal for the Project", "City Hospital", "East Wing",
                "Table of Contents", "Part Number Description Page", "Pump 100 Centrifugal pump 2", "Valve 200 Gate valve 5", "Note 400 Listed only" }.Concat(ItemPages),
                Lines(Data.PdfText(Path.Combine(folder, "out.pdf"))));
            // Sizes come from pdftotext box heights: 18 for the cover heading, 14 for the contents
            // title and 8 for table text.
            Assert.Equal(new[] { 18.0, 14, 8, 8 }, Data.PdfFontSizes(Path.Combine(folder, "out.pdf"), "Equipment", "Contents", "Number", "Centrifugal"));
            string missing = File.ReadAllText(Directory.GetFiles(Temp, "Submittal_*.txt").Single());
            // The "\r\n" after GH shows that the whole part number is reported. MP-100 being
            // listed shows it was not matched to PUMP-100 by its tail.
            Assert.Contains("Project J1  Line 3 GH\r\n", missing);
            Assert.Contains("Project J1  Line 5 MP-100", missing);
            string log = File.ReadAllText(Temp + "SubmittalDocLog.txt");
            Assert.Contains("Success", log);
            Assert.Contains("File generated successfully..!", log);
        }

        [Fact]
        public void ADmmCoverLineIsStampedAtTheSetPositions()
        {
            string folder = ListFolder();
            Pdf(Path.Combine(folder, "docs", "cover.pdf"), "Cover", 1);
            // DMM-CSP-COVER needs an Items row; its list record below points IMAGE at the absolute
            // path of cover.pdf.
            Data.Sqlite(Path.Combine(folder, "Items.accdb"), "insert into Items(ItemPartNo, DisplayPtNum) values('DMM-CSP-COVER', 'Cover')");
            Data.Dbf(Path.Combine(folder, "dmm.dbf"), new[] { "WORKNUM:C:10", "LCT:N:4", "MORE:C:1", "PARTNUM:C:20", "IMAGE:C:80", "IMAGEHTTP:C:60",
                "FDESC:C:60", "FDESC2:C:60", "IMAGECSTPT:L:1", "TOC:L:1", "BOM:C:1", "NOCUTSHEET:L:1", "IMAGESTRPG:N:4", "IMAGEPGCNT:N:4" },
                new object[] { "J1", 1, "P", "DMM-CSP-COVER", Path.Combine(folder, "docs", "cover.pdf"), "", "Cover|Cover page", "COVER PAGE", true, false, "", false, null, null },
                new object[] { "J1", 2, "P", "PUMP-100", "", "", "Pump 100|Centrifugal pump", "", true, false, "", false, null, null });
            // Each value is x, y, font size and font name. The file and section names are spelled
            // as the program reads them.
            File.WriteAllLines(Temp + "SubmittalDocCoverPageFieldsPostion.ini", new[] { "[SubmittalDocCoverPageFieldsPosition]",
                "Datefield=400,700,14,Helvetica", "Titlefield=300,500,18,Helvetica" });

            Run(ListSettings(folder, "create submittal doc", "dmm"));
            // Deleted right away so that other runs do not stamp their covers.
            File.Delete(Temp + "SubmittalDocCoverPageFieldsPostion.ini");

            string[] cover = Lines(Data.PdfText(Path.Combine(folder, "out.pdf")));
            // The cover sheet's own text comes first, then the stamped date (y 700) above the
            // title (y 500), then the client.
            Assert.Equal(new[] { "Cover sheet 1", "December 14, 2026", "East Wing", "City Hospital" }, cover.Take(4));
            // The cover is page 1 and the contents page 2, so the pump starts on page 3.
            Assert.Contains("Pump 100 Centrifugal pump 3", cover);
        }

        [Fact]
        public void ViewMergesTheItemsAlone()
        {
            string folder = ListFolder();

            RunList(folder, "view");

            // View gives only the item pages, numbered as in the full document.
            Assert.Equal(ItemPages, Lines(Data.PdfText(Path.Combine(folder, "out.pdf"))));
        }

        [Fact]
        public void ImportListAddsThenUpdatesItems()
        {
            string folder = Folder();
            string sheet = Path.Combine(folder, "items.xlsx");
            string[] heading = { "PartNumber", "Manufacturer", "DisplayPtNum", "Description", "LowlevelDataPath", "DocumentFileName", "StartPageNo", "PageCount",
                "percentagereduction", "SpecialInstructions", "HTTP", "Document1Desription", "OMManuals", "OMManualPath", "Document2Desription" };
            Action<string> write = description =>
            {
                using (XLWorkbook book = new XLWorkbook())
                {
                    // The pump's start page and count are blank and the valve's are 1 and 2. The
                    // folders carry no slashes.
                    book.AddWorksheet("Sheet1").Cell("A1").InsertData(new[] { heading,
                        new[] { "PUMP-100", "Acme", "P 100", description, "pumps", "p100.pdf", "", "", "0", "", "", "", "", "", "" },
                        new[] { "VALVE-200", "Valvco", "V 200", "Valve", "valves", "v200.pdf", "1", "2", "0", "", "", "", "", "", "" } });
                    book.SaveAs(sheet);
                }
            };
            string[] settings = Settings(folder, "importlist", "ImportFilePathandFileName=" + sheet);

            write("Pump");
            Run(settings);
            // LowlevelDataPath "pumps" is stored as "\pumps\". The keys 1 and 2 follow the sheet's
            // row order.
            Assert.Equal("1|PUMP-100|Pump|\\pumps\\\n2|VALVE-200|Valve|\\valves\\", Data.Sqlite(Path.Combine(folder, "Items.accdb"), "select key, ItemPartNo, Description, SourcePath from Items"));

            write("Pump, revised");
            Run(settings);
            // The second import updates both rows in place, keeping their keys.
            Assert.Equal("1|Pump, revised\n2|Valve", Data.Sqlite(Path.Combine(folder, "Items.accdb"), "select key, Description from Items"));
            Assert.Contains("Item Part VALVE-200", File.ReadAllText(Temp + "SubmittalDocLog.txt"));

            // Rows that the database doesn't take are failures.
            File.Delete(Temp + "SubmittalDocLog.txt");
            // Every path that names Items.accdb now names none.accdb, which does not exist. The
            // failed run is killed once its log reports the valve row as failed.
            Run(settings.Select(line => line.Replace("Items.accdb", "none.accdb")).ToArray(), "Item Part VALVE-200 Failed..!!");
            Assert.Contains("Failure", File.ReadAllText(Temp + "SubmittalDocLog.txt"));
        }

        [Fact]
        public void SendMailAndFtpTransferNeedTheirSettings()
        {
            // smtpacct and ftppswrd are empty; both calls are expected to return false for that
            // reason.
            File.WriteAllLines(Temp + "SubmittalDoc.ini", new[] { "[SubmittalDoc]", "smtp=127.0.0.1", "smtpacct=", "ftpsite=127.0.0.1", "ftpacct=user", "ftppswrd=" });
            // GetTempFileName creates an empty file that serves as the attachment and the upload.
            string file = Path.GetTempFileName();

            Assert.False(SubmittalDoc.SendMail(file));
            Assert.False(SubmittalDoc.ftpTransfer(new[] { file }));
        }

        [Fact]
        public void UnknownActionIsAnInvalidFileAndTheWindowsControlsWork()
        {
            File.WriteAllLines(Temp + "SubmittalDoc.ini", new[] { "[SubmittalDoc]", "Action=unknown" });
            string copied = null;

            // This callback runs on the test thread inside Forms.Run's polling loop. It acts once
            // the log shows "Invalid file..!" and returns true to stop polling.
            var run = Forms.Run(() => new SubmittalDoc(), text =>
            {
                if (!text.Contains("Invalid file..!"))
                    return false;
                Form form = Application.OpenForms.OfType<SubmittalDoc>().Single();
                // Controls must be touched on the form's own thread, so Invoke is used. The form
                // has exactly one CheckBox, and ticking it is expected to copy the log to the
                // clipboard.
                form.Invoke(new Action(() => form.Controls.OfType<CheckBox>().Single().Checked = true));
                // What another program reads from the clipboard.
                using (Process xclip = Process.Start(new ProcessStartInfo("xclip", "-o -selection clipboard") { UseShellExecute = false, RedirectStandardOutput = true }))
                    copied = xclip.StandardOutput.ReadToEnd();
                // Clicking the form's only Button is expected to close it, which the Closed
                // assertion checks.
                form.Invoke(new Action(() => form.Controls.OfType<Button>().Single().PerformClick()));
                return true;
            });

            Assert.Contains("Reading SubmittalDoc.ini file.", run.Log);
            Assert.Contains("Invalid file..!", run.Log);
            Assert.Contains("Invalid file..!", copied);
            Assert.True(run.Closed);
        }
    }
}
