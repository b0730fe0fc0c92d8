// Stand-in for the Windows shell's icon lookup of folders and drives, which has no counterpart here: every path
// gets the system's plain icon (SystemIcons.WinLogo), at the small or large size.
using System;
using System.Drawing;

namespace PicMeUtils
{
    /// <summary>
    /// Icons for folders and drives.
    /// </summary>
    public static class ShellIcon
    {
        public static Icon GetSmallIcon(string path)
        {
            return MakeIcon(16);
        }

        public static Icon GetLargeIcon(string path)
        {
            return MakeIcon(32);
        }

        private static Icon MakeIcon(int size)
        {
            using (Bitmap bmp = new Bitmap(SystemIcons.WinLogo.ToBitmap(), size, size))
                return Icon.FromHandle(bmp.GetHicon());
        }
    }
}
