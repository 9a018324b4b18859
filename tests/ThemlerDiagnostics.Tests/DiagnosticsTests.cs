using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ThemlerDiagnostics.Tests
{
    // Run through stubs/windows: the stand-in Windows machine whose drive C: is the current folder.
    public class DiagnosticsTests
    {
        public DiagnosticsTests()
        {
            Environment.CurrentDirectory = Path.GetDirectoryName(Environment.GetEnvironmentVariable("ProgramFiles(x86)"));
        }

        private static MainForm ShowMainForm()
        {
            var form = new MainForm();
            form.Show();
            // Pending window messages are processed before returning, so the log is already in the
            // text box when a test reads it.
            Application.DoEvents();
            return form;
        }

        private static string RunDiagnostics()
        {
            var textBox = new TextBox();
            // Runs the checks synchronously with no form, and the whole log is collected from the
            // text box afterwards.
            new Diagnostics(new TextBoxOutputUtility(textBox)).Run();
            return textBox.Text;
        }

        private static string[] Lines(string log)
        {
            // Trimming '\r' handles both CRLF and LF endings, e.g. "a\r\nb" gives ["a", "b"].
            return log.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        }

        private static bool WaitFor(Func<bool> done)
        {
            // Polls at most 100 times with 100 ms sleeps, roughly ten seconds, then checks once
            // more so a condition met during the last sleep still counts.
            for (int i = 0; i < 100 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            return done();
        }

        [Fact]
        public void MainForm_ShowsTheDiagnosticsLogOnceShown()
        {
            using (var form = ShowMainForm())
            {
                var log = form.Controls["OutputTextBox"].Text;

                Assert.Equal("Themler Diagnostics Tool", form.Text);
                Assert.Contains("themler.ver", log);
                Assert.Contains("INFO:Check Services..." + Environment.NewLine + "INFO:Check Files...", log);
                Assert.Contains("INFO:No errors!", log);
                // Every ERROR line must be the free-disk-space one; any other error fails the
                // test.
                Assert.All(Lines(log).Where(l => l.StartsWith("ERROR:")), l => Assert.StartsWith("ERROR:Unable to get free disk space", l));
                Assert.Contains("2026-11-30 09:00:00 Themler installed", log);
                Assert.Contains("startup: site themler_site1 created", log);
                Assert.DoesNotContain("Startup logs of the site are kept", log);
                Assert.Contains("Themler window opened", log);
                Assert.DoesNotContain("VERBOSE1", log);
            }
        }

        [Fact]
        public void CopyButton_CopiesTheLogToTheClipboard()
        {
            using (var form = ShowMainForm())
            {
                var log = form.Controls["OutputTextBox"].Text;
                ((Button)form.Controls["CopyButton"]).PerformClick();

                // The test polls instead of checking once, so a clipboard write that completes
                // after the click still passes.
                Assert.True(WaitFor(() => Clipboard.GetText() == log));
            }
        }

        [Fact]
        public void SaveButton_WritesTheLogToTheFileChosen()
        {
            using (var form = ShowMainForm())
            {
                var path = Path.GetFullPath("saved.txt");
                ((Button)form.Controls["SaveButton"]).PerformClick();
                Form dialog = null;
                // The save dialog shows up as the only open form other than the main one, and the
                // lambda's assignment captures it for the next step.
                Assert.True(WaitFor(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form)) != null));
                // Invoke runs the edits on the thread that owns the dialog. The file-name box is
                // found by its default text and replaced with a full path before Save is clicked.
                dialog.Invoke((Action)(() =>
                {
                    var controls = dialog.Controls.Cast<Control>();
                    controls.OfType<ComboBox>().First(c => c.Text == "ThemlerDiagnostics.txt").Text = path;
                    controls.OfType<Button>().First(c => c.Text == "Save").PerformClick();
                }));

                Assert.True(WaitFor(() => File.Exists(path) && File.ReadAllText(path) == form.Controls["OutputTextBox"].Text));
            }
        }

        [Fact]
        public void CloseButton_ClosesTheWindow()
        {
            var form = ShowMainForm();
            ((Button)form.Controls["CloseButton"]).PerformClick();

            // The click both closes and disposes the form before returning, which is why this test
            // has no using block.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void ConsoleArgument_WritesTheLogToTheConsole()
        {
            var console = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(console);
            try
            {
                // The entry point runs on a background thread, so a hang cannot keep the test
                // process alive; Join gives up after 30 seconds.
                var main = new Thread(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "--console" } }));
                main.IsBackground = true;
                main.Start();
                Assert.True(main.Join(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                Console.SetOut(stdout);
            }

            // Console lines carry a space after the colon, unlike the text box lines such as
            // "INFO:No errors!".
            Assert.Contains("INFO: No errors!", console.ToString());
            Assert.Contains("ERROR: Unable to get free disk space", console.ToString());
        }

        [Theory]
        [InlineData("ThemlerApache=Running;ThemlerMySql=Running", "INFO:Check Files...")]
        [InlineData("ThemlerApache=Running", "ERROR:MySQL service isn't installed")]
        [InlineData("ThemlerApache=Stopped;ThemlerMySql=Running", "ERROR:Apache service isn't started")]
        public void ServicesCheck_ReportsAServiceMissingOrStopped(string services, string nextLine)
        {
            var stubServices = Environment.GetEnvironmentVariable("STUB_SERVICES");
            // GetServices reads the variable at each call, so setting it just before the run is
            // enough. Restoring a null original removes the variable again.
            Environment.SetEnvironmentVariable("STUB_SERVICES", services);
            try
            {
                // Each case checks the line right after the services header. With both services
                // running, the next line is the files header.
                Assert.Contains("INFO:Check Services..." + Environment.NewLine + nextLine + Environment.NewLine, RunDiagnostics());
            }
            finally
            {
                Environment.SetEnvironmentVariable("STUB_SERVICES", stubServices);
            }
        }

        [Fact]
        public void HttpCheck_RequestsEachSitesCmsFoldersUnderItsOwnUrl()
        {
            // Sorting removes any dependence on check order. Lines mentioning "HTTP request" are
            // kept, so any extra request line breaks the equality.
            var requests = Lines(RunDiagnostics()).Where(l => l.Contains("url available") || l.Contains("HTTP request")).OrderBy(l => l);

            Assert.Equal(new[]
            {
                "INFO:   Check is url available: http://localhost:12080/themler_site1/startup",
                "INFO:   Check is url available: http://localhost:12080/themler_site1/wordpress",
                "INFO:   Check is url available: http://localhost:12080/themler_site2/drupal"
            }, requests);
        }

        [Theory]
        [InlineData("apache/conf/httpd.conf", "DocumentRoot \"C:/ProgramData", "DocumentRoot \"D:/ProgramData", "ERROR:DocumentRoot in HTTPD.conf - incorrect")]
        [InlineData("apache/conf/httpd.conf", "/apache/error.log", "/error.log", "ERROR:ErrorLog in HTTPD.conf - incorrect")]
        [InlineData("mysql/my.ini", "log-error = ", "log-error=", null)]
        [InlineData("mysql/my.ini", "/db_data", "/data", "ERROR:datadir in my.ini - incorrect")]
        [InlineData("php/php.ini", "logs/php", "php", "ERROR:session.save_path in php.ini - incorrect")]
        [InlineData("php/php.ini", "extension_dir = ", "extension_dir=", "ERROR:extension_dir in php.ini - incorrect")]
        public void IniCheck_ReportsAWrongLine(string file, string oldText, string newText, string error)
        {
            var path = "Program Files (x86)/Themler/bin/" + file;
            var content = File.ReadAllText(path);
            // Only the first occurrence pattern matters for each case. The my.ini log-error change
            // without spaces is expected to produce no error at all.
            File.WriteAllText(path, content.Replace(oldText, newText));
            try
            {
                // Disk-space errors are dropped, so the result is exactly the error caused by the
                // edited line, or none.
                var errors = Lines(RunDiagnostics()).Where(l => l.StartsWith("ERROR:") && !l.Contains("disk space"));
                Assert.Equal(error == null ? new string[0] : new[] { error }, errors);
            }
            finally
            {
                File.WriteAllText(path, content);
            }
        }

        [Theory]
        [InlineData("ProgramData/Themler/db_data", "ERROR:Can't find path C:\\ProgramData\\Themler\\db_data (DB_DATA_DIR)")]
        [InlineData("ProgramData/Themler", "ERROR:Can't find path C:\\ProgramData\\Themler (DATA_DIR)")]
        public void FilesCheck_ReportsAFolderOfDiagnosticsInfoMissing(string folder, string error)
        {
            // Moving ProgramData/Themler also takes db_data with it. Assert.Contains tolerates
            // other errors that this causes.
            Directory.Move(folder, "moved");
            try
            {
                Assert.Contains(error, Lines(RunDiagnostics()));
            }
            finally
            {
                Directory.Move("moved", folder);
            }
        }

        [Fact]
        public void Versions_AreLookedForInTheDataDirOfTheRegistry()
        {
            // The cached paths are cleared so that Settings reads the registry again. They are
            // cleared again in finally so later tests don't keep this test's data folder.
            var cache = typeof(Settings).GetField("_cachedThemlerPaths", BindingFlags.NonPublic | BindingFlags.Static);
            // A 64-bit process sees the 32-bit program's machine key under Wow6432Node.
            var keyName = Environment.Is64BitProcess ? @"Software\Wow6432Node\Themler" : @"Software\Themler";
            Directory.CreateDirectory("data");
            // An empty .ver file is enough; the test only expects its full path to be listed.
            File.WriteAllText("data/moved.ver", "");
            Registry.LocalMachine.CreateSubKey(keyName).SetValue("DATA_DIR", Path.GetFullPath("data"));
            cache.SetValue(null, null);
            try
            {
                Assert.Contains("INFO:   " + Path.GetFullPath("data/moved.ver"), Lines(RunDiagnostics()));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(keyName);
                cache.SetValue(null, null);
            }
        }

        [Fact]
        public void Logs_ShowTheLast100LinesOfEachLogAndReportOneMissing()
        {
            var batExecLog = "Program Files (x86)/Themler/bin/_logs/bat_exec.log";
            var content = File.ReadAllText(batExecLog);
            File.WriteAllLines(batExecLog, Enumerable.Range(1, 150).Select(i => "line " + i));
            // Moving the install log out of Temp makes it missing, and the expected error ends
            // with its file name.
            File.Move("Temp\\themler_install.log", "themler_install.log");
            try
            {
                var log = Lines(RunDiagnostics());

                Assert.Contains("line 150", log);
                Assert.Contains("line 52", log);
                Assert.DoesNotContain("line 50", log);
                Assert.Contains(log, l => l.StartsWith("ERROR:Unable to find file") && l.EndsWith("themler_install.log"));
            }
            finally
            {
                File.WriteAllText(batExecLog, content);
                File.Move("themler_install.log", "Temp\\themler_install.log");
            }
        }
    }
}
