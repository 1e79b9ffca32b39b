/*
 * Runs one installer step chosen by command-line arguments. Main sends arguments whose first
 * element is "Install" to SampleDownloader.Install and any other arguments to Uninstall. Install
 * picks a step by name from the second argument and passes later arguments to a Helper. Uninstall
 * always runs the same removal sequence. Both paths catch any exception and pass the arguments
 * plus the exception text to Helper.ShowError instead of letting it escape.
 */
using System;
using Microsoft.Win32;
using System.ComponentModel;

namespace CustomActions
{
    static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            SampleDownloader sd = new SampleDownloader();

            // The match is exact and case-sensitive, so "install" or "INSTALL" goes to the removal
            // path.
            if (args[0] == "Install")
                sd.Install(args);
            else
                sd.Uninstall(args);
        }
    }
    [RunInstaller(true)]
    public class SampleDownloader
    {
        string sSource;
        string sLog;
        string sEvent;

        /// <summary>
        /// One Helper per SampleDownloader, used by both the install and removal paths.
        /// </summary>
        Helper _Helper = new Helper();

        public SampleDownloader()
        {
            sSource = " Install";
            sLog = "Application";
        }

        /// <summary>
        /// Arguments are read from index 1 because this path has no step name; operation[0] is
        /// whatever Main did not recognise as "Install". Any failure, including too few arguments,
        /// ends the removal and shows the error box.
        /// </summary>
        public void Uninstall(string[] operation)
        {
            try
            {
                _Helper.DecrementTools(operation[1]);
                // The steps run in this order, and a throw skips every later one; a failure here
                // leaves help, general uninstall and COM unregistration undone.
                _Helper.DeleteSampleShortcut(operation[1], operation[2]);
                _Helper.UninstallHelp2010(operation[1]);
                _Helper.Uninstall(operation[1]);
                // The false flag and the argument order (3 before 2) differ from the ComRegister
                // install step, which passes 2, 3, 4 with true.
                _Helper.ComRegister(operation[1], operation[3], operation[2], false);
            }
            catch (Exception e)
            {
                // The arguments are joined with newlines, so the last one runs straight into the
                // exception text with only one newline between.
                _Helper.ShowError(string.Join(Environment.NewLine, operation) + Environment.NewLine + e.ToString());
            }
        }

        public void Rollback(System.Collections.IDictionary savedState)
        {
            //do nothing
        }


        public void Install(string[] operation)
        {
            try
            {
                // A step name with no matching case does nothing and reports no error; for
                // example, "Install Foo" returns quietly.
                switch (operation[1])
                {
                    case "SampleName":
                        _Helper.SampleDownloads(operation[2], operation[3], operation[4]);
                        break;

                    case "GeneralInstall":
                        _Helper.Install(operation[2]);
                        break;

                    case "IncrementTools":
                        _Helper.IncrementTools();
                        break;

                    case "IncrementToolsCU":
                        _Helper.IncrementToolsCU();
                        break;

                    case "InstallHelp":
                        // Both integrations get the same arguments, reordered as 3, 2, 4; if the
                        // first throws, the second is skipped.
                        _Helper.IntegrateHelp2010(operation[3], operation[2], operation[4]);
                        _Helper.IntegrateHelp2017(operation[3], operation[2], operation[4]);
                        break;

                    case "InstallHelp2012":
                        _Helper.IntegrateHelp2012(operation[3], operation[2], operation[4]);
                        break;

                    case "InstallHelp2013":
                        _Helper.IntegrateHelp2013(operation[3], operation[2], operation[4]);
                        break;

                    case "InstallHelp2015":
                        _Helper.IntegrateHelp2015(operation[3], operation[2], operation[4]);
                        break;

                    case "UninstallHelp":
                        _Helper.UninstallHelp2010(operation[2]);
                        _Helper.UninstallHelp2012(operation[2]);
                        _Helper.UninstallHelp2013(operation[2]);
                        _Helper.UninstallHelp2015(operation[2]);
                        _Helper.UninstallHelp2017(operation[2]);
                        break;

                    // Same sequence as Uninstall, with every index one higher because operation[1]
                    // holds the step name here.
                    case "UninstallAll":
                        _Helper.DecrementTools(operation[2]);
                        _Helper.DeleteSampleShortcut(operation[2], operation[3]);
                        _Helper.UninstallHelp2010(operation[2]);
                        _Helper.Uninstall(operation[2]);
                        _Helper.ComRegister(operation[2], operation[4], operation[3], false);
                        break;

                    case "DecrementToolsCU":
                        _Helper.DecrementToolsCU(operation[2]);
                        break;

                    case "ComRegister":
                        _Helper.ComRegister(operation[2], operation[3], operation[4], true);
                        break;
                }
            }
            catch (Exception e)
            {
                // Each argument is followed by a newline, so the exception text starts on its own
                // line.
                string ops = "";
                foreach (string str in operation)
                {
                    ops += str + Environment.NewLine;
                }
                _Helper.ShowError(ops + e.ToString());
            }
        }
    }
}
