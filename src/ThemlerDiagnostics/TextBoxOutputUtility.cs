/*
 * Writes the report into a TextBox, one prefixed line per message. After each append, the
 * TextChanged handler moves the caret to the end, scrolls and repaints. This shows progress while
 * Run still blocks the UI thread.
 */
using System;
using System.Windows.Forms;

namespace ThemlerDiagnostics
{
    public class TextBoxOutputUtility : IOutputUtility
    {
        private static readonly string NEW_LINE = Environment.NewLine;

        private readonly TextBox _textBox;

        public TextBoxOutputUtility(TextBox textBox)
        {
            _textBox = textBox;
            _textBox.TextChanged += _textBox_TextChanged;
            
        }

        void _textBox_TextChanged(object sender, EventArgs e)
        {
            // Skipped while the box is hidden. Refresh forces an immediate repaint instead of
            // waiting for the blocked message loop.
            if (_textBox.Visible)
            {
                _textBox.SelectionStart = _textBox.TextLength;
                _textBox.ScrollToCaret();
                _textBox.Refresh();
            }
        }

        public void Info(string message)
        {
            _textBox.AppendText("INFO:" + message + NEW_LINE);
        }

        public void Error(string message)
        {
            _textBox.AppendText("ERROR:" + message + NEW_LINE);
        }

        public void Whitespace()
        {
            _textBox.AppendText(NEW_LINE);
        }

        public void Raw(string text)
        {
            _textBox.AppendText(text);
        }

        public void Success(string message)
        {
            Whitespace();
            _textBox.AppendText("SUCCESS!" + NEW_LINE + message + NEW_LINE);
        }
    }
}
