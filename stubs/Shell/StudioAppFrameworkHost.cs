// Stand-in for the host's application framework (ValleTia.StudioAppFramework): creates and runs the
// main form, keeps the command customisations (the quick-access toolbar) as plain XML, forwards F1
// help and routes framework errors to the program's loggers; plus the drawing helpers of the shell.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using DRAVEVIO.Robotics.RobotStudio.Environment;

namespace ValleTia.StudioAppFramework
{
	public static class StudioAppFrameworkHost
	{
		public class HelpEventArgs : EventArgs
		{
			public HelpEventArgs(string helpId) { HelpId = helpId; }
			public string HelpId { get; private set; }
			public bool IdExists { get; set; }
		}

		static ShellForm _mainForm;

		public static Action<Exception, bool> OnException { get; set; }
		public static Action<Exception, bool> OnExceptionOnce { get; set; }
		public static Action<string> OnLogInformation { get; set; }
		public static Action<IntPtr> OnCopyData { get; set; }

		/// <summary>Runs when F1 asks for help that no window can show.</summary>
		public static CommandBarButton HelpCommand { get; set; }

		public static event EventHandler<HelpEventArgs> CanShowHelp;
		public static event EventHandler<HelpEventArgs> ShowHelp;

		public static Form MainForm { get { return _mainForm; } }

		public static void Initialize(string applicationName, Icon icon)
		{
			_mainForm = new ShellForm(applicationName, icon);
			OnLogInformation?.Invoke("Initialized " + applicationName);
		}

		/// <summary>All commands are defined: the ribbon, toolbar and backstage are built.</summary>
		public static void InitialCommandSetupDone()
		{
			var exit = CommandBarButton.FromID("FileExit");
			if (exit != null)
				exit.Implementation = () => _mainForm.Close();
			var options = CommandBarButton.FromID("Options");
			if (options != null)
				options.Implementation = () => UIEnvironment.ApplicationMenu.LaunchOptionsPage(null);
			_mainForm.BuildRibbon();
		}

		/// <summary>The layout used when no saved one is loaded: every tool window shown, centred main form.</summary>
		public static void SetDefaultLayout()
		{
			_mainForm.StartPosition = FormStartPosition.CenterScreen;
			UIEnvironment.Windows.Refresh();
		}

		public static void ShowMainForm()
		{
			_mainForm.Show();
		}

		/// <summary>Runs the main form until it closes (not at all when it closed already, as on a restart), then saves the options.</summary>
		public static void Run()
		{
			if (!_mainForm.IsDisposed)
				Application.Run(_mainForm);
			DRAVEVIO.Robotics.RobotStudio.Options.Save();
		}

		/// <summary>Writes the user's quick-access toolbar.</summary>
		public static void SaveCommandCustomizations(XmlWriter writer)
		{
			new XElement("CommandCustomizations",
				new XElement("QuickAccessToolBar", UIEnvironment.QuickAccessToolBar.Controls.Where(c => c.Id != null).Select(c => new XElement("Control", new XAttribute("id", c.Id)))))
				.Save(writer);
		}

		public static void LoadCommandCustomizations(XmlReader reader)
		{
			var toolbar = XElement.Load(reader).Element("QuickAccessToolBar");
			if (toolbar == null)
				return;
			var controls = UIEnvironment.QuickAccessToolBar.Controls;
			controls.Clear();
			foreach (var id in toolbar.Elements("Control").Select(e => (string)e.Attribute("id")).Where(id => UIEnvironment.CommandBarControls[id] != null))
				controls.Add(id);
		}

		/// <summary>F1: the active window's help when a handler knows its id, otherwise the Help command.</summary>
		internal static bool ForwardHelp()
		{
			var window = Window.ActiveWindow;
			string helpId = window == null ? null : window.HelpId ?? window.Id as string ?? window.GetType().Name;
			var e = new HelpEventArgs(helpId);
			if (helpId != null)
				CanShowHelp?.Invoke(null, e);
			if (e.IdExists)
				ShowHelp?.Invoke(null, e);
			else if (HelpCommand != null)
				UIEnvironment.RunCommand(HelpCommand);
			return true;
		}
	}

	public static class Draw
	{
		public static GraphicsPath GetRectPath(Rectangle rect)
		{
			const int r = 3;
			var path = new GraphicsPath();
			path.AddArc(rect.X, rect.Y, 2 * r, 2 * r, 180, 90);
			path.AddArc(rect.Right - 2 * r, rect.Y, 2 * r, 2 * r, 270, 90);
			path.AddArc(rect.Right - 2 * r, rect.Bottom - 2 * r, 2 * r, 2 * r, 0, 90);
			path.AddArc(rect.X, rect.Bottom - 2 * r, 2 * r, 2 * r, 90, 90);
			path.CloseFigure();
			return path;
		}

		public static Brush GetControlHighlightBrush(Rectangle rect, bool tracked, bool selected, bool pressed, bool disabled)
		{
			Color top = pressed ? Color.FromArgb(248, 204, 120) : selected ? Color.FromArgb(252, 224, 160) : Color.FromArgb(255, 245, 204);
			Color bottom = pressed ? Color.FromArgb(252, 180, 90) : Color.FromArgb(255, 220, 130);
			return new LinearGradientBrush(rect, top, bottom, LinearGradientMode.Vertical);
		}

		public static void DrawControlHighlight(Graphics g, Rectangle rect, bool tracked, bool selected, bool pressed, bool disabled)
		{
			var path = GetRectPath(rect);
			g.FillPath(GetControlHighlightBrush(rect, tracked, selected, pressed, disabled), path);
			g.DrawPath(Pens.Goldenrod, path);
		}

		public static Brush GetGradientBrush(Point from, Point to, Color[] colors, float[] positions)
		{
			if (from == to)
				to = new Point(to.X, to.Y + 1);
			return new LinearGradientBrush(from, to, colors[0], colors[colors.Length - 1])
			{
				InterpolationColors = new ColorBlend { Colors = colors, Positions = positions }
			};
		}

		/// <summary>A small downward arrow centred on (x, y).</summary>
		public static void DrawDownArrow(this Graphics g, int x, int y, bool enabled)
		{
			var brush = enabled ? Brushes.Black : Brushes.Gray;
			g.FillPolygon(brush, new[] { new Point(x - 3, y - 1), new Point(x + 4, y - 1), new Point(x, y + 3) });
		}
	}
}
