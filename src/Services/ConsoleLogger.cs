/*
 * Writes values to the console only while IsDebug is true, and IsDebug starts false, so every call
 * is silently dropped until a caller enables it. The single-value overloads all route through the
 * private generic WriteLine<T>. The format and buffer overloads call Console.WriteLine directly,
 * each behind the same IsDebug check.
 */
using System;

namespace Syrovex.Services
{
    public class ConsoleLogger : IConsoleLogger
    {
        private bool _isDebug;
        public ConsoleLogger()
        {
            _isDebug = false;
        }

        /// <summary>
        /// The flag is checked on each call, so toggling it takes effect from the next write.
        /// </summary>
        public bool IsDebug
        {
            get => _isDebug;
            set => _isDebug = value;
        }

        public void WriteLine(bool value)
        {
            WriteLine<bool>(value);
        }

        public void WriteLine(char[] buffer)
        {
            WriteLine<char[]>(buffer);
        }

        /// <summary>
        /// buffer, index and count go straight to Console.WriteLine, so any range checking is
        /// Console's and happens only when IsDebug is true.
        /// </summary>
        public void WriteLine(char[] buffer, int index, int count)
        {
            if(IsDebug)
                Console.WriteLine(buffer, index, count);
        }

        public void WriteLine(decimal value)
        {
            WriteLine<decimal>(value);
        }

        public void WriteLine(double value)
        {
            WriteLine<double>(value);
        }

        public void WriteLine(int value)
        {
            WriteLine<int>(value);
        }

        public void WriteLine(object value)
        {
            WriteLine<object>(value);
        }

        public void WriteLine(float value)
        {
            WriteLine<float>(value);
        }

        public void WriteLine(string value)
        {
            WriteLine<string>(value);
        }

        public void WriteLine(string format, object arg0)
        {
            if (IsDebug)
                Console.WriteLine(format, arg0);
        }

        public void WriteLine(string format, object arg0, object arg1)
        {
            if (IsDebug)
                Console.WriteLine(format, arg0, arg1);
        }

        public void WriteLine(string format, object arg0, object arg1, object arg2)
        {
            if (IsDebug)
                Console.WriteLine(format, arg0, arg1, arg2);
        }

        public void WriteLine(long value)
        {
            WriteLine<long>(value);
        }

        public void WriteLine(char value)
        {
            WriteLine<char>(value);
        }

        /// <summary>
        /// Shared gate for the single-value overloads; with IsDebug false the value is discarded
        /// and nothing is written.
        /// </summary>
        private void WriteLine<T>(T value)
        {
            if (IsDebug)
                Console.WriteLine(value);
        }

    }
}
