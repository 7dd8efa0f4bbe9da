/*
 * Puts a search text box into the command bar's QuickAccess slot and lists matching command
 * buttons in a gallery popup just below it. Init must run before any handler, since they all use
 * the static text box, timer and gallery it creates. Typing more than two characters restarts a
 * 500 ms timer, so a search fires after a pause, while Return searches at once. Gray text marks
 * the placeholder state: entering the box clears it, leaving it empty restores it, and text
 * changes made in that state are ignored.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio.Environment;

namespace RobotStudio
{
	/// <summary>
	/// Quick access user control to search commands in the current session
	/// </summary>
	[DesignTimeVisible(false)]
	public class QuickAccess : System.Windows.Forms.UserControl
	{
		static TextBox _textBox;
		static Timer _timer;
		static CommandBarGalleryPopup _gallery;

		internal static void Init()
		{
			Panel panel = new Panel();
			panel.AutoSize = true;
			panel.BackColor = Color.Transparent;
			_textBox = new TextBox();
			_textBox.AutoSize = false;
			_textBox.ForeColor = SystemColors.GrayText;
			_textBox.Font = new Font(_textBox.Font, FontStyle.Italic);
			_textBox.Text = "Search Command";
			_textBox.AcceptsReturn = true;
			_textBox.Enter += new EventHandler(_textBox_Enter);
			_textBox.Leave += new EventHandler(_textBox_Leave);
			_textBox.TextChanged += new EventHandler(_textBox_TextChanged);
			_textBox.KeyDown += new KeyEventHandler(_textBox_KeyDown);
			_textBox.PreviewKeyDown += new PreviewKeyDownEventHandler(_textBox_PreviewKeyDown);
			_timer = new Timer();
			_timer.Tick += new EventHandler(_timer_Tick);
			// The cast assumes the QuickAccess entry is a custom control slot that can host the
			// text box.
			CommandBarCustomControl quickAccess = (CommandBarCustomControl)UIEnvironment.CommandBarControls["QuickAccess"];
			quickAccess.Enabled = true;
			quickAccess.Control = _textBox;
			_gallery = new CommandBarGalleryPopup("QuickAccess");
			_gallery.GalleryTextPosition = GalleryTextPosition.Bottom;
			_gallery.GalleryItemSize = new Size(250, 40);
			// Disabled commands stay out of the popup, which is why DoSearch checks
			// HasEnabledItems before showing it.
			_gallery.ShowDisabledItems = false;
		}

		static void _timer_Tick(object sender, EventArgs e)
		{
			DoSearch();
		}

		static void _textBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				DoSearch();
			}
		}

		static void _textBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				DoSearch();
			}
		}

		static void _textBox_TextChanged(object sender, EventArgs e)
		{
			// Enter and Leave set the colour before the text, so the placeholder swap is skipped
			// here and clearing the box sees a length of zero.
			if (_textBox.ForeColor == SystemColors.GrayText)
			{
				return;
			}
			// "abc" (length 3) starts the timer, while "ab" does not, so one- and two-character
			// searches only run on Return.
			if (_textBox.Text.Length > 2)
			{
				StartTimer(500);
			}
		}

		static void _textBox_Leave(object sender, EventArgs e)
		{
			// Stops a pending search so none fires after focus has moved away.
			_timer.Stop();
			if (string.IsNullOrEmpty(_textBox.Text))
			{
				_textBox.ForeColor = SystemColors.GrayText;
				_textBox.Font = new Font(_textBox.Font, FontStyle.Italic);
				_textBox.Text = "Search Command";
			}
		}

		static void _textBox_Enter(object sender, EventArgs e)
		{
			if (_textBox.ForeColor == SystemColors.GrayText)
			{
				_textBox.ForeColor = SystemColors.WindowText;
				_textBox.Font = new Font(_textBox.Font, FontStyle.Regular);
				_textBox.Text = string.Empty;
			}
		}

		static void StartTimer(int ms)
		{
			// Stopping first restarts the countdown, so each keystroke pushes the search a full
			// interval later.
			_timer.Stop();
			_timer.Interval = ms;
			_timer.Start();
		}

		static void DoSearch()
		{
			// Stopping the timer keeps a Return search from being repeated by a pending tick.
			_timer.Stop();
			_gallery.GalleryControls.Clear();
			string search = _textBox.Text.ToLowerInvariant();
			// Matching is case-insensitive on the caption or, when present, the help text, and
			// only buttons are taken.
			foreach (CommandBarControl control in UIEnvironment.CommandBarControls.Where(c => (c is CommandBarButton) && (c.Caption.ToLowerInvariant().Contains(search) || (c.HelpText != null && c.HelpText.ToLowerInvariant().Contains(search)))))
			{
				_gallery.GalleryControls.Add(control);
			}
			if (_gallery.HasEnabledItems)
			{
				// The popup is placed at the text box's bottom-left corner in screen coordinates.
				Point p = _textBox.PointToScreen(new Point(0, _textBox.Height));
				_gallery.Show(p.X, p.Y);
			}
		}
	}
}
