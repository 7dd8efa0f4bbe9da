// Stand-in for the host's options store (DRAVEVIO.Robotics.RobotStudio.Options): a key/value store
// per section, saved as XML in the user's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ValleTia.GUISupport;

namespace DRAVEVIO.Robotics.RobotStudio
{
	public delegate void SectionChangedEventHandler(object sender, SectionChangedEventArgs e);

	public class SectionChangedEventArgs : EventArgs
	{
		public SectionChangedEventArgs(string section) { Section = section; }
		public string Section { get; private set; }
	}

	public static class Options
	{
		static readonly Dictionary<string, Dictionary<string, object>> _values = new Dictionary<string, Dictionary<string, object>>();
		static readonly Dictionary<string, Dictionary<string, object>> _defaults = new Dictionary<string, Dictionary<string, object>>();
		static bool _loaded;

		public static event SectionChangedEventHandler SectionChanged;

		public static bool RestartRequired { get; set; }

		static string FilePath { get { return Path.Combine(AppConfiguration.LocalAppDataDirectory, "Options.xml"); } }

		/// <summary>The user interface language, a culture name such as "en-US".</summary>
		public static string Language
		{
			get { return GetValue("Global", "Language") as string ?? "en-US"; }
			set { SetValue("Global", "Language", value); }
		}

		static Dictionary<string, object> Section(Dictionary<string, Dictionary<string, object>> store, string section)
		{
			Load();
			Dictionary<string, object> s;
			if (!store.TryGetValue(section, out s))
				store[section] = s = new Dictionary<string, object>();
			return s;
		}

		public static object GetValue(string section, string key)
		{
			object v;
			return Section(_values, section).TryGetValue(key, out v) ? v : null;
		}

		public static object GetDefaultValue(string section, string key)
		{
			object v;
			return Section(_defaults, section).TryGetValue(key, out v) ? v : null;
		}

		public static void SetValue(string section, string key, object value)
		{
			Section(_values, section)[key] = value;
			OnChanged(section, key);
		}

		/// <summary>Records the default, and sets the value only where none is stored.</summary>
		public static void SetDefaultValue(string section, string key, object value)
		{
			Section(_defaults, section)[key] = value;
			var values = Section(_values, section);
			if (!values.ContainsKey(key))
				values[key] = value;
		}

		public static void RemoveKey(string section, string key)
		{
			if (Section(_values, section).Remove(key))
				OnChanged(section, key);
		}

		public static string[] GetKeys(string section)
		{
			return Section(_values, section).Keys.ToArray();
		}

		static void OnChanged(string section, string key)
		{
			int dot = key.IndexOf('.');
			SectionChanged?.Invoke(null, new SectionChangedEventArgs(section + "." + (dot < 0 ? key : key.Substring(0, dot))));
		}

		public static void Save()
		{
			Load();
			var root = new XElement("Options", _values.Select(s => new XElement("Section", new XAttribute("name", s.Key),
				s.Value.Where(kv => kv.Value != null).Select(kv => new XElement("Value", new XAttribute("key", kv.Key),
					new XAttribute("type", kv.Value.GetType().FullName), ToText(kv.Value))))));
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			root.Save(FilePath);
		}

		static void Load()
		{
			if (_loaded)
				return;
			_loaded = true;
			if (!File.Exists(FilePath))
				return;
			foreach (var s in XElement.Load(FilePath).Elements("Section"))
			{
				var values = new Dictionary<string, object>();
				foreach (var v in s.Elements("Value"))
					values[(string)v.Attribute("key")] = FromText((string)v.Attribute("type"), v.Value);
				_values[(string)s.Attribute("name")] = values;
			}
		}

		static string ToText(object value)
		{
			if (value is System.Drawing.Color)
				return ((System.Drawing.Color)value).ToArgb().ToString(CultureInfo.InvariantCulture);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		static object FromText(string type, string text)
		{
			switch (type)
			{
				case "System.Int32": return int.Parse(text, CultureInfo.InvariantCulture);
				case "System.Boolean": return bool.Parse(text);
				case "System.Double": return double.Parse(text, CultureInfo.InvariantCulture);
				case "System.Drawing.Color": return System.Drawing.Color.FromArgb(int.Parse(text, CultureInfo.InvariantCulture));
				default: return text;
			}
		}
	}
}
