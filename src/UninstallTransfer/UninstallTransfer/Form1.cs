using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Security.AccessControl;

namespace UninstallTransfer
{
    public partial class Form1 : Form
    {
        string DCTOpenFolder = "C:\\ProgramData\\Disc-Check Transfer\\Imports";
        /// <summary>
        /// On 64-bit Windows, HKLM\SOFTWARE entries written by 32-bit programs are stored under
        /// WOW6432Node.
        /// </summary>
        string RegistryLocation64 = "SOFTWARE\\WOW6432Node\\SyvoBex\\SmartCards";
        string RegistryLocation32 = "SOFTWARE\\SyvoBex\\SmartCards";
        int KeyCount;
        RegistryKey baseRegistryKey = Registry.LocalMachine;
        string RegistryLocation = "";
        string DTC_Directory = "";
        string DTC_Directory0 = "";
        string DTC_Directory2 = "";
        string InstallDir = "";
        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            //we want to run this for 32bit and 64 bit systems
            //64bit is our primary system as it contains more subkeys.

            MessageBox.Show("Scanning 64bit Windows");
            int deleted = scanRegistry(RegistryLocation64);

            MessageBox.Show("Scanning 32bit Windows");
            // The reported total is the sum of subkey counts under both locations, not a count of
            // removed items.
            deleted = deleted + scanRegistry(RegistryLocation32);

            DirectoryDelete("C:\\ProgramData\\Microsoft\\StartMenu\\Programs\\BELROLIO-Digital", true);//Start Menu
            DirectoryDelete("C:\\ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\Disc-Check", true);// Start Menu
            FileDelete("C:\\users\\Public\\Desktop\\", "SmartCard Reader.lnk");//Delete shortcut
            FileDelete("C:\\users\\Public\\Desktop\\", "QuickScan.lnk");
            // If neither scan found an install directory, the path is empty. It then fails the
            // existence check and nothing is deleted.
            DirectoryDelete(InstallDir ?? "", true); //Folder under install dir
            DirectoryDelete("C:\\ProgramData\\Microsoft\\Windows\\Start Menu\\Programs\\BELROLIO Digital", true);

            MessageBox.Show("Removal Complete /r/n {return} application will now exit /r/n {return} Removed: " + deleted);
            Application.Exit();
        }

        private int scanRegistry(string registry)
        {
            // SubKeyCount reads this field rather than taking a parameter, so it must be set
            // before the count.
            RegistryLocation = registry;
            int Keycounter = SubKeyCount();
            DTC_Directory = FindRegistryKeys(RegistryLocation, "DTC_Directory");
            DTC_Directory0 = FindRegistryKeys(RegistryLocation, "DTC_Directory0");
            DTC_Directory2 = FindRegistryKeys(RegistryLocation, "DTC_Directory2");
            // An empty value name matches the key's unnamed default value. If this scan finds
            // nothing, the value from the previous scan is kept, so a hit in the 32-bit scan
            // replaces one from the 64-bit scan.
            InstallDir = FindRegistryKeys(RegistryLocation + "\\InstallDir", "") ?? InstallDir;


            check(DTC_Directory0);
            check(DTC_Directory2);
            check(DTC_Directory);
            
            return Keycounter;
        }

        public void check(string ValuetoCheck)
        {
            if (ValuetoCheck != null && ValuetoCheck != "")
            {
                MessageBox.Show("Please navigate to: "+ ValuetoCheck + " and move the files to " + DCTOpenFolder + "/n/r If the " + DCTOpenFolder
                + " doesnt exist please install the latest transfer and have the user login. It'll then be created.");
                return;
            }
            else
                MessageBox.Show("Error Unable to find :" + ValuetoCheck + "/r/n {return} Uinstall will attempt to continue");
                 return;
            
        }

        /// <summary>
        /// Will count all of the subkeys to verify that the install is in place or not.
        /// </summary>
        public int SubKeyCount()
        {
            // A missing key and any error, such as denied access, both count as zero subkeys.
            try
            {
                //takes the parent key
                RegistryKey _RegistryKey = baseRegistryKey.OpenSubKey(RegistryLocation);
                //verify it's not null
                if (_RegistryKey != null)
                {
                    //count the current subkeys
                    KeyCount = _RegistryKey.SubKeyCount;
                    //return to main
                    return KeyCount;
                }
                //datakey is null
                return 0;
            }
            //in the event of an error
            catch (Exception)
            {
                return 0;
            }
        }


        /// <summary>
        /// Will search the given location and its subkeys for the first value with the specified name.
        /// </summary>
        public string FindRegistryKeys(string regloc, string KeyName)
        {
            //http://stackoverflow.com/questions/2015926/searching-the-windows-registry-for-a-certain-key

            //take a key from our pre-set location
            RegistryKey _registryKey = baseRegistryKey.OpenSubKey(regloc);
            if (_registryKey == null)
            {
                //we cannot move forward with the esearch
                return null;
            }

            //scan all of th value names looking for a match
            foreach (string value in _registryKey.GetValueNames())
            {
                // Registry value names are case-insensitive, so the comparison ignores case. The
                // first match ends the search, even if its data is not a string and null is
                // returned.
                if (value.ToUpper() == KeyName.ToUpper())
                {
                    try
                    {
                        //value found
                        return (string)_registryKey.GetValue(value);
                    }
                    catch (Exception)
                    { return null; }
                }
            }

            //We need to search through all of the current sub keys because 64bit systems like to destroy things.

            //create an array of sub-keys in the given location
            foreach (string sub in _registryKey.GetSubKeyNames())
            {
                //search through all sub-sub-keys
                string path = FindRegistryKeys(regloc + "\\" + sub, KeyName);
                if (path != null)
                {
                    //since its not null return the location
                    return path;
                }
            }

            //in the event nothing is found.
            return null;
        }
        /// <summary>
        /// delete the key in the registery. WARNING WARNING WARNING. Use this with CAUTION.
        /// </summary>
        public bool DeleteKey(string KeyName)
        {
            // CreateSubKey creates the location if it is missing. Only a value is removed, not a
            // key. A missing value makes DeleteValue throw, which returns false.
            try
            {
                //direct to our location in the registry
                RegistryKey _registryKey = baseRegistryKey.CreateSubKey(RegistryLocation);
                if (_registryKey == null) { return true; }
                //delete the value
                _registryKey.DeleteValue(KeyName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        
        //Deletes folders and sub-data
        private static void DirectoryDelete(string sourceDirName, bool deleteSubDirs)
        {
            if (Directory.Exists(sourceDirName))
            {
                // Errors are shown but not rethrown, so the remaining removal steps still run.
                try
                {
                    Directory.Delete(sourceDirName, deleteSubDirs);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Failed to delete directory: " + e);
                }
            }

        }
        private static void FileDelete(string sourceDirName, string fileName)
        {
            // The folder and file name are joined without a separator, so the folder must end with
            // a backslash.
            if (System.IO.File.Exists(sourceDirName + fileName))
            {
                try
                {
                    System.IO.File.Delete(sourceDirName+fileName);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }
    }
}
