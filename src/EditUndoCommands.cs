/*
 * Wires the Edit Undo and Redo buttons and their two drop-down lists to the shared UndoContext.
 * The buttons step once; the lists show numbered action names, and picking entry n undoes or
 * redoes n steps. Before each step the first name from GetUndoNames or GetRedoNames is logged,
 * then Undo or Redo runs. Register attaches handlers to existing command IDs; calling it twice
 * would attach every handler twice.
 */
using System;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using static DRAVEVIO.Robotics.RobotStudio.Project;

namespace RobotStudio
{
	/// <summary>
	/// Handles the Edit Undo and Redo commands
	/// </summary>
	internal class EditUndoCommands
	{
		/// <summary>
		/// Register commands
		/// </summary>
		internal static void Register()
		{
			CommandBarButton undo = CommandBarButton.FromID("EditUndo");
			undo.UpdateCommandUI += new UpdateCommandUIEventHandler(undo_UpdateCommandUI);
			undo.ExecuteCommand += new ExecuteCommandEventHandler(undo_ExecuteCommand);

			CommandBarButton redo = CommandBarButton.FromID("EditRedo");
			redo.UpdateCommandUI += new UpdateCommandUIEventHandler(redo_UpdateCommandUI);
			redo.ExecuteCommand += new ExecuteCommandEventHandler(redo_ExecuteCommand);

			CommandBarButtonGroup undoList = CommandBarButtonGroup.FromID("EditUndoList");
			undoList.DisplayCommandGroup += new DisplayCommandGroupEventHandler(undolist_DisplayCommandGroup);
			undoList.ExecuteCommand += new CommandGroupExecuteCommandEventHandler(undolist_ExecuteCommand);

			CommandBarButtonGroup redoList = CommandBarButtonGroup.FromID("EditRedoList");
			redoList.DisplayCommandGroup += new DisplayCommandGroupEventHandler(redolist_DisplayCommandGroup);
			redoList.ExecuteCommand += new CommandGroupExecuteCommandEventHandler(redolist_ExecuteCommand);
		}

		static void undo_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			// Queried each time the UI refreshes, so the button follows the undo stack without
			// explicit updates.
			e.Enabled = UndoContext.CanUndo;
		}

		static void redo_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			e.Enabled = UndoContext.CanRedo;
		}

		static void undo_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			// The first name is logged before Undo; if there are no names, nothing is logged but
			// Undo still runs.
			string[] actions = UndoContext.GetUndoNames();
			if (actions.Length > 0)
			{
				string msg = String.Format(MainResource.UNDO_LOG_MESSAGE, actions[0]);
				Logger.AddMessage(new LogMessage(msg));
			}
			UndoContext.Undo();
		}

		static void redo_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			string[] actions = UndoContext.GetRedoNames();
			if (actions.Length > 0)
			{
				string msg = String.Format(MainResource.REDO_LOG_MESSAGE, actions[0]);
				Logger.AddMessage(new LogMessage(msg));
			}
			UndoContext.Redo();
		}

		static void undolist_DisplayCommandGroup(object sender, DisplayCommandGroupEventArgs e)
		{
			string[] actions = UndoContext.GetUndoNames();
			for (int i = 0; i < actions.Length; i++)
			{
				// Null names get a placeholder, and "&" and "..." are stripped so menu text is
				// plain, e.g. "Move &Target..." at index 2 becomes "3: Move Target".
				string name = actions[i] != null ? actions[i] : MainResource.UNNAMED_CHANGE;
                name = name.Replace("&", "");
                name = name.Replace("...", "");
				// The tag i+1 is the step count that undolist_ExecuteCommand reads back.
				e.AddItem((i + 1) + ": " + name, i + 1);
			}
		}

		static void undolist_ExecuteCommand(object sender, CommandGroupExecuteCommandEventArgs e)
		{
			// Clamped to the steps available, e.g. picking entry 5 with 3 undo steps undoes 3.
			int steps = (int)e.Tag;
			if (steps > UndoContext.NumUndoSteps)
				steps = UndoContext.NumUndoSteps;

			for (int i = 0; i < steps; i++)
			{
				// Names are read again on each pass because every Undo changes which action comes
				// first.
				string[] actions = UndoContext.GetUndoNames();
				if (actions.Length > 0)
				{
					string msg = String.Format(MainResource.UNDO_LOG_MESSAGE, actions[0]);
					Logger.AddMessage(new LogMessage(msg));
				}
				UndoContext.Undo();
			}
		}

		static void redolist_DisplayCommandGroup(object sender, DisplayCommandGroupEventArgs e)
		{
			string[] actions = UndoContext.GetRedoNames();
			for (int i = 0; i < actions.Length; i++)
			{
                string name = actions[i] != null ? actions[i] : MainResource.UNNAMED_CHANGE;
                name = name.Replace("&", "");
                name = name.Replace("...", "");
				// Same labels and step-count tags as the undo list.
				e.AddItem((i+1) + ": " + name, i+1);
			}
		}

		static void redolist_ExecuteCommand(object sender, CommandGroupExecuteCommandEventArgs e)
		{
			// Clamped against the redo count, e.g. tag 4 with 2 redo steps redoes 2.
			int steps = (int)e.Tag;
			if (steps > UndoContext.NumRedoSteps)
				steps = UndoContext.NumRedoSteps;

			for (int i = 0; i < steps; i++)
			{
                string[] actions = UndoContext.GetRedoNames();
				if (actions.Length > 0)
				{
					string msg = String.Format(MainResource.REDO_LOG_MESSAGE, actions[0]);
					Logger.AddMessage(new LogMessage(msg));
				}
				UndoContext.Redo();
			}
		}
	}
}
