/*
 * Runs a fixed sequence of installation checks through the injected IOutputUtility, then appends
 * log contents to the report. Run is the only public entry. It prints a header and lists version
 * files. It then checks disk space, the two Windows services, the required folders, the local HTTP
 * sites and three configuration files. Last it dumps tails of known logs, per-site startup logs
 * and a filtered browser debug log. Most paths come from Settings, whose path dictionary is parsed
 * once and shared by every check. Most checks return false at their first problem, but Run does
 * not read those results, so later steps still run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Net;

namespace ThemlerDiagnostics
{
    public class Diagnostics
    {
        /// <summary>
        /// Receives every line this class writes; the implementation chosen decides where the
        /// report goes and whether errors pause the run.
        /// </summary>
        private readonly IOutputUtility _output;

        public Diagnostics(IOutputUtility output)
        {
            _output = output;
        }

        public void Run()
        {
            _output.Raw("Themler Diagnostics Log");
            _output.Whitespace();
            _output.Raw("Please create a new support topic at 'http://answers.support.example' and attach this log to your ticket.");
            _output.Whitespace();
            _output.Whitespace();

            GetVersions();

            _output.Info("Check free disk space...");
            CheckDiskSpace();

            _output.Info("Check Services...");
            CheckServices();

            _output.Info("Check Files...");
            CheckFileExists(Settings.ThemlerDiagnosticsInfoFile);
            CheckFiles();

            _output.Info("Check HTTP Server...");
            CheckHttp();

            _output.Info("Check INI Files...");
            CheckHttpdConf();
            CheckMyIni();
            CheckPhpIni();

            _output.Info("No errors!");

            // The log dump runs after the checks in every run, so the report carries raw log text
            // even when a check has failed.
            AddLogs();
            AddStartupLogs();
            AddChromeLog();
        }

        /// <summary>
        /// Lists the full path of each .ver file in DATA_DIR as an info line; it only reports and
        /// has no failure result.
        /// </summary>
        private void GetVersions()
        {
            //check for version files
            var dataFolder = Settings.GetThemlerPaths()["DATA_DIR"];
            // A missing data folder is treated the same as a folder with no .ver files.
            var versionFiles = Directory.Exists(dataFolder) ? Directory.GetFiles(dataFolder, "*.ver") : new string[0];
            if (versionFiles.Length > 0)
            {
                _output.Info("Version files finded:");
                foreach (var verFile in versionFiles)
                {
                    _output.Info("   " + verFile);
                }
            }
            else
            {
                _output.Info("Version files NOT found!");
            }
        }

        private bool CheckServices()
        {
            // Services are matched by exact ServiceName. The four tests below run in order and
            // return at the first failure, so when both services are missing only the web server
            // one is reported.
            var services = ServiceController.GetServices();
            var apacheService = services.FirstOrDefault(s => s.ServiceName == Settings.THEMLER_APACHE_SERVICE_NAME);
            var mysqlService = services.FirstOrDefault(s => s.ServiceName == Settings.THEMLER_MYSQL_SERVICE_NAME);

            if (apacheService == null)
            {
                _output.Error("Apache service isn't installed");
                return false;
            }
            if (mysqlService == null)
            {
                _output.Error("MySQL service isn't installed");
                return false;
            }
            if (apacheService.Status != ServiceControllerStatus.Running)
            {
                _output.Error("Apache service isn't started");
                return false;
            }
            if (mysqlService.Status != ServiceControllerStatus.Running)
            {
                _output.Error("MySQL service isn't started");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The error names the dictionary key in parentheses when one is given, e.g. "Can't find
        /// path X (LOGS_DIR)".
        /// </summary>
        private bool CheckDirectoryExists(string path, string variable = null)
        {
            if (!Directory.Exists(path))
            {
                string error = "Can't find path " + path;
                if (!string.IsNullOrEmpty(variable))
                    error += " (" + variable + ")";

                _output.Error(error);
                return false;
            }
            return true;
        }

        private bool CheckFiles()
        {
            // Every entry parsed from the info file must be an existing directory, so a value
            // naming a file fails here; the loop returns at the first missing one.
            foreach (KeyValuePair<string, string> item in Settings.GetThemlerPaths())
            {
                string variable = item.Key;
                string path = item.Value;

                if (!CheckDirectoryExists(path, variable))
                return false;
            }


            // check Themler directory under '%ALL_USERS_PROFILE%' folder
            string allUsersFolder = Path.Combine(Settings.GetThemlerPaths()["ALL_USERS_PATH"], "Themler");
            // The lookup above needs an ALL_USERS_PATH entry; if the info file lacks it, the
            // indexer throws KeyNotFoundException instead of producing an error line.
            if (!CheckDirectoryExists(allUsersFolder, "ALL_USERS_PATH"))
                return false;

            return true;
        }

        /// <summary>
        /// Only a 200 response counts as available; any other outcome is written as an error and
        /// returns false.
        /// </summary>
        private bool CheckUrl(string url)
        {
            _output.Info("   Check is url available: " + url);

            var request = WebRequest.Create(url);

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Non-200 codes that GetResponse returns without throwing, such as 204, are
                    // reported here.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        _output.Error("HTTP request to '" + url + "' returns code " + (int)response.StatusCode);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // HttpWebRequest raises WebException for error statuses such as 404 and for
                // refused connections, so most failures land here with the exception message.
                _output.Error("HTTP request to '" + url + "' throw error:'" + ex.Message + "'");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Pairs each base URL with the site folder of the same name under HD_DATA_DIR and probes
        /// one URL per CMS subfolder present there. Example: a base URL ending "/themler_a/" and a
        /// folder themler_a containing wordpress gives baseUrl + "wordpress". Problems are reported
        /// only through CheckUrl, so this method returns true.
        /// </summary>
        private bool CheckHttp()
        {
            foreach (string baseUrl in Settings.ThemlerBaseUrls)
            {
                var hdFolder = Settings.GetThemlerPaths()["HD_DATA_DIR"];
                var sites = Directory.Exists(hdFolder) ? Directory.GetDirectories(hdFolder) : new string[0];
                foreach (var site in sites)
                {
                    // The folder name must carry the site prefix and the URL must end with "/" +
                    // folder name + "/"; a null GetFileName is treated as an empty name.
                    if ((Path.GetFileName(site) ?? "").StartsWith("themler_") && baseUrl.EndsWith("/" + Path.GetFileName(site) + "/"))
                    {
                        _output.Info("Check url for " + site);

                        foreach (var cms in Settings.ThemlerCMSs)
                        {
                            var dir = Path.Combine(site, cms);
                            if (Directory.Exists(dir))
                            {
                                var url = baseUrl + cms;
                                CheckUrl(url);
                            }
                        }
                    }
                }
            }

            return true;
        }

        private bool CheckFileExists(string path)
        {
            if (!File.Exists(path))
            {
                _output.Error("File '" + path + "' not exists");
                return false;
            }

            return true;
        }

        /// <summary>
        /// These are exact substring tests, so quotes and single spaces must match. Backslashes
        /// become forward slashes: HD_DATA_DIR C:\S\hd must appear as DocumentRoot "C:/S/hd".
        /// </summary>
        private bool CheckHttpdConf()
        {
            string path = Settings.ApacheConfPath;
            if (!CheckFileExists(path))
                return false;

            string fileContent = File.ReadAllText(path);

            var paths = Settings.GetThemlerPaths();
            if (!fileContent.Contains("DocumentRoot \"" + paths["HD_DATA_DIR"].Replace("\\", "/") + "\"") )
            {
                _output.Error("DocumentRoot in HTTPD.conf - incorrect");
                return false;
            }

            // Both log directives expect the apache subfolder of LOGS_DIR, e.g. LOGS_DIR C:\L
            // gives CustomLog "C:/L/apache/access.log".
            if (!fileContent.Contains("CustomLog \"" + paths["LOGS_DIR"].Replace("\\", "/") + "/apache/access.log\""))
            {
                _output.Error("CustomLog in HTTPD.conf - incorrect");
                return false;
            }

            if (!fileContent.Contains("ErrorLog \"" + paths["LOGS_DIR"].Replace("\\", "/") + "/apache/error.log\""))
            {
                _output.Error("ErrorLog in HTTPD.conf - incorrect");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Unlike the httpd.conf test, these use regexes, so any whitespace around "=" is accepted;
        /// the path text is placed into the pattern as it stands.
        /// </summary>
        private bool CheckMyIni()
        {
            var path = Settings.MyIniPath;
            if (!CheckFileExists(path))
                return false;

            string fileContent = File.ReadAllText(path);

            var dataDirForRegexp = Settings.GetThemlerPaths()["DATA_DIR"].Replace("\\", "/");
            var dbDataDirForRegexp = Settings.GetThemlerPaths()["DB_DATA_DIR"].Replace("\\", "/");
            // The expected error log sits under DATA_DIR/logs/mysql, not under LOGS_DIR.
            var logErrorInMyIni = new Regex("log-error\\s*=\\s*\\\"" + dataDirForRegexp + "/logs/mysql/error.log\\\"");
            if (!logErrorInMyIni.IsMatch(fileContent))
            {
                _output.Error("log-error in my.ini - incorrect");
                return false;
            }

            var datadirInMyIni = new Regex("datadir\\s*=\\s*\\\"" + dbDataDirForRegexp+ "\\\"");
            if (!datadirInMyIni.IsMatch(fileContent))
            {
                _output.Error("datadir in my.ini - incorrect");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mixes both styles: session.save_path allows any spacing around "=", while extension_dir
        /// must be written with exactly one space on each side.
        /// </summary>
        private bool CheckPhpIni()
        {
            var path = Settings.PhpIniPath;
            if (!CheckFileExists(path))
                return false;

            string fileContent = File.ReadAllText(path);

            var paths = Settings.GetThemlerPaths();
            var logsDirForRegexp = paths["LOGS_DIR"].Replace("\\", "/");
            var appDirForRegexp = paths["APP_DIR"].Replace("\\", "/");
            var phpSessionSavePath = new Regex("session\\.save_path\\s*=\\s*\\\"" + logsDirForRegexp + "/php\\\"");
            if (!phpSessionSavePath.IsMatch(fileContent))
            {
                _output.Error("session.save_path in php.ini - incorrect");
                return false;
            }

            if (!fileContent.Contains("extension_dir = \"" + appDirForRegexp + "/bin/php/ext\""))
            {
                _output.Error("extension_dir in php.ini - incorrect");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the drive holding HD_DATA_DIR. The letter lookup runs inside the try, so a value
        /// without ":" (Substring gets length -1) or an unknown drive becomes an error line instead
        /// of ending Run.
        /// </summary>
        private bool CheckDiskSpace()
        {
            try
            {
                var drive = new DriveInfo(Settings.DataFolderDriveLetter);
                var freeSpace = drive.AvailableFreeSpace;
                // Both sides are byte counts, since AvailableFreeSpace reports bytes.
                if (freeSpace < Settings.CRITICAL_FREE_DISK_SPACE)
                {
                    _output.Error("Low free disk space");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _output.Error("Unable to get free disk space, (" + ex.Message + ")");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prints at most the last 100 lines of a log between start and end markers; a missing or
        /// unreadable file yields an error line instead of an exception.
        /// </summary>
        private void AddLog(string logPath)
        {
            string path = Path.GetFullPath(logPath);
            _output.Whitespace();
            if (!File.Exists(path))
            {
                _output.Error("Unable to find file " + path);
                return;
            }

            try
            {
                // FileShare.ReadWrite lets the file open while another process still holds it open
                // for writing.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(fs))
                {
                    string content = reader.ReadToEnd();
                    // Dropping "\r" turns CRLF into LF, so the split on "\n" gives one element per
                    // line; the lines are rejoined with "\r\n".
                    content = content.Replace("\r", String.Empty);
                    var all = content.Split('\n');
                    // A negative Skip count skips nothing. With 250 lines, 150 are skipped and 100
                    // kept; with 40 lines, Skip(-60) keeps all 40. A trailing newline leaves an
                    // empty last element, which counts as one of the 100.
                    var tail = all.Skip(all.Length - 100).Take(100).ToArray();

                    _output.Raw("======== Content of file " + path + " ========");
                    _output.Whitespace();
                    _output.Raw(string.Join("\r\n", tail));
                    _output.Whitespace();
                    _output.Raw("======== End of file " + path + " ========");
                    _output.Whitespace();
                }
            }
            catch (Exception ex)
            {
                _output.Error("Unable to read file " + path + " (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// Dumps each path in Settings.Logs in list order; a missing one adds only an error line.
        /// </summary>
        private void AddLogs()
        {
            foreach (string file in Settings.Logs)
            {
                AddLog(file);
            }

            _output.Whitespace();
        }



        /// <summary>
        /// Scans a fixed hd_data folder under common application data, not HD_DATA_DIR, and dumps
        /// every file in each site's startup\_logs folder.
        /// </summary>
        private void AddStartupLogs()
        {
            var hdDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Themler\\hd_data";
            string[] sites = Directory.Exists(hdDataFolder) ? Directory.GetDirectories(hdDataFolder) : new string[0];
            foreach (string site in sites)
            {
                var startupLogsFolder = site + "\\startup\\_logs";
                if (Directory.Exists(startupLogsFolder))
                {
                    var logFiles = Directory.GetFiles(startupLogsFolder);
                    foreach (var logFile in logFiles)
                    {
                        // Ordinal, case-sensitive comparison, so only a file named exactly
                        // readme.txt is skipped.
                        if (Path.GetFileName(logFile) != "readme.txt")
                            AddLog(logFile);
                    }
                }
            }
        }

        /// <summary>
        /// Dumps the whole browser debug log, not a tail, after removing its VERBOSE1 lines.
        /// </summary>
        private void AddChromeLog()
        {
            var path = Settings.ChromeLog;
            if (!File.Exists(path))
            {
                _output.Error("Unable to find file " + path);
                return;
            }

            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fs))
            {
                string content = reader.ReadToEnd();

                // "." does not match "\n", so each match starts at the beginning of a line
                // containing ":VERBOSE1:" and removes it with its newline; a final line without a
                // trailing "\n" is kept.
                Regex commonLogLines = new Regex(".+:VERBOSE1:[^\n]+\n");
                content = commonLogLines.Replace(content, "");

                var lines = content.Split('\n');
                _output.Raw("======== Content of chrome_debug.log ========");
                _output.Whitespace();
                _output.Whitespace();
                _output.Raw(string.Join("\r\n", lines));
                _output.Whitespace();
                _output.Raw("======== End of of chrome_debug.log ========");
                _output.Whitespace();
            }

            
        }
    }
}
