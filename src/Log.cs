/*
 * Keeps a static log in log.txt in the current directory. StartLog must run first, since it
 * creates the writer and buffer that the other two methods use. Each LogMessage writes a
 * timestamped entry and flushes at once; StopLog writes what remains in the buffer, adds a closing
 * line and closes the file.
 */
using System;
using System.IO;
using System.Text;

namespace KillerDCHUUninstaller
{
    /// <summary>
    /// http://stackoverflow.com/questions/30942951/code-optimisation-c-string-concatenation
    /// </summary>
    class Log
    {
        private static StreamWriter logFile;
        private static StringBuilder toWrite;

        internal static void StartLog()
        {
            // Deletes any previous log, so each run starts with a fresh file.
            File.Delete("log.txt");
            logFile = File.AppendText("log.txt");
            toWrite = new StringBuilder();

            // This line stays in the buffer and reaches the file with the first LogMessage or with
            // StopLog.
            toWrite.AppendLine(string.Format("[{0}]\t{1}\n", DateTime.Now.ToString("HH:mm:ss.fff"), "Starting Log"));
        }

        internal static void StopLog()
        {
            logFile.Write(toWrite.ToString());
            logFile.WriteLine("[" + DateTime.Now.ToString("HH:mm:ss.fff") + "]" + "\t" + "Closing Log");
            logFile.Flush();
            logFile.Close();
        }

        internal static void LogMessage(string text)
        {
            string s = string.Format("[{0}]\t{1}\r\n", DateTime.Now.ToString("HH:mm:ss.fff"), text);
            toWrite.Append(s);
            // Writes the whole buffer, including the start line on the first call, then clears it
            // so no entry is written twice.
            logFile.Write(toWrite.ToString());
            toWrite.Clear();
            logFile.Flush();
        }
    }
}
