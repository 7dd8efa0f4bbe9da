// Stand-in for the host UI shell's printing and small controls (DRAVEVIO.Robotics.RobotStudio.Environment):
// the print manager of the active printable window, a tool bar control, and dialog-page contracts.
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
	/// <summary>A window that prints a WPF document of the given page size (in device-independent pixels).</summary>
	public interface IWpfPrintableWindow
	{
		System.Windows.Documents.IDocumentPaginatorSource GetPrintDocument(double width, double height);
	}

	public interface IDialogPageBase
	{
		bool CanApply { get; }
		event EventHandler CanApplyChanged;
		event EventHandler Activated;
	}

	public interface IDialogPage : IDialogPageBase
	{
		void Apply();
	}

	public interface IDialogPageAsync : IDialogPageBase
	{
		Task ApplyAsync();
	}

	public static class PrintManager
	{
		public static readonly PrinterSettings PrinterSettings = new PrinterSettings();
		static PageSettings _pageSettings;

		/// <summary>The page settings chosen in the printer properties; every print uses them.</summary>
		static PageSettings PageSettings
		{
			get { return _pageSettings ?? (_pageSettings = (PageSettings)PrinterSettings.DefaultPageSettings.Clone()); }
		}

		/// <summary>The active window when it can print; else the last active printable tool window.</summary>
		public static object CurrentPrintableWindow
		{
			get
			{
				var active = Window.ActiveWindow;
				if (active is IPrintableWindow || active is IWpfPrintableWindow)
					return active;
				return UIEnvironment.Windows.FirstOrDefault(w => w is IPrintableWindow && w.ActiveTab);
			}
		}

		/// <summary>Prints the current printable window after the print dialog.</summary>
		public static void Print()
		{
			var window = CurrentPrintableWindow as IPrintableWindow;
			if (window != null)
				Print(window.GetPrintDocument(), true);
		}

		public static void Print(PrintDocument document, bool showDialog)
		{
			document.PrinterSettings = PrinterSettings;
			document.DefaultPageSettings = PageSettings;
			if (showDialog)
			{
				using (var dialog = new PrintDialog { Document = document, UseEXDialog = true })
					if (dialog.ShowDialog(UIEnvironment.MainWindow) != DialogResult.OK)
						return;
			}
			document.Print();
		}

		public static void OpenPrinterPropertiesDialog()
		{
			using (var dialog = new PageSetupDialog { PrinterSettings = PrinterSettings, PageSettings = PageSettings })
				dialog.ShowDialog(UIEnvironment.MainWindow);
		}
	}

	/// <summary>A tool strip that shows the controls of a command bar.</summary>
	public class ToolBarControl : ToolStrip
	{
		public ToolBarControl()
		{
			GripStyle = ToolStripGripStyle.Hidden;
			CommandBar = new CommandBar();
			CommandBar.Controls.Changed += (s, e) =>
			{
				Items.Clear();
				ShellMenus.Fill(Items, CommandBar.Controls, false);
			};
		}

		public CommandBar CommandBar { get; private set; }
	}
}
