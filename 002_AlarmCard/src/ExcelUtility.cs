/*
 * Fills Excel workbooks with values from dBASE tables, driven by an ini file in the temp folder,
 * and reports progress in a read-only log box. The Shown event runs ProcessExcelFile, which reads
 * the data folder, error log folder and workbook names from the ini. For each workbook it opens
 * the file through Excel interop only to learn the name of its second sheet, reads that sheet as a
 * mapping table with ReadExcel, loads and merges every table named in the mapping's first column
 * with GetDataFromDb, and passes both tables to WriteExcel. All these methods share the errorflag
 * field: a failing step sets it and the run goes on. ProcessLogout then records the flag in an
 * output ini and closes the form itself only when no step failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Data.OleDb;
using System.Security.Principal;
using System.Diagnostics;
using WordUtility;

namespace AlarmCard
{
    public partial class ExcelUtility : Form
    {
        /// <summary>
        /// These two fields are replaced on every GetDataFromDb call; ReadExcel uses its own local
        /// connection instead.
        /// </summary>
        OleDbConnection con;
        OleDbDataAdapter ad;
        /// <summary>
        /// Only ever set to true, never reset, so one failure anywhere marks the whole run;
        /// ProcessLogout turns it into Error Y or N and uses it to decide whether the form closes
        /// itself.
        /// </summary>
        private bool errorflag = false;
        /// <summary>
        /// Stays null until the ini is read; every later logerrors call passes it, and
        /// ProcessExcelFile returns before any of them run if it does not name an existing folder.
        /// </summary>
        private string ErrorLogLocation = null;
        #region "Winforms"

        ExceptionDAL objex = new ExceptionDAL();
        /// <summary>
        /// Reads the same temp-folder ini that ProcessExcelFile checks for; its dictionary supplies
        /// the keys walked in ProcessExcelFile.
        /// </summary>
        IniFile ObjIni = new IniFile(Path.GetTempPath() + "Load Excel.ini", "Load Excel");
        /// <summary>
        /// SC_CLOSE is the system menu's Close command; the MF values below are the state flags
        /// passed to EnableMenuItem.
        /// </summary>
        internal const int SC_CLOSE = 0xF060;
        internal const int MF_ENABLED = 0x00000000;
        internal const int MF_GRAYED = 0x00000001;
        internal const int MF_DISABLED = 0x00000002;

        /// <summary>
        /// With isRevert false this returns the window's own system menu so its Close item can be
        /// greyed or re-enabled.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr HWNDValue, bool isRevert);
        [DllImport("user32.dll")]
        private static extern int EnableMenuItem(IntPtr tMenu, int targetItem, int targetStatus);
        
        public ExcelUtility()
        {
            InitializeComponent();
            // Close is disabled for the whole run; ProcessExcelFile re-enables it on each early
            // return and when errorflag is set, and on a clean run the form closes itself instead.
            EnableMenuItem(GetSystemMenu(this.Handle, false), SC_CLOSE, MF_DISABLED);
        }
        
        void ExcelUtility_Load(object sender, EventArgs e)
        {
            // Each log message follows the same pattern: append the text, Find it so it becomes
            // the selection, then set SelectionColor, green for progress and red for failures.
            richTextBox1.ScrollBars = RichTextBoxScrollBars.Both;
            richTextBox1.ReadOnly = true;
            richTextBox1.ForeColor = Color.Green;
            richTextBox1.AppendText("Application Started...");
            richTextBox1.Find("Application Started...");
            richTextBox1.SelectionColor = Color.Green;
        }

        /*
         * Method Name :ExcelUtility_Shown
         * General Description : Shown event will handled here and calls ProcessExcelFile
         */
        void ExcelUtility_Shown(object sender, EventArgs e)
        {
            // Processing starts once the form is first shown and runs on the UI thread, so this
            // call does not return until every workbook and the output ini are done.
            ProcessExcelFile();
        }
        #endregion "Winforms"


        #region "AlarmCard"
        /*
         * Method Name :ProcessExcelFile
         * General Description : This is main method which will call all the classes & methods.
         * Steps :
         * 1) Read and process Load Excel.ini keys in this method.
         * 2) Read the data from dbf files using GetDataFromDb method and merge the data into one.
         * 3) Read the data from excel using ReadExcel method.
         * 4) using WriteExcel method write the data from dbf to excel.
         * 5) Finally call ProcessLogout method.
         */
        public void ProcessExcelFile()
        {
            // Same path ObjIni was built from; checked here so a missing file is reported instead
            // of processed.
            string Ini = Path.GetTempPath() + "Load Excel.ini";
            string currsection = string.Empty, keyname = string.Empty;
            string[] datalocation = null;
            string[] Excelname = null;
            if (!File.Exists(Ini))
            {
                // No error log folder is known yet, so this one failure is logged to the temp
                // folder; returning here skips ProcessLogout, so no output ini is written.
                objex.logerrors("Ini File Not Found in Temp Folder", "ProcessExcelFile", "0", "IniFileNotFound", Path.GetTempPath());
                errorflag = true;
                richTextBox1.AppendText(Environment.NewLine);
                richTextBox1.AppendText("Ini File Not Found in Temp Folder" + Environment.NewLine);
                richTextBox1.Find("Ini File Not Found in Temp Folder");
                richTextBox1.SelectionColor = Color.Red;
                EnableMenuItem(GetSystemMenu(this.Handle, false), SC_CLOSE, MF_ENABLED);
                return;
            }
            ErrorLogLocation = null;
            int intSectionCount = 0;
            // The first three entries are examined, and more until ExcelFileName is found. Keys
            // take the form "[section]name", so "[S] ExcelFileName" yields section "S" and name
            // "ExcelFileName".
            foreach (KeyValuePair<string, string> item in ObjIni.dictionary)
            {
                // Example: with entries Datalocation, ErrorLogLocation and ExcelFileName in that
                // order, the loop reads all three and stops at the fourth; if ExcelFileName comes
                // later, reading continues until it is found.
                if (intSectionCount >= 3 && Excelname != null)
                    break;
                string key = item.Key;
                int index = key.IndexOf(']');
                // Precondition: every key contains ']'; otherwise IndexOf gives -1 and Substring
                // throws.
                currsection = item.Key.Substring(1, index - 1).Trim();
                ++index;
                keyname = key.Substring(index, item.Key.Length - index).Trim();

                // Taken from the section of the first entry read; all values are fetched but only
                // the first is used as the data folder.
                if (null == datalocation)
                    datalocation = ObjIni.GetAllValues(currsection, "Datalocation");

                // Key names are matched case-insensitively through ToUpper; a later matching entry
                // overwrites an earlier one.
                if (keyname.ToUpper() == "ERRORLOGLOCATION")
                    ErrorLogLocation = ObjIni.GetValue(currsection, keyname, "");

                if (keyname.ToUpper() == "EXCELFILENAME")
                    Excelname = ObjIni.GetAllValues(currsection, keyname);
                intSectionCount++;
            }

            // Directory.Exists returns false for null, so a missing ErrorLogLocation key also ends
            // the run here, again without ProcessLogout.
            if (!Directory.Exists(ErrorLogLocation))
            {
                errorflag = true;
                richTextBox1.AppendText(Environment.NewLine);
                richTextBox1.AppendText("Drive " + ErrorLogLocation + " not found or inaccessible for ErrorLogLocation" + Environment.NewLine);
                richTextBox1.Find("Drive " + ErrorLogLocation + " not found or inaccessible for ErrorLogLocation");
                richTextBox1.SelectionColor = Color.Red;
                EnableMenuItem(GetSystemMenu(this.Handle, false), SC_CLOSE, MF_ENABLED);
                return;
            }

            richTextBox1.AppendText(Environment.NewLine);
            richTextBox1.AppendText("Reading Ini File..." + Environment.NewLine);
            richTextBox1.Find("Reading Ini File..." + Environment.NewLine);
            richTextBox1.SelectionColor = Color.Green;

            for (int i = 0; i < Excelname.Length; i++)
            {
                // Every workbook and every dBASE table is looked up in the first Datalocation
                // value only.
                string filePath = datalocation[0] + "\\" + Excelname[i];
                string fileExt = string.Empty;
                fileExt = Path.GetExtension(filePath); //get the file extension
                // The comparison is exact and case-sensitive, so a name ending in ".XLSX" falls
                // through to the rejection branch.
                if (fileExt.CompareTo(".xls") == 0 || fileExt.CompareTo(".xlsx") == 0)
                {
                    try
                    {
                        // A missing workbook is logged and skipped; the remaining names are still
                        // processed.
                        if (!File.Exists(filePath))
                        {
                            objex.logerrors(Excelname[i] + "Excel File Not Found in Given Path " + datalocation[0], "ProcessExcelFile", "", "", ErrorLogLocation.ToString());
                            errorflag = true;
                            richTextBox1.AppendText(Environment.NewLine);
                            richTextBox1.AppendText(Excelname[i] + "Excel File Not Found in Given Path " + datalocation[0] + Environment.NewLine);
                            richTextBox1.Find(Excelname[i] + "Excel File Not Found in Given Path " + datalocation[0]);
                            richTextBox1.SelectionColor = Color.Red;
                            EnableMenuItem(GetSystemMenu(this.Handle, false), SC_CLOSE, MF_ENABLED);
                            continue;
                        }

                        //Excel.Application
                        Excel.Application excelapp = new Excel.Application();
                        // Workbooks.Add opens a new workbook based on the file; interop
                        // collections are 1-based, so index 2 is the second sheet, whose name is
                        // all this block needs before closing without saving.
                        Excel.Workbook excelBook = excelapp.Workbooks.Add(filePath);
                        Excel._Worksheet excelsheet = excelBook.Sheets[2];
                        Excel.Range excelRange = excelsheet.UsedRange;
                        string sheetname = excelsheet.Name;
                        excelapp.Visible = false;
                        excelBook.Close(false, Type.Missing, Type.Missing);
                        excelapp.Quit();

                        //Create empty data tables...
                        DataTable excelTable = new DataTable();
                        DataTable DBTable = new DataTable();
                        richTextBox1.AppendText(Environment.NewLine);
                        richTextBox1.AppendText("Processing " + Excelname[i] + Environment.NewLine);
                        richTextBox1.Find("Processing " + Excelname[i] + Environment.NewLine);
                        richTextBox1.SelectionColor = Color.Green;
                        // The second sheet is the mapping: column 0 names a table, column 1 a
                        // field, column 2 a target cell.
                        excelTable = ReadExcel(filePath, fileExt, sheetname); //read excelfile

                        richTextBox1.AppendText("Fetching Data from Database..." + Environment.NewLine);
                        richTextBox1.Find("Fetching Data from Database..." + Environment.NewLine);
                        richTextBox1.SelectionColor = Color.Green;

                        // Row 0 is the sheet's heading. The first call that yields rows replaces
                        // DBTable and later calls merge into it; for mapping rows ALM, ALM, DEV
                        // the table becomes ALM, then ALM merged again, then DEV merged. If a load
                        // fails it returns an empty table, so DBTable stays at zero rows and the
                        // next name replaces it.
                        for (int j = 1; j < excelTable.Rows.Count; j++)
                        {
                            if (DBTable.Rows.Count >= 1)
                            {
                                DataTable DBTable1 = new DataTable();
                                string dbname = excelTable.Rows[j][0].ToString().Trim();
                                if (dbname.Trim() != null && dbname.Trim() != "")
                                {
                                    DBTable1 = GetDataFromDb(dbname, datalocation[0]);
                                    DBTable.Merge(DBTable1);
                                }
                            }
                            else
                            {
                                if (excelTable.Rows[j][0].ToString() != null && excelTable.Rows[j][0].ToString() != "")
                                {
                                    DBTable = GetDataFromDb(excelTable.Rows[j][0].ToString().Trim(), datalocation[0]);
                                }
                            }
                        }
                        // Writes back into the same file that supplied the mapping.
                        WriteExcel(DBTable, excelTable, filePath);
                    }
                    catch (Exception ex)
                    {
                        // The last seven characters of the stack trace go as the third argument;
                        // this catch only ends the current workbook and the loop moves on.
                        objex.logerrors(ex.Message, "ProcessExcelFile", ex.StackTrace.Substring(ex.StackTrace.Length - 7, 7), ex.GetType().Name, ErrorLogLocation.ToString());
                        errorflag = true;
                        richTextBox1.AppendText(ex.Message + Environment.NewLine);
                        richTextBox1.Find(ex.Message);
                        richTextBox1.SelectionColor = Color.Red;
                        continue;
                    }
                }
                else
                {
                    // Close is not re-enabled here; that happens after the loop because errorflag
                    // is now set.
                    objex.logerrors("Please choose .xls or .xlsx file only.", "ProcessExcelFile", "", "", ErrorLogLocation.ToString());
                    errorflag = true;
                    richTextBox1.AppendText("Please choose .xls or .xlsx file only." + Environment.NewLine);
                    richTextBox1.Find("Please choose .xls or .xlsx file only.");
                    richTextBox1.SelectionColor = Color.Red;
                }
            }

            richTextBox1.AppendText("Writing Load Excel - Out.ini" + Environment.NewLine);
            richTextBox1.Find("Writing Load Excel - Out.ini" + Environment.NewLine);
            richTextBox1.SelectionColor = Color.Green;
            if (errorflag)
            {
                EnableMenuItem(GetSystemMenu(this.Handle, false), SC_CLOSE, MF_ENABLED);
            }
            // Runs even after per-workbook failures so the output ini always reports the outcome
            // once the ini was read.
            ProcessLogout();
        }

        /*
         * Method Name : GetDataFromDb
         * General Description : Reads the data from dbf file and return
         */
        public DataTable GetDataFromDb(string dbname, string dblocation)
        {
            // On any failure this empty table is returned, so callers can merge it without a null
            // check.
            DataTable DBTable = new DataTable();
            DataSet ds = new DataSet();
            string query = "";
            try
            {
                // The name is concatenated into the SQL text below, so it is checked before any
                // connection is opened.
                if (!IsSafeTableName(dbname))
                    throw new ArgumentException("Invalid table name: " + dbname);
                // With the dBASE IV extended property the data source is a folder and each .dbf
                // file in it is a table, so dbname "ALM" reads ALM.dbf from dblocation.
                con = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0; Data Source = '" + dblocation + "'; Extended Properties=DBASE IV;");
                con.Open();
                query = "select * from " + dbname + ".dbf";
                ad = new OleDbDataAdapter(query, con);
                ad.Fill(ds);
                con.Close();
                DBTable = ds.Tables[0];
            }
            catch (Exception ex)
            {
                objex.logerrors(ex.Message, "GetDataFromDb", ex.StackTrace.Substring(ex.StackTrace.Length - 7, 7), ex.GetType().Name, ErrorLogLocation.ToString());
                errorflag = true;
                richTextBox1.AppendText(Environment.NewLine);
                richTextBox1.AppendText(ex.Message + Environment.NewLine);
                richTextBox1.Find(ex.Message);
                richTextBox1.SelectionColor = Color.Red;
            }
            return DBTable;
        }

        /// <summary>
        /// Accepts only non-empty names made of letters, digits, '_', '~', '$' and '#'; "ALM_01"
        /// passes, while "ALM.dbf" or "A B" fails on the dot or the space. IsLetterOrDigit also
        /// accepts non-ASCII letters.
        /// </summary>
        private static bool IsSafeTableName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            foreach (char ch in name)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '~' && ch != '$' && ch != '#')
                    return false;
            }
            return true;
        }

        /*
         * Method Name :ReadExcel
         * General Description : Reads the data from excel file and return.
         */
        public DataTable ReadExcel(string filePath, string fileExt, string sheetname)
        {
            string conString = string.Empty;
            DataTable excelTable = new DataTable();
            DataSet ds = new DataSet();
            string NameOnly = Path.GetFileName(filePath);
            richTextBox1.AppendText("Reading " + NameOnly + Environment.NewLine);
            richTextBox1.Find("Reading " + NameOnly + Environment.NewLine);
            richTextBox1.SelectionColor = Color.Green;
            // HDR=NO makes the first sheet row ordinary data and names the columns F1, F2 and so
            // on, which is why callers use indexes and skip row 0. IMEX=1 on the Jet string reads
            // mixed-type columns as text.
            if (fileExt.CompareTo(".xls") == 0)
                conString = "provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";Extended Properties='Excel 8.0;HDR=NO;IMEX=1';";
            else
                conString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filePath + ";Extended Properties='Excel 12.0;HDR=NO';";
            //Connection String to Excel Workbook

            using (OleDbConnection con = new OleDbConnection(conString))
            {
                try
                {
                    // A sheet name followed by '$' in brackets addresses the whole worksheet.
                    OleDbCommand cmd = new OleDbCommand("select * from [" + sheetname + "$]", con);
                    OleDbDataAdapter oda = new OleDbDataAdapter(cmd);
                    oda.Fill(ds);
                    // On failure the empty table is returned; ProcessExcelFile then loads no data
                    // and WriteExcel still opens and saves the workbook.
                    excelTable = ds.Tables[0];
                }
                catch (Exception ex)
                {
                    objex.logerrors(ex.Message, "ReadExcel", ex.StackTrace.Substring(ex.StackTrace.Length - 7, 7), ex.GetType().Name, ErrorLogLocation.ToString());
                    errorflag = true;
                    richTextBox1.AppendText(ex.Message + Environment.NewLine);
                    richTextBox1.Find(ex.Message);
                    richTextBox1.SelectionColor = Color.Red;
                }
            }
            return excelTable;
        }

        /*
         * Method Name :WriteExcel
         * General Description : Method used to write the data into excel
         */
        public void WriteExcel(DataTable dtDatabase, DataTable dtExcel, string filePath)
        {
            Excel.Application excelApp = new Excel.Application();
            Excel.Workbook oWorkBook;
            Excel.Worksheet oSheet; object misValue = System.Reflection.Missing.Value;

            string NameOnly = Path.GetFileName(filePath);

            richTextBox1.AppendText("Writing Data to" + NameOnly + Environment.NewLine);
            richTextBox1.Find("Writing Data to" + NameOnly + Environment.NewLine);
            richTextBox1.SelectionColor = Color.Green;
            excelApp.Visible = false;
            bool saved = false;
            try
            {
                // Sheet 1 is the target that receives values, separate from the mapping read from
                // sheet 2.
                oWorkBook = excelApp.Workbooks.Add(filePath);
                oSheet = (Excel.Worksheet)oWorkBook.Worksheets.get_Item(1);


                try
                {
                    // Mapping columns are 0 = table name, 1 = field name, 2 = target cell address.
                    // Row 0, the heading, is never written.
                    for (int j = 1; j < dtExcel.Rows.Count; j++)
                    {
                        // For each mapping row the merged rows are scanned and the first one with
                        // a non-empty value in the named field wins; for field values "", "T1",
                        // "T2" the target cell gets T1 and the break moves on to the next mapping
                        // row. The table name in column 0 only has to be non-empty; rows from
                        // every merged table are searched.
                        for (int i = 0; i < dtDatabase.Rows.Count; i++)
                        {
                            string dbstr = dtExcel.Rows[j][0].ToString();
                            string fldstr = dtExcel.Rows[j][1].ToString();
                            string exlstr = dtExcel.Rows[j][2].ToString();
                            if (fldstr != null && fldstr != "" && exlstr != null && exlstr != "" && dbstr != null && dbstr != "")
                            {
                                // A field name missing from the merged table throws here; the
                                // inner catch ends all remaining mapping rows, but the workbook is
                                // still saved below.
                                if (dtDatabase.Rows[i][fldstr].ToString() != null && dtDatabase.Rows[i][fldstr].ToString() != "")
                                {
                                    {
                                        // Assigning to Formula makes Excel evaluate any value that
                                        // begins with '='; other values are stored as constants.
                                        oSheet.Range[exlstr.Trim(), misValue]
                                        .Formula = dtDatabase.Rows[i][fldstr];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    objex.logerrors(ex.Message, "WriteExcel", ex.StackTrace.Substring(ex.StackTrace.Length - 7, 7), ex.GetType().Name, ErrorLogLocation.ToString());
                    richTextBox1.AppendText(ex.Message + Environment.NewLine);
                    richTextBox1.Find(ex.Message);
                    richTextBox1.SelectionColor = Color.Red;
                    errorflag = true;
                }
                // Without this, saving over the existing file would raise a prompt.
                excelApp.DisplayAlerts = false;
                // Saves over filePath in the Open XML workbook format whatever the file's
                // extension.
                oSheet.SaveAs(filePath, Excel.XlFileFormat.xlOpenXMLWorkbook, misValue, misValue,
            false, false, Excel.XlSaveAsAccessMode.xlNoChange, Excel.XlSaveConflictResolution.xlLocalSessionChanges, misValue, misValue);
                // Marks that the workbook was written, which the outer catch uses to decide
                // whether the run fails.
                saved = true;

                oWorkBook.Close(Type.Missing, Type.Missing, Type.Missing);
                excelApp.Quit();

                //Release the objects.
                Marshal.ReleaseComObject(oSheet);
                Marshal.ReleaseComObject(oWorkBook);
                Marshal.ReleaseComObject(excelApp);
            }
            catch (Exception ex)
            {
                objex.logerrors(ex.Message, "WriteExcel", ex.StackTrace.Substring(ex.StackTrace.Length - 7, 7), ex.GetType().Name, ErrorLogLocation.ToString());
                richTextBox1.AppendText(ex.Message + Environment.NewLine);
                richTextBox1.Find(ex.Message);
                richTextBox1.SelectionColor = Color.Red;
                // A workbook that was not opened or saved fails the run; a failure after saving,
                // such as releasing the objects, does not.
                if (!saved)
                    errorflag = true;
            }
            finally
            {
                // This ends every process named Excel visible to this session, including instances
                // not started by this tool. It runs once per workbook.
                foreach (Process ExcelProc in Process.GetProcessesByName("Excel")) ExcelProc.Kill();
            }
        }

        /*
         * Method Name : ProcessLogout
         * General Description : Used to log the status into ini file.
         */
        public void ProcessLogout()
        {
            // File.Create empties any earlier output file, and Dispose releases its handle before
            // IniFile writes to it.
            File.Create(Path.GetTempPath() + "Load Excel - Out.ini").Dispose();
            IniFile ObjIni = new IniFile(Path.GetTempPath() + "Load Excel - Out.ini", ";");

            if (errorflag)
            {
                // Error is Y when any step during the run failed and N otherwise.
                ObjIni.Write("Error", "Y", "Excel Load");
            }
            else
            {
                ObjIni.Write("Error", "N", "Excel Load");
            }
            // The error log file name kept by ExceptionDAL is reported next to the status.
            ObjIni.Write("ERRORLOG", ExceptionDAL.Errorfilename, "Excel");
            if (!errorflag)
            {
                // With errors the form stays open, showing the red messages, and its Close item
                // has already been re-enabled for the user.
                Close();
            }
        }
        #endregion "AlarmCard"
    }
}
