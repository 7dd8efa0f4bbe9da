using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RobotStudio.Tests
{
	/// <summary>
	/// Starts the program as a user does, Program.Main in an application domain of its own (its
	/// state is static), with its data in a given folder. A script runs on the program's idle
	/// events: it closes the activation wizard when one opens; once the main window shows, it calls
	/// the test's step method (static bool Step(int idleCount)) on each idle until that returns
	/// true, then closes the main window. Results go back as the domain's data.
	/// </summary>
	public static class ProgramRun
	{
		static string BinDirectory { get { return Path.GetDirectoryName(new Uri(typeof(ProgramRun).Assembly.CodeBase).LocalPath); } }

		public static string NewDataDirectory()
		{
			var dir = Path.Combine(Path.GetTempPath(), "studio-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>A configuration file for the next run only, in place of the program's own.</summary>
		public static string NextConfigurationFile;

		/// <summary>Runs the program; before (static void) and steps (static bool (int)) are methods of the script.</summary>
		public static AppDomain Run(string dataDir, Type script, string before = null, string steps = null, params string[] args)
		{
			Environment.SetEnvironmentVariable("STUDIO_DATA_DIR", dataDir);
			var domain = AppDomain.CreateDomain("Program", null, new AppDomainSetup
			{
				ApplicationBase = BinDirectory,
				ConfigurationFile = NextConfigurationFile ?? Path.Combine(BinDirectory, "RobotStudio.exe.config"),
				ShadowCopyFiles = "false",
			});
			NextConfigurationFile = null;
			domain.SetData("script", script.AssemblyQualifiedName);
			domain.SetData("before", before);
			domain.SetData("steps", steps);
			Exception error = null;
			var thread = new Thread(() =>
			{
				try
				{
					domain.DoCallBack(Install);
					domain.ExecuteAssembly(Path.Combine(BinDirectory, "RobotStudio.exe"), args);
				}
				catch (Exception ex)
				{
					error = ex;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "the program did not end");
			Assert.Null(error);
			Assert.Null(domain.GetData("error"));
			return domain;
		}

		static void Install()
		{
			Invoke("before");
			Application.Idle += OnIdle;
		}

		static object Invoke(string key, params object[] args)
		{
			var name = (string)AppDomain.CurrentDomain.GetData(key);
			if (name == null)
				return true;
			return Type.GetType((string)AppDomain.CurrentDomain.GetData("script")).GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy).Invoke(null, args);
		}

		static bool _done;
		static int _idleCount;

		static void OnIdle(object sender, EventArgs e)
		{
			var forms = Application.OpenForms.Cast<Form>().ToList();
			var wizard = forms.FirstOrDefault(f => f.GetType().Name == "ActivationWizard");
			// A script that drives the wizard itself sets "keepWizard" in its before method.
			if (AppDomain.CurrentDomain.GetData("keepWizard") != null)
				wizard = null;
			if (wizard != null)
			{
				AppDomain.CurrentDomain.SetData("wizard", true);
				wizard.Close();
				return;
			}
			var main = forms.FirstOrDefault(f => f.GetType().Name == "ShellForm");
			if (_done || main == null || !main.Visible)
				return;
			AppDomain.CurrentDomain.SetData("tray", ProgramField("m_notifyIcon") != null);
			try
			{
				_done = (bool)Invoke("steps", _idleCount++);
			}
			catch (Exception ex)
			{
				AppDomain.CurrentDomain.SetData("error", ex.ToString());
				_done = true;
			}
			if (_done)
				main.Close();
		}

		/// <summary>A static field of the program's Program class.</summary>
		public static object ProgramField(string name)
		{
			var program = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "RobotStudio").GetType("RobotStudio.Program");
			return program.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		}
	}

	/// <summary>The base of the test scripts: what their step methods share.</summary>
	public abstract class ProgramScript
	{
		/// <summary>Hands a result back to the test (the domain's data); true, so that steps can chain it.</summary>
		protected static bool Record(string name, object value)
		{
			AppDomain.CurrentDomain.SetData(name, value);
			return true;
		}

		/// <summary>A before method: a licence status stored as by an earlier start, so the wizard does not open.</summary>
		protected static void StoreLicenceStatus()
		{
			DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", "Global.LastLicenseStatus", 0);
		}

		/// <summary>The newest open form of a type (by its type's name); null when none is open.</summary>
		protected static Form OpenForm(string typeName)
		{
			return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == typeName);
		}

		/// <summary>The controls below a control, at any depth, of a type.</summary>
		protected static IEnumerable<T> All<T>(Control root) where T : Control
		{
			return root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All<Control>(c))).OfType<T>();
		}
	}
}
