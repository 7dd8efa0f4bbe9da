// Stand-in for the host's output-window logger (DRAVEVIO.Robotics.RobotStudio.Logger and its
// messages): an in-memory list of messages per category; events are raised on the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudio
{
	public enum LogMessageSeverity { Information, Warning, Error }

	public delegate void LogMessageActivatedEventHandler(object sender, LogMessageActivatedEventArgs e);
	public delegate void LogMessageAddedEventHandler(object sender, LogMessageAddedEventArgs e);
	public delegate void LogMessageRemovedEventHandler(object sender, LogMessageRemovedEventArgs e);

	public class LogMessageActivatedEventArgs : EventArgs
	{
		public LogMessageActivatedEventArgs(LogMessage message) { Message = message; }
		public LogMessage Message { get; private set; }

		/// <summary>Set by a handler that dealt with the activation.</summary>
		public bool Handled { get; set; }
	}

	public class LogMessageAddedEventArgs : EventArgs
	{
		public LogMessageAddedEventArgs(LogMessage message, bool bringToFront) { Message = message; BringToFront = bringToFront; }
		public LogMessage Message { get; private set; }
		public bool BringToFront { get; private set; }
	}

	public class LogMessageRemovedEventArgs : EventArgs
	{
		public LogMessage Message { get; private set; }
	}

	public class LogMessage
	{
		public LogMessage(string text) : this(text, "", LogMessageSeverity.Information) { }
		public LogMessage(string text, LogMessageSeverity severity) : this(text, "", severity) { }
		public LogMessage(string text, string category) : this(text, category, LogMessageSeverity.Information) { }
		public LogMessage(string text, string category, LogMessageSeverity severity)
		{
			Text = text;
			Category = category ?? "";
			Severity = severity;
			TimeStamp = DateTime.Now;
		}

		public string Text { get; private set; }
		public string Category { get; private set; }
		public LogMessageSeverity Severity { get; private set; }
		public DateTime TimeStamp { get; private set; }

		public event LogMessageActivatedEventHandler MessageActivated;

		/// <summary>True when activating the message does something.</summary>
		public bool CanActivate { get { return MessageActivated != null || Logger.HasActivationHandlers; } }

		internal void OnActivated(object sender)
		{
			MessageActivated?.Invoke(sender, new LogMessageActivatedEventArgs(this));
		}

		/// <summary>Messages with the same text, category and severity are repeats of each other.</summary>
		public override bool Equals(object obj)
		{
			var other = obj as LogMessage;
			return other != null && other.GetType() == GetType() && other.Text == Text && other.Category == Category && other.Severity == Severity;
		}

		public override int GetHashCode()
		{
			return (Text ?? "").GetHashCode() ^ Category.GetHashCode() ^ Severity.GetHashCode();
		}
	}

	public class ExceptionLogMessage : LogMessage
	{
		public ExceptionLogMessage(string text, Exception exception)
			: base(exception == null ? text : text + ": " + exception.Message, LogMessageSeverity.Error)
		{
			Exception = exception;
		}

		public Exception Exception { get; private set; }
	}

	public static class Logger
	{
		static readonly List<LogMessage> _messages = new List<LogMessage>();

		public static readonly Dictionary<string, string> CategoryCaptions = new Dictionary<string, string>();

		public static event LogMessageAddedEventHandler LogMessageAdded;
		/// <summary>Messages are only ever cleared all at once here, never removed one by one.</summary>
		public static event LogMessageRemovedEventHandler LogMessageRemoved { add { } remove { } }
		public static event LogMessageActivatedEventHandler MessageActivated;

		internal static bool HasActivationHandlers { get { return MessageActivated != null; } }

		public static void AddMessage(string text)
		{
			AddMessage(new LogMessage(text));
		}

		/// <summary>A message from another thread is added on the UI thread, once the main window runs.</summary>
		public static void AddMessage(LogMessage message)
		{
			var form = ValleTia.StudioAppFramework.StudioAppFrameworkHost.MainForm;
			if (form != null && form.IsHandleCreated && form.InvokeRequired)
			{
				form.BeginInvoke(new Action(() => AddMessage(message)));
				return;
			}
			_messages.Add(message);
			LogMessageAdded?.Invoke(null, new LogMessageAddedEventArgs(message, false));
		}

		public static IEnumerable<LogMessage> GetMessages()
		{
			return _messages.ToArray();
		}

		public static IEnumerable<LogMessage> GetMessages(string category)
		{
			return _messages.Where(m => m.Category == category).ToArray();
		}

		public static void Clear()
		{
			_messages.Clear();
		}

		public static void ActivateMessage(object sender, LogMessage message)
		{
			message.OnActivated(sender);
			MessageActivated?.Invoke(sender, new LogMessageActivatedEventArgs(message));
		}
	}
}
