using Microsoft.Win32;
using Xunit;

namespace CustomActions.Tests
{
    public class RegistryStepsTests
    {
        const string License = @"SOFTWARE\Dart\PowerTCP\License";
        const string VisualStudio = @"SOFTWARE\Microsoft\VisualStudio\";

        [Fact]
        public void GeneralInstallRemovesTheProductsTrialValueOnly()
        {
            using (Installer installer = new Installer())
            {
                foreach (RegistryHive hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
                {
                    installer.Seed(hive, License, "Acme Mail for .NET", "trial");
                    installer.Seed(hive, License, "Acme Ftp for .NET", "trial");
                }

                installer.Run("Install", "GeneralInstall", "Acme Mail for .NET");

                foreach (RegistryHive hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
                {
                    Assert.Null(installer.Read(hive, License, "Acme Mail for .NET"));
                    Assert.Equal("trial", installer.Read(hive, License, "Acme Ftp for .NET"));
                }
            }
        }

        [Fact]
        public void IncrementToolsCountsTheMachinesToolboxesAndCreates11()
        {
            using (Installer installer = new Installer())
            {
                installer.Seed(RegistryHive.LocalMachine, VisualStudio + "8.0" + Installer.ToolboxKey, "Default Items", 2);
                installer.Seed(RegistryHive.LocalMachine, VisualStudio + "10.0" + Installer.ToolboxKey, "Default Items", 0);

                installer.Run("Install", "IncrementTools");

                Assert.Equal("3", installer.Read(RegistryHive.LocalMachine, VisualStudio + "8.0" + Installer.ToolboxKey, "Default Items"));
                Assert.False(installer.KeyExists(RegistryHive.LocalMachine, VisualStudio + "9.0"));
                Assert.Equal("1", installer.Read(RegistryHive.LocalMachine, VisualStudio + "10.0" + Installer.ToolboxKey, "Default Items"));
                Assert.Equal("1", installer.Read(RegistryHive.LocalMachine, VisualStudio + "11.0" + Installer.ToolboxKey, "Default Items"));
            }
        }

        [Fact]
        public void IncrementToolsCUCountsTheUsersToolboxesAndCreatesMissingOnes()
        {
            using (Installer installer = new Installer())
            {
                installer.Seed(RegistryHive.CurrentUser, VisualStudio + "11.0" + Installer.ToolboxKey, "Default Items", 4);

                installer.Run("Install", "IncrementToolsCU");

                Assert.Equal("5", installer.Read(RegistryHive.CurrentUser, VisualStudio + "11.0" + Installer.ToolboxKey, "Default Items"));
                Assert.Equal("1", installer.Read(RegistryHive.CurrentUser, VisualStudio + "11.0_Config" + Installer.ToolboxKey, "Default Items"));
            }
        }

        [Fact]
        public void DecrementToolsCURemovesTheUsersToolboxCacheAndCounts()
        {
            using (Installer installer = new Installer())
            {
                foreach (string version in new[] { "8.0", "9.0", "10.0", "11.0" })
                {
                    installer.Seed(RegistryHive.CurrentUser, VisualStudio + version + @"\ToolboxControlsInstallerCache\Dart.Mail", "Installed", "yes");
                    installer.Seed(RegistryHive.CurrentUser, VisualStudio + version + @"\ToolboxControlsInstallerCache\Dart.Ftp", "Installed", "yes");
                }
                installer.Seed(RegistryHive.CurrentUser, VisualStudio + "11.0" + Installer.ToolboxKey, "Default Items", 3);
                installer.Seed(RegistryHive.CurrentUser, VisualStudio + "11.0_Config" + Installer.ToolboxKey, "Default Items", 0);
                installer.Seed(RegistryHive.LocalMachine, @"SOFTWARE\Dart", "Acme Mail for .NET", @"C:\Acme");
                installer.Seed(RegistryHive.LocalMachine, VisualStudio + "11.0" + Installer.ToolboxKey, "Default Items", 3);

                installer.Run("Install", "DecrementToolsCU", "Acme Mail for .NET");

                foreach (string version in new[] { "8.0", "9.0", "10.0", "11.0" })
                {
                    Assert.False(installer.KeyExists(RegistryHive.CurrentUser, VisualStudio + version + @"\ToolboxControlsInstallerCache\Dart.Mail"));
                    Assert.True(installer.KeyExists(RegistryHive.CurrentUser, VisualStudio + version + @"\ToolboxControlsInstallerCache\Dart.Ftp"));
                }
                Assert.Equal("2", installer.Read(RegistryHive.CurrentUser, VisualStudio + "11.0" + Installer.ToolboxKey, "Default Items"));
                Assert.Equal("0", installer.Read(RegistryHive.CurrentUser, VisualStudio + "11.0_Config" + Installer.ToolboxKey, "Default Items"));
                Assert.Equal(@"C:\Acme", installer.Read(RegistryHive.LocalMachine, @"SOFTWARE\Dart", "Acme Mail for .NET"));
                Assert.Equal("3", installer.Read(RegistryHive.LocalMachine, VisualStudio + "11.0" + Installer.ToolboxKey, "Default Items"));
            }
        }
    }
}
