using System.Runtime.InteropServices;
using System.Threading;

namespace WinPlayWPF
{
    /// <summary>
    /// Called by the discussion page's script (window.external.fx()) on a new comment.
    /// </summary>
    [ComVisible(true)]
    public class CScriptingObject
    {
        private MainWindow wndMain;

        public CScriptingObject(MainWindow wndMainIn)
        {
            wndMain = wndMainIn;
        }

        public void fx()
        {
            ThreadPool.QueueUserWorkItem(wndMain.PostNewCommentRequest);
        }
    }
}
