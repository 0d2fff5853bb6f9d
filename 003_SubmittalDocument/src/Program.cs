/*
 * Starts the SubmittalDoc form as the main window, with visual styles on, in a single-threaded
 * apartment.
 */
using System;
using System.Windows.Forms;

namespace Submittal_Document
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SubmittalDoc());
        }
    }
}
