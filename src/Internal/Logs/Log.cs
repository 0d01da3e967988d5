/*
 * Every Debug/Info/Warning/Error call is checked against the current level, formatted and written
 * through the replaceable LogStreamer, then passed to an optional handler. When file logging is
 * on, the line is also appended to a log file in the working directory through a task queue. The
 * static constructor deletes any existing log file the first time the class is used, so each
 * application domain starts with an empty file. All settings are public static members shared by
 * every caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using LansaVan.Core.External.Modules.Logging;
using LansaVan.Core.External.Tools.Queue;

namespace LansaVan.Core.Internal.Logs
{
    internal static class Log
    {
        private const string LOG_FILE_NAME = "lansavan.log";

        #region Public vars (settings)

        private static ELogLevel currentLogLevel = ELogLevel.Error;
        public static ELogLevel LogLevel
        {
            get => currentLogLevel;
            set
            {
                // Unknown names no level, so it can never be set through this property; such
                // assignments are ignored.
                if (value != ELogLevel.Unknown)
                {
                    currentLogLevel = value;
                }
            }
        }

        public  static ELogLevel StackTraceLevel = ELogLevel.No;
        public static bool LogToFileEnabled = false;
        /// <summary>
        /// WriteLine calls this sink without a null check, so it must never be set to null.
        /// </summary>
        public static ILogStreamer LogStreamer = new DefaultLogStreamer();
        /// <summary>
        /// Optional observer that receives the level, the sender and the formatted text; WriteLine
        /// catches any exception it throws.
        /// </summary>
        public static LogMessageHandler LogMessageEventHandler = null;

        #endregion
        #region Privates vars

        /// <summary>
        /// WriteLine hands each file append to this queue as a task instead of writing inline.
        /// </summary>
        private static readonly ITaskQueue FileWriteQueue = new TaskQueue();

        #endregion

        static Log()
        {
            var logFilePath = GetLogFilePath();

            if (File.Exists(logFilePath))
            {
                File.Delete(logFilePath);
            }
        }
#region MANUAL TESTS LOGIC
        public static bool ManualTestLogs = false;
#region DEVELOP
        /// <summary>
        /// These calls are removed from builds without the DEVELOP symbol, and the bodies are empty
        /// even where the calls are kept.
        /// </summary>
        [Conditional("DEVELOP")]
        public static void Develop(string key, object sender, string message) { }

        [Conditional("DEVELOP")]
        public static void Develop(string key, object sender, Exception exception) { }
#endregion
#region LOG FOR MANUAL TESTS
        /// <summary>
        /// Calls compile only when DEBUG is defined, and the line is written only while
        /// ManualTestLogs is true.
        /// </summary>
        [Conditional("DEBUG")]
        public static void MTest(string message, bool requireStackTrace = false)
        {
            if (ManualTestLogs)
            {
                string extendedMessage = $"[MTest] {message}\n" + (requireStackTrace ? GetStackTrace() : string.Empty);
                WriteLine(ELogLevel.Debug, null, extendedMessage);
            }
        }
#endregion
#endregion
#region PUBLIC METHODS
        public static void Debug(object sender, string message) => WriteLine(ELogLevel.Debug, sender, message);
        /// <summary>
        /// Exception overloads log exception.ToString(), which includes the type, message and stack
        /// trace; a null exception throws NullReferenceException here.
        /// </summary>
        public static void Debug(object sender, Exception exception) => WriteLine(ELogLevel.Debug, sender, exception.ToString());
        public static void Info(object sender, string message) => WriteLine(ELogLevel.Info, sender, message);
        public static void Info(object sender, Exception exception) => WriteLine(ELogLevel.Info, sender, exception.ToString());
        public static void Warning(object sender, string message) => WriteLine(ELogLevel.Warning, sender, message);
        public static void Warning(object sender, Exception exception) => WriteLine(ELogLevel.Warning, sender, exception.ToString());
        public static void Error(object sender, string message) => WriteLine(ELogLevel.Error, sender, message);
        public static void Error(object sender, Exception exception) => WriteLine(ELogLevel.Error, sender, exception.ToString());
#endregion
#region PRIVATE METHODS
        private static void WriteLine(ELogLevel logLevel, object sender, string message)
        {
            // Levels are compared by enum value: a message is kept only when its value is at most
            // currentLogLevel, so the order of ELogLevel decides which levels a setting lets
            // through.
            if (logLevel > currentLogLevel)
            {
                return;
            }

            // The text is formatted once, and the same string goes to the streamer, the handler
            // and the file.
            var formattedMessage = LogStreamer.Formatting(logLevel, message);
            LogStreamer.WriteLine(logLevel, formattedMessage);

            try
            {
                LogMessageEventHandler?.Invoke(logLevel, sender, formattedMessage);
            }
            catch (Exception e)
            {
                // A failing handler is reported only through the streamer, not to the handler
                // again or to the file.
                LogStreamer.WriteLine(logLevel, e.ToString());
            }

            if (LogToFileEnabled)
            {
                WriteToFile(formattedMessage);
            }
        }

        private static void WriteToFile(string message)
        {
            FileWriteQueue.EnqueueWithoutCallback(async () =>
            {
                string logFile = GetLogFilePath();
                // The file is opened in append mode and closed again for every line.
                using (var streamWriter = new StreamWriter(logFile,true))
                {
                    await streamWriter.WriteLineAsync(message);
                }
            }, TaskPriority.Normal);         
        }

        private static string GetLogFilePath()
        {
            // The path is resolved from the current directory on every call, so if the working
            // directory changes, later lines go to a different file than the one deleted at
            // startup.
            return Path.Combine(Directory.GetCurrentDirectory(), LOG_FILE_NAME);
        }

        private static string GetStackTrace(bool withoutInternalCode = true)
        {
            var stackTrace = new StackTrace(true);
            var completeStack = new System.Text.StringBuilder();
            var indentation = "";
            // Frames 0 and 1 are this method and MTest; only frames 2 to 11 are inspected, so a
            // 20-frame stack shows at most 10 frames.
            for (int i = 2; i < Math.Min(stackTrace.FrameCount, 12); i++) // Avoid log method descent and present only the most relevant calls
            {
                var stackFrame = stackTrace.GetFrame(i);
                // When withoutInternalCode is true, frames with no source file name are skipped;
                // each frame that is printed gets one more space of indentation.
                if (!withoutInternalCode || !String.IsNullOrEmpty(stackFrame.GetFileName()))
                {
                    completeStack.AppendLine(indentation + $" Method: {stackFrame.GetMethod()}");
                    completeStack.AppendLine(indentation + $" File: {stackFrame.GetFileName()}");
                    completeStack.AppendLine(indentation + $" Line: {stackFrame.GetFileLineNumber()}");
                    indentation += " ";
                }
            }
            return completeStack.ToString();
        }
#endregion
    }
}
