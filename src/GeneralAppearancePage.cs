/*
 * Loads the appearance and language settings from the shared "RobotStudio" options store into this
 * page's controls, tracks whether any control changed, and writes the values back. The constructor
 * runs Reset to load stored values, SetDefault loads default values, and Apply saves them. Each
 * control's change handler sets the modified flag, so Reset and Apply clear it only as their last
 * step. Language is stored as a culture id but shown by its native name, so the id-to-name map is
 * used in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;

namespace RobotStudio
{
	[DesignTimeVisible(false)]
	public partial class GeneralAppearancePage : UserControl, DRAVEVIO.Robotics.RobotStudio.Environment.IOptionsPage
	{
		/// <summary>
		/// Maps culture ids to the native names shown in the language box; the case-insensitive
		/// comparer lets a stored id such as "EN-us" still find "en-US".
		/// </summary>
		Dictionary<string, string> idToString = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

		public GeneralAppearancePage()
		{
			InitializeComponent();

			idToString.Add("en-US", "English");
			idToString.Add("de-DE", "Deutsch");
			idToString.Add("es-ES_tradnl", "Español");
			idToString.Add("fr-FR", "Français");
			idToString.Add("it-IT", "Italiano");
			idToString.Add("ja-JP", "日本語");
			idToString.Add("zh-CN", "简体中文");

			// The names are sorted with the default culture-aware comparer, so the box is ordered
			// by display name, not by id; Apply maps the chosen name back to its id.
			var list = new System.Collections.ArrayList(idToString.Values);
			list.Sort();
			comboBoxAppLanguage.Items.AddRange(list.ToArray());

			// At the StudioLite feature level the background box is hidden, but Apply still stores
			// its Checked value.
			if (ValleTia.GUISupport.AppConfiguration.FeatureLevel == ValleTia.GUISupport.FeatureLevel.StudioLite)
			{
				checkBoxPositionRGB.Visible = false;
			}

			// Runs after the map and the combo items exist, because Reset looks the language up in
			// both.
			Reset();
		}

		private bool modified;

		public bool Modified
		{
			get
			{
				return modified;
			}
		}

		/// <summary>
		/// Writes every control back to the options store; only a language change raises the
		/// restart flag.
		/// </summary>
		public void Apply()
		{
			// Update language
			var lang = idToString.FirstOrDefault(kvp => kvp.Value == comboBoxAppLanguage.SelectedItem as string);
			// With no item selected, FirstOrDefault returns a pair with a null key and the
			// language is left unchanged. A restart is requested only when the id actually
			// differs, other than in case.
			if (!string.IsNullOrEmpty(lang.Key) && !string.Equals(lang.Key, DRAVEVIO.Robotics.RobotStudio.Options.Language, StringComparison.OrdinalIgnoreCase))
			{
				DRAVEVIO.Robotics.RobotStudio.Options.Language = lang.Key;
				DRAVEVIO.Robotics.RobotStudio.Options.RestartRequired = true;
			}

			DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", "Appearance.PositionBackgroundRGB", checkBoxPositionRGB.Checked);
			// The theme is stored as the name of the Theme member whose value is the selected
			// index, so the combo items must stay in the same order as the Theme members.
			DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", "Appearance.ColorTheme", ((DRAVEVIO.Robotics.RobotStudio.Environment.Theme)this.comboTheme.SelectedIndex).ToString());
			DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", "Appearance.ShowScreenTips", checkBoxScreenTips.Checked);
			DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", "Appearance.GroupDocumentWindows", checkBoxDocMultiLine.Checked);
			DRAVEVIO.Robotics.RobotStudio.Options.SetValue("RobotStudio", "Appearance.DefaultWindowZoomPercent", (int)tbZoom.Value);

			// Restoring dialogs happens once per check: every key starting with "HiddenDialog" is
			// removed, along with "NextDriverCheck", and the box is then unchecked.
			if (checkBoxRestoreDialogs.Checked)
			{
				// Remove all hidden dialog entries.
				var keys = DRAVEVIO.Robotics.RobotStudio.Options.GetKeys("RobotStudio").Where(k => k.StartsWith("HiddenDialog"));
				foreach (var key in keys)
				{
					DRAVEVIO.Robotics.RobotStudio.Options.RemoveKey("RobotStudio", key);
				}
				DRAVEVIO.Robotics.RobotStudio.Options.RemoveKey("RobotStudio", "NextDriverCheck");
				checkBoxRestoreDialogs.Checked = false;
			}

			// Cleared last, because unchecking the restore box above fires its handler and sets
			// the flag again.
			this.modified = false;
		}

		public void Reset()
		{
			// The stored id must be one of the seven map keys, or the indexer throws
			// KeyNotFoundException.
			this.comboBoxAppLanguage.SelectedItem = idToString[DRAVEVIO.Robotics.RobotStudio.Options.Language];
			this.checkBoxPositionRGB.Checked = (bool)DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Appearance.PositionBackgroundRGB");
			// The stored name is parsed to its Theme member, and that member's integer value
			// becomes the combo index; a member with value 2 selects the third item.
			this.comboTheme.SelectedIndex = (int)Enum.Parse(typeof(DRAVEVIO.Robotics.RobotStudio.Environment.Theme), (string)DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Appearance.ColorTheme"));
			this.checkBoxScreenTips.Checked = (bool)DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Appearance.ShowScreenTips");
			this.checkBoxDocMultiLine.Checked = (bool)DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Appearance.GroupDocumentWindows");
			// The stored percentage must lie in the 25 to 400 range set on tbZoom, or the
			// NumericUpDown throws.
			this.tbZoom.Value = (int)DRAVEVIO.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Appearance.DefaultWindowZoomPercent");
			this.checkBoxRestoreDialogs.Checked = false;

			// The assignments above fire the change handlers, so the flag can only be cleared
			// after all of them.
			this.modified = false;
		}

		/// <summary>
		/// Loads default values without saving them, with English as the fixed default language;
		/// each control that actually changes fires its handler and marks the page modified.
		/// </summary>
		public void SetDefault()
		{
			this.comboBoxAppLanguage.SelectedItem = idToString["en-US"];
			this.checkBoxPositionRGB.Checked = (bool)DRAVEVIO.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio", "Appearance.PositionBackgroundRGB");
			this.comboTheme.SelectedIndex = (int)Enum.Parse(typeof(DRAVEVIO.Robotics.RobotStudio.Environment.Theme), (string)DRAVEVIO.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio", "Appearance.ColorTheme"));
			this.checkBoxScreenTips.Checked = (bool)DRAVEVIO.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio", "Appearance.ShowScreenTips");
			this.checkBoxDocMultiLine.Checked = (bool)DRAVEVIO.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio", "Appearance.GroupDocumentWindows");
			this.tbZoom.Value = (int)DRAVEVIO.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio", "Appearance.DefaultWindowZoomPercent");
		}

		public bool HasErrors()
		{
			return false;
		}

		private void comboBoxAppLanguage_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.modified = true;
		}

		private void checkBoxPositionRGB_CheckedChanged(object sender, EventArgs e)
		{
			this.modified = true;
		}

		private void comboTheme_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.modified = true;
		}

		private void checkBoxScreenTips_CheckedChanged(object sender, EventArgs e)
		{
			this.modified = true;
		}

		private void checkBoxRestoreDialogs_CheckedChanged(object sender, EventArgs e)
		{
			this.modified = true;
		}

		private void checkBoxDocMultiLine_CheckedChanged(object sender, EventArgs e)
		{
			this.modified = true;
		}

		private void tbZoom_ValueChanged(object sender, EventArgs e)
		{
			this.modified = true;
		}

		public string Id
		{
			get
			{
				return "GeneralAppearance";
			}
		}

		public string Caption
		{
			get
			{
				return MainResource.AppearancePage;
			}
		}

		public string Description
		{
			get
			{
				return MainResource.AppearancePage;
			}
		}

		public string GroupCaption
		{
			get
			{
				return MainResource.GeneralGroup;
			}
		}

		public System.Windows.Forms.Control PageControl
		{
			get
			{
				return this;
			}
		}
	}
}
