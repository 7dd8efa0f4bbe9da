using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using RobotStudio.API.Core;

namespace RobotStudio {
	/// <summary>
	/// When creating delta states, this class reports a delta state
	/// that the user forgot to close.
	/// </summary>
	class UndoGuard {

		/// <summary>
		/// Holds the last reported delta-state number, so each number is reported only once.
		/// </summary>
		private int _lastDeltaStateNum = 0;

		public UndoGuard()
		{			
			Application.Idle += CheckForOpenDeltaState;						
		}

		private void CheckForOpenDeltaState(object sender, EventArgs e)
		{			
			// This runs on every idle. An open delta state gives one warning per number, not one
			// per idle pass.
			if (UndoManager.State == UndoManagerState.DeltaCreate && UndoManager.DeltaStateNum != _lastDeltaStateNum) {
				_lastDeltaStateNum = UndoManager.DeltaStateNum;
                Logger.AddMessage(new LogMessage(string.Format("Open delta state: {0}", UndoManager.CurrentDeltaStateDescription), "Debug", LogMessageSeverity.Warning));
			}
		}
	}
}
