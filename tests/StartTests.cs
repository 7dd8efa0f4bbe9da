/*
 * Tests of the program's start, each run through ProgramRun with this class as the script. A test
 * passes the name of a before method and of a step method; the step runs in the program's own
 * domain on idle events and hands values back with Record, which the test then reads from the
 * returned domain's data. Tests that start twice reuse one data folder, so the second run sees
 * what the first left there.
 */
using System;
using System.IO;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using RobotStudio.API.Core;
using ValleTia.OnlineManagement;
using Xunit;

namespace RobotStudio.Tests
{
	public class StartTests : ProgramScript
	{
		static bool HideElementBrowser(int idle)
		{
			UIEnvironment.Windows["ElementBrowser"].Visible = false;
			return true;
		}

		static bool RecordElementBrowser(int idle)
		{
			Record("elementBrowser", UIEnvironment.Windows["ElementBrowser"].Visible);
			return true;
		}

		[Fact]
		public void MainShowsTheWindowAndKeepsItsLayoutForTheNextStart()
		{
			string data = ProgramRun.NewDataDirectory();

			// The step returns true at once, so the program closes after one idle with the browser
			// hidden.
			var first = ProgramRun.Run(data, typeof(StartTests), nameof(StoreLicenceStatus), nameof(HideElementBrowser));
			Assert.Null(first.GetData("wizard"));
			Assert.Single(Directory.GetFiles(data, "Layout.xml", SearchOption.AllDirectories));

			// This run uses the same data folder, so the browser can only be hidden because of the
			// layout the first run wrote.
			var second = ProgramRun.Run(data, typeof(StartTests), null, nameof(RecordElementBrowser));
			Assert.False((bool)second.GetData("elementBrowser"));
		}

		[Fact]
		public void UnlicensedFirstStartOpensTheWizardAndLaterStartsTheTrayReminder()
		{
			string data = ProgramRun.NewDataDirectory();

			// No before method stores a licence status, so the wizard opens and ProgramRun closes
			// it; the tray flag is read once the main window shows.
			var first = ProgramRun.Run(data, typeof(StartTests));
			Assert.True((bool?)first.GetData("wizard"));
			Assert.False((bool)first.GetData("tray"));

			var second = ProgramRun.Run(data, typeof(StartTests));
			Assert.Null(second.GetData("wizard"));
			Assert.True((bool)second.GetData("tray"));
		}

		static bool SwitchTabs(int idle)
		{
			Record("onlineAtStart", OnlineManager.Initialized);
			UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["Controller"];
			Record("onlineOnController", OnlineManager.Initialized);
			Record("uasReset", CommandBarButton.FromID("ControllerUASReset").IsEnabled);
			UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["AddIns"];
			Record("addIns", UIEnvironment.ActiveRibbonTab.Id);
			return true;
		}

		[Fact]
		public void TheControllerTabStartsTheOnlineManagerAndTheAddInsTabStillOpens()
		{
			var run = ProgramRun.Run(ProgramRun.NewDataDirectory(), typeof(StartTests), nameof(StoreLicenceStatus), nameof(SwitchTabs));

			Assert.False((bool)run.GetData("onlineAtStart"));
			Assert.True((bool)run.GetData("onlineOnController"));
			Assert.True((bool)run.GetData("uasReset"));
			Assert.Equal("AddIns", run.GetData("addIns"));
		}

		static bool SelectAndNotify(int idle)
		{
			// Idle 0 opens an undo step and posts a notification; idle 1 checks that it has not
			// arrived yet, ends the step and adds an int, so idle 2 sees a mixed selection.
			switch (idle)
			{
				case 0:
					Selection.SelectedObjects.Add("a");
					Selection.SelectedObjects.Add("b");
					Project.UndoContext.BeginUndoStep("step");
					ChangeNotificationManager.Post(() => Record("notified", true));
					return false;
				case 1:
					Record("sameTypes", UIEnvironment.RibbonSelectionType);
					Record("notifiedInStep", AppDomain.CurrentDomain.GetData("notified") != null);
					Project.UndoContext.EndUndoStep();
					Selection.SelectedObjects.Add(1);
					return false;
				default:
					Record("mixedTypes", UIEnvironment.RibbonSelectionType);
					return true;
			}
		}

		[Fact]
		public void IdleSetsTheRibbonSelectionTypeAndSendsNotificationsOutsideAnUndoStep()
		{
			var run = ProgramRun.Run(ProgramRun.NewDataDirectory(), typeof(StartTests), nameof(StoreLicenceStatus), nameof(SelectAndNotify));

			Assert.Equal("String", run.GetData("sameTypes"));
			Assert.False((bool)run.GetData("notifiedInStep"));
			Assert.True((bool?)run.GetData("notified"));
			Assert.Null(run.GetData("mixedTypes"));
		}
	}
}
