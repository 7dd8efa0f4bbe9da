/*
 * Starts the program with command-line arguments and checks what it opens. A module file passed as
 * an argument ends up as the active text editor window. A station file and a default-PowerPac
 * switch are taken only once the feature level is raised to Developer, and a missing file brings
 * up no problem box. Each test writes its files into a fresh data directory and starts a run with
 * a setup method and an idle method, both named by nameof, then reads back the values those
 * methods recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;
using ValleTia.OnlineManagement;
using Xunit;

namespace RobotStudio.Tests
{
	public class CommandLineTests : ProgramScript
	{
		static bool RecordOpenedFile(int idle)
		{
			// If the active window is not a file text editor, null is recorded, and the assertion
			// then compares the module path with null.
			Record("opened", (Window.ActiveWindow as FileTextEditorWindow)?.FilePath);
			return true;
		}

		[Fact]
		public void AModuleGivenAsArgumentOpensInTheControllerUserInterface()
		{
			string data = ProgramRun.NewDataDirectory();
			string module = Path.Combine(data, "Hello.mod");
			File.WriteAllText(module, "MODULE Hello\r\nENDMODULE\r\n");

			// The module path follows the two method names as the program's argument, so the
			// program opens it at start-up before the idle method looks at the window.
			var run = ProgramRun.Run(data, typeof(CommandLineTests), nameof(StoreLicenceStatus), nameof(RecordOpenedFile), module);

			Assert.Equal(module, run.GetData("opened"));
		}

		/// <summary>A missing module first, then a station and a default PowerPac: all in the data folder.</summary>
		static string[] Arguments(string data)
		{
			return new[] { Path.Combine(data, "Missing.mod"), Path.Combine(data, "Cell.rsstn"), "/defaultpowerpac:\"Pac\"" };
		}

		static bool OpenAtBasicThenAtDeveloper(int idle)
		{
			if (idle == 0)
			{
				// The box is found by its exact caption among all open forms; the test expects
				// none, because a missing file is passed over.
				var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Problem using the command line argument!");
				Record("box", box != null);
				box?.Close();
				Record("basicStation", Project.ActiveProject?.Name);
				Record("basicPowerPac", Options.GetValue("RobotStudio", "PowerPac.Default"));
				AppConfiguration.FeatureLevel = FeatureLevel.Developer;
				// The same arguments are handled again after raising the level, this time against
				// the local app data folder; returning false asks for a further idle call, where
				// the Developer-level results are recorded.
				CommandHandlers.HandleCommandLine(Arguments(AppConfiguration.LocalAppDataDirectory));
				return false;
			}
			Record("developerStation", Project.ActiveProject?.Name);
			Record("developerPowerPac", Options.GetValue("RobotStudio", "PowerPac.Default"));
			return true;
		}

		[Fact]
		public void StationsAndSwitchesAreTakenOnlyAtTheDeveloperLevelAndAMissingFileIsSkipped()
		{
			string data = ProgramRun.NewDataDirectory();
			File.WriteAllText(Path.Combine(data, "Cell.rsstn"), "<Station name=\"Cell\" />");

			var run = ProgramRun.Run(data, typeof(CommandLineTests), nameof(StoreLicenceStatus), nameof(OpenAtBasicThenAtDeveloper), Arguments(data));

			Assert.False((bool)run.GetData("box"));
			Assert.Null(run.GetData("basicStation"));
			Assert.Null(run.GetData("basicPowerPac"));
			Assert.Equal("Cell", run.GetData("developerStation"));
			Assert.Equal("Pac", run.GetData("developerPowerPac"));
		}
	}
}
