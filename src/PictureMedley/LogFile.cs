/*
 * Static log that writes timestamped lines to PictureMedley.log in the user's local application
 * data folder. Initialize must run first, because Write does nothing until the stream is open.
 * Release closes the writer and the stream at the end.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace PictureMedley
{
	class LogFile
	{
		private static Stream logStream;
		private static StreamWriter writer;

		public static void Initialize()
		{
			String path = Path.Combine(Application.LocalUserAppDataPath, "PictureMedley.log");
			// Removes the previous run's log, so each Initialize starts an empty file.
			File.Delete(path);
			LogFile.logStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
			LogFile.writer = new StreamWriter(LogFile.logStream);

			LogFile.writer.AutoFlush = true;
            LogFile.Write("Log started");
		}

		public static void Write(string logitem)
		{
			// A null args array makes Write append the text unchanged, so braces in it need no
			// escaping.
			Write(logitem, null);
		}

        public static void Write(string format, params object[] args)
		{
			if (logStream != null)
            {
                StringBuilder logentry = new StringBuilder(DateTime.Now.ToString("yyyyMMdd-HHmmss"));

                logentry.Append('\t');
                if (args != null)
                    logentry.AppendFormat(format, args);
                else
                    logentry.Append(format);

                writer.WriteLine(logentry);
			}
		}

		public static void WriteException(Exception e)
		{
			Write("Exception: {0}\r\n{1}", e.Message, e.StackTrace);
		}

		public static void Release()
		{
			if (writer != null)
			{
				writer.Close();
				writer.Dispose();
			}
			if (logStream != null)
			{
				logStream.Close();
				logStream.Dispose();
			}
		}
	}
}
