/*
 * Fills Word documents from dBASE tables, driven by an ini file in the temp folder and by a
 * mapping sheet in each listed Excel workbook. Once the form is shown, ProcessExcelFile reads the
 * ini entries, reads each workbook's second sheet through OLE DB, loads each dBASE table named in
 * its column A, and hands them to WriteExcel, which replaces placeholders in the paired Word
 * document and saves it over itself. Rows marked "table" are cut to six columns, reshaped by
 * validateTable into a four-column quote table, and inserted in place of their placeholder through
 * FindReplaceAnywhere. Progress goes to the read-only rich text box and failures also to
 * ExceptionDAL; the shared errorflag decides what ProcessLogout writes and whether the form closes
 * itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;
using System.Runtime.InteropServices;
using System.Data.OleDb;

namespace WordUtility
{
    public partial class WordUtility : Form
    {
        /// <summary>
        /// Reassigned on every GetDataFromDb call; ReadExcel uses its own local connection of the
        /// same name instead of this field.
        /// </summary>
        OleDbConnection con;
        OleDbDataAdapter ad;
        /// <summary>
        /// Set to true by each catch and error branch in this class and never set back to false, so
        /// one failed workbook marks the whole run; ProcessLogout writes Y or N from it and closes
        /// the form only while it is still false.
        /// </summary>
        bool errorflag = false;
        /// <summary>
        /// Filled from the ini's ErrorLogLocation entry and passed as the log folder to the
        /// logerrors calls made after the ini is read; it stays null when no entry read had that
        /// name.
        /// </summary>
        string ErrorLogLocation = null;
        /// <summary>
        /// Block state for validateTable. They are cleared at the start of each call, so a block
        /// left open by one workbook's rows does not hide the next workbook's.
        /// </summary>
        bool flag;
        bool flag1;
        bool flag2;

        #region Form Methods & actions

        /// <summary>
        /// Win32 call that returns the handle of a window's system menu; passing false asks for the
        /// existing menu rather than resetting it, so EnableMenuItem can change its Close entry in
        /// place.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr HWNDValue, bool isRevert);

        /// <summary>
        /// Win32 call that sets the state of one menu item; here it always gets SC_CLOSE and either
        /// MF_DISABLED or MF_ENABLED to turn the window's Close command off or back on.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int EnableMenuItem(IntPtr tMenu, int targetItem, int targetStatus);

        /// <summary>
        /// Win32 system-command identifier of the window's Close command, passed as the item to
        /// EnableMenuItem.
        /// </summary>
        internal const int SC_CLOSE = 0xF060;

        internal const int MF_ENABLED = 0x00000000;
        internal const int MF_GRAYED = 0x00000001;
        internal const int MF_DISABLED = 0x00000002;
        #endregion

        /// <summary>
        /// Error logger shared by all methods; most catch blocks pass the message, the method name,
        /// a short stack fragment, the exception type name and the log folder.
        /// </summary>
        ExceptionDAL objex = new ExceptionDAL();
        /// <summary>
        /// Reads the input ini from the temp folder; ProcessExcelFile checks the same path for
        /// existence before walking this object's dictionary.
        /// </summary>
        IniFile ObjIni = new IniFile(Path.GetTempPath() + "load Word.ini", "load Word");


        /// <summary>
        /// Close is disabled as soon as the window handle exists, so the user cannot close the form
        /// while it works; error paths turn it back on and a clean run closes the form from
        /// ProcessLogout.
        /// </summary>
        public WordUtility()
        {            
            InitializeComponent();
            EnableMenuItem(GetSystemMenu(this.Handle, false), SC_CLOSE, MF_DISABLED);
        }

        /// <summary>
        /// Besides preparing the read-only log box, this ends every running Excel and WINWORD
        /// process, including any the user had open, before any work starts.
        /// </summary>
        private void WordUtility_Load(object sender, EventArgs e)
        {
            richTextBox1.ScrollBars = RichTextBoxScrollBars.Both;
            richTextBox1.ReadOnly = true;
            richTextBox1.ForeColor = Color.Green;
            richTextBox1.AppendText("Application Started...");
            // Find selects the first occurrence of the text and SelectionColor colours that
            // selection; the same pair follows each log line in this class, and because Find
            // searches from the top, a message logged twice recolours its first copy.
            richTextBox1.Find("Application Started...");
            richTextBox1.SelectionColor = System.Drawing.Color.Green;
            foreach (Process proc in Process.GetProcessesByName("Excel"))
                proc.Kill();
            foreach (Process proc in Process.GetProcessesByName("WINWORD"))
                proc.Kill();
        }

        /// <summary>
        /// Shown fires after the form first appears, so the whole job runs here on the UI thread
        /// and this handler returns only when it is done.
        /// </summary>
        private void WordUtility_Shown(object sender, EventArgs e)
        {
            ProcessExcelFile();
        }

        /// <summary>
        /// Runs the job once: checks the ini, reads its entries, processes each listed workbook in
        /// turn and finishes with ProcessLogout, or stops early with Close enabled when the ini or
        /// the error-log folder is missing.
        /// </summary>
        public void ProcessExcelFile()
        {
            string ExcelFileLocation = Path.GetTempPath()+ "load Word.ini";            
            if (!File.Exists(ExcelFileLocation))
            {
                // No log folder is known before the ini is read, so this error is logged to the
                // temp folder.
                objex.logerrors("'load Word' Ini File Not Found in Temp Folder", "ProcessExcelFile", "0", "IniFileNotFound", Path.GetTempPath());
                errorflag = true;
                richTextBox1.AppendText(Environment.NewLine + "Ini File Not Found in Temp Folder" + Environment.NewLine);
                richTextBox1.Find("Ini File Not Found in Temp Folder");
                richTextBox1.SelectionColor = System.Drawing.Color.Red;
                EnableMenuItem(GetSystemMenu(this.Handle, false), SC_CLOSE, MF_ENABLED);
            }
            else
            {               
                string section = string.Empty;
                string key = string.Empty;
                string[] arLocation = null;
                string[] arDBName = null;
                string[] arWordName = null;
                ErrorLogLocation = null;
                int iCount = 0;
                foreach (KeyValuePair<string, string> item in ObjIni.dictionary)
                {
                    // The first four dictionary entries are read, in the order it enumerates them,
                    // and more until ExcelFileName and WordFileName are found. ErrorLogLocation
                    // must be among them; Datalocation is read by section name instead.
                    if (iCount >= 4 && arDBName != null && arWordName != null)
                    {
                        break;
                    }
                    string appkey = item.Key;
                    // Keys are parsed as "[section]key"; e.g. "[load Word]ExcelFileName" gives
                    // section "load Word" and key "ExcelFileName". A key with no ']' makes IndexOf
                    // return -1 and Substring throw, outside any try block here.
                    int closesectionpos = appkey.IndexOf(']');
                    section = item.Key.Substring(1, closesectionpos - 1).Trim();
                    closesectionpos = closesectionpos + 1;
                    key = appkey.Substring(closesectionpos, item.Key.Length - closesectionpos).Trim();
                    // Datalocation is looked up only in the section of the first entry read, and
                    // only its first value, arLocation[0], serves as the folder for every
                    // workbook, document and dBASE table below.
                    if (arLocation == null)
                    {
                        arLocation = ObjIni.GetAllValues(section, "Datalocation");
                    }
                    // Names are matched case-insensitively through ToUpper; a later match among
                    // the entries read overwrites an earlier one.
                    if (key.ToUpper() == "ERRORLOGLOCATION")
                    {
                        ErrorLogLocation = ObjIni.GetValue(section, key);
                    }
                    if (key.ToUpper() == "EXCELFILENAME")
                    {
                        arDBName = ObjIni.GetAllValues(section, key);
                    }
                    if (key.ToUpper() == "WORDFILENAME")
                    {
                        arWordName = ObjIni.GetAllValues(section, key);
                    }
                    iCount++;

                }
                // Directory.Exists returns false for null, so an ini without an ErrorLogLocation
                // entry among those read also lands in this branch.
                if (!Directory.Exists(ErrorLogLocation))
                {
                    errorflag = true;
                    richTextBox1.AppendText(Environment.NewLine);
                    richTextBox1.AppendText("Drive " + ErrorLogLocation + " not found or inaccessible for ErrorLogLocation" + Environment.NewLine);
                    richTextBox1.Find("Drive " + ErrorLogLocation + " not found or inaccessible for ErrorLogLocation");
                    richTextBox1.SelectionColor = System.Drawing.Color.Red;
                    EnableMenuItem(GetSystemMenu(this.Handle, false), SC_CLOSE, MF_ENABLED);
                }
                else
                {
                    richTextBox1.AppendText(Environment.NewLine);
                    richTextBox1.AppendText("Reading Ini File..." + Environment.NewLine);
                    richTextBox1.Find("Reading Ini File..." + Environment.NewLine);
                    richTextBox1.SelectionColor = System.Drawing.Color.Green;
                    // ExcelFileName and WordFileName values are paired by index. A workbook with no
                    // WordFileName of its own gets no document, which WriteExcel logs as an error.
                    for (int i = 0; i < arDBName.Length; i++)
                    {
                        // Values are appended as written, e.g. Datalocation "C:\Data" and value
                        // "Quote.xlsx" give "C:\Data\Quote.xlsx".
                        string excelFilePath = arLocation[0] + "\\" + arDBName[i];
                        string fileExt = string.Empty;
                        string wordfilepath = arLocation[0] + "\\" + (i < arWordName.Length ? arWordName[i] : "");
                        fileExt = Path.GetExtension(excelFilePath); //get the file extension
                        // CompareTo is case-sensitive, so ".XLSX" or ".Xls" takes the rejection
                        // branch below.
                        if (fileExt.CompareTo(".xls") == 0 || fileExt.CompareTo(".xlsx") == 0)
                        {
                            try
                            {
                               
                                if (!File.Exists(excelFilePath))
                                {
                                    objex.logerrors(arDBName[i]+"Excel File Not Found in Given Path " + arLocation[0], "ProcessExcelFile", "", "", ErrorLogLocation.ToString());
                                    errorflag = true;
                                    richTextBox1.AppendText(Environment.NewLine);
                                    richTextBox1.AppendText(arDBName[i] + "Excel File Not Found in Given Path " + arLocation[0] + Environment.NewLine);
                                    richTextBox1.Find(arDBName[i] + "Excel File Not Found in Given Path " + arLocation[0]);
                                    richTextBox1.SelectionColor = System.Drawing.Color.Red;
                                    EnableMenuItem(GetSystemMenu(this.Handle, false), SC_CLOSE, MF_ENABLED);
                                }
                                else
                                {                                   
                                    // Excel is started only to learn the name of the second sheet
                                    // (Sheets is 1-based), then closed without saving;
                                    // Workbooks.Add builds a new workbook from the file, leaving
                                    // the file untouched. A workbook with fewer than two sheets
                                    // throws here and the catch below skips it.
                                    Excel.Application excelApp = new Excel.Application();
                                    Excel.Workbook excelWorkbook = excelApp.Workbooks.Add(excelFilePath);
                                    Excel._Worksheet excelWorksheet = excelWorkbook.Sheets[2];
                                    Excel.Range excelRange = excelWorksheet.UsedRange;
                                    string sheetname = excelWorksheet.Name;
                                    excelApp.Visible = false;
                                    excelWorkbook.Close(false, Type.Missing, Type.Missing);
                                    excelApp.Quit();
                                    // dt holds the mapping sheet, dsDatabase one table per
                                    // distinct column-A name, and dtSelected the six-column rows
                                    // of every "table" entry, merged in sheet order.
                                    DataTable dt = new DataTable();
                                    DataTable dtdatabase = new DataTable();
                                    DataSet dsDatabase = new DataSet();
                                    DataTable dtSelected = new DataTable();
                                    richTextBox1.AppendText(System.Environment.NewLine);
                                    richTextBox1.AppendText("Processing " + arDBName[i] + System.Environment.NewLine);
                                    richTextBox1.Find("Processing " + arDBName[i] + System.Environment.NewLine);
                                    richTextBox1.SelectionColor = System.Drawing.Color.Green;
                                    dt = ReadExcel(excelFilePath, fileExt, sheetname);
                                    richTextBox1.AppendText("Fetching Data from Database..." + System.Environment.NewLine);
                                    richTextBox1.Find("Fetching Data from Database..." + System.Environment.NewLine);
                                    richTextBox1.SelectionColor = System.Drawing.Color.Green;
                                    // j starts at 1 because HDR=NO returns the sheet's first row
                                    // as data, and that row is skipped as a header; column A names
                                    // the dBASE table and column B holds a field name or "table".
                                    for (int j = 1; j < dt.Rows.Count; j++)
                                    {
                                        DataTable dtTemp = new DataTable();
                                        string DbName = dt.Rows[j][0].ToString().Trim();
                                        string table = dt.Rows[j][1].ToString().Trim();
                                        if (DbName.Trim() != null && DbName.Trim() != "")
                                        {
                                            // Only the exact lowercase text "table" sends rows to
                                            // the quote table here, whereas WriteExcel upper-cases
                                            // column B before its own check.
                                            if (table.Trim() == "table")
                                            {


                                                // GetDataFromDb runs for every matching row, even
                                                // when the table is already in dsDatabase; the
                                                // Contains check only keeps the first copy.
                                                dtTemp = GetDataFromDb(DbName, arLocation[0]);
                                                dtTemp.TableName = DbName;
                                                // The copy is needed because the returned table
                                                // still belongs to the DataSet filled inside
                                                // GetDataFromDb, and a DataTable cannot be added to
                                                // a second DataSet.
                                                if (!dsDatabase.Tables.Contains(DbName))
                                                    dsDatabase.Tables.Add(dtTemp.Copy());
                                                // ToTable keeps these six columns in this order and
                                                // does not drop duplicates, so a name marked "table"
                                                // twice adds its rows twice. If a table lacks any of
                                                // the six columns, or GetDataFromDb returned its
                                                // empty table after a failure, ToTable throws and
                                                // the catch below drops this workbook.
                                                DataView view = new DataView(dsDatabase.Tables[DbName]);
                                                DataTable selectedTable = view.ToTable("Selected", false, "MORE", "CQTY", "FDESC", "FDESC2", "CFUNIT", "CFEXTEND");
                                                // The first Merge gives dtSelected its schema; later
                                                // ones append rows, matching columns by name.
                                                dtSelected.Merge(selectedTable);
                                            }
                                            else
                                            {
                                                dtTemp = GetDataFromDb(DbName, arLocation[0]);
                                                dtTemp.TableName = DbName;
                                                if (!dsDatabase.Tables.Contains(DbName))
                                                    dsDatabase.Tables.Add(dtTemp.Copy());
                                            }

                                        }
                                    }
                                    // With no "table" rows dtSelected stays empty, and
                                    // searchAndReplaceInStory then inserts no table for a TABLE
                                    // placeholder.
                                    if (dtSelected.Rows.Count > 0)
                                    {
                                        dtSelected = validateTable(dtSelected);
                                    }
                                    WriteExcel(dsDatabase, dt, wordfilepath, dtSelected);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The catch logs the last eight characters of the stack trace;
                                // Close stays disabled here because the loop goes on to the next
                                // workbook, and only the check after the loop turns it back on.
                                objex.logerrors(ex.Message, "ProcessExcelFile", ex.StackTrace.Substring(ex.StackTrace.Length - 8, 8), ex.GetType().Name, ErrorLogLocation.ToString());
                                errorflag = true;
                                richTextBox1.AppendText(ex.Message + System.Environment.NewLine);
                                richTextBox1.Find(ex.Message);
                                richTextBox1.SelectionColor = System.Drawing.Color.Red;
                            }
                         
                        }
                        else
                        {
                            objex.logerrors("Please choose .xls or .xlsx file only.", "ProcessExcelFile", "", "", ErrorLogLocation.ToString());
                            errorflag = true;
                            richTextBox1.AppendText("Please choose .xls or .xlsx file only." + System.Environment.NewLine);
                            richTextBox1.Find("Please choose .xls or .xlsx file only.");
                            richTextBox1.SelectionColor = System.Drawing.Color.Red;
                        }
                    }
                    richTextBox1.AppendText("Writing Load Excel - Out.ini" + System.Environment.NewLine);
                    richTextBox1.Find("Writing Load Excel - Out.ini" + System.Environment.NewLine);
                    richTextBox1.SelectionColor = System.Drawing.Color.Green;
                    // Close is re-enabled only when something failed; on success ProcessLogout
                    // closes the form itself.
                    if (errorflag)
                    {
                        EnableMenuItem(GetSystemMenu(this.Handle, false), SC_CLOSE, MF_ENABLED);
                    }
                    ProcessLogout();  
                   
                }
            }            
        }

        /// <summary>
        /// Opens the folder as a dBASE IV database through Jet, where each .dbf file is a table,
        /// and returns all rows of the named one. On any failure it logs, sets errorflag and
        /// returns an empty DataTable with no columns.
        /// </summary>
        public DataTable GetDataFromDb(string dbname, string dblocation)
        {
            DataTable dt = new DataTable();
            DataSet ds = new DataSet();
            string query = "";

            try
            {
                con = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source = '" + dblocation + "'; Extended Properties=DBASE IV;");
                con.Open();
                // The name is spliced into the SQL text, so names with file-name-invalid
                // characters, quotes, semicolons or spaces are refused before the query is built;
                // e.g. "QUOTE01" becomes "select * from QUOTE01.dbf".
                if (dbname.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || dbname.IndexOfAny(new[] { '\'', ';', ' ' }) >= 0)
                    throw new ArgumentException("Invalid table name: " + dbname);
                query = "select * from " + dbname + ".dbf";
                ad = new OleDbDataAdapter(query, con);
                ad.Fill(ds);
                con.Close();
                // The returned table stays attached to ds, which is why ProcessExcelFile adds a
                // copy to its own DataSet.
                dt = ds.Tables[0];
            }
            catch (Exception ex)
            {
                objex.logerrors(ex.Message, "GetDataFromDb", ex.StackTrace.Substring(ex.StackTrace.Length - 8, 8), ex.GetType().Name, ErrorLogLocation.ToString());
                richTextBox1.AppendText(System.Environment.NewLine);
                richTextBox1.AppendText(ex.Message + System.Environment.NewLine);
                richTextBox1.Find(ex.Message);
                richTextBox1.SelectionColor = System.Drawing.Color.Red;
                errorflag = true;
            }

            return dt;
        }
        /// <summary>
        /// Reads every cell of one sheet into a DataTable. A failure is logged and an empty
        /// DataTable returned, so the caller's row loop runs zero times.
        /// </summary>
        public DataTable ReadExcel(string filePath, string fileExt, string sheetname)
        {

            string conn = string.Empty;
            DataTable dtexcel = new DataTable();
            DataSet dsexcel = new DataSet();
            string fileName = string.Empty;
            fileName = System.IO.Path.GetFileName(filePath);
            richTextBox1.AppendText("Reading " + fileName + System.Environment.NewLine);
            richTextBox1.Find("Reading " + fileName + System.Environment.NewLine);
            richTextBox1.SelectionColor = System.Drawing.Color.Green;
            // .xls files go through Jet 4.0 and .xlsx files through ACE 12.0. On both paths
            // HDR=NO gives generic column names, which is why callers read cells by index.
            if (fileExt.CompareTo(".xls") == 0)
                conn = @"provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";Extended Properties='Excel 8.0;HDR=NO;IMEX=1';";
            else
                conn = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filePath + ";Extended Properties='Excel 12.0;HDR=NO';"; //for above excel 2007  
            using (OleDbConnection con = new OleDbConnection(conn))
            {
                try
                {

                    // "[Name$]" addresses the whole sheet; the name comes from the Excel interop
                    // read in ProcessExcelFile, so it matches the workbook's own sheet name.
                    OleDbCommand oleAdsheets1 = new OleDbCommand("select * from [" + sheetname + "$]", con);

                    OleDbDataAdapter oleAda = new OleDbDataAdapter(oleAdsheets1);
                    oleAda.Fill(dsexcel);
                    dtexcel = dsexcel.Tables[0];
                }
                catch (Exception ex)
                {
                    objex.logerrors(ex.Message, "ReadExcel", ex.StackTrace.Substring(ex.StackTrace.Length - 8, 8), ex.GetType().Name, ErrorLogLocation.ToString());
                    errorflag = true;
                    richTextBox1.AppendText(ex.Message + System.Environment.NewLine);
                    richTextBox1.Find(ex.Message);
                    richTextBox1.SelectionColor = System.Drawing.Color.Red;
                }
            }
            return dtexcel;
        }

        /// <summary>
        /// Builds a new Word document from filePath, fills each placeholder named in the mapping
        /// sheet, then saves over filePath. Column A gives the table, column B the field or TABLE,
        /// column D the placeholder text; text values come from the first row of the loaded table,
        /// and TABLE placeholders receive the quote table from validateTable.
        /// </summary>
        public void WriteExcel(DataSet dsDatabase, DataTable dtExcel, string filePath, DataTable dataTable)
        {
            try
            {
                Word.Application WordApp = new Word.Application();
                WordApp.ShowAnimation = false;
                WordApp.Visible = false;
                //DOCUMENT SETTINGS
                object missing = System.Reflection.Missing.Value;
                // Documents.Add uses the file as a template for a new document, which becomes the
                // active document FindReplaceAnywhere reaches through app.ActiveDocument.
                Word.Document doc = WordApp.Documents.Add(filePath);
                string filename = System.IO.Path.GetFileName(filePath);
                richTextBox1.AppendText("Writing Data to" + filename + System.Environment.NewLine);
                richTextBox1.Find("Writing Data to" + filename + System.Environment.NewLine);
                richTextBox1.SelectionColor = System.Drawing.Color.Green;

                try
                {
                    // i starts at 1 to skip the same header row ProcessExcelFile skips.
                    for (int i = 1; i < dtExcel.Rows.Count; i++)
                    {
                        string strDbName = dtExcel.Rows[i][0].ToString().Trim(); //Column - A
                        if (strDbName.Trim() != "")
                        {
                            // If no table of that name was loaded, the lookup gives null and the
                            // exception reaches the catch below, ending all remaining sheet rows.
                            // Both branches end with break, so at most one replacement is made per
                            // sheet row, and a table with no rows leaves its placeholder
                            // untouched.
                            for (int j = 0; j < dsDatabase.Tables[strDbName].Rows.Count; j++)
                            {
                                string strTablename = dtExcel.Rows[i][0].ToString(); //Column - A
                                string strDbFieldName = dtExcel.Rows[i][1].ToString(); //Column - B
                                strDbFieldName = strDbFieldName.ToUpper();
                                // The placeholder text from column D is searched for in upper
                                // case.
                                string strWordFieldName = dtExcel.Rows[i][3].ToString(); //Column - D
                                strWordFieldName = strWordFieldName.ToUpper();
                                // Upper-casing lets "table", "Table" or "TABLE" take this branch,
                                // which passes "table" as the replacement so
                                // searchAndReplaceInStory inserts the quote table instead of text.
                                if (strDbFieldName.Trim() == "TABLE")
                                {
                                    try
                                    {
                                        FindReplaceAnywhere(WordApp, strWordFieldName.Trim(), "table", dataTable);
                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        objex.logerrors(ex.Message, "WriteExcel", ex.StackTrace.Substring(ex.StackTrace.Length - 8, 8), ex.GetType().Name, ErrorLogLocation.ToString());
                                        richTextBox1.AppendText(ex.Message + System.Environment.NewLine);
                                        richTextBox1.Find(ex.Message);
                                        richTextBox1.SelectionColor = System.Drawing.Color.Red;
                                        errorflag = true;
                                        break;
                                    }
                                }
                                else if (strDbFieldName != null && strDbFieldName != "" && strWordFieldName != null && strWordFieldName != "" && strTablename != null && strTablename != "")
                                {
                                    try
                                    {

                                        // Only row 0 of the dBASE table supplies values; e.g.
                                        // column B "CUSTNAME" with column D "<<NAME>>" puts row
                                        // 0's CUSTNAME text wherever "<<NAME>>" appears. A field
                                        // name that is not a column throws, and this catch logs it
                                        // and moves to the next sheet row.
                                        FindReplaceAnywhere(WordApp, strWordFieldName.Trim(), dsDatabase.Tables[strDbName].Rows[0][strDbFieldName].ToString(), dataTable);
                                        break;
                                    }

                                    catch (Exception ex)
                                    {
                                        objex.logerrors(ex.Message, "WriteExcel", ex.StackTrace.Substring(ex.StackTrace.Length - 8, 8), ex.GetType().Name, ErrorLogLocation.ToString());
                                        richTextBox1.AppendText(ex.Message + System.Environment.NewLine);
                                        richTextBox1.Find(ex.Message);
                                        richTextBox1.SelectionColor = System.Drawing.Color.Red;
                                        errorflag = true;
                                        break;
                                    }

                                }
                            }
                        }

                    }
                }
                catch (Exception ex)
                {


                    objex.logerrors(ex.Message, "WriteExcel", ex.StackTrace.Substring(ex.StackTrace.Length - 8, 8), ex.GetType().Name, ErrorLogLocation.ToString());
                    richTextBox1.AppendText(ex.Message + System.Environment.NewLine);
                    richTextBox1.Find(ex.Message);
                    richTextBox1.SelectionColor = System.Drawing.Color.Red;
                    errorflag = true;
                }

                // SaveAs2 writes the filled document to filePath, replacing the file it was built
                // from; it runs even after a replacement failed, so a partly filled document is
                // still saved.
                object saveAsFileName = filePath;
                doc.SaveAs2(ref saveAsFileName);
                richTextBox1.AppendText("Saving " + filename + System.Environment.NewLine);
                richTextBox1.Find("Saving " + filename + System.Environment.NewLine);
                richTextBox1.SelectionColor = System.Drawing.Color.Green;
                richTextBox1.AppendText("Application End" + System.Environment.NewLine);
                richTextBox1.Find("Application End" + System.Environment.NewLine);
                richTextBox1.SelectionColor = System.Drawing.Color.Green;

                //Dispose and Quit
                doc.Close(ref missing, ref missing, ref missing);

                WordApp.Quit(ref missing, ref missing, ref missing);

            }
            catch (Exception ex)
            {
                objex.logerrors(ex.Message, "WriteExcel", ex.StackTrace.Substring(ex.StackTrace.Length - 8, 8), ex.GetType().Name, ErrorLogLocation.ToString());
                richTextBox1.AppendText(ex.Message + System.Environment.NewLine);
                richTextBox1.Find(ex.Message);
                richTextBox1.SelectionColor = System.Drawing.Color.Red;
                errorflag = true;
            }
            finally
            {
                // Every process named Excel or WINWORD is ended here, whether this program started
                // it or not.
                foreach (Process proc in Process.GetProcessesByName("Excel"))
                    proc.Kill();
                foreach (Process proc in Process.GetProcessesByName("WINWORD"))
                    proc.Kill();
            }
        }

        /// <summary>
        /// Handles one story range for FindReplaceAnywhere. With "table" as the replacement it
        /// turns each occurrence of the placeholder into a Word table built from dataTable;
        /// otherwise it replaces all occurrences of the text within the given range. Exceptions go
        /// back to the caller.
        /// </summary>
        static void searchAndReplaceInStory(Word.Application wordApp, Word.Range rngStory, string strSearch, string strReplace, DataTable dataTable)
        {
            try
            {
                
                // ToUpper and Trim match the "table" passed by WriteExcel; a database value that
                // reads "table" in any case also takes this branch.
                if (strReplace.ToUpper().Trim() == "TABLE")
                {
                    rngStory.Find.ClearFormatting();
                    rngStory.Find.Text = strSearch;
                    rngStory.Find.Execute(strSearch);
                    //create selection
                    rngStory.Select();
                    // r covers the main text of the active document, not the story passed in; each
                    // successful Find.Execute narrows r to the match, and Tables.Add puts the
                    // table in place of that range. With an empty dataTable nothing is inserted
                    // and the placeholder text stays.
                    Word.Range r = wordApp.ActiveDocument.Range();
                    if (r != null)
                    {
                        if (dataTable.Rows.Count > 0)
                        {
                            while (r.Find.Execute(strSearch))
                            {
                                Word.Table aTable;
                                // One Word row per dataTable row, header row included, and one
                                // column per dataTable column; the four width settings below need
                                // at least four columns, which validateTable's output has.
                                aTable = wordApp.ActiveDocument.Tables.Add(r, dataTable.Rows.Count, dataTable.Columns.Count);
                                aTable.Borders.Enable = 1;
                                aTable.Range.ParagraphFormat.ReadingOrder = Word.WdReadingOrder.wdReadingOrderRtl;
                                // Widths are in points, 70, 330, 70 and 70 for Qty, Description -
                                // Part Number, Unit Sell and Unit Total, 540 points in all.
                                aTable.Range.Columns[1].SetWidth(70, Word.WdRulerStyle.wdAdjustSameWidth);
                                aTable.Range.Columns[2].SetWidth(330, Word.WdRulerStyle.wdAdjustSameWidth);
                                aTable.Range.Columns[3].SetWidth(70, Word.WdRulerStyle.wdAdjustSameWidth);
                                aTable.Range.Columns[4].SetWidth(70, Word.WdRulerStyle.wdAdjustSameWidth);



                                object styleType = (int)Word.WdStyleType.wdStyleTypeParagraph;
                                object styleName = "Normal";
                                aTable.Range.set_Style(ref styleName);
                                for (int r1 = 0; r1 < dataTable.Rows.Count; r1++)
                                {
                                    // Word cells are 1-based, so DataTable row r1 and column si go
                                    // to cell (r1 + 1, si + 1); the header row from validateTable
                                    // fills Word row 1.
                                    int wordRow = r1 + 1;
                                    for (int si = 0; si < dataTable.Columns.Count; si++)
                                    {
                                        int wordColumn = si + 1;
                                        
                                        string cellText = dataTable.Rows[r1][si].ToString();
                                        aTable.Cell(wordRow, wordColumn).Range.Text = cellText;
                                        // Quantity is centred and the two price columns
                                        // right-aligned; in column 2 a description equal to one of
                                        // the six summary labels below, matched case-sensitively,
                                        // is right-aligned and any other is justified.
                                        if (wordColumn == 1)
                                        {
                                            aTable.Cell(wordRow, wordColumn).Range.ParagraphFormat.Alignment = Word.WdParagraphAlignment.wdAlignParagraphCenter;

                                        }
                                        else if (wordColumn == 2)
                                        {

                                            string fieldname = dataTable.Rows[r1][si].ToString();
                                            string status = "N";
                                            if (fieldname == "Freight/Shipping")
                                            {
                                                status = "Y";
                                            }
                                            if (fieldname == "Total Pretax Quote")
                                            {
                                                status = "Y";
                                            }
                                            if (fieldname == "Tax Rate")
                                            {
                                                status = "Y";
                                            }
                                            if (fieldname == "Tax Amount")
                                            {
                                                status = "Y";
                                            }
                                            if (fieldname == "Grand Total")
                                            {
                                                status = "Y";
                                            }
                                            if (fieldname == "Grand Total w/Tax")
                                            {
                                                status = "Y";
                                            }
                                            if (status == "Y")
                                            {
                                                aTable.Cell(wordRow, wordColumn).Range.ParagraphFormat.Alignment = Word.WdParagraphAlignment.wdAlignParagraphRight;
                                            }
                                            else
                                            {
                                                aTable.Cell(wordRow, wordColumn).Range.ParagraphFormat.Alignment = Word.WdParagraphAlignment.wdAlignParagraphJustify;
                                            }
                                        }
                                        else if (wordColumn == 3)
                                        {
                                            aTable.Cell(wordRow, wordColumn).Range.ParagraphFormat.Alignment = Word.WdParagraphAlignment.wdAlignParagraphRight;
                                        }
                                        else if (wordColumn == 4)
                                        {
                                            aTable.Cell(wordRow, wordColumn).Range.ParagraphFormat.Alignment = Word.WdParagraphAlignment.wdAlignParagraphRight;

                                        }



                                    }

                                }
                            }
                        }

                    }
                }
                else
                {
                    // Text mode replaces every occurrence of strSearch in this story in one call;
                    // wdFindContinue lets the search wrap past the end of the range.
                    rngStory.Find.ClearFormatting();
                    rngStory.Find.Replacement.ClearFormatting();
                    rngStory.Find.Text = strSearch;
                    rngStory.Find.Replacement.Text = strReplace;
                    rngStory.Find.Wrap = Word.WdFindWrap.wdFindContinue;
                    object missing = System.Reflection.Missing.Value;
                    object replace = Word.WdReplace.wdReplaceAll;
                    // The eleventh argument of Find.Execute is Replace, so wdReplaceAll here
                    // performs the replacement; the rest stay at their defaults through Missing.
                    rngStory.Find.Execute(missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, replace, missing, missing, missing, missing);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Applies searchAndReplaceInStory to each story of the active document, including headers,
        /// footers and text boxes in them. Exceptions from the story calls reach the caller; only
        /// the shape handling is guarded.
        /// </summary>
        public static void FindReplaceAnywhere(Word.Application app, string findText, string replaceText, DataTable dataTable)
        {

            Word.Document doc = app.ActiveDocument;
            // StoryRanges yields the first story of each type; following NextStoryRange reaches
            // the same header or footer type in later sections until it returns null.
            foreach (Word.Range range in doc.StoryRanges)
            {
                Word.Range storyRange = range;
                do
                {
                    searchAndReplaceInStory(app, storyRange, findText, replaceText, dataTable);
                    try
                    {
                        switch (storyRange.StoryType)
                        {
                            case Word.WdStoryType.wdEvenPagesFooterStory:
                            case Word.WdStoryType.wdEvenPagesHeaderStory:
                            case Word.WdStoryType.wdFirstPageFooterStory:
                            case Word.WdStoryType.wdFirstPageHeaderStory:
                            case Word.WdStoryType.wdPrimaryFooterStory:
                            case Word.WdStoryType.wdPrimaryHeaderStory:
                                // Text boxes anchored in headers and footers are searched
                                // separately, and only the first shape with text is searched
                                // because of the break.
                                if (storyRange.ShapeRange.Count > 0)
                                {
                                    foreach (Word.Shape shape in storyRange.ShapeRange)
                                    {
                                        if (shape.TextFrame.HasText != 0)
                                        { searchAndReplaceInStory(app, shape.TextFrame.TextRange, findText, replaceText, dataTable); break; }
                                    }
                                }
                                break;
                        }
                    }
                    catch
                    {
                        // dummy catch to ignore "The specified member is not supported on headers and footers" bug in Microsoft.Office.Interop.Word
                    }
                    storyRange = storyRange.NextStoryRange;
                }
                while (storyRange != null);
            }
        }

        private void FindAndReplace(Word.Application WordApp, Word.Document doc, object findText, object replaceWithText, object filePath)
        {
            object matchCase = false;
            object matchWholeWord = true;
            object matchWildCards = false;
            object matchSoundsLike = false;
            object matchAllWordForms = false;
            object forward = true;
            object format = false;
            object matchKashida = false;
            object matchDiacritics = false;
            object matchAlefHamza = false;
            object matchControl = false;
            object wrap = Word.WdFindWrap.wdFindContinue;
            object replaceAll = Word.WdReplace.wdReplaceAll;
            WordApp.Selection.FormattedText.Find.Execute(
                ref findText, ref matchCase, ref matchWholeWord, ref matchWildCards, ref matchSoundsLike,
                ref matchAllWordForms, ref forward, ref wrap, ref format, ref replaceWithText, ref replaceAll,
                ref matchKashida, ref matchDiacritics, ref matchAlefHamza, ref matchControl);

        }
        /// <summary>
        /// Recreates the output ini in the temp folder, records whether any error happened and the
        /// error-log file name, and closes the form only when the run was clean.
        /// </summary>
        public void ProcessLogout()
        {
            // File.Create empties any earlier output, and Dispose releases the handle so IniFile
            // can write to the file.
            File.Create(Path.GetTempPath()+ "load Word - out.ini").Dispose();
            IniFile ObjIni = new IniFile(Path.GetTempPath() + "load Word - out.ini",";");
            if (errorflag)
            {
                ObjIni.Write("Error", "Y", "load Word");
            }
            else {ObjIni.Write("Error", "N", "load Word"); }
            ObjIni.Write("ERRORLOG", ExceptionDAL.Errorfilename, "WORD"); //write the errorlog file name
            // On error the form stays open with Close already re-enabled by ProcessExcelFile, so
            // the log can still be read.
            if (!errorflag)
                Close();
        }

        /// <summary>
        /// Turns the six-column rows merged from the "table" entries into the four-column quote
        /// layout that searchAndReplaceInStory writes into Word. The first row is a header of the
        /// column names; each input row then adds at most one row, chosen by its MORE code, unless
        /// a hidden block is open. On an exception the rows built so far are returned after
        /// logging.
        /// </summary>
        public DataTable validateTable(DataTable dttemp)
        {
            DataSet ds = new DataSet();
            DataTable dtselected = new DataTable();
            flag = flag1 = flag2 = false;
            try
            {
                if (ds.Tables.Contains("dttemp"))
                    ds.Tables.Remove("dttemp");
                if (!ds.Tables.Contains("dttemp"))
                    ds.Tables.Add("dttemp");
                if (!ds.Tables["dttemp"].Columns.Contains("Qty"))
                    ds.Tables["dttemp"].Columns.Add("Qty");
                if (!ds.Tables["dttemp"].Columns.Contains("Description - Part Number"))
                    ds.Tables["dttemp"].Columns.Add("Description - Part Number");
                if (!ds.Tables["dttemp"].Columns.Contains("Unit Sell"))
                    ds.Tables["dttemp"].Columns.Add("Unit Sell");
                if (!ds.Tables["dttemp"].Columns.Contains("Unit Total"))
                    ds.Tables["dttemp"].Columns.Add("Unit Total");
                // dtselected is a new table named "dttemp" with four string columns, so every
                // value stored below is text.
                dtselected = ds.Tables["dttemp"];
                // The header row holds the column names as text and becomes row 1 of the Word
                // table.
                DataRow newrow1 = dtselected.NewRow();
                newrow1["Qty"] = "Qty";
                newrow1["Description - Part Number"] = "Description - Part Number";
                newrow1["Unit Sell"] = "Unit Sell";
                newrow1["Unit Total"] = "Unit Total";
                dtselected.Rows.Add(newrow1);



                foreach (DataRow dr in dttemp.Rows)
                {
                    // MORE "S" rows are markers: CQTY -1 opens and 1 closes the block tracked by
                    // flag, -11 and 11 do the same for flag1, and 99 sets flag2, which the next
                    // row matching no marker clears. E.g. S/-1, P, S/1 hides the S/-1 and P rows;
                    // the S/1 row is not hidden and goes on through the branches below.
                    // Convert.ToInt32 runs only for "S" rows, and a non-numeric CQTY there throws.
                    if (dr["MORE"].ToString().Trim() == "S" && Convert.ToInt32(dr["CQTY"]) == -1)
                    {
                        flag = true;
                    }

                    else if (dr["MORE"].ToString().Trim() == "S" && Convert.ToInt32(dr["CQTY"]) == 1)
                    {
                        flag = false;
                    }
                    else if (dr["MORE"].ToString().Trim() == "S" && Convert.ToInt32(dr["CQTY"]) == -11)
                    {
                        flag1 = true;
                    }
                    else if (dr["MORE"].ToString().Trim() == "S" && Convert.ToInt32(dr["CQTY"]) == 11)
                    {
                        flag1 = false;
                    }
                    else if (dr["MORE"].ToString().Trim() == "S" && Convert.ToInt32(dr["CQTY"]) == 99)
                    {
                        flag2 = true;
                    }
                    else
                    {
                        flag2 = false;
                    }
                    string strMore = dr["MORE"].ToString().Trim();
                    string strQty = dr["CQTY"].ToString().Trim();
                    string strUnitPrice = dr["CFUNIT"].ToString().Trim();
                    string strExtPrice = dr["CFEXTEND"].ToString().Trim();
                    string strField2 = dr["FDESC2"].ToString().Trim();
                    if (flag == false)
                    {
                        if (flag1 == false)
                        {
                            if (flag2 == false)
                            {
                                // "M" rows carry only the FDESC text, with no quantity or prices.
                                if (dr["MORE"].ToString().Trim() == "M")
                                {
                                    DataRow newrow = dtselected.NewRow();
                                    newrow["Description - Part Number"] = dr["FDESC"];
                                    dtselected.Rows.Add(newrow);
                                }
                                else
                                {
                                    // FDESC2 is taken untrimmed and padded before Substring so
                                    // short values don't throw; e.g. "AB" becomes "AB   " and
                                    // "+HEADER 1" gives "+HEAD", so rows starting "+HEAD" or
                                    // "+NOTE" are left out.
                                    string actualField2 = dr["FDESC2"].ToString();
                                    actualField2 = actualField2 + "     ";
                                    actualField2 = actualField2.Substring(0, 5);
                                    if (actualField2 != "+HEAD")
                                    {
                                        strField2 = strField2 ?? "";
                                        if (actualField2 != "+NOTE")
                                        {
                                            if (dr["MORE"].ToString().Trim() == "Y")
                                            {
                                                DataRow newrow = dtselected.NewRow();
                                                newrow["Description - Part Number"] = dr["FDESC2"];
                                                // Math.Round rounds half to even by default, and
                                                // "#,##0.00" adds group separators and two decimals,
                                                // e.g. 1234.565 gives "1,234.56" with the current
                                                // culture's separators.
                                                newrow["Unit Total"] = Math.Round(Convert.ToDecimal(dr["CFEXTEND"].ToString()), 2).ToString("#,##0.00");
                                                dtselected.Rows.Add(newrow);
                                            }
                                            else if (dr["MORE"].ToString().Trim() == "y")
                                            {
                                                DataRow newrow = dtselected.NewRow();
                                                newrow["Description - Part Number"] = dr["FDESC2"];
                                                // The "y" value is rounded but not formatted, so it
                                                // keeps its own digits, e.g. 8.25 gives "8.25%".
                                                newrow["Unit Total"] = Math.Round(Convert.ToDecimal(dr["CFEXTEND"].ToString()), 2) + "%";
                                                dtselected.Rows.Add(newrow);
                                            }
                                            else if (dr["MORE"].ToString().Trim() == "C")
                                            {
                                                DataRow newrow = dtselected.NewRow();
                                                newrow["Description - Part Number"] = dr["FDESC2"].ToString();
                                                newrow["Unit Total"] = Math.Round(Convert.ToDecimal(dr["CFEXTEND"].ToString()), 2).ToString("#,##0.00");
                                                dtselected.Rows.Add(newrow);
                                            }
                                            else if (dr["MORE"].ToString().Trim() == "P")
                                            {
                                                DataRow newrow = dtselected.NewRow();
                                                newrow["Description - Part Number"] = dr["FDESC2"].ToString();
                                                // The test is on the trimmed text, so only a CQTY
                                                // whose text is exactly "0" leaves quantity and
                                                // prices blank.
                                                if (strQty.Trim() != "0")
                                                {
                                                    newrow["Qty"] = dr["CQTY"].ToString();
                                                    newrow["Unit Sell"] = Math.Round(Convert.ToDecimal(dr["CFUNIT"].ToString()), 2).ToString("#,##0.00");
                                                    newrow["Unit Total"] = Math.Round(Convert.ToDecimal(dr["CFEXTEND"].ToString()), 2).ToString("#,##0.00");
                                                }
                                                dtselected.Rows.Add(newrow);
                                            }
                                            else if (dr["MORE"].ToString().Trim() == "A")
                                            {
                                                DataRow newrow = dtselected.NewRow();
                                                newrow["Description - Part Number"] = dr["FDESC2"].ToString();

                                                dtselected.Rows.Add(newrow);
                                            }
                                            else if (dr["MORE"].ToString().Trim() == "Q")
                                            {
                                                // "Q" rows show the description and unit price only.
                                                DataRow newrow = dtselected.NewRow();
                                                newrow["Description - Part Number"] = dr["FDESC2"];
                                                newrow["Unit Sell"] = Math.Round(Convert.ToDecimal(dr["CFUNIT"].ToString()), 2).ToString("#,##0.00");
                                                dtselected.Rows.Add(newrow);
                                            }
                                            else
                                            {
                                                // Any other MORE code, including a closing "S"
                                                // marker, fills each of quantity, unit price and
                                                // total only when its own text is not "0".
                                                DataRow newrow = dtselected.NewRow();
                                                if (strQty.Trim() != "0")
                                                {
                                                    newrow["Qty"] = dr["CQTY"].ToString();
                                                }
                                                newrow["Description - Part Number"] = dr["FDESC2"].ToString();
                                                if (strUnitPrice.Trim() != "0")
                                                {
                                                    newrow["Unit Sell"] = Math.Round(Convert.ToDecimal(dr["CFUNIT"].ToString()), 2).ToString("#,##0.00");
                                                }
                                                if (strExtPrice.Trim() != "0")
                                                {
                                                    newrow["Unit Total"] = Math.Round(Convert.ToDecimal(dr["CFEXTEND"].ToString()), 2).ToString("#,##0.00");
                                                }
                                                dtselected.Rows.Add(newrow);
                                            }

                                        }
                                    }
                                }                                
                            }                                                           
                        }                        
                    }                   
                }
            }
            catch (Exception ex)
            {
                // After logging, the rows built so far, header included, are returned, so a
                // partial table still reaches Word.
                objex.logerrors(ex.Message, "validateTable", ex.StackTrace.Substring(ex.StackTrace.Length - 8, 8), ex.GetType().Name, ErrorLogLocation.ToString());
                richTextBox1.AppendText(ex.Message + System.Environment.NewLine);
                richTextBox1.Find(ex.Message);
                richTextBox1.SelectionColor = System.Drawing.Color.Red;
                errorflag = true;
            }
            return dtselected;
        }
        public DataSet createdatabase(DataTable dttemp)
        {
            DataSet ds = new DataSet();
            DataTable dtselected = new DataTable();
            try
            {
                if (ds.Tables.Contains(dttemp.TableName))
                    ds.Tables.Remove(dttemp);
                if (!ds.Tables.Contains(dttemp.TableName))
                    ds.Tables.Add(dttemp);

            }
            catch (Exception ex)
            {
                objex.logerrors(ex.Message, "validateTable", ex.StackTrace.Substring(ex.StackTrace.Length - 8, 8), ex.GetType().Name, ErrorLogLocation.ToString());
                richTextBox1.AppendText(ex.Message + System.Environment.NewLine);
                richTextBox1.Find(ex.Message);
                richTextBox1.SelectionColor = System.Drawing.Color.Red;
                errorflag = true;
            }
            return ds;
        }

    }



}
