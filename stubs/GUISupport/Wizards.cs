// Stand-in for the host's wizard controls (ValleTia.Wizards): a page stack with Back, Next,
// Finish, Cancel and Help buttons, and pages with an optional white header. Without a Finish
// button (FinishButton false), Next reads Finish on the last page and finishes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ValleTia.Wizards
{
	/// <summary>
	/// Buttons sit left to right in a bottom panel. Back and Next go through Turn, which raises the
	/// Back or Next event with a WizardEventArgs whose AllowPageChange a handler can clear to stay
	/// on the page. GoToPage shows the page, enables Next and raises PageChanged; the old index is
	/// 0 when no page was shown yet. OnLoad shows page 0 if there are pages. A page is shown only
	/// if it is both in WizardPages and added to Controls, because ShowPage sets visibility only on
	/// the WizardPage children of Controls.
	/// </summary>
	public enum ButtonLayoutKind { Default }

	public class WizardEventArgs : EventArgs
	{
		public WizardEventArgs(int currentTabIndex, int newTabIndex)
		{
			CurrentTabIndex = currentTabIndex;
			NewTabIndex = newTabIndex;
			AllowPageChange = true;
		}

		public int CurrentTabIndex { get; private set; }
		public int NewTabIndex { get; private set; }
		public bool AllowPageChange { get; set; }
	}

	public class PageChangedEventArgs : EventArgs
	{
		public PageChangedEventArgs(int oldTabIndex, int tabIndex) { OldTabIndex = oldTabIndex; TabIndex = tabIndex; }
		public int OldTabIndex { get; private set; }
		public int TabIndex { get; private set; }
	}

	public class WizardPage : Panel
	{
		public WizardPage() { Dock = DockStyle.Fill; }

		/// <summary>Draws a header band with the page's text (Text) across the top.</summary>
		public bool Header { get; set; }
		public Color HeaderBackgroundColor { get; set; }
		public Font HeaderFont { get; set; }
		public Font SubTitleFont { get; set; }
		public bool HeaderImageVisible { get; set; }
		public int PreviousPage { get; set; }

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (!Header)
				return;
			using (var brush = new SolidBrush(HeaderBackgroundColor))
				e.Graphics.FillRectangle(brush, 0, 0, Width, 48);
			e.Graphics.DrawString(Text, HeaderFont ?? Font, Brushes.Black, 12, 14);
		}
	}

	public class AdvancedWizard : UserControl
	{
		readonly Panel _buttons = new Panel { Dock = DockStyle.Bottom, Height = 44 };
		readonly Button btnBack = new Button { Text = "< Back" };
		public readonly Button btnNext = new Button { Text = "Next >" };
		public readonly Button btnFinish = new Button { Text = "Finish" };
		readonly Button btnCancel = new Button { Text = "Cancel" };
		readonly Button btnHelp = new Button { Text = "Help" };
		int _current = -1;

		public AdvancedWizard()
		{
			WizardPages = new List<WizardPage>();
			var x = 8;
			foreach (var b in new[] { btnHelp, btnBack, btnNext, btnFinish, btnCancel })
			{
				b.Location = new Point(x, 10);
				x += b.Width + 6;
				_buttons.Controls.Add(b);
			}
			Controls.Add(_buttons);
			btnBack.Click += (s, e) => Turn(Back, _current - 1);
			btnNext.Click += (s, e) =>
			{
				if (OnFinishPage)
					Finish?.Invoke(this, EventArgs.Empty);
				else
					Turn(Next, _current + 1);
			};
			btnFinish.Click += (s, e) => Finish?.Invoke(this, EventArgs.Empty);
			btnCancel.Click += (s, e) => Cancel?.Invoke(this, EventArgs.Empty);
			btnHelp.Click += (s, e) => Help?.Invoke(this, EventArgs.Empty);
			FinishButton = true;
		}

		public List<WizardPage> WizardPages { get; private set; }
		public ButtonLayoutKind ButtonLayout { get; set; }
		public bool CurrentPageIsFinishPage { get; set; }
		public FlatStyle FlatStyle { get; set; }
		public bool ProcessKeys { get; set; }
		public bool HelpButton { get { return btnHelp.Visible; } set { btnHelp.Visible = value; } }
		public bool FinishButton { get { return btnFinish.Visible; } set { btnFinish.Visible = value; } }
		public bool NextButtonEnabled { get { return btnNext.Enabled; } set { btnNext.Enabled = value; } }
		public bool BackButtonEnabled { get { return btnBack.Enabled; } set { btnBack.Enabled = value; } }
		public bool CancelButtonEnabled { get { return btnCancel.Enabled; } set { btnCancel.Enabled = value; } }

		/// <summary>Without a Finish button, this is also the state of Next on the last page.</summary>
		public bool FinishButtonEnabled
		{
			get { return btnFinish.Enabled; }
			set
			{
				btnFinish.Enabled = value;
				if (OnFinishPage)
					btnNext.Enabled = value;
			}
		}

		bool OnFinishPage { get { return !FinishButton && _current == WizardPages.Count - 1; } }

		public WizardPage CurrentPage { get { return _current >= 0 && _current < WizardPages.Count ? WizardPages[_current] : null; } }

		public event EventHandler<WizardEventArgs> Next;
		public event EventHandler<WizardEventArgs> Back;
		public event EventHandler<PageChangedEventArgs> PageChanged;
		public event EventHandler Finish;
		public event EventHandler Cancel;
		public event EventHandler Help;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The first page keeps the button states that the owner set.
			if (_current < 0 && WizardPages.Count > 0)
				ShowPage(0);
		}

		void Turn(EventHandler<WizardEventArgs> handler, int target)
		{
			if (target < 0 || target >= WizardPages.Count)
				return;
			var e = new WizardEventArgs(_current, target);
			handler?.Invoke(this, e);
			if (e.AllowPageChange)
				GoToPage(WizardPages[target]);
		}

		void ShowPage(int index)
		{
			_current = index;
			foreach (var p in Controls.OfType<WizardPage>())
				p.Visible = p == WizardPages[index];
			WizardPages[index].BringToFront();
			btnBack.Enabled = index > 0;
			btnNext.Text = OnFinishPage ? "Finish" : "Next >";
		}

		/// <summary>Shows the page with Next enabled; PageChanged tells the old and new index.</summary>
		public void GoToPage(WizardPage page)
		{
			int old = Math.Max(_current, 0);
			ShowPage(WizardPages.IndexOf(page));
			btnNext.Enabled = true;
			PageChanged?.Invoke(this, new PageChangedEventArgs(old, _current));
		}
	}
}
