/*
 * Appends log entries to one text file under the system drive's AppData folder, filtered by the
 * static LogSwitch level. Errors and plain lines need a level of at least 1, info needs 2 and
 * debug needs 3. The folder and file are created when missing. Write failures are swallowed, so a
 * logging call does not throw to its caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DaltaNia.Utilities
{
    public sealed class LogHelper
    {
        /// <summary>
        /// A level of 0 silences all output. The default of 4 enables everything, because the
        /// highest threshold checked is 3.
        /// </summary>
        static int LogSwitch { get; set; } = 4;
        /// <summary>
        /// Read once when the type is initialised. For example, C: gives C:\AppData.
        /// </summary>
        static string PathRoot { get; set; } = Environment.GetEnvironmentVariable("systemdrive") + @"\AppData";

        /// <summary>
        /// This is an instance flag, but setting it to false sets the static LogSwitch to 0 and
        /// silences logging for the whole process. Setting it back to true does not restore the
        /// level.
        /// </summary>
        bool _isWriteLog = true;
        public bool IsWriteLog
        {
            get => _isWriteLog;
            set
            {
                _isWriteLog = value;
                if (!value)
                {
                    LogSwitch = 0;
                }
            }
        }

        public static void WriteDebug(string msg, string title = "")
        {
            if (LogSwitch >= 3)
            {
                WriteText(title, msg, "Debug");
            }
        }

        public static void WriteInfo(string msg, string title = "")
        {
            if (LogSwitch >= 2)
            {
                WriteText(title, msg, "Information");
            }
        }
        public static void WriteInfo(Dictionary<string, string> dict, string title = "")
        {
            if (LogSwitch >= 2)
            {
                string str = string.Empty;
                if (dict != null && dict.Count > 0)
                {
                    // Keys are upper-cased and pairs are joined with commas, so {"id":"7","k":"x"}
                    // is logged as ID=7,K=x.
                    var quer = dict.Select(x => x.Key.ToUpper() + "=" + x.Value);
                    str = string.Join(",", quer);
                }
                WriteText(title, str, "Information");
            }
        }

        /// <summary>
        /// Writes one framed block holding the time, title, HResult, inner exception, source,
        /// throwing method, stack trace and message. If the exception is null, the resulting
        /// failure is caught and nothing is written.
        /// </summary>
        public static void WriteError(Exception ex, string title = "")
        {
            if (LogSwitch >= 1)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("---------------------------------------- \n");
                    sb.AppendFormat("时间:{0} 类型:Error 标题:{1}\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), title);
                    sb.AppendFormat(" 异常类型:{0} \n", ex.HResult);
                    sb.AppendFormat(" 导致当前异常的 Exception 实例:{0} \n", ex.InnerException);
                    sb.AppendFormat(" 导致异常的应用程序或对象的名称:{0} \n", ex.Source);
                    sb.AppendFormat(" 引发异常的方法:{0} \n", ex.TargetSite);
                    sb.AppendFormat(" 异常堆栈信息:{0} \n", ex.StackTrace);
                    sb.AppendFormat(" 异常消息:{0} \n", ex.Message);
                    sb.Append("----------------------------------------");
                    WriteText(sb.ToString());
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Writes a single timestamped line without the dashed frame that the other methods use.
        /// </summary>
        public static void WriteLog(string message)
        {
            if (LogSwitch > 0)
            {
                try
                {
                    WriteText(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);
                }
                catch (Exception)
                {

                }
            }
        }

        private static void WriteText(string title, string text, string eventType)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("---------------------------------------- \n");
                sb.AppendFormat("时间:{0} 类型:{1} 标题:{2}\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), eventType, title);
                sb.AppendFormat("内容:{0}\n", text);
                sb.Append("----------------------------------------");
                WriteText(sb.ToString());
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Throws on IO errors. Every caller wraps it in a try/catch.
        /// </summary>
        private static void WriteText(string message)
        {
            if (!Directory.Exists(PathRoot))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(PathRoot);
                dirInfo.Create();
            }
            string path = PathRoot + "\\LorriLinLog.txt";
            if (File.Exists(path))
            {
                using (var fl = File.AppendText(path))
                {
                    fl.WriteLine(message);
                }
            }
            else
            {
                // When the file does not exist, StreamWriter creates it, and later entries take
                // the append branch.
                TextWriter _Writer = new StreamWriter(path);
                _Writer.WriteLine(message);
                _Writer.Flush();
                _Writer.Close();
                _Writer = null;
            }
        }
    }
}
