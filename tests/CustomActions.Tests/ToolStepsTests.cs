using System.IO;
using Microsoft.Win32;
using Xunit;

namespace CustomActions.Tests
{
    public class ToolStepsTests
    {
        const string Product = "Acme Ftp for .NET";

        [Fact]
        public void InstallHelpHandsTheProductsHelpToThe2010And2017Viewers()
        {
            using (Installer installer = new Installer())
            {
                string output = installer.Run("Install", "InstallHelp", Product, @"C:\Acme\", "4.5.0.0");

                Assert.Contains(@"v1.0/HelpLibManager.exe: /product VS /version 100 /locale en-us /silent /install /sourceMedia C:\Acme\4.5.0\Help\HelpContentSetup.msha", output);
                Assert.Contains(@"v2.3/HlpCtntMgr.exe: /silent /operation install /catalogName VisualStudio15 /locale EN-us /sourceuri C:\Acme\4.5.0\Help\HelpContentSetup.msha", output);
                Assert.Equal(2, output.Trim().Split('\n').Length);
            }
        }

        [Fact]
        public void UninstallHelpRemovesTheProductsBookFromAllFiveViewers()
        {
            using (Installer installer = new Installer())
            {
                string output = installer.Run("Install", "UninstallHelp", Product);

                Assert.Contains("v1.0/HelpLibManager.exe: /product vs /version 100 /locale en-us /uninstall /silent /vendor Dart Communications /mediaBookList " + Product, output);
                foreach (string viewer in new[] { "v2.0", "v2.1", "v2.2", "v2.3" })
                    Assert.Contains(viewer + "/HlpCtntMgr.exe: /operation uninstall", output);
                Assert.Equal(5, output.Split(new[] { "/booklist " + Product, "/mediaBookList " + Product }, System.StringSplitOptions.None).Length - 1);
            }
        }

        [Fact]
        public void ComRegisterRegistersEveryAssemblyInTheFolder()
        {
            using (Installer installer = new Installer())
            {
                string bin = Path.Combine(installer.Dir, "bin");
                Directory.CreateDirectory(bin);
                File.WriteAllText(Path.Combine(bin, "Acme.Ftp.dll"), "");
                File.WriteAllText(Path.Combine(bin, "Acme.Ftp.Design.dll"), "");
                File.WriteAllText(Path.Combine(bin, "readme.txt"), "");

                string output = installer.Run("Install", "ComRegister", Product, bin, "4.5.0.0");

                Assert.Contains("RegAsm: register " + Path.Combine(bin, "Acme.Ftp.dll") + " /codebase /silent", output);
                Assert.Contains("RegAsm: register " + Path.Combine(bin, "Acme.Ftp.Design.dll") + " /codebase /silent", output);
                Assert.Equal(2, output.Trim().Split('\n').Length);
            }
        }

        [Theory]
        [InlineData("Uninstall")]
        [InlineData("Install|UninstallAll")]
        public void UninstallUndoesTheInstall(string step)
        {
            const string VisualStudio = @"SOFTWARE\Microsoft\VisualStudio\";
            string shortcuts = Installer.ShortcutsDir(Product, "4.5.0");
            Directory.CreateDirectory(shortcuts);
            File.WriteAllText(shortcuts + "Samples.lnk", "");
            using (Installer installer = new Installer())
            {
                string bin = Path.Combine(installer.Dir, "bin");
                Directory.CreateDirectory(bin);
                File.WriteAllText(Path.Combine(bin, "Acme.Ftp.dll"), "");
                installer.Seed(RegistryHive.LocalMachine, @"SOFTWARE\Dart", Product, @"C:\Acme");
                installer.Seed(RegistryHive.LocalMachine, VisualStudio + "8.0" + Installer.ToolboxKey, "Default Items", 0);
                installer.Seed(RegistryHive.LocalMachine, VisualStudio + "11.0" + Installer.ToolboxKey, "Default Items", 2);

                string output = installer.Run((step + "|" + Product + "|4.5.0.0|" + bin).Split('|'));

                Assert.Null(installer.Read(RegistryHive.LocalMachine, @"SOFTWARE\Dart", Product));
                Assert.Equal("0", installer.Read(RegistryHive.LocalMachine, VisualStudio + "8.0" + Installer.ToolboxKey, "Default Items"));
                Assert.Equal("1", installer.Read(RegistryHive.LocalMachine, VisualStudio + "11.0" + Installer.ToolboxKey, "Default Items"));
                Assert.False(File.Exists(shortcuts + "Samples.lnk"));
                Assert.Contains("v1.0/HelpLibManager.exe: /product vs /version 100 /locale en-us /uninstall", output);
                Assert.Contains("RegAsm: unregister " + Path.Combine(bin, "Acme.Ftp.dll") + " /unregister /silent", output);
            }
        }

        [Fact]
        public void FailedStepShowsTheErrorBox()
        {
            using (Installer installer = new Installer())
                installer.ExpectBox("An Error occured", "Install", "SampleName");
        }
    }
}
