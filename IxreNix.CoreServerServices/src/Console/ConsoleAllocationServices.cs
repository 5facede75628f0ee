/*
 * Gives the process a Windows console and points standard output at it, using kernel32 and user32
 * calls. CreateConsole allocates a console and opens the console output device. If that handle
 * differs from the current one, it installs it as standard output, then rebuilds Console.Out over
 * it with auto-flush. OverrideRedirection does the same handle swap without allocating a console,
 * and resets Console.Out only when it swaps. HideConsole and ShowConsole toggle the window of the
 * attached console.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace IxreNix.CoreServerServices.Console
{
    public static class ConsoleAllocationServices
    {
        /// <summary>
        /// Win32 standard-device selectors for GetStdHandle and SetStdHandle; -11 selects standard
        /// output.
        /// </summary>
        const int STD_OUTPUT_HANDLE = -11;
        const int STD_INPUT_HANDLE = -10;
        const int STD_ERROR_HANDLE = -12;
        /// <summary>
        /// CreateFile access rights, combined with | so the console output handle can be both
        /// written and read.
        /// </summary>
        const uint GENERIC_WRITE = 0x40000000;
        const uint GENERIC_READ = 0x80000000;
        /// <summary>
        /// ShowWindow commands: 0 hides the window, 5 shows it at its current size and position.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;
        /// <summary>
        /// The same value as STD_OUTPUT_HANDLE (-11), read as an unsigned 32-bit number, for the
        /// uint overloads below.
        /// </summary>
        const uint StdOutputHandle = 0xFFFFFFF5;

        /// <summary>
        /// Two overload pairs exist: CreateConsole uses these uint ones, and OverrideRedirection
        /// uses the Int32 ones.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetStdHandle(uint nStdHandle);
        [DllImport("kernel32.dll")]
        private static extern void SetStdHandle(uint nStdHandle, IntPtr handle);
        [DllImport("kernel32")]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetStdHandle(Int32 nStdHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetStdHandle(Int32 nStdHandle, IntPtr hHandle);
        /// <summary>
        /// The enum arguments are marshaled as 32-bit unsigned values to match the native DWORD
        /// parameters.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern IntPtr CreateFile(
          [MarshalAs(UnmanagedType.LPTStr)] string filename,
          [MarshalAs(UnmanagedType.U4)] uint access,
          [MarshalAs(UnmanagedType.U4)] FileShare share,
          IntPtr securityAttributes,
          [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
          [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes,
          IntPtr templateFile);
        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);

        public static void CreateConsole()
        {
            // Create new stdout handle.
            AllocConsole();
            // CONOUT$ opens the console's active screen buffer, so the handle reaches the new
            // console even when inherited stdout is a file or pipe.
            IntPtr stdHandle = CreateFile("CONOUT$", GENERIC_WRITE | GENERIC_READ, FileShare.Write, IntPtr.Zero, FileMode.OpenOrCreate, 0, IntPtr.Zero);
            if (GetStdHandle(StdOutputHandle) != stdHandle)
            {
                // The swap happens only when the handles differ; otherwise the process keeps its
                // current handle.
                SetStdHandle(StdOutputHandle, stdHandle);
            }

            // Reassociate Console.Out
            StreamWriter standardOutput = new StreamWriter(System.Console.OpenStandardOutput())
            {
                AutoFlush = true
            };
            // Console.Out is cached, so it has to be rebuilt after SetStdHandle; AutoFlush makes
            // each write show at once.
            System.Console.SetOut(standardOutput);
        }

        public static void OverrideRedirection()
        {
            IntPtr hFile = GetStdHandle(STD_OUTPUT_HANDLE);
            IntPtr hWriteFile = CreateFile("CONOUT$", GENERIC_WRITE | GENERIC_READ, FileShare.Write, IntPtr.Zero, FileMode.OpenOrCreate, 0, IntPtr.Zero);

            if (hWriteFile != hFile)
            {
                SetStdHandle(STD_OUTPUT_HANDLE, hWriteFile);
                // This keeps the console's output encoding, whereas CreateConsole takes the
                // StreamWriter default of UTF-8.
                System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput(), System.Console.OutputEncoding)
                {
                    AutoFlush = true
                });
            }
        }

        public static void HideConsole()
        {
            // GetConsoleWindow returns zero when no console is attached, so call CreateConsole
            // first.
            ShowWindow(GetConsoleWindow(), SW_HIDE);
        }
        public static void ShowConsole()
        {
            ShowWindow(GetConsoleWindow(), SW_SHOW);
        }
    }
}
