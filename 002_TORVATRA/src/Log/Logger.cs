/*
 * Writes timestamped log lines to one stream shared by every Logger. initialize installs that
 * stream, and each instance tags its lines with a class name. Each call formats a header with the
 * time, level and class and passes it to Output. Output drops the line when the level is below
 * both thresholds; otherwise it appends the line as UTF-8 to the stream.
 */
using System;
using System.IO;
using System.Text;

namespace TORVATRA.Log
{
    public class Logger : ILogger
    {
        /// <summary>
        /// 使用エラータイプ
        /// </summary>
        private static TORVATRA.Error.ErrorCodesAndType _errorType = 
            new TORVATRA.Error.ErrorCodesAndType(TORVATRA.Error.MajorCode.Initialize, TORVATRA.Error.MinorCode.Common, TORVATRA.Error.ProcessType.LogSettings);

        /// <summary>
        /// The stream is static, so all instances write to it. It is null until initialize runs,
        /// and writes are skipped while it is null.
        /// </summary>
        private static Stream _stream;

        public static void initialize(Stream stream)
        {
            if (stream == null) {
                throw new TORVATRA.Error.ArgumentNullAssert("stream", 0, Logger._errorType);
            }
            Logger._stream = stream;
        }

        public Logger(Type type)
        {
            if (type == null) {
                throw new TORVATRA.Error.ArgumentNullAssert("type", 1, Logger._errorType);
            }
            this.className = type.FullName;
        }

        public Logger(string className)
        {
            if (className == null) { 
                throw new TORVATRA.Error.ArgumentNullAssert("className", 2, Logger._errorType);
            }

            // Null was handled above, so this rejects empty and whitespace names. Both use
            // argument number 2, giving error numbers 201 and 202.
            if (string.IsNullOrWhiteSpace(className)) {
                throw new TORVATRA.Error.ArgumentEmptyAssert("className", 2, Logger._errorType);
            }
            this.className = className;            
        }

        public LogLevel ConsoleOutputLevel { get; set; }

        public LogLevel FileOutputLevel { get; set; }

        private string className;

        private void Output(LogLevel level, String message)
        {
            // The early return happens only when the level is below both thresholds; the write
            // below checks the file threshold alone.
            if ((ConsoleOutputLevel > level) && (FileOutputLevel > level)) {
                return;
            }

            message = (message == null) ? "": message;

            try {
                // Each line is UTF-8 encoded, ended with \n and flushed at once. Any failure is
                // caught and dropped, so logging never throws to its caller.
                if ((_stream != null) && (FileOutputLevel <= level)) {
                    byte[] bytes = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(message + "\n");
                    _stream.Write(bytes, 0, bytes.Length);
                    _stream.Flush();
                }
            } catch (Exception _) {
            }
        }

        private void OutputWithTime(LogLevel level, string message)
        {
            if ((ConsoleOutputLevel > level) && (FileOutputLevel > level)) {
                return;
            }

            string time = "";

            // The header is the time with milliseconds, the level left-aligned in 6 characters,
            // and the class name left-aligned in 50 inside brackets; longer names are not cut.
            time += System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff ");
            time += string.Format("{0,-6} ", (level).ToString());
            time += string.Format("[{0,-50}] ", className);
            time += (message == null) ? "" : message;

            Output(level, time);
        }

        public void Fatal(string message) { 
            OutputWithTime(LogLevel.Fatal, message);
        }
        public void Fatal(string message, Exception exception) {
            if (exception == null) {
                Fatal(message);
                return;
            }
            OutputWithTime(LogLevel.Fatal, message);
            Output(LogLevel.Fatal, exception.ToString());
        }

        public void Error(string message) { 
            OutputWithTime(LogLevel.Error, message);
        }

        public void Error(string message, Exception exception) {
            if (exception == null) {
                this.Error(message);
                return;
            }
            OutputWithTime(LogLevel.Error, message);
            // Only the message gets a header; the exception text, and for IError the
            // DisplayMessage, follow as raw lines.
            Output(LogLevel.Error, exception.ToString());
            if (exception is TORVATRA.Error.IError) {
                Output(LogLevel.Error, ((TORVATRA.Error.IError)exception).DisplayMessage);
            }
        }

        public void Worm(string message) {
            OutputWithTime(LogLevel.Worm, message);
        }

        public void Worm(string message, Exception exception) {
            if (exception == null) {
                Worm(message);
                return;
            }
            OutputWithTime(LogLevel.Worm, message);
            Output(LogLevel.Worm, exception.ToString());
        }

        public void Info(string message) {
            OutputWithTime(LogLevel.Info, message);
        }

        public void Debug(string message) {
            OutputWithTime(LogLevel.Debug, message);
        }
    }
}
