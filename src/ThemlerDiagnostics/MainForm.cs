/*
 * Window that shows the diagnostics report and lets the user copy or save it. Load puts a
 * placeholder in the text box, and Shown then runs Diagnostics synchronously on the UI thread.
 * Output goes through a TextBoxOutputUtility that repaints as text arrives. Copy and Save each
 * read the text box contents on a separate STA thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;


namespace ThemlerDiagnostics
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            OutputTextBox.ScrollToCaret();
            OutputTextBox.Text = "Please wait...";
            
        }

        /// <summary>
        /// Shown fires once the form is first displayed, so the placeholder is visible while Run
        /// blocks the UI thread.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            var util = new TextBoxOutputUtility(OutputTextBox);
            var diagnostics = new Diagnostics(util);
            diagnostics.Run();
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Copy and Save to File

        private void STACopyToClipboard()
        {
            Clipboard.SetText(OutputTextBox.Text);
        }


        private void STASaveToFile()
        {
            SaveFileDialog dialog = new SaveFileDialog()
            {
                Filter = "Text files (*.txt)|*.txt",
                FileName = "ThemlerDiagnostics.txt"
            };

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                using (Stream fileStream = dialog.OpenFile())
                using (StreamWriter streamWriter = new StreamWriter(fileStream))
                {
                    streamWriter.Write(OutputTextBox.Text);
                }
            }
        }

        private void CopyButton_Click(object sender, EventArgs e)
        {
            // Clipboard and SaveFileDialog need a single-threaded apartment. IsBackground false
            // keeps the process alive until the thread ends, even if the form closes first.
            Thread threadCopy = new Thread(STACopyToClipboard);
            threadCopy.SetApartmentState(ApartmentState.STA);
            threadCopy.IsBackground = false;
            threadCopy.Start();
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            Thread threadSave = new Thread(STASaveToFile);
            threadSave.SetApartmentState(ApartmentState.STA);
            threadSave.IsBackground = false;
            threadSave.Start();
        }

        #endregion
    }
}
