// Stand-in for Windows Media Player's ActiveX control (AxInterop.WMPLib), a renderer that is not
// rebuilt here. It holds only the members that MainWindow calls, keeps the values it is given and
// renders nothing; PlayStateChange is never raised by it.
using System.Windows.Forms;

namespace AxWMPLib
{
    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);

    public class _WMPOCXEvents_PlayStateChangeEvent
    {
        public int newState;
    }

    /// <summary>
    /// Plain stand-in for the player control.
    /// </summary>
    public class AxWindowsMediaPlayer : Control
    {
        public string URL { set; get; } = "";
        public bool enableContextMenu { set; get; } = true;
        public WMPLib.WMPControls Ctlcontrols { get; } = new WMPLib.WMPControls();
        public WMPLib.WMPPlaylist currentPlaylist { get; } = new WMPLib.WMPPlaylist();
        public WMPLib.WMPNetwork network { get; } = new WMPLib.WMPNetwork();
        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
    }
}

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsPlaying = 3
    }

    public class WMPControls
    {
        public double currentPosition { set; get; }

        public void stop()
        {
            currentPosition = 0;
        }
    }

    public class WMPPlaylist
    {
        public string name { set; get; } = "";
    }

    public class WMPNetwork
    {
        public int downloadProgress { set; get; }
    }
}
