/*
 * runs the setup utility with various command lines and checks its exit code, 0 on success and 1
 * on any error, and its printed text. The install and uninstall test also checks the package key
 * written under a Visual Studio 2010 registry root that the test creates beforehand and deletes
 * afterwards. Tests needing files get a new temp directory as the working directory.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class SetupUtilityTests
    {
        const string Exe = "iAnywhereVSPackageSQLAnywhere.exe";

        [Fact]
        public void HelpListsOptions()
        {
            string output;
            Assert.Equal(0, ProgramRun.Run(Exe, "/help", null, out output));
            Assert.Contains("Copyright", output);
            Assert.Contains("/uninstallall", output);
            Assert.Contains("Install the package into Visual Studio", output);
        }

        [Theory]
        [InlineData("/x", "The option /x is not recognized.")]
        [InlineData("/i /i", "The option /i is specified more than once.")]
        [InlineData("/i /log", "The option /log requires an argument.")]
        [InlineData("/s", "One of the options 'i', 'u', 'ua' must be specified.")]
        [InlineData("/i /u", "Only one of the options 'i', 'u', 'ua' may be specified.")]
        public void ParseErrorsAreReportedWithHelp(string args, string error)
        {
            string output;
            Assert.Equal(1, ProgramRun.Run(Exe, args, null, out output));
            Assert.Contains("Error: " + error, output);
            Assert.Contains("Options:", output);
        }

        [Fact]
        public void InstallThenUninstallRegistersThePackage()
        {
            // creating this root before the run is what lets /v 2010 find a version; for 2005
            // nothing is created, and MissingVersionOrLocationFails gets 'No supported version'.
            const string root = @"SOFTWARE\Microsoft\VisualStudio\10.0";
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Directory.CreateDirectory(Path.Combine(dir, "product"));
            Registry.LocalMachine.CreateSubKey(root).Close();
            try {
                string output;
                // /sal names the product directory made inside dir, found through the working
                // directory; Location then holds that relative name as given.
                Assert.Equal(0, ProgramRun.Run(Exe, "/i /sal product /v 2010 /ncvs", dir, out output));
                Assert.Contains("Installing for Visual Studio 2010", output);
                Assert.Contains("Setup succeeded.", output);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(root + @"\Packages\iAnywhere.VSPackage.SQLAnywhere")) {
                    Assert.Equal("product", key.GetValue("Location"));
                }

                Assert.Equal(0, ProgramRun.Run(Exe, "/u /v 2010", dir, out output));
                Assert.Contains("Uninstalling from Visual Studio 2010", output);
                Assert.Null(Registry.LocalMachine.OpenSubKey(root + @"\Packages\iAnywhere.VSPackage.SQLAnywhere"));
            }
            finally {
                // with false no exception comes if the key is already gone, and the whole root
                // goes, including any package key a failed uninstall left.
                Registry.LocalMachine.DeleteSubKeyTree(root, false);
            }
        }

        [Fact]
        public void MissingVersionOrLocationFails()
        {
            string output;
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Assert.Equal(1, ProgramRun.Run(Exe, "/u /v 2005", dir, out output));
            Assert.Contains("No supported version of Visual Studio was found.", output);
            Assert.Contains("Setup failed.", output);

            Assert.Equal(1, ProgramRun.Run(Exe, "/i /sal missing", dir, out output));
            Assert.Contains("The product location missing was not found.", output);
        }

        [Fact]
        public void LogGetsTheLinesSilentHides()
        {
            string output;
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // /silent leaves standard output empty while /log still gets the same lines, each
            // ending with the platform newline.
            Assert.Equal(1, ProgramRun.Run(Exe, "/u /v 2005 /silent /log setup.log", dir, out output));
            Assert.Equal("", output);
            Assert.Equal("No supported version of Visual Studio was found." + Environment.NewLine + "Setup failed." + Environment.NewLine, File.ReadAllText(Path.Combine(dir, "setup.log")));
        }
    }
}
