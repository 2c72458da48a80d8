/*
 * Plays protected media files: a background worker reads each file's 1024-byte header, checks it
 * against this build's customer id, and gets a hashed-token approval from the server before
 * playback. The embedded Windows Media Player is then pointed at a local HttpListener, which
 * streams the file without its header and XOR-decodes the first block with a key derived from the
 * package code. A 30-second timer calls CEnumWindows.CheckWindows with a list of recorder names,
 * replaced at startup by a downloaded list, and stops playback when it returns false. A second
 * worker registers the user's email and phone with the same server and then checks a second
 * verification endpoint. An embedded browser, restricted to the local address and Facebook hosts,
 * shows a Facebook comments page that the local server returns after an OAuth redirect. Shared
 * fields such as strFileToPlay, strPackageCode, strVideoGUID and strCurrentHost carry data from
 * header parsing to streaming and posting.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Net;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Windows.Threading;
using CSS;
using System.Text;
using System.Management;
using System.Runtime.InteropServices;

using System.Windows.Controls;
using System.Windows.Markup;
using System.Resources;

namespace WinPlayWPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Together with CreateRoundRectRgn, clips the window to a rounded rectangle in
        /// Window_Loaded.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowRgn")]
        static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

        [DllImport("gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        static extern IntPtr CreateRoundRectRgn(int x1, int y1, int x2, int y2, int cx, int cy);

        /// <summary>
        /// Semicolon-separated names handed to CEnumWindows at construction; the constructor's
        /// background thread replaces it with the downloaded list when one arrives.
        /// </summary>
        private const string FORBIDDENLIST = "CAMTASIA;CAMTASIA;CAMSTUDIO;HYPERCAM;MOVAVI;LITERECORDER;LITECAM;ZD SOFT;FASTSTONE;RECORDER;CAPTURE;WEBCAM;CAPTUREWIZ;EZVID;BB FLASHBACK;RYLSTIM;WEBINARIA;KRUT COMPUTER;FRONTCAM;WINK;ULTRAVNC;EXPRESSION ENCODER;TIPCAM;JING;";
        public const string strAppName = "VidPlay";
        /// <summary>
        /// Length of the GUID field in the header, and also the length of the XOR key that
        /// ServeRequest builds from the package-code hash.
        /// </summary>
        private const int GUIDLENGTH = 32;
        /// <summary>
        /// Width of the customer-id field read from header offsets 700 to 709.
        /// </summary>
        private const int MAXCUSTIDLENGTH = 10;
        /// <summary>
        /// Size of the header block at the start of each media file; it is parsed by bwMain_DoWork
        /// and skipped by ServeRequest when streaming.
        /// </summary>
        private const int SLATESIZE = 1024;
        /// <summary>
        /// Fixed width of both name fields in the header; names shorter than this are padded and
        /// trimmed after reading.
        /// </summary>
        private const int MAXVIDEONAMELENGTH = 150;

        private readonly string CUSTOMERID;  //a 10 digit (at right, pad with "0") id of the client organisation
        private readonly string CLIENTCOMPANY;
        private readonly string CONTROLPANEL;
        private readonly string CUSTOMERPHONE;
        private readonly string CUSTOMEREMAIL;
        private readonly string CUSTOMERASHHANDLER;
        
        /// <summary>
        /// Filled from the part of the downloaded list before '#'; GetServerResponse posts the
        /// registration check here for HOVENCUSTOMERVERIFICATION requests.
        /// </summary>
        private string strQuatatecClientVerificationLink = "";
       
        private BackgroundWorker bwRegister = new BackgroundWorker();
        private string strLogin;
        private string strPhone;

        /// <summary>
        /// Five characters read from header bytes 50 to 54; sent with registration and
        /// authorization, and hashed into the stream decoding key.
        /// </summary>
        private string strPackageCode = "";
        /// <summary>
        /// Set from the header or to "Video"; used as the comments-page id, the bookmark file name
        /// and in comment posts.
        /// </summary>
        private string strVideoGUID = "";
        /// <summary>
        /// Base address of the local HttpListener, built in Window_Loaded; the player URL and the
        /// allowed browser prefix both depend on it.
        /// </summary>
        private string strCurrentHost = "";
        private string strVideoDisplayName = "";
        private string strBookMarkDirectory = "";
        /// <summary>
        /// True from a successful authorization until the player reports Playing; while set,
        /// opening another file prompts Retry/Cancel.
        /// </summary>
        private bool isBuffering;

        private BackgroundWorker bwMain = new BackgroundWorker();
        /// <summary>
        /// Path being played; ServeRequest streams it, and the Playing state clears it, so later
        /// requests to the local server get an empty body.
        /// </summary>
        private string strFileToPlay = "";
        /// <summary>
        /// Runs the capture-window check every 30 seconds; started only when playback begins, and
        /// stopped by ShowPanel for any panel other than VIDEO.
        /// </summary>
        private DispatcherTimer tmMain = new DispatcherTimer();
        /// <summary>
        /// Advances the progress bar every 100 ms while the video is loading or buffering.
        /// </summary>
        private DispatcherTimer tmPleaseWait = new DispatcherTimer();
        private bool runningFromCommandArgs;
        private string strPCKey;
        private CEnumWindows cee;

        private string strFacebookDiscussionHTML;
        private string strDiscussionURL = "";
        System.Net.HttpListener listener;

        public MainWindow(string strFileToPlayIn)
        {
            // The customer fields are read-only and set here, so they stay fixed for the window's
            // lifetime.
            CCustomerData customerdata = CUtility.GetCustomerData();
            CUSTOMERID = customerdata.CustomerID;
            CLIENTCOMPANY = customerdata.CustomerCompany;
            CONTROLPANEL = customerdata.CustomerControlPanel;
            CUSTOMERPHONE = customerdata.CustomerPhone;
            CUSTOMEREMAIL = customerdata.CustomerEMail;
            CUSTOMERASHHANDLER = customerdata.CustomerASHHandler;
            strPCKey = new CGetTenDigitRef().Get10DigitRef();
            // Starts with the built-in list, so detection works even if the download below fails.
            cee = new CEnumWindows(FORBIDDENLIST);
            InitializeComponent();
            // Downloads the list on a separate thread so a slow network does not delay the window;
            // the result is split at the first '#' into the verification link and the new
            // forbidden list.
            new System.Threading.Thread(() =>
                {
                    string strData = ReadForbiddenList();
                    if (!string.IsNullOrEmpty(strData))
                    {
                        int iPos = strData.IndexOf("#");
                        strQuatatecClientVerificationLink = strData.Substring(0,iPos);
                        strData = strData.Substring(iPos+1);
                        cee.SetForbiddenList(strData);
                    }
                }).Start();
            tmMain.Tick += new EventHandler(tmMain_Tick);
            tmMain.Interval = new TimeSpan(0, 0, 30);
            tmPleaseWait.Tick += new EventHandler(tmPleaseWait_Tick);
            tmPleaseWait.Interval = new TimeSpan(0, 0, 0, 0, 100);
            //bw
            bwMain.DoWork += new DoWorkEventHandler(bwMain_DoWork);
            bwMain.WorkerReportsProgress = true;
            bwMain.ProgressChanged += new ProgressChangedEventHandler(bwMain_ProgressChanged);
            bwMain.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwMain_RunWorkerCompleted);
            //bwRegister
            bwRegister.DoWork += new DoWorkEventHandler(bwRegister_DoWork);
            bwRegister.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwRegister_RunWorkerCompleted);
            //other
            lblStatusBar.Text = CLIENTCOMPANY;
            // Restores the login and phone saved by a previous registration attempt.
            strLogin = WinPlayWPF.Properties.Settings.Default.LoginKey;
            strPhone = WinPlayWPF.Properties.Settings.Default.Phone;
            txtLoginKey.Text = strLogin;
            txtPhone.Text = strPhone;
            // After a successful registration FreezeEMail is saved as true, which locks the login
            // box and shows the explanation link instead.
            txtLoginKey.IsEnabled = !WinPlayWPF.Properties.Settings.Default.FreezeEMail;
            lnkDisabled.Visibility = (txtLoginKey.IsEnabled == true) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            // Opens at three quarters of the primary screen in each dimension; Window_Loaded later
            // uses these sizes for the rounded region.
            this.Width = (int)(SystemParameters.PrimaryScreenWidth * 3 / 4);
            this.Height = (int)(SystemParameters.PrimaryScreenHeight * 3 / 4);


            // Bookmark files for each video are stored in a per-user folder under local
            // application data, named by video GUID.
            strBookMarkDirectory = Path.Combine(
                 Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strAppName);
            if (!Directory.Exists(strBookMarkDirectory)) { Directory.CreateDirectory(strBookMarkDirectory); }
            wmpPlayer.PlayStateChange += new AxWMPLib._WMPOCXEvents_PlayStateChangeEventHandler(wmpPlayer_PlayStateChange);
            wmpPlayer.CreateControl();
            ShowPanel(ePanels.VIDEO);
            strFileToPlay = strFileToPlayIn;
            // A file passed on the command line goes through the normal open path, but the flag
            // makes it skip the file dialog once.
            if (!string.IsNullOrEmpty(strFileToPlay))
            {
                this.runningFromCommandArgs = true;
                openToolStripMenuItem_Click(null, null);
            }
            wmpPlayer.enableContextMenu = false;
            wbMain.IsWebBrowserContextMenuEnabled = false;
            wbMain.AllowWebBrowserDrop = false;
            wbMain.WebBrowserShortcutsEnabled = false;
            // Lets page script call back into the application through window.external; the
            // comments page calls fx() when a comment is created.
            wbMain.ObjectForScripting = new CScriptingObject(this);
            wbMain.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(wbMain_Navigating);
            wbMain.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(wbMain_Navigated);
            wbMain.NewWindow += new System.ComponentModel.CancelEventHandler(wbMain_NewWindow);
            // The forum menu item is hidden when no comments handler address is configured, since
            // the comments page is built around that address.
            miActionDiscussionForum.Visibility = (string.IsNullOrEmpty(CUSTOMERASHHANDLER)) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Cancels every attempt by the page to open a new browser window and shows a message
        /// instead.
        /// </summary>
        void wbMain_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CUtility.ShowOKMessageBox("We are powered by Facebook.",this);
            e.Cancel = true;
        }

        void wbMain_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            string strHost = e.Url.Host;
            if (!e.Url.AbsoluteUri.StartsWith(strCurrentHost) && strHost != "facebook.com" && !strHost.EndsWith(".facebook.com"))
            {
                e.Cancel = true;
            }
        }
        
        //Functions dealing with Registrations         BEGIN
        void bwRegister_DoWork(object sender, DoWorkEventArgs e)
        {
            // The server's reply sets the result: "OK" continues, "ERROR" means denied, an empty
            // string means the request could not be made, and anything else is a server failure.
            string strResult = GetServerResponse(Convert.ToString(e.Argument), ResponseType.WINPLAY);
            switch (strResult)
            {
                case "ERROR":
                    e.Result = eResult.REQUESTDENIED;
                    return;
                case "OK":
                    e.Result = eResult.SUCCESS;
                    break;
                case "":
                    e.Result = eResult.LOCALINTERNETFAILURE;
                    return;
                default:
                    e.Result = eResult.REMOTESERVERFAILURE;
                    return;
            }
            //now do the verification with the Quatatec Server :)
            string strRandom = Convert.ToString(new Random().Next(3000, 34900));
            string strLocalVerification = CGetTenDigitRef.CalculateMD5Hash("OK" + strRandom + "uauth+pccode");
            string strServerVerification = GetServerResponse("uauth=y&uid=" + CUSTOMERID + "&token=" + strRandom, ResponseType.HOVENCUSTOMERVERIFICATION);
            // A mismatch, including an empty reply from an unreachable verification link, turns an
            // accepted registration into the expired-subscription result.
            if (strLocalVerification != strServerVerification)
            {
                e.Result = eResult.HOVENCLIENTSUBSCRIPTIONEXPIRED;
            }
        }

        /// <summary>
        /// Runs on the UI thread; a worker exception becomes FATALERROR and gets the
        /// retry-with-internet message, the same as LOCALINTERNETFAILURE.
        /// </summary>
        void bwRegister_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string strMessage = "Registrarion succeeded.\r\nOur customer care executive shall contact you shortly to confirm registration.";
            switch (e.Error != null ? eResult.FATALERROR : (eResult)e.Result)
            {
                case eResult.SUCCESS:
                    // The frozen flag is only stored on disk by the Save() call below, which runs
                    // for every outcome.
                    WinPlayWPF.Properties.Settings.Default.FreezeEMail = true;
                    break;
                case eResult.HOVENCLIENTSUBSCRIPTIONEXPIRED:
                    strMessage = "Registration failed. Contact your video seller.  ERROR = 0x40AB";
                    break;
                case eResult.REMOTESERVERFAILURE:
                    strMessage = "Registration failed, webserver is un-available. Please retry. If this error persists contact administrator. ERROR = 0x4001";
                    break;
                case eResult.REQUESTDENIED:
                    strMessage = "Registration failed, please retry with a different email address.";
                    break;
                default:
                    strMessage = "Registration failed. Please retry with internet connected.";
                    break;
            }
            ShowPanel(ePanels.LOGIN);
            CUtility.ShowOKMessageBox(strMessage,this);
            // The entered login and phone are saved even when registration fails, so they are
            // restored the next time the window opens.
            WinPlayWPF.Properties.Settings.Default.LoginKey = txtLoginKey.Text;
            WinPlayWPF.Properties.Settings.Default.Phone = txtPhone.Text;
            WinPlayWPF.Properties.Settings.Default.Save();
            strLogin = txtLoginKey.Text;
        }

        /// <summary>
        /// Posts form-encoded UTF-8 data and returns the response body. It returns an empty string
        /// only if opening the request stream or getting the response throws; callers treat that as
        /// no internet.
        /// </summary>
        string GetServerResponse(string strPostData, ResponseType rt)
        {
            // WINPLAY requests go to the control panel address; verification requests go to the
            // link taken from the downloaded list.
            string strLink = CONTROLPANEL;
            if (rt == ResponseType.HOVENCUSTOMERVERIFICATION) { strLink = strQuatatecClientVerificationLink; }
            WebRequest request = WebRequest.Create(strLink);
            request.Method = "POST";
            ((HttpWebRequest)request).UserAgent = "Quatatec Request";
            byte[] bytePostData = System.Text.Encoding.UTF8.GetBytes(strPostData);
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = bytePostData.Length;
            Stream stream = null;
            try
            {
                stream = request.GetRequestStream();
            }
            catch (Exception)
            {
                return "";
            }
            // Errors while writing or reading the body are not caught here; inside a
            // BackgroundWorker they come back as e.Error, which both completion handlers map to
            // FATALERROR.
            using (stream)
            {
                stream.Write(bytePostData, 0, bytePostData.Length);
            }
            WebResponse response = null;
            try
            {
                response = request.GetResponse();
            }
            catch (Exception)
            {
                return "";
            }
            using (response)
            {
                using (Stream rs = response.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(rs))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }
        //Functions dealing with Registrations         END
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // All three fields are required before anything is sent.
            if (string.IsNullOrEmpty(txtLoginKey.Text) || string.IsNullOrEmpty(txtPhone.Text)  || string.IsNullOrEmpty(txtPaymentDetails.Text))
            {
                CUtility.ShowOKMessageBox("Please fill all the fields.", this);
                return;
            }
            pbLoadingVideo.Value = 10;
            pbLoadingVideo.IsIndeterminate = false;
            lblProgress.Text = "Registering, please wait, contacting internet ...";
            // Showing the empty panel stops the capture timer and hides the login form while the
            // worker runs.
            ShowPanel(ePanels.NONE);
            bwRegister.RunWorkerAsync(string.Format("ureg=y&email={0}&phone={1}&pccode={2}&paymentparticulars={3}&packagecode={4}", txtLoginKey.Text,txtPhone.Text,strPCKey,txtPaymentDetails.Text,strPackageCode));
        }

        private void lnkDisabled_Click(object sender, RoutedEventArgs e)
        {
            CUtility.ShowOKMessageBox("You can use only one login-id from one PC. So you are being prevented from registering with a different login.",this);
        }

        /// <summary>
        /// Switches the bar to determinate mode and starts the 100 ms timer that fills it.
        /// </summary>
        void StartProgressBar(string strMessage)
        {
            tmPleaseWait.Start();
            lblProgress.Text = strMessage;
            pbLoadingVideo.IsIndeterminate = false;
        }

        /// <summary>
        /// Runs on the UI thread after header parsing and authorization; any result the worker does
        /// not produce reaches the default case and throws.
        /// </summary>
        void bwMain_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            switch (e.Error != null ? eResult.FATALERROR : (eResult)e.Result)
            {
                case eResult.SUCCESS:
                    // The player downloads from the local HttpListener, and ServeRequest streams
                    // the decoded file to it.
                    wmpPlayer.URL = strCurrentHost;
                    this.pbLoadingVideo.Value = 0;
                    StartProgressBar("Buffering now, may take very very long time ...");
                    isBuffering = true;
                    // Sizes the comments box to the tab width minus three scrollbar widths so it
                    // fits without horizontal scrolling.
                    int width = (int)(tbcMain.ActualWidth - 3 * SystemParameters.VerticalScrollBarWidth);
                    // Doubled braces are literal braces in string.Format; the comments box is
                    // keyed by the handler address plus the video GUID, and each new comment calls
                    // window.external.fx().
                    strFacebookDiscussionHTML = string.Format("<!DOCTYPE html><html xmlns:fb='http://ogp.me/ns/fb#'><head><title>Facebook Discussion</title></head><body><div id='fb-root'></div><script type='text/javascript'>window.fbAsyncInit = function() {{FB.init({{appId:'YOUR_FACEBOOK_APP_ID',status:true,xfbml:true}}); FB.Event.subscribe('comment.create', function(response){{window.external.fx();}});}};(function (d, s, id) {{var js, fjs = d.getElementsByTagName(s)[0];if (d.getElementById(id)) return;js = d.createElement(s); js.id = id;js.src = 'http://connect.facebook.net/en_US/all.js#xfbml=1';fjs.parentNode.insertBefore(js, fjs);}} (document, 'script', 'facebook-jssdk'));</script><div id=\"ix\" class=\"fb-comments\" data-href=\"{0}?uid={1}\" data-width=\"{2}\" order_by=\"reverse_time\" data-num-posts=\"10\"></div></body></html>", this.CUSTOMERASHHANDLER, strVideoGUID, width);
                    // Starts the Facebook OAuth flow in the background browser while the video
                    // panel stays hidden until playback begins.
                    ShowQuatatecLoginPage(false);
                    break;
                case eResult.CANCELLED:
                    this.Close();
                    break;
                case eResult.AUTHORIZATIONFAILED:
                    ShowPanel(ePanels.LOGIN);
                    break;
                case eResult.LOCALINTERNETFAILURE:
                    PauseProgressBar("Play not possible, please retry with internet connected.");
                    ShowPanel(ePanels.NONE);
                    break;
                case eResult.FATALERROR:
                    PauseProgressBar("Play not possible, please exit and retry.");
                    ShowPanel(ePanels.NONE);
                    break;
                // Reached when the header's customer id does not match this build's id.
                case eResult.INCORRECTPLAYER:
                    PauseProgressBar("Please ask your service provider to provide a compatible player.");
                    ShowPanel(ePanels.NONE);
                    break;
                default:
                    throw new Exception();
            }
        }

        void bwMain_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            pbLoadingVideo.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on a worker thread: parses the header of the file given as the argument, then
        /// authorizes the play with the server, setting e.Result for the completion handler.
        /// </summary>
        void bwMain_DoWork(object sender, DoWorkEventArgs e)
        {
            byte[] abSlate = new byte[MainWindow.SLATESIZE];
            using (FileStream fsBig = new FileStream(Convert.ToString(e.Argument), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // If the file is shorter than 1024 bytes, the rest of the buffer stays zero, so
                // the later marker tests fail and the defaults are used.
                fsBig.Read(abSlate, 0, MainWindow.SLATESIZE);
                //1: "QUATATEC" check
                if (abSlate[0] != 0x68 || abSlate[1] != 0x6f || abSlate[2] != 0x76 || abSlate[3] != 0x65 || abSlate[4] != 0x6e)
                {
                    // A file without the leading marker is reported the same way as a failed
                    // authorization, which sends the user to the login panel.
                    e.Result = eResult.AUTHORIZATIONFAILED;
                    return;
                }
                // Each byte becomes the char with the same code, so the five header bytes map
                // directly to five characters.
                strPackageCode = string.Format("{0}{1}{2}{3}{4}", Convert.ToChar(abSlate[50]), Convert.ToChar(abSlate[51]), Convert.ToChar(abSlate[52]), Convert.ToChar(abSlate[53]), Convert.ToChar(abSlate[54]));
                StringBuilder sbOriginalVideoName = new StringBuilder();
                // Each optional field is preceded by the same five-byte marker at the five bytes
                // before the field; without the marker, a default value is used.
                if (abSlate[95] == 0x68 && abSlate[96] == 0x6f && abSlate[97] == 0x76 && abSlate[98] == 0x65 && abSlate[99] == 0x6e)
                {
                    //2: if: ORIGINAL VIDEONAME
                    for (int i1 = 0; i1 < MainWindow.MAXVIDEONAMELENGTH; i1++)
                    {
                        sbOriginalVideoName.Append(Convert.ToChar(abSlate[100 + i1]));
                    }
                }
                else
                {
                    //3: else: ORIGINAL VIDEONAME
                    sbOriginalVideoName.Append("Video_Lecture");
                }
                // Trimmed at both ends to drop the field's padding; the result is sent to the
                // server with spaces turned into '+'.
                string strOriginalVideoName = sbOriginalVideoName.ToString().Trim();
                StringBuilder sbVideoName = new StringBuilder();
                if (abSlate[745] == 0x68 && abSlate[746] == 0x6f && abSlate[747] == 0x76 && abSlate[748] == 0x65 && abSlate[749] == 0x6e)
                {
                    //4: if: VIDEONAME 
                    for (int i2 = 0; i2 < MainWindow.MAXVIDEONAMELENGTH; i2++)
                    {
                        sbVideoName.Append(Convert.ToChar(abSlate[750 + i2]));
                    }
                }
                else
                {
                    //5: else: VIDEONAME 
                    sbVideoName.Append("Video Lecture");
                }
                strVideoDisplayName = sbVideoName.ToString().Trim();
                StringBuilder sbVideoGUID = new StringBuilder();
                if (abSlate[595] == 0x68 && abSlate[596] == 0x6f && abSlate[597] == 0x76 && abSlate[598] == 0x65 && abSlate[599] == 0x6e)
                {
                    //6: if: GUID
                    for (int i3 = 0; i3 < MainWindow.GUIDLENGTH; i3++)
                    {
                        sbVideoGUID.Append(Convert.ToChar(abSlate[600 + i3]));
                    }
                }
                else
                {
                    //7: else: GUID
                    sbVideoGUID.Append("Video");
                }
                // Only trailing padding is removed from the GUID before it is used as a file name
                // and a query value.
                strVideoGUID = sbVideoGUID.ToString().TrimEnd();
                StringBuilder sbCustomerID = new StringBuilder();
                //get 10 digit customer id
                for (int i4 = 0; i4 < MainWindow.MAXCUSTIDLENGTH; i4++)
                {
                    sbCustomerID.Append(Convert.ToChar(abSlate[700 + i4]));
                }
                // The ten bytes at 700 to 709, with trailing padding removed, must equal this
                // build's customer id; otherwise the file belongs to a different player.
                if (sbCustomerID.ToString().TrimEnd() != this.CUSTOMERID)
                {
                    e.Result = eResult.INCORRECTPLAYER;
                    return;
                }
                string strRandom = Convert.ToString(new Random().Next(3000, 34900));
                // AllowFree is set when a capture window was detected; it adds "&cap=w" to this
                // single request and is then cleared.
                bool isFree = WinPlayWPF.Properties.Settings.Default.AllowFree;
                // Placeholder {6} puts the GUID first; login and package code are inserted as they
                // are, and only the spaces in the name are converted.
                string strServerResponse = GetServerResponse(string.Format("vguid={6}&uauth=x&email={0}&pccode={1}&packagecode={2}&token={3}{4}&vname={5}", strLogin, strPCKey, strPackageCode, strRandom, isFree ? "&cap=w" : "", strOriginalVideoName.Replace(' ', '+'),strVideoGUID), ResponseType.WINPLAY);
                if (strServerResponse == "")
                {
                    e.Result = eResult.LOCALINTERNETFAILURE;
                    return;
                }
                else
                {
                    // The server must reply with the MD5 of "OK", this request's token and the
                    // fixed suffix; for token 5000 the expected reply is the hash of "OK5000"
                    // followed by the suffix.
                    if (CGetTenDigitRef.CalculateMD5Hash("OK" + strRandom + "uauth+pccode") != strServerResponse)
                    {
                        e.Result = eResult.AUTHORIZATIONFAILED;
                        return;
                    }
                }
                if (isFree)
                {
                    // The free flag is cleared only after a successful check, so a failed request
                    // keeps it for the next attempt.
                    WinPlayWPF.Properties.Settings.Default.AllowFree = false;
                    WinPlayWPF.Properties.Settings.Default.Save();
                }
            }
            e.Result = MainWindow.eResult.SUCCESS;
        }

        /// <summary>
        /// On the Playing state, ends buffering, shows the video, starts the 30-second capture
        /// check and names the playlist after the header's display name.
        /// </summary>
        void wmpPlayer_PlayStateChange(object sender, AxWMPLib._WMPOCXEvents_PlayStateChangeEvent e)
        {
            if (e.newState == (int)WMPLib.WMPPlayState.wmppsPlaying)//Play
            {
                isBuffering = false;
                ShowPanel(ePanels.VIDEO);
                PauseProgressBar("Playing now");
                tmMain.Start();
                // Clearing the path makes ServeRequest return empty bodies from here on, so the
                // file is streamed only for the initial load.
                strFileToPlay = "";
                wmpPlayer.currentPlaylist.name = strVideoDisplayName;
            }
        }

        void tmPleaseWait_Tick(object sender, EventArgs e)
        {
            // One step every 100 ms means a full sweep takes 10 seconds; it then restarts from 0
            // with a patience message.
            pbLoadingVideo.Value = Math.Min(100,pbLoadingVideo.Value + 1);
            if (100 == pbLoadingVideo.Value) { pbLoadingVideo.Value = 0; lblProgress.Text = "Please be patient, if it is taking too long, please restart ..."; }
        }

        /// <summary>
        /// When CheckWindows returns false, stops and unloads the video and marks AllowFree so the
        /// next authorization request carries the cap flag.
        /// </summary>
        void tmMain_Tick(object sender, EventArgs e)
        {
            if (!cee.CheckWindows())
            {
                WinPlayWPF.Properties.Settings.Default.AllowFree = true;
                WinPlayWPF.Properties.Settings.Default.Save();
                wmpPlayer.Ctlcontrols.stop();
                wmpPlayer.URL = "";
                PauseProgressBar("No video, a possible screen capture is taking place.");
                // Showing the empty panel also stops this timer until playback starts again.
                ShowPanel(ePanels.NONE);
            }
        }

        /// <summary>
        /// Stops the fill timer and switches the bar to indeterminate mode under the given message.
        /// </summary>
        void PauseProgressBar(string strMessage)
        {
            tmPleaseWait.Stop();
            lblProgress.Text = strMessage;
            pbLoadingVideo.IsIndeterminate = true;
        }
        
        /// <summary>
        /// Selects the tab for the panel; any panel except VIDEO stops the capture timer, and VIDEO
        /// does not restart it, since only the Playing state does.
        /// </summary>
        void ShowPanel(ePanels ePnl)
        {
            if (ePnl != ePanels.VIDEO)
            {
                tmMain.Stop();
            }
            switch (ePnl)
            {
                case ePanels.VIDEO:
                    tbcMain.SelectedItem = pnlVideo;
                    break;
                case ePanels.LOGIN:
                    tbcMain.SelectedItem = pnlLogin;
                    txtLoginKey.Focus();
                    break;
                case ePanels.NONE:
                    tbcMain.SelectedItem = pnlNone;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Downloads the text expected as "link#list" for the constructor; any failure returns an
        /// empty string, which keeps the built-in list.
        /// </summary>
        string ReadForbiddenList()
        {
            WebClient c = new WebClient();
            try
            {
                using (Stream strm = c.OpenRead("https://files.example/host/ZBadList.txt"))
                {
                    using (StreamReader sr = new StreamReader(strm))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        private void miFileExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Unloads the player and stops the local server; errors while stopping are ignored so
        /// closing is never blocked.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            wmpPlayer.Ctlcontrols.stop();
            wmpPlayer.URL = "";
            if (listener != null)
            {
                try { listener.Stop(); listener.Close(); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Shows the loading state and starts header parsing and authorization for strFileToPlay on
        /// the worker thread.
        /// </summary>
        private void PrepareStart()
        {
            pbLoadingVideo.Value = 10;
            pbLoadingVideo.IsIndeterminate = true;
            lblProgress.Text = "Loading, please wait, contacting internet ...";
            ShowPanel(ePanels.NONE);
            bwMain.RunWorkerAsync(strFileToPlay);
        }

        private void openToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // While a video is buffering, Retry asks again and Cancel aborts the open; the loop
            // ends once isBuffering is cleared by the Playing state or another reply is returned.
            while (this.isBuffering == true)
            {
                System.Windows.Forms.DialogResult drBusy = System.Windows.Forms.MessageBox.Show(string.Format("{0} is busy at the moment.", MainWindow.strAppName), MainWindow.strAppName, System.Windows.Forms.MessageBoxButtons.RetryCancel, System.Windows.Forms.MessageBoxIcon.Exclamation);
                if (drBusy == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }
                if (drBusy != System.Windows.Forms.DialogResult.Retry)
                {
                    break;
                }
            }
            wmpPlayer.Ctlcontrols.stop();
            wmpPlayer.URL = "";
            OpenFileDialog ofd = new OpenFileDialog()
            {
                Multiselect = false,
                Filter = "VidPlay Media Files|*.mpx",
                RestoreDirectory = true
            };
            // The command-line file is already set in strFileToPlay, so the dialog is skipped and
            // the flag is reset so later opens show it.
            if (this.runningFromCommandArgs == true)
            {
                this.runningFromCommandArgs = false;
                PrepareStart();
                return;
            }
            else
            {
                if (ofd.ShowDialog(this) == true)
                {
                    strFileToPlay = ofd.FileName;
                    PrepareStart();
                }
            }
        }

        private void miHelpAbout_Click(object sender, RoutedEventArgs e)
        {
            CUtility.ShowOKMessageBox("Version 1.0. Developed at Quatatec, http://www.vendor.example",this);
        }

        private void OpenFileCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.openToolStripMenuItem_Click(sender, e);
        }
        
        /// <summary>
        /// Selects which address GetServerResponse posts to.
        /// </summary>
        private enum ResponseType
        {
            WINPLAY,
            HOVENCUSTOMERVERIFICATION
        }
        /// <summary>
        /// Each value maps to one tab of tbcMain in ShowPanel.
        /// </summary>
        private enum ePanels
        {
            VIDEO,
            LOGIN,
            NONE
        }
        /// <summary>
        /// Result codes shared by the registration and playback workers and read by their
        /// completion handlers.
        /// </summary>
        private enum eResult
        {
            SUCCESS,
            CANCELLED,
            AUTHORIZATIONFAILED,
            REMOTESERVERFAILURE,
            LOCALINTERNETFAILURE,
            HOVENCLIENTSUBSCRIPTIONEXPIRED,
            FATALERROR,
            REQUESTDENIED,
            INCORRECTPLAYER
        }

        /// <summary>
        /// Lets the user move the window by dragging its body; marking the event handled stops it
        /// from being processed further.
        /// </summary>
        private void NonRectangularWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clips the window, closes the splash screen and starts the local HTTP server on a random
        /// port from 50000 to 65499, which the player and the OAuth redirect both use.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //First, convert it into a rounded rect: 
            SetWindowRgn(new System.Windows.Interop.WindowInteropHelper(this).Handle, CreateRoundRectRgn(1, 1, (int)Width, (int)Height, 64, 64), true);
            App.KillSplash();
            //START the HTTP SERVER
            strCurrentHost = string.Format(@"http://localhost:{0}/", new Random().Next(50000, 65500));
            // Facebook redirects back to the local server with a state parameter, which
            // ServeRequest recognizes.
            strDiscussionURL = string.Format(@"https://www.facebook.com/dialog/oauth?client_id=YOUR_FACEBOOK_APP_ID&state=s&redirect_uri={0}", strCurrentHost);
            this.listener = new System.Net.HttpListener();
            this.listener.Prefixes.Add(strCurrentHost);
            this.listener.Start();
            // The first BeginGetContext arms the listener; ServeRequest arms the next one each
            // time a request arrives.
            this.listener.BeginGetContext(ServeRequest, this.listener);
            this.listener.IgnoreWriteExceptions = true;
        }

        /// <summary>
        /// While the Facebook tab is shown, a page with Port -1 (a scheme with no default port and
        /// none given) is taken as a failed connection and the view switches back to the video.
        /// </summary>
        void wbMain_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            if (this.tbcMain.SelectedItem == this.pnlFacebook)
            {
                if (wbMain.Document.Url.Port == -1)
                {
                    CUtility.ShowOKMessageBox("Connection to Facebook failed.", this);
                    this.tbcMain.SelectedItem = this.pnlVideo;
                }
            }
        }

        /// <summary>
        /// Navigates the browser to the OAuth address; when asked to show the video first, it
        /// selects that tab and waits briefly on the calling thread.
        /// </summary>
        void ShowQuatatecLoginPage(bool bOpenVideoWindow)
        {
            if (bOpenVideoWindow)
            {
                this.tbcMain.SelectedItem = this.pnlVideo;
                System.Threading.Thread.Sleep(250);//to be sure that the player is getting the data first and then forum :-/
            }
            this.wbMain.Navigate(strDiscussionURL);
        }

        /// <summary>
        /// Runs on a thread-pool callback. It serves three kinds of requests: OAuth redirects get
        /// the comments page, Windows Media agents or requests after playback starts get an empty
        /// body, and everything else gets the decoded file.
        /// </summary>
        void ServeRequest(IAsyncResult result)
        {
            // After the listener is stopped on close, the pending callback returns here without
            // calling EndGetContext.
            if (!this.listener.IsListening)
                return;
            // get request context
            var requestContext = this.listener.EndGetContext(result);
            // WAIT for another request while we process the request
            this.listener.BeginGetContext(ServeRequest, this.listener);
            HttpListenerResponse response = requestContext.Response;
            using (response)
            {
                HttpListenerRequest request = requestContext.Request;
                response.SendChunked = false;
                response.AddHeader("Cache-Control", "no-cache, must-revalidate");
                if (request.QueryString["state"] != null)
                {
                    if (request.QueryString["error_code"] != null)
                    {
                        this.WriteResponse("", response);
                        // An OAuth error reply restarts the login on the UI thread, because
                        // browser and tab controls belong to that thread.
                        this.Dispatcher.Invoke((Action)delegate() { ShowQuatatecLoginPage(true); });
                    }
                    else
                    {
                        this.WriteResponse(this.strFacebookDiscussionHTML, response);
                    }

                }
                else if (request.UserAgent.StartsWith("Windows-Media") ||
                    string.IsNullOrEmpty(this.strFileToPlay))
                {
                    response.ContentLength64 = 0;
                }
                else
                {
                    // Streams the file from offset 1024, so the length is the file size minus the
                    // header.
                    using (var requestedFile = File.OpenRead(this.strFileToPlay))
                    {
                        requestedFile.Seek(MainWindow.SLATESIZE, SeekOrigin.Begin);
                        response.ContentLength64 = requestedFile.Length - MainWindow.SLATESIZE;
                        response.SendChunked = false;
                        response.ContentType = "application/octet-stream";
                        response.AddHeader("Cache-Control", "no-cache, must-revalidate");
                        byte[] data = new byte[65536];

                        using (BinaryWriter bw = new BinaryWriter(response.OutputStream))
                        {
                            // The key is the first 32 characters of the package-code hash, each
                            // converted to its byte value; this relies on the hash string having
                            // at least 32 characters.
                            string strCPK = CGetTenDigitRef.CalculateMD5Hash(strPackageCode);
                            byte[] bkeyBytes = new byte[GUIDLENGTH];
                            for (int i = 0; i < GUIDLENGTH; i++)
                            { bkeyBytes[i] = Convert.ToByte(strCPK[i]); }
                            #region DECRYPT
                            requestedFile.Read(data, 0, MainWindow.SLATESIZE);
                            //decrypt
                            int iTaker = 0;
                            int iBytePicker = 0;
                            // Decodes the first 1024 bytes after the header by XOR with the key
                            // repeated; byte 40 uses key[8] because the index wraps every 32
                            // bytes.
                            while (iTaker < MainWindow.SLATESIZE)
                            {
                                if (MainWindow.GUIDLENGTH == iBytePicker) { iBytePicker = 0; }
                                data[iTaker] = (byte)(data[iTaker] ^ bkeyBytes[iBytePicker]);
                                iTaker++;
                                iBytePicker++;
                            }
                            #endregion
                            // The decoded block is written first; everything after it is copied
                            // unchanged in 64 KiB reads until Read returns 0.
                            int iBytesRead = MainWindow.SLATESIZE;
                            while (true)
                            {
                                bw.Write(data, 0, iBytesRead);
                                bw.Flush();
                                iBytesRead = requestedFile.Read(data, 0, data.Length);
                                if (iBytesRead <= 0)
                                {
                                    break;
                                }
                            } // end while
                        }// end using binarywriter


                    }// end using filestream
                }
                response.StatusCode = (int)HttpStatusCode.OK;
                response.StatusDescription = "OK";
                response.OutputStream.Close();
            }
        }

        /// <summary>
        /// Sends the string as an HTML body. Each char becomes one byte, so the length equals the
        /// char count; Convert.ToByte throws for chars above 255. Write failures from a closed
        /// connection are ignored.
        /// </summary>
        void WriteResponse(string strHTML, HttpListenerResponse response)
        {
            byte[] data = new byte[strHTML.Length];
            for (int i = 0; i < data.Length; ++i) { data[i] = Convert.ToByte(strHTML[i]); }
            response.ContentLength64 = data.Length;
            response.SendChunked = false;
            response.ContentType = "text/html";
            try
            {
                response.OutputStream.Write(data, 0, data.Length);
            }
            catch (Exception)
            {
            }
        }

        private void ActionDiscussionForum_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Treats the Facebook login as complete only if the current page title contains
            // "Facebook"; otherwise it offers to restart the OAuth navigation.
            if (!wbMain.Document.Title.Contains("Facebook"))
            {
                if (CUtility.ShowYesNoMessageBox("Facebook is not connected. Is internet available?\n\rClick 'Yes' to retry.", this))
                {
                    ShowQuatatecLoginPage(false);
                }
            }
            else
            {
                this.tbcMain.SelectedItem = this.pnlFacebook;
            }
        }

        private void miActionDiscussionForum_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only once a video is loaded and has played more than 10 seconds; for
            // example, a position of exactly 10.0 keeps the item disabled.
            e.CanExecute = !(string.IsNullOrEmpty(this.wmpPlayer.URL) || this.wmpPlayer.Ctlcontrols.currentPosition <= 10);
        }

        private void miFileOpen_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null check covers the case where the command is queried before the panels are
            // created; opening is disabled while the empty panel shows loading or errors.
            e.CanExecute = (this.pnlNone != null && (this.tbcMain.SelectedItem != this.pnlNone));
        }

        private void ActionViewVideoWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.tbcMain.SelectedItem = this.pnlVideo;
        }

        private void miViewVideoWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when another content tab, such as login or Facebook, is selected.
            e.CanExecute = (this.pnlNone != null && (this.tbcMain.SelectedItem != this.pnlNone && this.tbcMain.SelectedItem != this.pnlVideo));
        }

        private void ActionManageBookmarks_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Bookmarks need at least 90% of the video downloaded; a value of 0 is reported as a
            // format that does not support them.
            int bufferCompletionPercentage = wmpPlayer.network.downloadProgress;
            if (bufferCompletionPercentage < 90)
            {
                if (bufferCompletionPercentage == 0)
                {
                    CUtility.ShowOKMessageBox("This feature is not supported by this video format", this);
                }
                else
                {
                    CUtility.ShowOKMessageBox(string.Format("{0}% video loaded. Please wait for loading to complete.", bufferCompletionPercentage), this);
                }
                return;
            }
            // The folder path ends with a separator, so a sibling folder such as "VidPlay2" does
            // not pass the prefix test.
            string strBookMarkFolder = Path.GetFullPath(strBookMarkDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string strBookMarkPath = Path.GetFullPath(Path.Combine(strBookMarkDirectory, strVideoGUID));
            // A GUID such as "..\x" resolves outside the bookmark folder and is refused here.
            if (!strBookMarkPath.StartsWith(strBookMarkFolder, StringComparison.OrdinalIgnoreCase))
            {
                CUtility.ShowOKMessageBox("This feature is not supported by this video format", this);
                return;
            }
            frmAddBookMarks frmABM = new frmAddBookMarks(strBookMarkPath,wmpPlayer.Ctlcontrols.currentPosition, this);
            frmABM.Owner = this;
            // When the dialog is confirmed, the player seeks to the position chosen in it.
            if (frmABM.ShowDialog() == true)
            {
                wmpPlayer.Ctlcontrols.currentPosition = frmABM.PlayPos;
            }
        }

        /// <summary>
        /// Notifies the server of a new comment for the current video and login; the reply is
        /// ignored.
        /// </summary>
        public void PostNewCommentRequest(object o)
        {
            GetServerResponse(string.Format("vguid={0}&comnew=x&email={1}&packagecode={2}", strVideoGUID, strLogin, strPackageCode), ResponseType.WINPLAY);
        }
    }
}
