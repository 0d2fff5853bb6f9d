/*
 * Reads its settings from SubmittalDoc.ini in the temp folder and, once the form loads, runs one
 * job on a background worker, chosen by the ini Action key. The job is one of three: add or update
 * one part record in an OLE DB Items table, build a merged submittal PDF from a DBF line-item list
 * with a generated cover and contents page, or import part records from a spreadsheet. The worker
 * calls the database helpers, the Word and Excel converters, the iTextSharp page copies and Merge
 * in turn. Log lines reach the rich text box through Invoke helpers, problems gather in two shared
 * lists, and closeTimer ends the app after a run with no error.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Diagnostics;
using System.Threading;
using Submittal_Document.App_Code;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.html.simpleparser;
using System.Net.Mail;
using System.Net;
using System.Text;
using ErrorHandiling;
using System.Linq;
using System.ComponentModel;

namespace Submittal_Document
{
    /// <summary>
    /// Holds the log window and the progress bar. All work happens in backgroundWorker1_DoWork,
    /// which the Load handler starts, so every change that work makes to a control goes through the
    /// InvokeRequired helpers further down.
    /// </summary>
    public class SubmittalDoc : Form
    {
        private Label lblprogress;
        private ProgressBar progressBar1;
        private Panel panel;
        private RichTextBox richTextBox1;
        private CheckBox checkBoxCopyToClipBoard;
        private Button btnCancel;
        /// <summary>
        /// Runs DoWork on a thread-pool thread. Its RunWorkerCompleted handler is attached in
        /// SubmittalDoc_Load; its other handlers are attached in InitializeComponent.
        /// </summary>
        private BackgroundWorker backgroundWorker1;
        /// <summary>
        /// Holds one "Project &lt;WORKNUM&gt;  Line &lt;LCT&gt; &lt;PARTNUM&gt;" entry for each DBF
        /// row whose part has no Items record and is not flagged NOCUTSHEET. The entries go into
        /// the missing-items report after the merge.
        /// </summary>
        List<string> listMissingFile = new List<string>();
        /// <summary>
        /// Holds an entry for each document that failed to open, convert or copy. Each entry is
        /// followed by its source path line and, for a suspected encrypted file, by the error text.
        /// They are written after the missing items in the same report.
        /// </summary>
        List<string> listOfBadFiles = new List<string>();
        /// <summary>
        /// The timer that closes the app after a clean run, kept here so that it is not collected
        /// before it fires.
        /// </summary>
        System.Threading.Timer closeTimer;
        /// <summary>
        /// Dispose disposes this designer container only when it is set; InitializeComponent does
        /// not create it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the controls, then puts the bar in marquee mode, so it animates with no progress
        /// values while the worker runs. Load sets the same style again.
        /// </summary>
        public SubmittalDoc()
        {
            InitializeComponent();
            progressBar1.Style = ProgressBarStyle.Marquee;
            progressBar1.MarqueeAnimationSpeed = 30;
        }

        /// <summary>
        /// To Search single item in database
        /// </summary>
        /// <param name="partnumber"></param>
        /// <returns></returns>
        private int SelectAnItem(string partnumber)
        {
            // Looks up the Items row for a part number and returns its integer key column. It
            // returns 0 when there is no row or when anything throws, and callers treat 0 as "add"
            // and any other value as "update". The provider, folder and file name are read fresh
            // from the ini on every call.
            string path = Path.Combine(System.IO.Path.GetTempPath(), "SubmittalDoc.ini");
            Ini ini = new Ini(path);

            string dbconnProvider, path1, fileName = "";
            dbconnProvider = ini.GetValue("DocumentDatabasedbconnProvider", "SubmittalDoc");
            path1 = ini.GetValue("DocumentDatabasePath", "SubmittalDoc");
            fileName = ini.GetValue("DocumentDatabaseName", "SubmittalDoc");

            // The provider value, folder and file name are joined exactly as stored, so the ini
            // values must carry whatever separators the OLE DB connection string needs between
            // them.
            OleDbConnection ole_con = new OleDbConnection("Provider=" + dbconnProvider + "Data Source=" + path1 + fileName + ";");
            string strQuery = "SELECT * FROM Items WHERE ItemPartNo=@ItemPartNo";
            OleDbDataAdapter adapter = new OleDbDataAdapter(strQuery, ole_con);
            // OLE DB binds parameters by position, not by name. A null part number is sent as an
            // empty string, which finds a row only if an Items row has an empty ItemPartNo.
            adapter.SelectCommand.Parameters.AddWithValue("@ItemPartNo", partnumber ?? "");
            try
            {
                ole_con.Open();
                DataSet dtSet = new DataSet();
                adapter.Fill(dtSet, "items");
                DataTable items = dtSet.Tables[0];
                ole_con.Close();
                // When several rows share the part number, only the first row's key is returned.
                // Field<int> throws if key is not an integer or is null, and the catch below turns
                // that into 0.
                int key = 0;
                if (items.Rows.Count > 0)
                {
                    foreach (DataRow drow in items.Rows)
                    {
                        key = drow.Field<int>("key");
                        break;
                    }
                }
                return key;
            }
            catch (Exception)
            {
                // Any failure, including a bad connection string, reports 0, so the caller goes on
                // as if the part were new.
                ole_con.Close();
                return 0;
            }
        }

        /// <summary>
        ///  To Add New Item in database
        /// </summary>
        /// <param name="partnumber"></param>
        /// <returns></returns>
        private bool AddNewItem(string manufacturer, string DisplayPtNum, string partnumber, string description, string sourcepath, string documentname, string docstartpagenumber, string pagecount, string percentagereduction, string SpecialInstructions, string HTTP, string Document1Desription, string OMManuals, string OMManualPath, string Document2Desription)
        {
            // Inserts one Items row from the given strings and returns true when the insert runs
            // without an exception; the affected-row count is not consulted. Page numbers, counts
            // and the reduction are passed as strings, exactly as read from the ini or the
            // spreadsheet.
            string path = Path.Combine(System.IO.Path.GetTempPath(), "SubmittalDoc.ini");
            Ini ini = new Ini(path);

            string dbconnProvider, path1, fileName = "";
            dbconnProvider = ini.GetValue("DocumentDatabasedbconnProvider", "SubmittalDoc");
            path1 = ini.GetValue("DocumentDatabasePath", "SubmittalDoc");
            fileName = ini.GetValue("DocumentDatabaseName", "SubmittalDoc");

            OleDbConnection ole_con = new OleDbConnection("Provider=" + dbconnProvider + "Data Source=" + path1 + fileName + ";");
            // Values must be added in the same order as the placeholders in this statement,
            // because OLE DB matches them by position and ignores their names.
            OleDbCommand command = new OleDbCommand("INSERT INTO Items(Manufacturer,DisplayPtNum,ItemPartNo,Description,SourcePath,DocumentName,DocType,DocStartPageNumber,PageCount,PercentReduction,SpecialInstructions,HTTP,Document1Desription,OMManuals,OMManualPath,Document2Desription) VALUES(@Manufacturer,@DisplayPtNum,@ItemPartNo,@Description,@SourcePath,@DocumentName,@DocType,@DocStartPageNumber,@PageCount,@PercentReduction,@SpecialInstructions,@HTTP,@Document1Desription,@OMManuals,@OMManualPath,@Document2Desription)", ole_con);

            command.Parameters.AddWithValue("@Manufacturer", manufacturer);
            command.Parameters.AddWithValue("@DisplayPtNum", DisplayPtNum);
            command.Parameters.AddWithValue("@ItemPartNo", partnumber);
            command.Parameters.AddWithValue("@Description", description);
            command.Parameters.AddWithValue("@SourcePath", sourcepath);
            command.Parameters.AddWithValue("@DocumentName", documentname);
            // DocType is the only column with no matching argument, and it is always stored empty.
            command.Parameters.AddWithValue("@DocType", "");
            command.Parameters.AddWithValue("@DocStartPageNumber", docstartpagenumber);
            command.Parameters.AddWithValue("@PageCount", pagecount);
            command.Parameters.AddWithValue("@PercentReduction", percentagereduction);
            command.Parameters.AddWithValue("@SpecialInstructions", SpecialInstructions);
            command.Parameters.AddWithValue("@HTTP", HTTP);
            command.Parameters.AddWithValue("@Document1Desription", Document1Desription);
            command.Parameters.AddWithValue("@OMManuals", OMManuals);
            command.Parameters.AddWithValue("@OMManualPath", OMManualPath);
            command.Parameters.AddWithValue("@Document2Desription", Document2Desription);

            try
            {
                ole_con.Open();

                if (command.ExecuteNonQuery() > 0)
                {

                }
                ole_con.Close();
                return true;
            }
            catch (Exception)
            {
                // Errors are swallowed here. The caller sees only false and logs a generic failure
                // line.
                ole_con.Close();
                return false;
            }
        }

        /// <summary>
        /// To Update Item in database
        /// </summary>
        /// <param name="partnumber"></param>
        /// <returns></returns>
        private bool UpdateItem(int key, string manufacturer, string DisplayPtNum, string partnumber, string description, string sourcepath, string documentname, string docstartpagenumber, string pagecount, string percentagereduction, string SpecialInstructions, string HTTP, string Document1Desription, string OMManuals, string OMManualPath, string Document2Desription)
        {
            // Rewrites every column except ItemPartNo and DocType on the row with the given key.
            // The partnumber argument is not written, so a part keeps its number, and null
            // arguments become empty strings. Returns true when the update runs without an
            // exception, whatever the affected-row count.
            string path = Path.Combine(System.IO.Path.GetTempPath(), "SubmittalDoc.ini");
            Ini ini = new Ini(path);

            string dbconnProvider, path1, fileName = "";
            dbconnProvider = ini.GetValue("DocumentDatabasedbconnProvider", "SubmittalDoc");
            path1 = ini.GetValue("DocumentDatabasePath", "SubmittalDoc");
            fileName = ini.GetValue("DocumentDatabaseName", "SubmittalDoc");

            OleDbConnection ole_con = new OleDbConnection("Provider=" + dbconnProvider + "Data Source=" + path1 + fileName + ";");

            // The placeholders run from Manufacturer to Document2Desription and then key. The
            // AddWithValue calls below follow exactly that order, because OLE DB binds by
            // position.
            string strQuery = "UPDATE Items SET Manufacturer=@Manufacturer,DisplayPtNum=@DisplayPtNum,Description=@Description,";
            strQuery = strQuery + "SourcePath=@SourcePath,DocumentName=@DocumentName,DocStartPageNumber=@DocStartPageNumber,";
            strQuery = strQuery + "PageCount=@PageCount,PercentReduction=@PercentReduction,SpecialInstructions=@SpecialInstructions,";
            strQuery = strQuery + "HTTP=@HTTP,Document1Desription=@Document1Desription,OMManuals=@OMManuals,";
            strQuery = strQuery + "OMManualPath=@OMManualPath,Document2Desription=@Document2Desription";
            strQuery = strQuery + " WHERE key=@key";

            OleDbCommand command = new OleDbCommand(strQuery, ole_con);

            try
            {
                ole_con.Open();
                // The command that runs is the adapter's UpdateCommand, created on the already
                // open connection and given the same text. The command built just above is only
                // used to construct the adapter.
                OleDbDataAdapter UpdateCommand = new OleDbDataAdapter(command) { UpdateCommand = ole_con.CreateCommand() };
                UpdateCommand.UpdateCommand.CommandText = strQuery;
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@Manufacturer", manufacturer ?? "");
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@DisplayPtNum", DisplayPtNum ?? "");
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@Description", description ?? "");
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@SourcePath", sourcepath ?? "");
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@DocumentName", documentname ?? "");
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@DocStartPageNumber", docstartpagenumber ?? "");
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@PageCount", pagecount ?? "");
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@PercentReduction", percentagereduction ?? "");
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@SpecialInstructions", SpecialInstructions ?? "");
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@HTTP", HTTP ?? "");
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@Document1Desription", Document1Desription ?? "");
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@OMManuals", OMManuals ?? "");
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@OMManualPath", OMManualPath ?? "");
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@Document2Desription", Document2Desription ?? "");
                // key goes last to match the WHERE clause at the end of the statement.
                UpdateCommand.UpdateCommand.Parameters.AddWithValue("@key", key);

                if (UpdateCommand.UpdateCommand.ExecuteNonQuery() > 0)
                {

                }
                ole_con.Close();
                return true;
            }
            catch (Exception)
            {
                ole_con.Close();
                return false;
            }
        }

        /// <summary>
        /// Copies a reported percentage onto the bar. This handler is wired in InitializeComponent.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Sets up the log box and bar, attaches the completion handler, then starts the worker.
        /// The job runs in DoWork on another thread, so Load returns at once and the form stays
        /// responsive while the job runs.
        /// </summary>
        private void SubmittalDoc_Load(object sender, EventArgs e)
        {
            panel.TabIndex = 0;
            panel.AutoScroll = true;
            richTextBox1.ScrollBars = RichTextBoxScrollBars.Both;
            richTextBox1.ReadOnly = true;
            // Green is the colour new text starts with. DisplayErrorLogsInWindow recolours its own
            // lines red.
            richTextBox1.ForeColor = System.Drawing.Color.Green;

            progressBar1.Style = ProgressBarStyle.Marquee;
            progressBar1.MarqueeAnimationSpeed = 30;

            // Lets btnCancel_Click call CancelAsync; without this setting, BackgroundWorker throws
            // InvalidOperationException on that call.
            backgroundWorker1.WorkerSupportsCancellation = true;

            backgroundWorker1.RunWorkerCompleted +=
            new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
            backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// Runs the job named by the ini Action key, compared case-insensitively: "add/edit",
        /// "create submittal doc" or "view", or "importlist". Any other value logs "Invalid
        /// file..!". Each branch starts closeTimer only while haserrorOccured is still false, so
        /// after an error the window stays open with its red lines. An exception that escapes a
        /// branch reaches the outer catch, which logs its message, stops the bar and writes the
        /// error log.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            bool haserrorOccured = false;
            // pagenumber counts output pages for the labels and the contents entries of the
            // submittal. rowcnt numbers the pages of the single-item preview.
            int pagenumber = 1;
            int rowcnt = 1;
            // x and y place the "Page n" label. In iTextSharp, page coordinates are in points
            // measured from the lower-left corner of the page.
            float x = 290;
            float y = 14;
            // One-shot flags for the pagenumber adjustments in the submittal loop. Each is set at
            // most once per run, and firstcall is cleared again after its extra increment.
            bool firstcall = false;
            bool thirdcall = false;
            bool fourthcall = false;
            string exePath = Path.Combine(System.IO.Path.GetTempPath(), "SubmittalDoc.ini");
            // A second ini that holds the position and font of each field stamped onto a supplied
            // cover page. Its section is SubmittalDocCoverPageFieldsPosition.
            string coordinate = Path.Combine(System.IO.Path.GetTempPath(), "SubmittalDocCoverPageFieldsPostion.ini");
            string filename = "SubmittalDoc.ini";
            string logpath = System.IO.Path.GetTempPath();

            DisplayLogsInWindow("Application Started !");
            DisplayLogsInWindow("-----------------------");
            DisplayLogsInWindow("Reading " + filename + " file.");
            try
            {
                Ini ini = new Ini(exePath);
                Ini iniCoordinate = new Ini(coordinate);
                string action = ini.GetValue("Action", "SubmittalDoc");
                // Add/edit first saves one part record from the ini values. Then, if
                // Optionshowresult is "yes", it builds a stamped preview of that part's document
                // and may upload it by FTP and send it by mail.
                if (action.ToLower() == "add/edit")
                {
                    string partnumber = ini.GetValue("PartNumber", "SubmittalDoc");
                    string manufacturer = ini.GetValue("Manufacturer", "SubmittalDoc");
                    string DisplayPtNum = ini.GetValue("DisplayPtNum", "SubmittalDoc");
                    string path1 = ini.GetValue("DataLocation", "SubmittalDoc");
                    string description = ini.GetValue("Description", "SubmittalDoc");
                    string highlevelpath = ini.GetValue("SubmittalDocumentDataHighLevelPath", "SubmittalDoc");
                    string newlowlevelpath = ini.GetValue("LowlevelDataPath", "SubmittalDoc");
                    string docfilename = ini.GetValue("DocumentFileName", "SubmittalDoc");
                    string docstartpageno = ini.GetValue("StartPageNo", "SubmittalDoc");
                    string docpagecount = ini.GetValue("PageCount", "SubmittalDoc");
                    string HTTP = ini.GetValue("HTTP", "SubmittalDoc");
                    string Document1Desription = ini.GetValue("Document1Desription", "SubmittalDoc");
                    string OMManuals = ini.GetValue("OMManuals", "SubmittalDoc");
                    string OMManualPath = ini.GetValue("OMManualPath", "SubmittalDoc");
                    string Document2Desription = ini.GetValue("Document2Desription", "SubmittalDoc");
                    string showResult = ini.GetValue("Optionshowresult", "SubmittalDoc");
                    string printOMManuals = ini.GetValue("PrintOMManuals", "SubmittalDoc");
                    // When PrintOMManuals is "Yes", the preview and the record's DocumentName and
                    // SourcePath use the O&M manual file and folder in place of the regular
                    // document.
                    if (printOMManuals == "Yes")
                    {
                        docfilename = OMManuals;
                        newlowlevelpath = OMManualPath;
                    }
                    string sPath = string.Empty;
                    // The ini carries no reduction or instructions for this action, so these
                    // columns are written as "0" and empty on every add or update made here.
                    string percentagereduction = "0";
                    string SpecialInstructions = string.Empty;
                    PdfReader srcReader = null;
                    Document doc = null;
                    PdfCopy writer = null;
                    PdfImportedPage page = null;
                    var now = DateTime.Now;
                    // In this format MMMM is the full month name and ddd the abbreviated weekday
                    // name, not a day number, and hh is a 12-hour clock. The preview name is
                    // unique only to the second.
                    string datenow = now.ToString("yyyyMMMMdddhhmmss");
                    string outputpath = Path.GetTempPath() + "Submittal_" + datenow + ".pdf";

                    try
                    {
                        // A key above 0 means the part exists and is updated. A key of 0, which
                        // SelectAnItem also returns on a lookup error, leads to an insert.
                        int key = SelectAnItem(partnumber);
                        if (key > 0)
                        {
                            bool cr = UpdateItem(key, manufacturer, DisplayPtNum, partnumber, description, newlowlevelpath, docfilename, docstartpageno, docpagecount, percentagereduction, SpecialInstructions, HTTP, Document1Desription, OMManuals, OMManualPath, Document2Desription);
                            // A false result only logs a line. haserrorOccured stays false, so the
                            // close timer can still start afterwards.
                            if (cr)
                            {
                                DisplayLogsInWindow("Item updated successfully..!!");
                            }
                            else
                            {
                                DisplayLogsInWindow("Item update Failed..!!");
                            }
                        }
                        else
                        {
                            bool cr = AddNewItem(manufacturer, DisplayPtNum, partnumber, description, newlowlevelpath, docfilename, docstartpageno, docpagecount, percentagereduction, SpecialInstructions, HTTP, Document1Desription, OMManuals, OMManualPath, Document2Desription);
                            if (cr)
                            {
                                DisplayLogsInWindow("Item added successfully..!!");
                            }
                            else
                            {
                                DisplayErrorLogsInWindow("");
                                DisplayErrorLogsInWindow("Item add Failed..!!");
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // AddNewItem and UpdateItem catch their own errors, so only an exception
                        // raised outside them reaches this handler.
                        haserrorOccured = true;
                    }
                    if (!haserrorOccured && showResult.ToLower() != "yes")
                    {
                        StartTimer();
                    }
                    // The preview PDF is only built when Optionshowresult is "yes". Then the timer
                    // starts only after it, so the app does not close while the PDF is still being
                    // built, uploaded or mailed.
                    if (showResult.ToLower() == "yes")
                    {
                        DisplayLogsInWindow("Start generating PDF file..!");
                        string strErrText = "";
                        try
                        {
                            // Top-of-page label: "Manufacturer - DisplayPtNum" when a manufacturer
                            // is set, otherwise DisplayPtNum alone. For example, manufacturer "M1"
                            // with display number "X" gives "M1 - X".
                            string strDispPart = (!string.IsNullOrWhiteSpace(manufacturer) ? manufacturer + " - " + DisplayPtNum : DisplayPtNum);

                            // When LowlevelDataPath is a URL, that URL alone is downloaded as the
                            // source and DocumentFileName is not appended. Otherwise the local
                            // path is root, then folder, then file name, with no separators added,
                            // so the ini values must supply them.
                            if (newlowlevelpath.StartsWith("http://") || newlowlevelpath.StartsWith("https://"))
                                sPath = DownloadFile(newlowlevelpath);
                            else
                            {
                                sPath = highlevelpath + newlowlevelpath + docfilename;
                            }
                            string fileExt = Path.GetExtension(sPath);
                            // Word and Excel sources are converted to a PDF in the temp folder,
                            // named after DocumentFileName. From then on sPath points at that PDF
                            // rather than at the original file.
                            if (fileExt == ".doc" || fileExt == ".docx")
                            {
                                sPath = App_Code.ConvertWordToPDF.ConvertToPdf(sPath, Path.Combine(System.IO.Path.GetTempPath(), Path.GetFileNameWithoutExtension(docfilename) + ".pdf"), Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatPDF);
                            }
                            else if (fileExt == ".xls" || fileExt == ".xlsx")
                            {
                                sPath = App_Code.ConvertExcelToPDF.ConvertToPdf(sPath, Path.Combine(System.IO.Path.GetTempPath(), Path.GetFileNameWithoutExtension(docfilename) + ".pdf"));
                            }

                            // strErrText is chosen before the reader opens so the catch below can
                            // tell the two failures apart. A file that exists but cannot be read
                            // is reported as suspected encrypted; a missing file is reported as
                            // not found.
                            if (File.Exists(sPath))
                            {
                                strErrText = " Error Suspect Encrypted File. Convert to Un-Encrypted File.";
                            }
                            else
                            {
                                strErrText = " File Not Found.";
                            }

                            // The output document takes the size and rotation of the source's
                            // first page. PdfCopy streams each added page to outputpath, and
                            // FileMode.Create overwrites any earlier file with that name.
                            srcReader = new PdfReader(sPath);
                            doc = new Document(srcReader.GetPageSizeWithRotation(1));
                            writer = new PdfCopy(doc, new FileStream(outputpath, FileMode.Create));
                            doc.Open();

                            // A blank start or count means 0. A non-numeric value throws here and
                            // is reported through the catch below as a problem with the file.
                            int startpageno = string.IsNullOrWhiteSpace(docstartpageno) ? 0 : Convert.ToInt32(docstartpageno);
                            int numberofpages = string.IsNullOrWhiteSpace(docpagecount) ? 0 : Convert.ToInt32(docpagecount);
                            // lastpagenum is exclusive: a start of 3 with a count of 2 copies
                            // pages 3 and 4.
                            int lastpagenum = startpageno + numberofpages;

                            PdfCopy.PageStamp stamp = null;
                            // A start page of 0 copies every page from 1 to the last and ignores
                            // PageCount. Any other start copies PageCount pages beginning at
                            // StartPageNo, so a blank count copies no pages.
                            if (startpageno == 0)
                            {
                                startpageno = 1;
                                for (int i = startpageno; i <= srcReader.NumberOfPages; i++)
                                {
                                    page = writer.GetImportedPage(srcReader, i);
                                    Font font = iTextSharp.text.FontFactory.GetFont("Helvetica", 12, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                    stamp = writer.CreatePageStamp(page);
                                    // The part label is drawn centred over the page content at
                                    // (300, 770). The page label is drawn under the content at (x,
                                    // y), so anything the page paints in that area covers it.
                                    ColumnText.ShowTextAligned(stamp.GetOverContent(),
                                            Element.ALIGN_CENTER,
                                            new Phrase(strDispPart, font),
                                    300f, 770f, 0f);
                                    ColumnText.ShowTextAligned(stamp.GetUnderContent(),
                                            Element.ALIGN_CENTER,
                                            new Phrase("Page " + rowcnt, font),
                                    x, y, 0f);
                                    // AlterContents writes both stamped texts into the imported
                                    // page, and it runs before AddPage adds that page to the
                                    // output.
                                    stamp.AlterContents();


                                    writer.AddPage(page);
                                    pagenumber++;
                                    // rowcnt supplies the printed label, which starts at Page 1.
                                    // pagenumber is advanced as well but is not shown in the
                                    // preview.
                                    rowcnt++;
                                }
                            }
                            else
                            {
                                for (int i = startpageno; i < lastpagenum; i++)
                                {
                                    page = writer.GetImportedPage(srcReader, i);
                                    Font font = iTextSharp.text.FontFactory.GetFont("Helvetica", 12, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                    stamp = writer.CreatePageStamp(page);
                                    ColumnText.ShowTextAligned(stamp.GetOverContent(),
                                            Element.ALIGN_CENTER,
                                            new Phrase(strDispPart, font),
                                    300f, 770f, 0f);
                                    ColumnText.ShowTextAligned(stamp.GetUnderContent(),
                                            Element.ALIGN_CENTER,
                                            new Phrase("Page " + rowcnt, font),
                                    x, y, 0f);
                                    stamp.AlterContents();
                                    writer.AddPage(page);
                                    pagenumber++;
                                    rowcnt++;
                                }
                            }


                            Rectangle rect2 = new Rectangle(PageSize.A4);
                            doc.SetPageSize(rect2);
                            doc.Close();
                            srcReader.Close();
                            DisplayLogsInWindow("File generated successfully..!!");
                            // Opens the finished preview in the program the shell associates with
                            // PDF files.
                            Process.Start(outputpath);
                            FileStream fs = null;
                            StreamWriter w = null;
                            string companycode = ini.GetValue("companycode", "SubmittalDoc");
                            // The side-car text file is named <companycode>_<partnumber>.txt in
                            // the temp folder, the same base name that ftpTransfer gives both
                            // uploads. For example, code C1 and part P9 give C1_P9.txt.
                            string txtpath = System.IO.Path.GetTempPath() + companycode + "_" + partnumber + ".txt";
                            string strfilename = ini.GetValue("company", "SubmittalDoc");

                            // Writes one key=value pair per line, in the order CustomerCode,
                            // CustomerName, PartNumber, DisplayPtNum, Manufacturer, Description,
                            // DocumentFileName, StartPageNo, PageCount. CustomerName comes from
                            // the ini key "company".
                            string contents = "CustomerCode=" + companycode + Environment.NewLine + "CustomerName=" + strfilename + Environment.NewLine + "PartNumber=" + partnumber + Environment.NewLine + "DisplayPtNum=" + DisplayPtNum + Environment.NewLine + "Manufacturer=" + manufacturer + Environment.NewLine + "Description=" + description + Environment.NewLine + "DocumentFileName=" + docfilename + Environment.NewLine + "StartPageNo=" + docstartpageno + Environment.NewLine + "PageCount=" + docpagecount;
                            FileInfo aFile = new FileInfo(txtpath);
                            if (aFile.Exists)//check the file exists or not
                                File.Delete(txtpath);//if exists delete the file
                            // An old file is deleted first so Create starts with an empty file.
                            // Closing the writer flushes the text before the stream itself is
                            // closed.
                            fs = aFile.Create();
                            w = new StreamWriter(fs);
                            w.WriteLine(contents);
                            if (w != null)
                                w.Close();
                            if (fs != null)
                                fs.Close();

                            string FTP = ini.GetValue("FTP", "SubmittalDoc");
                            // Only the word "yes", in any letter case, turns the upload on. Both
                            // the PDF and the text file are sent, and a false result, whatever its
                            // cause, is logged as missing information.
                            if (FTP.ToLower() == "yes")
                            {
                                string[] fname = { outputpath, txtpath };
                                bool val = ftpTransfer(fname);
                                if (val)
                                {
                                    DisplayLogsInWindow("");
                                    DisplayLogsInWindow("Files has been uploaded on FTP successfully..!");
                                }
                                else
                                {
                                    DisplayErrorLogsInWindow("");
                                    DisplayErrorLogsInWindow("Insufficient information to upload file on FTP..!");
                                }
                            }
                            // srcReader was assigned when the preview was built, so this test
                            // passes whenever control gets here. Only the Upload setting decides
                            // whether mail is sent.
                            if (srcReader != null || Convert.ToString(startpageno) == docstartpageno || Convert.ToString(numberofpages) == docpagecount)
                            {
                                string Upload = ini.GetValue("Upload", "SubmittalDoc");
                                if (Upload.ToLower() == "yes")
                                {
                                    // Mails the preview PDF. SendMail returns false both for blank
                                    // mail settings and for any failure while sending.
                                    bool blfile = SendMail(outputpath);
                                    if (blfile)
                                    {
                                        DisplayLogsInWindow("");
                                        DisplayLogsInWindow("Mail has been sent to your account successfully..!");
                                    }
                                    else
                                    {
                                        DisplayErrorLogsInWindow("");
                                        DisplayErrorLogsInWindow("Insufficient information to send an Email..!");
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            haserrorOccured = true;
                            DisplayErrorLogsInWindow("");
                            // " Error Suspect ..." starts with a space, so IndexOf finds "Error"
                            // at 1 and the path and the message go on separate lines. " File Not
                            // Found." gives -1, and so does an empty text left by a failure before
                            // it was set, such as a failed download; both produce one combined
                            // line.
                            if (strErrText.IndexOf("Error") > 0)
                            {
                                DisplayErrorLogsInWindow("Print Result Part number " + sPath);
                                DisplayErrorLogsInWindow(strErrText);
                            }
                            else
                            {
                                DisplayErrorLogsInWindow("Print Result Part number " + sPath + strErrText);
                            }
                        }
                        // The close timer starts only after the preview, upload and mail all
                        // finished without an exception.
                        if (!haserrorOccured)
                        {
                            StartTimer();
                        }
                    }
                }
                else if (action.ToLower() == "create submittal doc" || action.ToLower() == "view")
                {
                    // Builds a cover from HTML, then walks the DBF rows in LCT order and copies
                    // each matched document's pages, with labels, into a numbered temp PDF.
                    // Contents rows are collected along the way, and everything is merged into
                    // reportpaths at the end. "view" leaves out the logo, the generated cover and
                    // the contents page.
                    string Show_Top_Part_Number, Show_Page_Number, show_Partnumber = "", show_Manufacturer = "";
                    string highlevelpath, ClientNane, Address1, Address2, Address3, Title, Title2, Date, ProjectNum, Company, CompAddress1, CompAddress2, CompAddress3, CompPhone, SalesmanEmail = "";
                    string path1 = "", bom = "", complogo = "", filenameout = "", ommanual = "", includeallitems = "", submitter = "";
                    DataTable odt;
                    // coverpage starts true and is cleared by the first DBF row whose FDESC2
                    // mentions COVER PAGE. While it is true, the generated cover is queued and no
                    // cover fields are stamped.
                    bool coverpage = true;

                    // One-shot flag for stamping the cover fields. The first page of any DMM
                    // document clears it, and the fields are stamped on that page only if
                    // coverpage is already false by then.
                    bool tableofcontent = true;

                    string cutsettype = "";
                    int emailIndex = 0;
                    string coverpath;

                    try
                    {
                        Show_Top_Part_Number = ini.GetValue("Show_Top_Part_Number", "SubmittalDoc");
                        Show_Page_Number = ini.GetValue("Show_Page_Number", "SubmittalDoc");
                        show_Partnumber = ini.GetValue("show_Partnumber", "SubmittalDoc");
                        show_Manufacturer = ini.GetValue("show_Manufacturer", "SubmittalDoc");
                        path1 = ini.GetValue("DataLocation", "SubmittalDoc");
                        highlevelpath = ini.GetValue("SubmittalDocumentDataHighLevelPath", "SubmittalDoc");
                        ClientNane = ini.GetValue("ClientNane", "SubmittalDoc");
                        Address1 = ini.GetValue("Address1", "SubmittalDoc");
                        Address2 = ini.GetValue("Address2", "SubmittalDoc");
                        Address3 = ini.GetValue("Address3", "SubmittalDoc");
                        Title = ini.GetValue("Title", "SubmittalDoc");
                        Title2 = ini.GetValue("Title2", "SubmittalDoc");
                        Date = ini.GetValue("Date", "SubmittalDoc");
                        ProjectNum = ini.GetValue("ProjectNum", "SubmittalDoc");
                        Company = ini.GetValue("Company", "SubmittalDoc");
                        CompAddress1 = ini.GetValue("CompAddress1", "SubmittalDoc");
                        CompAddress2 = ini.GetValue("CompAddress2", "SubmittalDoc");
                        CompAddress3 = ini.GetValue("CompAddress3", "SubmittalDoc");
                        CompPhone = ini.GetValue("CompPhone", "SubmittalDoc");
                        complogo = ini.GetValue("CompLOGO", "SubmittalDoc");
                        filenameout = ini.GetValue("PDFfilenameout", "SubmittalDoc");
                        bom = ini.GetValue("BillOfMaterials", "SubmittalDoc");
                        ommanual = ini.GetValue("PrintOMManuals", "SubmittalDoc");
                        includeallitems = ini.GetValue("IncludeAllItems", "SubmittalDoc");
                        submitter = ini.GetValue("Head_Writer", "SubmittalDoc");
                        SalesmanEmail = ini.GetValue("Head3_SalesmanEm", "SubmittalDoc");
                        cutsettype = ini.GetValue("CutsheetNoType", "SubmittalDoc");
                        // The cover is an HTML table that CreateCover turns into an A4 PDF. The
                        // ini values are inserted as they stand, so any markup characters in them
                        // are parsed as HTML.
                        StringBuilder sbCover = new StringBuilder();
                        sbCover.Append("<table>");
                        sbCover.Append("<tr><td>");
                        if (action.ToLower() == "create submittal doc")
                        {
                            // The logo is added only when building the full submittal, and only if
                            // the file exists. HtmlWorker loads it from that path at a size of 150
                            // by 60.
                            if (File.Exists(complogo))
                            {
                                sbCover.Append("<img src='" + complogo + "' height=60 width=150/>");
                            }
                        }

                        sbCover.Append("</td></tr>");

                        sbCover.Append("<tr><td align=right>");
                        sbCover.Append(Date);
                        sbCover.Append("</td></tr>");
                        sbCover.Append("<tr><td align=right>Project No. ");
                        sbCover.Append(ProjectNum);
                        sbCover.Append("</td></tr>");
                        sbCover.Append("<tr><td><br/></td></tr>");
                        sbCover.Append("<tr><td><br/></td></tr>");
                        sbCover.Append("<tr><td><br/></td></tr>");
                        sbCover.Append("<tr><td>");
                        sbCover.Append(Company);
                        sbCover.Append("</td></tr>");
                        sbCover.Append("<tr><td>");
                        sbCover.Append(CompAddress1);
                        sbCover.Append("</td></tr>");
                        sbCover.Append("<tr><td>");
                        sbCover.Append(CompAddress2);
                        sbCover.Append("</td></tr>");

                        sbCover.Append("<tr><td>");
                        sbCover.Append(CompPhone);
                        sbCover.Append("</td></tr>");
                        submitter = ini.GetValue("Head_Writer", "SubmittalDoc");
                        SalesmanEmail = ini.GetValue("Head3_SalesmanEm", "SubmittalDoc");
                        cutsettype = ini.GetValue("CutsheetNoType", "SubmittalDoc");
                        sbCover.Append("<tr><td>");
                        sbCover.Append(submitter);
                        sbCover.Append("</td></tr>");
                        // Only a value that begins with "Email: " is shown, with those seven
                        // characters removed; any other value leaves the email line out.
                        emailIndex = SalesmanEmail.IndexOf("Email: ");
                        if (emailIndex == 0)
                        {
                            sbCover.Append("<tr><td>");
                            sbCover.Append(SalesmanEmail.Substring(7));
                            sbCover.Append("</td></tr>");
                        }

                        sbCover.Append("<tr><td><br/></td></tr>");
                        string cutshetData = "";
                        // Heading text: with CutsheetNoType "Y" it is the O&M or the equipment
                        // title, depending on PrintOMManuals. Otherwise it is empty, which leaves
                        // the heading reading " for the Project".
                        if (cutsettype == "Y")
                        {
                            if (ommanual == "Yes")
                            {
                                cutshetData = "Operation & Maintenance Manuals";
                            }
                            else
                            {
                                cutshetData = "Equipment Submittal";
                            }

                        }
                        else
                        {
                            cutshetData = "";
                        }
                        sbCover.Append("<tr><td align=center><h2>" + cutshetData + " for the Project</h2></td></tr>");
                        sbCover.Append("<tr><td><br/></td></tr>");
                        sbCover.Append("<tr><td align=center>");
                        sbCover.Append(ClientNane);
                        sbCover.Append("</td></tr>");
                        sbCover.Append("<tr><td align=center>");
                        sbCover.Append(Address1);
                        sbCover.Append("</td></tr>");
                        sbCover.Append("<tr><td align=center>");
                        sbCover.Append(Address2);
                        sbCover.Append("</td></tr>");
                        sbCover.Append("<tr><td align=center>");
                        sbCover.Append(Address3);
                        sbCover.Append("</td></tr>");
                        sbCover.Append("<tr><td><br/></td></tr>");

                        sbCover.Append("<tr><td align=center>");
                        sbCover.Append(Title);
                        sbCover.Append("</td></tr>");

                        sbCover.Append("</table>");
                        // CreateCover writes the PDF to a new temp file and returns its path. The
                        // increment counts the cover as page 1, so before the loop's adjustments
                        // the item labels start at 2.
                        coverpath = CreateCover(sbCover.ToString());
                        pagenumber++;
                    }
                    catch (Exception ex)
                    {
                        // Any failure while reading the settings or writing the cover logs a
                        // missing-fields message and records the exception. The method then
                        // returns without starting the close timer, so the window stays open.
                        haserrorOccured = true;
                        DisplayErrorLogsInWindow("");
                        DisplayErrorLogsInWindow("Incorrect file input, some field(s) are missing..!!");
                        ErrorHandiling.ErrorLog.LogFileWrite(ex, logpath, "", false, richTextBox1.Text);
                        return;
                    }
                    // Reads the whole line-item table in LCT order. An exception here reaches the
                    // outer catch and ends the run.
                    odt = ReadDBFUsingOleDB(path1);

                    int newcount = 1;
                    string sourcepath = "";
                    // Connection settings for the Items lookups. They are read once here and
                    // reused to open a new connection for each printed DBF row.
                    string dbconnProvider, path11, dbFileName = "";
                    dbconnProvider = ini.GetValue("DocumentDatabasedbconnProvider", "SubmittalDoc");
                    path11 = ini.GetValue("DocumentDatabasePath", "SubmittalDoc");
                    dbFileName = ini.GetValue("DocumentDatabaseName", "SubmittalDoc");
                    PdfReader srcReader = null;
                    Document doc = null;
                    PdfCopy writer = null;
                    PdfImportedPage page = null;
                    // srcpagecnt names each item's temp copy (the temp folder followed by 1, 2,
                    // ...). It also sets that copy's merge order as srcpagecnt + 2, which places
                    // it after the cover at 1 and the contents page at 2.
                    int srcpagecnt = 1;
                    List<string> mergeFiles = new List<string>();
                    // Pairs each queued file with an order number, so that in create mode the
                    // cover and the contents page can be placed first even though they are
                    // produced before and after the items.
                    List<FileList> orderedFiles = new List<FileList>();
                    var now = DateTime.Now;
                    // A timestamp on a 12-hour clock, used in the default output name and in the
                    // name of the missing-items report.
                    string datenow = now.ToString("yyyy-MM-dd-hh-mm-ss");
                    string reportpaths;
                    // When PDFfilenameout is set, it is used as the full output path; otherwise a
                    // timestamped file in the temp folder is written.
                    if (filenameout != "")
                    {
                        reportpaths = filenameout;
                    }
                    else
                    {
                        reportpaths = System.IO.Path.GetTempPath() + "Submittal_" + datenow + ".pdf";
                    }
                    StringBuilder txbTOC = new StringBuilder();
                    bool partListed = false;
                    txbTOC.Append("<table>");
                    txbTOC.Append("<tr><td align=Center colspan=3><h3>Table of Contents</h3></td></tr>");
                    StringBuilder sbDataBind = new StringBuilder();
                    // Column widths: the part number takes 39%, the description 51%, and the page
                    // column whatever is left.
                    string percentage1 = "39%";
                    string percentage2 = "51%";
                    // Header row of the contents table. HeadingSizes sets h6 to 8 pt, so these
                    // headers print small.
                    sbDataBind.Append("<tr><td width=" + percentage1 + "><h6><strong>Part Number");
                    sbDataBind.Append("</h6></td>");
                    sbDataBind.Append("<td width=" + percentage2 + "><h6>");
                    sbDataBind.Append("Description");
                    sbDataBind.Append("</h6></td>");
                    sbDataBind.Append("<td align=right><h6>");
                    sbDataBind.Append("Page");
                    sbDataBind.Append("</h6></strong></td>");
                    sbDataBind.Append("</tr>");
                    txbTOC.Append(sbDataBind);
                    string counterpn = "";

                    if (odt != null)
                    {
                        // An empty table logs a failure and returns without merging anything or
                        // starting the timer.
                        if (odt.Rows.Count <= 0)
                        {
                            DisplayErrorLogsInWindow("");
                            DisplayErrorLogsInWindow("Something went wrong, Please try again later.");
                            return;
                        }

                        DisplayLogsInWindow("Looping through each Item.");
                        string downloadpath;

                        int i = 0;
                        while (i < odt.Rows.Count)
                        {

                            // Columns are read by name from each DBF row. A missing column throws
                            // and ends the whole run through the outer catch.
                            string WORKNUM = Convert.ToString(odt.Rows[i]["WORKNUM"]);
                            string LCT = Convert.ToString(odt.Rows[i]["LCT"]);
                            string MOREREASONS = Convert.ToString(odt.Rows[i]["MORE"]);
                            string Partnumber = Convert.ToString(odt.Rows[i]["PARTNUM"]);
                            string COVERHTTP = Convert.ToString(odt.Rows[i]["IMAGE"]);
                            string COVERIMAGEHTTP = Convert.ToString(odt.Rows[i]["IMAGEHTTP"]);
                            string CoverPageDesc = Convert.ToString(odt.Rows[i]["FDESC2"]);
                            CoverPageDesc = CoverPageDesc.ToUpper();
                            //check if the file is a cover page
                            int index = CoverPageDesc.IndexOf("COVER PAGE");
                            // A match at any position clears coverpage for the rest of the run, so
                            // no later row queues the generated cover.
                            if (index > -1)
                            {
                                coverpage = false;
                            }

                            // The one-time decrement needs the text after the first character:
                            // "COVER PAGE" at the very start gives index 0 and skips it. When the
                            // decrement is taken, firstcall makes this row's contents entry add
                            // one back after it is written, and thirdcall blocks the increment
                            // below.
                            if (index > 0 && !firstcall)
                            {
                                pagenumber--;
                                firstcall = true;
                                thirdcall = true;
                            }
                            // From the third row on (i of 2 or more), the first row with a part
                            // number adds one page. This happens once per run, and not at all if a
                            // cover-page row already set thirdcall.
                            if (i > 1 && Partnumber != "" && !fourthcall && !thirdcall)
                            {
                                pagenumber++;
                                fourthcall = true;
                            }

                            bool foundpartnumber = false;
                            // counterpn is a comma-joined list of part numbers already printed, so
                            // each part number is printed only once per run. Because a part number
                            // could be a substring of another entry, the check is for the number
                            // between commas.
                            int bomexists = ("," + counterpn).IndexOf("," + Partnumber + ",");
                            // Example: with counterpn "A1,B2,", part B2 searches ",A1,B2," for
                            // ",B2,", finds it at 3, and foundpartnumber stays false. Part B
                            // searches for ",B," and finds nothing, so it is printed.
                            // DMM-CSP-PROPOSAL is always skipped when no output name is set and
                            // BillOfMaterials is "No".
                            if (filenameout == "" && Partnumber == "DMM-CSP-PROPOSAL" && bom == "No")
                            {
                                foundpartnumber = false;
                            }
                            else if (bomexists == -1)
                            {
                                foundpartnumber = true;
                            }

                            bool DMM = false;
                            bool writecutsheetpages = true;
                            bool CSTPT = false;
                            string partprefix = "";
                            string checkpart = Convert.ToString(odt.Rows[i]["PARTNUM"]);
                            if (checkpart != "")
                            {
                                // The padding makes a short number still yield three characters:
                                // "AB" becomes "AB ". An empty number gets the marker "x".
                                partprefix = (checkpart + "   ").Substring(0, 3);
                            }
                            else
                            {
                                partprefix = "x";
                            }
                            // A DMM part counts as DMM only when its IMAGECSTPT flag is "True";
                            // otherwise it is handled like any other part.
                            if (partprefix == "DMM" && Convert.ToString(odt.Rows[i]["IMAGECSTPT"]) != "True")
                            {
                                partprefix = "x";
                            }

                            // CSTPT decides whether the row's documents are printed. It is always
                            // true for IncludeAllItems "All" or a flagged DMM part; otherwise it
                            // is true only when IMAGECSTPT is "True" or the table has a single
                            // row.
                            if (includeallitems == "All" || partprefix == "DMM")
                            {
                                CSTPT = true;
                            }
                            else
                            {
                                if (Convert.ToString(odt.Rows[i]["IMAGECSTPT"]) == "True" || odt.Rows.Count == 1)
                                {
                                    CSTPT = true;
                                }
                                else
                                {
                                    CSTPT = false;
                                }

                            }
                            bool Dnopartnumber = false;
                            StringBuilder sbDataBinding = new StringBuilder();

                            string TOC = Convert.ToString(odt.Rows[i]["TOC"]);
                            string BOM = Convert.ToString(odt.Rows[i]["BOM"]);
                            // A row is printed only when it has a part number, CSTPT is set, it
                            // has not been printed yet, and it does not start with LBR. Any other
                            // row may still get a contents line, without a page number, in the
                            // else branch.
                            if (Partnumber != "" & CSTPT & foundpartnumber && (Partnumber + "   ").Substring(0, 3) != "LBR")
                            {
                                // The number is recorded before the DMM-ELINE-PART rename below,
                                // so later rows are checked against the full original number.
                                counterpn = counterpn + Partnumber + ",";
                                DisplayLogsInWindow("Item Part Number is: " + Partnumber);

                                // Any part starting with DMM-ELINE-PART is looked up as exactly
                                // that number, and its label comes from the row's fdesc rather
                                // than from the Items record.
                                if (Partnumber.IndexOf("DMM-ELINE-PART") == 0)
                                {
                                    Dnopartnumber = true;
                                    Partnumber = "DMM-ELINE-PART";
                                }
                                // Padded to at least 11 characters so Substring(0, 11) cannot
                                // throw. For example, "DMM-CSP-COM2" gives "DMM-CSP-COM", which
                                // switches to a LIKE lookup that returns the first Items row whose
                                // part number starts with that prefix.
                                string DM_Partnumber = Partnumber + "            ";
                                string DM_Partshor = DM_Partnumber.Substring(0, 11);
                                string cmdstr = "";
                                string cmdvalue = "";
                                if (DM_Partshor == "DMM-CSP-COM")
                                {
                                    cmdstr = "select top 1 * from Items where ItemPartNo like @ItemPartNo";
                                    cmdvalue = DM_Partshor + "%";
                                }
                                else
                                {
                                    cmdstr = "select * from Items where ItemPartNo =@ItemPartNo";
                                    cmdvalue = Partnumber;
                                }
                                string strQuery = cmdstr;
                                // Opens a new connection for each printed row. It is closed on the
                                // missing-record path, after a successful copy, or in the copy's
                                // catch.
                                OleDbConnection ole_con = new OleDbConnection("Provider=" + dbconnProvider + "Data Source=" + path11 + dbFileName + ";");
                                OleDbDataAdapter adapter = new OleDbDataAdapter(strQuery, ole_con);
                                adapter.SelectCommand.Parameters.AddWithValue("@ItemPartNo", cmdvalue);

                                // A failure to open the connection or run the query here is
                                // outside the inner try, so it ends the whole run through the
                                // outer catch.
                                ole_con.Open();
                                DataSet dtSet = new DataSet();
                                adapter.Fill(dtSet, "Items");
                                DataTable items = dtSet.Tables[0];
                                string NOCUTSHEET = Convert.ToString(odt.Rows[i]["NOCUTSHEET"]);
                                // A part with no Items record that still expects a cut sheet is
                                // listed as missing. It produces no pages and no contents line.
                                if (items.Rows.Count == 0 && NOCUTSHEET != "True")
                                {
                                    listMissingFile.Add("Project " + WORKNUM + "  Line " + LCT + " " + Convert.ToString(odt.Rows[i]["PARTNUM"]));
                                    ole_con.Close();
                                }
                                else
                                {
                                    // In create mode each matched row queues the cover again while
                                    // coverpage is true, always with order 1, so sorting puts
                                    // every queued copy ahead of the contents page.
                                    if (action.ToLower() == "create submittal doc")
                                    {
                                        if (coverpage)
                                        {
                                            mergeFiles.Add(coverpath);
                                            orderedFiles.Add(new FileList() { filePath = coverpath, order = 1 });
                                        }
                                    }
                                    List<string> listedParts = new List<string>();
                                    string strDispPart = "";

                                    // A LIKE lookup can return several rows. listedParts skips any
                                    // repeat of the same ItemPartNo within this lookup.
                                    foreach (DataRow drow in items.Rows)
                                    {
                                        // A row flagged NOCUTSHEET copies no pages and writes no
                                        // contents entry for this Items row.
                                        if (NOCUTSHEET != "True")
                                        {
                                            string itemPartNo = drow.Field<string>("ItemPartNo");
                                            string openWithText = "";
                                            string originalpath = "";
                                            string filepathandname = "";
                                            if (listedParts.Count == 0)
                                            {
                                                listedParts.Add(itemPartNo);
                                            }
                                            else
                                            {
                                                partListed = listedParts.Contains(itemPartNo);
                                                if (!partListed)
                                                {
                                                    listedParts.Add(itemPartNo);
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }

                                            string strErrText = "";
                                            try
                                            {
                                                string subitemnum1 = drow.Field<string>("ItemPartNo");
                                                // Padding with spaces lets Substring(0, 7) work for
                                                // short part numbers. DMM-CSP documents are copied
                                                // without the top part-number stamp.
                                                string subitemnum = (subitemnum1 + "       ").Substring(0, 7);
                                                if (subitemnum == "DMM-CSP") writecutsheetpages = false;
                                                // Label text: for DMM-ELINE-PART it is the part of
                                                // fdesc before "|", or all of fdesc when no pipe
                                                // appears at position 1 or later. For every other
                                                // part it is built from the manufacturer and display
                                                // number, falling back to ItemPartNo.
                                                if (Dnopartnumber)
                                                {
                                                    string fdesc1 = Convert.ToString(odt.Rows[i]["fdesc"]);
                                                    int index1 = fdesc1.IndexOf("|");
                                                    if (index1 > 0)
                                                    {
                                                        strDispPart = fdesc1.Substring(0, index1);
                                                    }
                                                    else
                                                    {
                                                        strDispPart = fdesc1;
                                                    }
                                                }
                                                else
                                                {
                                                    // With show_Manufacturer "Yes", Manufacturer "M1"
                                                    // and DisplayPtNum "X" give "M1 - X". A blank
                                                    // manufacturer falls back to ItemPartNo, not to
                                                    // DisplayPtNum.
                                                    if (show_Manufacturer == "Yes")
                                                    {
                                                        strDispPart = (!string.IsNullOrWhiteSpace(drow.Field<string>("Manufacturer")) ? drow.Field<string>("Manufacturer") + " - " + drow.Field<string>("DisplayPtNum") : drow.Field<string>("ItemPartNo"));
                                                    }
                                                    else
                                                    {
                                                        strDispPart = (!string.IsNullOrWhiteSpace(drow.Field<string>("DisplayPtNum")) ? drow.Field<string>("DisplayPtNum") : drow.Field<string>("ItemPartNo"));
                                                    }

                                                }
                                                // DMM-CSP and DMM-ELINE-PART documents come from the
                                                // DBF row's IMAGE column; all others come from the
                                                // Items record. When the record's folder is a URL it
                                                // is joined with the file name as is; otherwise a
                                                // row IMAGEHTTP value takes precedence. Failing
                                                // both, the path is root, then folder, then file,
                                                // with no separators added.
                                                if (subitemnum == "DMM-CSP" || Partnumber == "DMM-ELINE-PART")
                                                {
                                                    filepathandname = Convert.ToString(odt.Rows[i]["IMAGE"]);
                                                    DMM = true;
                                                }
                                                else
                                                {
                                                    if (ommanual == "Yes")
                                                    {
                                                        string fname = drow.Field<string>("OMManualPath");
                                                        fname = fname.ToLower();
                                                        if (fname.StartsWith("http:") || fname.StartsWith("https:"))
                                                            filepathandname = drow.Field<string>("SourcePath") + drow.Field<string>("OMManuals");
                                                        else if (COVERIMAGEHTTP.Length > 0)
                                                            filepathandname = COVERIMAGEHTTP;
                                                        else
                                                            filepathandname = highlevelpath + drow.Field<string>("OMManualPath") + drow.Field<string>("OMManuals");
                                                    }
                                                    else
                                                    {
                                                        string fname = drow.Field<string>("SourcePath");
                                                        fname = fname.ToLower();
                                                        if (fname.StartsWith("http:") || fname.StartsWith("https:"))
                                                            filepathandname = drow.Field<string>("SourcePath") + drow.Field<string>("DocumentName");
                                                        else if (COVERIMAGEHTTP.Length > 0)
                                                            filepathandname = COVERIMAGEHTTP;
                                                        else
                                                            filepathandname = highlevelpath + drow.Field<string>("SourcePath") + drow.Field<string>("DocumentName");
                                                    }
                                                }



                                                // Contents row: the first cell holds the fdesc text
                                                // before "|" for non-DMM items and for
                                                // DMM-ELINE-PART. It stays empty for other DMM
                                                // items, and also when fdesc has no pipe at position
                                                // 1 or later.
                                                sbDataBinding.Append("<tr><td width=" + percentage1 + "><h6>");
                                                if (!DMM || Partnumber == "DMM-ELINE-PART")
                                                {
                                                    string fdesc1 = Convert.ToString(odt.Rows[i]["fdesc"]);
                                                    int index1 = fdesc1.IndexOf("|");
                                                    if (index1 > 0)
                                                    {
                                                        fdesc1 = fdesc1.Substring(0, index1);
                                                        sbDataBinding.Append(fdesc1);
                                                    }
                                                }
                                                else
                                                    sbDataBinding.Append("");
                                                sbDataBinding.Append("</h6></td>");
                                                sbDataBinding.Append("<td width=" + percentage2 + "><h6>");
                                                // Worked example: fdesc "ABC|Widget" gives pipeindex
                                                // 3, length 10 and rightIndex 6, so Substring(4, 6)
                                                // yields "Widget", while the first cell gets "ABC".
                                                // With no pipe, or a pipe at position 0, the whole
                                                // trimmed fdesc goes into the description cell.
                                                string fname2 = Convert.ToString(odt.Rows[i]["fdesc"]).Trim();
                                                int pipeindex = fname2.IndexOf("|");
                                                int length = fname2.Length;
                                                // write description to table of contents
                                                int rightIndex = length - pipeindex - 1;
                                                // With BillOfMaterials "Yes", the proposal row is
                                                // labelled Bill of Materials in place of its
                                                // description.
                                                if (bom == "Yes" && Partnumber == "DMM-CSP-PROPOSAL")
                                                {
                                                    sbDataBinding.Append("Bill of Materials");
                                                }
                                                else
                                                {
                                                    if (pipeindex > 0)
                                                    {
                                                        fname2 = fname2.Substring(pipeindex + 1, rightIndex).Trim();
                                                        sbDataBinding.Append(fname2);
                                                    }
                                                    else
                                                        sbDataBinding.Append(fname2);
                                                }

                                                sbDataBinding.Append("</h6></td>");
                                                sbDataBinding.Append("<td align=right><h6>");
                                                // The page cell gets the number that the document's
                                                // first page will carry, because pagenumber is read
                                                // here before any of its pages are copied.
                                                sbDataBinding.Append(pagenumber);
                                                sbDataBinding.Append("</h6></td></tr>");
                                                // Adds back the cover-page decrement made above.
                                                // This happens once, right after that row's entry is
                                                // written.
                                                if (firstcall)
                                                {
                                                    pagenumber++;
                                                    firstcall = false;
                                                }

                                                // Lower-casing the whole path keeps the http check
                                                // and extension check case-insensitive. A web
                                                // address is downloaded as it was written, since
                                                // web servers may tell case apart.
                                                originalpath = filepathandname;
                                                filepathandname = filepathandname.ToLower();
                                                sourcepath = originalpath;
                                                if (filepathandname.StartsWith("http:") || filepathandname.StartsWith("https:"))
                                                {
                                                    filepathandname = DownloadFile(originalpath);
                                                }

                                                string extension = Path.GetExtension(filepathandname);
                                                extension = extension.ToLower();
                                                string appended = "";
                                                // Word and Excel files are converted to PDF in the
                                                // temp folder, with newcount appended so that two
                                                // sources with the same name do not collide:
                                                // spec.docx with newcount 2 becomes spec2.pdf.
                                                // openWithText stays set only if the conversion
                                                // throws, so the catch then prefixes its report with
                                                // the program needed to open the file.
                                                if (extension == ".doc" || extension == ".docx")
                                                {
                                                    openWithText = "Open with Word ";
                                                    appended = newcount.ToString() + ".pdf";
                                                    filepathandname = App_Code.ConvertWordToPDF.ConvertToPdf(filepathandname, Path.Combine(System.IO.Path.GetTempPath(), Path.GetFileNameWithoutExtension(filepathandname) + appended), Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatPDF);
                                                    newcount++;
                                                    openWithText = "";
                                                }
                                                else if (extension == ".xls" || extension == ".xlsx")
                                                {
                                                    openWithText = "Open with Excel ";

                                                    appended = newcount.ToString() + ".pdf";
                                                    filepathandname = App_Code.ConvertExcelToPDF.ConvertToPdf(filepathandname, Path.Combine(System.IO.Path.GetTempPath(), Path.GetFileNameWithoutExtension(filepathandname) + appended));
                                                    newcount++;
                                                    openWithText = "";
                                                }

                                                // As in the preview, the error text is set before
                                                // the file opens, so the catch can report a
                                                // suspected encrypted file separately from a missing
                                                // one.
                                                if (File.Exists(filepathandname))
                                                {
                                                    strErrText = " Error Suspect Encrypted File. Convert to Un-Encrypted File.";
                                                }
                                                else
                                                {
                                                    strErrText = " File Not Found.";
                                                }


                                                srcReader = new PdfReader(filepathandname);
                                                doc = new Document(srcReader.GetPageSizeWithRotation(1));
                                                // Each item's pages go into a temp file of their
                                                // own, which is queued for merging before any page
                                                // is copied. If the copy later fails, the file stays
                                                // queued, and Merge skips it when it cannot be read.
                                                writer = new PdfCopy(doc, new FileStream(System.IO.Path.GetTempPath() + (srcpagecnt), FileMode.Create));
                                                downloadpath = System.IO.Path.GetTempPath() + (srcpagecnt);
                                                mergeFiles.Add(downloadpath);
                                                orderedFiles.Add(new FileList() { filePath = downloadpath, order = srcpagecnt + 2 });
                                                srcpagecnt++;
                                                doc.Open();

                                                int startpageno = 0;
                                                int numberofpages = 0;
                                                // DMM documents take their page range from the row's
                                                // imagestrpg and imagepgcnt; others take it from the
                                                // Items record. A blank start means page 1 and a
                                                // blank count means every page. For Items rows, the
                                                // blank test on DocStartPageNumber also decides
                                                // whether PageCount is used at all.
                                                if (DMM)
                                                {
                                                    startpageno = string.IsNullOrWhiteSpace(Convert.ToString(odt.Rows[i]["imagestrpg"])) ? 1 : Convert.ToInt32(odt.Rows[i]["imagestrpg"]);
                                                    numberofpages = string.IsNullOrWhiteSpace(Convert.ToString(odt.Rows[i]["imagepgcnt"])) ? srcReader.NumberOfPages : Convert.ToInt32(odt.Rows[i]["imagepgcnt"]);
                                                }
                                                else
                                                {
                                                    startpageno = string.IsNullOrWhiteSpace(drow.Field<string>("DocStartPageNumber")) ? 1 : Convert.ToInt32(drow.Field<string>("DocStartPageNumber"));
                                                    numberofpages = string.IsNullOrWhiteSpace(drow.Field<string>("DocStartPageNumber")) ? srcReader.NumberOfPages : Convert.ToInt32(drow.Field<string>("PageCount"));
                                                }

                                                // lastpagenum is exclusive, so the loop copies pages
                                                // start through start + count - 1. For example,
                                                // start 1 with 5 pages copies pages 1 to 5.
                                                int lastpagenum = startpageno + numberofpages;
                                                PdfCopy.PageStamp stamps = null;
                                                for (int j = startpageno; j < lastpagenum; j++)
                                                {
                                                    page = writer.GetImportedPage(srcReader, j);
                                                    if (DMM)
                                                    {
                                                        if (coverpage)
                                                            tableofcontent = false;
                                                        // Stamps the cover fields onto this one page. Most
                                                        // fields read "x,y,size,font" from the coordinate
                                                        // ini and fall back to built-in values when the key
                                                        // is empty.
                                                        if (tableofcontent)
                                                        {
                                                            tableofcontent = false;
                                                            float dx = 0;
                                                            float dy = 0;
                                                            int dfontsize = 0;
                                                            string dfonttype = "";
                                                            int spaceindex = 0;
                                                            // Parsing trace for "315,630,12,Helvetica": dx
                                                            // becomes 315, leaving "630,12,Helvetica"; dy
                                                            // becomes 630, leaving "12,Helvetica"; the size is
                                                            // 12 and the rest, "Helvetica", is the font. A value
                                                            // with fewer than three commas throws, and the item
                                                            // is then reported as a bad file.
                                                            string datefield = iniCoordinate.GetValue("Datefield", "SubmittalDocCoverPageFieldsPosition");
                                                            if (datefield != "")
                                                            {
                                                                dx = Convert.ToSingle(datefield.Substring(0, datefield.IndexOf(",")));
                                                                spaceindex = datefield.IndexOf(",");
                                                                datefield = datefield.Substring(spaceindex + 1, datefield.Length - (spaceindex + 1));
                                                                dy = Convert.ToSingle(datefield.Substring(0, datefield.IndexOf(",")));
                                                                spaceindex = datefield.IndexOf(",");
                                                                datefield = datefield.Substring(spaceindex + 1, datefield.Length - (spaceindex + 1));
                                                                dfontsize = int.Parse(datefield.Substring(0, datefield.IndexOf(",")));
                                                                spaceindex = datefield.IndexOf(",");
                                                                dfonttype = datefield.Substring(spaceindex + 1, datefield.Length - (spaceindex + 1));
                                                            }
                                                            else
                                                            {
                                                                dx = 315;
                                                                dy = 630;
                                                                dfontsize = 12;
                                                                dfonttype = "Helvetica";
                                                            }
                                                            Font dateFont = iTextSharp.text.FontFactory.GetFont(dfonttype, dfontsize, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                                            // Each field gets its own page stamp, and
                                                            // AlterContents writes it into the page before the
                                                            // next stamp is created.
                                                            stamps = writer.CreatePageStamp(page);
                                                            ColumnText.ShowTextAligned(stamps.GetOverContent(),
                                                                    Element.ALIGN_CENTER,
                                                                    new Phrase(Date, dateFont),
                                                            dx, dy, 0f);
                                                            stamps.AlterContents();

                                                            float tx = 0;
                                                            float ty = 0;
                                                            int tfontsize = 0;
                                                            string tfonttype = "";

                                                            // Title, Title2, the client name and the three
                                                            // address lines repeat the same parse-or-default
                                                            // pattern with their own keys. Their defaults all
                                                            // sit at x 315, at y values that step down the page.
                                                            string titlefield = iniCoordinate.GetValue("Titlefield", "SubmittalDocCoverPageFieldsPosition");
                                                            if (titlefield != "")
                                                            {
                                                                tx = Convert.ToSingle(titlefield.Substring(0, titlefield.IndexOf(",")));
                                                                spaceindex = titlefield.IndexOf(",");
                                                                titlefield = titlefield.Substring(spaceindex + 1, titlefield.Length - (spaceindex + 1));
                                                                ty = Convert.ToSingle(titlefield.Substring(0, titlefield.IndexOf(",")));
                                                                spaceindex = titlefield.IndexOf(",");
                                                                titlefield = titlefield.Substring(spaceindex + 1, titlefield.Length - (spaceindex + 1));
                                                                tfontsize = int.Parse(titlefield.Substring(0, titlefield.IndexOf(",")));
                                                                spaceindex = titlefield.IndexOf(",");
                                                                tfonttype = titlefield.Substring(spaceindex + 1, titlefield.Length - (spaceindex + 1));
                                                            }
                                                            else
                                                            {
                                                                tx = 315;
                                                                ty = 570;
                                                                tfontsize = 18;
                                                                tfonttype = "Helvetica";
                                                            }
                                                            Font titleFont = iTextSharp.text.FontFactory.GetFont(tfonttype, tfontsize, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                                            stamps = writer.CreatePageStamp(page);
                                                            ColumnText.ShowTextAligned(stamps.GetOverContent(),
                                                                    Element.ALIGN_CENTER,
                                                                    new Phrase(Title, titleFont),
                                                            tx, ty, 0f);
                                                            stamps.AlterContents();

                                                            float cpx = 0;
                                                            float cpy = 0;
                                                            int cpfontsize = 0;
                                                            string cpfonttype = "";

                                                            string title2field = iniCoordinate.GetValue("Title2field", "SubmittalDocCoverPageFieldsPosition");
                                                            if (title2field != "")
                                                            {
                                                                cpx = Convert.ToSingle(title2field.Substring(0, title2field.IndexOf(",")));
                                                                spaceindex = title2field.IndexOf(",");
                                                                title2field = title2field.Substring(spaceindex + 1, title2field.Length - (spaceindex + 1));
                                                                cpy = Convert.ToSingle(title2field.Substring(0, title2field.IndexOf(",")));
                                                                spaceindex = title2field.IndexOf(",");
                                                                title2field = title2field.Substring(spaceindex + 1, title2field.Length - (spaceindex + 1));
                                                                cpfontsize = int.Parse(title2field.Substring(0, title2field.IndexOf(",")));
                                                                spaceindex = title2field.IndexOf(",");
                                                                cpfonttype = title2field.Substring(spaceindex + 1, title2field.Length - (spaceindex + 1));
                                                            }
                                                            else
                                                            {
                                                                cpx = 315;
                                                                cpy = 540;
                                                                cpfontsize = 18;
                                                                cpfonttype = "Helvetica";
                                                            }

                                                            Font title2Font = iTextSharp.text.FontFactory.GetFont(cpfonttype, cpfontsize, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                                            stamps = writer.CreatePageStamp(page);
                                                            ColumnText.ShowTextAligned(stamps.GetOverContent(),
                                                                    Element.ALIGN_CENTER,
                                                                    new Phrase(Title2, title2Font),
                                                            cpx, cpy, 0f);
                                                            stamps.AlterContents();

                                                            float cnx = 0;
                                                            float cny = 0;
                                                            int cnfontsize = 0;
                                                            string cnfonttype = "";

                                                            string clientnamefield = iniCoordinate.GetValue("ClientNanefield", "SubmittalDocCoverPageFieldsPosition");
                                                            if (clientnamefield != "")
                                                            {
                                                                cnx = Convert.ToSingle(clientnamefield.Substring(0, clientnamefield.IndexOf(",")));
                                                                spaceindex = clientnamefield.IndexOf(",");
                                                                clientnamefield = clientnamefield.Substring(spaceindex + 1, clientnamefield.Length - (spaceindex + 1));
                                                                cny = Convert.ToSingle(clientnamefield.Substring(0, clientnamefield.IndexOf(",")));
                                                                spaceindex = clientnamefield.IndexOf(",");
                                                                clientnamefield = clientnamefield.Substring(spaceindex + 1, clientnamefield.Length - (spaceindex + 1));
                                                                cnfontsize = int.Parse(clientnamefield.Substring(0, clientnamefield.IndexOf(",")));
                                                                spaceindex = clientnamefield.IndexOf(",");
                                                                cnfonttype = clientnamefield.Substring(spaceindex + 1, clientnamefield.Length - (spaceindex + 1));
                                                            }
                                                            else
                                                            {
                                                                cnx = 315;
                                                                cny = 475;
                                                                cnfontsize = 16;
                                                                cnfonttype = "Helvetica";
                                                            }

                                                            Font clientNameFont = iTextSharp.text.FontFactory.GetFont(cnfonttype, cnfontsize, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                                            stamps = writer.CreatePageStamp(page);
                                                            ColumnText.ShowTextAligned(stamps.GetOverContent(),
                                                                    Element.ALIGN_CENTER,
                                                                    new Phrase(ClientNane, clientNameFont),
                                                            cnx, cny, 0f);
                                                            stamps.AlterContents();

                                                            float adx = 0;
                                                            float ady = 0;
                                                            int adfontsize = 0;
                                                            string adfonttype = "";

                                                            string address1 = iniCoordinate.GetValue("Address1field", "SubmittalDocCoverPageFieldsPosition");
                                                            if (address1 != "")
                                                            {
                                                                adx = Convert.ToSingle(address1.Substring(0, address1.IndexOf(",")));
                                                                spaceindex = address1.IndexOf(",");
                                                                address1 = address1.Substring(spaceindex + 1, address1.Length - (spaceindex + 1));
                                                                ady = Convert.ToSingle(address1.Substring(0, address1.IndexOf(",")));
                                                                spaceindex = address1.IndexOf(",");
                                                                address1 = address1.Substring(spaceindex + 1, address1.Length - (spaceindex + 1));
                                                                adfontsize = int.Parse(address1.Substring(0, address1.IndexOf(",")));
                                                                spaceindex = address1.IndexOf(",");
                                                                adfonttype = address1.Substring(spaceindex + 1, address1.Length - (spaceindex + 1));
                                                            }
                                                            else
                                                            {
                                                                adx = 315;
                                                                ady = 455;
                                                                adfontsize = 16;
                                                                adfonttype = "Helvetica";
                                                            }

                                                            Font address1Font = iTextSharp.text.FontFactory.GetFont(adfonttype, adfontsize, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                                            stamps = writer.CreatePageStamp(page);
                                                            ColumnText.ShowTextAligned(stamps.GetOverContent(),
                                                                    Element.ALIGN_CENTER,
                                                                    new Phrase(Address1, address1Font),
                                                            adx, ady, 0f);
                                                            stamps.AlterContents();

                                                            float ad2x = 0;
                                                            float ad2y = 0;
                                                            int ad2fontsize = 0;
                                                            string ad2fonttype = "";

                                                            string address2 = iniCoordinate.GetValue("Address2field", "SubmittalDocCoverPageFieldsPosition");
                                                            if (address2 != "")
                                                            {
                                                                ad2x = Convert.ToSingle(address2.Substring(0, address2.IndexOf(",")));
                                                                spaceindex = address2.IndexOf(",");
                                                                address2 = address2.Substring(spaceindex + 1, address2.Length - (spaceindex + 1));
                                                                ad2y = Convert.ToSingle(address2.Substring(0, address2.IndexOf(",")));
                                                                spaceindex = address2.IndexOf(",");
                                                                address2 = address2.Substring(spaceindex + 1, address2.Length - (spaceindex + 1));
                                                                ad2fontsize = int.Parse(address2.Substring(0, address2.IndexOf(",")));
                                                                spaceindex = address2.IndexOf(",");
                                                                ad2fonttype = address2.Substring(spaceindex + 1, address2.Length - (spaceindex + 1));
                                                            }
                                                            else
                                                            {
                                                                ad2x = 315;
                                                                ad2y = 435;
                                                                ad2fontsize = 16;
                                                                ad2fonttype = "Helvetica";
                                                            }

                                                            Font address2Font = iTextSharp.text.FontFactory.GetFont(ad2fonttype, ad2fontsize, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                                            stamps = writer.CreatePageStamp(page);
                                                            ColumnText.ShowTextAligned(stamps.GetOverContent(),
                                                                    Element.ALIGN_CENTER,
                                                                    new Phrase(Address2, address2Font),
                                                            ad2x, ad2y, 0f);
                                                            stamps.AlterContents();

                                                            float ad3x = 0;
                                                            float ad3y = 0;
                                                            int ad3fontsize = 0;
                                                            string ad3fonttype = "";

                                                            string address3 = iniCoordinate.GetValue("Address3field", "SubmittalDocCoverPageFieldsPosition");
                                                            if (address3 != "")
                                                            {
                                                                ad3x = Convert.ToSingle(address3.Substring(0, address3.IndexOf(",")));
                                                                spaceindex = address3.IndexOf(",");
                                                                address3 = address3.Substring(spaceindex + 1, address3.Length - (spaceindex + 1));
                                                                ad3y = Convert.ToSingle(address3.Substring(0, address3.IndexOf(",")));
                                                                spaceindex = address3.IndexOf(",");
                                                                address3 = address3.Substring(spaceindex + 1, address3.Length - (spaceindex + 1));
                                                                ad3fontsize = int.Parse(address3.Substring(0, address3.IndexOf(",")));
                                                                spaceindex = address3.IndexOf(",");
                                                                ad3fonttype = address3.Substring(spaceindex + 1, address3.Length - (spaceindex + 1));
                                                            }
                                                            else
                                                            {
                                                                ad3x = 315;
                                                                ad3y = 415;
                                                                ad3fontsize = 16;
                                                                ad3fonttype = "Helvetica";
                                                            }

                                                            Font address3Font = iTextSharp.text.FontFactory.GetFont(ad3fonttype, ad3fontsize, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                                            stamps = writer.CreatePageStamp(page);
                                                            ColumnText.ShowTextAligned(stamps.GetOverContent(),
                                                                    Element.ALIGN_CENTER,
                                                                    new Phrase(Address3, address3Font),
                                                            ad3x, ad3y, 0f);
                                                            stamps.AlterContents();


                                                            // The project number reuses the date variables and
                                                            // is drawn as "Project No. " followed by ProjectNum.
                                                            string projectfield = iniCoordinate.GetValue("ProjectNumfield", "SubmittalDocCoverPageFieldsPosition");
                                                            if (projectfield != "")
                                                            {
                                                                dx = Convert.ToSingle(projectfield.Substring(0, projectfield.IndexOf(",")));
                                                                spaceindex = projectfield.IndexOf(",");
                                                                projectfield = projectfield.Substring(spaceindex + 1, projectfield.Length - (spaceindex + 1));
                                                                dy = Convert.ToSingle(projectfield.Substring(0, projectfield.IndexOf(",")));
                                                                spaceindex = projectfield.IndexOf(",");
                                                                projectfield = projectfield.Substring(spaceindex + 1, projectfield.Length - (spaceindex + 1));
                                                                dfontsize = int.Parse(projectfield.Substring(0, projectfield.IndexOf(",")));
                                                                spaceindex = projectfield.IndexOf(",");
                                                                dfonttype = projectfield.Substring(spaceindex + 1, projectfield.Length - (spaceindex + 1));
                                                            }
                                                            else
                                                            {
                                                                dx = 315;
                                                                dy = 210;
                                                                dfontsize = 12;
                                                                dfonttype = "Helvetica";
                                                            }
                                                            Font projectFont = iTextSharp.text.FontFactory.GetFont(dfonttype, dfontsize, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                                            stamps = writer.CreatePageStamp(page);
                                                            ColumnText.ShowTextAligned(stamps.GetOverContent(),
                                                                    Element.ALIGN_CENTER,
                                                                    new Phrase("Project No. " + ProjectNum, projectFont),
                                                            dx, dy, 0f);
                                                            stamps.AlterContents();

                                                            // The submitter, email and heading use fixed
                                                            // positions and fonts; none of them is read from the
                                                            // coordinate ini.
                                                            float sx = 315;
                                                            float sy = 306;
                                                            int sfontsize = 10;
                                                            string sfonttype = "Helvetica";


                                                            Font submitterFont = iTextSharp.text.FontFactory.GetFont(sfonttype, sfontsize, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                                            stamps = writer.CreatePageStamp(page);
                                                            ColumnText.ShowTextAligned(stamps.GetOverContent(),
                                                                    Element.ALIGN_CENTER,
                                                                    new Phrase(submitter, submitterFont),
                                                            sx, sy, 0f);
                                                            stamps.AlterContents();

                                                            // Same rule as on the HTML cover: a value is drawn
                                                            // only when it starts with "Email: ", and it is
                                                            // drawn without that prefix.
                                                            emailIndex = SalesmanEmail.IndexOf("Email: ");
                                                            if (emailIndex == 0)
                                                            {
                                                                sx = 315;
                                                                sy = 295;
                                                                sfontsize = 10;
                                                                sfonttype = "Helvetica";
                                                                Font emailFont = iTextSharp.text.FontFactory.GetFont(sfonttype, sfontsize, iTextSharp.text.Font.BOLD, BaseColor.Black);

                                                                stamps = writer.CreatePageStamp(page);
                                                                ColumnText.ShowTextAligned(stamps.GetOverContent(),
                                                                        Element.ALIGN_CENTER,
                                                                        new Phrase(SalesmanEmail.Substring(7), emailFont),
                                                                sx, sy, 0f);
                                                                stamps.AlterContents();
                                                            }

                                                            sx = 315;
                                                            sy = 240;
                                                            sfontsize = 12;
                                                            sfonttype = "Helvetica";
                                                            // Same heading choice as on the HTML cover, but
                                                            // drawn on its own, without " for the Project".
                                                            string cutshetData = "";
                                                            if (cutsettype == "Y")
                                                            {
                                                                if (ommanual == "Yes")
                                                                {
                                                                    cutshetData = "Operation & Maintenance Manuals";
                                                                }
                                                                else
                                                                {
                                                                    cutshetData = "Equipment Submittal";
                                                                }

                                                            }
                                                            else
                                                            {
                                                                cutshetData = "";
                                                            }
                                                            Font headingFont = iTextSharp.text.FontFactory.GetFont(sfonttype, sfontsize, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                                            stamps = writer.CreatePageStamp(page);
                                                            ColumnText.ShowTextAligned(stamps.GetOverContent(),
                                                                    Element.ALIGN_CENTER,
                                                                    new Phrase(cutshetData, headingFont),
                                                            sx, sy, 0f);
                                                            stamps.AlterContents();



                                                        }
                                                        else
                                                        {
                                                            // Later pages of a DMM document get the top label
                                                            // only for DMM-ELINE-PART items. They get the page
                                                            // label when Show_Page_Number is "Yes".
                                                            Font font = iTextSharp.text.FontFactory.GetFont("Helvetica", 12, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                                            stamps = writer.CreatePageStamp(page);

                                                            if (Dnopartnumber && show_Partnumber == "Yes" && Show_Top_Part_Number == "Yes")
                                                                ColumnText.ShowTextAligned(stamps.GetOverContent(),
                                                                        Element.ALIGN_CENTER,
                                                                        new Phrase(strDispPart, font),
                                                                300f, 770f, 0f);

                                                            if (Show_Page_Number == "Yes")
                                                                ColumnText.ShowTextAligned(stamps.GetUnderContent(),
                                                                    Element.ALIGN_LEFT,
                                                                    new Phrase("Page " + pagenumber, font),
                                                            x, y, 0f);
                                                            stamps.AlterContents();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Font font = iTextSharp.text.FontFactory.GetFont("Helvetica", 12, iTextSharp.text.Font.BOLD, BaseColor.Black);
                                                        stamps = writer.CreatePageStamp(page);

                                                        // Ordinary cut sheets get the top label when both
                                                        // Show_Top_Part_Number and show_Partnumber are
                                                        // "Yes". When Show_Page_Number is "Yes", they also
                                                        // get a left-aligned page label drawn under the page
                                                        // content.
                                                        if (writecutsheetpages && Show_Top_Part_Number == "Yes" && show_Partnumber == "Yes")
                                                            ColumnText.ShowTextAligned(stamps.GetOverContent(),
                                                                    Element.ALIGN_CENTER,
                                                                    new Phrase(strDispPart, font),
                                                            300f, 770f, 0f);
                                                        if (Show_Page_Number == "Yes")
                                                            ColumnText.ShowTextAligned(stamps.GetUnderContent(),
                                                                Element.ALIGN_LEFT,
                                                                new Phrase("Page " + pagenumber, font),
                                                        x, y, 0f);
                                                        stamps.AlterContents();
                                                    }

                                                    writer.AddPage(page);
                                                    // pagenumber advances once for each copied page,
                                                    // even when no label is drawn on it.
                                                    pagenumber++;
                                                }

                                                // Closing the document finishes this item's temp
                                                // copy before Merge reads it, and only after that is
                                                // the contents row appended.
                                                doc.Close();
                                                srcReader.Close();
                                                ole_con.Close();
                                                txbTOC.Append(sbDataBinding);
                                            }
                                            catch (Exception)
                                            {
                                                // The file is skipped, the run goes on, and no TOC
                                                // entry is written for it. Its reader, its copy's
                                                // file and the database connection are released.
                                                if (srcReader != null) srcReader.Close();
                                                if (writer != null) writer.Os.Close();
                                                ole_con.Close();
                                                // The report line names the program hint, if any,
                                                // and the Items part number. The path line follows,
                                                // with the encrypted-file text on a line of its own
                                                // when strErrText contains "Error".
                                                listOfBadFiles.Add("Project " + WORKNUM + "  Line " + LCT + " " + openWithText + itemPartNo);
                                                if (strErrText.IndexOf("Error") > 0)
                                                {
                                                    listOfBadFiles.Add("Source Path " + originalpath);
                                                    listOfBadFiles.Add(strErrText);
                                                }
                                                else
                                                {
                                                    listOfBadFiles.Add("Source Path " + originalpath + " Not Found.");
                                                }
                                                // Marks the run as failed so no close timer starts,
                                                // while the loop goes on with the next Items row.
                                                haserrorOccured = true;
                                                DisplayErrorLogsInWindow("");
                                                DisplayErrorLogsInWindow(openWithText + "Project " + WORKNUM + "  Line " + LCT + " " + "Part number " + itemPartNo);
                                                if (strErrText.IndexOf("Error") > 0)
                                                {
                                                    DisplayErrorLogsInWindow("Source Path " + originalpath);
                                                    DisplayErrorLogsInWindow(strErrText);
                                                }
                                                else
                                                {
                                                    DisplayErrorLogsInWindow("Source Path " + originalpath + " Not Found.");
                                                }
                                                DisplayLogsInWindow("");

                                            }
                                        }
                                        NOCUTSHEET = "";
                                    }
                                }
                            }
                            else
                            {


                                // A row that is not printed still gets a contents line when its
                                // TOC flag is "True", with an empty page cell. DMM is always false
                                // here, so the first cell shows the fdesc text before the pipe.
                                if (TOC == "True")
                                {

                                    sbDataBinding.Append("<tr><td width=" + percentage2 + "><h6>");
                                    if (!DMM || Partnumber == "DMM-ELINE-PART")
                                    {
                                        string fdesc1 = Convert.ToString(odt.Rows[i]["fdesc"]);
                                        int index1 = fdesc1.IndexOf("|");
                                        if (index1 > 0)
                                        {
                                            fdesc1 = fdesc1.Substring(0, index1);
                                            sbDataBinding.Append(fdesc1);
                                        }
                                    }
                                    else
                                        sbDataBinding.Append("");
                                    sbDataBinding.Append("</h6></td>");
                                    sbDataBinding.Append("<td width=" + percentage2 + "><h6>");
                                    string fname2 = Convert.ToString(odt.Rows[i]["fdesc"]).Trim();
                                    int pipeindex = fname2.IndexOf("|");
                                    int length = fname2.Length;
                                    // write description to table of contents
                                    int rightIndex = length - pipeindex - 1;
                                    if (bom == "Yes" && Partnumber == "DMM-CSP-PROPOSAL")
                                    {
                                        sbDataBinding.Append("Bill of Materials");
                                    }
                                    else
                                    {
                                        if (pipeindex > 0)
                                        {
                                            fname2 = fname2.Substring(pipeindex + 1, rightIndex).Trim();
                                            sbDataBinding.Append(fname2);
                                        }
                                        else
                                            sbDataBinding.Append(fname2);
                                    }

                                    sbDataBinding.Append("</h6></td>");
                                    sbDataBinding.Append("<td align=right><h6>");
                                    sbDataBinding.Append("</h6></td></tr>");
                                    txbTOC.Append(sbDataBinding);
                                }



                            }
                            // i advances at the bottom for every row, including rows that print
                            // nothing.
                            i++;
                        }
                        txbTOC.Append("</table>");
                        // The contents page is built after the loop, once every page number is
                        // known. In create mode it gets order 2, after the generated cover, or
                        // order 3 when a row marked COVER PAGE was seen.
                        string coverpage2 = CreateTOC(txbTOC.ToString());
                        if (action.ToLower() == "create submittal doc")
                        {
                            mergeFiles.Add(coverpage2);
                            if (coverpage) orderedFiles.Add(new FileList() { filePath = coverpage2, order = 2 }); else orderedFiles.Add(new FileList() { filePath = coverpage2, order = 3 });
                            // OrderBy is stable, so equal orders keep the order they were added
                            // in. With no generated cover queued, the items have orders 3, 4 and 5
                            // and the contents page, added last, also has 3, giving item 1,
                            // contents, item 2, item 3. With the generated cover, the order is the
                            // cover, then the contents page, then the items.
                            mergeFiles = orderedFiles.OrderBy(f => f.order).Select(f => f.filePath).ToList<string>();
                        }

                        // In view mode, mergeFiles holds only the item files in the order they were
                        // added.
                        Merge(mergeFiles, reportpaths);

                        DisplayLogsInWindow("");
                        DisplayLogsInWindow("File generated successfully..!");
                        // Opens the merged PDF in its associated program.
                        Process.Start(reportpaths);

                        // Written after the merge, so the window text passed in includes every
                        // item's log lines.
                        ErrorHandiling.ErrorLog.LogFileWrite(null, logpath, "", !haserrorOccured, GetRichTextBoxValue());

                        // With CreateTxtforMissingFiles "Yes" and at least one missing or failed
                        // entry, writes Submittal_<timestamp>.txt in the temp folder and opens it.
                        // The file lists the missing items under a heading, then a blank line,
                        // then the failed documents.
                        string crtTXT = ini.GetValue("CreateTxtforMissingFiles", "SubmittalDoc");
                        if (crtTXT == "Yes")
                        {
                            if (listMissingFile.Count > 0 || listOfBadFiles.Count > 0)
                            {
                                string missingName = "Submittal_" + datenow;
                                string txtpath = System.IO.Path.GetTempPath() + missingName + ".txt";
                                string contents = "Missing Items" + Environment.NewLine + "----------------" + Environment.NewLine;
                                FileStream fs = null;
                                StreamWriter w = null;
                                if (listMissingFile.Count > 0)
                                {
                                    for (int k = 0; k < listMissingFile.Count; k++)
                                    {
                                        string data = listMissingFile[k];
                                        contents = contents + data + "\r\n";
                                    }
                                }
                                if (listOfBadFiles.Count > 0)
                                {
                                    contents = contents + Environment.NewLine;
                                    for (int k = 0; k < listOfBadFiles.Count; k++)
                                    {
                                        string data = listOfBadFiles[k];
                                        contents = contents + data + "\r\n";
                                    }
                                }
                                // contents always begins with the heading, so this check passes
                                // whenever the block is reached.
                                if (!string.IsNullOrWhiteSpace(contents))
                                {
                                    FileInfo aFile = new FileInfo(txtpath);
                                    if (aFile.Exists)//check the file exists or not
                                        File.Delete(txtpath);//if exists delete the file
                                    fs = aFile.Create();
                                    w = new StreamWriter(fs);
                                    w.WriteLine(contents);
                                    if (w != null)
                                        w.Close();
                                    if (fs != null)
                                        fs.Close();
                                    Process.Start(txtpath);
                                }
                            }
                        }

                        if (!haserrorOccured)
                        {
                            StartTimer();
                        }
                    }
                    else
                    {
                        DisplayErrorLogsInWindow("");
                        DisplayErrorLogsInWindow("No data found for part number(s).");
                    }

                }
                else if (action.ToLower() == "importlist")
                {
                    // Reads the file at ImportFilePathandFileName through ReadExcel. The sheet's
                    // header row must name every column read below; a missing column throws into
                    // the catch and fails the run.
                    try
                    {
                        string path1 = ini.GetValue("DataLocation", "SubmittalDoc");
                        string importFilePath = ini.GetValue("ImportFilePathandFileName", "SubmittalDoc");
                        string filePath = importFilePath;
                        DataTable dt = new DataTable();
                        dt = ReadExcel(filePath);
                        // For each spreadsheet row, the part is updated if it exists and added if
                        // not. A row that the database does not take is reported and fails the run.
                        if (dt.Rows.Count > 0)
                        {
                            int key = 0;
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                string partnumber = Convert.ToString(dt.Rows[i]["PartNumber"]);
                                DisplayLogsInWindow("Item Part " + partnumber);
                                key = SelectAnItem(partnumber);
                                bool val = false;
                                string manufacturer = Convert.ToString(dt.Rows[i]["Manufacturer"]);
                                string DisplayPtNum = Convert.ToString(dt.Rows[i]["DisplayPtNum"]);
                                string description = Convert.ToString(dt.Rows[i]["Description"]);
                                // The folder is wrapped in backslashes, so LowlevelDataPath
                                // "Pumps" is stored as "\Pumps\" and sits between the root and the
                                // file name when the path is joined later. An empty cell gives two
                                // backslashes.
                                string sourcepath = "\\" + dt.Rows[i]["LowlevelDataPath"] + "\\";
                                string documentfilename = Convert.ToString(dt.Rows[i]["DocumentFileName"]);
                                string startpageno = Convert.ToString(dt.Rows[i]["StartPageNo"]);
                                string pagecnt = Convert.ToString(dt.Rows[i]["PageCount"]);
                                string pctreduc = Convert.ToString(dt.Rows[i]["percentagereduction"]);
                                string specialinst = Convert.ToString(dt.Rows[i]["SpecialInstructions"]);
                                string http = Convert.ToString(dt.Rows[i]["HTTP"]);
                                string desc1 = Convert.ToString(dt.Rows[i]["Document1Desription"]);
                                string omman = Convert.ToString(dt.Rows[i]["OMManuals"]);
                                string ommanpath = Convert.ToString(dt.Rows[i]["OMManualPath"]);
                                string desc2 = Convert.ToString(dt.Rows[i]["Document2Desription"]);
                                // SelectAnItem returns 0 both for a missing part and for a lookup
                                // error, and either one leads to an insert.
                                if (key != 0)
                                {
                                    val = UpdateItem(key, manufacturer, DisplayPtNum, partnumber, description, sourcepath, documentfilename, startpageno, pagecnt, pctreduc, specialinst, http, desc1, omman, ommanpath, desc2);
                                }
                                else if (key == 0)
                                {
                                    val = AddNewItem(manufacturer, DisplayPtNum, partnumber, description, sourcepath, documentfilename, startpageno, pagecnt, pctreduc, specialinst, http, desc1, omman, ommanpath, desc2);
                                }
                                if (!val)
                                {
                                    haserrorOccured = true;
                                    DisplayErrorLogsInWindow("Item Part " + partnumber + " Failed..!!");
                                }
                            }
                            // key here belongs to the last row only, so the message describes only
                            // that row, and is left out when any row failed.
                            if (haserrorOccured)
                            {
                                ProgressBarStop(this.progressBar1);
                            }
                            else if (key != 0)
                            {
                                DisplayLogsInWindow("Item Part updated successfully..!!");
                                ProgressBarStop(this.progressBar1);
                            }
                            else
                            {
                                DisplayLogsInWindow("Item Part added successfully..!!");
                                ProgressBarStop(this.progressBar1);
                            }
                        }

                    }
                    catch (Exception)
                    {
                        haserrorOccured = true;
                        DisplayErrorLogsInWindow("");
                        DisplayErrorLogsInWindow("Something went wrong, Please try again later.");
                    }
                    // Logged after every row has been tried, whatever the outcome. An empty sheet
                    // counts as success and starts the timer.
                    ErrorHandiling.ErrorLog.LogFileWrite(null, logpath, "", !haserrorOccured, GetRichTextBoxValue());
                    if (!haserrorOccured)
                    {
                        StartTimer();
                    }
                }
                else
                {
                    DisplayErrorLogsInWindow("");
                    DisplayErrorLogsInWindow("Invalid file..!");
                }
            }
            catch (Exception ex)
            {
                // Reached by exceptions outside the branch-level handlers, such as a failed DBF
                // read or a missing DBF column. The run ends with the window left open.
                DisplayErrorLogsInWindow("");
                DisplayErrorLogsInWindow(ex.Message);
                ProgressBarStop(this.progressBar1);
                DisplayErrorLogsInWindow("-----------------------");
                DisplayErrorLogsInWindow("Application execution stopped !");
                ErrorHandiling.ErrorLog.LogFileWrite(ex, logpath, "", false, GetRichTextBoxValue());
            }
        }

        public string CreateCover(string strData)
        {
            // Renders simple HTML into an A4 PDF with HtmlWorker and returns the path of a new
            // temp file. GetTempFileName creates an empty file, which FileMode.Create then
            // overwrites. The writer is attached before Open, and Close finishes the file.
            StringReader sr = new StringReader(strData);

            string sWebRootFolder = Path.GetTempFileName();
            var fs = new FileStream(sWebRootFolder, FileMode.Create);
            var doc = new Document(PageSize.A4);
            var parser = new HtmlWorker(doc);
            parser.Style = HeadingSizes();
            PdfWriter.GetInstance(doc, fs);
            doc.Open();
            parser.Parse(sr);
            doc.Close();
            return sWebRootFolder;
        }

        /// <summary>
        /// The heading sizes of iTextSharp's HTML parser (h2 18 pt, h3 14 pt, h6 8 pt), which
        /// iTextSharp.LGPLv2.Core's HtmlWorker would otherwise take as 5, 4 and 1 pt.
        /// </summary>
        static StyleSheet HeadingSizes()
        {
            var style = new StyleSheet();
            style.LoadTagStyle("h2", "size", "18pt");
            style.LoadTagStyle("h3", "size", "14pt");
            style.LoadTagStyle("h6", "size", "8pt");
            return style;
        }

        public string CreateTOC(string strData)
        {
            // Follows the same steps as CreateCover, for the contents table. The document adds
            // further A4 pages when the table runs past one.
            StringReader sr = new StringReader(strData);

            string sWebRootFolder = Path.GetTempFileName();
            var fs = new FileStream(sWebRootFolder, FileMode.Create);
            var doc = new Document(PageSize.A4);
            var parser = new HtmlWorker(doc);
            parser.Style = HeadingSizes();
            PdfWriter.GetInstance(doc, fs);
            doc.Open();
            parser.Parse(sr);
            doc.Close();
            return sWebRootFolder;
        }

        /// <summary>
        /// Appends every page of each input in list order to OutFile, and deletes each input after
        /// it is copied. An input that fails to open is skipped silently and left on disk; this is
        /// how the cover, queued once for each item, is copied only once.
        /// </summary>
        public static void Merge(List<string> InFiles, string OutFile)
        {
            // PdfCopy copies each page at its own size, so the output can mix page sizes. The
            // using blocks close the copy, the document and the stream when all inputs are done.
            using (FileStream stream = new FileStream(OutFile, FileMode.Create))
            using (Document doc = new Document())
            using (PdfCopy pdf = new PdfCopy(doc, stream))
            {

                doc.Open();

                PdfReader reader = null;
                PdfImportedPage page = null;

                InFiles.ForEach(file =>
                {
                    try
                    {
                        reader = new PdfReader(file);

                        for (int i = 0; i < reader.NumberOfPages; i++)
                        {
                            // PdfReader numbers pages from 1, hence i + 1.
                            page = pdf.GetImportedPage(reader, i + 1);
                            pdf.AddPage(page);
                        }
                        // Frees the reader's resources held by the copy before the next input is
                        // opened.
                        pdf.FreeReader(reader);
                        reader.Close();
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                        if (reader != null) reader.Close();
                    }
                });
            }
        }

        /// <summary>
        /// To ReadDBFUsingOleDB
        /// </summary>
        /// <param name="DBFFileLocation"></param>
        /// <returns></returns>
        public DataTable ReadDBFUsingOleDB(string DBFFileLocation)
        {
            // Opens the line-item table through OLE DB and loads every row sorted by lct. The
            // DocumentDatabasedbconndbfProvider value is the rest of the connection string after
            // "Provider=", used as a format pattern whose {0} receives DataLocation. For example,
            // a value ending in "Data Source={0};" gets the folder inserted at that point.
            string path = Path.Combine(System.IO.Path.GetTempPath(), "SubmittalDoc.ini");
            Ini ini = new Ini(path);

            string dbconnProvider2, path1, fileName = "";
            dbconnProvider2 = ini.GetValue("DocumentDatabasedbconndbfProvider", "SubmittalDoc");
            path1 = ini.GetValue("DataLocation", "SubmittalDoc");
            fileName = ini.GetValue("DocumentDatabaseDbfFileName", "SubmittalDoc");

            DisplayLogsInWindow("Reading " + fileName + " file");
            string con = "Provider=" + dbconnProvider2;
            con = string.Format(con, path1);
            OleDbConnection connection = new OleDbConnection(con);
            // The table name is the DocumentDatabaseDbfFileName value, inserted into the SQL
            // exactly as stored.
            OleDbCommand command = new OleDbCommand("select * from " + fileName + " order by lct", connection);
            connection.Open();
            DataTable dt = new DataTable();
            dt.Load(command.ExecuteReader());
            connection.Close();
            return dt;
        }

        /// <summary>
        /// //Display logs in InvokeRequired
        /// </summary>

        delegate void SetLogCallback(string text);

        /// <summary>
        /// Appends a line and colours it red. When called from the worker thread it calls itself
        /// again through Invoke on the UI thread, which blocks the worker until the line is
        /// written. Find selects matching text so that SelectionColor can recolour it.
        /// </summary>
        private void DisplayErrorLogsInWindow(string error)
        {
            if (this.panel.InvokeRequired)
            {
                SetLogCallback f = new SetLogCallback(DisplayErrorLogsInWindow);
                Invoke(f, new object[] { error });
            }
            else
            {
                this.richTextBox1.AppendText(error + System.Environment.NewLine);
                this.richTextBox1.Find(error + System.Environment.NewLine);
                this.richTextBox1.SelectionColor = System.Drawing.Color.Red;
            }
        }

        delegate string SetLogCallbackText();
        /// <summary>
        /// Returns the log text, read on the UI thread when called from the worker. Invoke returns
        /// an object, which is turned back into a string.
        /// </summary>
        private string GetRichTextBoxValue()
        {
            if (this.panel.InvokeRequired)
            {
                SetLogCallbackText d = new SetLogCallbackText(GetRichTextBoxValue);
                return Convert.ToString(Invoke(d));
            }
            else
            {
                return this.richTextBox1.Text;
            }
        }

        /// <summary>
        /// Green counterpart of DisplayErrorLogsInWindow, with the same Invoke handling.
        /// </summary>
        private void DisplayLogsInWindow(string log)
        {
            if (panel.InvokeRequired)
            {
                SetLogCallback f = new SetLogCallback(DisplayLogsInWindow);
                Invoke(f, new object[] { log });
            }
            else
            {
                richTextBox1.AppendText(log + Environment.NewLine);
                richTextBox1.Find(log + Environment.NewLine);
                richTextBox1.SelectionColor = System.Drawing.Color.Green;
            }
        }

        /// <summary>
        /// Requests cancellation and then exits the application at once, whether or not the worker
        /// has finished.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            backgroundWorker1.CancelAsync();
            Application.Exit();
        }
        delegate void StopProgressBar(ProgressBar ctrl);
        /// <summary>
        /// Turns the marquee into a still, continuous bar, using Invoke from the worker like the
        /// log helpers do. It is called by the import branch and by the outer catch.
        /// </summary>
        private void ProgressBarStop(ProgressBar ctrl)
        {
            if (this.progressBar1.InvokeRequired)
            {
                StopProgressBar f = new StopProgressBar(this.ProgressBarStop);
                Invoke(f, new object[] { ctrl });
            }
            else
            {
                progressBar1.Style = ProgressBarStyle.Continuous;
                ctrl.MarqueeAnimationSpeed = 0;
            }
        }

        /// <summary>
        /// Attached in Load. When the run reports that it was cancelled, this stops the marquee and
        /// logs a line; otherwise it does nothing.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                progressBar1.Style = ProgressBarStyle.Continuous;
                progressBar1.MarqueeAnimationSpeed = 0;
                DisplayLogsInWindow("Application process stoped !");
            }
        }
        delegate void ShowCheckBoxControll(CheckBox ctrl);

        /// <summary>
        /// Checking the box copies the log as it stands at that moment, one line per log line;
        /// lines written later are not copied until the box is checked again. Unchecking clears the
        /// whole clipboard, not only this text.
        /// </summary>
        private void checkBoxCopyToClipBoard_CheckedChanged(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            if (checkBoxCopyToClipBoard.CheckState == CheckState.Checked)
            {
                foreach (string s in richTextBox1.Lines)
                    sb.AppendLine(s);

                Clipboard.SetText(sb.ToString());
            }
            else if (checkBoxCopyToClipBoard.CheckState == CheckState.Unchecked)
            {
                Clipboard.Clear();
            }
        }

        /// <summary>
        /// To timer to stop appilication
        /// </summary>
        private void StartTimer()
        {
            // Starts closeTimer, which calls CloseApplication after 15 seconds and then every 15
            // seconds after that. Any error while creating the timer is ignored, which leaves the
            // window open.
            try
            {
                DisplayLogsInWindow("");
                DisplayLogsInWindow("Application will be closed automatically");
                closeTimer = new System.Threading.Timer(CloseApplication, null, 15000, 15000);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs on a thread-pool timer thread and asks the application to exit.
        /// </summary>
        private void CloseApplication(Object state)
        {
            Application.Exit();
        }

        /// <summary>
        /// Reads Sheet1 of the workbook with the first row as headers. An error, such as a missing
        /// workbook or sheet, is passed on to the import, which reports it.
        /// </summary>
        public DataTable ReadExcel(string fileName)
        {
            // Reuses the Items provider setting for the workbook, followed by the workbook path
            // and the Excel 12.0 extended properties.
            string path = Path.Combine(System.IO.Path.GetTempPath(), "SubmittalDoc.ini");
            Ini ini = new Ini(path);
            string dbconnProvider = ini.GetValue("DocumentDatabasedbconnProvider", "SubmittalDoc");

            string connStr = string.Empty;
            DataTable data = new DataTable();

            //customizing connection string
            connStr = "Provider=" + dbconnProvider + "Data Source=" + fileName + ";Extended Properties='Excel 12.0;HDR=YES';";

            // Fill opens and closes the connection by itself, and the using block disposes it
            // afterwards.
            using (OleDbConnection conn = new OleDbConnection(connStr))
            {
                try
                {
                    OleDbDataAdapter da = new OleDbDataAdapter("select * from [Sheet1$]", conn);
                    da.Fill(data);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return data;
        }

        public static bool SendMail(string file)
        {
            // Sends the file as an attachment from the smtpacct address to sendto through the smtp
            // host, logging in with smtpacct and smtppswd. Returns false without sending when any
            // of those four settings is blank, and also returns false on any error.
            string path = Path.Combine(System.IO.Path.GetTempPath(), "SubmittalDoc.ini");
            Ini ini = new Ini(path);

            string company = ini.GetValue("company", "SubmittalDoc");
            string companycode = ini.GetValue("companycode", "SubmittalDoc");
            string smtp = ini.GetValue("smtp", "SubmittalDoc");
            string smtpacct = ini.GetValue("smtpacct", "SubmittalDoc");
            string smtppswd = ini.GetValue("smtppswd", "SubmittalDoc");
            string sendto = ini.GetValue("sendto", "SubmittalDoc");
            string partnumber = ini.GetValue("PartNumber", "SubmittalDoc");
            string manufacturer = ini.GetValue("Manufacturer", "SubmittalDoc");
            string displayPtNum = ini.GetValue("DisplayPtNum", "SubmittalDoc");
            string docfilename = ini.GetValue("DocumentFileName", "SubmittalDoc");
            string startpageno = ini.GetValue("StartPageNo", "SubmittalDoc");
            string pagecnt = ini.GetValue("PageCount", "SubmittalDoc");

            try
            {
                if (string.IsNullOrWhiteSpace(smtp) || string.IsNullOrWhiteSpace(smtpacct) || string.IsNullOrWhiteSpace(smtppswd) || string.IsNullOrWhiteSpace(sendto))
                {
                    return false;
                }
                MailMessage msg = new MailMessage();
                SmtpClient client = new SmtpClient(smtp);
                msg.From = new MailAddress(smtpacct);
                // sendto may hold several addresses separated by commas, since
                // MailAddressCollection.Add accepts that form.
                msg.To.Add(sendto);
                // The subject carries eight ini values joined by "~". For example, company A, code
                // B, part P1, manufacturer M, display D, file F, start 1 and count 2 give
                // "A~B~P1~M~D~F~1~2". An empty value leaves two tildes side by side.
                msg.Subject = company + "~" + companycode + "~" + partnumber + "~" + manufacturer + "~" + displayPtNum + "~" + docfilename + "~" + startpageno + "~" + pagecnt;
                msg.Body = "mail from PririRen...!";
                Attachment att = new Attachment(file);
                msg.Attachments.Add(att);

                client.Credentials = new
                 System.Net.NetworkCredential(smtpacct, smtppswd);
                client.Send(msg);
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        //ftp function

        public static bool ftpTransfer(string[] strFiles)
        {
            try
            {
                bool value = true;
                string path = Path.Combine(System.IO.Path.GetTempPath(), "SubmittalDoc.ini");
                Ini ini = new Ini(path);

                string ftpsite = ini.GetValue("ftpsite", "SubmittalDoc");
                string ftpacct = ini.GetValue("ftpacct", "SubmittalDoc");
                string ftppswrd = ini.GetValue("ftppswrd", "SubmittalDoc");
                string ftpsubfolder = ini.GetValue("ftpsubfolder", "SubmittalDoc");
                string companycode = ini.GetValue("companycode", "SubmittalDoc");
                string partnumber = ini.GetValue("PartNumber", "SubmittalDoc");
                string fullpath = companycode + "_" + partnumber + ".pdf";
                if (string.IsNullOrWhiteSpace(ftpsite) || string.IsNullOrWhiteSpace(ftpacct) || string.IsNullOrWhiteSpace(ftppswrd) || string.IsNullOrWhiteSpace(ftpsubfolder))
                {
                    value = false;
                    return false;
                }
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new System.Net.NetworkCredential(ftpacct, ftppswrd);
                    for (int i = 0; i < strFiles.Length; i++)
                    {
                        // Only the exact extension ".pdf" keeps the name ending .pdf; every other
                        // file, such as the text side-car, is named .txt. For example, code C1 and
                        // part P9 give C1_P9.pdf and C1_P9.txt.
                        string extension = Path.GetExtension(strFiles[i]);
                        if (extension == ".pdf")
                            fullpath = companycode + "_" + partnumber + ".pdf";
                        else
                            fullpath = companycode + "_" + partnumber + ".txt";
                        client.UploadFile("ftp://" + ftpsite + "/" + ftpsubfolder + "/" + fullpath, "STOR", strFiles[i]);
                    }
                    return value;

                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// To download User URL Link THis is to save files from URLs locally and then convert locally
        /// </summary>
        /// <param name="urlAddress"></param>
        /// <returns></returns>
        public string DownloadFile(string urlAddress)
        {
            // Saves the content at the URL as <n>downloadPDF.pdf in the temp folder. n comes from
            // the shared counter MyGlobals.idownloadfilenames, read and then advanced so each
            // download in the run gets its own name. The name always ends in .pdf, so callers'
            // extension checks treat a download as a PDF. A failed download throws to the caller.
            string systemPath = System.IO.Path.GetTempPath();
            int counter = MyGlobals.idownloadfilenames;
            MyGlobals.idownloadfilenames++;
            string OutPutFile = systemPath + counter + "downloadPDF.pdf";
            WebClient client = new WebClient();
            client.DownloadFile(urlAddress, OutPutFile);
            return OutPutFile;
        }

        /// <summary>
        /// Disposes the designer container when disposing, then lets the base class dispose the
        /// form and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the bar, log box, clipboard check box, exit button, worker and panel, and docks
        /// the log box to fill the panel. It wires DoWork, ProgressChanged, the button, the check
        /// box and Load; RunWorkerCompleted is attached later, in Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.checkBoxCopyToClipBoard = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.panel = new System.Windows.Forms.Panel();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(25, 27);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(639, 49);
            this.progressBar1.TabIndex = 2;
            // 
            // richTextBox1
            // 
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox1.Location = new System.Drawing.Point(0, 0);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(638, 270);
            this.richTextBox1.TabIndex = 3;
            this.richTextBox1.Text = "";
            // 
            // checkBoxCopyToClipBoard
            // 
            this.checkBoxCopyToClipBoard.AutoSize = true;
            this.checkBoxCopyToClipBoard.Location = new System.Drawing.Point(25, 359);
            this.checkBoxCopyToClipBoard.Name = "checkBoxCopyToClipBoard";
            this.checkBoxCopyToClipBoard.Size = new System.Drawing.Size(108, 17);
            this.checkBoxCopyToClipBoard.TabIndex = 7;
            this.checkBoxCopyToClipBoard.Text = "Copy to clipboard";
            this.checkBoxCopyToClipBoard.UseVisualStyleBackColor = true;
            this.checkBoxCopyToClipBoard.CheckedChanged += new System.EventHandler(this.checkBoxCopyToClipBoard_CheckedChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.AutoSize = true;
            this.btnCancel.Location = new System.Drawing.Point(25, 382);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(639, 29);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Exit Application";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            // 
            // panel
            // 
            this.panel.Controls.Add(this.richTextBox1);
            this.panel.Location = new System.Drawing.Point(25, 83);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(638, 270);
            this.panel.TabIndex = 9;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(686, 428);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.checkBoxCopyToClipBoard);
            this.Controls.Add(this.progressBar1);
            this.Name = "Form1";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.SubmittalDoc_Load);
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
