/*
 * Hooks the FileScreenshot command to capture the main window or the active document window,
 * depending on the CaptureAll option, then copy the image to the clipboard, save it to a file, or
 * both. The command's enabled state follows the same option. Before capturing, the window is
 * repainted, messages are pumped and a short wait passes, then GDI copies the pixels. Saved files
 * are named from the configured name plus month and day, with a numeric suffix added until the
 * path is free.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RobotStudio
{
	/// <summary>
	/// Screenshot implementation
	/// </summary>
	class ScreenShot
	{
		private class User32
		{
			[DllImport("user32.dll")]
			public static extern IntPtr GetWindowDC(IntPtr hWnd);

			[DllImport("user32.dll")]
			public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);

			[DllImport("user32.dll")]
			public static extern IntPtr GetWindowRect(IntPtr hWnd, ref RECT rect);

			[DllImport("user32.dll")]
			public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

			/// <summary>
			/// Field order matches the Win32 RECT layout that GetWindowRect fills.
			/// </summary>
			public struct RECT
			{
				#pragma warning disable 0649
				public int left;
				public int top;
				public int right;
				public int bottom;
				#pragma warning restore 0649
			}
		}

		private class GDI32
		{
			/// <summary>
			/// Win32 raster operation code for a plain source copy.
			/// </summary>
			public const int SRCCOPY = 13369376;

			[DllImport("gdi32.dll")]
			public static extern bool BitBlt(IntPtr hObject, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hObjectSource, int nXSrc, int nYSrc, int dwRop);

			[DllImport("gdi32.dll")]
			public static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int nWidth, int nHeight);

			[DllImport("gdi32.dll")]
			public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

			[DllImport("gdi32.dll")]
			public static extern bool DeleteDC(IntPtr hDC);

			[DllImport("gdi32.dll")]
			public static extern bool DeleteObject(IntPtr hObject);

			[DllImport("gdi32.dll")]
			public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
		}

		/// <summary>
		/// Registers the ScreenShot to RobotStudio
		/// </summary>
		internal static void Register()
		{
			CommandBarButton btn = CommandBarButton.FromID("FileScreenshot");
			btn.UpdateCommandUI += new UpdateCommandUIEventHandler(cmd_UpdateCommandUI);
			btn.ExecuteCommand += new ExecuteCommandEventHandler(cmd_ExecuteCommand);
		}

		private static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			// Without the CaptureAll option there is nothing to capture until a document window is open.
			e.Enabled = (bool)Options.GetValue("RobotStudio", "ScreenShot.CaptureAll") || DocumentWindow.ActiveDocumentWindow != null;
		}

		private static void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			IntPtr handleSS;
			if ((bool)Options.GetValue("RobotStudio", "ScreenShot.CaptureAll"))
			{
				handleSS = UIEnvironment.MainWindow.Handle;
			}
			else
			{
				// Without the CaptureAll option only the active document window is captured; the
				// command is disabled while there is none.
				handleSS = DocumentWindow.ActiveDocumentWindow.Control.Handle;
			}
			// Invalidating, pumping messages and waiting 500 ms let the window repaint before its
			// pixels are copied.
			User32.InvalidateRect(handleSS, IntPtr.Zero, false);
			Application.DoEvents();
			System.Threading.Thread.Sleep(500);
			Image img = CaptureWindow(handleSS);
			if ((bool)Options.GetValue("RobotStudio", "ScreenShot.Clipboard"))
			{
				Clipboard.SetImage(img);
			}
			if ((bool)Options.GetValue("RobotStudio", "ScreenShot.SaveFile"))
			{
				string fileFormat = (string)Options.GetValue("RobotStudio", "ScreenShot.FileFormat");
				string dirPath = (string)Options.GetValue("RobotStudio", "ScreenShot.FileLocation");
				string fileName = (string)Options.GetValue("RobotStudio", "ScreenShot.FileName");
				// No year and no zero padding: the fifth of March gives "3-5".
				string date = DateTime.Now.Month + "-" + DateTime.Now.Day;
				string path = Path.Combine(dirPath, fileName + " " + date + "." + fileFormat);
				int i = 1;
				// If "Shot 3-5.JPG" exists, "Shot 3-5_1.JPG" is tried, then "_2", and so on.
				while (File.Exists(path))
				{
					path = Path.Combine(dirPath, fileName + " " + date + "_" + i + "." + fileFormat);
					i++;
				}
				// Any format other than BMP, GIF or JPG is written as BMP, while the file keeps
				// the configured extension.
				ImageFormat imageFormat = ImageFormat.Bmp;
				switch (fileFormat)
				{
					case "BMP":
						imageFormat = ImageFormat.Bmp;
						break;
					case "GIF":
						imageFormat = ImageFormat.Gif;
						break;
					case "JPG":
						imageFormat = ImageFormat.Jpeg;
						break;
				}
				try
				{
					img.Save(path, imageFormat);
					LogMessage lm = new LogMessage(string.Format(MainResource.SCREENSHOT_FILE, path));
					// Activating the log message opens Explorer with the saved file selected.
					lm.MessageActivated += (s, ea) =>
						{
							Process.Start("explorer.exe", string.Format("/select,\"{0}\"", path));
							ea.Handled = true;
						};
					Logger.AddMessage(lm);
				}
				catch (Exception ex)
				{
					Logger.AddMessage(new ExceptionLogMessage(string.Format(MainResource.SCREENSHOT_FAIL, path), ex));
				}
			}
			// The image is disposed only after both clipboard and file output have used it.
			img.Dispose();
		}

		private static Image CaptureWindow(IntPtr handle)
		{
			// A zero handle gives the whole screen's DC, so the window rectangle in screen
			// coordinates is the copy source, and anything overlapping that area is captured too.
			IntPtr hDC = User32.GetWindowDC(IntPtr.Zero);
			User32.RECT rect = default(User32.RECT);
			User32.GetWindowRect(handle, ref rect);
			int width = rect.right - rect.left;
			int height = rect.bottom - rect.top;
			IntPtr hMemDC = GDI32.CreateCompatibleDC(hDC);
			IntPtr gdiBitmap = GDI32.CreateCompatibleBitmap(hDC, width, height);
			// The bitmap must be selected into the memory DC for BitBlt to draw into it; the old
			// object is put back before the DC is deleted.
			IntPtr hOld = GDI32.SelectObject(hMemDC, gdiBitmap);
			GDI32.BitBlt(hMemDC, 0, 0, width, height, hDC, rect.left, rect.top, GDI32.SRCCOPY);
			GDI32.SelectObject(hMemDC, hOld);
			GDI32.DeleteDC(hMemDC);
			User32.ReleaseDC(IntPtr.Zero, hDC);
			// FromHbitmap makes a GDI+ copy, which is why the GDI bitmap can be deleted right
			// after.
			Image img = Image.FromHbitmap(gdiBitmap);
			GDI32.DeleteObject(gdiBitmap);
			return img;
		}
	}
}
