using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The programs share the temp folder's settings and result files.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    static class Forms
    {
        /// <summary>
        /// Runs the form as Program.Main does, on a thread of its own, until it closes itself, its
        /// log satisfies until, or the time runs out (then it is closed); returns its last log and
        /// whether it closed itself.
        /// </summary>
        public static (string Log, bool Closed) Run(Func<Form> create, Func<string, bool> until, int seconds = 120)
        {
            Form form = null;
            Exception error = null;
            string log = "";
            ManualResetEventSlim shown = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                try
                {
                    form = create();
                    form.Shown += (sender, e) => shown.Set();
                    form.FormClosing += (sender, e) => log = Log(form);
                    Application.Run(form);
                }
                catch (Exception e) { error = e; }
                shown.Set();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            shown.Wait();
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (thread.IsAlive && DateTime.Now < end)
            {
                try { log = (string)form.Invoke(new Func<string>(() => Log(form))); }
                catch (Exception) { }
                if (until(log))
                    break;
                Thread.Sleep(200);
            }
            bool closed = thread.Join(1000);
            if (!closed)
            {
                try { form.Invoke(new Action(form.Close)); }
                catch (Exception) { }
            }
            thread.Join();
            if (error != null)
                throw error;
            return (log, closed);
        }

        /// <summary>
        /// Runs a program's form with neither its settings file nor its result file in the temp
        /// folder: it logs that the settings file is missing, writes its error log (named by
        /// errorFile once it has run) and no result file.
        /// </summary>
        public static void RunWithoutSettings(Func<Form> create, string settings, string result, Func<string> errorFile)
        {
            string temp = Path.GetTempPath();
            File.Delete(temp + settings);
            File.Delete(temp + result);

            string log = Run(create, text => text.Contains("Ini File Not Found in Temp Folder")).Log;

            Assert.StartsWith("Application Started...", log);
            Assert.Contains("Ini File Not Found in Temp Folder", log);
            Assert.True(File.Exists(temp + errorFile()));
            Assert.False(File.Exists(temp + result));
        }

        public static string Log(Control form)
        {
            return form.Controls.OfType<Control>().SelectMany(control => new[] { control }.Concat(control.Controls.OfType<Control>()))
                .OfType<RichTextBox>().Single().Text;
        }
    }
}
