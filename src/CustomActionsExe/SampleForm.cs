/*
 * Installer steps run as an executable: Main chooses install or uninstall from its first argument
 * and passes all arguments on, while Helper holds registry, help-library, shortcut and download
 * steps. Install stores an XOR-encoded day count as a DWord value; the tool counters in three
 * Visual Studio toolbox keys go up or down through ModifyTools, and DecrementTools also clears
 * per-product toolbox cache keys. Help content is added or removed by launching HelpLibManager.exe
 * once no copy of it is running. SampleDownloads calls DoDownload in a retry loop, and the two
 * share Retry, QuitTime, DownloadedBytes and TotalBytes, so a retried transfer can append to the
 * partial file and continue from its length.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Security.AccessControl;

namespace CustomActionsExe
{
    static class Program
    {

        [STAThread]
        static void Main(string[] args)
        {
            SampleDownloader Installer = new SampleDownloader();

            // args must hold at least one element, since args[0] throws IndexOutOfRangeException
            // on an empty array; the test ignores case, and any word other than "install" leads to
            // Uninstall.
            if (args[0].ToLower() == "install")
            {
                Installer.Install(args);
            }
            else
            {
                Installer.Uninstall(args);
            }
        }
    }

    class Helper
    {
        /// <summary>
        /// Set by SampleDownloads when the user picks Retry; DoDownload then opens the target file
        /// in Append mode instead of Create, so earlier bytes are kept.
        /// </summary>
        bool Retry = false;
        /// <summary>
        /// Loop flag shared by SampleDownloads and DoDownload: true ends the outer retry loop and
        /// stops the read loop, and DoDownload sets it when a transfer finishes.
        /// </summary>
        bool QuitTime = false;

        /// <summary>
        /// Bytes already written to the target file; a value above zero makes DoDownload send a
        /// Range request, and it is reset to the file's real length before that request.
        /// </summary>
        int DownloadedBytes = 0;
        /// <summary>
        /// Expected full size, taken once from the first response's ContentLength; -1 means the
        /// server sent no length, and the read loop then runs until the stream ends.
        /// </summary>
        long TotalBytes = 0;

        string sSource;
        string sLog;
        string sEvent;

        public Helper()
        {
            sSource = "SyroNia Product Installer";
            sLog = "Application"; 
        }

        /// <summary>
        /// Creates the event source under the "Dart Installs" log when it is missing, then writes
        /// the event name and message as one Error entry with event ID 1.
        /// </summary>
        public void WriteToLog(string Event, string Message)
        {
            EventLog Logger = new EventLog("Dart Installs");

            if (!EventLog.SourceExists(sSource))
            {
                EventLog.CreateEventSource(sSource, "Dart Installs");
            }

            EventLog.WriteEntry(sSource, Event + "\r\n" + Message, EventLogEntryType.Error, 1);
        }

        public void Install(string product)
        {
            try
            {
                DateTime date = DateTime.Now;

                uint key = (uint)(1953653092U);
                // Counts each year as 365 days and each month as 30, so the number is approximate:
                // the month term is (month - 1) * 30, for example month 3 and day 1 add 60 + 1 =
                // 61 to the year term.
                uint days = (uint)(((date.Year - 2000) * 365) + ((date.Month - 1) * 30) + date.Day);
                // The stored DWord is the day count XORed with the fixed key; applying the same
                // XOR again gives back the count.
                days = days ^ key;

                RegistryKey DartKey;

                DartKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Dart\\PowerTCP\\License");

                // Only the value name changes: "X Trial" becomes "X (Trial)", and a name that
                // already contains "(Trial)" becomes "((Trial))".
                string calendarname = product.Replace("Trial", "(Trial)");

                DartKey.SetValue(calendarname, days, RegistryValueKind.DWord);

                // Reads the value back so that a write that did not stick is reported to the user
                // instead of passing silently.
                if (DartKey.GetValue(calendarname) == null)
                {
                    ShowError("\r\nThe trial key could not be installed:\r\nAn attempt to access the registry failed.\r\n");
                }

                DartKey.Flush();
                DartKey.Close();
            }
            catch (Exception ex)
            {
                // Every failure, including registry access errors, ends here and is shown through
                // ShowError with the inner message when there is one; nothing is rethrown to the
                // caller.
                StringBuilder sB = new StringBuilder();
                sB.Append("\r\nThe trial key could not be installed:\r\n");
                sB.Append(ex.Message);
                sB.Append("\r\n");

                if (ex.InnerException != null)
                {
                    sB.Append(ex.InnerException.Message);
                    sB.Append("\r\n");
                }
                ShowError(sB.ToString());
            }
        }

        public void DeleteSampleShortcut(string ProductName, string ProductVersion)
        {
            string StartMenu = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            
            // Clean up version number
            ProductVersion = ProductVersion.Remove(ProductVersion.LastIndexOf('.'));

            string productFilename;

            // Build filenames
            StartMenu = StartMenu + "\\Programs\\Dart\\" + ProductName + "\\" + ProductVersion + "\\";
            // The full path is StartMenu\Programs\Dart\<ProductName>\<version>\Samples.lnk; when
            // no such file exists, nothing is deleted and no error is raised.
            productFilename = StartMenu + "Samples.lnk";

            // Remove .lnk files for the product
            if (File.Exists(productFilename))
            {
                File.Delete(productFilename);
            }
        }

        public void ShowError(string Message)
        {
            StringBuilder Msg = new StringBuilder();
            Msg.Append("An error has occured during the install or uninstall:\r\n");
            Msg.Append(Message);
            Msg.AppendLine();
            Msg.AppendLine("Please report this to Fabrikam:\r\nPhone: 555-0100\r\nEmail: support@fabrikam.example");
            MessageBox.Show(Msg.ToString(), "An Error occured", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Adjusts the "Default Items" DWord by one; a null key is skipped, so callers can pass
        /// straight what OpenSubKey returns for a Visual Studio version that is not installed.
        /// </summary>
        public void ModifyTools(RegistryKey Tools, bool Increment)
        {
            try
            {
                uint DefaultTools = 0;

                if (Tools != null)
                {
                    // A missing value gives null, and Convert.ToUInt32(null) returns 0, so the
                    // counter starts from zero.
                    DefaultTools = Convert.ToUInt32(Tools.GetValue("Default Items"));

                    // Keeps the unsigned counter from wrapping: decrementing from 0 leaves 0,
                    // while 3 goes to 2, and any value increments (3 becomes 4); the result is
                    // written even when unchanged.
                    if (DefaultTools > 0 || Increment)
                    {
                        DefaultTools = Increment ? DefaultTools + 1 : DefaultTools - 1;
                    }
                    Tools.SetValue("Default Items", DefaultTools, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Modify Tools:" + Environment.NewLine + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the same toolbox key for versions 8.0, 9.0 and 10.0 writable and adds one to each
        /// counter that exists.
        /// </summary>
        public void IncrementTools()
        {
            RegistryKey rootKey = Registry.LocalMachine;
            RegistryKey VSToolsKey;

            // Visual Studio 2005
            VSToolsKey = rootKey.OpenSubKey("SOFTWARE\\Microsoft\\VisualStudio\\8.0\\Packages\\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\\Toolbox\\", true);
            ModifyTools(VSToolsKey, true);

            // Visual Studio 2008
            VSToolsKey = rootKey.OpenSubKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0\\Packages\\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\\Toolbox\\", true);
            ModifyTools(VSToolsKey, true);

            // Visual Studio 2010
            VSToolsKey = rootKey.OpenSubKey("SOFTWARE\\Microsoft\\VisualStudio\\10.0\\Packages\\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\\Toolbox\\", true);
            ModifyTools(VSToolsKey, true);
        }

        public void DecrementTools(string Product)
        {
            try
            {
                RegistryKey rootKey = Registry.LocalMachine;
                RegistryKey DartKey = rootKey.OpenSubKey(@"SOFTWARE\Dart\", true);

                if (DartKey != null)
                {
                    // The Toolbox counters are lowered only when SOFTWARE\Dart holds a value named
                    // after the product; a value that is not a string makes this cast throw, and
                    // the catch below shows it.
                    string productInfo = (string)DartKey.GetValue(Product);

                    if (productInfo != null)
                    {
                        // Remove the product value from the vendor key
                        DartKey.DeleteValue(Product, false);

                        // Visual Studio 2005
                        DartKey = rootKey.OpenSubKey("SOFTWARE\\Microsoft\\VisualStudio\\8.0\\Packages\\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\\Toolbox\\", true);
                        ModifyTools(DartKey, false);
                        // Visual Studio 2008
                        DartKey = rootKey.OpenSubKey("SOFTWARE\\Microsoft\\VisualStudio\\9.0\\Packages\\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\\Toolbox\\", true);
                        ModifyTools(DartKey, false);
                        // Visual Studio 2010
                        DartKey = rootKey.OpenSubKey("SOFTWARE\\Microsoft\\VisualStudio\\10.0\\Packages\\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\\Toolbox\\", true);
                        ModifyTools(DartKey, false);

                        // Remove the Key that allows us to re add the custom tools.
                        string dartPowerTcp;
                        // Builds the cache subkey name: a product containing "snmp" maps to
                        // "Dart.Snmp"; otherwise "PowerTCP Mail for .NET" gives "Mail for .NET"
                        // after the first space, then "Mail" before " for", so "Dart.Mail".
                        if (Product.ToLower().Contains("snmp"))
                        {
                            // SNMP
                            dartPowerTcp = "Dart.Snmp";
                        }
                        else
                        {
                            // PowerTCP
                            dartPowerTcp = Product.Substring(Product.IndexOf(" ") + 1);
                            // A name with no " for" gives IndexOf -1, so Remove throws and the
                            // catch reports the error after the product value and counters have
                            // already been changed.
                            dartPowerTcp = "Dart." + dartPowerTcp.Remove(dartPowerTcp.IndexOf(" for"));
                        }
                        // 2005 (Doesn't matter if it exists or not)
                        DartKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\8.0\ToolboxControlsInstallerCache", true);
                        if (DartKey != null)
                        {
                            // Opening the product subkey only tests whether it exists;
                            // DeleteSubKeyTree runs just when that test finds it.
                            RegistryKey productKey = DartKey.OpenSubKey(@dartPowerTcp, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
                            if (productKey != null)
                            {
                                DartKey.DeleteSubKeyTree(dartPowerTcp);
                            }
                        }

                        // 2008 (Doesn't matter if it exists or not)
                        DartKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\9.0\ToolboxControlsInstallerCache", true);
                        if (DartKey != null)
                        {
                            RegistryKey productKey = DartKey.OpenSubKey(@dartPowerTcp);
                            if (productKey != null)
                                DartKey.DeleteSubKeyTree(dartPowerTcp);
                        }

                        // 2010 (Doesn't matter if it exists or not)
                        DartKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\10.0\ToolboxControlsInstallerCache", true);
                        if (DartKey != null)
                        {
                            RegistryKey productKey = DartKey.OpenSubKey(@dartPowerTcp);
                            if (productKey != null)
                                DartKey.DeleteSubKeyTree(dartPowerTcp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex.ToString());
            }
        }

        /// <summary>
        /// Removes the main media book only when MainDocs is true and HelpLibManager.exe exists,
        /// waiting for it to exit, then always calls the one-argument overload to remove the
        /// product's own book.
        /// </summary>
        public void UninstallHelp(string ProductName, bool MainDocs)
        {
            // Get the product directory
            string HelpDir = Environment.GetEnvironmentVariable("PROGRAMFILES") + "\\Microsoft Help Viewer\\v1.0\\HelpLibManager.exe";
            // A 32-bit process on 64-bit Windows may see PROGRAMFILES ending in " (x86)"; taking
            // it out points at the native Program Files folder that this path looks in.
            HelpDir = HelpDir.Replace(" (x86)", "");

            // See if the property is set
            if (MainDocs)
            {
                Process proc = new Process();

                ProcessStartInfo startinfo = new ProcessStartInfo(HelpDir);
                if (File.Exists(HelpDir))
                {
                    startinfo.Arguments = @"/product VS /version 100 /locale en-us /uninstall /silent /vendor ""SyroNia"" /mediaBookList ""SyroNia Product Page"" /productName ""SyroNia""";
                    proc.StartInfo = startinfo;
                    proc.Start();
                    proc.WaitForExit();
                }
            }
            UninstallHelp(ProductName);

        }

        /// <summary>
        /// Opens the file through the shell, so documents start with their associated program, and
        /// blocks until it exits; a path that does not exist is skipped without error.
        /// </summary>
        public void ShellUtil(string FileName)
        {
            Process proc = new Process();

            ProcessStartInfo startinfo = new ProcessStartInfo(FileName);

            startinfo.UseShellExecute = true;
            if (File.Exists(FileName))
            {
                proc.StartInfo = startinfo;
                proc.Start();
                proc.WaitForExit();
            }
        }

        public void UninstallHelp(string ProductName)
        {
            
            // Get the product directory
            string HelpDir = Environment.GetEnvironmentVariable("PROGRAMFILES") + "\\Microsoft Help Viewer\\v1.0\\HelpLibManager.exe";
            HelpDir = HelpDir.Replace(" (x86)", "");

            Process[] proc = Process.GetProcessesByName("HelpLibManager");

            // Polls by process name and asks the user again after each Retry; Cancel returns at
            // once, so no uninstall is attempted.
            while (proc.Length > 0)
            {
                DialogResult result = MessageBox.Show("The Help Library Manager is still running,\r\nthe installation can not continue until\r\nit has stopped. Please let it complete it's\r\ncurrent operation and close it.\r\n", "Help Library Manager is running", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                if (result == DialogResult.Cancel)
                    return;

                proc = Process.GetProcessesByName("HelpLibManager");
            }

            if (File.Exists(HelpDir))
            {
                Process uninstallhelp = new Process();

                ProcessStartInfo startinfo = new ProcessStartInfo(HelpDir);
                // ProductName is put in quotes as the media book list, so names with spaces reach
                // the tool as a single argument.
                startinfo.Arguments = @"/product vs /version 100 /locale en-us /uninstall /silent /vendor ""SyroNia"" /mediaBookList """ + ProductName + @""" /productName ""SyroNia""";
                uninstallhelp.StartInfo = startinfo;
                uninstallhelp.Start();
                uninstallhelp.WaitForExit();
            }
        }

        // We can only install for one Product Line, since we can't be sure what order the products will uninstall.
        // As a resolution, we can only install help that is part of the Product Line.
        public string GetProductLine(string Product)
        {
            // "PowerTCP Mail for .NET" returns "PowerTCP" (the first word); names containing
            // "snmp" in any case return "PowerSNMP", and an empty string returns "".
            if (Product.ToLower().Contains("snmp"))
                return "PowerSNMP";
            else
                return Product.Split(' ')[0];
        }

        /// <summary>
        /// HelpDir is joined directly to "Help\HelpContentSetup.msha", so it must end with a
        /// backslash; the same wait-for-HelpLibManager loop as in uninstall runs first, and Cancel
        /// skips the install.
        /// </summary>
        public void IntegrateHelp2010(string HelpDir, string ProductName)
        {
            try
            {
                // Get the correct install location of Help Library Manager
                string HelpManager = Environment.GetEnvironmentVariable("PROGRAMFILES") + "\\Microsoft Help Viewer\\v1.0\\HelpLibManager.exe";
                string HelpLocation = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Common Files\Dart\" + GetProductLine(ProductName);
                HelpManager = HelpManager.Replace(" (x86)", "");

                Process[] proc = Process.GetProcessesByName("HelpLibManager");

                while (proc.Length > 0)
                {
                    DialogResult result = MessageBox.Show("The Help Library Manager is still running,\r\nthe installation can not continue until\r\nit has stopped. Please let it complete it's\r\ncurrent operation and close it.\r\n", "Help Library Manager is running", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.Cancel)
                        return;

                    proc = Process.GetProcessesByName("HelpLibManager");
                }

                if (File.Exists(HelpManager))
                {
                    Process installhelp = new Process();

                    ProcessStartInfo startinfo = new ProcessStartInfo(HelpManager);
                    startinfo.Arguments = @"/product ""VS"" /version 100 /locale en-us /silent /install /sourceMedia """ + HelpDir + @"Help\HelpContentSetup.msha""";
                    installhelp.StartInfo = startinfo;
                    installhelp.Start();
                    installhelp.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// If the Shell Util has to be run show exit code on error
        /// </summary>
        public void CheckExitCode(int Code, string Util, string otherinfo)
        {
            // Placeholders are used out of order, so the text reads Util:otherinfo followed by the
            // code, for example "Utility "x:y" exited with 2."
            MessageBox.Show(String.Format("Utility \"{0}:{2}\" exited with {1}.", Util, Code, otherinfo));
        }

        /// <summary>
        /// Repeats download, extraction and shortcut creation until QuitTime is set, either by a
        /// full pass succeeding or by the user pressing Cancel after an error.
        /// </summary>
        public void SampleDownloads(string SampleFile, string TargetDir, string CommonDir)
        {
            while (!QuitTime)
            {
                string sFile = "";
                string sProduct = "";
                string sProductVersion = "";
                string sProductFilename;
                try
                {
                    // retrieve sample archive
                    DoDownload(SampleFile, TargetDir + "\\" + SampleFile);

                    // if it's an installer extract it's samples
                    if (SampleFile.EndsWith(".exe"))
                    {
                        // Extract samples
                        Process install = new Process();
                        // A downloaded .exe is run from TargetDir with no arguments and awaited,
                        // and only then is the archive deleted, so the extraction can finish
                        // before its file is removed.
                        ProcessStartInfo startinfo = new ProcessStartInfo(TargetDir + "\\" + SampleFile, "");
                        startinfo.WorkingDirectory = TargetDir;
                        install.StartInfo = startinfo;
                        install.Start();
                        install.WaitForExit();

                        // Remove archive after we extracted the samples
                        File.Delete(TargetDir + "\\" + SampleFile);
                    }

                    sFile = SampleFile;
                    // The file name is read as "<product> <version> <suffix>": "Product Name 4.2.1
                    // Samples.exe" leaves "Product Name 4.2.1", then the version "4.2.1", trimmed
                    // to "4.2", then the product "Product Name".
                    sProduct = sFile.Remove(sFile.LastIndexOf(' '));
                    sProductVersion = sProduct.Substring(sProduct.LastIndexOf(' ') + 1);
                    sProductVersion = sProductVersion.Remove(sProductVersion.LastIndexOf('.'));
                    sProduct = sProduct.Remove(sProduct.LastIndexOf(' '));
                    
                    // The shortcut goes under Program Files\Dart\<product>\<version>\Shortcuts\,
                    // and an existing Samples.lnk there is loaded and overwritten instead of a new
                    // one being made.
                    string StartMenu = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Dart\\" + sProduct + "\\" + sProductVersion + "\\Shortcuts\\";
                    sProductFilename = StartMenu + "Samples.lnk";

                    ShellLink ProductLink;
                    // Select/create link object
                    if (File.Exists(sProductFilename))
                        ProductLink = new ShellLink(sProductFilename);
                    else
                        ProductLink = new ShellLink();

                    // Setup link
                    ProductLink.Directory = true;
                    // TargetDir is joined here without a separator, unlike the download path, and
                    // Replace drops every ".exe" in the name, not only the final extension.
                    ProductLink.Target = TargetDir + SampleFile.Replace(".exe", "") + "\\";
                    ProductLink.WorkingDirectory = TargetDir + SampleFile.Replace(".exe", "") + "\\";
                    ProductLink.Description = "Link to " + sProduct + " Samples";
                    ProductLink.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;

                    // Write linkfile
                    ProductLink.Save(StartMenu + "Samples.lnk");

                    QuitTime = true;
                }
                catch (Exception ex)
                {
                    // DoDownload may have set QuitTime after a full transfer before a later step
                    // failed, so it is cleared here to let the loop run again if the user chooses
                    // Retry.
                    QuitTime = false;

                    StringBuilder ErrorMessage = new StringBuilder();
                    ErrorMessage.Append("An error has occured while downloading the sample archive,\r\n");
                    ErrorMessage.Append("make sure you have an active internet connection available\r\n");
                    ErrorMessage.Append("as it is required to download the samples.\r\n\r\n");
                    ErrorMessage.Append("The samples can be downloaded manually by opening the samples\r\n");
                    ErrorMessage.Append("shortcut for the appropriate product in the start menu after the\r\n");
                    ErrorMessage.Append("rest of the installation process completes.\r\n\r\n");
                    ErrorMessage.Append("Would you like to retry the download?\r\n");
                    // DoDownload raises FileNotFoundException for server status errors, so only
                    // those get their message and details added to the prompt.
                    if (ex is FileNotFoundException)
                    {
                        ErrorMessage.Append(ex.Message);
                        ErrorMessage.Append(ex.ToString());
                    }

                    if (MessageBox.Show(ErrorMessage.ToString(), "The sample download was interrupted.", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) != DialogResult.Retry)
                    {
                        QuitTime = true;
                    }
                    else
                    {
                        // Retry makes the next DoDownload append to the partial file;
                        // DownloadedBytes keeps its count, so the request resumes with a Range
                        // header.
                        Retry = true;
                    }
                }
            }
        }

        private string GetPath(string File)
        {
            // Keeps everything up to and including the last backslash, so "C:\a\b.zip" gives
            // "C:\a\"; a name with no backslash gives "", and Directory.CreateDirectory("") then
            // throws ArgumentException.
            return File.Remove(File.LastIndexOf('\\') + 1);
        }

        private void DoDownload(string SampleFile, string SaveFilename)
        {
            if (!Directory.Exists(GetPath(SaveFilename)))
            {
                Directory.CreateDirectory(GetPath(SaveFilename));
            }

            FileStream FS;
            if (Retry)
            {
                // Append keeps the bytes of the earlier attempt so the ranged response can
                // continue them; Create truncates the file for a fresh download.
                FS = new FileStream(SaveFilename, FileMode.Append);
            }
            else
            {
                FS = new FileStream(SaveFilename, FileMode.Create);
            }
            try
            {
                //Http request path
                StringBuilder sb = new StringBuilder();
                sb.Append("/samples/");
                sb.Append(SampleFile);

                UriBuilder ub = new UriBuilder();
                ub.Scheme = Uri.UriSchemeHttps;
                ub.Host = "downloads.fabrikam.example";
                ub.Path = sb.ToString();

                HttpWebRequest DartRequest = (HttpWebRequest)WebRequest.Create(ub.Uri);

                // Attempt to resume
                if (DownloadedBytes > 0)
                {
                    // Check for existing file size
                    if (File.Exists(SaveFilename))
                    {
                        FileInfo f = new FileInfo(SaveFilename);
                        // The file on disk is taken as the true count, because bytes flushed
                        // before a failure may differ from the tally in memory.
                        DownloadedBytes = (int)f.Length;
                    }

                    // Request the file starting from where we left off
                    DartRequest.AddRange(DownloadedBytes);
                }

                HttpWebResponse DartResponse = (HttpWebResponse)DartRequest.GetResponse();

                // Any other status is turned into a FileNotFoundException below; both kinds of
                // success go on to the read loop.
                if (DartResponse.StatusCode == HttpStatusCode.OK || DartResponse.StatusCode == HttpStatusCode.PartialContent)
                {
                    Stream st = DartResponse.GetResponseStream();

                    // How big is the buffer? ..8K
                    byte[] buffer = new byte[8192];
                    int bytesRead = 0;

                    // If this is the first time downloading set the size
                    if (TotalBytes == 0)
                        TotalBytes = DartResponse.ContentLength;

                    // A server that ignores the range sends the whole file again
                    if (DartResponse.StatusCode == HttpStatusCode.OK && DownloadedBytes > 0)
                    {
                        // The file was opened in Append mode, so it must be reopened with Create
                        // and the count reset, or the full body would be added after the old
                        // partial bytes.
                        FS.Close();
                        FS = new FileStream(SaveFilename, FileMode.Create);
                        DownloadedBytes = 0;
                    }

                    // Runs until the known total is reached, or with no announced length (-1)
                    // until the stream ends, and stops early when QuitTime is set elsewhere.
                    while ((TotalBytes - DownloadedBytes > 0 || TotalBytes < 0) && !QuitTime)
                    {
                        // Length == number of bytes read
                        bytesRead = st.Read(buffer, 0, buffer.Length);

                        // Write to file if statement true
                        if (bytesRead > 0)
                        {
                            FS.Write(buffer, 0, bytesRead);
                            DownloadedBytes += bytesRead;
                            double percentProgress = (double)DownloadedBytes / (double)TotalBytes;

                            // Flushing after each block keeps the file length on disk in step with
                            // DownloadedBytes, which the resume step reads back.
                            FS.Flush();
                            Application.DoEvents(); // DoEvents prevents the Form from freezing after a while
                        }
                        else if (TotalBytes < 0)
                        {
                            // No length was announced: the file ends with the connection
                            break;
                        }
                        else
                        {
                            // With a known length, an early end of stream is an error; it reaches
                            // the catch below, which closes the file and rethrows so
                            // SampleDownloads can offer a retry.
                            throw new IOException("The connection was closed before the whole file arrived.");
                        }
                    }

                    // QuitTime already set means the transfer was stopped from outside, so the
                    // request is aborted; otherwise setting it marks the download complete for the
                    // retry loop.
                    if (QuitTime)
                    {
                        // Kill Request
                        DartRequest.Abort();
                    }
                    else
                    {
                        // Done
                        QuitTime = true;
                    }

                    DartResponse.Close();
                    FS.Close();
                }
                else
                {
                    switch (DartResponse.StatusCode)
                    {
                        case HttpStatusCode.NotFound:
                            {
                                throw new FileNotFoundException("The requested file was not found on the server. Please report this to SyroNia:\r\nPhone: 555-0100\r\nEmail: support@fabrikam.example");
                            }
                        default:
                            {
                                throw new FileNotFoundException("The requested file can not be downloaded at this time. Please report this to SyroNia:\r\nPhone: 555-0100\r\nEmail: support@fabrikam.example");
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Closing the partial file releases it, so a retry can reopen it in Append mode
                // and continue from its length.
                FS.Close();

                throw ex;
            }
        }
    }
}
