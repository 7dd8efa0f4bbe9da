// Stand-in for the host's environment API (ValleTia.EnvironmentAPI): the usage record of executed
// commands, which the program forwards to its usage logger.
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.RobotStudio.Environment;

namespace ValleTia.EnvironmentAPI
{
	public static class SafUsage
	{
		static readonly HashSet<string> _excluded = new HashSet<string>();
		static bool _hooked;

		/// <summary>Raised with "ExecutedCommand", the command id and the active window's type for each command run.</summary>
		public static event Action<string[]> OnLogEntryAdded
		{
			add
			{
				if (!_hooked)
				{
					_hooked = true;
					UIEnvironment.ExecutedCommand += (s, e) => Record(e.Control);
				}
				_onLogEntryAdded += value;
			}
			remove { _onLogEntryAdded -= value; }
		}

		static Action<string[]> _onLogEntryAdded;

		/// <summary>Leaves out a command, as "id" or "id:WindowType" for one window type.</summary>
		public static void AddExcludedCommand(string command) { _excluded.Add(command); }

		static void Record(CommandBarControl control)
		{
			if (control.Id == null)
				return;
			string window = Window.ActiveWindow?.GetType().Name;
			if (_excluded.Contains(control.Id) || _excluded.Contains(control.Id + ":" + window))
				return;
			_onLogEntryAdded?.Invoke(new[] { "ExecutedCommand", control.Id, window ?? "" });
		}
	}
}
