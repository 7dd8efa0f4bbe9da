/*
 * Exercises the program's option pages: the Options dialog driven through its controls, and the
 * Units, Advanced, AutoSave, Licensing and General Appearance pages created directly and applied.
 * Several tests run the program two or three times on one data directory, changing values in the
 * first run and reading them back in a later run, so what is checked is what the options store
 * keeps across starts. A later run's setup is either null, to start from what was stored, or a
 * method that writes values before the start. RecordShell records the theme, window zoom and
 * length unit under a prefix, so the first and later runs stay apart in the recorded data.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;
using Xunit;

namespace RobotStudio.Tests
{
	public class OptionsTests : ProgramScript
	{
		/// <summary>
		/// Single makes a missing or repeated control name fail the test at once instead of acting
		/// on the wrong control.
		/// </summary>
		static T Find<T>(Control parent, string name) where T : Control { return (T)parent.Controls.Find(name, true).Single(); }

		static void RecordShell(string run)
		{
			Record(run + "theme", UIEnvironment.VisualStyle.Theme.ToString());
			Record(run + "zoom", UIEnvironment.DefaultWindowZoom);
			// The unit is recorded as its key and its display decimals, for example Unit.meter 4
			// after the dialog change.
			Record(run + "unit", Quantity.Length.ActiveMeasuringUnit.Key + " " + Quantity.Length.ActiveMeasuringUnit.DisplayDecimals);
		}

		/// <summary>
		/// Clicks Options; while the dialog is open, changes the Appearance and Default Units pages
		/// and presses OK; answers No when the program asks to restart.
		/// </summary>
		static bool ChangeOptionsInTheDialog(int idle)
		{
			var dialog = Application.OpenForms.OfType<OptionsDialog>().FirstOrDefault();
			// Both forms are looked up on every idle call; the restart question is found as any
			// modal form other than the options dialog.
			var question = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && !(f is OptionsDialog));
			if (idle == 0)
			{
				// The handler is attached before the dialog opens, so a theme change made when OK
				// is pressed gets recorded.
				UIEnvironment.VisualStyle.ThemeChanged += (s, e) => Record("themeChanged", true);
				// The dialog's changes and the restart answer are made by later idle calls while
				// it is open; the test expects RecordShell, which runs after this call returns, to
				// see the applied theme, zoom and unit.
				UIEnvironment.RunCommand(CommandBarButton.FromID("Options"));
				RecordShell("");
				return true;
			}
			if (dialog != null && dialog.Visible)
			{
				Record("firstPage", dialog.SelectedPage.Id);
				// Theme.Black, cast to int, selects the combo entry by position, so the list is
				// expected to follow the enum's order.
				Find<ComboBox>(dialog, "comboTheme").SelectedIndex = (int)Theme.Black;
				// A zoom of 150 is expected back as 1.5 in DefaultWindowZoom.
				Find<NumericUpDown>(dialog, "tbZoom").Value = 150;
				Find<ComboBox>(dialog, "comboBoxAppLanguage").SelectedItem = "Deutsch";
				var tree = dialog.Controls.OfType<TreeView>().Single();
				// Selecting the child node whose Tag is the UnitsPage brings that page's table
				// into the dialog.
				tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Tag is UnitsPage);
				// Row 2 of the units table is the length row; column 1 holds the unit and column 2
				// the display decimals, which gives Unit.meter 4.
				var units = Find<TableLayoutPanel>(dialog, "tableLayoutPanelUnits");
				((ComboBox)units.GetControlFromPosition(1, 2)).SelectedItem = Quantity.Length.MeasuringUnits["Unit.meter"];
				((NumericUpDown)units.GetControlFromPosition(2, 2)).Value = 4;
				// Pressing OK applies the pages; with a new language chosen, the restart question
				// follows and is answered by the next branch.
				dialog.AcceptButton.PerformClick();
			}
			else if (question != null)
			{
				Record("restartAsked", true);
				// Answering No skips the restart; the chosen language is still expected at the
				// next start, where the second run reads de-DE.
				question.DialogResult = DialogResult.No;
			}
			// Every later call returns false, so the run goes on until the idle-0 call ends it
			// once its RunCommand has returned.
			return false;
		}

		/// <summary>A language chosen on the Appearance page that Mono has no culture for.</summary>
		static void StoreSpanish()
		{
			// The third run only checks that some UI culture results from this stored language.
			Options.Language = "es-ES_tradnl";
		}

		static bool RecordRestart(int idle)
		{
			RecordShell("restart");
			Record("culture", CultureInfo.CurrentUICulture.Name);
			return true;
		}

		[Fact]
		public void OptionsDialogChangesTheShellAndItsValuesAreAppliedAgainAtTheNextStart()
		{
			string data = ProgramRun.NewDataDirectory();

			var first = ProgramRun.Run(data, typeof(OptionsTests), nameof(StoreLicenceStatus), nameof(ChangeOptionsInTheDialog));
			Assert.Equal("GeneralAppearance", first.GetData("firstPage"));
			Assert.True((bool?)first.GetData("themeChanged"));
			Assert.Equal("Black", first.GetData("theme"));
			Assert.Equal(1.5, first.GetData("zoom"));
			Assert.Equal("Unit.meter 4", first.GetData("unit"));
			Assert.True((bool?)first.GetData("restartAsked"));

			// With a null setup the second run starts with only what the first run stored.
			var second = ProgramRun.Run(data, typeof(OptionsTests), null, nameof(RecordRestart));
			Assert.Equal("Black", second.GetData("restarttheme"));
			Assert.Equal(1.5, second.GetData("restartzoom"));
			Assert.Equal("Unit.meter 4", second.GetData("restartunit"));
			Assert.Equal("de-DE", second.GetData("culture"));

			var third = ProgramRun.Run(data, typeof(OptionsTests), nameof(StoreSpanish), nameof(RecordRestart));
			Assert.NotNull(third.GetData("culture"));
		}

		static bool ChangeUnits(int idle)
		{
			// The page is built on its own, outside the dialog, and Apply acts on the active
			// quantity units.
			var page = new UnitsPage();
			var units = Find<TableLayoutPanel>(page, "tableLayoutPanelUnits");
			var length = (ComboBox)units.GetControlFromPosition(1, 2);
			// Column 3 of the length row holds the edit decimals, so Apply gives Unit.inch 5;
			// SetDefault then puts the combo back on the default, Unit.millimeter.
			length.SelectedItem = Quantity.Length.MeasuringUnits["Unit.inch"];
			((NumericUpDown)units.GetControlFromPosition(3, 2)).Value = 5;
			// Modified is recorded before Apply, while the edits are still pending on the page.
			Record("modified", page.Modified);
			page.Apply();
			Record("unit", Quantity.Length.ActiveMeasuringUnit.Key + " " + Quantity.Length.ActiveMeasuringUnit.EditDecimals);
			page.SetDefault();
			Record("default", ((MeasuringUnit)length.SelectedItem).Key);
			return true;
		}

		[Fact]
		public void UnitsPageAppliesTheUnitAndDecimalsOfAQuantityAndShowsItsDefaults()
		{
			var run = ProgramRun.Run(ProgramRun.NewDataDirectory(), typeof(OptionsTests), nameof(StoreLicenceStatus), nameof(ChangeUnits));

			Assert.True((bool)run.GetData("modified"));
			Assert.Equal("Unit.inch 5", run.GetData("unit"));
			Assert.Equal("Unit.millimeter", run.GetData("default"));
		}

		static bool ChangeAdvanced(int idle)
		{
			AppConfiguration.FeatureLevel = FeatureLevel.Internal;
			var page = new AdvancedPage();
			Find<NumericUpDown>(page, "numericUpDownUndo").Value = 3;
			Find<CheckBox>(page, "checkVCWarning").Checked = false;
			page.Apply();
			// The undo queue size is read from the active project's undo context right after
			// Apply, and again in the second run to show it was stored.
			Record("queue", Project.UndoContext.QueueSize);
			return true;
		}

		static bool RecordAdvanced(int idle)
		{
			Record("queue", Project.UndoContext.QueueSize);
			// A fresh page reads the stored check box state, expected false from the first run.
			Record("warning", Find<CheckBox>(new AdvancedPage(), "checkVCWarning").Checked);
			return true;
		}

		[Fact]
		public void AdvancedPageSetsTheUndoQueueSizeAndKeepsItsValuesForTheNextStart()
		{
			string data = ProgramRun.NewDataDirectory();

			var first = ProgramRun.Run(data, typeof(OptionsTests), nameof(StoreLicenceStatus), nameof(ChangeAdvanced));
			Assert.Equal(3, first.GetData("queue"));

			var second = ProgramRun.Run(data, typeof(OptionsTests), null, nameof(RecordAdvanced));
			Assert.Equal(3, second.GetData("queue"));
			Assert.False((bool)second.GetData("warning"));
		}

		static bool ChangeAutoSave(int idle)
		{
			AppConfiguration.FeatureLevel = FeatureLevel.Advanced;
			var page = new AutoSavePage();
			// Reset fills the page from the stored options; RestartRequired is recorded right
			// after, before any edit, and is expected false.
			page.Reset();
			Record("restartBefore", Options.RestartRequired);
			Find<CheckBox>(page, "checkBoxAutoSaveRapid").Checked = false;
			Find<NumericUpDown>(page, "numericUpDownInterval").Value = 30;
			Find<NumericUpDown>(page, "numericUpDownNumberOfStationBackups").Value = 5;
			page.Apply();
			Record("restart", Options.RestartRequired);
			return true;
		}

		static bool RecordAutoSave(int idle)
		{
			var page = new AutoSavePage();
			page.Reset();
			// The values are joined as check state, interval and backup count, giving False 30 5
			// after the first run.
			Record("values", Find<CheckBox>(page, "checkBoxAutoSaveRapid").Checked + " " + Find<NumericUpDown>(page, "numericUpDownInterval").Value
				+ " " + Find<NumericUpDown>(page, "numericUpDownNumberOfStationBackups").Value);
			return true;
		}

		[Fact]
		public void AutoSavePageWritesTheBackupOptionsAndAsksARestartForTheProgramEditor()
		{
			string data = ProgramRun.NewDataDirectory();

			var first = ProgramRun.Run(data, typeof(OptionsTests), nameof(StoreLicenceStatus), nameof(ChangeAutoSave));
			Assert.False((bool)first.GetData("restartBefore"));
			Assert.True((bool)first.GetData("restart"));

			var second = ProgramRun.Run(data, typeof(OptionsTests), null, nameof(RecordAutoSave));
			Assert.Equal("False 30 5", second.GetData("values"));
		}

		static bool ChangeLicensing(int idle)
		{
			AppConfiguration.FeatureLevel = FeatureLevel.StudioFull;
			var page = new LicensingPage();
			page.Reset();
			Find<RadioButton>(page, "radioButtonNo").Checked = true;
			Find<CheckBox>(page, "checkDisableLicensing").Checked = true;
			page.Apply();
			Record("restart", Options.RestartRequired);
			// Apply is expected to have written the privacy file into the Help folder under the
			// data directory.
			Record("privacy", File.Exists(Path.Combine(AppConfiguration.DataDirectory, "Help\\Privacy.rtf")));
			return true;
		}

		static bool RecordLicensing(int idle)
		{
			var page = new LicensingPage();
			page.Reset();
			// Licensing was disabled in the first run, so the second run is expected to start at
			// the Basic level.
			Record("level", AppConfiguration.FeatureLevel.ToString());
			// Joined as the Yes option, the disable check and groupBox2's Enabled state, which
			// gives False True False after the first run chose No and disabled licensing.
			Record("values", Find<RadioButton>(page, "radioButtonYes").Checked + " " + Find<CheckBox>(page, "checkDisableLicensing").Checked
				+ " " + Find<GroupBox>(page, "groupBox2").Enabled);
			return true;
		}

		[Fact]
		public void LicensingPageKeepsTheUsageChoiceAndDisabledLicensingStartsAtTheBasicLevel()
		{
			string data = ProgramRun.NewDataDirectory();

			var first = ProgramRun.Run(data, typeof(OptionsTests), nameof(StoreLicenceStatus), nameof(ChangeLicensing));
			Assert.True((bool)first.GetData("restart"));
			Assert.True((bool)first.GetData("privacy"));

			var second = ProgramRun.Run(data, typeof(OptionsTests), null, nameof(RecordLicensing));
			Assert.Equal("Basic", second.GetData("level"));
			Assert.Equal("False True False", second.GetData("values"));
		}

		static void StoreThemeAndHiddenDialogs()
		{
			// Stores a theme, two hidden-dialog flags and a driver-check value, and writes a user
			// list file into the local app data folder, all before the program starts.
			StoreLicenceStatus();
			Options.SetValue("RobotStudio", "Appearance.ColorTheme", "Silver");
			Options.SetValue("RobotStudio", "HiddenDialogSave", true);
			Options.SetValue("RobotStudio", "NextDriverCheck", "2030-01-01");
			Options.SetValue("RobotStudio", "Hidden", true);
			File.WriteAllText(Path.Combine(AppConfiguration.LocalAppDataDirectory, "uasusers.xml"),
				"<Users><UASUsers><UASUser><UserName>Operator</UserName></UASUser><UASUser><UserName>Service</UserName></UASUser></UASUsers></Users>");
		}

		static bool ApplyAppearance(int idle)
		{
			Record("theme", UIEnvironment.VisualStyle.Theme.ToString());
			// The users are expected to have moved from the XML file into the MRU list, with the
			// file gone: Operator,Service False.
			Record("users", string.Join(",", AppConfiguration.GetMRUList("UASUsers")) + " " + File.Exists(Path.Combine(AppConfiguration.LocalAppDataDirectory, "uasusers.xml")));
			var page = new GeneralAppearancePage();
			// Inverting the check box marks the page modified whatever its starting state.
			Find<CheckBox>(page, "checkBoxDocMultiLine").Checked ^= true;
			Record("groupModified", page.Modified);
			var language = Find<ComboBox>(page, "comboBoxAppLanguage");
			// Applying English, expected to be the current language, asks no restart; choosing
			// Français and applying again does, and stores fr-FR.
			language.SelectedItem = "English";
			page.Apply();
			Record("sameLanguageRestart", Options.RestartRequired);
			language.SelectedItem = "Français";
			// With restore dialogs checked, the test expects only the plain Hidden key to remain
			// among the Hidden keys and NextDriverCheck.
			Find<CheckBox>(page, "checkBoxRestoreDialogs").Checked = true;
			page.Apply();
			Record("restart", Options.RestartRequired);
			Record("language", Options.Language);
			Record("keys", string.Join(",", Options.GetKeys("RobotStudio").Where(k => k.StartsWith("Hidden") || k == "NextDriverCheck")));
			return true;
		}

		[Fact]
		public void StoredValuesOutliveTheDefaultsTheUserListMovesAndAppearanceRestartsOnlyForANewLanguage()
		{
			var run = ProgramRun.Run(ProgramRun.NewDataDirectory(), typeof(OptionsTests), nameof(StoreThemeAndHiddenDialogs), nameof(ApplyAppearance));

			Assert.Equal("Silver", run.GetData("theme"));
			Assert.Equal("Operator,Service False", run.GetData("users"));
			Assert.True((bool)run.GetData("groupModified"));
			Assert.False((bool)run.GetData("sameLanguageRestart"));
			Assert.True((bool)run.GetData("restart"));
			Assert.Equal("fr-FR", run.GetData("language"));
			Assert.Equal("Hidden", run.GetData("keys"));
		}
	}
}
