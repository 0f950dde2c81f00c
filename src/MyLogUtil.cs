/*
 * Logs text to the console and to a per-day file under a log folder beside the executing assembly,
 * and can pass each line to an optional LogWriter hook. Both WriteLog overloads stamp the line
 * with the time to four fractional-second digits, print it, and hand it to WriteLogToFile, which
 * creates the folder and file on first use and then appends the line.
 */
using System;
using System.IO;

using System.Diagnostics;
using System.Reflection;

namespace taxinfo
{
    /// <summary>
    /// Writes timestamped lines to the console and appends them to the day's log file.
    /// </summary>
    class MyLogUtil
    {
        private static string infoLogFile;

        public delegate void DelegateLogWrite(string info);
        /// <summary>
        /// 自定义Log输出方式，参数为Log信息
        /// </summary>
               public static MyLogUtil.DelegateLogWrite LogWriter;

        static MyLogUtil()
        {
            // Computed once, when the type is first used, so a process running past midnight keeps
            // writing to the file named for the day it started.
            infoLogFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + "\\log\\" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            LogWriter = null;
        }

        /// <summary>
        /// 打开日志文件
        /// </summary>
        public static void OpenExceptionLogFile()
        {
            try
            {
                Process p = new Process();
                // Starts a process on the log file's path; any failure to start it, such as a
                // missing file, is swallowed by the empty catch.
                p.StartInfo.FileName = MyLogUtil.infoLogFile;
                p.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 打印异常日志
        /// </summary>
        public static void WriteLog(Exception e)
        {
            String logInfo = "";
          logInfo="  Message:"+e.Message+"  StackTrace:"+e.StackTrace;
            logInfo = "[" + DateTime.Now.ToString("yyyyMMdd HHmmssffff") + "]" + logInfo;
           Console.WriteLine(logInfo);
            WriteLogToFile(logInfo);
        }

        /// <summary>
        /// 打印普通Log信息
        /// </summary>
        public static void WriteLog(string logInfo)
        {
            logInfo = "[" + DateTime.Now.ToString("yyyyMMdd HHmmssffff") + "] " + logInfo;
            Console.WriteLine(logInfo);
            WriteLogToFile(logInfo);
        }

        /// <summary>
        /// 写Log方法。如果当日Log文件不存在，则创建。
        /// </summary>
        /// <param name="logInfo"></param>
        private static void WriteLogToFile(string logInfo)
        {
            // The hook runs before and outside the try, so it receives every line even if the file
            // write later fails, and an exception it throws reaches the WriteLog caller.
            if (LogWriter != null) LogWriter(logInfo);
            try
            {
                    // File.AppendText would create a missing file but not a missing folder, so
                    // this check makes both first; file errors are only printed to the console.
                    if (!File.Exists(infoLogFile)) CreateAndWriteLogFile(logInfo);
                    using (StreamWriter stream = File.AppendText(infoLogFile))
                    {
                        stream.Flush();
                        stream.WriteLine(logInfo);
                        stream.Flush();
                        stream.Dispose();
                        stream.Close();
                    }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
               
            }
        }
        /// <summary>
        /// 无Log文件，先创建再写文件
        /// </summary>
        /// <param name="logInfo"></param>
        private static void CreateAndWriteLogFile(string logInfo)
        {
            string fileName = MyLogUtil.infoLogFile;
            string path = Path.Combine(Path.GetDirectoryName(
            Assembly.GetExecutingAssembly().Location)) + "\\log\\";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // FileMode.Create makes an empty file, truncating any existing one; logInfo is not
            // written here, because the caller appends it right after.
            FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            fs.Dispose();
            fs.Close();
        }
    }
}
