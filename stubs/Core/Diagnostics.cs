// Stand-in for the host's diagnostics (DRAVEVIO.Robotics.RobotStudio.Diagnostics): the application
// log file, with errors also shown in the output window, and the handler of unhandled exceptions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ValleTia.GUISupport;

namespace DRAVEVIO.Robotics.RobotStudio.Diagnostics
{
	public static class ApplicationLogger
	{
		static readonly HashSet<string> _loggedOnce = new HashSet<string>();

		static void Write(string level, string text)
		{
			File.AppendAllText(Path.Combine(AppConfiguration.LocalAppDataDirectory, "Application.log"),
				DateTime.Now.ToString("s") + "\t" + level + "\t" + text + System.Environment.NewLine);
		}

		public static void LogInfo(string text) { Write("Info", text); }

		public static void LogError(string text) { Write("Error", text); }

		public static void LogException(Exception exception) { LogException(exception.Message, exception, true); }

		public static void LogException(Exception exception, bool toOutput) { LogException(exception.Message, exception, toOutput); }

		public static void LogException(string text, Exception exception) { LogException(text, exception, true); }

		/// <summary>Writes the exception to the log file, and to the output window when asked.</summary>
		public static void LogException(string text, Exception exception, bool toOutput)
		{
			Write("Exception", text + System.Environment.NewLine + exception);
			if (toOutput)
				Logger.AddMessage(new ExceptionLogMessage(text, exception));
		}

		/// <summary>Logs an exception only the first time the same text is seen.</summary>
		public static void LogExceptionOnce(string text, Exception exception, bool toOutput)
		{
			if (_loggedOnce.Add(text))
				LogException(text, exception, toOutput);
		}
	}

	public static class ErrorHandler
	{
		/// <summary>Unhandled exceptions of the user interface and other threads are logged.</summary>
		public static void Initialize()
		{
			Application.ThreadException += (s, e) => ApplicationLogger.LogException(e.Exception);
			AppDomain.CurrentDomain.UnhandledException += (s, e) => ApplicationLogger.LogException(e.ExceptionObject as Exception ?? new Exception(Convert.ToString(e.ExceptionObject)), false);
		}
	}
}
