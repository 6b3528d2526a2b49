/*
 * Appends timestamped, tab-separated lines to a daily log file. LogInfo and LogException both pass
 * to Write, which builds the line and appends it while holding a single lock.
 */
using System;
using System.IO;
using System.Reflection;

namespace Integration
{
    /// <summary>
    /// Appends one line per call to Logs/{name}{yyyyMMdd}.log beside the running program
    /// (Integration{yyyyMMdd}.log for a blank name).
    /// </summary>
    public static class ABLogger
    {
        private static readonly object fileLock = new object();

        public static void LogInfo(MethodBase method, string message, string name)
        {
            Write(method, message, null, name);
        }

        public static void LogException(MethodBase method, Exception exception, string message, string name)
        {
            Write(method, message, exception, name);
        }

        private static void Write(MethodBase method, string message, Exception exception, string name)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            // The fields are the time to the millisecond, then DeclaringType.Name of the method
            // (empty when it is null), the message, and the exception's full text only when one is
            // given.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t"
                + (method == null ? "" : method.DeclaringType + "." + method.Name) + "\t" + message
                + (exception == null ? "" : "\t" + exception) + Environment.NewLine;
            // The lock orders writers within this process only.
            lock (fileLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, (string.IsNullOrEmpty(name) ? "Integration" : name) + DateTime.Today.ToString("yyyyMMdd") + ".log"), line);
            }
        }
    }
}
