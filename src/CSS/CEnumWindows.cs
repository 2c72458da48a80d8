/*
 * Checks the titles of visible top-level windows against a semicolon-separated, case-insensitive
 * list of forbidden text. The constructor and SetForbiddenList split the list into upper-case
 * entries, and CheckWindows walks all windows through user32's EnumWindows, using a callback that
 * stops at the first title containing any entry.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CSS
{
    /// <summary>
    /// Looks for visible top-level windows whose title holds an entry of the forbidden list.
    /// </summary>
    class CEnumWindows
    {
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        static extern bool IsWindowVisible(IntPtr hWnd);

        private string[] astrForbidden;

        public CEnumWindows(string strForbiddenList)
        {
            SetForbiddenList(strForbiddenList);
        }

        /// <summary>
        /// Replaces the list; entries are separated by ';'.
        /// </summary>
        public void SetForbiddenList(string strForbiddenList)
        {
            // Upper-casing here and on each title makes the match case-insensitive. Empty entries
            // are dropped because Contains("") is true for every title, so ";;" would otherwise
            // flag every visible window. A null list throws here.
            astrForbidden = strForbiddenList.ToUpper().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// False when a forbidden window is open.
        /// </summary>
        public bool CheckWindows()
        {
            // The callback reads this local copy, so it keeps the array seen at the start even if
            // SetForbiddenList runs meanwhile.
            string[] astrList = astrForbidden;
            bool isClean = true;
            EnumWindows(delegate(IntPtr hWnd, IntPtr lParam)
            {
                if (IsWindowVisible(hWnd))
                {
                    StringBuilder sbTitle = new StringBuilder(256);
                    GetWindowText(hWnd, sbTitle, sbTitle.Capacity);
                    string strTitle = sbTitle.ToString().ToUpper();
                    foreach (string strEntry in astrList)
                    {
                        if (strTitle.Contains(strEntry))
                        {
                            isClean = false;
                            // Returning false ends EnumWindows early.
                            return false;
                        }
                    }
                }
                return true;
            }, IntPtr.Zero);
            return isClean;
        }
    }
}
