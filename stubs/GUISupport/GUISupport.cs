// Stand-in for the host's Windows Forms support library (ValleTia.GUISupport): task dialogs,
// file dialogs, help, theme and list helpers, and the command-link button.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio;

namespace ValleTia.GUISupport
{
	public static class ShellTaskDialog
	{
		static IWin32Window Owner { get { return ValleTia.StudioAppFramework.StudioAppFrameworkHost.MainForm; } }

		static string Caption { get { return AppConfiguration.ApplicationName; } }

		public static DialogResult ShowQuestionYesNo(string text)
		{
			return MessageBox.Show(Owner, text, Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
		}

		public static void ShowErrorMessage(string text)
		{
			MessageBox.Show(Owner, text, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void ShowInfoMessage(string text)
		{
			MessageBox.Show(Owner, text, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}

	public static class Strings
	{
		public const string Filter_AllTypes = "All supported files";
		public const string RS_UNKNOWN_ERROR_MESSAGE = "Unexpected error while running the command";
	}

	public static class WinFormsUtils
	{
		/// <summary>Scales a list's column widths from design size to the screen's resolution.</summary>
		public static void ScaleColumns(ListView listView)
		{
			foreach (ColumnHeader column in listView.Columns)
				column.Width = RobotStudio.API.Internal.DpiSupport.Adjust(column.Width);
		}
	}

	public static class Services
	{
		public static void SetDoubleBuffer(Control control, bool enabled)
		{
			typeof(Control).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(control, enabled, null);
		}
	}

	public static class ThemeManager
	{
		/// <summary>Whether the desktop draws Aero-style window frames (never on this platform).</summary>
		public static bool ThemeIsAero { get { return false; } }

		public static Font Font { get { return SystemFonts.MessageBoxFont; } }
	}

	/// <summary>The program's help: help files in the Help folder of its data, topics by help id, opened with the system's viewer.</summary>
	public static class HelpServices
	{
		static string HelpDirectory { get { return Path.Combine(AppConfiguration.DataDirectory, "Help"); } }

		public static string ApiHelpLocation { get { return Path.Combine(HelpDirectory, "API", "index.html"); } }

		/// <summary>A help id has a topic when the Help folder holds a page of that name.</summary>
		public static bool CanShowHelp(string helpId)
		{
			return !string.IsNullOrEmpty(helpId) && File.Exists(TopicPath(helpId));
		}

		/// <summary>Opens the topic of the help id, or the help's start page when it has none.</summary>
		public static void ShowHelp(string helpId)
		{
			ShowHelpFile(CanShowHelp(helpId) ? TopicPath(helpId) : Path.Combine(HelpDirectory, "index.html"));
		}

		/// <summary>Opens a help file; a relative name is looked up in the Help folder.</summary>
		public static void ShowHelpFile(string file)
		{
			if (string.IsNullOrEmpty(file))
				return;
			var path = Path.IsPathRooted(file) ? file : Path.Combine(HelpDirectory, file);
			if (!File.Exists(path))
			{
				Logger.AddMessage(new LogMessage("Help file not found: " + path, LogMessageSeverity.Warning));
				return;
			}
			try
			{
				Process.Start(path);
			}
			catch (System.ComponentModel.Win32Exception)
			{
				Logger.AddMessage(new LogMessage("No viewer for the help file " + path, LogMessageSeverity.Warning));
			}
		}

		static string TopicPath(string helpId) { return Path.Combine(HelpDirectory, helpId + ".html"); }
	}

	/// <summary>A button showing a large arrow and a text, as a command link.</summary>
	public class CommandLink : Button
	{
		public CommandLink()
		{
			FlatStyle = FlatStyle.System;
			TextAlign = ContentAlignment.MiddleLeft;
		}
	}

	public abstract class ShellFileDialog
	{
		protected readonly FileDialog Dialog;

		protected ShellFileDialog(FileDialog dialog) { Dialog = dialog; }

		public string DefaultExt { get { return Dialog.DefaultExt; } set { Dialog.DefaultExt = value; } }
		public string InitialDirectory { get { return Dialog.InitialDirectory; } set { Dialog.InitialDirectory = value; } }
		public string FileName { get { return Dialog.FileName; } }
		public string[] FileNames { get { return Dialog.FileNames; } }

		public void SetFilter(string filter) { Dialog.Filter = filter; }

		/// <summary>Offers a folder as a place to start from.</summary>
		public void AddPlaces(string folder) { Dialog.CustomPlaces.Add(folder); }

		public DialogResult ShowDialog() { return Dialog.ShowDialog(); }
		public DialogResult ShowDialog(IWin32Window owner) { return Dialog.ShowDialog(owner); }
	}

	public class ShellOpenFileDialog : ShellFileDialog
	{
		public ShellOpenFileDialog() : base(new OpenFileDialog()) { }
		public bool MultiSelect { get { return ((OpenFileDialog)Dialog).Multiselect; } set { ((OpenFileDialog)Dialog).Multiselect = value; } }
	}

	public class ShellSaveFileDialog : ShellFileDialog
	{
		public ShellSaveFileDialog() : base(new SaveFileDialog()) { }
	}
}

namespace ValleTia.GUISupport
{
	/// <summary>Prints a list view's rows as a grid of its columns, page by page.</summary>
	public class GridPrintDocument : System.Drawing.Printing.PrintDocument
	{
		readonly ListView _list;
		int _row;

		public GridPrintDocument(ListView list) { _list = list; }

		protected override void OnBeginPrint(System.Drawing.Printing.PrintEventArgs e)
		{
			base.OnBeginPrint(e);
			_row = 0;
		}

		protected override void OnPrintPage(System.Drawing.Printing.PrintPageEventArgs e)
		{
			base.OnPrintPage(e);
			var bounds = e.MarginBounds;
			var font = _list.Font;
			float lineHeight = font.GetHeight(e.Graphics) + 2;
			int total = _list.Columns.Cast<ColumnHeader>().Sum(c => c.Width);
			float y = bounds.Top;
			PrintRow(e.Graphics, font, bounds, y, _list.Columns.Cast<ColumnHeader>().Select(c => c.Text), total, true);
			y += lineHeight;
			while (_row < _list.Items.Count && y + lineHeight <= bounds.Bottom)
			{
				PrintRow(e.Graphics, font, bounds, y, _list.Items[_row].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text), total, false);
				y += lineHeight;
				_row++;
			}
			e.HasMorePages = _row < _list.Items.Count;
		}

		void PrintRow(Graphics g, Font font, Rectangle bounds, float y, System.Collections.Generic.IEnumerable<string> cells, int total, bool header)
		{
			float x = bounds.Left;
			int i = 0;
			foreach (var text in cells)
			{
				if (i >= _list.Columns.Count)
					break;
				float width = bounds.Width * _list.Columns[i++].Width / (float)Math.Max(total, 1);
				using (var f = header ? new Font(font, FontStyle.Bold) : (Font)font.Clone())
					g.DrawString(text, f, Brushes.Black, new RectangleF(x, y, width, f.GetHeight(g) + 2), new StringFormat(StringFormatFlags.NoWrap) { Trimming = StringTrimming.EllipsisCharacter });
				x += width;
			}
		}
	}

	public static class WpfUtils
	{
		/// <summary>Makes a WPF window owned by a Windows Forms window (the main window when none is given).</summary>
		public static void SetOwner(System.Windows.Window window, IWin32Window owner)
		{
			new System.Windows.Interop.WindowInteropHelper(window).Owner = (owner ?? ValleTia.StudioAppFramework.StudioAppFrameworkHost.MainForm).Handle;
		}
	}
}

namespace ValleTia.Support
{
	/// <summary>A rich text box with clickable links; a link reports "text#address" as its link text.</summary>
	public class RichTextBoxEx : RichTextBox
	{
		readonly System.Collections.Generic.List<Tuple<int, int, string>> _links = new System.Collections.Generic.List<Tuple<int, int, string>>();

		public void InsertLink(string text)
		{
			InsertLink(text, null);
		}

		public void InsertLink(string text, string address)
		{
			int start = TextLength;
			var color = SelectionColor;
			var font = SelectionFont ?? Font;
			AppendText(text);
			Select(start, text.Length);
			SelectionColor = Color.Blue;
			SelectionFont = new Font(font, FontStyle.Underline);
			// Text appended after the link keeps the style it had before.
			Select(TextLength, 0);
			SelectionColor = color;
			SelectionFont = font;
			_links.Add(Tuple.Create(start, text.Length, address == null ? text : text + "#" + address));
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			int index = GetCharIndexFromPosition(e.Location);
			var link = _links.FirstOrDefault(l => index >= l.Item1 && index < l.Item1 + l.Item2);
			if (link != null)
				OnLinkClicked(new LinkClickedEventArgs(link.Item3));
		}
	}
}

namespace ValleTia.GUISupport
{
	/// <summary>The progress of a long task, shown in the status bar.</summary>
	public static class ProgressPane
	{
		static string _caption;
		static string _override;

		static void Show(double fraction)
		{
			DRAVEVIO.Robotics.RobotStudio.Environment.UIEnvironment.StatusBar.Text = (_override ?? _caption) + (fraction >= 0 ? " " + (int)(fraction * 100) + "%" : "");
		}

		public static void SetupProgressBar(string caption, bool marquee) { _caption = caption; Show(marquee ? -1 : 0); }

		public static void OnProgress(double fraction) { Show(fraction); }

		public static void RemoveProgressBar() { _caption = null; DRAVEVIO.Robotics.RobotStudio.Environment.UIEnvironment.StatusBar.Text = ""; }

		/// <summary>Shows this caption instead of any progress bar's until reset.</summary>
		public static void OverrideProgressBar(string caption, bool marquee) { _override = caption; Show(marquee ? -1 : 0); }

		public static void ResetProgressBar() { _override = null; DRAVEVIO.Robotics.RobotStudio.Environment.UIEnvironment.StatusBar.Text = ""; }
	}
}
