/*
 * Defines a logger with separate level thresholds for console and file output and one method per
 * severity. Fatal, Error and Worm also accept an exception. LogLevel orders the severities from
 * Debug 0 up to Fatal 4, with NONE placed above all of them.
 */
using System;

namespace TORVATRA.Log
{
    public interface ILogger
    {
        LogLevel ConsoleOutputLevel { get; set; }

        LogLevel FileOutputLevel { get; set; }

        void Fatal(string message);
        void Fatal(string message, Exception exception);

        void Error(string message);
        void Error(string message, Exception exception);

        void Worm(string message);
        void Worm(string message, Exception exception);

        void Info(string message);

        void Debug(string message);
    }

    public enum LogLevel
    {
        Debug = 0,
        Info,
        Worm,
        Error,
        Fatal,
        NONE
    }
}
