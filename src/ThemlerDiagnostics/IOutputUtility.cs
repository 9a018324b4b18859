/*
 * Sink that Diagnostics writes through, implemented for console and text box.
 */
namespace ThemlerDiagnostics
{
    public interface IOutputUtility
    {
        void Info(string message);
        void Error(string message);
        void Whitespace();
        void Raw(string text);
        void Success(string message);
    }
}
