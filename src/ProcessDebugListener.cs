/*
 * Captures Windows debug output (the DBWIN shared-buffer protocol) from the RobComCtrlServer
 * process and shows it in the RobotStudio log. Start runs only when the "ProcessDebugListener" app
 * setting is "true" and the user is an administrator. It creates the global events and the buffer
 * section, turns on server tracing and starts a background thread. In a loop, that thread signals
 * the buffer as free, waits for data, and posts matching text to the captured synchronization
 * context. Stop sets the abort flag, wakes the thread, joins it and then releases the handles.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using RobotStudio.Services.RobApi;

namespace RobotStudio
{
	internal static class ProcessDebugListener
	{
		/// <summary>
		/// Signalled by this listener to tell writers that the buffer may be filled.
		/// </summary>
		private static IntPtr _ackEvent;
		/// <summary>
		/// Signalled by a writer after it has put its process id and text into the buffer.
		/// </summary>
		private static IntPtr _readyEvent;
		private static IntPtr _fileMapping;
		/// <summary>
		/// Read-only view whose first four bytes hold the writer's process id, followed by its
		/// null-terminated ANSI text.
		/// </summary>
		private static IntPtr _sharedMem;

		private static Thread _listenThread;
		private static int _serverPid;
		/// <summary>
		/// Captured on the thread that calls Start, so every Logger call from the listener runs on
		/// that context.
		/// </summary>
		private static SynchronizationContext _syncCtx;
		/// <summary>
		/// Volatile because Stop writes it on one thread and the listener thread reads it.
		/// </summary>
		private static volatile bool _abort;
		/// <summary>
		/// True only after the administrator path ran, which makes Stop a no-op otherwise.
		/// </summary>
		private static bool _enabled;

		private const uint WAIT_OBJECT_0 = 0x0U;
		private const uint SECURITY_DESCRIPTOR_REVISION = 1;
		private const uint SECTION_MAP_READ = 0x4;

		public static void Start()
		{
			// A missing key yields null, which leaves the listener disabled.
			bool enabled = string.Equals(ConfigurationManager.AppSettings["ProcessDebugListener"], "true", StringComparison.OrdinalIgnoreCase);

			if (enabled)
			{
				if (!IsAdministrator())
				{
					Logger.AddMessage(new LogMessage("ProcessDebugListener: Please restart Robotstudio as administrator.", LogMessageSeverity.Error));
				}
				else
				{
					StartInternal();
					_enabled = true;
				}
			}
		}

		public static void Stop()
		{
			if (_enabled)
				StopInternal();
		}

		public static bool IsAdministrator()
		{
			WindowsIdentity identity = WindowsIdentity.GetCurrent();
			WindowsPrincipal principal = new WindowsPrincipal(identity);
			return principal.IsInRole(WindowsBuiltInRole.Administrator);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void StartInternal()
		{
			_syncCtx = SynchronizationContext.Current;

			// When no server process is running, this returns before any handle or thread is
			// created.
			var proc = Process.GetProcessesByName("RobComCtrlServer").FirstOrDefault();
			if (proc == null)
			{
				return;
			}

			_serverPid = proc.Id;


			// Create a NULL DACL, so that everyone has full rights.

			SECURITY_DESCRIPTOR sd = new SECURITY_DESCRIPTOR();
			InitializeSecurityDescriptor(ref sd, SECURITY_DESCRIPTOR_REVISION);
			SetSecurityDescriptorDacl(ref sd, true, IntPtr.Zero, false);

			SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
			sa.nLength = Marshal.SizeOf(sa);
			// The descriptor is copied into unmanaged memory for the create calls and freed once
			// all three objects exist.
			sa.lpSecurityDescriptor = Marshal.AllocHGlobal(Marshal.SizeOf(sd));
			Marshal.StructureToPtr(sd, sa.lpSecurityDescriptor, false);


			// Both events are auto-reset and start unsignalled, so each SetEvent releases a single
			// waiter.
			_ackEvent = CreateEvent(ref sa, false, false, "Global\\DBWIN_BUFFER_READY");
			_readyEvent = CreateEvent(ref sa, false, false, "Global\\DBWIN_DATA_READY");
			// The invalid-handle value (-1) makes this a 4096-byte section backed by the paging
			// file rather than by a file.
			_fileMapping = CreateFileMapping((IntPtr)(-1), ref sa, FileMapProtection.PageReadWrite, 0, 4096, "Global\\DBWIN_BUFFER");
			Marshal.FreeHGlobal(sa.lpSecurityDescriptor);
			if (_fileMapping.ToInt32() == 0)
			{
				Logger.AddMessage("DEBUG: FileMapping=0");
			}
			// Only the first 512 bytes are mapped, with read access.
			_sharedMem = MapViewOfFile(_fileMapping, SECTION_MAP_READ, 0, 0, 512);

			RobApiSettings.TraceRobComCtrlServer = true;
			RobotStudioInit.InitializeOnlineManager();

			_listenThread = new Thread(ThreadMain);
			// As a background thread, it does not keep the process alive at exit.
			_listenThread.IsBackground = true;
			_listenThread.Start();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void StopInternal()
		{
			_abort = true;
			// Wakes the listener from its wait, so it sees the abort flag before the handles close.
			SetEvent(_readyEvent);
			// Joining before the handles are closed keeps the thread from reading a view that has
			// already been unmapped.
			_listenThread?.Join();
			CloseHandle(_ackEvent);
			CloseHandle(_readyEvent);
			UnmapViewOfFile(_sharedMem);
			CloseHandle(_fileMapping);
		}

		private static void ThreadMain()
		{
			try
			{
				// The text begins right after the four-byte process id.
				IntPtr sharedMemText = IntPtr.Add(_sharedMem, Marshal.SizeOf(typeof(int)));

				_syncCtx.Post(_ => Logger.AddMessage(new LogMessage("ProcessDebugListener started.", "RobComCtrlServer")), null);

				while (true)
				{
					if (_abort)
						break;

					SetEvent(_ackEvent);

					uint ret = WaitForSingleObject(_readyEvent, uint.MaxValue);

					// Checking _abort after the wait stops the wake-up from Stop being read as
					// data.
					if (ret == WAIT_OBJECT_0 && !_abort)
					{
						int shPid = Marshal.ReadInt32(_sharedMem);

						// The text is copied into a managed string before the next ack lets a
						// writer overwrite the buffer.
						string outputString = Marshal.PtrToStringAnsi(sharedMemText);

						// Output from every other process is dropped.
						if (shPid == _serverPid)
						{
							_syncCtx.Post(_ => Logger.AddMessage(new LogMessage(outputString, "RobComCtrlServer")), null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The conditional call keeps a null context from throwing a second time inside the
				// handler.
				_syncCtx?.Post(_ => Logger.AddMessage(new ExceptionLogMessage("ProcessDebugListener stopped", ex)), null);
			}
		}

		[Flags]
		enum FileMapProtection : uint
		{
			PageReadonly = 0x02,
			PageReadWrite = 0x04,
			PageWriteCopy = 0x08,
			PageExecuteRead = 0x20,
			PageExecuteReadWrite = 0x40,
			SectionCommit = 0x8000000,
			SectionImage = 0x1000000,
			SectionNoCache = 0x10000000,
			SectionReserve = 0x4000000,
		}

		[DllImport("kernel32.dll", SetLastError = false)]
		static extern IntPtr CreateEvent(ref SECURITY_ATTRIBUTES lpEventAttributes,
			bool bManualReset, bool bInitialState, string lpName);

		[DllImport("kernel32.dll", SetLastError = false)]
		static extern bool SetEvent(IntPtr hEvent);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern IntPtr CreateFileMapping(IntPtr hFile, ref SECURITY_ATTRIBUTES lpFileMappingAttributes,
		FileMapProtection flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern UInt32 WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool CloseHandle(IntPtr hHandle);

		[DllImport("advapi32.dll", SetLastError = true)]
		static extern bool InitializeSecurityDescriptor(ref SECURITY_DESCRIPTOR sd, uint dwRevision);

		[DllImport("advapi32.dll", SetLastError = true)]
		static extern bool SetSecurityDescriptorDacl(ref SECURITY_DESCRIPTOR sd, bool daclPresent, IntPtr dacl, bool daclDefaulted);

		struct SECURITY_ATTRIBUTES
		{
			public int nLength;
			public IntPtr lpSecurityDescriptor;
			public int bInheritHandle;
		}

		struct SECURITY_DESCRIPTOR
		{
			public byte revision;
			public byte size;
			public short control;
			public IntPtr owner;
			public IntPtr group;
			public IntPtr sacl;
			public IntPtr dacl;
		}
	}
}
