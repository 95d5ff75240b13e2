/*
 * Drives the uninstall form end to end against a private registry and real folders and checks what
 * it leaves behind. RunProgram starts the form the same way the entry point does and closes each
 * dialog it opens. The two whole-run tests clear SOFTWARE first because every test shares one
 * registry folder. The other two call FindRegistryKeys and DeleteKey directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace UninstallTransfer
{
    public class Form1Tests
    {
        const string StartMenu = "C:\\ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\";
        const string Shortcut = "C:\\users\\Public\\Desktop\\QuickScan.lnk";
        const string Locked = "C:\\users\\Public\\Desktop\\SmartCard Reader.lnk";

        static Form1Tests()
        {
            //a registry of the tests' own, set before the first registry call
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
        }

        static string NewFolder()
        {
            // A random name gives each call a fresh folder, so runs never meet earlier leftovers.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        //runs the program as Program.Main does, closing each message box it shows
        static void RunProgram()
        {
            // A Windows Forms timer ticks on the UI thread, so it can close forms while
            // Application.Run is blocking.
            Timer closer = new Timer { Interval = 50 };
            closer.Tick += (sender, e) =>
            {
                // The last entry in OpenForms is taken as the newest dialog. Form1 itself is
                // skipped so the run can reach its own end.
                Form newest = Application.OpenForms[Application.OpenForms.Count - 1];
                if (!(newest is Form1))
                {
                    newest.Close();
                }
            };
            closer.Start();
            // This returns only when Form1 closes, which is why the timer is disposed afterwards.
            Application.Run(new Form1());
            closer.Dispose();
        }

        [Fact]
        public void WholeRunRemovesLeftoversAndTheInstallOf64bitView()
        {
            // Passing false means a missing SOFTWARE key is ignored rather than raising an error.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            string install = NewFolder();
            File.WriteAllText(Path.Combine(install, "Transfer.exe"), "");
            RegistryKey smartCards = Registry.LocalMachine.CreateSubKey("SOFTWARE\\WOW6432Node\\SyvoBex\\SmartCards");
            smartCards.SetValue("DTC_Directory", NewFolder());
            smartCards.CreateSubKey("InstallDir").SetValue("", install);
            // The relative unrelated.txt write below lands in this new folder, which the run must
            // leave alone.
            Environment.CurrentDirectory = NewFolder();
            Directory.CreateDirectory(StartMenu + "Disc-Check");
            Directory.CreateDirectory(StartMenu + "BELROLIO Digital");
            File.WriteAllText(Shortcut, "");
            File.WriteAllText("unrelated.txt", "");
            //a shortcut the user has no right to delete, even as root
            File.WriteAllText(Locked, "");
            // The immutable flag makes deleting this shortcut fail, so the test also shows the run
            // survives a failed delete.
            Process.Start("chattr", "+i \"" + Locked + "\"").WaitForExit();

            RunProgram();

            // The flag is cleared so later runs can rewrite or delete the file.
            Process.Start("chattr", "-i \"" + Locked + "\"").WaitForExit();

            Assert.False(Directory.Exists(install));
            Assert.False(Directory.Exists(StartMenu + "Disc-Check"));
            Assert.False(Directory.Exists(StartMenu + "BELROLIO Digital"));
            Assert.False(File.Exists(Shortcut));
            Assert.True(File.Exists("unrelated.txt"));
        }

        [Fact]
        public void WholeRunWithoutSmartCardsKeysStillRunsToTheEnd()
        {
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            Environment.CurrentDirectory = NewFolder();
            Directory.CreateDirectory(StartMenu + "BELROLIO Digital");

            RunProgram();

            Assert.False(Directory.Exists(StartMenu + "BELROLIO Digital"));
        }

        [Fact]
        public void FindRegistryKeysMatchesAnyCaseInSubkeysAndMissesAbsentKeys()
        {
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\Find\\Reader\\Drive").SetValue("dtc_directory0", "D:\\Imports");
            Form1 form = new Form1();

            // The value sits two levels down, under Reader\Drive, and its name differs in case,
            // yet the lookup still finds D:\Imports.
            Assert.Equal("D:\\Imports", form.FindRegistryKeys("SOFTWARE\\Find", "DTC_Directory0"));
            Assert.Null(form.FindRegistryKeys("SOFTWARE\\Absent", "DTC_Directory0"));
        }

        [Fact]
        public void DeleteKeyDeletesAnExistingValueOnly()
        {
            Registry.LocalMachine.SetValue("Form1Tests", "value");
            Form1 form = new Form1();

            // The first call removes an existing value and returns true. The repeat finds nothing
            // and returns false.
            Assert.True(form.DeleteKey("Form1Tests"));
            Assert.Null(Registry.LocalMachine.GetValue("Form1Tests"));
            Assert.False(form.DeleteKey("Form1Tests"));
        }
    }
}
