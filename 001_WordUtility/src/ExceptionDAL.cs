/*
 * Appends error records to a text log file in the given folder, creating the file on the first
 * write. The file name is chosen once and kept in a static field, so every instance and every
 * later call in the same process writes to that one file.
 */
using System;
using System.IO;


namespace WordUtility
{
    public class ExceptionDAL
    {

        /// <summary>
        /// Empty means no log name has been chosen yet; the first logerrors call sets it from the
        /// current time.
        /// </summary>
        public static string Errorfilename = "";
        public void logerrors(string error, string methodname, string Errorline,string Errortype, string ErrorLogLocation)
        {
            if (Errorfilename == "")
            {
                Errorfilename = "Log_" + DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss") + ".txt";
            }

            string FilePath = ErrorLogLocation + @"\" + Errorfilename;

            if (File.Exists(FilePath))
            {
                // The true argument opens the file in append mode, so earlier records stay.
                using (StreamWriter outputFile = new StreamWriter(FilePath, true))
                {
                    outputFile.WriteLine("-------------------START-------------" + DateTime.Now);
                    outputFile.WriteLine("Page :" + methodname);
                    outputFile.WriteLine("Error Message : " + error);
                    outputFile.WriteLine("Error Line No : " + Errorline);
                    outputFile.WriteLine("Error Type : " + Errortype);
                    outputFile.WriteLine("-------------------END-------------" + DateTime.Now);
                }
            }

            else
            {
                StreamWriter SW;
                // Reached only when the file is missing, so CreateText starts a new file.
                SW = File.CreateText(FilePath);
                SW.WriteLine("-------------------START-------------" + DateTime.Now);
                SW.WriteLine("Page :" + methodname);
                SW.WriteLine("Error Message : " + error);
                SW.WriteLine("Error Line No : " + Errorline);
                SW.WriteLine("Error Type : " + Errortype);
                SW.WriteLine("-------------------END-------------" + DateTime.Now);
                SW.Close();
            }
        }
    }
}
