/*
 * Holds the fixed names, paths and thresholds the checks use, plus two lazily built caches.
 * GetThemlerPaths parses key|value pairs from an info file under the 32-bit Program Files folder
 * once. A registry DATA_DIR value may replace one entry, and every caller then gets the same
 * dictionary. The config-file paths and the drive letter are derived from it on each access.
 * ThemlerBaseUrls scans site folders once and caches the result, even when it is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using Microsoft.Win32;

namespace ThemlerDiagnostics
{
    public static class Settings
    {
        public const string THEMLER_APACHE_SERVICE_NAME = "ThemlerApache";
        public const string THEMLER_MYSQL_SERVICE_NAME = "ThemlerMySql";

        public const int CRITICAL_FREE_DISK_SPACE = 104857600;

        /// <summary>
        /// A 64-bit process, or a 32-bit one under WOW64 where PROCESSOR_ARCHITEW6432 is set, gets
        /// ProgramFiles(x86); a 32-bit process on a 32-bit system gets ProgramFiles.
        /// </summary>
        private static string ProgramFilesx86()
        {
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        public static string ThemlerProgramFilesPath = Path.Combine(ProgramFilesx86(), "Themler");
        /// <summary>
        /// Static initializers run in textual order, so this field and Logs must stay below
        /// ThemlerProgramFilesPath.
        /// </summary>
        public static string ThemlerDiagnosticsInfoFile = Path.Combine(ThemlerProgramFilesPath, "diagnostics.info");


        #region Paths

        private static Dictionary<string, string> _cachedThemlerPaths = null; 

        private static RegistryKey GetLocalMachineSoftwareRoot()
        {
            // Both branches reach the 32-bit registry view: a 64-bit process opens Wow6432Node
            // directly, while a 32-bit process on 64-bit Windows is redirected there by WOW64.
            string keyName = 8 == IntPtr.Size ? @"Software\Wow6432Node" : "Software";
            return Registry.LocalMachine.OpenSubKey(keyName);
        }


        public static Dictionary<string, string> GetThemlerPaths()
        {
            if (_cachedThemlerPaths == null)
            {
                var paths = new Dictionary<string, string>();

                // read HD_DATA_DIR from file (because it not stored on registry)
                string content = File.ReadAllText(ThemlerDiagnosticsInfoFile);
                // The key is a run of word characters, then "|", then a value made of backslashes,
                // word characters, ":", "~", parentheses and spaces. A match ends at any other
                // character, so a value containing "." or "-" is cut there. Example:
                // "APP_DIR|C:\Program Files (x86)\X" yields APP_DIR with the whole path.
                Regex variableRegex = new Regex(@"(\w+)\|([\\\w\:\~\(\)\ ]+)");

                var matches = variableRegex.Matches(content);
                foreach (Match match in matches)
                {
                    // Add throws ArgumentException on a repeated key; nothing is cached in that
                    // case, so the next call parses the file again.
                    paths.Add(match.Groups[1].Value, match.Groups[2].Value);
                }

                _cachedThemlerPaths = paths;


                // update DATA_DIR from registry
                var dataDirFromRegistry = GetLocalMachineSoftwareRoot().OpenSubKey("Themler")?.GetValue("DATA_DIR", null);
                // A present registry value replaces DATA_DIR in the cached dictionary; a missing
                // subkey gives null through ?. and the file value stays.
                if (dataDirFromRegistry != null) _cachedThemlerPaths["DATA_DIR"] = dataDirFromRegistry.ToString();
            }

            return _cachedThemlerPaths;
        }

        public static string ApacheConfPath
        {
            get
            {
                string appDir = GetThemlerPaths()["APP_DIR"];
                return Path.Combine(appDir, "bin\\apache\\conf\\httpd.conf");
            }
        }

        public static string MyIniPath
        {
            get
            {
                string appDir = GetThemlerPaths()["APP_DIR"];
                return Path.Combine(appDir, "bin\\mysql\\my.ini");
            }
        }

        public static string PhpIniPath
        {
            get
            {
                string appDir = GetThemlerPaths()["APP_DIR"];
                return Path.Combine(appDir, "bin\\php\\php.ini");
            }
        }

        #endregion

        public static string DataFolderDriveLetter
        {
            get
            {
                var hdDataDir = GetThemlerPaths()["HD_DATA_DIR"];
                // Returns the text before the first ":", so D:\sites gives D; a value with no ":"
                // makes Substring throw.
                return hdDataDir.Substring(0, hdDataDir.IndexOf(':'));
            }
        }

        /// <summary>
        /// Subfolder names CheckHttp looks for inside each site folder; each is appended to the
        /// site's base URL.
        /// </summary>
        public static string[] ThemlerCMSs = new string[] { "startup", "wordpress", "joomla", "drupal", "woocommerce", "virtuemart", "magento", "prestashop" };

        private static string[] _themlerBaseUrlsCached = null;

        /// <summary>
        /// Built on the first get only. Folders whose names have an extension are skipped. Each
        /// remaining name with the site prefix becomes a local base URL ending in "/" + name + "/".
        /// </summary>
        public static string[] ThemlerBaseUrls
        {
            get
            {
                if (_themlerBaseUrlsCached != null)
                {
                    return _themlerBaseUrlsCached;
                }

                var urls = new List<string>();

                var hdFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Themler\\hd_data";
                var siteFolders = Directory.Exists(hdFolder) ? Directory.GetDirectories(hdFolder) : new string[0];
                foreach (var site in siteFolders)
                {
                    if (!Path.HasExtension(site))
                    {
                        if ((Path.GetFileName(site) ?? "").StartsWith("themler_"))
                        {
                            urls.Add($"http://localhost:12080/{Path.GetFileName(site)}/");
                        }
                    }
                }
                
                _themlerBaseUrlsCached = urls.ToArray();

                return _themlerBaseUrlsCached;
            }
        }

        /// <summary>
        /// Fixed log paths that AddLogs dumps in this order; the ApplicationData\..\Local entries
        /// resolve to the local app data folder once AddLog applies Path.GetFullPath.
        /// </summary>
        public static string[] Logs =
        {
            ThemlerProgramFilesPath + "\\bin\\_logs\\bat_exec.log",

            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Themler\\logs\\Themler_vbs.log",
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\..\\Local\\Themler\\Themler_vbs.log",

            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Themler\\logs\\startup.php.log",

            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Themler\\logs\\apache\\error.log",
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Themler\\logs\\apache\\access.log",

            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Themler\\logs\\mysql\\error.log",

            Environment.GetEnvironmentVariable("TEMP") + "\\themler_install.log"
        };


        public static string ChromeLog = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\..\\Local\\Themler\\ChromeData\\chrome_debug.log");
    }
}
