// Stand-in for the host's project model (DRAVEVIO.Robotics.RobotStudio): the active project, its
// undo context (an in-memory stack of named steps), the selection and pending change notifications.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudio
{
	public class SavingProjectEventArgs : EventArgs { }

	public class Project
	{
		static Project _activeProject;

		public static readonly Undo.UndoContext UndoContext = new Undo.UndoContext();

		public static event EventHandler ActiveProjectChanged;

		public static Project ActiveProject
		{
			get { return _activeProject; }
			internal set
			{
				_activeProject = value;
				ActiveProjectChanged?.Invoke(null, EventArgs.Empty);
			}
		}

		public Project(string name)
		{
			Name = name;
			DocumentInfo = new DocumentInfo();
		}

		public string Name { get; protected set; }
		public bool IsDirty { get; set; }
		public DocumentInfo DocumentInfo { get; private set; }

		/// <summary>The file the project was last saved to; null before the first save.</summary>
		public FileInfo FileInfo { get; internal set; }

		public event EventHandler<SavingProjectEventArgs> Saving;
		public event EventHandler Saved;

		internal void RaiseSaving() { Saving?.Invoke(this, new SavingProjectEventArgs()); }
		internal void RaiseSaved() { Saved?.Invoke(this, EventArgs.Empty); }
	}

	public enum CancelUndoStepType { Silent, ShowMessage }

	public delegate void SelectionEventHandler(object sender, SelectionEventArgs e);

	public class SelectionEventArgs : EventArgs
	{
		public SelectionEventArgs(object obj) { Object = obj; }
		public object Object { get; private set; }
	}

	public class SelectionCollection : IEnumerable<object>
	{
		readonly List<object> _list = new List<object>();

		public event SelectionEventHandler ObjectAdded;
		public event SelectionEventHandler ObjectRemoved;

		/// <summary>The selected object when exactly one is selected.</summary>
		public object SingleSelectedObject { get { return _list.Count == 1 ? _list[0] : null; } }

		public void Add(object obj)
		{
			_list.Add(obj);
			ObjectAdded?.Invoke(this, new SelectionEventArgs(obj));
		}

		public void Clear()
		{
			foreach (var obj in _list.ToList())
			{
				_list.Remove(obj);
				ObjectRemoved?.Invoke(this, new SelectionEventArgs(obj));
			}
		}

		public IEnumerator<object> GetEnumerator() { return _list.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return _list.GetEnumerator(); }
	}

	public static class Selection
	{
		public static readonly SelectionCollection SelectedObjects = new SelectionCollection();
	}
}

namespace DRAVEVIO.Robotics.RobotStudio.Undo
{
	using System.Collections.Generic;

	/// <summary>Named undo steps: the command pipeline opens one per command.</summary>
	public class UndoContext
	{
		readonly List<string> _undo = new List<string>();
		readonly List<string> _redo = new List<string>();
		int _depth;
		int _queueSize = 10;

		public bool IsInUndoStep { get { return _depth > 0; } }
		public string CurrentUndoStepName { get; private set; }
		public bool CanUndo { get { return _undo.Count > 0 && !IsInUndoStep; } }
		public bool CanRedo { get { return _redo.Count > 0 && !IsInUndoStep; } }
		public int NumUndoSteps { get { return _undo.Count; } }
		public int NumRedoSteps { get { return _redo.Count; } }

		public int QueueSize
		{
			get { return _queueSize; }
			set { _queueSize = value; Trim(); }
		}

		/// <summary>Opens a step; a step opened inside another belongs to the outer one.</summary>
		public void BeginUndoStep(string name)
		{
			if (_depth++ == 0)
			{
				CurrentUndoStepName = name;
				global::RobotStudio.API.Core.UndoManager.OnDeltaStateOpened(name);
			}
		}

		public void EndUndoStep()
		{
			if (_depth == 0 || --_depth > 0)
				return;
			_undo.Insert(0, CurrentUndoStepName);
			_redo.Clear();
			Trim();
			Close();
		}

		/// <summary>Drops the open step; ShowMessage tells the user in the output window.</summary>
		public void CancelUndoStep(CancelUndoStepType type)
		{
			if (_depth == 0)
				return;
			if (type == CancelUndoStepType.ShowMessage)
				Logger.AddMessage(new LogMessage("Cancelled undo step '" + CurrentUndoStepName + "'", LogMessageSeverity.Warning));
			_depth = 0;
			Close();
		}

		void Close()
		{
			CurrentUndoStepName = null;
			global::RobotStudio.API.Core.UndoManager.OnDeltaStateClosed();
		}

		/// <summary>Most recent first.</summary>
		public string[] GetUndoNames() { return _undo.ToArray(); }
		public string[] GetRedoNames() { return _redo.ToArray(); }

		public void Undo() { Move(_undo, _redo); }
		public void Redo() { Move(_redo, _undo); }

		static void Move(List<string> from, List<string> to)
		{
			if (from.Count == 0)
				return;
			to.Insert(0, from[0]);
			from.RemoveAt(0);
		}

		void Trim()
		{
			if (_undo.Count > _queueSize)
				_undo.RemoveRange(_queueSize, _undo.Count - _queueSize);
		}
	}
}

namespace RobotStudio.API.Core
{
	using DRAVEVIO.Robotics.RobotStudio;

	public enum UndoManagerState { Idle, DeltaCreate }

	/// <summary>The undo machinery below the undo context: an open step is a delta state being created.</summary>
	public static class UndoManager
	{
		public static UndoManagerState State { get; private set; }
		public static int DeltaStateNum { get; private set; }
		public static string CurrentDeltaStateDescription { get; private set; }

		internal static void OnDeltaStateOpened(string description)
		{
			State = UndoManagerState.DeltaCreate;
			DeltaStateNum++;
			CurrentDeltaStateDescription = description;
		}

		internal static void OnDeltaStateClosed()
		{
			State = UndoManagerState.Idle;
			CurrentDeltaStateDescription = null;
		}
	}

	/// <summary>Change notifications held back while an undo step is open.</summary>
	public static class ChangeNotificationManager
	{
		static readonly Queue<Action> _pending = new Queue<Action>();

		internal static void Post(Action notification) { _pending.Enqueue(notification); }

		public static void SendPendingChangeNotifications()
		{
			while (_pending.Count > 0)
				_pending.Dequeue()();
		}
	}
}

namespace RobotStudio.API.Core
{
	using System.ComponentModel;
	using DRAVEVIO.Robotics.RobotStudio;

	/// <summary>The host API's start and end.</summary>
	public static class RobotStudioAPI
	{
		/// <summary>Where calls from other threads are marshalled to (the main form).</summary>
		public static ISynchronizeInvoke SynchronizeInvoke { get; set; }

		public static void Initialize() { }

		/// <summary>Ends the API; not allowed while an undo step is open.</summary>
		public static void Shutdown()
		{
			if (Project.UndoContext.IsInUndoStep)
				throw new System.InvalidOperationException("Shutdown while in Undo step: " + Project.UndoContext.CurrentUndoStepName);
		}
	}
}
