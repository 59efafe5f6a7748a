// Stand-in for the host framework: the error log and the data log, both written to standard error.
using System;

namespace UC.Common.Logging
{
    public enum DataDirection
    {
        Send,
        Receive
    }

    public static class Logger
    {
        public static void Exception(Exception ex, string message, string category)
        {
            Console.Error.WriteLine($"[{category}] {message}: {ex.GetType().Name}: {ex.Message}");
        }
    }

    public static class DataLogger
    {
        public static void Log(string source, DataDirection direction, string data)
        {
            Console.Error.WriteLine($"[{source} {direction}] {data}");
        }
    }
}
