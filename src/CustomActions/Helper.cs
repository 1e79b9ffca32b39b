/*
 * Installer helper routines, keyed by a product name. They write and remove per-product trial
 * license values in the registry and raise or lower toolbox item counters under several IDE
 * version keys. They also register a folder's DLLs for COM through RegAsm, install and remove help
 * content by running the help viewer's content manager, and download a sample archive that can
 * resume on retry. Most methods stand alone and are called one at a time by the setup. The only
 * shared state is the download fields, which SampleDownloads and DoDownload use together across
 * retry passes. Registry and process failures are mostly swallowed, while problems the user must
 * act on appear as modal message boxes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Configuration;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;





namespace CustomActions
{
    /// <summary>
    /// Holds no state apart from the event-log source names and the download progress fields, so
    /// one instance can serve every call made during a setup run.
    /// </summary>
    class Helper
    {

        /// <summary>
        /// Registry path under which trial keys are stored, one value per product name. It is used
        /// under both LocalMachine and CurrentUser.
        /// </summary>
        private const string keyname = @"SOFTWARE\Dart\PowerTCP\License";
        private const string altkeyname = @"SOFTWARE\Wow6432Node\Dart\PowerTCP\License";

        /// <summary>
        /// Download state shared by SampleDownloads and DoDownload. Retry makes the next attempt
        /// append to the partial file, QuitTime ends both the retry loop and the read loop,
        /// DownloadedBytes is the resume offset, and TotalBytes is the full length taken from the
        /// first response.
        /// </summary>
        private bool Retry;
        private bool QuitTime;
        private int DownloadedBytes;
        private long TotalBytes;
        private string sSource;
        private string sLog;
        private string sEvent;

        /// <summary>
        /// Only the source and log names are set here. The download fields start at their defaults:
        /// false, false, 0 and 0.
        /// </summary>
        public Helper()
        {
            sSource = "Dart Communications Product Installer";
            sLog = "Application";
        }

        /// <summary>
        /// Registers the event source under the custom log the first time it is needed, then writes
        /// one Error entry with event ID 1. The entry text is Event and Message joined by a CRLF.
        /// </summary>
        public void WriteToLog(string Event, string Message)
        {
            EventLog log = new EventLog("Dart Installs");
            if (!EventLog.SourceExists(sSource))
                EventLog.CreateEventSource(sSource, "Dart Installs");

            EventLog.WriteEntry(sSource, Event + "\r\n" + Message, EventLogEntryType.Error, 1);
        }


        /// <summary>
        /// Both directions use the same fixed TripleDES key and IV, built from ASCII literals.
        /// Encrypt and Decrypt are inverses only because both go through this method.
        /// </summary>
        private ICryptoTransform GetCryptoTransform(bool encrypt)
        {
            TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();
            byte[] key = ASCIIEncoding.ASCII.GetBytes("KEY_PLACEHOLDER_");
            byte[] iv = ASCIIEncoding.ASCII.GetBytes("IV_PLACE");

            if (encrypt) return provider.CreateEncryptor(key, iv);
            return provider.CreateDecryptor(key, iv);
        }


        /// <summary>
        /// Takes the ASCII bytes of the text, encrypts them, and returns the ciphertext as Base64.
        /// FlushFinalBlock must run before ToArray so that the padded last block is in the memory
        /// stream.
        /// </summary>
        private string Encrypt(string dataToEncrypt)
        {
            ICryptoTransform cryptoTransform = GetCryptoTransform(true);
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream,
                cryptoTransform, CryptoStreamMode.Write);
            byte[] buffer = System.Text.ASCIIEncoding.ASCII.GetBytes(dataToEncrypt);
            cryptoStream.Write(buffer, 0, buffer.Length);
            cryptoStream.FlushFinalBlock();
            byte[] out_buffer = memoryStream.ToArray();
            return Convert.ToBase64String(out_buffer);
        }




        /// <summary>
        /// Reverses Encrypt: Base64 to ciphertext to ASCII text. The buffer is sized to the Base64
        /// string's length, which is always longer than the padded ciphertext and so longer than
        /// the plaintext it holds. Only the bytes reported by Read are turned back into text.
        /// </summary>
        private string Decrypt(string dataToDecrypt)
        {
            ICryptoTransform cryptoTransform = GetCryptoTransform(false);
            MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(dataToDecrypt));
            CryptoStream cryptoStream = new CryptoStream(memoryStream,
                cryptoTransform, CryptoStreamMode.Read);
            byte[] buffer = new byte[dataToDecrypt.Length];
            int length = cryptoStream.Read(buffer, 0, buffer.Length);
            return System.Text.ASCIIEncoding.ASCII.GetString(buffer, 0, length);
        }

        /// <summary>
        /// Install only clears any trial key left for the product. Any exception is discarded so
        /// that the setup goes on.
        /// </summary>
        public void Install(string product)
        {
            try
            {
                RemoveTrialKey(product);
            }
            catch
            {
            }

        }


        /// <summary>
        /// Creates the license key under LocalMachine if it is missing and writes the product's
        /// value. It then reads the value back as a check. If the read returns null, an error box
        /// is shown, but the key is still flushed and closed.
        /// </summary>
        public void SetTrialKey(string product, string trialKey)
        {
            RegistryKey localMachine = Registry.LocalMachine;
            RegistryKey key = localMachine.CreateSubKey(keyname);
            key.SetValue(product, trialKey);
            if (key.GetValue(product) == null)
            {
                ShowError(string.Format("\r\nThe trial key could not be installed:\r\nAn attempt to access the registry failed.\r\n"));
            }
            key.Flush();
            key.Close();
        }







        /// <summary>
        /// Deletes the product's trial value from LocalMachine and then from CurrentUser, each in
        /// its own try block. A missing key (null from OpenSubKey) or a missing value in the first
        /// hive therefore does not stop the attempt on the second.
        /// </summary>
        public void RemoveTrialKey(string product)
        {
            try
            {
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey key = localMachine.OpenSubKey(keyname, true);
                key.DeleteValue(product);
                key.Close();
            }
            catch
            {
            }

            try
            {
                RegistryKey localUser = Registry.CurrentUser;
                RegistryKey key = localUser.OpenSubKey(keyname, true);
                key.DeleteValue(product);
                key.Close();
            }
            catch
            {
            }
        }


        public void Uninstall(string product)
        {
        }


        /// <summary>
        /// Lowers the toolbox counters first, then removes the Samples shortcut from the same
        /// folder layout that SampleDownloads writes to. The version is cut at its last dot, so
        /// "4.2.1" becomes the folder "4.2". A version with no dot makes Remove throw, and this
        /// method does not catch it.
        /// </summary>
        public void DeleteSampleShortcut(string ProductName, string ProductVersion)
        {
            DecrementTools(ProductName);

            string PathDirs = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Dart\" + ProductName + @"\Shortcuts\" + ProductVersion.Remove(ProductVersion.LastIndexOf('.')) + @"\";

            string StartMenuPath = PathDirs + "Samples.lnk";
            if (File.Exists(StartMenuPath))
            {


                // The delete happens only when the link exists, so calling this twice is harmless.
                File.Delete(StartMenuPath);

            }


        }

        /// <summary>
        /// Wraps Message between a fixed heading and a fixed support-contact footer and shows it as
        /// a modal Stop box. The call blocks until the user presses OK.
        /// </summary>
        public void ShowError(string Message)
        {
            StringBuilder text = new StringBuilder();
            text.Append("An error has occured during the install or uninstall:\r\n");

            text.Append(Message);
            text.AppendLine();
            text.AppendLine("Please report this to Examplesoft:\r\nPhone: 555-0100\r\nEmail: support@examplesoft.example");
            System.Windows.Forms.MessageBox.Show(text.ToString(), "An Error occured", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }


        /// <summary>
        /// Changes the DWORD "Default Items" under Tools by one. A null key is skipped. A missing
        /// value reads as null, which Convert turns into 0.
        /// </summary>
        public void ModifyTools(RegistryKey Tools, bool Increment)
        {

            try
            {
                uint DefaultItems = 0;
                if (Tools != null)
                {

                    DefaultItems = Convert.ToUInt32(Tools.GetValue("Default Items"));
                    // Decrementing happens only from a count above zero, so the unsigned counter
                    // stops at 0 and never wraps. For example, 3 goes to 2, while 0 stays 0.
                    // Incrementing is always done.
                    if (DefaultItems > 0 || Increment)
                    {
                        DefaultItems = Increment ? DefaultItems + 1 : DefaultItems - 1;
                    }
                    // The value is written back even when it is unchanged, so the value always
                    // exists afterwards as a DWORD.
                    Tools.SetValue("Default Items", DefaultItems, RegistryValueKind.DWord);

                }
            }
            catch (Exception e)
            {

            }
        }


        /// <summary>
        /// Handles the two current-user 11.0 toolbox keys, the plain one and the _Config one. Each
        /// key is created with a count of 0 if it is missing, so a fresh key ends at 1 after the
        /// increment.
        /// </summary>
        public void IncrementToolsCU()
        {
            RegistryKey rkey = Registry.CurrentUser;
            RegistryKey Tools = rkey.OpenSubKey(@"Software\Microsoft\VisualStudio\11.0\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\", true);

            if (Tools == null)
            {
                Tools = rkey.CreateSubKey(@"Software\Microsoft\VisualStudio\11.0\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\");
                if (Tools != null)
                    Tools.SetValue("Default Items", 0, RegistryValueKind.DWord);
            }



            // Tools is reassigned without being closed. Only the second key is closed at the end.
            ModifyTools(Tools, true);
            Tools = rkey.OpenSubKey(@"Software\Microsoft\VisualStudio\11.0_Config\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\", true);

            if (Tools == null)
            {
                Tools = rkey.CreateSubKey(@"Software\Microsoft\VisualStudio\11.0_Config\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\");
                if (Tools != null)
                    Tools.SetValue("Default Items", 0, RegistryValueKind.DWord);
            }
            ModifyTools(Tools, true);
            Tools.Close();
        }

        /// <summary>
        /// Increments the local-machine counters for the 8.0, 9.0 and 10.0 keys only if they
        /// already exist, because ModifyTools skips null. The 11.0 key is created when missing,
        /// seeded with 0, and then incremented.
        /// </summary>
        public void IncrementTools()
        {
            RegistryKey rkeyH = Registry.LocalMachine;
            RegistryKey Tools = rkeyH.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\8.0\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\", true);

            ModifyTools(Tools, true);
            Tools = rkeyH.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\9.0\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\", true);
            ModifyTools(Tools, true);
            Tools = rkeyH.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\10.0\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\", true);
            ModifyTools(Tools, true);
            Tools = rkeyH.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\11.0\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\", true);

            if (Tools == null)
            {
                // Registry paths are case-insensitive, so "Software" here names the same key that
                // was just opened with "SOFTWARE".
                Tools = rkeyH.CreateSubKey(@"Software\Microsoft\VisualStudio\11.0\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\");
                if (Tools != null)
                    Tools.SetValue("Default Items", 0, RegistryValueKind.DWord);
            }
            ModifyTools(Tools, true);
            Tools.Close();
        }
        /// <summary>
        /// Removes the product's toolbox cache subtree from the current-user cache key of each
        /// version from 8.0 to 11.0. The current-user 11.0 counters are lowered only when the 11.0
        /// cache key exists. Every exception is swallowed.
        /// </summary>
        public void DecrementToolsCU(string Product)
        {
            try
            {

                RegistryKey rkey = Registry.CurrentUser;
                RegistryKey Tools;
                string Key = "";

                // Any product whose name contains "snmp", in any case, maps to one fixed cache key
                // name.
                if (Product.ToLower().Contains("snmp"))                
                    Key = "Dart.Snmp";
                else
                {
                    // Otherwise the second space-separated word gets the fixed prefix. For
                    // example, "Alpha Beta Gamma" gives "Beta". A name with fewer than three words
                    // makes Remove(-1) throw, and the catch then skips every deletion.
                    Key = Product.Substring(Product.IndexOf(" ") + 1);
                    Key = "Dart." + Key.Remove(Key.IndexOf(" "));
                }

                Tools = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\8.0\ToolboxControlsInstallerCache", true);


                // This version's check asks for full control when opening the subkey. The later
                // versions only check that the subkey can be opened.
                if ((Tools != null) && (Tools.OpenSubKey(Key, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl) != null))
                {
                    Tools.DeleteSubKeyTree(Key);
                }

                Tools = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\9.0\ToolboxControlsInstallerCache", true);

                if ((Tools != null) && (Tools.OpenSubKey(Key) != null))
                {
                    Tools.DeleteSubKeyTree(Key);
                }

                Tools = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\10.0\ToolboxControlsInstallerCache", true);

                if ((Tools != null) && (Tools.OpenSubKey(Key) != null))
                {
                    Tools.DeleteSubKeyTree(Key);
                }

                Tools = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\11.0\ToolboxControlsInstallerCache", true);
                if (Tools != null)
                {
                    if (Tools.OpenSubKey(Key) != null)
                    {
                        Tools.DeleteSubKeyTree(Key);
                    }

                    // The counter decrements are nested inside the 11.0 cache check, so they are
                    // skipped when that cache key is absent.
                    Tools = rkey.OpenSubKey(@"Software\Microsoft\VisualStudio\11.0\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\", true);
                    ModifyTools(Tools, false);

                    Tools = rkey.OpenSubKey(@"Software\Microsoft\VisualStudio\11.0_Config\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\", true);
                    ModifyTools(Tools, false);

                }
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Uses the product's value under the vendor key in LocalMachine as a marker. Only when the
        /// value exists is it deleted and the four local-machine toolbox counters (8.0 to 11.0)
        /// lowered. A second call for the same product therefore finds no marker and changes
        /// nothing.
        /// </summary>
        public void DecrementTools(string Product)
        {
            try
            {
                RegistryKey rkey = Registry.CurrentUser;
                RegistryKey rkeyH = Registry.LocalMachine;
                RegistryKey Tools;

                Tools = rkeyH.OpenSubKey(@"SOFTWARE\Dart\", true);



                if (Tools != null)
                {

                    // The cast assumes a string value. Any other kind throws InvalidCastException,
                    // which the outer catch swallows, and then no counter changes.
                    string CDir = (string)Tools.GetValue(Product);
                    if (CDir != null)
                    {

                        Tools.DeleteValue(Product, false);


                        Tools = rkeyH.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\8.0\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\", true);
                        ModifyTools(Tools, false);

                        Tools = rkeyH.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\9.0\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\", true);
                        ModifyTools(Tools, false);

                        Tools = rkeyH.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\10.0\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\", true);
                        ModifyTools(Tools, false);

                        Tools = rkeyH.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\11.0\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox\", true);
                        ModifyTools(Tools, false);

                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// When MainDocs is set, first removes the shared product-page book, then always removes
        /// the product's own book through the single-argument overload. Unlike that overload, this
        /// first step does not wait for a running help manager.
        /// </summary>
        public void UninstallHelp2010(string ProductName, bool MainDocs)
        {
            string HelpLibraryManager = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Microsoft Help Viewer\v1.0\HelpLibManager.exe";

            // Removing " (x86)" makes the path point at the native Program Files folder even when
            // PROGRAMFILES returned the 32-bit one. For this viewer version the path is always
            // stripped, without first checking the original.
            HelpLibraryManager = HelpLibraryManager.Replace(" (x86)", "");


            if (MainDocs)
            {
                Process p = new Process();

                ProcessStartInfo pStart = new ProcessStartInfo(HelpLibraryManager);


                // If the manager executable is missing, the shared-book step is silently skipped,
                // but the product-specific removal below still runs.
                if (File.Exists(HelpLibraryManager))
                {

                    pStart.Arguments = @"/product VS /version 100 /locale en-us /uninstall /silent /vendor ""Dart Communications"" /mediaBookList ""Dart Communications Product Page"" /productName ""Dart Communications""";

                    p.StartInfo = pStart;
                    p.Start();
                    p.WaitForExit();
                }
            }
            UninstallHelp2010(ProductName);

        }
        /// <summary>
        /// Same two-step removal as UninstallHelp2010 with MainDocs. This one uses the v2.0 manager
        /// and catalog VisualStudio11. The " (x86)" part is stripped only when the first path does
        /// not exist.
        /// </summary>
        public void UninstallHelp2012(string ProductName, bool MainDocs)
        {
            string HelpLibraryManager = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Microsoft Help Viewer\v2.0\HlpCtntMgr.exe";
            if (!File.Exists(HelpLibraryManager))
                HelpLibraryManager = HelpLibraryManager.Replace(" (x86)", "");


            if (MainDocs)
            {
                Process p = new Process();

                ProcessStartInfo pStart = new ProcessStartInfo(HelpLibraryManager);


                if (File.Exists(HelpLibraryManager))
                {

                    pStart.Arguments = @"/operation uninstall /catalogName VisualStudio11 /locale en-us /silent /vendor ""Dart Communications"" /booklist ""Dart Communications Product Page"" /productName ""Dart Communications"" /wait 0";

                    p.StartInfo = pStart;
                    p.Start();
                    p.WaitForExit();
                }
            }
            UninstallHelp2012(ProductName);

        }




        /// <summary>
        /// Waits until no HelpLibManager process is running, then silently removes the named
        /// product book. The user can Retry, which looks at the process list again, or Cancel,
        /// which returns without removing anything.
        /// </summary>
        public void UninstallHelp2010(string ProductName)
        {
            string HelpLibraryManager = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Microsoft Help Viewer\v1.0\HelpLibManager.exe";

            HelpLibraryManager = HelpLibraryManager.Replace(" (x86)", "");

            Process[] running;

            running = Process.GetProcessesByName("HelpLibManager");
            while (running.Length > 0)
            {

                DialogResult result = MessageBox.Show("The Help Library Manager is still running,\r\nthe installation can not continue until\r\nit has stopped. Please let it complete it's\r\ncurrent operation and close it.\r\n",
                                           "Help Library Manager is running",
                                           MessageBoxButtons.RetryCancel,
                                           MessageBoxIcon.Exclamation,
                                           MessageBoxDefaultButton.Button1);
                if (result == DialogResult.Cancel)
                    return;
                running = Process.GetProcessesByName("HelpLibManager");
            }




            if (File.Exists(HelpLibraryManager))
            {
                Process p = new Process();

                ProcessStartInfo pStart = new ProcessStartInfo(HelpLibraryManager);

                // StripQuotes removes embedded double quotes, so the product name stays one quoted
                // argument on the command line.
                pStart.Arguments = string.Format(@"/product vs /version 100 /locale en-us /uninstall /silent /vendor ""Dart Communications"" /mediaBookList ""{0}"" /productName ""Dart Communications""", StripQuotes(ProductName)); 

                p.StartInfo = pStart;
                p.Start();
                p.WaitForExit();
            }


        }

        /// <summary>
        /// Same pattern as the 2010 overload, but for the v2.0 content manager and catalog
        /// VisualStudio11. The /wait 0 switch is passed to the manager, and this process still
        /// blocks on WaitForExit.
        /// </summary>
        public void UninstallHelp2012(string ProductName)
        { 
            string HelpLibraryManager = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Microsoft Help Viewer\v2.0\HlpCtntMgr.exe";            
            if (!File.Exists(HelpLibraryManager))
            {                 
                HelpLibraryManager = HelpLibraryManager.Replace(" (x86)", "");
            }

            Process[] running;
            // The process name HlpCtntMgr is shared by every v2.x viewer. Any running instance,
            // whatever its version, therefore holds this method in the Retry loop.
            running = Process.GetProcessesByName("HlpCtntMgr");
            
            while (running.Length > 0)
            {

                DialogResult result = MessageBox.Show("The Help Library Manager is still running,\r\nthe installation can not continue until\r\nit has stopped. Please let it complete it's\r\ncurrent operation and close it.\r\n",
                                           "Help Library Manager is running",
                                           MessageBoxButtons.RetryCancel,
                                           MessageBoxIcon.Exclamation,
                                           MessageBoxDefaultButton.Button1);
                if (result == DialogResult.Cancel)
                    return;
                running = Process.GetProcessesByName("HlpCtntMgr");
            }

            if (File.Exists(HelpLibraryManager))
            {
                Process p = new Process();

                ProcessStartInfo pStart = new ProcessStartInfo(HelpLibraryManager);

                pStart.Arguments = string.Format(@"/operation uninstall /catalogName VisualStudio11 /locale en-us /silent /vendor ""Dart Communications"" /booklist ""{0}"" /productName ""Dart Communications"" /wait 0", StripQuotes(ProductName)); 

                p.StartInfo = pStart;
                p.Start();
                p.WaitForExit();
            }


        }
        /// <summary>
        /// Same as UninstallHelp2012, but with the v2.1 manager and catalog VisualStudio12.
        /// </summary>
        public void UninstallHelp2013(string ProductName)
        {
            string HelpLibraryManager = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Microsoft Help Viewer\v2.1\HlpCtntMgr.exe";
            if (!File.Exists(HelpLibraryManager))
            {
                HelpLibraryManager = HelpLibraryManager.Replace(" (x86)", "");
            }

            Process[] running;
            running = Process.GetProcessesByName("HlpCtntMgr");

            while (running.Length > 0)
            {

                DialogResult result = MessageBox.Show("The Help Library Manager is still running,\r\nthe installation can not continue until\r\nit has stopped. Please let it complete it's\r\ncurrent operation and close it.\r\n",
                                           "Help Library Manager is running",
                                           MessageBoxButtons.RetryCancel,
                                           MessageBoxIcon.Exclamation,
                                           MessageBoxDefaultButton.Button1);
                if (result == DialogResult.Cancel)
                    return;
                running = Process.GetProcessesByName("HlpCtntMgr");
            }


            if (File.Exists(HelpLibraryManager))
            {
                Process p = new Process();

                ProcessStartInfo pStart = new ProcessStartInfo(HelpLibraryManager);

                pStart.Arguments = string.Format(@"/operation uninstall /catalogName VisualStudio12 /locale en-us /silent /vendor ""Dart Communications"" /booklist ""{0}"" /productName ""Dart Communications"" /wait 0",
                                                             StripQuotes(ProductName));
                p.StartInfo = pStart;
                p.Start();
                p.WaitForExit();
            }

        }


        /// <summary>
        /// Same as UninstallHelp2012, but with the v2.2 manager and catalog VisualStudio14.
        /// </summary>
        public void UninstallHelp2015(string ProductName)
        {
            string HelpLibraryManager = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Microsoft Help Viewer\v2.2\HlpCtntMgr.exe";
            if (!File.Exists(HelpLibraryManager))
            {
                HelpLibraryManager = HelpLibraryManager.Replace(" (x86)", "");
            }

            Process[] running;
            running = Process.GetProcessesByName("HlpCtntMgr");

            while (running.Length > 0)
            {

                DialogResult result = MessageBox.Show("The Help Library Manager is still running,\r\nthe installation can not continue until\r\nit has stopped. Please let it complete it's\r\ncurrent operation and close it.\r\n",
                                           "Help Library Manager is running",
                                           MessageBoxButtons.RetryCancel,
                                           MessageBoxIcon.Exclamation,
                                           MessageBoxDefaultButton.Button1);
                if (result == DialogResult.Cancel)
                    return;
                running = Process.GetProcessesByName("HlpCtntMgr");
            }

            if (File.Exists(HelpLibraryManager))
            {
                Process p = new Process();

                ProcessStartInfo pStart = new ProcessStartInfo(HelpLibraryManager);

                pStart.Arguments = string.Format(@"/operation uninstall /catalogName VisualStudio14 /locale en-us /silent /vendor ""Dart Communications"" /booklist ""{0}"" /productName ""Dart Communications"" /wait 0",
                                                             StripQuotes(ProductName));
                p.StartInfo = pStart;
                p.Start();
                p.WaitForExit();
            }

        }



        /// <summary>
        /// Same as UninstallHelp2012, but with the v2.3 manager and catalog VisualStudio15.
        /// </summary>
        public void UninstallHelp2017(string ProductName)
        {
            string HelpLibraryManager = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Microsoft Help Viewer\v2.3\HlpCtntMgr.exe";
            if (!File.Exists(HelpLibraryManager))
            {
                HelpLibraryManager = HelpLibraryManager.Replace(" (x86)", "");
            }

            Process[] running;
            running = Process.GetProcessesByName("HlpCtntMgr");

            while (running.Length > 0)
            {

                DialogResult result = MessageBox.Show("The Help Library Manager is still running,\r\nthe installation can not continue until\r\nit has stopped. Please let it complete it's\r\ncurrent operation and close it.\r\n",
                                           "Help Library Manager is running",
                                           MessageBoxButtons.RetryCancel,
                                           MessageBoxIcon.Exclamation,
                                           MessageBoxDefaultButton.Button1);
                if (result == DialogResult.Cancel)
                    return;
                running = Process.GetProcessesByName("HlpCtntMgr");
            }

            if (File.Exists(HelpLibraryManager))
            {
                Process p = new Process();

                ProcessStartInfo pStart = new ProcessStartInfo(HelpLibraryManager);

                pStart.Arguments = string.Format(@"/operation uninstall /catalogName VisualStudio15 /locale en-us /silent /vendor ""Dart Communications"" /booklist ""{0}"" /productName ""Dart Communications"" /wait 0",
                                                             StripQuotes(ProductName));
                p.StartInfo = pStart;
                p.Start();
                p.WaitForExit();
            }

        }












        /// <summary>
        /// Returns a fixed line name for any product containing "snmp", and otherwise the first
        /// space-separated word. For example, "Alpha Beta" gives "Alpha". A name with no space is
        /// returned whole.
        /// </summary>
        public string GetProductLine(string Product)
        {
            if (Product.ToLower().Contains("snmp"))
                return "PowerSNMP";
            string FullProd = Product.Split(' ')[0];
            return FullProd;
        }

        /// <summary>
        /// Installs help content from HelpDir plus the version cut at its last dot, so HelpDir
        /// "C:\P\" with version "4.2.1" reads from "C:\P\4.2\Help\". HelpDir must therefore end
        /// with a separator. Every exception is swallowed, including a version with no dot, and in
        /// that case nothing is installed.
        /// </summary>
        public void IntegrateHelp2012(string HelpDir, string ProductName, string Version)
        {
            try
            {
                HelpDir = (HelpDir + Version.Remove(Version.LastIndexOf('.')) + "\\");

                string HelpLibraryManager = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Microsoft Help Viewer\v2.0\HlpCtntMgr.exe";
                if (!File.Exists(HelpLibraryManager))
                {
                    HelpLibraryManager = HelpLibraryManager.Replace(" (x86)", "");
                }

                // LicenseDir is computed from GetProductLine, but this method passes it to
                // nothing.
                string LicenseDir = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Common Files\Dart\" + GetProductLine(ProductName);

                Process[] running;
                running = Process.GetProcessesByName("HlpCtntMgr");

                while (running.Length > 0)
                {                    
                    DialogResult result = MessageBox.Show("The Help Library Manager is still running,\r\nthe installation can not continue until\r\nit has stopped. Please let it complete it's\r\ncurrent operation and close it.\r\n",
                                               "Help Library Manager is running",
                                               MessageBoxButtons.RetryCancel,
                                               MessageBoxIcon.Exclamation,
                                               MessageBoxDefaultButton.Button1);
                    // Cancel leaves without installing. Because the return is inside the try
                    // block, the caller sees no error.
                    if (result == DialogResult.Cancel)
                        return;
                    running = Process.GetProcessesByName("HlpCtntMgr");
                }

                if (File.Exists(HelpLibraryManager))
                {

                    // Prefers the 2012-specific setup file and falls back to the generic one. The
                    // fallback is not checked for existence, so a missing file is left for the
                    // manager to report.
                    string SourceFile = HelpDir + @"Help\HelpContentSetup2012.msha";
                    if (!File.Exists(SourceFile))
                        SourceFile = HelpDir + @"Help\HelpContentSetup.msha";

                    Process p = new Process();
                    ProcessStartInfo pStart = new ProcessStartInfo(HelpLibraryManager);
                    pStart.Arguments = string.Format(@"/silent /operation install /catalogName VisualStudio11 /locale EN-us /sourceuri ""{0}"" /wait 0", StripQuotes(SourceFile));                        
                    p.StartInfo = pStart;
                    p.Start();
                    p.WaitForExit();
                }
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Same as IntegrateHelp2012, but with the v2.2 manager and catalog VisualStudio14. It uses
        /// the same source-file preference.
        /// </summary>
        public void IntegrateHelp2015(string HelpDir, string ProductName, string Version)
        {
            try
            {
                HelpDir = (HelpDir + Version.Remove(Version.LastIndexOf('.')) + "\\");

                string HelpLibraryManager = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Microsoft Help Viewer\v2.2\HlpCtntMgr.exe";
                if (!File.Exists(HelpLibraryManager))
                {
                    HelpLibraryManager = HelpLibraryManager.Replace(" (x86)", "");
                }

                string LicenseDir = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Common Files\Dart\" + GetProductLine(ProductName);

                Process[] running;
                running = Process.GetProcessesByName("HlpCtntMgr");

                while (running.Length > 0)
                {                    
                    DialogResult result = MessageBox.Show("The Help Library Manager is still running,\r\nthe installation can not continue until\r\nit has stopped. Please let it complete it's\r\ncurrent operation and close it.\r\n",
                                               "Help Library Manager is running",
                                               MessageBoxButtons.RetryCancel,
                                               MessageBoxIcon.Exclamation,
                                               MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.Cancel)
                        return;
                    running = Process.GetProcessesByName("HlpCtntMgr");
                }

                if (File.Exists(HelpLibraryManager))
                {

                    string SourceFile = HelpDir + @"Help\HelpContentSetup2012.msha";
                    if (!File.Exists(SourceFile))
                        SourceFile = HelpDir + @"Help\HelpContentSetup.msha";

                    Process p = new Process();
                    ProcessStartInfo pStart = new ProcessStartInfo(HelpLibraryManager);
                    pStart.Arguments = string.Format(@"/silent /operation install /catalogName VisualStudio14 /locale EN-us /sourceuri ""{0}"" /wait 0", StripQuotes(SourceFile));                        
                    p.StartInfo = pStart;
                    p.Start();
                    p.WaitForExit();
                }
            }
            catch (Exception e)
            {
            }

        }


        /// <summary>
        /// Same as IntegrateHelp2012, but with the v2.3 manager and catalog VisualStudio15.
        /// </summary>
        public void IntegrateHelp2017(string HelpDir, string ProductName, string Version)
        {
            try
            {
                HelpDir = (HelpDir + Version.Remove(Version.LastIndexOf('.')) + "\\");

                string HelpLibraryManager = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Microsoft Help Viewer\v2.3\HlpCtntMgr.exe";
                if (!File.Exists(HelpLibraryManager))
                {
                    HelpLibraryManager = HelpLibraryManager.Replace(" (x86)", "");
                }

                string LicenseDir = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Common Files\Dart\" + GetProductLine(ProductName);

                Process[] running;
                running = Process.GetProcessesByName("HlpCtntMgr");

                while (running.Length > 0)
                {                    
                    DialogResult result = MessageBox.Show("The Help Library Manager is still running,\r\nthe installation can not continue until\r\nit has stopped. Please let it complete it's\r\ncurrent operation and close it.\r\n",
                                               "Help Library Manager is running",
                                               MessageBoxButtons.RetryCancel,
                                               MessageBoxIcon.Exclamation,
                                               MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.Cancel)
                        return;
                    running = Process.GetProcessesByName("HlpCtntMgr");
                }

                if (File.Exists(HelpLibraryManager))
                {

                    string SourceFile = HelpDir + @"Help\HelpContentSetup2012.msha";
                    if (!File.Exists(SourceFile))
                        SourceFile = HelpDir + @"Help\HelpContentSetup.msha";

                    Process p = new Process();
                    ProcessStartInfo pStart = new ProcessStartInfo(HelpLibraryManager);
                    pStart.Arguments = string.Format(@"/silent /operation install /catalogName VisualStudio15 /locale EN-us /sourceuri ""{0}"" /wait 0", StripQuotes(SourceFile));                        
                    p.StartInfo = pStart;
                    p.Start();
                    p.WaitForExit();
                }
            }
            catch (Exception e)
            {
            }

        }


        /// <summary>
        /// Same as IntegrateHelp2012, but with the v2.1 manager and catalog VisualStudio12.
        /// </summary>
        public void IntegrateHelp2013(string HelpDir, string ProductName, string Version)
        {
            try
            {
                HelpDir = (HelpDir + Version.Remove(Version.LastIndexOf('.')) + "\\");

                string HelpLibraryManager = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Microsoft Help Viewer\v2.1\HlpCtntMgr.exe";
                if (!File.Exists(HelpLibraryManager))
                {
                    HelpLibraryManager = HelpLibraryManager.Replace(" (x86)", "");
                }

                string LicenseDir = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Common Files\Dart\" + GetProductLine(ProductName);

                Process[] running;
                running = Process.GetProcessesByName("HlpCtntMgr");

                while (running.Length > 0)
                {                    
                    DialogResult result = MessageBox.Show("The Help Library Manager is still running,\r\nthe installation can not continue until\r\nit has stopped. Please let it complete it's\r\ncurrent operation and close it.\r\n",
                                               "Help Library Manager is running",
                                               MessageBoxButtons.RetryCancel,
                                               MessageBoxIcon.Exclamation,
                                               MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.Cancel)
                        return;
                    running = Process.GetProcessesByName("HlpCtntMgr");
                }

                if (File.Exists(HelpLibraryManager))
                {

                    string SourceFile = HelpDir + @"Help\HelpContentSetup2012.msha";
                    if (!File.Exists(SourceFile))
                        SourceFile = HelpDir + @"Help\HelpContentSetup.msha";

                    Process p = new Process();
                    ProcessStartInfo pStart = new ProcessStartInfo(HelpLibraryManager);
                    pStart.Arguments = string.Format(@"/silent /operation install /catalogName VisualStudio12 /locale EN-us /sourceuri ""{0}"" /wait 0", StripQuotes(SourceFile));                        
                    p.StartInfo = pStart;
                    p.Start();
                    p.WaitForExit();
                }
            }
            catch (Exception e)
            {
            }

        }







        /// <summary>
        /// Installs the help content through the v1.0 HelpLibManager after waiting for any running
        /// instance to close. The versioned HelpDir is built the same way as in the v2 methods.
        /// </summary>
        public void IntegrateHelp2010(string HelpDir, string ProductName, string Version)
        {
            try
            {
                HelpDir = (HelpDir + Version.Remove(Version.LastIndexOf('.')) + "\\");

                string HelpLibraryManager = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Microsoft Help Viewer\v1.0\HelpLibManager.exe";

                string LicenseDir = Environment.GetEnvironmentVariable("PROGRAMFILES") + @"\Common Files\Dart\" + GetProductLine(ProductName);
                // As in UninstallHelp2010, " (x86)" is always stripped without first checking the
                // path, so only the native Program Files location is used.
                HelpLibraryManager = HelpLibraryManager.Replace(" (x86)", "");
                Process[] running;
                running = Process.GetProcessesByName("HelpLibManager");

                while (running.Length > 0)
                {
                    
                    DialogResult result = MessageBox.Show("The Help Library Manager is still running,\r\nthe installation can not continue until\r\nit has stopped. Please let it complete it's\r\ncurrent operation and close it.\r\n",
                                               "Help Library Manager is running",
                                               MessageBoxButtons.RetryCancel,
                                               MessageBoxIcon.Exclamation,
                                               MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.Cancel)
                        return;
                    running = Process.GetProcessesByName("HelpLibManager");
                }

                if (File.Exists(HelpLibraryManager))
                {
                    Process p = new Process();

                    ProcessStartInfo pStart = new ProcessStartInfo(HelpLibraryManager);
                    // Only HelpDir is stripped of quotes, and the fixed relative path
                    // "Help\HelpContentSetup.msha" is appended inside the quoted argument. No
                    // 2012-specific file is tried here.
                    pStart.Arguments = string.Format(@"/product ""VS"" /version 100 /locale en-us /silent /install /sourceMedia ""{0}Help\HelpContentSetup.msha""", StripQuotes(HelpDir));
                    p.StartInfo = pStart;
                    p.Start();
                    p.WaitForExit();
                }
            }
            catch ( Exception e)
            {
            }

        }

        /// <summary>
        /// Reports a non-zero exit code as an informational box, not as an error. The text reads:
        /// Utility "tool:otherinfo" exited with Code.
        /// </summary>
        public void CheckExitCode(int Code, string Util, string otherinfo)
        {
            MessageBox.Show(String.Format("Utility \"{0}:{2}\" exited with {1}.", Util, Code, otherinfo));
        }
        /// <summary>
        /// Returns true only for OS major version 6 with a minor version of 2 or more. For example,
        /// 6.1 gives false, 6.2 and 6.3 give true, and 10.0 gives false.
        /// </summary>
        public bool IsWindows8()
        {
            // make sure this is intended for the OS as version numbers 
            // and OS naming convention will eventually change            
            OperatingSystem os = System.Environment.OSVersion; 
            // window 8 detection

            return 
                   ((os.Version.Major == 6) &&
                   (os.Version.Minor > 1)); 
        }





        /// <summary>
        /// Downloads SampleFile into TargetDir and runs it if it is an .exe, deleting it after the
        /// run. It then points the product's Samples shortcut at the extracted folder. The loop
        /// repeats until QuitTime is set, either by a successful pass or by the user choosing
        /// Cancel after a failure.
        /// </summary>
        public void SampleDownloads(string SampleFile, string TargetDir, string CommonDir)
        {

            while (!QuitTime)
            {


                string FileInfo = "";
                string ProductName = "";
                string ProductVersion = "";
                try
                {
                    if (!Directory.Exists(TargetDir))
                        Directory.CreateDirectory(TargetDir);

                    // On a Retry pass DoDownload appends to the partial file, and that file is
                    // still on disk because File.Delete runs only after a successful run.
                    DoDownload(SampleFile, TargetDir + @"\" + SampleFile);
                    if (SampleFile.EndsWith(".exe"))
                    {
                        Process p = new Process();
                        ProcessStartInfo pStart = new ProcessStartInfo(TargetDir + @"\" + SampleFile, "");
                        pStart.WorkingDirectory = TargetDir;

                        p.StartInfo = pStart;
                        p.Start();
                        p.WaitForExit();
                        File.Delete(TargetDir + @"\" + SampleFile);
                    }

                    FileInfo = SampleFile;
                    // Parses the file name. For example, "Widget Suite 4.2.1 Samples.exe" gives
                    // "Widget Suite 4.2.1". The version becomes "4.2.1" and is then cut to "4.2",
                    // and the product becomes "Widget Suite". A name with fewer than three spaces,
                    // or a version without a dot, throws and is handled as a failed download.
                    ProductName = FileInfo.Remove(FileInfo.LastIndexOf(' '));
                    ProductVersion = ProductName.Substring(ProductName.LastIndexOf(' ') + 1);
                    ProductVersion = ProductVersion.Remove(ProductVersion.LastIndexOf('.'));
                    ProductName = ProductName.Remove(ProductName.LastIndexOf(' '));
                    string ShortcutDir = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Dart\" + ProductName + @"\Shortcuts\" + ProductVersion + @"\";
                    string StartMenuPath = ShortcutDir + "Samples.lnk";
                    ShellLink s = null;
                    // Loads an existing link so that its other settings are kept, and otherwise
                    // starts a new one. Either way the target fields below are overwritten.
                    if (File.Exists(StartMenuPath))
                    {
                        s = new ShellLink(StartMenuPath);
                    }
                    else
                    {
                        s = new ShellLink();
                    }


                    s.Directory = true;
                    // TargetDir is joined to the archive name without a separator, unlike the
                    // download path above. The folder name drops ".exe", so "X Samples.exe"
                    // becomes "X Samples\".
                    s.Target = TargetDir + SampleFile.Replace(".exe", "") + @"\";
                    s.WorkingDirectory = TargetDir + SampleFile.Replace(".exe", "") + @"\";
                    s.Description = "Link to " + ProductName + " Samples";
                    s.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
                    s.Save(StartMenuPath);


                    // Success ends the loop. DoDownload has usually set QuitTime already when its
                    // read loop finished.
                    QuitTime = true;
                }
                catch (Exception e)
                {
                    QuitTime = false;
                    StringBuilder messageBoxCS = new StringBuilder();
                    messageBoxCS.Append("An error has occured while downloading the sample archive,\r\n");
                    messageBoxCS.Append("make sure you have an active internet connection available\r\n");
                    messageBoxCS.Append("as it is required to download the samples.\r\n\r\n");
                    messageBoxCS.Append("The samples can be downloaded manually by opening the samples\r\n");
                    messageBoxCS.Append("shortcut for the appropriate product in the start menu after the\r\n");
                    messageBoxCS.Append("rest of the installation process completes.\r\n\r\n");


                    messageBoxCS.Append("Would you like to retry the download?\r\n");

                    // Only FileNotFoundException, which DoDownload raises for a bad HTTP status,
                    // appends the server message and the full exception text to the prompt.
                    if (e is FileNotFoundException)
                    {
                        messageBoxCS.Append(e.Message);
                        messageBoxCS.Append(e.ToString());
                    }

                    if (MessageBox.Show(messageBoxCS.ToString(), "The sample download was interrupted.", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) != DialogResult.Retry)
                    {
                        QuitTime = true;

                    }
                    else
                    {
                        // Retry stays true from now on, so every later attempt opens the partial
                        // file in append mode.
                        Retry = true;
                    }
                }
            }
        }
        /// <summary>
        /// Keeps everything up to and including the last backslash. For example, "C:\a\b.zip" gives
        /// "C:\a\". A name with no backslash gives an empty string, because LastIndexOf returns -1
        /// and Remove(0) drops everything.
        /// </summary>
        private string GetPath(string File)
        {
            return File.Remove(File.LastIndexOf('\\') + 1);
        }

        /// <summary>
        /// Null becomes an empty string, and every double quote is removed, so the result can be
        /// wrapped in quotes as a single command-line argument.
        /// </summary>
        private string StripQuotes(string value)
        {
            return (value ?? "").Replace("\"", "");
        }




        /// <summary>
        /// Runs RegAsm once for each .dll in the top level of directory, one after another, either
        /// with /codebase to register or with /unregister to unregister. If RegAsm is not at the
        /// framework path, the method returns without doing anything. A non-zero exit is reported
        /// per DLL, and the loop goes on.
        /// </summary>
        internal void ComRegister(string product, string directory, string version, bool register)
        {
            string RegAsm = Environment.GetEnvironmentVariable("windir") + @"\Microsoft.NET\Framework\v4.0.30319\RegAsm.exe";

            if (!File.Exists(RegAsm))
                return;

            foreach (string Dll in Directory.GetFiles(directory, "*.dll"))
            {
                Process p = Process.Start(RegAsm, string.Format(register ? @"""{0}"" /codebase /silent" : @"""{0}"" /unregister /silent", Dll));
                p.WaitForExit();
                if (p.ExitCode != 0)
                    CheckExitCode(p.ExitCode, RegAsm, product + " " + version + ": " + Dll);
            }
        }

        /// <summary>
        /// Shows each received output line in its own message box.
        /// </summary>
        void InstallProc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            MessageBox.Show(e.Data);

        }

        void InstallProc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            MessageBox.Show(e.Data);
        }





        /// <summary>
        /// Downloads /samples/SampleFile from the SampleServer app setting into SaveFilename,
        /// resuming with an HTTP Range request when earlier bytes exist. Every failure closes the
        /// file and is rethrown, so SampleDownloads can offer a retry.
        /// </summary>
        private void DoDownload(string SampleFile, string SaveFilename)
        {


            if (!Directory.Exists(GetPath(SaveFilename)))
                Directory.CreateDirectory(GetPath(SaveFilename));
            FileStream outStream;



            // After a failed attempt, Retry makes the file open in append mode, so the bytes
            // already written stay in place for the resume.
            if (Retry)
                outStream = new FileStream(SaveFilename, FileMode.Append);
            else
                outStream = new FileStream(SaveFilename, FileMode.Create);
            try
            {
                StringBuilder PathFile = new StringBuilder();
                PathFile.Append("/samples/");
                PathFile.Append(SampleFile);

                UriBuilder downloadPath = new UriBuilder(ConfigurationManager.AppSettings["SampleServer"]);
                downloadPath.Path = PathFile.ToString();

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(downloadPath.Uri);
                httpWebRequest.AllowAutoRedirect = true;
                // When an earlier attempt wrote bytes, the offset is taken again from the real
                // file length. For example, after 40000 of 100000 bytes the request asks for the
                // range from 40000 to the end.
                if (DownloadedBytes > 0)
                {
                    if (File.Exists(SaveFilename))
                    {
                        FileInfo fi = new FileInfo(SaveFilename);
                        DownloadedBytes = (int)fi.Length;
                    }
                    httpWebRequest.AddRange(DownloadedBytes);
                }

                HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse();


                if (webResponse.StatusCode == HttpStatusCode.OK || webResponse.StatusCode == HttpStatusCode.PartialContent)
                {

                    Stream respStream = webResponse.GetResponseStream();
                    byte[] buffer = new byte[8192];
                    int bytesRead = 0;

                    // TotalBytes is taken only from the first response, which holds the full
                    // length. A later 206 response reports only the remaining bytes, so its length
                    // is not used. A length of -1 means the length is unknown.
                    if (TotalBytes == 0)
                        TotalBytes = webResponse.ContentLength;

                    // A server that ignores the range sends the whole file again.
                    if (webResponse.StatusCode == HttpStatusCode.OK && DownloadedBytes > 0)
                    {
                        // With a plain 200 response the server has sent the whole file, so the
                        // appended file is truncated and the count reset, to avoid duplicated
                        // bytes.
                        outStream.Close();
                        outStream = new FileStream(SaveFilename, FileMode.Create);
                        DownloadedBytes = 0;
                    }

                    // Reads until the known total is reached, or, when the length is unknown,
                    // until the stream ends. Setting QuitTime elsewhere also stops it. Continuing
                    // the example, a resume from 40000 reads the remaining 60000 bytes.
                    while (((TotalBytes - DownloadedBytes) > 0 || TotalBytes < 0) && QuitTime == false)
                    {
                        bytesRead = respStream.Read(buffer, 0, buffer.Length);
                        // A zero-byte read before the known total is reached becomes an
                        // IOException, so the catch below closes the file and SampleDownloads
                        // treats the attempt as an interrupted download.
                        if (bytesRead > 0)
                        {
                            outStream.Write(buffer, 0, bytesRead);
                            DownloadedBytes += bytesRead;
                            double percentage = (double)DownloadedBytes / (double)TotalBytes;
                            outStream.Flush();
                            // DoEvents keeps the installer's UI responsive during the blocking
                            // reads.
                            Application.DoEvents();
                        }
                        else if (TotalBytes < 0)
                            break;
                        else
                            throw new IOException("The connection was closed before the whole file arrived.");
                    }
                    // If QuitTime was already set, the request is aborted. Otherwise a finished
                    // download sets QuitTime itself, which ends the retry loop in SampleDownloads.
                    if (QuitTime)
                        httpWebRequest.Abort();
                    else
                        QuitTime = true;
                    webResponse.Close();
                    outStream.Close();
                }


                else
                {
                    // Any status other than 200 or 206 is turned into FileNotFoundException.
                    // SampleDownloads adds that exception's message to its retry prompt.
                    switch (webResponse.StatusCode)
                    {
                        case HttpStatusCode.NotFound:
                            throw new FileNotFoundException("The requested file was not found on the server. Please report this to Examplesoft:\r\nPhone: 555-0100\r\nEmail: support@examplesoft.example");
                        default:
                            throw new FileNotFoundException("The requested file can not be downloaded at this time. Please report this to Examplesoft:\r\nPhone: 555-0100\r\nEmail: support@examplesoft.example");
                    }


                }
            }
            catch (Exception e)
            {
                // The file is closed before the exception is rethrown, so that a Retry pass can
                // open it again in append mode.
                outStream.Close();
                throw e;
            }

        }



    }
}
