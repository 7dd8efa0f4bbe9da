// Stand-in for the task dialog of the Windows API code pack (Microsoft.WindowsAPICodePack.Dialogs),
// which no package registry here serves: a small Windows Forms dialog with command links.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum TaskDialogResult { None, Ok, Cancel, Close, CustomButtonClicked }

	[Flags]
	public enum TaskDialogStandardButtons { None = 0, Ok = 1, Cancel = 8, Close = 32 }

	public enum TaskDialogExpandedDetailsLocation { Hide, ExpandContent, ExpandFooter }

	public class TaskDialogHyperlinkClickedEventArgs : EventArgs
	{
		public TaskDialogHyperlinkClickedEventArgs(string linkText) { LinkText = linkText; }
		public string LinkText { get; private set; }
	}

	public class TaskDialogCommandLink
	{
		public TaskDialogCommandLink(string name, string text) { Name = name; Text = text; }
		public string Name { get; private set; }
		public string Text { get; private set; }
		public string Instruction { get; set; }
		public event EventHandler Click;
		internal void PerformClick() { Click?.Invoke(this, EventArgs.Empty); }
	}

	public class TaskDialog : IDisposable
	{
		Form _form;
		TaskDialogResult _result = TaskDialogResult.None;

		public TaskDialog() { Controls = new List<TaskDialogCommandLink>(); }

		public string Caption { get; set; }
		public string InstructionText { get; set; }
		public string Text { get; set; }
		public bool Cancelable { get; set; }
		public List<TaskDialogCommandLink> Controls { get; private set; }
		public TaskDialogExpandedDetailsLocation ExpansionMode { get; set; }
		public bool DetailsExpanded { get; set; }
		public string DetailsExpandedText { get; set; }
		public bool HyperlinksEnabled { get; set; }
		public TaskDialogStandardButtons StandardButtons { get; set; }
		public IntPtr OwnerWindowHandle { get; set; }

		public event EventHandler<TaskDialogHyperlinkClickedEventArgs> HyperlinkClick;

		/// <summary>Show disposes its form, so there is nothing left to release.</summary>
		public void Dispose() { }

		/// <summary>Closes the dialog from a command link's handler.</summary>
		public void Close()
		{
			_result = TaskDialogResult.CustomButtonClicked;
			_form?.Close();
		}

		public TaskDialogResult Show()
		{
			using (_form = new Form { Text = Caption, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, Width = 480, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink })
			{
				var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(12) };
				panel.Controls.Add(new Label { Text = InstructionText, AutoSize = true, MaximumSize = new Size(440, 0), Font = new Font(Control.DefaultFont.FontFamily, 11, FontStyle.Bold) });
				panel.Controls.Add(new Label { Text = Text, AutoSize = true, MaximumSize = new Size(440, 0) });
				foreach (var link in Controls)
				{
					var button = new Button { Text = "\u2192 " + link.Text + (string.IsNullOrEmpty(link.Instruction) ? "" : "\n" + link.Instruction), TextAlign = ContentAlignment.MiddleLeft, Width = 440, Height = 48 };
					var l = link;
					button.Click += (s, e) => l.PerformClick();
					panel.Controls.Add(button);
				}
				if (ExpansionMode != TaskDialogExpandedDetailsLocation.Hide && !string.IsNullOrEmpty(DetailsExpandedText))
				{
					var details = new LinkLabel { AutoSize = true, MaximumSize = new Size(440, 0) };
					// Only the first anchor becomes a link in this stub, and ExpandContent and
					// ExpandFooter both put the details below the command links, unlike the code
					// pack's dialog, which links every anchor and places the details by the mode.
					var match = Regex.Match(DetailsExpandedText, "<a href=\"([^\"]*)\">(.*?)</a>");
					details.Text = match.Success ? DetailsExpandedText.Replace(match.Value, match.Groups[2].Value) : DetailsExpandedText;
					if (match.Success && HyperlinksEnabled)
					{
						details.Links.Add(match.Index, match.Groups[2].Length, match.Groups[1].Value);
						details.LinkClicked += (s, e) => HyperlinkClick?.Invoke(this, new TaskDialogHyperlinkClickedEventArgs((string)e.Link.LinkData));
					}
					details.Visible = DetailsExpanded;
					var toggle = new CheckBox { Text = "Details", AutoSize = true, Checked = DetailsExpanded };
					toggle.CheckedChanged += (s, e) => details.Visible = toggle.Checked;
					panel.Controls.Add(toggle);
					panel.Controls.Add(details);
				}
				// Of the standard buttons only Cancel gets a button in this stub; the code pack's
				// dialog also shows the Ok and Close buttons it is given.
				if ((StandardButtons & TaskDialogStandardButtons.Cancel) != 0 || Cancelable)
				{
					var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
					_form.CancelButton = cancel;
					panel.Controls.Add(cancel);
				}
				_form.Controls.Add(panel);
				var owner = OwnerWindowHandle == IntPtr.Zero ? null : Control.FromHandle(OwnerWindowHandle);
				var dialogResult = _form.ShowDialog(owner);
				if (_result == TaskDialogResult.None)
					_result = dialogResult == DialogResult.Cancel ? TaskDialogResult.Cancel : TaskDialogResult.Close;
			}
			_form = null;
			return _result;
		}
	}
}
