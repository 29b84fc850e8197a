/*
 * Writes timestamped trace lines to a log file under the common application data folder, through a
 * static TextWriterTraceListener that is also registered with System.Diagnostics.Trace. Initialize
 * must run first: it creates the listener, rotates an oversized log into a single older file, and
 * writes an opening line. Trace and exception lock on that listener so lines from different
 * threads are not interleaved, and they flush after each write so entries reach the file at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Globalization;



namespace NORLEVEL
{
    class Log
    {
        /// <summary>
        /// Null until Initialize runs; lock throws on a null object, so Trace and exception must
        /// not be called before Initialize.
        /// </summary>
        public static TextWriterTraceListener LogListener;

        public static void Initialize()
        {
            string fullLogfilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +Path.DirectorySeparatorChar+ Global.APPNAME+ Path.DirectorySeparatorChar + Global.LOGFILENAME;

            LogListener = new TextWriterTraceListener(fullLogfilePath);
            System.Diagnostics.Trace.Listeners.Add(LogListener);

            // Rotation keeps at most one old copy: once the log grows past Global.LOGFILESIZE
            // bytes, any previous old log is deleted and the current file is renamed to the old
            // name, so the next write starts a new file.
            if (File.Exists(fullLogfilePath) && new FileInfo(fullLogfilePath).Length > Global.LOGFILESIZE)
            {
                string fullOldLogfilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + Global.APPNAME + Path.DirectorySeparatorChar +  Global.OLDLOGFILENAME;
                if (File.Exists(fullOldLogfilePath))
                {
                    File.Delete(fullOldLogfilePath);
                }
                File.Move(fullLogfilePath, fullOldLogfilePath);
            }

            // A missing file here means a fresh log (first run or just rotated), so it gets a
            // marker line; Trace writes and flushes first, which creates the file before its
            // access rule is added. Otherwise a lone asterisk marks the start of this session.
            if (!File.Exists(fullLogfilePath))
            {
                    Trace("* Logfile initialized.");
                GrantModifyAccess(fullLogfilePath);
            }
            else
            {
                Trace("*");
            }
        }
        private static void GrantModifyAccess(string filePath)
        {
            // Grant "Everyone" Modify (read, write and the delete the log rotation needs) on the given path.
            DirectoryInfo fileInfo = new DirectoryInfo(filePath);
            DirectorySecurity fileSecurity = fileInfo.GetAccessControl();
            fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                FileSystemRights.Modify,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.NoPropagateInherit,
                AccessControlType.Allow));
            fileInfo.SetAccessControl(fileSecurity);
        }

        /// <summary>
        /// Builds the line prefix: the invariant-culture date and time, a colon and the
        /// milliseconds, then the managed thread id in brackets, for example ending in ":042  [7]".
        /// The capacity of 1024 leaves room for the message that Trace appends.
        /// </summary>
        public static StringBuilder formattedTimeThread()
        {
            StringBuilder logentry = new StringBuilder(DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo),1024);
            logentry.Append(":").Append(DateTime.Now.ToString("fff")).Append("  [")
                .Append(Thread.CurrentThread.ManagedThreadId.ToString()).Append("]");
            return logentry;
        }
        public static void Trace(String logstring)  // Log statements for Verbose Debugging
        {
            // Null characters are stripped before writing, so none reach the text log.
            logstring = logstring.Replace("\0", string.Empty);
            if ((logstring.Contains("NORLEVEL Launched by")))
            {
                string v = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                logstring = logstring.Insert(5, v);
                logstring = logstring.Insert(5, " ");
            }
            lock (LogListener)
            {
                LogListener.WriteLine(formattedTimeThread().Append("   ").Append(logstring).ToString());
                LogListener.Flush();
            }
        }
        public static void Debug(String logstring)
        {
        }
        /// <summary>
        /// Writes the message followed directly by the stack trace, with no timestamp prefix, under
        /// the same lock as Trace.
        /// </summary>
        public static void exception(Exception exception)
        {
            lock (LogListener)
            {
                LogListener.WriteLine("ExceptionError: " + exception.Message + exception.StackTrace);
                LogListener.Flush();
            }
        }
    }
}
