using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using Xunit;

namespace RobotStudio.Tests
{
	/// <summary>
	/// The clean-up of local virtual controllers at start: a system folder in the data folder and a
	/// process named RobVC, a copy of sleep that the test starts and ends.
	/// </summary>
	public class VirtualControllerTests : ProgramScript
	{
		static void StoreLicenceStatusAndWarningOff()
		{
			StoreLicenceStatus();
			Options.SetValue("RobotStudio", "Controller.VCWarning", false);
		}

		/// <summary>Records whether the question is up at the first idle, and answers Yes.</summary>
		static bool AnswerYes(int idle)
		{
			if (idle > 0)
				return true;
			var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
			AppDomain.CurrentDomain.SetData("asked", box != null);
			box?.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Yes").PerformClick();
			return false;
		}

		/// <summary>Runs a test with a system folder in a new data folder and a process named RobVC.</summary>
		static void WithVirtualController(Action<string, Process> test)
		{
			string data = ProgramRun.NewDataDirectory();
			Directory.CreateDirectory(Path.Combine(data, "Systems", "System1"));
			string exe = Path.Combine(data, "RobVC");
			File.Copy("/bin/sleep", exe);
			var vc = Process.Start(exe, "60");
			try
			{
				test(data, vc);
			}
			finally
			{
				if (!vc.HasExited)
					vc.Kill();
			}
		}

		static bool Stopped(string data) { return File.Exists(Path.Combine(data, "Systems", "System1", "Stopped")); }

		[Fact]
		public void ARunningVirtualControllerBringsTheQuestionAndYesStopsIt()
		{
			WithVirtualController((data, vc) =>
			{
				var run = ProgramRun.Run(data, typeof(VirtualControllerTests), nameof(StoreLicenceStatus), nameof(AnswerYes));

				Assert.True((bool)run.GetData("asked"));
				Assert.True(vc.WaitForExit(10000));
				Assert.True(Stopped(data));
			});
		}

		[Fact]
		public void WithTheWarningOffNothingIsDoneUnlessTheConfigurationShutsThemDown()
		{
			WithVirtualController((data, vc) =>
			{
				var off = ProgramRun.Run(data, typeof(VirtualControllerTests), nameof(StoreLicenceStatusAndWarningOff), nameof(AnswerYes));
				Assert.False((bool)off.GetData("asked"));
				Assert.False(vc.WaitForExit(2000));
				Assert.False(Stopped(data));

				string config = Path.Combine(data, "RobotStudio.exe.config");
				File.WriteAllText(config, File.ReadAllText(Path.Combine(Path.GetDirectoryName(new Uri(typeof(ProgramRun).Assembly.CodeBase).LocalPath), "RobotStudio.exe.config"))
					.Replace("\"ShutDownVCsOnRobotStudioStartup\" value=\"false\"", "\"ShutDownVCsOnRobotStudioStartup\" value=\"true\""));
				ProgramRun.NextConfigurationFile = config;
				var shutDown = ProgramRun.Run(data, typeof(VirtualControllerTests), nameof(StoreLicenceStatusAndWarningOff), nameof(AnswerYes));
				Assert.False((bool)shutDown.GetData("asked"));
				Assert.True(vc.WaitForExit(10000));
				Assert.True(Stopped(data));
			});
		}
	}
}
