/*
 * Logger contract whose WriteLine overloads match those of System.Console, plus a settable IsDebug
 * flag.
 */
namespace Syrovex.Services
{
    public interface IConsoleLogger
    {
        bool IsDebug { get; set; }
        void WriteLine(bool value);
        void WriteLine(char[] buffer);
        void WriteLine(char[] buffer, int index, int count);
        void WriteLine(decimal value);
        void WriteLine(double value);
        void WriteLine(int value);
        void WriteLine(object value);
        void WriteLine(float value);
        void WriteLine(string value);
        /// <summary>
        /// The composite-format overloads take up to three arguments; with Console semantics, ("{0}
        /// of {1}", 2, 5) prints "2 of 5".
        /// </summary>
        void WriteLine(string format, object arg0);
        void WriteLine(string format, object arg0, object arg1);
        void WriteLine(string format, object arg0, object arg1, object arg2);
        void WriteLine(long value);
        void WriteLine(char value);
    }
}
