/*
 * Window constants and user32 imports: FindWindow looks up a window handle by class or title, and
 * SendMessage with WM_SYSCOMMAND and SC_CLOSE asks that window to close.
 */
using System.Runtime.InteropServices;

namespace LecMonitor
{
    public class Win32
    {
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_CLOSE = 0xF060;

        [DllImport("user32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern int SendMessage(int hWnd, uint Msg, int wParam, int lParam);
    }
}
