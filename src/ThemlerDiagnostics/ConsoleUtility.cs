/*
 * Writes each message kind to standard output with an INFO, ERROR or SUCCESS prefix. Error and
 * Success then wait for a key press, so a console run pauses at every reported error until a key
 * is pressed.
 */
using System;

namespace ThemlerDiagnostics
{
    public class ConsoleUtility : IOutputUtility
    {
        public void Info(string message)
        {
            Console.WriteLine("INFO: " + message);
        }

        public void Error(string message)
        {
            Console.WriteLine("ERROR: " + message);
            Console.Write("\nPress any key to close window...");
            Console.ReadKey();
        }

        public void Whitespace()
        {
            Console.WriteLine("");
        }
        public void Raw(string text)
        {
            Console.Write(text);
        }

        public void Success(string message)
        {
            Console.WriteLine("SUCCESS: " + message);
            Console.Write("\nPress any key to close window...");
            Console.ReadKey();
        }
    }
}
