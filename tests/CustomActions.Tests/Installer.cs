using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace CustomActions.Tests
{
    /// <summary>
    /// Runs CustomActions.exe the way the installer does, as `mono CustomActions.exe …`, against a
    /// registry of its own (Mono keeps HKLM under MONO_REGISTRY_PATH and HKCU under $HOME) and the
    /// stand-ins in stubs/.
    /// </summary>
    class Installer : IDisposable
    {
        public const string ToolboxKey = @"\Packages\{2c298b35-07da-45f1-96a3-be55d91c8d7a}\Toolbox";
        static readonly TimeSpan TimeLimit = TimeSpan.FromSeconds(60);

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "CustomActions.Tests." + Guid.NewGuid().ToString("N"));
        public readonly string Stubs;
        readonly string Exe;

        public Installer(string sampleServer = null)
        {
            string built = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Dir);
            Exe = Path.Combine(Dir, "CustomActions.exe");
            File.Copy(Path.Combine(built, "CustomActions.exe"), Exe);
            XDocument config = XDocument.Load(Path.Combine(built, "CustomActions.exe.config"));
            if (sampleServer != null)
                config.Descendants("add").Single(a => (string)a.Attribute("key") == "SampleServer").SetAttributeValue("value", sampleServer);
            config.Save(Exe + ".config");

            Stubs = built;
            while (!Directory.Exists(Path.Combine(Stubs, "stubs")))
                Stubs = Path.GetDirectoryName(Stubs.TrimEnd('/'));
            Stubs = Path.Combine(Stubs, "stubs");
        }

        public static string ShortcutsDir(string product, string version)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "/Dart/" + product + "/Shortcuts/" + version + "/";
        }

        public Process Start(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + (a.EndsWith("\\") ? "\\\"" : "\""))));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "reg");
            start.EnvironmentVariables["HOME"] = Path.Combine(Dir, "home");
            start.EnvironmentVariables["PROGRAMFILES"] = Stubs;
            start.EnvironmentVariables["windir"] = Stubs;
            return Process.Start(start);
        }

        /// <summary>Runs one step to its end and returns what it and the stand-ins printed.</summary>
        public string Run(params string[] args)
        {
            using (Process p = Start(args))
            {
                var output = p.StandardOutput.ReadToEndAsync();
                p.StandardError.ReadToEndAsync();   // drained, so that a child writing much to it can't block
                if (!p.WaitForExit((int)TimeLimit.TotalMilliseconds))
                {
                    p.Kill();
                    throw new TimeoutException("CustomActions.exe " + string.Join(" ", args) + " did not end; a message box may be waiting");
                }
                Assert.Equal(0, p.ExitCode);
                return output.Result;
            }
        }

        /// <summary>Runs one step, waits until it shows a box with this title, then ends it.</summary>
        public void ExpectBox(string title, params string[] args)
        {
            using (Process p = Start(args))
            {
                DateTime end = DateTime.Now + TimeLimit;
                bool shown = false;
                while (!shown && !p.HasExited && DateTime.Now < end)
                {
                    Thread.Sleep(500);
                    ProcessStartInfo info = new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true };
                    using (Process windows = Process.Start(info))
                        shown = windows.StandardOutput.ReadToEnd().Contains("\"" + title + "\"");
                }
                if (!p.HasExited)
                    p.Kill();
                Assert.True(shown, "no box titled \"" + title + "\" was shown; " + (p.HasExited ? "exit " + p.ExitCode + ": " + p.StandardError.ReadToEnd() : ""));
            }
        }

        /// <summary>The folder in which Mono keeps a key of HKLM or HKCU (its names in lower case).</summary>
        string KeyDir(RegistryHive hive, string key)
        {
            string root = hive == RegistryHive.LocalMachine ? Path.Combine(Dir, "reg", "LocalMachine") : Path.Combine(Dir, "home", ".mono", "registry", "CurrentUser");
            return Path.Combine(root, key.Trim('\\').Replace('\\', '/').ToLowerInvariant());
        }

        public bool KeyExists(RegistryHive hive, string key)
        {
            return Directory.Exists(KeyDir(hive, key));
        }

        public void Seed(RegistryHive hive, string key, string name, object value)
        {
            string file = Path.Combine(KeyDir(hive, key), "values.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            XElement values = File.Exists(file) ? XElement.Load(file) : new XElement("values");
            values.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", value is int ? "int" : "string"), value));
            values.Save(file);
        }

        public string Read(RegistryHive hive, string key, string name)
        {
            string file = Path.Combine(KeyDir(hive, key), "values.xml");
            if (!File.Exists(file))
                return null;
            return XElement.Load(file).Elements("value").Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault();
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
