/*
 * Receives osu!'s now-playing messages the way an MSN messenger would: a hidden window of the class
 * MsnMsgrUIManager, on a thread of its own, takes each WM_COPYDATA and hands its artist, title and
 * difficulty to the IMsnGetter. While Suspend is set, messages are dropped. Windows only.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace MileDor.Osu
{
    /// <summary>
    /// The constructor starts the message thread and waits for the window to exist. Dispose posts
    /// WM_CLOSE, which leads to DestroyWindow, WM_DESTROY, PostQuitMessage and GetMessageW
    /// returning 0. That ends the loop and unregisters the class.
    /// </summary>
    internal class Msn : IDisposable
    {
        private const string m_sClassName = "MsnMsgrUIManager";
        private const uint WM_CLOSE = 0x0010;
        private const uint WM_DESTROY = 0x0002;
        private const uint WM_COPYDATA = 0x004A;

        private delegate IntPtr WndProc(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Matches the Win32 layout; cbData counts bytes, not characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Marshalled for RegisterClassW: the strings go as UTF-16 and the delegate as a function
        /// pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WNDCLASS
        {
            public uint style;
            public WndProc lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int ptX;
            public int ptY;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern ushort RegisterClassW(ref WNDCLASS lpWndClass);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool UnregisterClassW(string lpClassName, IntPtr hInstance);
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateWindowExW(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);
        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern IntPtr DefWindowProcW(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Returns above 0 for a message, 0 for WM_QUIT and -1 on error; the loop stops on the last
        /// two.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetMessageW(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);
        [DllImport("user32.dll")]
        private static extern bool TranslateMessage(ref MSG lpMsg);
        [DllImport("user32.dll")]
        private static extern IntPtr DispatchMessageW(ref MSG lpMsg);
        [DllImport("user32.dll")]
        private static extern bool PostMessageW(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        private static extern void PostQuitMessage(int nExitCode);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandleW(string lpModuleName);

        /// <summary>
        /// Called on the MSN thread, not the UI thread.
        /// </summary>
        private readonly IMsnGetter m_xGetter;
        private readonly WndProc m_xWndProc;
        /// <summary>
        /// Set once CreateWindowExW has returned, whether or not it succeeded.
        /// </summary>
        private readonly ManualResetEvent m_xCreated = new ManualResetEvent(false);
        /// <summary>
        /// Written by the MSN thread and read by Dispose; stays zero when creation failed or took
        /// longer than the constructor waited.
        /// </summary>
        private IntPtr m_hWnd;
        private bool m_bDisposed;

        /// <summary>
        /// Read on the MSN thread at each WM_COPYDATA, so setting it takes effect with the next
        /// message.
        /// </summary>
        internal bool Suspend { get; set; }

        internal Msn(IMsnGetter xGetter)
        {
            m_xGetter = xGetter;
            // kept in a field so the collector never frees the callback the window calls
            m_xWndProc = _WndProc;

            // Windows delivers a window's messages to the thread that created it, so this thread
            // both creates the window and pumps its messages.
            Thread xThread = new Thread(_MessageLoop) { IsBackground = true, Name = "MSN" };
            xThread.SetApartmentState(ApartmentState.STA);
            xThread.Start();
            // Returns after at most 5 seconds. If the window is not made by then, m_hWnd is still
            // zero, and Dispose posts nothing.
            m_xCreated.WaitOne(5000);
        }

        private void _MessageLoop()
        {
            IntPtr hInstance = GetModuleHandleW(null);
            WNDCLASS xClass = new WNDCLASS { lpfnWndProc = m_xWndProc, hInstance = hInstance, lpszClassName = m_sClassName };
            RegisterClassW(ref xClass);
            // A zero-sized window with no style and no parent is never shown. Being top-level
            // rather than message-only, it can be found by its class name with FindWindow.
            m_hWnd = CreateWindowExW(0, m_sClassName, "", 0, 0, 0, 0, 0, IntPtr.Zero, IntPtr.Zero, hInstance, IntPtr.Zero);
            m_xCreated.Set();

            // A failed creation leaves m_hWnd zero and skips the loop.
            while (m_hWnd != IntPtr.Zero && GetMessageW(out MSG xMsg, IntPtr.Zero, 0, 0) > 0)
            {
                TranslateMessage(ref xMsg);
                DispatchMessageW(ref xMsg);
            }
            // Frees the class name once the loop ends, so a later instance can register it again.
            UnregisterClassW(m_sClassName, hInstance);
        }

        private IntPtr _WndProc(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam)
        {
            switch (uMsg)
            {
                case WM_COPYDATA:
                    // Returns 1 even when the message is suspended or not understood, so the
                    // sender sees it as handled.
                    if (!Suspend)
                    {
                        COPYDATASTRUCT xData = Marshal.PtrToStructure<COPYDATASTRUCT>(lParam);
                        // The data is valid only during this call, so it is copied into a string
                        // right away. cbData is in bytes, so 40 bytes give 20 UTF-16 characters.
                        Dictionary<string, string> dicInfo = ParseMessage(Marshal.PtrToStringUni(xData.lpData, xData.cbData / 2));
                        if (dicInfo != null)
                        {
                            m_xGetter.SetNewMsnString(dicInfo);
                        }
                    }
                    return (IntPtr)1;
                case WM_CLOSE:
                    // DestroyWindow must run on the creating thread, which is why Dispose posts
                    // WM_CLOSE instead of destroying the window itself.
                    DestroyWindow(hWnd);
                    return IntPtr.Zero;
                case WM_DESTROY:
                    PostQuitMessage(0);
                    return IntPtr.Zero;
            }
            return DefWindowProcW(hWnd, uMsg, wParam, lParam);
        }

        /// <summary>
        /// Splits a now-playing message, fields parted by a literal \0 ("osu!\0Music\01\0{0} - {1}\0artist\0title\0diff\0"),
        /// into artist, title and diff; null for a message that is no "Music" or "Games" one.
        /// </summary>
        internal static Dictionary<string, string> ParseMessage(string sMessage)
        {
            // The separators are the two characters backslash and zero, not NUL; TrimEnd only
            // strips real NULs at the end of the data. "osu!\0Music\01\0{0} - {1}\0A\0T\0D\0"
            // splits into osu!, Music, 1, {0} - {1}, A, T, D and an empty part.
            string[] asParts = sMessage.TrimEnd('\0').Split(new[] { "\\0" }, StringSplitOptions.None);
            // The first part equal to Music or Games counts; in the example above that is index 1.
            int iCategory = Array.FindIndex(asParts, sPart => sPart == "Music" || sPart == "Games");
            if (iCategory < 0)
            {
                return null;
            }

            // A short message still yields all three keys, with "" for missing parts. In the
            // example, indexes 4, 5 and 6 give A, T and D.
            string _Part(int iIndex) => iIndex < asParts.Length ? asParts[iIndex] : "";

            // the category is followed by the enabled flag, the format and then its arguments
            return new Dictionary<string, string>
            {
                { "artist", _Part(iCategory + 3) },
                { "title", _Part(iCategory + 4) },
                { "diff", _Part(iCategory + 5) }
            };
        }

        public void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (m_bDisposed)
            {
                return;
            }
            m_bDisposed = true;
            if (m_hWnd != IntPtr.Zero)
            {
                // Posted rather than sent, so Dispose returns before the window is gone and never
                // waits on the MSN thread.
                PostMessageW(m_hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
            m_xCreated.Dispose();
        }
    }
}
